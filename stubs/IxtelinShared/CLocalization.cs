// Stand-in for Ixtelin.Emily.Common's CLocalization: the culture of the language chosen for the
// maker's programs, kept in the current user's registry (Windows), else the UI culture.
using System.Globalization;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Ixtelin.Emily.Common
{
    public class CLocalization
    {
        public const string RegistryKeyPath = @"Software\Ixtelin\Localization";
        public const string CultureValueName = "Culture";

        private static readonly CLocalization _instance = new CLocalization();

        public static CLocalization getInstance()
        {
            return _instance;
        }

        [SupportedOSPlatform("windows")]
        public CultureInfo getCulture()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                var name = key?.GetValue(CultureValueName) as string;
                return string.IsNullOrEmpty(name) ? CultureInfo.CurrentUICulture : new CultureInfo(name);
            }
        }
    }
}
