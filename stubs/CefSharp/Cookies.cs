// Stand-in for CefSharp (Chromium Embedded Framework for .NET), which no package registry here serves:
// the cookie, its Chromium time conversion and the browser's global cookie store, kept in memory
// whatever CefSettings.CachePath says: Cef.Initialize takes the settings and starts nothing.
using System;
using System.Collections.Generic;

using CefSharp.Enums;
using CefSharp.Internals;

namespace CefSharp
{
    public sealed class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool Secure { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
        public DateTime Creation { get; private set; }
        public DateTime LastAccess { get; private set; }
        public CookieSameSite SameSite { get; set; }
        public CookiePriority Priority { get; set; }

        public void SetCreationDate(long baseTime)
        {
            Creation = CefTimeUtils.FromBaseTimeToDateTime(baseTime);
        }

        public void SetLastAccessDate(long baseTime)
        {
            LastAccess = CefTimeUtils.FromBaseTimeToDateTime(baseTime);
        }
    }

    public static class Cef
    {
        private static readonly CookieManager globalCookieManager = new CookieManager();

        public static bool Initialize(CefSharp.Wpf.CefSettings settings)
        {
            return true;
        }

        public static CookieManager GetGlobalCookieManager()
        {
            return globalCookieManager;
        }
    }

    public sealed class CookieManager
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        // a cookie without domain belongs to the url's host; it replaces the one of the same name, domain and path
        public bool SetCookie(string url, Cookie cookie)
        {
            if (string.IsNullOrEmpty(cookie.Domain))
                cookie.Domain = new Uri(url).Host;
            cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
            cookies.Add(cookie);
            return true;
        }

        public bool VisitAllCookies(ICookieVisitor visitor)
        {
            using (visitor)
            {
                Cookie[] all = cookies.ToArray();
                for (int i = 0; i < all.Length; i++)
                {
                    bool deleteCookie = false;
                    bool goOn = visitor.Visit(all[i], i, all.Length, ref deleteCookie);
                    if (deleteCookie)
                        cookies.Remove(all[i]);
                    if (!goOn)
                        break;
                }
            }
            return true;
        }
    }

    public interface ICookieVisitor : IDisposable
    {
        bool Visit(Cookie cookie, int count, int total, ref bool deleteCookie);
    }
}

namespace CefSharp.Wpf
{
    public class CefSettings
    {
        public string CachePath { get; set; }
    }
}

namespace CefSharp.Enums
{
    public enum CookieSameSite
    {
    }

    public enum CookiePriority
    {
    }
}

namespace CefSharp.Internals
{
    public static class CefTimeUtils
    {
        // Chromium's base time counts microseconds since 1601-01-01 UTC
        private static readonly DateTime BaseTimeEpoch = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long FromDateTimeToBaseTime(DateTime dateTime)
        {
            return (dateTime.ToUniversalTime() - BaseTimeEpoch).Ticks / 10;
        }

        public static DateTime FromBaseTimeToDateTime(long baseTime)
        {
            return BaseTimeEpoch.AddTicks(baseTime * 10);
        }
    }
}
