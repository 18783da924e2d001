using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ACDMiniClient
{
	/// <summary >
	/// Helper class containing information about the monitor of a window
	/// </summary >
	class MonitorHelper
	{
		/// <summary >
		/// Constructor reading information about the monitor nearest to the given window
		/// </summary >
		public MonitorHelper(Window owner)
		{
			// Get a handle to the window we want to hit-test
			IntPtr hwnd = new WindowInteropHelper(owner).Handle;

			// Find the monitor closest to the given Win32 window.
			IntPtr hMonitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);

			// Read information about the monitor
			MONITORINFO monitorInfo = new MONITORINFO();
			monitorInfo.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(monitorInfo);

			if (GetMonitorInfo(hMonitor, ref monitorInfo))
			{
				// Construct rectangle in Win32 coordinates
				this.monitorWidthPx = monitorInfo.rcMonitor.right - monitorInfo.rcMonitor.left;
				this.monitorHeightPx = monitorInfo.rcMonitor.bottom - monitorInfo.rcMonitor.top;

				// Get the matrix to convert from Win32 coordinates to Dips
				PresentationSource source = PresentationSource.FromVisual(owner);
				if (source != null)
				{
					Matrix transformToDevice = source.CompositionTarget.TransformFromDevice;
					this.monitorWidthDip = this.monitorWidthPx * transformToDevice.M11;
					this.monitorHeightDip = this.monitorHeightPx * transformToDevice.M22;
				}
			}
		}

		//  DWORD   cbSize;
		//  RECT    rcMonitor;
		//  RECT    rcWork;
		//  DWORD   dwFlags;

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		struct MONITORINFO
		{
			public uint cbSize;
			public RECT rcMonitor;
			public RECT rcWork;
			public uint dwFlags;
		}

		//  LONG    left;
		//  LONG    top;
		//  LONG    right;
		//  LONG    bottom;
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		const int MONITOR_DEFAULTTONEAREST = 2;

		public double monitorWidthDip;
		public double monitorHeightDip;
		public int monitorWidthPx;
		public int monitorHeightPx;

		[System.Runtime.InteropServices.DllImport("user32.dll")]
		static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

		[System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError =true)]
		static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
	}
}
