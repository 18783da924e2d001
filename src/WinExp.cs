using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using NLog;

namespace ACDMiniClient
{
    public static class WinExp
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        [Flags]
        public enum KnownFolderFlags : uint
        {
            DontVerify = 0x00004000
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        public static string GetPath(string knownFolderId, KnownFolderFlags flags)
        {
            IntPtr pathPointer;
            Marshal.ThrowExceptionForHR(SHGetKnownFolderPath(new Guid(knownFolderId), (uint)flags, IntPtr.Zero, out pathPointer));
            string path = Marshal.PtrToStringUni(pathPointer);
            Marshal.FreeCoTaskMem(pathPointer);
            return path;
        }

        /// <summary>
        /// Starts the program without a shell and returns its standard output, waiting at most timeoutMillis for it.
        /// </summary>
        public static string ExecWithStdOut(string program, string arguments, int timeoutMillis)
        {
            try
            {
                using (var process = new Process())
                {
                    process.StartInfo.FileName = program;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    var output = process.StandardOutput.ReadToEndAsync();
                    return output.Wait(timeoutMillis) ? output.Result : "";
                }
            }
            catch (Exception ex)
            {
                logger.Error("ExecWithStdOut({0} {1}) - {2}", program, arguments, ex.Message);
                return "";
            }
        }
    }
}
