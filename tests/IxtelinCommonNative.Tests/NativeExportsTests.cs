/*
 * Exercises the exported functions of NativeExports the way a native caller would: request structs
 * live on the stack or in raw memory, strings go into their fixed char fields with a terminating
 * '\0', and answers are read back from the same structs or from caller buffers. Each test points
 * the process-wide MainStorage at its own temporary root and initializes it in the constructor,
 * then shuts it down and deletes that root in Dispose. Accounts stay in the singleton's memory
 * across tests, so each test registers a fresh address. Buffer sizes passed to the exports are
 * twice their char counts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Ixtelin.Emily.Common;
using Ixtelin.IxtelinCommonNative;
using Ixtelin.Storage;
using Xunit;

// MainStorage is one instance for the process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtelin.IxtelinCommonNative.Tests
{
    /// <summary>
    /// Calls NativeExports as a native caller would, with the structs in native memory.
    /// </summary>
    public unsafe class NativeExportsTests : IDisposable
    {
        /// <summary>
        /// The same process-wide instance the exports work on; tests read it to check results and
        /// write to it to set up state.
        /// </summary>
        private static MainStorage Storage => Singleton<MainStorage>.Instance;
        /// <summary>
        /// A new root per test, so saved logins, storage folders and feedback reports never carry
        /// over; Dispose deletes it.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "native-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shutdown only signs out and never clears registered accounts, so reusing an address
        /// across tests would make registration fail with EmailTaken.
        /// </summary>
        private readonly string _email = Guid.NewGuid().ToString("N") + "@example.com";

        public NativeExportsTests()
        {
            // Set before initializing so every folder, report and saved login file the test makes
            // lands under this test's root.
            Storage.RootFolder = _root;
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZStorageInitialize(RZSC_Project_t.eProjectClient));
        }

        public void Dispose()
        {
            // Signs the current user out before the root is deleted, so the next test starts with
            // nobody signed in.
            NativeExports.RZStorageShutdown();
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Copies text into a fixed char field and ends it with '\0'. Nothing checks the field's
        /// size, so text must be shorter than the field; "pw" writes 'p', 'w', '\0'.
        /// </summary>
        private static void Fill(char* field, string text)
        {
            text.AsSpan().CopyTo(new Span<char>(field, text.Length));
            field[text.Length] = '\0';
        }

        /// <summary>
        /// Reads count ints starting at errorCode0, treating the error code fields as one
        /// contiguous array.
        /// </summary>
        private static int[] Codes(int* first, int count) => new Span<int>(first, count).ToArray();

        private RZSC_Error_t Register(string email, string password, string confirm)
        {
            RZSC_RegisterRequest request = default;
            Fill(request.emailAddress, email);
            Fill(request.password, password);
            Fill(request.confirmPassword, confirm);
            return NativeExports.RZRegister(&request);
        }

        /// <summary>
        /// The refused codes are read back out of the request after the call, because the export
        /// writes them into the struct it was given.
        /// </summary>
        private static RZSC_Error_t Login(string user, string password, out int[] codes)
        {
            RZSC_LoginRequest request = default;
            Fill(request.userName, user);
            Fill(request.password, password);
            var result = NativeExports.RZLogin(&request);
            codes = Codes(&request.errorCode0, request.numErrorCodes);
            return result;
        }

        /// <summary>
        /// Registers and logs in with the password "pw"; both steps are asserted, so a failed setup
        /// stops the test at that point.
        /// </summary>
        private void SignIn(string email)
        {
            Assert.Equal(RZSC_Error_t.eSuccess, Register(email, "pw", "pw"));
            Assert.Equal(RZSC_Error_t.eSuccess, Login(email, "pw", out _));
        }

        private static void SaveLogin(string user, string password, bool stayLoggedIn)
        {
            RZSC_LoginRequest request = default;
            Fill(request.userName, user);
            Fill(request.password, password);
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZSaveLogin(&request, stayLoggedIn));
        }

        /// <summary>
        /// Gives null whenever RZGetCurrentUser does not report success, for example after a
        /// logout.
        /// </summary>
        private static string CurrentEmail()
        {
            RZSC_CurrentUser user = default;
            return NativeExports.RZGetCurrentUser(&user) == RZSC_Error_t.eSuccess ? new string(user.emailAddress) : null;
        }

        [Fact]
        public void RegisterThenSignInWithRefusedCodesCopied()
        {
            Assert.Equal(RZSC_Error_t.eSuccess, Register(_email, "pw", "pw"));

            // A wrong password fails with eGeneralError and only the WrongPassword code; an
            // unknown user would have produced UnknownUser instead.
            Assert.Equal(RZSC_Error_t.eGeneralError, Login(_email, "bad", out var codes));
            Assert.Equal(new[] { ErrorCodes.WrongPassword }, codes);
            // Registering the same address a second time is refused.
            Assert.Equal(RZSC_Error_t.eGeneralError, Register(_email, "pw", "pw"));
            Assert.Equal(RZSC_Error_t.eSuccess, Login(_email, "pw", out codes));
            Assert.Empty(codes);
            Assert.Equal(_email, CurrentEmail());
        }

        [Fact]
        public void SavedLoginDrivesAutoAndLastLogin()
        {
            RZSC_SavedCredentials saved = default;
            // The fresh root has no saved login file yet, so nothing can be read back.
            Assert.Equal(RZSC_Error_t.eNoSavedCredentials, NativeExports.RZGetSavedCredentials(&saved));
            Assert.Equal(RZSC_Error_t.eSuccess, Register(_email, "pw", "pw"));
            SaveLogin(_email, "pw", false);

            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZGetSavedCredentials(&saved));
            Assert.Equal(_email, new string(saved.userName));
            Assert.Equal("pw", new string(saved.password));
            // With stayLoggedIn false, auto login is off and TryAutoLogin fails without trying,
            // while TryLastLogin still signs in with the saved pair.
            Assert.False(NativeExports.RZAutoLoginEnabled());
            Assert.False(NativeExports.RZTryAutoLogin());
            Assert.True(NativeExports.RZTryLastLogin());

            NativeExports.RZLogout();
            // Saving again overwrites the one saved login, this time with stayLoggedIn true, which
            // is what lets the auto login go ahead.
            SaveLogin(_email, "pw", true);
            Assert.True(NativeExports.RZAutoLoginEnabled());
            Assert.True(NativeExports.RZTryAutoLogin());
            Assert.Equal(_email, CurrentEmail());
        }

        [Fact]
        public void LoginDialogKeepsTheUserAndChangeUserSignsInTheSavedOne()
        {
            // Nobody is signed in and nothing is saved yet, so the request ends with no user.
            Assert.False(NativeExports.RZRequestLogin());
            Assert.Equal(RZSC_Error_t.eSuccess, Register(_email, "pw", "pw"));
            SaveLogin(_email, "pw", false);
            var other = "other-" + _email;
            SignIn(other);

            // A user who is already signed in is kept by a plain request. Changing user signs them
            // out and then signs in the saved login, which belongs to _email.
            Assert.True(NativeExports.RZRequestLogin());
            Assert.Equal(other, CurrentEmail());
            Assert.True(NativeExports.RZChangeUser());
            Assert.Equal(_email, CurrentEmail());
        }

        [Fact]
        public void CurrentUserIsCopiedOut()
        {
            RZSC_CurrentUser user = default;
            // Before anyone signs in, the export reports eNoCurrentUser.
            Assert.Equal(RZSC_Error_t.eNoCurrentUser, NativeExports.RZGetCurrentUser(&user));
            SignIn(_email);

            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZGetCurrentUser(&user));

            Assert.Equal(_email, new string(user.emailAddress));
            // The server id and token are random for each registration and each login, so they are
            // compared with the storage's current user rather than with fixed values.
            Assert.Equal(Storage.CurrentUser.ServerID, new string(user.serverID));
            Assert.Equal(Storage.CurrentUser.ServerToken, new string(user.serverToken));
            // Home folders are made below the storage root, so they fall under this test's root.
            Assert.StartsWith(_root, new string(user.homeFolder));
            Assert.False(user.offlineMode);
        }

        [Fact]
        public void ChangePassword()
        {
            RZSC_ChangePasswordRequest request = default;
            Fill(request.oldPassword, "pw");
            Fill(request.newPassword, "new");
            Fill(request.newPasswordConfirm, "new");
            // Without a signed-in user the call answers eChangePasswordFailure with the literal
            // code 4001, which is not one of the ErrorCodes constants.
            Assert.Equal(RZSC_ChangePasswordStatus_t.eChangePasswordFailure, NativeExports.RZChangePassword(&request));
            Assert.Equal(new[] { 4001 }, Codes(&request.errorCode0, request.numErrorCodes));
            SignIn(_email);

            // The request is reused, so the new password fields still hold "new". A wrong old
            // password gives eChangePasswordError, a different status from the failure above.
            Fill(request.oldPassword, "wrong");
            Assert.Equal(RZSC_ChangePasswordStatus_t.eChangePasswordError, NativeExports.RZChangePassword(&request));
            Assert.Equal(new[] { ErrorCodes.WrongOldPassword }, Codes(&request.errorCode0, request.numErrorCodes));
            // "pw" is shorter than "wrong"; its own '\0' ends the string, so the leftover
            // characters after it are never read.
            Fill(request.oldPassword, "pw");
            Assert.Equal(RZSC_ChangePasswordStatus_t.eChangePasswordSuccess, NativeExports.RZChangePassword(&request));
            Assert.Equal(0, request.numErrorCodes);
            // Logging in with the new password proves the change was stored.
            Assert.Equal(RZSC_Error_t.eSuccess, Login(_email, "new", out _));
        }

        [Fact]
        public void LogoutAndOnlineMode()
        {
            Assert.Equal(RZSC_LoginStatus_t.eLoginNoCurrentUser, NativeExports.RZSwitchToOnlineMode());
            SignIn(_email);
            // Set directly on the storage so that switching online has something to undo.
            Storage.CurrentUser.OfflineMode = true;

            Assert.Equal(RZSC_LoginStatus_t.eLoginSuccess, NativeExports.RZSwitchToOnlineMode());
            Assert.False(Storage.CurrentUser.OfflineMode);
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZLogout());
            Assert.Null(CurrentEmail());
        }

        [Fact]
        public void PasswordResetUrlNamesTheUser()
        {
            SignIn(_email);
            // 200 chars are passed as a size of 400, twice the char count.
            var buffer = stackalloc char[200];

            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZGetPasswordResetUrl(buffer, 400));

            // Only the end of the URL is checked: the signed-in address is appended as an escaped
            // email query.
            Assert.EndsWith("?email=" + Uri.EscapeDataString(_email), new string(buffer));
        }

        [Fact]
        public void FeedbackReportsAreNumberedAndKeepTheirFiles()
        {
            var first = Path.Combine(_root, "first.txt");
            var second = Path.Combine(_root, "second.txt");
            File.WriteAllText(first, "1");
            File.WriteAllText(second, "2");
            RZSC_SupplementalFiles files = default;
            // Two paths are given. The files field holds rows of 256 chars, so the second path
            // starts at offset 256.
            files.numFiles = 2;
            Fill(files.files, first);
            Fill(files.files + 256, second);

            fixed (char* title = "Crash", description = "It stopped", data = "build 7")
            {
                // A fresh root makes the report numbers 1, 2 and 3. Each report's folder is
                // numbered by the existing report folders plus one, and no log files are included.
                Assert.Equal(1, NativeExports.RZSubmitFeedbackReport(RZSC_FeedbackProduct_t.eFeedbackProductClient, RZSC_FeedbackCategory_t.eFeedbackCategoryProblem, title, description, false));
                Assert.Equal(2, NativeExports.RZSubmitFeedbackReport2(RZSC_FeedbackProduct_t.eFeedbackProductDevice, RZSC_FeedbackCategory_t.eFeedbackCategorySuggestion, title, description, false, data));
                Assert.Equal(3, NativeExports.RZSubmitFeedbackReport3(RZSC_FeedbackProduct_t.eFeedbackProductClient, RZSC_FeedbackCategory_t.eFeedbackCategoryProblem, title, description, false, data, &files));
            }

            var reports = Path.Combine(_root, "Machine", "Common", "Feedback");
            Assert.Contains("Category: eFeedbackCategorySuggestion", File.ReadAllText(Path.Combine(reports, "2", "report.txt")));
            Assert.Contains("build 7", File.ReadAllText(Path.Combine(reports, "2", "report.txt")));
            // Report 3 keeps its report.txt beside copies of both supplemental files. The names
            // are sorted because GetFiles gives no set order.
            Assert.Equal(new[] { "first.txt", "report.txt", "second.txt" }, Directory.GetFiles(Path.Combine(reports, "3")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void LogEntriesGoToTheLogRootAndIntoReports()
        {
            var logRoot = Path.Combine(_root, "logs");
            fixed (char* root = logRoot, message = "native caller says hello", title = "t", description = "d")
            {
                // Logging is pointed at a folder under the root; the message written next is
                // checked in ixtelin.log there.
                Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZEnableLogging(root));
                NativeExports.RZWriteLogEntry(message);

                // With includeLogFiles true, the log file is copied into the report's folder,
                // which is checked below.
                Assert.Equal(1, NativeExports.RZSubmitFeedbackReport(RZSC_FeedbackProduct_t.eFeedbackProductClient, RZSC_FeedbackCategory_t.eFeedbackCategoryProblem, title, description, true));
            }

            Assert.Contains("native caller says hello", File.ReadAllText(Path.Combine(logRoot, "ixtelin.log")));
            Assert.True(File.Exists(Path.Combine(_root, "Machine", "Common", "Feedback", "1", "ixtelin.log")));
        }

        [Fact]
        public void NetworkStatus()
        {
            // A made-up handle; it is only registered and unregistered here.
            var window = (HWND__*)0x1234;
            NativeExports.RZRegisterForNetworkStatus(window);

            // Compared with the same system check, so the test passes whether or not the machine
            // is online.
            Assert.Equal(NetworkInterface.GetIsNetworkAvailable(), NativeExports.RZNetworkIsUp());
            NativeExports.RZUnRegisterForNetworkStatus(window);
        }

        [Fact]
        public void StorageAndProjectFoldersAreMadeOnDemand()
        {
            var buffer = stackalloc char[260];
            RZSC_StorageSpecification spec = default;
            spec.UserPreferenceType = RZSC_UserPreference_t.eUserPreferenceMachine;
            spec.ProjectType = RZSC_Project_t.eProjectClient;
            Fill(spec.ProjectFolder, "Cache");

            // 260 chars are passed as 520. The path is built from the preference and project names
            // plus the project folder, and the folder is made on demand.
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZGetStorageFolder(&spec, buffer, 520));
            Assert.Equal(Path.Combine(_root, "Machine", "Client", "Cache"), new string(buffer));
            Assert.True(Directory.Exists(new string(buffer)));
            // Without a subfolder, the answer stops at preference and project, here User/Common.
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZGetProjectFolder(RZSC_UserPreference_t.eUserPreferenceUser, RZSC_Project_t.eProjectCommon, buffer, 520));
            Assert.Equal(Path.Combine(_root, "User", "Common"), new string(buffer));
            fixed (char* sub = "Skins")
            {
                // The subfolder is made on demand too; its existence is checked right after.
                Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.RZGetProjectSubFolder(RZSC_UserPreference_t.eUserPreferenceUser, RZSC_Project_t.eProjectClient, sub, buffer, 520));
            }
            Assert.True(Directory.Exists(Path.Combine(_root, "User", "Client", "Skins")));
        }

        [Fact]
        public void SystemInfoFillsEachField()
        {
            RZSC_SystemInfo info = default;

            // Success is the integer 1 here, not an RZSC_Error_t.
            Assert.Equal(1, NativeExports.RzGetSystemInfo(&info));

            var osName = RuntimeInformation.OSDescription;
            // The expected OS name is cut to its first 127 chars.
            Assert.Equal(osName.Substring(0, Math.Min(osName.Length, 127)), new string((char*)info.OSName));
            Assert.Equal(RuntimeInformation.OSArchitecture.ToString(), new string((char*)info.Architecture));
            Assert.Equal(Environment.OSVersion.Version.ToString(), new string((char*)info.OSVersion));
        }

        [Fact]
        public void ProfileIsWrittenReadAndDeletedThroughTheSlots()
        {
            RZSC_UserProfile profile = default;
            Assert.Equal(RZSC_COPError_t.eNotSignedIn, NativeExports.RZReadUserProfile(&profile));
            SignIn(_email);
            // Items is read as rows of 255 chars, a name followed by its value: item n's name
            // starts at 510n and its value at 510n + 255.
            var items = (char*)&profile.Items;
            profile.Count = 2;
            Fill(items, "nickname");
            Fill(items + 255, "ana");
            Fill(items + 510, "country");
            Fill(items + 765, "PT");

            Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZWriteUserProfile(&profile));
            // Zeroed, so that the read below has to bring the values back from storage.
            profile = default;
            Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZReadUserProfile(&profile));
            Assert.Equal(2, profile.Count);
            // The items come back in the order they were written.
            Assert.Equal("country", new string(items + 510));
            Assert.Equal("PT", new string(items + 765));

            fixed (char* name = "nickname")
            {
                Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZDeleteUserProfileItem(name));
                // Deleting the same item twice gives eItemNotFound on the second call.
                Assert.Equal(RZSC_COPError_t.eItemNotFound, NativeExports.RZDeleteUserProfileItem(name));
            }
            Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZReadUserProfile(&profile));
            Assert.Equal(1, profile.Count);
            // With nickname gone, country moves up to the first slot.
            Assert.Equal("country", new string(items));

            var more = new System.Collections.Specialized.NameValueCollection();
            // ItemSlots more items on top of country make more items than the struct has room for.
            for (var n = 0; n < RZSC_UserProfile.ItemSlots; n++) more.Add("key" + n, "value" + n);
            Storage.PutUserInfo(more);
            // One spare block of 1020 bytes follows the struct. That is one more name and value
            // pair: 2 × 255 chars × 2 bytes.
            var memory = new byte[sizeof(RZSC_UserProfile) + 1020];
            fixed (byte* native = memory)
            {
                Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZReadUserProfile((RZSC_UserProfile*)native));
                // Count sits at offset 0 and is capped at ItemSlots. The spare bytes still being
                // zero shows the read wrote nothing past the struct.
                Assert.Equal(RZSC_UserProfile.ItemSlots, *(int*)native);
            }
            Assert.All(memory.Skip(sizeof(RZSC_UserProfile)), b => Assert.Equal(0, b));
        }

        [Fact]
        public void AvatarAndAboutMeGoBothWays()
        {
            SignIn(_email);
            var avatar = Path.Combine(_root, "me.png");
            var aboutMe = Path.Combine(_root, "me.txt");
            File.WriteAllBytes(avatar, new byte[] { 1, 2, 3 });
            File.WriteAllText(aboutMe, "about me");
            var saveAs = stackalloc char[260];

            fixed (char* avatarIn = avatar, aboutMeIn = aboutMe, avatarOut = avatar + ".out", aboutMeOut = aboutMe + ".out")
            {
                // Nothing has been stored yet, so getting the avatar fails with eFileNotFound.
                Assert.Equal(RZSC_COPError_t.eFileNotFound, NativeExports.RZGetAvatarToFile(avatarOut, saveAs, 520));
                Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZPutAvatarFromFile(avatarIn));
                Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZPutAboutMeFromFile(aboutMeIn));

                Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZGetAvatarToFile(avatarOut, saveAs, 520));
                // saveAs receives the full path of the written file; these paths are already full,
                // so it matches them exactly.
                Assert.Equal(avatar + ".out", new string(saveAs));
                Assert.Equal(RZSC_COPError_t.eSuccessful, NativeExports.RZGetAboutMeToFile(aboutMeOut, saveAs, 520));
                Assert.Equal(aboutMe + ".out", new string(saveAs));
            }
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(avatar + ".out"));
            Assert.Equal("about me", File.ReadAllText(aboutMe + ".out"));
        }

        [Fact]
        public void CopyStringTruncatesOneCharShortAndRefusesNoBuffer()
        {
            var buffer = stackalloc char[10];

            // A size of 20 covers 10 chars, so one is left for '\0': 300 x's come back as 9 x's
            // followed by the terminator.
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.copyString(new string('x', 300), buffer, 20));
            Assert.Equal(new string('x', 9), new string(buffer));
            Assert.Equal(RZSC_Error_t.eSuccess, NativeExports.copyString("abc", buffer, 20));
            Assert.Equal("abc", new string(buffer));
            // A null buffer is refused with eInvalidArgument, and a size of 1 is refused with
            // eBufferCopyFailed.
            Assert.Equal(RZSC_Error_t.eInvalidArgument, NativeExports.copyString("abc", null, 20));
            Assert.Equal(RZSC_Error_t.eBufferCopyFailed, NativeExports.copyString("abc", buffer, 1));
        }

        [Fact]
        public void ErrorCodesAreCutAtTheStructsCapacity()
        {
            RZSC_RegisterRequest request = default;
            // Email and password are left empty and the confirmation differs. Registration
            // produces three codes (EmptyEmail, EmptyPassword, PasswordsDiffer), and EmailTaken is
            // skipped for an empty address.
            Fill(request.confirmPassword, "x");

            Assert.Equal(RZSC_Error_t.eGeneralError, NativeExports.RZRegister(&request));

            // Only two of the three codes come back, the first two in order.
            Assert.Equal(2, request.numErrorCodes);
            Assert.Equal(new[] { ErrorCodes.EmptyEmail, ErrorCodes.EmptyPassword }, Codes(&request.errorCode0, 2));
        }
    }
}
