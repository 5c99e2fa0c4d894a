/*
 * Wraps a native library that opens an installer package, collects requested path properties,
 * resolves them and evaluates installer condition strings. Every call passes only strings and no
 * handle, so the opened package is held by the native library and shared by all NIPaths instances.
 * The finalizer calls Close only for an instance that opened the package and has not closed it, so
 * collecting an earlier instance leaves a later one's package open. The int results are the native
 * return codes, passed back unchanged.
 */
namespace PriroRio.Common.MIFSystemUtility
{
    using System;
    using System.Runtime.InteropServices;

    public class NIPaths
    {
        private bool m_isOpen;

        public NIPaths()
        {
        }

        ~NIPaths()
        {
            if (m_isOpen)
                Close();
        }

        public int Open(string pathToMSI) {
            m_isOpen = true;
            return NativeMethods.NIPaths_Open(pathToMSI);
        }

        public void Close() {
            m_isOpen = false;
            NativeMethods.NIPaths_Close();
        }

        public int AddRequestedPath(string propName)
        {
            return NativeMethods.NIPaths_AddRequestedPath(propName);
        }

        public int AddRequestedPathsFromCondition(string conditionString)
        {
            return NativeMethods.NIPaths_AddRequestedPathsFromCondition(conditionString);
        }

        public int Run() {
            return NativeMethods.NIPaths_Run();
        }

        /// <summary>
        /// Copies the native string pointer into a managed ANSI string; a null pointer yields null.
        /// </summary>
        public string GetProperty(string propName)
        {
            return Marshal.PtrToStringAnsi(NativeMethods.NIPaths_GetProperty(propName));
        }

        public MSICONDITION EvaluateCondition(string conditionString)
        {
            return NativeMethods.NIPaths_EvaluateCondition(conditionString);
        }

        internal class NativeMethods
        {
		/// <summary>
		/// Every import uses the default calling convention and marshals strings as ANSI, one byte
		/// per character.
		/// </summary>
		private const string pathUtilityDLL = "MIFSystemUtility.dll";
		[DllImport(pathUtilityDLL)]
		public static extern int NIPaths_Open([MarshalAs(UnmanagedType.LPStr)] string pathToMSI);
		[DllImport(pathUtilityDLL)]
		public static extern void NIPaths_Close();
		[DllImport(pathUtilityDLL)]
		public static extern int NIPaths_AddRequestedPath([MarshalAs(UnmanagedType.LPStr)]string propName);
		[DllImport(pathUtilityDLL)]
		public static extern int NIPaths_AddRequestedPathsFromCondition([MarshalAs(UnmanagedType.LPStr)] string conditionString);
		[DllImport(pathUtilityDLL)]
		public static extern int NIPaths_Run();
		[DllImport(pathUtilityDLL)]
		public static extern IntPtr NIPaths_GetProperty([MarshalAs(UnmanagedType.LPStr)] string propName);
		[DllImport(pathUtilityDLL)]
		public static extern MSICONDITION NIPaths_EvaluateCondition([MarshalAs(UnmanagedType.LPStr)] string conditionString);
        }
    }
}
