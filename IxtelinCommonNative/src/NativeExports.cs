/*
 * Bridges native callers to the login, storage, feedback, logging and user-profile services of the
 * shared MainStorage singleton, plus SystemInfo, Dialogs, IxtelinLogins and SavedCredentials. Most
 * entry points build managed strings from null-terminated UTF-16 buffers, call one of these
 * services, and turn the response into a native status enum. Outgoing text goes through
 * copyString, which takes the destination size in bytes and truncates to fit. Failed requests copy
 * as many error codes as fit in the int slots from errorCode0 to the end of the request struct.
 * RZStorageInitialize and RZStorageShutdown pass straight through to the singleton's Initialize
 * and Shutdown.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using Ixtelin.Emily.Common;
using Ixtelin.Emily.Settings;
using Ixtelin.Storage;

namespace Ixtelin.IxtelinCommonNative
{
    /// <summary>
    /// Static entry points that share no state of their own; any state lives in the singletons they
    /// call, so call order matters only as those singletons require.
    /// </summary>
    internal static class NativeExports
    {
        internal static bool RZAutoLoginEnabled()
        {
            return IxtelinLogins.AutoLoginEnabled;
        }

        internal static bool RZTryAutoLogin()
        {
            return Singleton<MainStorage>.Instance.TryAutoLogin();
        }

        internal static bool RZTryLastLogin()
        {
            return Singleton<MainStorage>.Instance.TryLastLogin();
        }

        internal static bool RZRequestLogin()
        {
            // false and true are the only difference between this and RZChangeUser; both return
            // the dialog's result.
            return Dialogs.IxtelinLogin(false);
        }

        internal static bool RZChangeUser()
        {
            return Dialogs.IxtelinLogin(true);
        }


        internal static unsafe RZSC_Error_t RZGetSavedCredentials(RZSC_SavedCredentials* savedCredentials)
        {
            // A null result from LoadCredentials means nothing is stored, and the struct is then
            // left untouched.
            SavedCredentials credentials = SavedCredentials.LoadCredentials();
            if (credentials == null)
                return RZSC_Error_t.eNoSavedCredentials;

            // copyString takes 510 as a byte count, which is 255 characters, so each field keeps
            // at most 254 characters plus the terminator. The copy statuses are not checked, so a
            // failed copy still returns eSuccess.
            copyString(credentials.UserName, savedCredentials->userName, 510);
            copyString(credentials.GetPassword(), savedCredentials->password, 510);
            return RZSC_Error_t.eSuccess;
        }


        internal static unsafe RZSC_Error_t RZGetCurrentUser(RZSC_CurrentUser* currentUser)
        {
            // A null CurrentUser means no one is logged in, and the output struct is left
            // unchanged.
            IxtelinUser user = Singleton<MainStorage>.Instance.CurrentUser;
            if (user == null)
                return RZSC_Error_t.eNoCurrentUser;

            copyString(user.EMailAddress, currentUser->emailAddress, 510);
            copyString(user.ServerID, currentUser->serverID, 510);
            copyString(user.ServerToken, currentUser->serverToken, 510);
            // Unlike the other fields, this one reads through UserAccount, so it depends on that
            // object being present on a current user.
            copyString(user.UserAccount.HomeFolder, currentUser->homeFolder, 510);
            // A plain value field, so it is assigned directly rather than going through
            // copyString.
            currentUser->offlineMode = user.OfflineMode;
            return RZSC_Error_t.eSuccess;
        }


        internal static unsafe RZSC_Error_t RZLogin(RZSC_LoginRequest* request)
        {
            // new string(char*) reads up to the first null character, so both fields must be
            // null-terminated inside the struct.
            string userName = new string(request->userName);
            string password = new string(request->password);
            LoginResponse response = Singleton<MainStorage>.Instance.Authenticate(new LoginRequest(userName, password));
            if (response.Status == LoginStatus.Success)
            {
                // Clearing the count on success keeps the caller from reading codes left over from
                // an earlier failed call.
                request->numErrorCodes = 0;
                return RZSC_Error_t.eSuccess;
            }

            // return error
            //
            int capacity = (int)((sizeof(RZSC_LoginRequest) - ((byte*)&request->errorCode0 - (byte*)request)) / sizeof(int));
            // Extra codes beyond capacity are dropped, and numErrorCodes reports only how many
            // were written.
            int count = Math.Min(response.ErrorCodes.Count, capacity);
            request->numErrorCodes = count;
            for (int loop = 0; loop < count; ++loop)
                (&request->errorCode0)[loop] = Convert.ToInt32(response.ErrorCodes[loop]);

            return RZSC_Error_t.eGeneralError;
        }


        internal static unsafe RZSC_Error_t RZRegister(RZSC_RegisterRequest* request)
        {
            // All three buffers are read as null-terminated strings; the register call receives
            // the confirmation as given.
            string emailAddress = new string(request->emailAddress);
            string password = new string(request->password);
            string confirmPassword = new string(request->confirmPassword);
            RegisterUserResponse response = Singleton<MainStorage>.Instance.RegisterUser(new RegisterUserRequest(emailAddress, password, confirmPassword));
            if (response.Status == RegisterUserStatus.Success)
            {
                request->numErrorCodes = 0;
                return RZSC_Error_t.eSuccess;
            }

            // return error
            //
            int capacity = (int)((sizeof(RZSC_RegisterRequest) - ((byte*)&request->errorCode0 - (byte*)request)) / sizeof(int));
            int count = Math.Min(response.ErrorCodes.Count, capacity);
            request->numErrorCodes = count;
            for (int loop = 0; loop < count; ++loop)
                (&request->errorCode0)[loop] = Convert.ToInt32(response.ErrorCodes[loop]);

            // Any non-success status maps to eGeneralError; the detail travels only in the copied
            // error codes.
            return RZSC_Error_t.eGeneralError;
        }


        internal static unsafe RZSC_ChangePasswordStatus_t RZChangePassword(RZSC_ChangePasswordRequest* request)
        {
            unsafe
            {
                // Without a logged-in user there is nothing to change, so one code is written into
                // the first slot and the failure status is returned.
                if (Singleton<MainStorage>.Instance.CurrentUser == null)
                {
                    request->numErrorCodes = 1;
                    request->errorCode0 = 4001;
                    return RZSC_ChangePasswordStatus_t.eChangePasswordFailure;
                }

                // change my password
                //
                ChangePasswordResponse response = Singleton<MainStorage>.Instance.CurrentUser.ChangePassword(new string(request->newPassword), new string(request->newPasswordConfirm), new string(request->oldPassword));
                if (response.Status == ChangePasswordStatus.Success)
                {
                    request->numErrorCodes = 0;
                    return RZSC_ChangePasswordStatus_t.eChangePasswordSuccess;
                }

                // return error
                //
                int capacity = (int)((sizeof(RZSC_ChangePasswordRequest) - ((byte*)&request->errorCode0 - (byte*)request)) / sizeof(int));
                int count = Math.Min(response.ErrorCodes.Count, capacity);
                request->numErrorCodes = count;
                for (int loop = 0; loop < count; ++loop)
                    (&request->errorCode0)[loop] = Convert.ToInt32(response.ErrorCodes[loop]);

                // This error status is separate from the no-user failure returned earlier, so
                // callers can tell the two cases apart.
                return RZSC_ChangePasswordStatus_t.eChangePasswordError;
            }
        }


        internal static unsafe RZSC_Error_t RZSaveLogin(RZSC_LoginRequest* request, bool stayLoggedIn)
        {
            unsafe
            {
                // save the login information
                //
                string userName = new string(request->userName);
                string password = new string(request->password);
                // Stores the pair through IxtelinLogins without authenticating it, and
                // stayLoggedIn is passed through unchanged.
                IxtelinLogins.AddLogin(userName, password, stayLoggedIn);

                // No result comes back from AddLogin, so success is reported unconditionally.
                return RZSC_Error_t.eSuccess;
            }
        }


        internal static RZSC_Error_t RZLogout()
        {
            // Logout returns nothing here, so the caller always receives eSuccess.
            Singleton<MainStorage>.Instance.Logout();
            return RZSC_Error_t.eSuccess;
        }


        internal static RZSC_LoginStatus_t RZSwitchToOnlineMode()
        {
            // Reuses the managed result's numeric value as the native enum, so the two enums must
            // keep matching values.
            return (RZSC_LoginStatus_t)Singleton<MainStorage>.Instance.SwitchToOnlineMode();
        }


        internal static unsafe RZSC_Error_t RZGetPasswordResetUrl(char* buf, uint buf_size)
        {
            string passwordResetURL = Singleton<MainStorage>.Instance.GetPasswordResetURL();

            unsafe
            {
                // buf_size is in bytes; copyString halves it to get the character capacity.
                return copyString(passwordResetURL, buf, buf_size);
            }
        }


        internal static void RZRegisterPlugin()
        {
        }

        internal static void RZRegisterUnPlug()
        {
        }

        internal static unsafe int RZSubmitFeedbackReport(RZSC_FeedbackProduct_t product, RZSC_FeedbackCategory_t category,
            char* title, char* description, bool includeLogFiles)
        {
            unsafe
            {
                // Title and description must be null-terminated; the return value from the
                // singleton goes back to the caller unchanged.
                return Singleton<MainStorage>.Instance.SubmitFeedbackReport(product, category, new string(title), new string(description), includeLogFiles);
            }
        }

        internal static unsafe int RZSubmitFeedbackReport2(RZSC_FeedbackProduct_t product, RZSC_FeedbackCategory_t category,
            char* title, char* description, bool includeLogFiles, char* supplementalData)
        {
            unsafe
            {
                // The same as RZSubmitFeedbackReport, with one more null-terminated string passed
                // through.
                return Singleton<MainStorage>.Instance.SubmitFeedbackReport(product, category, new string(title), new string(description), includeLogFiles, new string(supplementalData));
            }
        }

        internal static unsafe int RZSubmitFeedbackReport3(RZSC_FeedbackProduct_t product, RZSC_FeedbackCategory_t category,
            char* title, char* description, bool includeLogFiles, char* supplementalData, RZSC_SupplementalFiles* supplementalFiles)
        {
            string[] supportingFilesArray;

            unsafe
            {
                // With zero files, a null array is passed on rather than an empty one.
                if (supplementalFiles->numFiles == 0)
                    supportingFilesArray = null;
                else
                {
                    supportingFilesArray = new string[supplementalFiles->numFiles];

                    // File names start 4 bytes into the struct, right after the count field.
                    char* file = (char*)((byte*)supplementalFiles + 4);
                    for (uint loop = 0; loop < supplementalFiles->numFiles; ++loop)
                    {
                        if (file == null)
                            supportingFilesArray[loop] = null;
                        else
                            supportingFilesArray[loop] = new string(file);

                        // Each entry is 256 characters wide (512 bytes), so entry n starts at byte
                        // 4 + n * 512. For example, entry 2 starts at byte 1028.
                        file += 256;    // next file entry
                    }
                }

                // The array of names is handed over with the other report fields, in the same
                // order as the shorter overloads.
                return Singleton<MainStorage>.Instance.SubmitFeedbackReport(product, category, new string(title), new string(description), includeLogFiles, new string(supplementalData), supportingFilesArray);
            }
        }


        internal static unsafe RZSC_Error_t RZEnableLogging(char* logRoot)
        {
            unsafe
            {
                // Log4netLogger.Configure gets this root together with the "config.log4net" name,
                // so log setup depends on the caller's path.
                string root = new string(logRoot);

                // initialize Log4Net system with my Log4netLogger, but with custom configure for logging to logroot directory
                //
                Log4netLogger.Configure(root, "config.log4net");

                return RZSC_Error_t.eSuccess;
            }
        }

        internal static unsafe void RZWriteLogEntry(char* logMessage)
        {
            unsafe
            {
                // Each call creates a new managed copy of the message before passing it to the
                // singleton.
                Singleton<MainStorage>.Instance.WriteLogEntry(new string(logMessage));
            }
        }


        internal static unsafe void RZRegisterForNetworkStatus(HWND__* hWnd)
        {
            unsafe
            {
                // The window handle is passed as an IntPtr, and RZUnRegisterForNetworkStatus must
                // use the same handle to undo this.
                Singleton<MainStorage>.Instance.RegisterForNetworkStatus((IntPtr)hWnd);
            }
        }


        internal static unsafe void RZUnRegisterForNetworkStatus(HWND__* hWnd)
        {
            unsafe
            {
                Singleton<MainStorage>.Instance.UnRegisterForNetworkStatus((IntPtr)hWnd);
            }
        }


        internal static bool RZNetworkIsUp()
        {
            // Reads the singleton's current flag, with no network check made in this call.
            return Singleton<MainStorage>.Instance.NetworkIsUp;
        }


        internal static unsafe bool RZWriteSettingString(RZSC_StorageSpecification* storageSpec, char* settingName, char* buf)
        {
            // Returns false without reading or writing any of its arguments; the other setting
            // readers and writers below do the same.
            return false;
        }

        internal static unsafe bool RZWriteSettingBytes(RZSC_StorageSpecification* storageSpec, char* settingName, byte* buf, uint write_length)
        {
            return false;
        }

        internal static unsafe bool RZWriteSettingByte(RZSC_StorageSpecification* storageSpec, char* settingName, byte value)
        {
            return false;
        }

        internal static unsafe bool RZWriteSettingWord(RZSC_StorageSpecification* storageSpec, char* settingName, ushort value)
        {
            return false;
        }

        internal static unsafe bool RZWriteSettingDWord(RZSC_StorageSpecification* storageSpec, char* settingName, uint value)
        {
            return false;
        }

        internal static unsafe bool RZReadSettingString(RZSC_StorageSpecification* storageSpec, char* settingName, char* buf, uint buf_length, uint actual_length)
        {
            return false;
        }

        internal static unsafe bool RZReadSettingBytes(RZSC_StorageSpecification* storageSpec, char* settingName, byte* buf, uint buf_length, uint actual_length)
        {
            return false;
        }

        internal static unsafe bool RZReadSettingByte(RZSC_StorageSpecification* storageSpec, char* settingName, byte* value)
        {
            return false;
        }

        internal static unsafe bool RZReadSettingWord(RZSC_StorageSpecification* storageSpec, char* settingName, ushort* value)
        {
            return false;
        }

        internal static unsafe bool RZReadSettingDWord(RZSC_StorageSpecification* storageSpec, char* settingName, uint* value)
        {
            return false;
        }


        internal static RZSC_Error_t RZStorageInitialize(RZSC_Project_t project)
        {
			// Sets up the singleton for the given project. The later storage calls go through this
			// same instance.
			Singleton<MainStorage>.Instance.Initialize(project);
            return RZSC_Error_t.eSuccess;
        }


        internal static RZSC_Error_t RZStorageShutdown()
        {
			// The return value does not reflect the result of Shutdown, because that call returns
			// nothing here.
			Singleton<MainStorage>.Instance.Shutdown();
            return RZSC_Error_t.eSuccess;
        }


        internal static unsafe RZSC_Error_t RZGetStorageFolder(RZSC_StorageSpecification* storageSpec, char* buf, uint buf_size)
        {
            // Converts the native spec first, so its ProjectFolder must be null-terminated.
            StorageSpecification rzStorageSpec = getStorageSpec(storageSpec);
            unsafe
            {
                return copyString(Singleton<MainStorage>.Instance.StorageFolder(rzStorageSpec), buf, buf_size);
            }
        }


        internal static unsafe RZSC_Error_t RZGetProjectFolder(RZSC_UserPreference_t userPreference, RZSC_Project_t project, char* buf, uint buf_size)
        {
            StorageSpecification rzStorageSpec = new StorageSpecification();
            rzStorageSpec.UserPreference = (Storage_UserPreference)userPreference;
            rzStorageSpec.Project = (Storage_Project)project;
            // An empty ProjectFolder asks StorageFolder for the project's own folder rather than a
            // subfolder inside it.
            rzStorageSpec.ProjectFolder = "";

            unsafe
            {
                string storageFolder = Singleton<MainStorage>.Instance.StorageFolder(rzStorageSpec);
                return copyString(storageFolder, buf, buf_size);
            }
        }


        internal static unsafe RZSC_Error_t RZGetProjectSubFolder(RZSC_UserPreference_t userPreference, RZSC_Project_t project, char* projectFolder, char* buf, uint buf_size)
        {
            StorageSpecification rzStorageSpec = new StorageSpecification();
            rzStorageSpec.UserPreference = (Storage_UserPreference)userPreference;
            rzStorageSpec.Project = (Storage_Project)project;

            unsafe
            {
                // The only difference from RZGetProjectFolder is that ProjectFolder comes from the
                // caller's buffer.
                rzStorageSpec.ProjectFolder = new string(projectFolder);

                string storageFolder = Singleton<MainStorage>.Instance.StorageFolder(rzStorageSpec);
                return copyString(storageFolder, buf, buf_size);
            }
        }


        internal static unsafe int RzGetSystemInfo(RZSC_SystemInfo* systemInfo)
        {
            unsafe
            {
                // Each field gets 256 bytes, which is 128 characters, so at most 127 characters
                // plus the terminator.
                copyString(Singleton<SystemInfo>.Instance.OSName, (char*)systemInfo->OSName, 256);
                copyString(Singleton<SystemInfo>.Instance.OSVersion, (char*)systemInfo->OSVersion, 256);
                copyString(Singleton<SystemInfo>.Instance.Locale, (char*)systemInfo->Locale, 256);
                copyString(Singleton<SystemInfo>.Instance.Architecture, (char*)systemInfo->Architecture, 256);
                copyString(Singleton<SystemInfo>.Instance.Manufacturer, (char*)systemInfo->Manufacturer, 256);
                copyString(Singleton<SystemInfo>.Instance.Model, (char*)systemInfo->Model, 256);
                copyString(Singleton<SystemInfo>.Instance.SKUNumber, (char*)systemInfo->SKUNumber, 256);
                copyString(Singleton<SystemInfo>.Instance.SystemSN, (char*)systemInfo->SystemSN, 256);
            }
            // Returns 1 whatever the individual copies report.
            return 1;
        }

        internal static unsafe RZSC_COPError_t RZReadUserProfile(RZSC_UserProfile* userProfile)
        {
            unsafe
            {
                // Stays eGeneralFailure when the call fails and returns no error codes.
                RZSC_COPError_t result = RZSC_COPError_t.eGeneralFailure;
                // Starts empty; GetUserInfo fills it, and the loop below reads the rows back out.
                NameValueCollection keysToGet = new NameValueCollection();
                UserInfoResponse results = Singleton<MainStorage>.Instance.GetUserInfo(keysToGet);
                // Reset before the call's outcome is known, so a failed read reports zero rows.
                userProfile->Count = 0;
                if (results.Status == UserInfoStatus.Success)
                {
                    result = RZSC_COPError_t.eSuccessful;
                    // The keys come from keysToGet after GetUserInfo runs, so the rows copied out
                    // are whatever the call placed in that collection, up to the slots of Items.
                    string[] keys = keysToGet.AllKeys;
                    foreach (var k in keys)
                    {
                        if (userProfile->Count >= RZSC_UserProfile.ItemSlots) break;
                        // Each row is 1020 bytes: a 510-byte key followed by a 510-byte value. For
                        // example, row 2 starts 2040 bytes past Items.
                        char* item = (char*)((byte*)&(userProfile->Items) + (userProfile->Count) * 1020);
                        copyString(k, item, 510);
                        // item + 255 is a char offset, 510 bytes in, so the value starts right
                        // after the key's slot.
                        copyString(keysToGet[k], item + 255, 510);
                        ++(userProfile->Count);
                    }
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    // Only the first error code is reported, converted to the native enum by its
                    // numeric value.
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                return result;
            }
        }
        internal static unsafe RZSC_COPError_t RZWriteUserProfile(RZSC_UserProfile* userProfile)
        {
            unsafe
            {
                RZSC_COPError_t result = RZSC_COPError_t.eGeneralFailure;
                NameValueCollection valuesToWrite = new NameValueCollection();
                // Trusts Count from the caller and reads that many 1020-byte rows using the same
                // layout that RZReadUserProfile writes.
                for (int n = 0; n < userProfile->Count; ++n)
                {
                    char* item = (char*)((byte*)&(userProfile->Items) + n * 1020);
                    string key = new string(item);
                    string val = new string(item + 255);
                    // Add keeps duplicate keys by joining their values under one key instead of
                    // replacing the earlier value.
                    valuesToWrite.Add(key, val);
                }
                UserInfoResponse results = Singleton<MainStorage>.Instance.PutUserInfo(valuesToWrite);
                if (results.Status == UserInfoStatus.Success)
                {
                    result = RZSC_COPError_t.eSuccessful;
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                return result;
            }
        }
        internal static unsafe RZSC_COPError_t RZDeleteUserProfileItem(char* itemName)
        {
            unsafe
            {
                RZSC_COPError_t result = RZSC_COPError_t.eGeneralFailure;
                // The item name is read as a null-terminated string and sent as the single key to
                // delete.
                UserInfoResponse results = Singleton<MainStorage>.Instance.DeleteUserInfo(new string(itemName));
                if (results.Status == UserInfoStatus.Success)
                {
                    result = RZSC_COPError_t.eSuccessful;
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                return result;
            }
        }

        internal static unsafe RZSC_COPError_t RZGetAvatarToFile(char* fileName, char* saveAsFileName, uint buf_size)
        {
            unsafe
            {
                RZSC_COPError_t result;
                UserInfoResponse results = Singleton<MainStorage>.Instance.GetAvatarToFile(new string(fileName));
                if (results.Status == UserInfoStatus.Success)
                {
                    // The saved file name is copied out only on success. On failure the caller's
                    // buffer is left as it was.
                    copyString(results.SaveAsFileName, saveAsFileName, buf_size);
                    result = RZSC_COPError_t.eSuccessful;
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                else
                {
                    result = RZSC_COPError_t.eGeneralFailure;
                }
                return result;
            }
        }

        internal static unsafe RZSC_COPError_t RZGetAboutMeToFile(char* fileName, char* saveAsFileName, uint buf_size)
        {
            unsafe
            {
                RZSC_COPError_t result;
                UserInfoResponse results = Singleton<MainStorage>.Instance.GetAboutMeToFile(new string(fileName));
                if (results.Status == UserInfoStatus.Success)
                {
                    // Same as the avatar path: the output name is written only when the status is
                    // Success.
                    copyString(results.SaveAsFileName, saveAsFileName, buf_size);
                    result = RZSC_COPError_t.eSuccessful;
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                else
                {
                    result = RZSC_COPError_t.eGeneralFailure;
                }
                return result;
            }
        }


        internal static unsafe RZSC_COPError_t RZPutAvatarFromFile(char* fileName)
        {
            unsafe
            {
                RZSC_COPError_t result;
                // The file name goes to the singleton as given; the result maps to the native enum
                // as in the other profile calls.
                UserInfoResponse results = Singleton<MainStorage>.Instance.PutAvatarFromFile(new string(fileName));
                if (results.Status == UserInfoStatus.Success)
                {
                    result = RZSC_COPError_t.eSuccessful;
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                else
                {
                    result = RZSC_COPError_t.eGeneralFailure;
                }
                return result;
            }
        }

        internal static unsafe RZSC_COPError_t RZPutAboutMeFromFile(char* fileName)
        {
            unsafe
            {
                RZSC_COPError_t result;
                // Maps its result the same way as RZPutAvatarFromFile: success, then the first
                // error code, then general failure.
                UserInfoResponse results = Singleton<MainStorage>.Instance.PutAboutMeFromFile(new string(fileName));
                if (results.Status == UserInfoStatus.Success)
                {
                    result = RZSC_COPError_t.eSuccessful;
                }
                else if (results.ErrorCodes.Count > 0)
                {
                    result = (RZSC_COPError_t)Convert.ToInt32(results.ErrorCodes[0]);
                }
                else
                {
                    result = RZSC_COPError_t.eGeneralFailure;
                }
                return result;
            }
        }


        #region Private methods
        /// <summary>
        /// Binds the CRT's secure wide-string copy, which returns 0 on success and copies at most
        /// count characters, then adds a terminator.
        /// </summary>
        [DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern unsafe int wcsncpy_s(char* strDest, uint numberOfElements, char* strSource, uint count);


        /// <summary>
        /// buf_size is a byte count. The string is marshalled to unmanaged memory, measured,
        /// truncated to fit, and copied into buf. A null buf gives eInvalidArgument, and a null
        /// marshalled pointer gives eGeneralError.
        /// </summary>
        internal static unsafe RZSC_Error_t copyString(string managedString, char * buf, uint buf_size)
        {
            RZSC_Error_t result = RZSC_Error_t.eGeneralError;

            if (IntPtr.Zero != (IntPtr)buf)
            {
                // get a NON-MANAGED const string
                IntPtr ptr = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(managedString);
                unsafe
                {
                    char * p = (char*)ptr;
                    if (null != p)
                    {
                        char * q = p;
                        while (0 != *q) ++q;                 // q = p + str.Length;

                        // Halving the byte distance gives the character count. For example, a
                        // 12-character string spans 24 bytes and yields 12.
                        uint str_bufsize = (uint)((((int)q) - ((int)p)) >> 1);
                        uint buf_numChars = buf_size >> 1;
                        // Leaves one character for the terminator. For example, with buf_size 510
                        // the capacity is 255, and a 300-character string is cut to 254.
                        if (str_bufsize >= buf_numChars)
                        {
                            str_bufsize = buf_numChars - 1;
                        }
                        // The 0 result comes from wcsncpy_s and means the copy succeeded.
                        if (0 == wcsncpy_s(buf, buf_numChars, p, str_bufsize))
                        {
                            result = RZSC_Error_t.eSuccess;
                        }
                        else
                        {
                            result = RZSC_Error_t.eBufferCopyFailed;
                        }

                        // free the native const string
                        System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)p);
                    }
                    else
                    {
                        result = RZSC_Error_t.eGeneralError;
                    }
                }
            }
            else
            {
                result = RZSC_Error_t.eInvalidArgument;
            }

            return result;
        }


        /// <summary>
        /// Casts the two enum fields by numeric value and reads ProjectFolder as a null-terminated
        /// string. A null storageSpec pointer is not checked.
        /// </summary>
        internal static unsafe StorageSpecification getStorageSpec(RZSC_StorageSpecification* storageSpec)
        {
            StorageSpecification rzStorageSpec = new StorageSpecification();
            unsafe
            {
                rzStorageSpec.UserPreference = (Storage_UserPreference)storageSpec->UserPreferenceType;
                rzStorageSpec.Project = (Storage_Project)storageSpec->ProjectType;
                rzStorageSpec.ProjectFolder = new string(storageSpec->ProjectFolder);
            }

            return rzStorageSpec;
        }
        #endregion
    }
}
