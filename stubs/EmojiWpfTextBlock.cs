// Stand-in for Emoji.Wpf.TextBlock (the Emoji.Wpf package, which NuGet does not serve for this
// target). The original draws colour emoji glyphs; this TextBlock shows the same text with the
// system emoji font first in its fallback chain, so emoji render as the font's (monochrome)
// glyphs and all other characters as usual.
namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
        public TextBlock()
        {
            FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji, Segoe UI Symbol, Segoe UI");
        }
    }
}
