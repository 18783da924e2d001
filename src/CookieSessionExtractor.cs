/*
 * Finds session cookies while CefSharp visits the cookie store: each JSESSIONID cookie whose
 * domain text appears in the given URL goes to the callback and is logged.
 */
namespace ACDMiniClient
{
    using CefSharp;
    using NLog;
    using System;

    public class CookieSessionExtractor : ICookieVisitor, IDisposable
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string URL;
        private Action<Cookie> action;

        public CookieSessionExtractor(string URL, Action<Cookie> action)
        {
            this.URL = URL;
            this.action = action;
        }

        public void Dispose() { }

        public bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie)
        {
            try
            {
                // The domain test is a plain substring check on the URL, and errors are only
                // logged so one bad cookie cannot stop the visit.
                if (cookie.Name == "JSESSIONID" && URL.Contains(cookie.Domain))
                {
                    action(cookie);
                    logger.Info("CookieSessionExtractor({0}) {1}", count + 1, CookieHelper.CookieToString(cookie));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }

            // Returning true continues the visit, so every matching cookie reaches the callback;
            // deleteCookie is left unchanged.
            return true;
        }
    }
}
