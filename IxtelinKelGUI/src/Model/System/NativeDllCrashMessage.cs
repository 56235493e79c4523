namespace Ixtelin.Kel.Model.System
{
    /// <summary>
    /// Sent when a native library of the program crashed and left a minidump.
    /// </summary>
    public class NativeDllCrashMessage
    {
        public string MinidumpFilePath { get; set; }
    }
}
