/*
 * Wraps user32 calls for passing a string to another window with WM_COPYDATA and for finding a
 * process window by title prefix. SendCopyDataMessage packs the string into COPYDATASTRUCT,
 * GetMessage unpacks it from a received message, and GetBestMainWindowCandidateHWND reads the text
 * of the process's thread windows.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;

namespace ACDMiniClient
{ 
    internal static class UnsafeNative
    {
        public const uint WM_COPYDATA = 0x004A;

        /// <summary>
        /// Managed mirror of the Win32 COPYDATASTRUCT; sequential layout keeps the native field
        /// order, and lpData is marshalled as a UTF-16 string pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;

            public int cbData;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }

        /// <summary>
        /// Sets the foreground window.
        /// </summary>
        /// <param name="hWnd">The handle.</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        public static string GetMessage(int message, IntPtr lParam)
        {
            // Other messages and unreadable structures both give null, so callers can pass every
            // window message through.
            if (message != WM_COPYDATA)
            {
                return null;
            }

            try
            {
                var copyData = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
                return string.Copy(copyData.lpData);
            }
            catch
            {
                return null;
            }
        }

        public const uint WM_GETTEXT = 0x000D;

        [DllImport("User32.dll")] // SendMessage
        static extern Int32 SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        public static void SendCopyDataMessage(IntPtr hwnd, string message, int wParam)
        {
            var data = Encoding.Unicode.GetBytes(message);
            // cbData counts bytes, not characters: UTF-16 bytes plus two for the terminating null,
            // so ab gives 4 + 2 = 6.
            var copyData = new COPYDATASTRUCT
            {
                dwData = IntPtr.Zero,
                lpData = message,
                cbData = data.Length + 2
            };

            // A nonzero reply from the receiving window is treated as failure and raised as a
            // Win32Exception from the last Win32 error.
            if (SendMessage(hwnd, UnsafeNative.WM_COPYDATA, new IntPtr(wParam), ref copyData) != 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, StringBuilder lParam);

        [DllImport("user32.dll")]
        static extern bool EnumThreadWindows(int dwThreadId, EnumThreadDelegate lpfn, IntPtr lParam);
        delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);
        /// <summary>
        /// Gathers the top-level windows of each thread in the process; the callback returns true
        /// so enumeration continues.
        /// </summary>
        static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int processId)
        {
            var handles = new List<IntPtr>();

            foreach (ProcessThread thread in Process.GetProcessById(processId).Threads)
                EnumThreadWindows(thread.Id,
                    (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);

            return handles;
        }

        public static IntPtr GetBestMainWindowCandidateHWND(int processId, string windowName)
        {
            foreach (var windowHwnd in EnumerateProcessWindowHandles(processId))
            {
                var stringBuilder = new StringBuilder(1000);
                // WM_GETTEXT copies at most Capacity characters, 1000 including the null, of the
                // window's text.
                SendMessage(windowHwnd, UnsafeNative.WM_GETTEXT, stringBuilder.Capacity, stringBuilder);
                // A prefix match is enough and the first matching handle wins; IntPtr.Zero means
                // none matched.
                if (stringBuilder.ToString().StartsWith(windowName))
                {
                    return windowHwnd;
                }
            }
            return IntPtr.Zero;
        }
    }
}
