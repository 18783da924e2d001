using System;
using System.Diagnostics;
using System.Windows;

using NLog;

using MainWindow = ACDMiniClient.MainWindow;


namespace ACDMiniClient
{
	class AppBarFunctions
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private static Process dockerProcess = null;


		internal static void KillBarDocker()
		{
			if (dockerProcess == null)
			{
				logger.Info("KillBarDocker( dockerProcess == null )");
				return;
			}
			try
			{
				logger.Info("KillBarDocker( {0} )", dockerProcess.Id);
				dockerProcess.Kill();
			}
			catch (Exception ex)
			{
				logger.Error(ex);
			}
		}

		//returns false if WpfAppBarDocker.exe is missing on program directory
		internal static bool DockWindow(NativeMethods.AppBarDockMode dockMode, MainWindow mainWindow, int screenNumber)
		{
			try
			{
				IntPtr mainWindowHandle = (new System.Windows.Interop.WindowInteropHelper(mainWindow)).Handle;
				logger.Info("DockWindow({0},{1},{2},h{3})", dockMode, mainWindow.Width, screenNumber, mainWindowHandle);

				//sending close signal to an existing process, so we can open a new one.
				//This will get WpfAppBarDocker to remove its reservation on the desktop so other windows will be displayed correctly
				Process previousDockerProcess = dockerProcess;
				dockerProcess = null; //dockerProcess will be assigned to a new process if WpfAppBarDocker.exe will be found.
				if (previousDockerProcess != null)
					SendCloseToAllProcessWindows(previousDockerProcess);

				if (dockMode == NativeMethods.AppBarDockMode.None)
				{
					mainWindow.IsDockedState = false;
					mainWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
					return true;
				}
				mainWindow.Visibility = Visibility.Hidden;
				mainWindow.IsDockedState = true;

				//strarting process with mainWindow hwnd so, the docker will be able to reserve a space for the window on the desktop
				dockerProcess = new Process();
				dockerProcess.StartInfo.FileName = "WpfAppBarDocker.exe";
				dockerProcess.StartInfo.Arguments = "AcdMiniClient2 " + ((int)mainWindow.Width) + " " + dockMode + " " + screenNumber + " " + mainWindowHandle;
				logger.Info("WpfAppBarDocker.exe {0}", dockerProcess.StartInfo.Arguments);
				dockerProcess.StartInfo.UseShellExecute = false;
				dockerProcess.Start();
				return true;
			}
			catch (Exception ex)
			{
				logger.Error("Probably WpfAppBarDocker.exe missing or damaged");
				logger.Error(ex);
				mainWindow.Visibility = Visibility.Visible;
				mainWindow.IsDockedState = false;
				return false;
			}
		}


		//When using AppBarFunctions to send window messages, you want to send it to the window with the ipc window.
		//Because there is only one process, but it have two windows each running on separate threads, we want to send to both.
		//So this will send a message to all window handles in the process
		private static void SendCloseToAllProcessWindows(Process processInstance)
		{
			IntPtr hwnd;
			const uint WM_CUSTOM = 0x8001;
			IntPtr wParam = IntPtr.Zero;
			IntPtr lParam = IntPtr.Zero;
			IntPtr ret = processInstance.SendMessageToAllProcessWindows(
				out hwnd, WM_CUSTOM, wParam, lParam);
			if (hwnd != IntPtr.Zero)
				logger.Info("Message successfully sent to hwnd: " + hwnd +
					" and return value was: " + ret);
			else
				logger.Info("No windows found in process.  SendMessage was not called.");
		}

	}
}
