/*
 * Asks a native license manager client library whether the update service is allowed on this
 * machine. A nested static class declares the library's entry points, and its static constructor
 * loads the library, falling back to a folder read from the registry. IsUpdateServiceAllowed opens
 * a client handle, queries the status, closes the handle and maps the status to a bool. LogRetVal
 * turns any nonzero native return into an exception, which IsUpdateServiceAllowed catches, so
 * every failure yields true.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using StructureMap;

namespace PriroRio.Common
{
    [PluggableAttribute("Default")]
    public sealed class NiLmClient : INiLmClient
    {
        private static class NiLmClientNativeMethods
        {
            /// <summary>
            /// True when the process runs as 64-bit, because pointers are then 8 bytes.
            /// </summary>
            internal static readonly bool IsWindows64NativePath = (IntPtr.Size == 8);

            /// <summary>
            /// The import name and the load name are the same file, so the entry points below bind
            /// to the module that the static constructor loads.
            /// </summary>
            private const string XilmDll = "nilmClient.dll";

            private const string NiLmClientDll = "nilmClient.dll";
            /// <summary>
            /// Registry key under HKEY_LOCAL_MACHINE whose ClientPath value names the folder
            /// holding the library; it is read only when loading by bare name fails.
            /// </summary>
            private const string NiLmClientRegPath = @"SOFTWARE\National Instruments\License Manager";
            private const string NiLmClientRegClientPath = "ClientPath";


            /// <summary>
            /// Native return codes; LogRetVal treats only NiLm_Retval_ok as success.
            /// </summary>
            internal enum NiLm_Retvals
            {
                NiLm_Retval_ok = 0,
                NiLm_Retval_alreadyInitialized = 1,
                NiLm_Retval_failure = 2,
                NiLm_Retval_timeout = 3,
                NiLm_Retval_notInitialized = 4,
                NiLm_Retval_badParameter = 5
            }

            internal enum NiLm_AccessMethod
            {
                NiLm_Access_LocalDisk = 0,
                NiLm_Access_WindowsRegistry = 1,
                NiLm_Access_Network = 2,
                NiLm_Access_LDAP = 3,
                NiLm_Access_DefaultOverride = 4,
                NiLm_Access_NoneSpecified = 5,
                NiLm_Access_Internet = 6,
                NiLm_Access_Other = 7,
            }

            /// <summary>
            /// Status values reported through CNiLmClient_IsUpdateServiceAllowed;
            /// IsUpdateServiceAllowed maps each of these five to a bool.
            /// </summary>
            internal enum UpdateServiceStatusCodes
            {
                NiLm_UpdateServiceAllowed = unchecked((int)0x40010000),
                NiLm_UpdateServiceNotAllowed = unchecked((int)0x40010010),
                NiLm_UpdateService_SubscriptionExpired = unchecked((int)0x40010011),
                NiLm_UpdateService_NoSubscriptionMatched = unchecked((int)0x40010012),
                NiLm_UpdateService_SubscriptionNotRenewable = unchecked((int)0x40010001),
            }


            /// <summary>
            /// Opens a client session and returns its handle through hNiLmClient; the four flags
            /// are marshalled as one-byte booleans.
            /// </summary>
            [DllImport(XilmDll, CharSet = CharSet.Ansi)]
            public static extern int CNiLmClient_Create(
                [In, MarshalAs(UnmanagedType.U1)] bool allowScansForLicenseFile,
                [In, MarshalAs(UnmanagedType.U1)] bool allowMachineDetailsInfo,
                [In, MarshalAs(UnmanagedType.U1)] bool allowInstalledProductInfo,
                [In, MarshalAs(UnmanagedType.U1)] bool allowViaNetworkLicenseServer,
                [In]int timeout,
                [Out]out uint hNiLmClient);

            /// <summary>
            /// Closes the session; the handle is passed by reference so the library can update it.
            /// </summary>
            [DllImport(XilmDll, CharSet = CharSet.Ansi)]
            public static extern int CNiLmClient_Close(
                [In, Out]ref uint hNiLmClient,
                [In]int timeout);

            [DllImport(XilmDll, CharSet = CharSet.Ansi)]
            public static extern int CNiLmClient_IsUpdateServiceAllowed(
                [In]uint hNiLmClient,
                [In]uint timeoutMs,
                [In]int pFilter,
                [Out]out UpdateServiceStatusCodes pUpdateServiceStatus);

            /// <summary>
            /// Runs once, before any member of this class is first used, so the library is already
            /// in memory when the first import is called.
            /// </summary>
            static NiLmClientNativeMethods()
            {
                if (NativeMethodUtils.LoadLibrary(NiLmClientDll) == IntPtr.Zero)
                {
                    // Collect the error,  used for debugging purposes.
                    UInt32 errorNo = NativeMethodUtils.GetLastError();

                    // Failure to load the library.  Try what we did in C++ to see if this works.
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(NiLmClientRegPath))
                    {
                        // Stays empty when the key is missing, and the second load below then
                        // receives an empty name.
                        string newPath = String.Empty;
                        if (key != null)
                        {
                            newPath = AppendBackslash(key.GetValue(NiLmClientRegClientPath) as string);
                            if (newPath != null)
                            {
                                // Adding the folder to the DLL search path also lets dependencies
                                // that sit beside the library resolve.
                                NativeMethodUtils.SetDllDirectory(newPath);
                                newPath = String.Format("{0}{1}", newPath, NiLmClientDll);
                            }
                        }

                        NativeMethodUtils.LoadLibrary(newPath);
                        // Set it back to NULL so we don't screw up the load path, and other DLLs
                        // fail to load.
                        NativeMethodUtils.SetDllDirectory(null);
                    }
                }
            }

            /// <summary>
            /// Returns null or empty input unchanged and appends a backslash only when one is
            /// missing; for example, C:\Lm becomes C:\Lm\ and C:\Lm\ stays as it is.
            /// </summary>
            private static string AppendBackslash(string path)
            {
                if (path == null || path.Length == 0 || path[path.Length - 1] == '\\')
                    return path;
                return path + '\\';
            }
        }

        #region INiLmClient Members

        public NiLmClient()
        {

        }

        public bool IsUpdateServiceAllowed()
        {
            // Starts as true, so a caught failure, or any status outside the switch, leaves the
            // update allowed.
            bool retVal = true;
            try
            {
                uint hClient = 0;
                // The handle must come from Create before the query, and Close follows the query;
                // a nonzero return at any step throws through LogRetVal and skips the remaining
                // calls.
                LogRetVal(NiLmClientNativeMethods.CNiLmClient_Create(true, true, true, true, 0, out hClient));
                NiLmClientNativeMethods.UpdateServiceStatusCodes status;
                // Waits up to 15000 milliseconds for the license status, with a filter of 0.
                LogRetVal(NiLmClientNativeMethods.CNiLmClient_IsUpdateServiceAllowed(hClient, 15000, 0, out status));
                LogRetVal(NiLmClientNativeMethods.CNiLmClient_Close(ref hClient, 0));

                switch (status)
                {
                    case NiLmClientNativeMethods.UpdateServiceStatusCodes.NiLm_UpdateServiceAllowed:
                    case NiLmClientNativeMethods.UpdateServiceStatusCodes.NiLm_UpdateService_SubscriptionNotRenewable:
                        retVal = true;
                        break;
                    case NiLmClientNativeMethods.UpdateServiceStatusCodes.NiLm_UpdateServiceNotAllowed:
                    case NiLmClientNativeMethods.UpdateServiceStatusCodes.NiLm_UpdateService_SubscriptionExpired:
                    case NiLmClientNativeMethods.UpdateServiceStatusCodes.NiLm_UpdateService_NoSubscriptionMatched:
                        retVal = false;
                        break;
                }
            }
            catch (Exception)
            {
                // If something went wrong while trying to do this,  it may indicate the DLL wasn't
                // properly loaded,  or wwas missing.  In this case,  it is safer to
                // continue on with the update and not crash.
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Throws an UpdateServiceException of type ConfigError for any return other than
        /// NiLm_Retval_ok; for example, a return of 2 gives the message NiLmClient DLL call failed:
        /// 2.
        /// </summary>
        private void LogRetVal(int retVal)
        {
            if (retVal != (int)NiLmClientNativeMethods.NiLm_Retvals.NiLm_Retval_ok)
            {
                throw new UpdateServiceException(ErrorType.ConfigError, String.Format("NiLmClient DLL call failed: {0}", retVal.ToString()), false);
            }
        }

    }
}
