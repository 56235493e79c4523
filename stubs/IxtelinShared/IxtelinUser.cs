// Stand-ins for the account types of Ixtelin.Storage, the client of the maker's sign-in and
// profile service: a user, the requests and answers of its calls, and their status enums.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Ixtelin.Storage
{
    public enum LoginStatus { Success = 0, Failure = 1, NoCurrentUser = 2 }

    public enum RegisterUserStatus { Success = 0, Failure = 1 }

    public enum ChangePasswordStatus { Success = 0, Failure = 1 }

    public enum UserInfoStatus { Success = 0, Failure = 1 }

    /// <summary>
    /// The error codes the stand-in answers with.
    /// </summary>
    public static class ErrorCodes
    {
        public const int UnknownUser = 1001;
        public const int WrongPassword = 1002;
        public const int EmptyEmail = 2001;
        public const int EmptyPassword = 2002;
        public const int PasswordsDiffer = 2003;
        public const int EmailTaken = 2004;
        public const int WrongOldPassword = 4002;
        public const int NewPasswordsDiffer = 4003;
        public const int NotSignedIn = 2;
        public const int ItemNotFound = 3;
        public const int FileNotFound = 4;
    }

    public class UserAccount
    {
        public string HomeFolder { get; set; }
    }

    public class IxtelinUser
    {
        public string EMailAddress { get; set; }

        public string ServerID { get; set; }

        public string ServerToken { get; set; }

        public UserAccount UserAccount { get; set; }

        public bool OfflineMode { get; set; }

        internal string Password { get; set; }

        internal NameValueCollection Profile { get; } = new NameValueCollection();

        public ChangePasswordResponse ChangePassword(string newPassword, string newPasswordConfirm, string oldPassword)
        {
            var response = new ChangePasswordResponse();
            if (oldPassword != Password) response.ErrorCodes.Add(ErrorCodes.WrongOldPassword);
            if (newPassword != newPasswordConfirm) response.ErrorCodes.Add(ErrorCodes.NewPasswordsDiffer);
            if (response.ErrorCodes.Count > 0)
            {
                response.Status = ChangePasswordStatus.Failure;
                return response;
            }
            Password = newPassword;
            return response;
        }
    }

    public class LoginRequest
    {
        public LoginRequest(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public string Password { get; }
    }

    public class RegisterUserRequest
    {
        public RegisterUserRequest(string emailAddress, string password, string confirmPassword)
        {
            EmailAddress = emailAddress;
            Password = password;
            ConfirmPassword = confirmPassword;
        }

        public string EmailAddress { get; }

        public string Password { get; }

        public string ConfirmPassword { get; }
    }

    public class LoginResponse
    {
        public LoginStatus Status { get; set; }

        public List<int> ErrorCodes { get; } = new List<int>();
    }

    public class RegisterUserResponse
    {
        public RegisterUserStatus Status { get; set; }

        public List<int> ErrorCodes { get; } = new List<int>();
    }

    public class ChangePasswordResponse
    {
        public ChangePasswordStatus Status { get; set; }

        public List<int> ErrorCodes { get; } = new List<int>();
    }

    public class UserInfoResponse
    {
        public UserInfoStatus Status { get; set; }

        public List<int> ErrorCodes { get; } = new List<int>();

        public string SaveAsFileName { get; set; }
    }

    public enum Storage_UserPreference { User = 0, Machine = 1 }

    public enum Storage_Project { Common = 0, Client = 1 }

    public class StorageSpecification
    {
        public Storage_UserPreference UserPreference { get; set; }

        public Storage_Project Project { get; set; }

        public string ProjectFolder { get; set; }
    }
}
