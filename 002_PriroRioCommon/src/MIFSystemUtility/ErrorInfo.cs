/*
 * Reads the error message and details currently reported by the native MIFSystemUtility library,
 * converting each returned ANSI pointer into a managed string.
 */
using System;
using System.Runtime.InteropServices;

namespace PriroRio.Common.MIFSystemUtility
{
  /// <summary>
  /// Class ErrorInfo.
  /// </summary>
  public class ErrorInfo
  {
    /// <summary>
    /// Gets the message.
    /// </summary>
    /// <returns>String.</returns>
    public String GetMessage()
    {
      return Marshal.PtrToStringAnsi(UnsafeNativeMethods.MIFSystemUtility_GetErrorMessage());
    }

    /// <summary>
    /// Gets the details.
    /// </summary>
    /// <returns>String.</returns>
    public String GetDetails()
    {
      return Marshal.PtrToStringAnsi(UnsafeNativeMethods.MIFSystemUtility_GetErrorDetails());
    }

    /// <summary>
    /// Each accessor calls into the library anew, so its result reflects the error state at call
    /// time; a null pointer comes back as a null string.
    /// </summary>
    internal class UnsafeNativeMethods
    {
      [DllImport("MIFSystemUtility.dll")]
      public static extern IntPtr MIFSystemUtility_GetErrorMessage();
      [DllImport("MIFSystemUtility.dll")]
      public static extern IntPtr MIFSystemUtility_GetErrorDetails();
    }
  }
}
