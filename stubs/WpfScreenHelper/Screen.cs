// Stand-in for the WpfScreenHelper package, which no package registry here serves:
// a screen of the desktop, handed on to System.Windows.Forms.Screen.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace WpfScreenHelper
{
    public class Screen
    {
        private readonly System.Windows.Forms.Screen screen;

        private Screen(System.Windows.Forms.Screen screen)
        {
            this.screen = screen;
        }

        public static IEnumerable<Screen> AllScreens
        {
            get { return System.Windows.Forms.Screen.AllScreens.Select(s => new Screen(s)); }
        }

        public static Screen PrimaryScreen
        {
            get { return new Screen(System.Windows.Forms.Screen.PrimaryScreen); }
        }

        public static Screen FromHandle(IntPtr hwnd)
        {
            return new Screen(System.Windows.Forms.Screen.FromHandle(hwnd));
        }

        public string DeviceName => screen.DeviceName;
        public Rectangle Bounds => screen.Bounds;
        public Rectangle WorkingArea => screen.WorkingArea;
        public bool Primary => screen.Primary;
    }
}
