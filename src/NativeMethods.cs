using System;
using System.Runtime.InteropServices;

namespace ACDMiniClient
{
	static class NativeMethods
	{
		private const uint ES_CONTINUOUS = 0x80000000;
		private const uint ES_SYSTEM_REQUIRED = 0x00000001;

		public enum AppBarDockMode
		{
			None,
			Left,
			Right
		}

		//the window message of WpfAppBarDocker.exe
		[StructLayout(LayoutKind.Sequential)]
		public struct MessageStruct
		{
			public IntPtr hwnd;
			public int msg;
			public IntPtr wParam;
			public IntPtr lParam;
		}

		public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostThreadMessage(uint threadId, uint msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool EnumThreadWindows(uint threadId, EnumThreadDelegate callback, IntPtr lParam);

		[DllImport("gdi32.dll")]
		public static extern int GetDeviceCaps(IntPtr hdc, int index);

		[DllImport("kernel32.dll")]
		private static extern uint SetThreadExecutionState(uint esFlags);

		//keeps the system awake until AllowSleep()
		public static void PreventSleep()
		{
			SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
		}

		public static void AllowSleep()
		{
			SetThreadExecutionState(ES_CONTINUOUS);
		}
	}
}
