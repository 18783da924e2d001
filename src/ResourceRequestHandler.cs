using System;
using System.Linq;
using System.Text;

using CefSharp;
using NLog;

namespace ACDMiniClient
{
	class ResourceRequestHandler : CefSharp.Handler.ResourceRequestHandler
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		public static DateTime LastRequestDateTime = DateTime.UtcNow;

		protected override ICookieAccessFilter GetCookieAccessFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request)
		{
			return CookieAccessFilter.Instance;
		}

		protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
		{
			LastRequestDateTime = DateTime.UtcNow;
			if (request.Method == "POST" && request.Url.Contains("/MiniClientLogin.login.xhtml") && request.PostData != null)
			{
				logger.Info("OnBeforeResourceLoad({0}) - login", request.Url);
				Shutdown.CollectPasswordData(string.Concat(request.PostData.Elements.Select(element => Encoding.UTF8.GetString(element.Bytes))));
			}
			return CefReturnValue.Continue;
		}
	}
}
