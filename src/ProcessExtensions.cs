using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using NLog;

namespace ACDMiniClient
{
	public static class ProcessExtensions
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		//Various additional helper methods for Process.

		public static IntPtr SendMessageToAllProcessWindows(
			this Process p, out IntPtr hwnd,uint msg, IntPtr wParam, IntPtr lParam)
		{
			try
			{
				List<IntPtr> windowHandles = WindowHandles(p);
				hwnd = windowHandles.FirstOrDefault();
				// iterate windowHandles that are / not null? and send the message

				foreach (var hWnd in windowHandles)
				{
					if (hWnd != IntPtr.Zero)
						NativeMethods.SendMessage(hWnd, msg, wParam, lParam);
				}
				return hwnd;
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
			hwnd = IntPtr.Zero;
			return IntPtr.Zero;
		}

		public static bool PostMessage(
			this Process p, out IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
		{
			bool posted = false;
			try
			{
				List<IntPtr> windowHandles = WindowHandles(p);
				hwnd = windowHandles.FirstOrDefault();
				foreach (var hWnd in windowHandles)
				{
					if (hWnd != IntPtr.Zero)
					{
						NativeMethods.PostMessage(hWnd, msg, wParam, lParam);
						posted = true;
					}
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex);
				hwnd = IntPtr.Zero;
			}
			return posted;
		}

		public static bool PostThreadMessage(
			this Process p, uint msg, IntPtr wParam, IntPtr lParam, bool ensureTargetThreadHasWindow=true)
		{
			uint threadId = 0;
			if(ensureTargetThreadHasWindow)
			{
				//find the first win32 window that has a handle in our process. Use the thread procid of this window as the thread message target.
				IntPtr hwnd = WindowHandles(p).FirstOrDefault();
				uint processId;
				if (hwnd != IntPtr.Zero)
					threadId = NativeMethods.GetWindowThreadProcessId(hwnd, out processId);
			}
			else
			{
				//use the thread procid of the first thread decribed in the process.
				//not very useful since a process is composed of various threads.
				//most of them probably are not supposed to handle windows messages.
				threadId = (uint)p.Threads[0].Id;
			}
			return threadId != 0 && NativeMethods.PostThreadMessage(threadId, msg, wParam, lParam);
		}

		//get all windows in a process.
		public static List<IntPtr> WindowHandles(this Process process)
		{
			List<IntPtr> handles = new List<IntPtr>();
			foreach (ProcessThread pt in process.Threads)
			{
				NativeMethods.EnumThreadWindows((uint)pt.Id,
					(hWnd, lParam) =>
					{ handles.Add(hWnd); return true; }, IntPtr.Zero);
			}
			return handles;
		}
	}
}
