using System.Diagnostics;
using System.IO;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Implementation of a Process Invoker.  IProcessInvoker because
    /// a utility to invoke a external executable.
    /// </summary>
    [PluggableAttribute("Default")]
    public sealed class LaunchProcess : ILaunchProcess
    {
        private Process process;

        #region ILaunchProcess Members

        /// <summary>
        /// Helper method to assist in launching another tool.
        /// </summary>
        /// <param name="exe">Executable to invoke.</param>
        /// <param name="arguments">Arguments to pass to the process.</param>
        /// <param name="waitForFinish">A bool on whether or not to wait for
        /// the process to complete before returning to the caller.</param>
        /// <returns></returns>
        public int Launch(string exe, string arguments, bool waitForFinish)
        {
            return Launch(exe, arguments, waitForFinish, false);
        }

        /// <summary>
        /// Helper method to assist in launching another tool.
        /// </summary>
        /// <param name="exe">Executable to invoke.</param>
        /// <param name="arguments">Arguments to pass to the process.</param>
        /// <param name="waitForFinish">A bool on whether or not to wait for
        /// the process to complete before returning to the caller.</param>
        /// <param name="elevate">Set true to elevate the process (Vista only)</param>
        /// <returns></returns>
        public int Launch(string exe, string arguments, bool waitForFinish, bool elevate)
        {
            try
            {
                process = CreateProcess(exe, arguments, elevate);
                process.Start();

                if (waitForFinish)
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return -1;
            }
            finally
            {
                process.Dispose();
            }
        }

        private static Process CreateProcess(string exe, string arguments, bool elevate)
        {
            Process p = new Process();
            p.StartInfo.FileName = exe;
            p.StartInfo.Arguments = arguments;

            try
            {
                p.StartInfo.WorkingDirectory = new FileInfo(exe).Directory.FullName;
            }
            catch
            {
                //Do nothing here - WorkingDirecotry is not really an issue
            }
            if (elevate && OSUtils.GetCurrentOS() == OSUtils.OSList.Vista)
                p.StartInfo.Verb = @"runas";

            return p;
        }

        #endregion
    }
}
