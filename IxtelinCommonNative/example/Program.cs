using System;
using System.Runtime.InteropServices;
using Ixtelin.IxtelinCommonNative;

// Does a native caller's part: fills the request structs in native memory, registers, signs in
// with a wrong and then the right password, and reads the current user back.
// Usage: CommonNativeExample EMAIL PASSWORD
unsafe class Program
{
    /// <summary>
    /// Needs an e-mail and a password. Registering first gives the sign-ins an account to find.
    /// </summary>
    static void Main(string[] args)
    {
        NativeExports.RZStorageInitialize(RZSC_Project_t.eProjectClient);

        // Alloc zeroes the block, so string fields start empty and counts start at zero.
        var register = (RZSC_RegisterRequest*)Alloc(sizeof(RZSC_RegisterRequest));
        Fill(register->emailAddress, args[0]);
        Fill(register->password, args[1]);
        Fill(register->confirmPassword, args[1]);
        Console.WriteLine($"RZRegister: {NativeExports.RZRegister(register)}");

        var login = (RZSC_LoginRequest*)Alloc(sizeof(RZSC_LoginRequest));
        Fill(login->userName, args[0]);
        Fill(login->password, args[1] + "-wrong");
        Console.WriteLine($"RZLogin with a wrong password: {NativeExports.RZLogin(login)}, error codes: {string.Join(", ", new Span<int>(&login->errorCode0, login->numErrorCodes).ToArray())}");
        Fill(login->password, args[1]);
        Console.WriteLine($"RZLogin: {NativeExports.RZLogin(login)}");

        var user = (RZSC_CurrentUser*)Alloc(sizeof(RZSC_CurrentUser));
        Console.WriteLine($"RZGetCurrentUser: {NativeExports.RZGetCurrentUser(user)}");
        Console.WriteLine($"  e-mail {new string(user->emailAddress)}, server id {new string(user->serverID)}, home {new string(user->homeFolder)}, offline {user->offlineMode}");

        // The GC never frees AllocHGlobal memory, so each block is freed by hand.
        Marshal.FreeHGlobal((IntPtr)register);
        Marshal.FreeHGlobal((IntPtr)login);
        Marshal.FreeHGlobal((IntPtr)user);
    }

    static void* Alloc(int size)
    {
        var memory = (void*)Marshal.AllocHGlobal(size);
        new Span<byte>(memory, size).Clear();
        return memory;
    }

    /// <summary>
    /// There is no bounds check: the text plus its terminating zero must fit the field. For
    /// example, "abc" takes 4 chars.
    /// </summary>
    static void Fill(char* field, string text)
    {
        text.AsSpan().CopyTo(new Span<char>(field, text.Length));
        field[text.Length] = '\0';
    }
}
