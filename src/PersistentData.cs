/*
 * Stores the client's settings, login ids, an encoded password and browser cookies as values under
 * HKCU\Software\ plus the process's main module name, with cookies in a "cookies" subkey. The
 * typed getters and setters share one key pattern: open Software for writing, then create the app
 * key on writes or only open it on reads. Reads fall back to the caller's default when the key or
 * value is missing. The reseller and client ids are taken from a portal URL and saved, then
 * written back by script into empty fields of the login page.
 */
using Microsoft.Win32;
using NLog;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;

namespace ACDMiniClient
{
    class PersistentData
    {
        /// <summary>
        /// Every setting lives under this name, the current process's main module file name, so
        /// renaming the executable points all reads at a fresh, empty key.
        /// </summary>
        static private string executableName = Process.GetCurrentProcess().MainModule.ModuleName;
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public const string SCREEN_NUMBER = "ScreenNumber";
        public const string IS_DOCKED = "IsDocked";
        public const string IS_DOCKED_RIGHT = "IsDockedRight";
        public const string MC_WINDOW_WIDTH = "MCWindowWidth";
        public const string PORTAL_WINDOW_WIDTH = "PortalWindowWidth";
        public const string BROWSER_ZOOM_LEVEL = "Browser.ZoomLevel";

        public const string CLEAN_BROWSER_CACHE = "Browser.Clean.Cache";

        public const string COOKIE_REGISTRY_FOLDER = "cookies";

        /// <summary>
        /// Logs the value unmasked and ignores whether SaveStringSetting succeeded.
        /// </summary>
        public static void Set(string paramName, string paramValue)
        {
            logger.Info("Set({0},{1})", paramName, paramValue);
            SaveStringSetting(paramName, paramValue);
        }

        /// <summary>
        /// True only for the three stored uid names; M:ID, which holds the password, is not
        /// counted.
        /// </summary>
        public static bool IsAuthenticationParameter(string paramName)
        {
            if (paramName == "M:UsersUID") return true;
            if (paramName == "M:ResellerUID") return true;
            if (paramName == "M:ClientsUID") return true;
            return false;
        }


        public static string GetUser()
        {
            return GetStringSetting("M:UsersUID", "");
        }

        public static void SetUser(string uid)
        {
            SaveStringSetting("M:UsersUID", uid);
        }

        public static string GetReseller()
        {
            return GetStringSetting("M:ResellerUID", "");
        }
        public static void SetReseller(string value)
        {
            SaveStringSetting("M:ResellerUID", value);
        }
        public static string GetClient()
        {
            return GetStringSetting("M:ClientsUID", "");
        }
        public static void SetClient(string value)
        {
            SaveStringSetting("M:ClientsUID", value);
        }
        /// <summary>
        /// An empty or missing M:ID returns "" without calling DeStringer.Decrypt; any other text
        /// goes through it.
        /// </summary>
        public static string GetPassword()
        {
            var encrypted =  GetStringSetting("M:ID", "");
            if (string.IsNullOrEmpty(encrypted)) return "";
            return DeStringer.Decrypt(encrypted);
        }
        public static void SetPassword(string password)
        {
            // Null or empty stores "", which GetPassword then reads back as "" without decrypting.
            if (string.IsNullOrEmpty(password))
            {
                SaveStringSetting("M:ID","");
            }
            else
            {
                SaveStringSetting("M:ID", DeStringer.Encrypt(password));
            }
        }

        #region registry stuffs
        ///<summary>
        /// Save a Registry setting
        /// </summary>
        /// <param name="name">name of what we want to save</param>
        /// <param name="value">value of that</param>
        public static bool SaveStringSetting(string name, string value)
        {
            // Any failure, including a null value whose ToString throws, is logged and reported as
            // false; the M:ID value is masked as *** in the log.
            try
            {
                logger.Info("SaveStringSetting({0},{1})", name, name == "M:ID" ? "***" : value);
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    // CreateSubKey opens the app key or creates it on the first write, so saving
                    // needs no separate setup.
                    using (RegistryKey myKey = curUser.CreateSubKey(executableName))
                    {
                        myKey.SetValue(name, value.ToString(), RegistryValueKind.String);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// One app - one folders for cookies
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool SaveCookieInRegistry(string domain, string name, string value)
        {
            try
            {
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    using (RegistryKey myKey = curUser.CreateSubKey(executableName))
                    {
                        using (var subfolder = myKey.CreateSubKey(COOKIE_REGISTRY_FOLDER))
                        {
                            // The value name joins domain and cookie name with &. For example,
                            // domain example.com and name sid give example.com&sid. The same name
                            // on two domains gets two entries, while saving the same pair again
                            // overwrites the entry.
                            string registryName = domain + "&" + name;

                            subfolder.SetValue(registryName, value.ToString(), RegistryValueKind.String);
                            logger.Info("SaveCookieInRegistry(RegKey={0})", registryName);
                            return true;
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Info("SaveCookieInRegistry({0}, {1})", domain, name);
                logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Hands each stored cookie value, but not its name, to consumer. A failing read or
        /// consumer is logged and the loop moves on. The method returns true unless opening the
        /// keys fails.
        /// </summary>
        public static bool VisitAllRegistryCookies( Action<string> consumer)
        {
            try
            {
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    using (RegistryKey myKey = curUser.CreateSubKey(executableName))
                    {
                        // Because this uses CreateSubKey, visiting also creates the app and cookie
                        // keys if they are absent, leaving an empty loop.
                        using (var subfolder = myKey.CreateSubKey(COOKIE_REGISTRY_FOLDER))
                        {
                            if (subfolder != null)
                            {
                                foreach( string registryName in subfolder.GetValueNames())
                                {
                                    try
                                    {
                                        string value = (string)subfolder.GetValue(registryName);
                                        consumer(value);
                                    }
                                    catch (Exception ex)
                                    {
                                        logger.Error(ex);
                                    }                                    
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Get Stored String Setting From Registry if any!
        /// </summary>
        /// <param name="name">Name of the string</param>
        /// <returns></returns>
        public static string GetStringSetting(string name, string defaultValue)
        {
            try
            {
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {

                    // Reads open the app key without creating it; a null key means nothing was
                    // ever saved, so the default is returned.
                    using (RegistryKey myKey = curUser.OpenSubKey(executableName))
                    {
                        if (myKey == null) return defaultValue;
                        object value = myKey.GetValue(name);
                        logger.Info("GetStringSetting({0},{1})={2}", name, defaultValue, name == "M:ID" ? "***" : value);
                        // The as cast turns a value stored with a non-string kind into null rather
                        // than the default.
                        return (value == null ? defaultValue : value as String);
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Saving an int settings
        /// </summary>
        /// <param name="name">Setting Name</param>
        /// <param name="value">Setting Value</param>
        public static void SaveIntSetting(string name, long value)
        {
            try
            {
                logger.Info("SaveIntSetting({0},{1})", name, value);
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    using (RegistryKey myKey = curUser.CreateSubKey(executableName))
                    {
                        // A DWord holds 32 bits, so a long outside the int range, such as
                        // 3000000000, makes SetValue throw; the error is logged and nothing is
                        // stored.
                        myKey.SetValue(name, value, RegistryValueKind.DWord);
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Get stored int setting from Registry if any
        /// </summary>
        /// <param name="name">Name of that Setting</param>
        /// <returns>
        ///         Returns the default value if it does not exist
        /// </returns>
        public static long GetIntSetting(string name, int defaultValue)
        {
            try
            {
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    using (RegistryKey myKey = curUser.OpenSubKey(executableName))
                    {
                        if (myKey == null) return defaultValue;
                        object value = myKey.GetValue(name);
                        logger.Info("GetIntSetting({0},{1})={2}", name, defaultValue, value);
                        // Convert.ToInt64 accepts both a DWord and numeric text; text such as
                        // "abc" throws and the catch returns the default.
                        return (value == null ? defaultValue : Convert.ToInt64(value));
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// Save a Double Setting in Registry
        /// </summary>
        /// <param name="name">Name of Setting</param>
        /// <param name="value">Value of Setting</param>
        public static void SaveDoubleSetting(string name, double value)
        {
            // Nothing here catches registry errors, so they reach the caller, unlike in the string
            // and int savers.
            using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
            {
                using (RegistryKey myKey = curUser.CreateSubKey(executableName))
                {
                    // Invariant culture keeps the dot as the decimal separator. For example, 1.25
                    // is stored as "1.25" on every locale, which matches the invariant parse in
                    // GetDoubleSetting.
                    myKey.SetValue(name, value.ToString(CultureInfo.InvariantCulture), RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// Getting a stored double setting from Registry
        /// </summary>
        /// <param name="name">Name Of that Setting</param>
        /// <returns>
        ///         Returns the default value if there is not!
        /// </returns>
        public static double GetDoubleSetting(string name, double defaultValue)
        {
            using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
            {
                using (RegistryKey myKey = curUser.OpenSubKey(executableName))
                {
                    if (myKey == null)
                    {
                        logger.Info("Not found {0} use default {1}", name, defaultValue);
                        return defaultValue;
                    }
                    object value = myKey.GetValue(name);
                    if( value == null )
                    {
                        logger.Info("Not found {0} use default {1}", name, defaultValue);
                        return defaultValue;
                    }
                    logger.Info("use registry value {0}={1}", name, value);
                    double result;
                    // Text that does not parse yields the default; a non-string value makes the
                    // cast throw, and nothing in this method catches it.
                    return double.TryParse((String)value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
                }
            }
        }

        /// <summary>
        /// Delete a Setting in Registry
        /// </summary>
        /// <param name="name">Name of that Setting</param>
        public static void DeleteSetting(string name)
        {
            try
            {
                logger.Info("DeleteSetting({0})", name);
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    using (RegistryKey myKey = curUser.OpenSubKey(executableName, true))
                    {
                        if (myKey == null) return;
                        // DeleteValue throws when the name is absent; the catch below only logs
                        // it.
                        myKey.DeleteValue(name);
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Error(name + " " + ex.Message);
                return;
            }
        }

        #endregion

        #region save login data to login

        /// <summary>
        /// Captures the two path segments after /mclogin/, and the trailing slash is optional. For
        /// example, .../mclogin/R1/C2/ gives R1 and C2. Either segment may be empty.
        /// </summary>
        static Regex regexMCLogin = new Regex(@".*/mclogin/([^/]*)/([^/]*)/?$");

        internal static void SaveLoginDataInRegistry(string standardPortalUrl)
        {
            try
            {
                Match match = regexMCLogin.Match(standardPortalUrl);
                if( match.Success)
                {
                    string resellerUid = match.Groups[1].Value;
                    string clientsUid = match.Groups[2].Value;
                    // Empty segments are skipped, so a URL such as .../mclogin//C2 keeps the
                    // stored reseller id and updates only the client id.
                    if (resellerUid.Length>0)
                    {
                        PersistentData.SaveStringSetting( "M:ResellerUID", resellerUid);
                    }
                    if (clientsUid.Length > 0)
                    {
                        PersistentData.SaveStringSetting( "M:ClientsUID", clientsUid);
                    }
                    logger.Info("SaveLoginDataInRegistry reseller:{0}, client:{1}", resellerUid, clientsUid);
                }
            }
            catch (System.Exception)
            {
                //ignore no url no login
            }
        }


        /// <summary>
        /// Only the login page URL triggers the script, which runs without waiting for its result;
        /// a null url or a frame error is swallowed.
        /// </summary>
        internal static void RestoreLastCredentials(CefSharp.IFrame frame, string url)
        {
            try
            {
                if (url.Contains("/MiniClientLogin.login.xhtml"))
                {
                    //Fill last ClientsId & reseller, Hide RememberMe
                    frame.EvaluateScriptAsync(GetRestoreCredentialsScript());
                    logger.Info("RestoreLastCredentials url:{0}", url);

                }
            }
            catch (System.Exception )
            {
                //ignore
            }
        }

        private static string GetRestoreCredentialsScript()
        {
            // Doubled braces escape string.Format so only {0} to {3} are filled. Each id is
            // JavaScript-encoded to stay inside its quoted literal. Fields are filled only when
            // empty, so typed input is kept. The password is never injected; its field only gets
            // focus after 500 ms. The fourth argument is lowercased and placed unquoted, so it
            // must read as a JavaScript value such as true or false.
            string script = string.Format( @"(function(){{
function RestoreCredentials(id,value){{
  var el=document.getElementById(id);
  if(el)if(el.value == '') el.value = value;
}};
function Hide(id,hide){{
  if(!hide) return;
  var el=document.getElementById(id);
  if(el) el.style.display = 'none';
}};
console.log('{0}/{1}/{2}');
RestoreCredentials('M:ResellerUID','{0}');
RestoreCredentials('M:ClientsUID','{1}');
RestoreCredentials('M:UsersUID','{2}');
setTimeout(function(){{
  var el=document.getElementById('M:Password');if(el)el.focus();
}},500);
Hide('M:LoginRememberMeID',{3})
}}());
", System.Web.HttpUtility.JavaScriptStringEncode(PersistentData.GetStringSetting("M:ResellerUID", "")),
   System.Web.HttpUtility.JavaScriptStringEncode(PersistentData.GetStringSetting( "M:ClientsUID", "")),
   System.Web.HttpUtility.JavaScriptStringEncode(PersistentData.GetStringSetting( "M:UsersUID", "")),
   Config.DisableCookieLogin.ToString().ToLower());

            // The logged script contains the three stored ids in plain text.
            logger.Info("GetRestoreCredentialsScript:{0} ", script);
            return script;
        }
        #endregion

        ///<summary>
        /// Deletes cookie folder
        /// </summary>

        internal static void CleanCookiesRegisterFolder()
        {
            try
            {
                using (RegistryKey curUser = Registry.CurrentUser.OpenSubKey(@"Software", true))
                {
                    using (RegistryKey myKey = curUser.CreateSubKey(executableName))
                    {
                        // Passing true makes a missing cookie folder throw, which is logged; the
                        // next SaveCookieInRegistry creates the folder again.
                        myKey.DeleteSubKeyTree(COOKIE_REGISTRY_FOLDER, true);
                    }
                }

            }
            catch (System.Exception ex)
            {
                logger.Error(ex);
            }
        }
    }
}
