using Ixtelin.Emily.Common;
using Ixtelin.Kel.Model.Core;
using Microsoft.Win32;

namespace Ixtelin.Kel.Services.Core
{
    /// <summary>
    /// Keeps the chosen language in the registry value that CLocalization (and the updater) read.
    /// </summary>
    public static class IxtelinUpdaterLocalizationService
    {
        public static void UpdateLocalizationRegistryKey(LanguageType languageType)
        {
            var cultureName = languageType == LanguageType.ChineseTraditional ? "zh-TW" : "en-US";
            using (var key = Registry.CurrentUser.CreateSubKey(CLocalization.RegistryKeyPath))
            {
                key.SetValue(CLocalization.CultureValueName, cultureName);
            }
        }
    }
}
