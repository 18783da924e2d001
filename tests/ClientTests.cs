using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using CefSharp;
using CefSharp.Internals;
using Microsoft.Win32;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ACDMiniClient.Tests
{
    public class ClientTests
    {
        private const string LoginPage = "https://localhost/CarrierPortal/MiniClientLogin.login.xhtml";

        private class Request : IRequest, IPostData, IPostDataElement
        {
            public Request(string method, string url, string body = null)
            {
                Method = method;
                Url = url;
                Bytes = body == null ? null : Encoding.UTF8.GetBytes(body);
            }

            public string Url { get; }
            public string Method { get; }
            public byte[] Bytes { get; }
            public IPostData PostData => Bytes == null ? null : this;
            public IList<IPostDataElement> Elements => new IPostDataElement[] { this };
        }

        private class Frame : IFrame
        {
            public string Script;
            public bool IsMain => true;

            public Task<JavascriptResponse> EvaluateScriptAsync(string script)
            {
                Script = script;
                return Task.FromResult(new JavascriptResponse { Success = true });
            }
        }

        static ClientTests()
        {
            Registry.CurrentUser.CreateSubKey("Software").Dispose();
        }

        [Fact]
        public void LoginPostIsSavedAndRestoredIntoTheLoginPage()
        {
            bool disableDefaultHandling = false;
            IResourceRequestHandler handler = ((IRequestHandler)new RequestHandler()).GetResourceRequestHandler(null, null, null, new Request("GET", LoginPage), true, false, "", ref disableDefaultHandling);
            handler.OnBeforeResourceLoad(null, null, null, new Request("POST", LoginPage,
                "M=M&M%3AResellerUID=res1&M%3AClientsUID=cli1&M%3AUsersUID=anna&M%3APassword=p%26ss&javax.faces.ViewState=1"), null);
            handler.OnBeforeResourceLoad(null, null, null, new Request("POST", "https://localhost/CarrierPortal/other.xhtml",
                "M=M&M%3AResellerUID=other&M%3AUsersUID=other&M%3APassword=other&"), null);
            Assert.Equal("p&ss", PersistentData.GetPassword());
            Assert.NotEqual("p&ss", PersistentData.GetStringSetting("M:ID", ""));

            var frame = new Frame();
            PersistentData.RestoreLastCredentials(frame, "https://localhost/CarrierPortal/start.xhtml");
            Assert.Null(frame.Script);
            PersistentData.RestoreLastCredentials(frame, LoginPage);
            Assert.Contains("RestoreCredentials('M:ResellerUID','res1');", frame.Script);
            Assert.Contains("RestoreCredentials('M:ClientsUID','cli1');", frame.Script);
            Assert.Contains("RestoreCredentials('M:UsersUID','anna');", frame.Script);

            PersistentData.SaveLoginDataInRegistry("https://localhost/CarrierPortal/mclogin/res2/cli2");
            PersistentData.RestoreLastCredentials(frame, LoginPage);
            Assert.Contains("RestoreCredentials('M:ResellerUID','res2');", frame.Script);
            Assert.Contains("RestoreCredentials('M:ClientsUID','cli2');", frame.Script);
        }

        [Fact]
        public void DoubleSettingIsReadBackAfterTheNumberFormatChanged()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                PersistentData.SaveDoubleSetting(PersistentData.BROWSER_ZOOM_LEVEL, 1.5);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Assert.Equal(1.5, PersistentData.GetDoubleSetting(PersistentData.BROWSER_ZOOM_LEVEL, 1));
                PersistentData.SaveStringSetting(PersistentData.BROWSER_ZOOM_LEVEL, "1,5");
                Assert.Equal(1, PersistentData.GetDoubleSetting(PersistentData.BROWSER_ZOOM_LEVEL, 1));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LoginCookieComesBackFromTheRegistryUntilCleaned()
        {
            var cookie = new Cookie { Name = "PELLETIX.Portal.Login", Value = "token", Domain = "localhost", Path = "/", Secure = true, Expires = new DateTime(2027, 1, 1, 0, 0, 0, DateTimeKind.Utc) };
            cookie.SetCreationDate(CefTimeUtils.FromDateTimeToBaseTime(new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc)));
            cookie.SetLastAccessDate(CefTimeUtils.FromDateTimeToBaseTime(new DateTime(2026, 12, 2, 9, 30, 0, DateTimeKind.Utc)));
            var saved = new CookieHelper(LoginPage, cookie);
            PersistentData.SaveCookieInRegistry(cookie.Domain, cookie.Name, JsonConvert.SerializeObject(saved));

            var restored = new List<Cookie>();
            Action<string> restore = json => restored.Add(JsonConvert.DeserializeObject<CookieHelper>(json).getCookie());
            PersistentData.VisitAllRegistryCookies(restore);
            Assert.True(saved.MyEquals(new CookieHelper(LoginPage, Assert.Single(restored))));

            PersistentData.CleanCookiesRegisterFolder();
            restored.Clear();
            PersistentData.VisitAllRegistryCookies(restore);
            Assert.Empty(restored);
        }

        [Fact]
        public void MicrosoftLoginCookiesAreSavedOnlyInIncognito()
        {
            var microsoft = new Cookie { Name = "ESTSAUTHPERSISTENT", Domain = ".login.microsoftonline.com" };
            Assert.True(CookieHelper.MustBeSaved(new Cookie { Name = "PELLETIX.Portal.Login", Domain = "localhost" }));
            Assert.False(CookieHelper.MustBeSaved(new Cookie { Name = "JSESSIONID", Domain = "localhost" }));
            Assert.False(CookieHelper.MustBeSaved(microsoft));
            Config.IsIncognito = true;
            try
            {
                Assert.True(CookieHelper.MustBeSaved(microsoft));
                Assert.False(CookieHelper.MustBeSaved(new Cookie { Name = "ESTSAUTHPERSISTENT", Domain = "localhost" }));
            }
            finally
            {
                Config.IsIncognito = false;
            }
        }

        [Fact]
        public void StatusServletUrlTakesTheIdFromTheStatusLabel()
        {
            Assert.Equal("http://localhost:8443/CarrierPortal/status/5", Shutdown.ServletURL("M:StatusButton_5"));
            Assert.Equal("http://localhost:8443/CarrierPortal/status/1", Shutdown.ServletURL("away"));
        }

        [Fact]
        public void McEventStartsTheProgramWithItsUrlOnceAndOnlyWhenFresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Func<DateTimeOffset, string, bool> handle = (time, url) =>
                MCEventHandler.HandleMCEvent(time.ToUnixTimeMilliseconds() + "#call#" + Path.Combine(dir, url), "/usr/bin/touch");

            Assert.False(handle(DateTimeOffset.UtcNow.AddMinutes(-1), "too old"));
            Assert.False(MCEventHandler.HandleMCEvent("yesterday#call#" + Path.Combine(dir, "malformed"), "/usr/bin/touch"));
            Assert.False(MCEventHandler.HandleMCEvent("portal title", "/usr/bin/touch"));
            DateTimeOffset now = DateTimeOffset.UtcNow;
            Assert.True(handle(now, "new call"));
            Assert.Equal(new[] { Path.Combine(dir, "new call") }, Directory.GetFiles(dir));
            File.Delete(Path.Combine(dir, "new call"));
            Assert.False(handle(now, "new call"));
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void NavigationToAnotherProgramsProtocolIsCancelled()
        {
            Registry.ClassesRoot.CreateSubKey("acdtest").SetValue("URL Protocol", "");
            Registry.ClassesRoot.CreateSubKey("https").SetValue("URL Protocol", "");
            IRequestHandler handler = new RequestHandler();

            Assert.True(RequestHandler.IsProtocolHandler("acdtest:+4930123"));
            Assert.False(RequestHandler.IsProtocolHandler("unknown:+4930123"));
            Assert.True(handler.OnBeforeBrowse(null, null, null, new Request("GET", "acdtest:+4930123"), true, false));
            Assert.False(handler.OnBeforeBrowse(null, null, null, new Request("GET", "https://localhost/CarrierPortal/"), true, false));
            Assert.False(handler.OnOpenUrlFromTab(null, null, null, "https://localhost/CarrierPortal/report.xhtml", default(WindowOpenDisposition), true));

            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process.Start("ln", "-s /bin/true " + Path.Combine(dir, "acdtest:+4930123")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            Assert.True(CommonTools.OpenUrlInDefaultBrowser("acdtest:+4930123"));
        }

        private static string ContactsUrl(string file)
        {
            return new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)).AbsoluteUri;
        }

        private static string EntryIdText(string hex)
        {
            return Encoding.UTF8.GetString(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray());
        }

        [Fact]
        public void ExchangeContactIsFoundByPhoneNumberInAPublicFolder()
        {
            var worker = new ExchangePublicFolderWorker(ContactsUrl("Contacts.xml"));
            string folder = worker.GetFolderByName(@"Contacts\Customers");

            Assert.EndsWith("/anna", EntryIdText(worker.FindContactByPhonenumberInFolder(folder, "1234567", "BusinessTelephonNumber")));
            Assert.Null(worker.FindContactByPhonenumberInFolder(folder, "1234567", "MobileTelephoneNumber"));
            Assert.EndsWith("/bert", EntryIdText(worker.FindContactByPhonenumberInFolder(folder, "7654321")));
            Assert.Null(worker.FindContactByPhonenumberInFolder(folder, "999"));
        }

        [Fact]
        public void ExchangeLookupFailsForAMissingFolderOrServer()
        {
            var worker = new ExchangePublicFolderWorker(ContactsUrl("Contacts.xml"));
            Assert.Equal("Folder not found", Assert.Throws<ExchangeFolderFinderException>(() => worker.GetFolderByName(@"Contacts\Suppliers")).Message);
            var offline = new ExchangePublicFolderWorker(ContactsUrl("missing.xml"));
            Assert.Equal("Server not found or not accessible", Assert.Throws<ExchangeFolderFinderException>(() => offline.GetFolderByName("Contacts")).Message);
        }
    }
}
