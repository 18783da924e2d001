using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using CefSharp;
using NLog;

namespace ACDMiniClient
{
    /// <summary>
    /// Hosts the portal in the browser and joins the hot keys, status changes, MC events and docking to it.
    /// </summary>
    public partial class MainWindow : Window
    {
        private const int WM_APPBAR = 0x8001; // WpfAppBarDocker.exe's message, the one AppBarFunctions sends it
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static MainWindow MainWindowSingleton;
        private KeyboardHook keyboardHook = new KeyboardHook();
        private bool isDockedRight;

        public bool IsDockedState { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            MainWindowSingleton = this;
            Browser.RequestHandler = new RequestHandler();
            Browser.DragHandler = new DragHandler();
            Browser.DialogHandler = new TempFileDialogHandler();
            Browser.FrameLoadEnd += Browser_FrameLoadEnd;
            Browser.TitleChanged += Browser_TitleChanged;

            keyboardHook.RegisterHotKey(Config.PhoneSelectShortcut);
            foreach (string shortcut in Config.HotkeyScripts.Keys)
                keyboardHook.RegisterHotKey(shortcut);

            Shutdown.Init(this);
            ToStartPageAsync();
        }

        private static void LogStatusChange(object answer)
        {
            logger.Info("status change - {0}", answer);
        }

        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (!e.Frame.IsMain)
                return;
            PersistentData.RestoreLastCredentials(e.Frame, e.Url);
            if (Config.StatusChangeOnStartClient && !e.Url.Contains("/MiniClientLogin.login.xhtml"))
            {
                Config.StatusChangeOnStartClient = false;
                Shutdown.ChangeStatus(Config.StartClientStatus, "StartClient", LogStatusChange);
            }
        }

        private void Browser_TitleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            object title = e.NewValue;
            Task.Run(() =>
            {
                if (MCEventHandler.HandleMCEvent(title, Config.MCEventProgram))
                    Dispatcher.Invoke(new Action(IncomingEventNotification.ShowNotification));
            });
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            isDockedRight = PersistentData.GetIntSetting(PersistentData.IS_DOCKED_RIGHT, 0) == 1;
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            if (PersistentData.GetIntSetting(PersistentData.IS_DOCKED, 0) == 1)
            {
                var dockMode = isDockedRight ? NativeMethods.AppBarDockMode.Right : NativeMethods.AppBarDockMode.Left;
                AppBarFunctions.DockWindow(dockMode, this, (int)PersistentData.GetIntSetting(PersistentData.SCREEN_NUMBER, 0));
            }
            else
            {
                VirtualScreen.PutInCorner(this, isDockedRight, VirtualScreen.GetLastScreen());
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_APPBAR)
            {
                var ms = new NativeMethods.MessageStruct { hwnd = hwnd, msg = msg, wParam = wParam, lParam = lParam };
                VirtualScreen.PutOverAppBar(this, ms, isDockedRight);
            }
            return IntPtr.Zero;
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            logger.Info("MainWindow_Closing()");
            Shutdown.SetShuttingDown();
            keyboardHook.Dispose();
            AppBarFunctions.KillBarDocker();
            if (!string.IsNullOrEmpty(Config.CloseClientStatus))
            {
                Shutdown.ChangeStatus(Config.CloseClientStatus, "CloseClient", LogStatusChange);
                Shutdown.WaitForStatusChange();
            }
            Shutdown.ChangeStatus("", "AppExit", LogStatusChange);
        }

        public void ToStartPageAsync()
        {
            Dispatcher.InvokeAsync(() => Browser.Load(Config.BasePortalURL));
        }

        public void ShowMiniClientMain()
        {
            Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        internal static void DialNumberWithScript(string number)
        {
            logger.Info("DialNumberWithScript({0})", number);
            MainWindowSingleton.Browser.EvaluateScriptAsync(string.Format(Config.DialScript, HttpUtility.JavaScriptStringEncode(number)));
        }

        internal static void RunScriptFromHotkey(KeyPressedEventArgs args)
        {
            string script;
            if (Config.HotkeyScripts.TryGetValue(args.getFullRepresentation(), out script))
                MainWindowSingleton.Browser.EvaluateScriptAsync(script);
        }

        public void RefreshAfterTimeout(int millis)
        {
            Task.Delay(millis).ContinueWith((t) => Dispatcher.Invoke(() => Browser.Reload()));
        }

        // requests url from inside the portal page, so that the session's cookies go with it
        public bool ChangeStatusWithScript(string url, Action<object> action)
        {
            string script = string.Format("(function(){{var r=new XMLHttpRequest();r.open('GET','{0}',false);r.send();return r.responseText;}})();",
                HttpUtility.JavaScriptStringEncode(url));
            try
            {
                JavascriptResponse response = Browser.EvaluateScriptAsync(script).Result;
                logger.Info("ChangeStatusWithScript({0}) - success:{1} {2}", url, response.Success, response.Message);
                action(response.Success ? response.Result : response.Message);
                return response.Success;
            }
            catch (Exception ex)
            {
                logger.Error("ChangeStatusWithScript({0}) - {1}", url, ex.Message);
                action(ex.Message);
                return false;
            }
        }

        public void DoBackground(Action<object> action)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, action, null);
        }

        public void SetDockedState()
        {
            ResizeMode = ResizeMode.NoResize;
            Visibility = Visibility.Visible;
        }
    }
}
