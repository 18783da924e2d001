using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace ACDMiniClient
{
    /// <summary>
    /// The settings of App.config (appSettings), with their defaults.
    /// </summary>
    public static class Config
    {
        private const string HotkeyPrefix = "Hotkey:";

        public static string BasePortalURL { get; } = Get("BasePortalURL", "https://localhost/CarrierPortal/");
        public static bool StatusChangeOnStartClient { get; set; } = GetBool("StatusChangeOnStartClient", true);
        public static int StatusChangeOnCloseClientWait { get; } = GetInt("StatusChangeOnCloseClientWait", 5000);
        public static bool IsIncognito { get; set; } = GetBool("IsIncognito", false);
        public static bool IncomingEventPopup { get; } = GetBool("IncomingEventPopup", true);
        public static int IncomingEventPopupDuration { get; } = GetInt("IncomingEventPopupDuration", 10);
        public static string PhoneSelectShortcut { get; } = Get("PhoneSelectShortcut", "");
        public static int PhoneNumberClipboardDelay { get; } = GetInt("PhoneNumberClipboardDelay", 200);
        public static string PhoneSelectCountryCode { get; } = Get("PhoneSelectCountryCode", "");
        public static bool DoNotUseHttpProxy { get; } = GetBool("DoNotUseHttpProxy", false);
        public static bool DisableCookieLogin { get; } = GetBool("DisableCookieLogin", false);
        public static string StartClientStatus { get; } = Get("StartClientStatus", "");
        public static string CloseClientStatus { get; } = Get("CloseClientStatus", "");
        public static string MCEventProgram { get; } = Get("MCEventProgram", null);
        public static string DialScript { get; } = Get("DialScript", "");

        // shortcut -> script, from the keys Hotkey:<shortcut>
        public static Dictionary<string, string> HotkeyScripts { get; } = ConfigurationManager.AppSettings.AllKeys
            .Where(key => key.StartsWith(HotkeyPrefix))
            .ToDictionary(key => key.Substring(HotkeyPrefix.Length), key => ConfigurationManager.AppSettings[key]);

        private static string Get(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        private static bool GetBool(string key, bool defaultValue)
        {
            return Get(key, null)?.ToNullableBoolean() ?? defaultValue;
        }

        private static int GetInt(string key, int defaultValue)
        {
            return Get(key, null)?.ToNullableInt() ?? defaultValue;
        }
    }
}
