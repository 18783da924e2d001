using System;
using System.Collections.Generic;

using CefSharp;
using CefSharp.Enums;
using NLog;

namespace ACDMiniClient
{
	public class CookieHelper
	{
		public CookieHelper()
		{
		}
		public CookieHelper(String url, Cookie cookie)
		{
			Url = url;
			Name = cookie.Name;
			Value = cookie.Value;
			Domain = cookie.Domain;
			Path = cookie.Path;
			Secure = cookie.Secure;
			HttpOnly = cookie.HttpOnly;
			Expires = cookie.Expires;
			SetCreationDate(cookie.Creation);
			SetLastAccessDate(cookie.LastAccess);
			SameSite = cookie.SameSite;
			Priority = cookie.Priority;
		}

		public string Url { get; set; }

		public string Name { get; set; }

		public string Value { get; set; }

		public string Domain { get; set; }

		public string Path { get; set; }

		public bool Secure { get; set; }

		public bool HttpOnly { get; set; }

		public DateTime? Expires { get; set; }

		public DateTime Creation { get; set; }

		public DateTime LastAccess { get; set; }

		public CookieSameSite SameSite { get; set; }

		public CookiePriority Priority { get; set; }

		public void SetCreationDate(DateTime dateTime)
		{
			Creation = dateTime;
		}

		public void SetLastAccessDate(DateTime dateTime)
		{
			LastAccess = dateTime;
		}

		internal Cookie getCookie()
		{
			var cookie = new Cookie();
			cookie.Name = Name;
			cookie.Value = Value;
			if (!String.IsNullOrEmpty(Domain))
				cookie.Domain = Domain;
			cookie.Path = Path;
			cookie.Secure = Secure;
			cookie.HttpOnly = HttpOnly;
			if (Expires.HasValue)
				cookie.Expires = Expires;
			cookie.SameSite = SameSite;
			cookie.Priority = Priority;
			try
			{
				cookie.SetCreationDate(CefSharp.Internals.CefTimeUtils.FromDateTimeToBaseTime(Creation));
				cookie.SetLastAccessDate(CefSharp.Internals.CefTimeUtils.FromDateTimeToBaseTime(LastAccess));
            }
			catch (Exception ex)
			{
				logger.Error("getCookie: {0}", ex);
			}
			return cookie;
		}

		private static string DateTimeToString(DateTime dateTime)
		{
			return string.Format("{0:s}", dateTime);
		}
		private static string DateTimeToString(DateTime? dateTime)
		{
			if (!dateTime.HasValue)
				return "null";
			return string.Format("{0:s}", dateTime);
		}

		internal static string CookieToString(Cookie cookie)
		{
			if (cookie == null)
				return "null";
			return "§ Domain=" + cookie.Domain + " Name=" + cookie.Name + " Path=" + cookie.Path + " Value=" + (String.IsNullOrEmpty(cookie.Value) ? "" : "***") +
				" Secure=" + cookie.Secure + " HttpOnly=" + cookie.HttpOnly + " SameSite=" + cookie.SameSite + " LastAccess=" + DateTimeToString(cookie.LastAccess) +
				" Priority=" + cookie.Priority + " Creation=" + DateTimeToString(cookie.Creation) +
				" Expires=" + DateTimeToString(cookie.Expires);
		}
		public override string ToString()
		{
			return "§ Domain=" + Domain + " Name=" + Name + " Path=" + Path + " Value=" + Value +
				" Secure=" + Secure + " HttpOnly=" + HttpOnly + " SameSite=" + SameSite + " LastAccess=" + DateTimeToString(LastAccess) +
				" Priority=" + Priority + " Creation=" + DateTimeToString(Creation) +
				" Expires=" + DateTimeToString(Expires) +
				" url=" + Url;
		}

		public bool MyEquals(object obj)
		{
			return MyEquals(obj as CookieHelper);
		}

		public bool MyEquals(CookieHelper p)
		{
			// If parameter is null, return false.
			if (Object.ReferenceEquals(p, null))
			{
				return false;
			}

			// Optimization for a common success case.
			if (Object.ReferenceEquals(this, p))
			{
				return true;
			}

			// If run-time types are not exactly the same, return false.
			if (this.GetType() != p.GetType())
			{
				return false;
			}

			// Return true if the fields match.
			return Domain == p.Domain && Name == p.Name && Path == p.Path && Value == p.Value
				&& Secure == p.Secure && HttpOnly == p.HttpOnly && SameSite == p.SameSite
				&& LastAccess == p.LastAccess && Priority == p.Priority && Creation == p.Creation
				&& Expires == p.Expires && Url == p.Url;
		}

		private static Logger logger = LogManager.GetCurrentClassLogger();
		public static Dictionary<string, string> requiredCookies = new Dictionary<string, string>()
		{
			{ "PELLETIX.Portal.Login", "*" },
			{ "PELLETIX.Portal.Login.Request.Url", "*" }
		};

		public static Dictionary<string, string> requiredCookiesIncognito = new Dictionary<string, string>()
		{
			{ "brcap", ".login.microsoftonline.com" },
			{ "wlidperf", ".microsoftonline.com" },
			{ "MicrosoftApplicationsTelemetryDeviceId", "login.microsoftonline.com" },
			{ "CCState", ".login.microsoftonline.com" },
			{ "MC1", ".microsoft.com" },
			{ "ESTSAUTHPERSISTENT", ".login.microsoftonline.com" },
			{ "buid", "login.microsoftonline.com" },
			{ "fpc", "login.microsoftonline.com" },
			{ "PELLETIX.Portal.Login", "*" },
			{ "PELLETIX.Portal.Login.Request.Url", "*" }
		};


		internal static bool MustBeSaved(Cookie cookie)
		{
			var requiredOnes = Config.IsIncognito ? CookieHelper.requiredCookiesIncognito : CookieHelper.requiredCookies;
			string targetDomain;
			var rightCandidate = requiredOnes.TryGetValue(cookie.Name, out targetDomain);
			return rightCandidate && (cookie.Domain == targetDomain || targetDomain == "*");
		}
	}
}
