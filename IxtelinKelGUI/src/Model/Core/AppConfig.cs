using System.Globalization;
using System.Windows;

namespace Ixtelin.Kel.Model.Core
{
    /// <summary>
    /// The program's own settings, kept in ConstantResource.AppConfigFilePath.
    /// </summary>
    public class AppConfig
    {
        public bool AutoSignIn { get; set; }

        /// <summary>
        /// The account signed in last; its UserConfig is read at start.
        /// </summary>
        public string UserAccount { get; set; }

        public bool StartWithWindows { get; set; }

        public bool MinimizeToSystemTray { get; set; }
    }

    /// <summary>
    /// One account's settings, kept in the file of ConstantResource.CurrentUserAccount.
    /// </summary>
    public class UserConfig
    {
        public WindowState LastWindowState { get; set; } = WindowState.Normal;

        public LanguageType Language { get; set; } = CultureInfo.InstalledUICulture.ToLanguage();
    }
}
