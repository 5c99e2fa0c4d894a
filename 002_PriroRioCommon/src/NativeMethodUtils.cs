/*
 * Declares kernel32 imports for loading native libraries, setting the DLL search directory and
 * reading the last error; the private constructor blocks instances.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeMethodUtils
{
    [DllImport("kernel32.dll")]
    internal static extern IntPtr LoadLibrary(String lpLibFileName);

    [DllImport("kernel32.dll")]
    internal static extern bool SetDllDirectory(String lpPathName);

    [DllImport("kernel32.dll")]
    internal static extern uint GetLastError();

    private NativeMethodUtils()
    {
    }
}
