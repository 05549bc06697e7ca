// Stand-in for CommonLib.Common, a shared library of the original product that is not available
// (used by pdfeditor/Views/ESignLinkWindow): GAManager (usage analytics; this stand-in sends
// nothing), ConfigManager (the "don't show again" flag, kept in the program's settings) and
// CultureInfoUtils (the UI language the program runs in).
using PdfEditor;
using PdfEditor.Localization;

namespace CommonLib.Common
{
    public static class GAManager
    {
        /// <summary>Analytics event; nothing is sent.</summary>
        public static void SendEvent(string category, string action, string label, long value)
        {
        }
    }

    public static class ConfigManager
    {
        public static void SetDoNotShowFlag(string key, bool value)
        {
            AppConfig.SetDoNotShowFlag(key, value);
        }
    }

    public static class CultureInfoUtils
    {
        /// <summary>Code of the UI language, such as "en".</summary>
        public static string ActualAppLanguage => LocalizationService.CurrentLanguageCode;
    }
}
