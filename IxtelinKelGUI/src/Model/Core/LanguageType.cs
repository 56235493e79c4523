using System.Globalization;

namespace Ixtelin.Kel.Model.Core
{
    /// <summary>
    /// The languages the program has resources for (Resources/Langs).
    /// </summary>
    public enum LanguageType
    {
        English,
        ChineseTraditional,
    }

    public static class LanguageTypeExtensions
    {
        /// <summary>
        /// Traditional Chinese cultures (zh-TW, zh-HK, zh-MO, zh-Hant) give ChineseTraditional;
        /// every other culture gives English.
        /// </summary>
        public static LanguageType ToLanguage(this CultureInfo culture)
        {
            for (var c = culture; !string.IsNullOrEmpty(c.Name); c = c.Parent)
            {
                if (c.Name == "zh-Hant" || c.Name == "zh-TW" || c.Name == "zh-HK" || c.Name == "zh-MO") return LanguageType.ChineseTraditional;
            }
            return LanguageType.English;
        }
    }
}
