using System;
using System.IO;
using System.Windows;

using CefSharp;
using CefSharp.Wpf;
using Newtonsoft.Json;
using NLog;

namespace ACDMiniClient
{
    /// <summary>
    /// Restores the login data and cookies, starts the watchers and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public static string JSESSIONID = "";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            logger.Info("Application_Startup({0})", Config.BasePortalURL);
            PersistentData.SaveLoginDataInRegistry(Config.BasePortalURL);
            CefSettings settings = new CefSettings();
            if (!Config.IsIncognito) // in incognito Chromium keeps its cookies in memory only
                settings.CachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ACDMiniClient", "Cache");
            Cef.Initialize(settings);
            if (Config.DisableCookieLogin)
            {
                PersistentData.CleanCookiesRegisterFolder();
            }
            else
            {
                PersistentData.VisitAllRegistryCookies(json =>
                {
                    CookieHelper helper = JsonConvert.DeserializeObject<CookieHelper>(json);
                    Cef.GetGlobalCookieManager().SetCookie(helper.Url, helper.getCookie());
                });
            }
            new ActivityWatcher(); // its static constructor starts the watcher
            new PowerEventsForm();
            new MainWindow().Show();
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            logger.Info("Application_SessionEnding({0})", e.ReasonSessionEnding);
            MainWindow.Close();
        }

        internal static void SaveCookieInRegistry(string url, Cookie cookie)
        {
            if (cookie.Name == "JSESSIONID")
                JSESSIONID = cookie.Value;
            if (!Config.DisableCookieLogin && CookieHelper.MustBeSaved(cookie))
                PersistentData.SaveCookieInRegistry(cookie.Domain, cookie.Name, JsonConvert.SerializeObject(new CookieHelper(url, cookie)));
        }
    }
}
