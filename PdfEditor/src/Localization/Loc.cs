using System.Globalization;

namespace PdfEditor.Localization
{
    /// <summary>
    /// UI strings by key in the current language; a key missing there is taken from English, and
    /// a key missing in English comes back as the key itself.
    /// </summary>
    public static class Loc
    {
        public static string Get(string key)
        {
            if (LocalizationService.GetStrings(LocalizationService.CurrentLanguageCode).TryGetValue(key, out var text))
                return text;
            if (LocalizationService.GetStrings(LocalizationService.DefaultLanguage).TryGetValue(key, out text))
                return text;
            return key;
        }

        /// <summary>The string with {0} replaced by <paramref name="arg"/>.</summary>
        public static string Get(string key, object arg)
        {
            return string.Format(CultureInfo.CurrentCulture, Get(key), arg);
        }
    }
}
