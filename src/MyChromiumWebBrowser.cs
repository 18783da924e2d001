/*
 * A CefSharp WPF browser control whose constructors log which overload ran and whose mouse-down
 * handling cannot throw out of the control.
 */
using System;
using System.Windows.Input;

namespace ACDMiniClient
{
    public class MyChromiumWebBrowser : CefSharp.Wpf.ChromiumWebBrowser
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public MyChromiumWebBrowser() : base()
        {
            logger.Info("MyChromiumWebBrowser");
        }

        public MyChromiumWebBrowser(string initialAddress) : base( initialAddress)
        {
            logger.Info("MyChromiumWebBrowser( string initialAddress )");
        }

        public MyChromiumWebBrowser( System.Windows.Interop.HwndSource parentWindowHwndSource, string initialAddress, System.Windows.Size size): base(parentWindowHwndSource, initialAddress, size)
        {
            logger.Info("MyChromiumWebBrowser( HwndSource parentWindowHwndSource, string initialAddress, Size size )");
        }


        /// <summary>
        /// Exceptions from the base mouse-down handling are logged and swallowed, so a failure
        /// inside the browser control does not escape the WPF input event.
        /// </summary>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                base.OnMouseDown(e);
            }
            catch (System.Exception exc)
            {
                    logger.Error(exc, "MyChromiumWebBrowser.OnMouseDown()");
            }
        }
    }
}
