// Stand-ins for the saved login (IxtelinLogins, SavedCredentials) and the sign-in dialog
// (Dialogs) of the maker's storage library. The login is kept in a file under MainStorage's
// RootFolder.
using System.IO;
using Ixtelin.Emily.Common;

namespace Ixtelin.Storage
{
    public static class IxtelinLogins
    {
        internal static string FilePath => Path.Combine(Singleton<MainStorage>.Instance.RootFolder, "login.txt");

        public static bool AutoLoginEnabled => SavedCredentials.LoadCredentials()?.StayLoggedIn == true;

        public static void AddLogin(string userName, string password, bool stayLoggedIn)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, new[] { userName, password, stayLoggedIn.ToString() });
        }
    }

    public class SavedCredentials
    {
        private string _password;

        public string UserName { get; private set; }

        internal bool StayLoggedIn { get; private set; }

        public string GetPassword()
        {
            return _password;
        }

        /// <summary>
        /// The saved login, or null when none was saved.
        /// </summary>
        public static SavedCredentials LoadCredentials()
        {
            if (!File.Exists(IxtelinLogins.FilePath)) return null;
            var lines = File.ReadAllLines(IxtelinLogins.FilePath);
            return new SavedCredentials { UserName = lines[0], _password = lines[1], StayLoggedIn = bool.Parse(lines[2]) };
        }
    }

    public static class Dialogs
    {
        /// <summary>
        /// Signs in as the dialog would with its fields filled from the saved login; changeUser
        /// signs the current user out first. Answers whether a user is signed in.
        /// </summary>
        public static bool IxtelinLogin(bool changeUser)
        {
            var storage = Singleton<MainStorage>.Instance;
            if (changeUser) storage.Logout();
            if (storage.CurrentUser == null) storage.TryLastLogin();
            return storage.CurrentUser != null;
        }
    }
}
