using System;

using CefSharp;
using Microsoft.Win32;
using NLog;

namespace ACDMiniClient
{
	class RequestHandler : CefSharp.Handler.RequestHandler
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		//the url's scheme is registered as URL protocol of another program (tel:, callto:, mailto: ...)
		public static bool IsProtocolHandler(string url)
		{
			string scheme = url.Before(":", "");
			if (scheme.Length == 0 || scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps)
				return false;
			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(scheme))
			{
				return key != null && key.GetValue("URL Protocol") != null;
			}
		}

		protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
		{
			if (!IsProtocolHandler(request.Url))
				return false;
			logger.Info("OnBeforeBrowse({0}) - protocol handler", request.Url);
			CommonTools.OpenUrlInDefaultBrowser(request.Url);
			return true;
		}

		protected override bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
		{
			if (CommonTools.isCarrierPortalURL(targetUrl))
				return false;
			logger.Info("OnOpenUrlFromTab({0}) - default browser", targetUrl);
			CommonTools.OpenUrlInDefaultBrowser(targetUrl);
			return true;
		}

		protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
		{
			return new ResourceRequestHandler();
		}
	}
}
