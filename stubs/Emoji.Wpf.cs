// Stand-in for Emoji.Wpf.TextBlock (NuGet package Emoji.Wpf, not served here): a plain WPF
// TextBlock. Emoji are drawn with the system's font fallback instead of as colour glyphs.
namespace Emoji.Wpf
{
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
