using System.Runtime.InteropServices;

// The C structs and enums of the native interface, as the native callers lay them out: sequential,
// with 2-byte chars. NativeExports names them without a namespace.

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_SavedCredentials
{
    public fixed char userName[255];
    public fixed char password[255];
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_CurrentUser
{
    public fixed char emailAddress[255];
    public fixed char serverID[255];
    public fixed char serverToken[255];
    public fixed char homeFolder[255];
    public bool offlineMode;
}

/// <summary>
/// errorCode0 is the first of the error-code slots; the rest follow it up to the struct's end.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_LoginRequest
{
    public fixed char userName[255];
    public fixed char password[255];
    public int numErrorCodes;
    public int errorCode0;
    public int errorCode1;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_RegisterRequest
{
    public fixed char emailAddress[255];
    public fixed char password[255];
    public fixed char confirmPassword[255];
    public int numErrorCodes;
    public int errorCode0;
    public int errorCode1;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_ChangePasswordRequest
{
    public fixed char oldPassword[255];
    public fixed char newPassword[255];
    public fixed char newPasswordConfirm[255];
    public int numErrorCodes;
    public int errorCode0;
    public int errorCode1;
}

/// <summary>
/// numFiles, then from byte 4 one entry of 256 chars a file.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_SupplementalFiles
{
    public uint numFiles;
    public fixed char files[256 * 4];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct RZSC_SystemInfo
{
    public fixed byte OSName[256];
    public fixed byte OSVersion[256];
    public fixed byte Locale[256];
    public fixed byte Architecture[256];
    public fixed byte Manufacturer[256];
    public fixed byte Model[256];
    public fixed byte SKUNumber[256];
    public fixed byte SystemSN[256];
}

/// <summary>
/// Count, then Items: the start of 8 slots of 1020 bytes, a key of 255 chars then its value of
/// 255 chars.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Size = 4 + RZSC_UserProfile.ItemSlots * 1020)]
internal struct RZSC_UserProfile
{
    public const int ItemSlots = 8;
    public int Count;
    public char Items;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal unsafe struct RZSC_StorageSpecification
{
    public RZSC_UserPreference_t UserPreferenceType;
    public RZSC_Project_t ProjectType;
    public fixed char ProjectFolder[260];
}

/// <summary>
/// The native window handle's type; only pointers to it are passed.
/// </summary>
internal struct HWND__
{
    public int unused;
}

internal enum RZSC_Error_t
{
    eSuccess = 0,
    eGeneralError,
    eNoSavedCredentials,
    eNoCurrentUser,
    eBufferCopyFailed,
    eInvalidArgument,
}

internal enum RZSC_ChangePasswordStatus_t
{
    eChangePasswordSuccess = 0,
    eChangePasswordFailure,
    eChangePasswordError,
}

/// <summary>
/// Same numbers as the error codes of the storage's user-info calls.
/// </summary>
internal enum RZSC_COPError_t
{
    eSuccessful = 0,
    eGeneralFailure = 1,
    eNotSignedIn = 2,
    eItemNotFound = 3,
    eFileNotFound = 4,
}

/// <summary>
/// Same numbers as Ixtelin.Storage.LoginStatus.
/// </summary>
internal enum RZSC_LoginStatus_t
{
    eLoginSuccess = 0,
    eLoginFailure = 1,
    eLoginNoCurrentUser = 2,
}

/// <summary>
/// Same numbers as Ixtelin.Storage.Storage_Project.
/// </summary>
internal enum RZSC_Project_t
{
    eProjectCommon = 0,
    eProjectClient = 1,
}

/// <summary>
/// Same numbers as Ixtelin.Storage.Storage_UserPreference.
/// </summary>
internal enum RZSC_UserPreference_t
{
    eUserPreferenceUser = 0,
    eUserPreferenceMachine = 1,
}

internal enum RZSC_FeedbackProduct_t
{
    eFeedbackProductClient = 0,
    eFeedbackProductDevice = 1,
}

internal enum RZSC_FeedbackCategory_t
{
    eFeedbackCategoryProblem = 0,
    eFeedbackCategorySuggestion = 1,
}
