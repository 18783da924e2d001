// Stand-in for CefSharp.Wpf's ChromiumWebBrowser, the Chromium renderer in a WPF control, which is not rebuilt here:
// it keeps its address and handlers, raises no page events, and answers every script with "no renderer".
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
        public ChromiumWebBrowser()
        {
        }

        public ChromiumWebBrowser(string initialAddress)
        {
            Address = initialAddress;
        }

        public ChromiumWebBrowser(HwndSource parentWindowHwndSource, string initialAddress, Size size) : this(initialAddress)
        {
        }

        public string Address { get; private set; }
        public IRequestHandler RequestHandler { get; set; }
        public IDragHandler DragHandler { get; set; }
        public IDialogHandler DialogHandler { get; set; }

#pragma warning disable CS0067 // a page event needs a renderer
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event DependencyPropertyChangedEventHandler TitleChanged;
#pragma warning restore CS0067

        public void Load(string url)
        {
            Address = url;
        }

        public void Reload()
        {
            Load(Address);
        }

        public Task<JavascriptResponse> EvaluateScriptAsync(string script)
        {
            return Task.FromResult(new JavascriptResponse { Success = false, Message = "no renderer" });
        }
    }
}
