using System.Windows;

using CefSharp;
using NLog;

namespace ACDMiniClient
{
	class CookieAccessFilter : ICookieAccessFilter
	{
		public static CookieAccessFilter Instance = new CookieAccessFilter();
		private static Logger logger = LogManager.GetCurrentClassLogger();

		public bool CanSaveCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, Cookie cookie)
		{
			if (request != null)
			{
				App.SaveCookieInRegistry(request.Url, cookie);
			}
			else
			{
				logger.Error("CanSaveCookie: request != null");
			}
			return true;
		}

		public bool CanSendCookie(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, Cookie cookie)
		{
			logger.Trace("CanSendCookie({0})", CookieHelper.CookieToString(cookie));//we don't need to do anything here, we just want to see what cookies would be sent
			return true;
		}
	}
}
