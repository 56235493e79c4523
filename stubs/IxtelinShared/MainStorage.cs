// Stand-in for Ixtelin.Storage's MainStorage, the client of the maker's sign-in and profile
// service, which can't be had here. Accounts, sign-ins and profiles are kept in memory; the
// storage folders, feedback reports, avatars and about-me files are kept under RootFolder.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using log4net;
using log4net.Appender;

namespace Ixtelin.Storage
{
    public class MainStorage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MainStorage));
        private readonly Dictionary<string, IxtelinUser> _accounts = new Dictionary<string, IxtelinUser>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<IntPtr> _networkStatusWindows = new HashSet<IntPtr>();

        /// <summary>
        /// Where the stand-in keeps its files and the saved login.
        /// </summary>
        public string RootFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixtelin");

        public Enum Project { get; private set; }

        public IxtelinUser CurrentUser { get; private set; }

        public bool NetworkIsUp => NetworkInterface.GetIsNetworkAvailable();

        public void Initialize(Enum project)
        {
            Project = project;
            Directory.CreateDirectory(RootFolder);
        }

        public void Shutdown()
        {
            Logout();
            _networkStatusWindows.Clear();
        }

        public RegisterUserResponse RegisterUser(RegisterUserRequest request)
        {
            var response = new RegisterUserResponse();
            if (string.IsNullOrEmpty(request.EmailAddress)) response.ErrorCodes.Add(ErrorCodes.EmptyEmail);
            if (string.IsNullOrEmpty(request.Password)) response.ErrorCodes.Add(ErrorCodes.EmptyPassword);
            if (request.Password != request.ConfirmPassword) response.ErrorCodes.Add(ErrorCodes.PasswordsDiffer);
            if (!string.IsNullOrEmpty(request.EmailAddress) && _accounts.ContainsKey(request.EmailAddress)) response.ErrorCodes.Add(ErrorCodes.EmailTaken);
            if (response.ErrorCodes.Count > 0)
            {
                response.Status = RegisterUserStatus.Failure;
                return response;
            }
            var serverId = Guid.NewGuid().ToString("N");
            _accounts[request.EmailAddress] = new IxtelinUser
            {
                EMailAddress = request.EmailAddress,
                Password = request.Password,
                ServerID = serverId,
                UserAccount = new UserAccount { HomeFolder = Path.Combine(RootFolder, "Users", serverId) },
            };
            return response;
        }

        public LoginResponse Authenticate(LoginRequest request)
        {
            var response = new LoginResponse();
            if (!_accounts.TryGetValue(request.UserName ?? "", out var user)) response.ErrorCodes.Add(ErrorCodes.UnknownUser);
            else if (user.Password != request.Password) response.ErrorCodes.Add(ErrorCodes.WrongPassword);
            if (response.ErrorCodes.Count > 0)
            {
                response.Status = LoginStatus.Failure;
                return response;
            }
            user.ServerToken = Guid.NewGuid().ToString("N");
            user.OfflineMode = false;
            CurrentUser = user;
            return response;
        }

        public bool TryAutoLogin()
        {
            return IxtelinLogins.AutoLoginEnabled && TryLastLogin();
        }

        public bool TryLastLogin()
        {
            var credentials = SavedCredentials.LoadCredentials();
            return credentials != null
                && Authenticate(new LoginRequest(credentials.UserName, credentials.GetPassword())).Status == LoginStatus.Success;
        }

        public void Logout()
        {
            CurrentUser = null;
        }

        public void SwitchToOfflineMode()
        {
            if (CurrentUser != null) CurrentUser.OfflineMode = true;
        }

        public LoginStatus SwitchToOnlineMode()
        {
            if (CurrentUser == null) return LoginStatus.NoCurrentUser;
            CurrentUser.OfflineMode = false;
            return LoginStatus.Success;
        }

        public string GetPasswordResetURL()
        {
            var url = "http://localhost/account/password-reset";
            return CurrentUser == null ? url : url + "?email=" + Uri.EscapeDataString(CurrentUser.EMailAddress);
        }

        /// <summary>
        /// Writes the report, with the log files when asked and the supplemental files, into a
        /// numbered folder of its own, and answers that number.
        /// </summary>
        public int SubmitFeedbackReport(Enum product, Enum category, string title, string description, bool includeLogFiles, string supplementalData = null, string[] supplementalFiles = null)
        {
            var feedbackFolder = StorageFolder(new StorageSpecification { UserPreference = Storage_UserPreference.Machine, Project = Storage_Project.Common, ProjectFolder = "Feedback" });
            var number = Directory.GetDirectories(feedbackFolder).Length + 1;
            var reportFolder = Directory.CreateDirectory(Path.Combine(feedbackFolder, number.ToString())).FullName;
            File.WriteAllText(Path.Combine(reportFolder, "report.txt"),
                $"Product: {product}\nCategory: {category}\nTitle: {title}\n\n{description}\n\n{supplementalData}\n");
            var files = (supplementalFiles ?? new string[0]).Where(file => file != null).ToList();
            if (includeLogFiles)
            {
                files.AddRange(LogManager.GetRepository(Assembly.GetExecutingAssembly()).GetAppenders().OfType<FileAppender>().Select(appender => appender.File));
            }
            foreach (var file in files)
            {
                File.Copy(file, Path.Combine(reportFolder, Path.GetFileName(file)), true);
            }
            return number;
        }

        public void WriteLogEntry(string logMessage)
        {
            Log.Info(logMessage);
        }

        public void RegisterForNetworkStatus(IntPtr hwnd)
        {
            _networkStatusWindows.Add(hwnd);
        }

        public void UnRegisterForNetworkStatus(IntPtr hwnd)
        {
            _networkStatusWindows.Remove(hwnd);
        }

        public string StorageFolder(StorageSpecification storageSpec)
        {
            var folder = Path.Combine(RootFolder, storageSpec.UserPreference.ToString(), storageSpec.Project.ToString(), storageSpec.ProjectFolder ?? "");
            return Directory.CreateDirectory(folder).FullName;
        }

        /// <summary>
        /// Adds the signed-in user's profile items to the given collection.
        /// </summary>
        public UserInfoResponse GetUserInfo(NameValueCollection keysToGet)
        {
            return ForCurrentUser(user => keysToGet.Add(user.Profile));
        }

        public UserInfoResponse PutUserInfo(NameValueCollection valuesToWrite)
        {
            return ForCurrentUser(user =>
            {
                foreach (string key in valuesToWrite) user.Profile[key] = valuesToWrite[key];
            });
        }

        public UserInfoResponse DeleteUserInfo(string itemName)
        {
            return ForCurrentUser(user =>
            {
                if (user.Profile[itemName] == null) return Failure(ErrorCodes.ItemNotFound);
                user.Profile.Remove(itemName);
                return null;
            });
        }

        public UserInfoResponse GetAvatarToFile(string fileName)
        {
            return CopyOut("avatar", fileName);
        }

        public UserInfoResponse GetAboutMeToFile(string fileName)
        {
            return CopyOut("aboutme", fileName);
        }

        public UserInfoResponse PutAvatarFromFile(string fileName)
        {
            return CopyIn(fileName, "avatar");
        }

        public UserInfoResponse PutAboutMeFromFile(string fileName)
        {
            return CopyIn(fileName, "aboutme");
        }

        private UserInfoResponse CopyOut(string storedName, string fileName)
        {
            return ForCurrentUser(user =>
            {
                var stored = Path.Combine(user.UserAccount.HomeFolder, storedName);
                if (!File.Exists(stored)) return Failure(ErrorCodes.FileNotFound);
                File.Copy(stored, fileName, true);
                return new UserInfoResponse { SaveAsFileName = Path.GetFullPath(fileName) };
            });
        }

        private UserInfoResponse CopyIn(string fileName, string storedName)
        {
            return ForCurrentUser(user =>
            {
                if (!File.Exists(fileName)) return Failure(ErrorCodes.FileNotFound);
                Directory.CreateDirectory(user.UserAccount.HomeFolder);
                File.Copy(fileName, Path.Combine(user.UserAccount.HomeFolder, storedName), true);
                return null;
            });
        }

        private UserInfoResponse ForCurrentUser(Action<IxtelinUser> work)
        {
            return ForCurrentUser(user =>
            {
                work(user);
                return null;
            });
        }

        /// <summary>
        /// Runs work for the signed-in user; its answer, or success when it answers null.
        /// </summary>
        private UserInfoResponse ForCurrentUser(Func<IxtelinUser, UserInfoResponse> work)
        {
            if (CurrentUser == null) return Failure(ErrorCodes.NotSignedIn);
            return work(CurrentUser) ?? new UserInfoResponse();
        }

        private static UserInfoResponse Failure(int errorCode)
        {
            var response = new UserInfoResponse { Status = UserInfoStatus.Failure };
            response.ErrorCodes.Add(errorCode);
            return response;
        }
    }
}
