/*
 * Places WPF windows against the left or right edge of a monitor, converting pixel rectangles from
 * WpfScreenHelper into WPF device-independent units. Each placement method finds the monitor that
 * hosts the window and reads the desktop DPI through GetDeviceCaps. It divides the screen's pixel
 * coordinates by the resulting factor, then sets Top, Height and Left so the window spans the
 * working-area height on the chosen side. GetLastScreen picks a monitor by its position in
 * Screen.AllScreens and writes the chosen index back through PersistentData. All members are
 * static and share one NLog logger.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using System.Windows.Interop;
using WpfScreenHelper;
using System.Drawing;
using NLog;

namespace ACDMiniClient
{
    class VirtualScreen
    {
        /// <summary>
        /// GDI device-capability indexes for logical pixels per inch, horizontal and vertical,
        /// passed to GetDeviceCaps.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        private static Logger logger;
        private static List<Screen> screens;

        /// <summary>
        /// The screen list is filled once, when the class is first used, so monitors attached later
        /// are not in it.
        /// </summary>
        static VirtualScreen()
        {
            logger = LogManager.GetCurrentClassLogger();
            screens = new List<Screen>();
            foreach (Screen screen in Screen.AllScreens)
            {
                screens.Add(screen);
            }
        }

        internal static Screen GetLastScreen()
        {
            LogScreenInfo();
            Screen primaryScreen = Screen.PrimaryScreen;

            int screenNum = (int)PersistentData.GetIntSetting(PersistentData.SCREEN_NUMBER,-1);
            screenNum = 0;
            logger.Info("GetLastScreen({0})", screenNum);

            if (screenNum < 0)
            {
                logger.Info("GetLastScreen()={0}", primaryScreen.DeviceName);
                return Screen.PrimaryScreen;
            }
            // The index is matched by counting through AllScreens in enumeration order, and the
            // matched index is saved again so the stored setting stays within range.
            int num = 0;
            foreach (Screen screen in Screen.AllScreens)
            {
                if ( num == screenNum)
                {
                    logger.Info("GetLastScreen()={0}", screen.DeviceName);
                    PersistentData.SaveIntSetting(PersistentData.SCREEN_NUMBER, num);
                    return screen;
                }
                num++;
            }
            // Reached when the index is at or past the monitor count; the stored index is reset to
            // 0 and the primary screen is returned.
            PersistentData.SaveIntSetting(PersistentData.SCREEN_NUMBER, 0);
            primaryScreen = Screen.PrimaryScreen;
            logger.Error("GetLastScreen()={0} - wrong saved screen", primaryScreen.DeviceName);
            return primaryScreen;
        }

        internal static void LogScreenInfo()
        {
            foreach (Screen screen in Screen.AllScreens)
            {
                logger.Info("{0}-{1}-{2}:{3}", screen.DeviceName, screen.Bounds, screen.WorkingArea, screen.Primary);
            }
        }


        /// <summary>
        /// Queries the desktop device context (window handle zero), so one factor is applied to
        /// every monitor. Example: 144 dpi gives 144 / 96 = 1.5, so a working area 2880 pixels wide
        /// becomes 1920 units.
        /// </summary>
        public static void GetScalingFactor(out double scalingFactorX, out double scalingFactorY)
        {
            Graphics graphics = Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = graphics.GetHdc();

            int dpiX = NativeMethods.GetDeviceCaps(desktop, LOGPIXELSX);
            int dpiY = NativeMethods.GetDeviceCaps(desktop, LOGPIXELSY);

            // The HDC taken from the Graphics object is released before the object is disposed.
            graphics.ReleaseHdc(desktop);
            graphics.Dispose();

            scalingFactorX = dpiX / 96.0;
            scalingFactorY = dpiY / 96.0;
        }


        /// <summary>
        /// Left comes from the full Bounds, while width, height and top come from WorkingArea. When
        /// docking right, Left is screenLeft + screenWidth - mainWindow.Width, so the window's
        /// Width must already be final before this call. Example: left 0, width 1920 and window
        /// width 300 give Left 1620.
        /// </summary>
        public static void PutInCorner(Window mainWindow, bool right, Screen screen)
        {
            double scalingFactorX, scalingFactorY;
            GetScalingFactor(out scalingFactorX, out scalingFactorY);

            double screenLeft = screen.Bounds.Left / scalingFactorX;
            double screenWidth = screen.WorkingArea.Width / scalingFactorX;
            double screenHeight= screen.WorkingArea.Height / scalingFactorY;
            double screenTop = screen.WorkingArea.Top / scalingFactorY;

            logger.Info("PutInCorner({0}, {1}) screenLeft:{2}, screenWidth:{3}, screenTop:{4}, screenHight:{5}, screen:{6}",
                right, screen.DeviceName,
                screenLeft, screenWidth,
                screenTop, screenHeight,
                screen.DeviceName
                );

            mainWindow.Top = screenTop;
            mainWindow.Height = screenHeight;

            mainWindow.Left = right ? screenLeft + screenWidth - mainWindow.Width : screenLeft;
        }

        /// <summary>
        /// FromVisual returns null when the window is not connected to a presentation source, for
        /// example before it is first shown; the primary screen is then used.
        /// </summary>
        public static Screen GetActiveScreen(Window window)
        {
            var source = PresentationSource.FromVisual(window) as HwndSource;
            if(source == null)
            {
                logger.Error("GetActiveScreen() - not found");
                return Screen.PrimaryScreen;
            }

            return Screen.FromHandle(source.Handle);
        }

        internal static void PutOverAppBar(MainWindow mainWindow, NativeMethods.MessageStruct ms, bool right)
        {
            double scalingFactorX, scalingFactorY;
            GetScalingFactor(out scalingFactorX, out scalingFactorY);
            Screen screen = GetActiveScreen(mainWindow);
            double screenLeft = screen.Bounds.Left / scalingFactorX;
            // Width comes from Bounds rather than WorkingArea, so a right-docked window lines up
            // with the monitor's full right edge, including any area an app bar reserves on that
            // side.
            double screenWidth = screen.Bounds.Width / scalingFactorX;
            double screenTop = screen.WorkingArea.Top / scalingFactorY;
            double screenHeight = screen.WorkingArea.Height / scalingFactorY;

            logger.Info("PutOverAppBar({0}, {1}) screenLeft:{2}, screenWidth:{3}, screenTop:{4}, screenHight:{5}, screen:{6}",
                right, screen.DeviceName,
                screenLeft, screenWidth,
                screenTop, screenHeight,
                screen.DeviceName
                );

            mainWindow.Top = screenTop;
            mainWindow.Height = screenHeight;
            mainWindow.Left = right ? screenLeft + screenWidth - mainWindow.Width : screenLeft;

            // The window is made topmost and moved before SetDockedState is handed to
            // DoBackground.
            mainWindow.Topmost = true;
            mainWindow.DoBackground((x) =>
            {
                mainWindow.SetDockedState();
            });
        }

        public static void PutInCorner(Window window, bool right)
        {
            Screen screen = GetActiveScreen(window);
            PutInCorner(window, right, screen);
        }

        /// <summary>
        /// Uses the same arithmetic as PutInCorner, but aligns by the beam's own Width, so the
        /// beam's Width must be set first.
        /// </summary>
        internal static void PutBeamInCorner(Window window, Beam beam, bool isDockedRight)
        {
            Screen screen = GetActiveScreen(window);
            double scalingFactorX, scalingFactorY;
            GetScalingFactor(out scalingFactorX, out scalingFactorY);
            double screenLeft = screen.Bounds.Left / scalingFactorX;
            double screenWidth = screen.WorkingArea.Width / scalingFactorX;
            double screenHeight = screen.WorkingArea.Height / scalingFactorY;
            double screenTop = screen.WorkingArea.Top / scalingFactorY;

            logger.Info("PutBeamInCorner({0}, {1}) screenLeft:{2}, screenWidth:{3}, screenTop:{4}, screenHight:{5}, screen:{6}",
                isDockedRight, screen.DeviceName,
                screenLeft, screenWidth,
                screenTop, screenHeight,
                screen.DeviceName
                );
            beam.Top = screenTop;
            beam.Height = screenHeight;
            beam.Left = isDockedRight ? screenLeft + screenWidth - beam.Width : screenLeft;

        }

        internal static double GetWidthOfActiveScreen(Window window)
        {
            Screen screen = GetActiveScreen(window);
            double scalingFactorX, scalingFactorY;
            GetScalingFactor(out scalingFactorX, out scalingFactorY);
            logger.Info("GetWidthOfActiveScreen({0}) {1},{2}", screen.Bounds, scalingFactorX, scalingFactorY);
            // The scaling factors are only logged; the returned value is Bounds.Width as the
            // screen reports it, with no division applied.
            return screen.Bounds.Width;
        }
        internal static double GetRightOfActiveScreen(Window window)
        {
            Screen screen = GetActiveScreen(window);
            double scalingFactorX, scalingFactorY;
            GetScalingFactor(out scalingFactorX, out scalingFactorY);
            // Right edge in WPF units. Example: Bounds.Right 3840 at a factor of 1.5 gives 2560.
            double screenRight = screen.Bounds.Right / scalingFactorX;
            logger.Info("GetRightOfActiveScreen({0})={1} {2},{3}", screen.Bounds, screenRight, scalingFactorX, scalingFactorY);
            return screenRight;
        }

        internal static void ChangeToLargeSize(MainWindow mainWindow, bool isDockedRight)
        {
            Screen screen = GetActiveScreen(mainWindow);
            double scalingFactorX, scalingFactorY;
            GetScalingFactor(out scalingFactorX, out scalingFactorY);
            double screenLeft = screen.Bounds.Left / scalingFactorX;
            double screenWidth = screen.WorkingArea.Width / scalingFactorX;
            double screenHeight = screen.WorkingArea.Height / scalingFactorY;
            double screenTop = screen.WorkingArea.Top / scalingFactorY;

            logger.Info("ChangeToLargeSize({0}, {1}) screenLeft:{2}, screenWidth:{3}, screenTop:{4}, screenHight:{5}, screen:{6}",
                isDockedRight, screen.DeviceName,
                screenLeft, screenWidth,
                screenTop, screenHeight,
                screen.DeviceName
                );
            // Half the working-area width, applied before Left is computed because right docking
            // reads mainWindow.Width. Example: width 1920 gives 960, and Left becomes screenLeft +
            // 960 when docked right.
            mainWindow.Width = screenWidth / 2;
            mainWindow.Top = screenTop;
            mainWindow.Height = screenHeight;
            mainWindow.Left = isDockedRight ? screenLeft + screenWidth - mainWindow.Width : screenLeft;
        }
    }
}
