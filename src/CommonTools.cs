/*
 * Static helpers that the client calls from many places: string and parameter parsing, host:port
 * list parsing, local network address selection, URL and process launching, a registry lookup for
 * the remote client name, small file and message box helpers, and MD5 hex hashing. Most members
 * are extension methods on string, string arrays, StringBuilder, Random or NetworkInterface. The
 * host:port readers are layered: parseHostPortList splits and parses each entry, and the endpoint
 * builders only decide what each parsed host becomes. The shared state is the class logger, the
 * public mutable delimiterChars array and the cached download directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using CefSharp;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Reflection;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using NLog;
using System.Data;
using Microsoft.Win32;

namespace ACDMiniClient
{
    public static class CommonTools
    {
        /// <summary>
        /// Returns true once the process has been started. Input is trimmed by normalizeURL first.
        /// Unless RequestHandler.IsProtocolHandler accepts the string, it must parse as an absolute
        /// http or https Uri. A relative string throws and is caught, so it returns false just like
        /// an unsupported scheme. Exceptions from Process.Start are also logged and turned into
        /// false.
        /// </summary>
        public static bool OpenUrlInDefaultBrowser(string url)
        {
            try
            {
                var normalized = normalizeURL(url);
                if (!RequestHandler.IsProtocolHandler(normalized))
                {
                    var uri = new Uri(normalized);
                    if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                    {
                        logger.Error("OpenUrlInDefaultBrowser({0}) - unsupported scheme '{1}'", url, uri.Scheme);
                        return false;
                    }
                    // AbsoluteUri gives the canonical form of the parsed Uri. For example, the
                    // scheme and host come back in lowercase, and a bare host gets a trailing
                    // slash. That canonical string is what gets launched and logged.
                    normalized = uri.AbsoluteUri;
                }

                Process.Start(normalized);
                logger.Info("OpenUrlInDefaultBrowser({0}) - normalized:'{1}'", url, normalized);
                return true;
            }
            catch (Exception e)
            {
                logger.Error("OpenUrlInDefaultBrowser({0}) - {1}", url, e.Message);
            }

            return false;
        }

        /// <summary>
        /// Shared by every helper here. Most failures are logged and swallowed rather than thrown.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        #region Manual parse parameters

        /// <summary>
        /// Used by GetListOfInts and by GetListOfStrings with no delimiter argument. The array is
        /// public and not readonly, so a change to its contents affects every caller.
        /// </summary>
        public static char[] delimiterChars = new char[] { ' ', ',', ';', ':', '\t' };
        public readonly static char[] HostsDelimiterChars = new char[] { ',', ';' };
        public readonly static char[] ProtocolDelimiterChars = new char[] { '@' };

        public static string DataRow2String(this DataRow row)
        {
            return string.Join(",", row.ItemArray);
        }

        public static string Fmt(this string s, object arg0)
        {
            return String.Format(s, arg0);
        }

        public static string Fmt(this string s, params object[] args)
        {
            return String.Format(s, args);
        }

        public static int GetInt(this int? value, int defaultValue)
        {
            if (value.HasValue) return value.Value;
            return defaultValue;
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for a null string, so a null input yields 0, not null. Any
        /// text that is not a valid Int32, including overflow, yields null.
        /// </summary>
        public static int? ToNullableInt(this string value)
        {
            int? v = null;
            try { v = Convert.ToInt32(value); } catch (Exception) { }
            return v;
        }

        /// <summary>
        /// Same conversion as ToNullableInt, so null gives 0. A bad or overflowing value gives
        /// defaultValue.
        /// </summary>
        public static int ToIntDefault(this string value, int defaultValue)
        {
            try { return Convert.ToInt32(value); } catch (Exception) { }
            return defaultValue;
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" or "False", in any case and with surrounding
        /// spaces. A null string gives false. Anything else, such as "1", gives null.
        /// GetSafeBooleanParameter accepts more forms.
        /// </summary>
        public static bool? ToNullableBoolean(this string value)
        {
            bool? v = null;
            try { v = Convert.ToBoolean(value); } catch (Exception) { }
            return v;
        }

        /// <summary>
        /// An empty array makes rng.Next(0) return 0, and indexing that position throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static T OneOf<T>(this Random rng, params T[] things)
        {
            return things[rng.Next(things.Length)];
        }

        public static T OneInArray<T>(this Random rng, T[] things)
        {
            return things[rng.Next(things.Length)];
        }

        /// <summary>
        /// Example: "1, 2;x" splits into "1", "", "2" and "x". The empty piece is skipped, "x" is
        /// logged as a conversion error, and the result is [1, 2]. A null parameter throws, because
        /// Split runs outside the try.
        /// </summary>
        public static List<int> GetListOfInts(this string parameter)
        {
            List<int> list = new List<int>();
            var words = parameter.Split(delimiterChars);
            foreach (var s in words)
            {
                try
                {
                    var trimmedV = s.Trim();
                    if (trimmedV.Length == 0) continue;
                    var i = Convert.ToInt32(trimmedV);
                    list.Add(i);
                }
                catch (Exception e) { logger.Error("conversion error: {0} in:{1}", e.Message, parameter); }
            }
            return list;
        }

        /// <summary>
        /// Empty pieces are kept, so "a, b" gives "a", "" and "b", since the comma and the space
        /// each split. Pieces are not trimmed.
        /// </summary>
        public static List<string> GetListOfStrings(this string parameter)
        {
            List<string> list = new List<string>();
            var words = parameter.Split(delimiterChars);
            foreach (var s in words)
            {
                list.Add(s);
            }
            return list;
        }

        public static List<string> GetListOfStrings(this string parameter, char delimiterChars)
        {
            List<string> list = new List<string>();
            var words = parameter.Split(delimiterChars);
            foreach (var s in words)
            {
                list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// Only an index past the end falls back to defaultValue. A negative index or a null array
        /// still throws.
        /// </summary>
        public static string GetSafeStringParameter(this string[] parameters, int index, string defaultValue)
        {

            if (parameters.Length <= index) return defaultValue;
            return parameters[index];
        }

        public static string GetSafeStringParameter(this string[] parameters, int index)
        {

            if (parameters.Length <= index) return null;
            return parameters[index];
        }


        /// <summary>
        /// A missing index gives null. A present element goes through ToNullableInt, so a null
        /// element gives 0 and non-numeric text gives null.
        /// </summary>
        public static int? GetSafeNullableIntParameter(this string[] parameters, int index)
        {

            if (parameters.Length <= index) return null;
            return parameters[index].ToNullableInt();
        }

        public static bool? GetSafeNullableBooleanParameter(this string[] parameters, int index)
        {

            if (parameters.Length <= index) return null;
            return parameters[index].ToNullableBoolean();
        }

        /// <summary>
        /// Case-insensitive through ToUpper. "TRUE", "1" and "T" mean true. "FALSE", "0", "NULL"
        /// and "F" mean false. Any other text, such as "yes", returns defaultValue. A null element
        /// throws on ToUpper.
        /// </summary>
        public static bool GetSafeBooleanParameter(this string[] parameters, int index, bool defaultValue)
        {
            if (parameters.Length <= index) return defaultValue;
            var p = parameters[index].ToUpper();
            if (p == "TRUE" || p == "1" || p == "T") return true;
            if (p == "FALSE" || p == "0" || p == "NULL" || p == "F") return false;
            return defaultValue;
        }
        #endregion

        public static bool StartProcess(string program, string parameters)
        {
            try
            {
                var p = new Process();
                p.StartInfo.FileName = program;
                p.StartInfo.Arguments = parameters;
                // For a bare program name, GetDirectoryName returns an empty string, which leaves
                // the working directory unset. A failed start is logged at Info level and returns
                // false.
                p.StartInfo.WorkingDirectory = Path.GetDirectoryName(program);
                p.Start();
                return true;
            }
            catch (Exception e)
            {
                logger.Info("Error starting {0} {1}; error: {2}", program, parameters, e.Message);
            }
            return false;
        }

        /// <summary>
        /// Tries three sources in order, each guarded by its own catch. First, connecting a UDP
        /// socket to a fixed external IPv4 address sends nothing but makes the OS pick a route, and
        /// the socket's local address is then read. If that fails, GetBestLocalInterface scans the
        /// adapters. If that also throws, candidate is returned unchanged.
        /// </summary>
        public static string GetBestLocalInterfaceIP(string candidate)
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, ProtocolType.IP))
                {
                    socket.Connect("8.8.8.8", 65530);
                    IPEndPoint endPoint = socket.LocalEndPoint as IPEndPoint;
                    return endPoint.Address.ToString();
                }
            } catch (Exception) { }
            try
            {
                return GetBestLocalInterface(candidate);
            } catch (Exception) { }
            return candidate;
        }

        /// <summary>
        /// Returns candidate unless some adapter has an IPv4 unicast address. The first pass takes
        /// the last such address on any Wi-Fi or Ethernet adapter. The second pass then overrides
        /// it with the last one found on an Ethernet adapter, so Ethernet wins whenever one exists.
        /// Adapter state is not checked, so an adapter that is down still counts.
        /// </summary>
        public static string GetBestLocalInterface(string candidate)
        {
            var bestInterface = candidate;

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Every adapter, whatever its type, is logged once per call through ToLogString.
                logger.Info("adapter {0}", item.ToLogString());
                if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (var info in item.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var ip = info.Address.ToString();
                            if (ip.Length > 0) bestInterface = ip;
                        }
                    }
                }
            }

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (var info in item.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var ip = info.Address.ToString();
                            if (ip.Length > 0) bestInterface = ip;
                        }
                    }
                }
            }


            return bestInterface;
        }


        /// <summary>
        /// Exact string match against IPv4 unicast addresses on Wi-Fi and Ethernet adapters only.
        /// Loopback and other adapter types never match.
        /// </summary>
        public static bool isLocalInterface(string localInterface)
        {
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                    || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (var info in item.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            var ip = info.Address.ToString();
                            if (ip == localInterface)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A literal address is returned without any DNS query. Otherwise the first IPv4 entry from
        /// DNS is returned. If DNS has no IPv4 entry, the result is null, because the failed
        /// TryParse left ipAddress null. DNS lookup failures are not caught.
        /// </summary>
        public static IPAddress GetIPAddress(this string host)
        {
            IPAddress ipAddress = null;
            if (IPAddress.TryParse(host, out ipAddress)) { /* all done! */ }
            else
            {
                IPHostEntry hostEntry = Dns.GetHostEntry(host);
                if (hostEntry != null)
                    if (hostEntry.AddressList != null)
                        if (hostEntry.AddressList.Length > 0)
                        {
                            foreach (var address in hostEntry.AddressList)
                            {
                                if (address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    return address;
                                }
                            }
                        }
            }
            return ipAddress;
        }

        /// <summary>
        /// The Mono.Runtime type is found only when running under Mono. Its non-public static
        /// GetDisplayName is invoked by reflection. On other runtimes the result is "unknown".
        /// </summary>
        public static string GetMonoRuntimeName()
        {
            var monoRuntime = "unknown";
            Type t = Type.GetType("Mono.Runtime");
            if (t != null)
            {
                MethodInfo getDisplayName = t.GetMethod("GetDisplayName", BindingFlags.Static | BindingFlags.NonPublic);
                if (getDisplayName != null)
                {
                    monoRuntime = getDisplayName.Invoke(null, null).ToString();
                }
            }
            return monoRuntime;
        }

        /// <summary>
        /// Ordinal, character-by-character search that returns the first match position. Example:
        /// in "abcab", searching for "ab" tries 5-2+1 = 4 start positions and returns 0. Unlike
        /// string.IndexOf, an empty value returns -1.
        /// </summary>
        public static int IndexOf(this StringBuilder theStringBuilder, string value)
        {
            if (theStringBuilder == null) return -1;
            if (string.IsNullOrEmpty(value)) return -1;

            int theStringBuilderLength = theStringBuilder.Length;
            int valueLength = value.Length;

            if (theStringBuilderLength < valueLength)
            {
                return -1;
            }

            int searchLength = (theStringBuilderLength - valueLength) + 1;

            for (int i = 0; i < searchLength; i++)
            {
                bool matchFound = true;

                for (int j = 0; j < valueLength; j++)
                {
                    if (theStringBuilder[i + j] != value[j])
                    {
                        matchFound = false;
                        break;
                    }
                }

                if (matchFound)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Null gives null. An out-of-range start or length throws from StringBuilder.ToString.
        /// </summary>
        public static string Substring(this StringBuilder theStringBuilder, int startIndex, int length)
        {
            if (theStringBuilder == null) return null;
            return theStringBuilder.ToString(startIndex, length);
        }
        /// <summary>
        /// Produces text such as "Name(Description) Ethernet in Up IPv4 IPv6". The IP version tags
        /// are added only for the components the adapter supports.
        /// </summary>
        public static string ToLogString(this NetworkInterface adapter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(adapter.Name).Append("(").Append(adapter.Description).Append(") ")
                .Append(adapter.NetworkInterfaceType).Append(" in ").Append(adapter.OperationalStatus);
            if (adapter.Supports(NetworkInterfaceComponent.IPv4))
            {
                sb.Append(" IPv4");
            }
            if (adapter.Supports(NetworkInterfaceComponent.IPv6))
            {
                sb.Append(" IPv6");
            }
            return sb.ToString();
        }

        public static string Between(this string value, string a, string b, string defaultValue)
        {
            // Get in between two strings.
            int posA = value.IndexOf(a);
            // Uses the last occurrence of b, so everything between the first a and the final b is
            // returned. Example: "a[b]c]" with "[" and "]" gives "b]c". If nothing lies between
            // them, or b comes first, defaultValue is returned.
            int posB = value.LastIndexOf(b);
            if (posA == -1)
            {
                return defaultValue;
            }
            if (posB == -1)
            {
                return defaultValue;
            }
            int adjustedPosA = posA + a.Length;
            if (adjustedPosA >= posB)
            {
                return defaultValue;
            }
            return value.Substring(adjustedPosA, posB - adjustedPosA);
        }
        /// <summary>
        /// If a is at the very start, the result is an empty string, not defaultValue. The default
        /// is returned only when a is absent.
        /// </summary>
        public static string Before(this string value, string a, string defaultValue)
        {
            // Get string before first a.
            int posA = value.IndexOf(a);
            if (posA == -1)
            {
                return defaultValue;
            }

            return value.Substring(0, posA);

        }
        public static string After(this string value, string a, string defaultValue)
        {
            // Get string after first a.
            int posA = value.IndexOf(a);
            if (posA == -1)
            {
                return defaultValue;
            }
            int adjustedPosA = posA + a.Length;
            // An a that ends the string returns defaultValue rather than an empty string.
            if (adjustedPosA >= value.Length)
            {
                return defaultValue;
            }
            return value.Substring(adjustedPosA);
        }

        public static void parseHostPortList(this string hostPortList, Action<string, int> hostAction)
        {
            var endPointStrings = hostPortList.Split(HostsDelimiterChars);
            foreach (var ep in endPointStrings)
            {
                try
                {
                    var split = ep.Split(':');
                    if (split.Length == 1)
                    {
                        hostAction.Invoke("0.0.0.0", Convert.ToInt32(split[0].Trim()));
                    }
                    else
                        hostAction.Invoke(split[0].Trim(), Convert.ToInt32(split[1].Trim()));
                }
                catch (Exception e)
                {
                    logger.Error("parseHostPortList wrong host format:'{0}'; {1}", ep, e.Message);
                }
            }
        }

        public static void parseFeatureHostPortList(this string hostPortList, Action<string, string, int> hostAction)
        {
            var endPointStrings = hostPortList.Split(HostsDelimiterChars);
            foreach (var ep in endPointStrings)
            {
                try
                {
                    var feature = "";
                    var ep2 = ep.Trim();
                    var splitFeature = ep.Split(ProtocolDelimiterChars, 2).Select(s => s.Trim()).ToArray();
                    if (splitFeature.Length > 1)
                    {
                        feature = splitFeature[0].Length == 0 ? "@" : splitFeature[0];
                        ep2 = splitFeature[1];
                    }
                    var split = ep2.Split(':');
                    if (split.Length == 1)
                    {
                        hostAction.Invoke(feature, "0.0.0.0", Convert.ToInt32(split[0].Trim()));
                    }
                    else
                        hostAction.Invoke(feature, split[0].Trim(), Convert.ToInt32(split[1].Trim()));
                }
                catch (Exception e)
                {
                    logger.Error("parseHostPortList wrong host format:'{0}'; {1}", ep, e.Message);
                }
            }
        }

        public static List<IPEndPoint> GetEndPointListFromHostPortList(this string hostPortList)
        {
            List<IPEndPoint> destinationPointsList = new List<IPEndPoint>();
            hostPortList.parseHostPortList((host, port) =>
            {
                IPAddress[] iPAddresses = Dns.GetHostAddresses(host);
                var addresses = iPAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (addresses.Count() == 0)
                {
                    logger.Info("can't resolve host:{0} to IPv4", host);
                    return;
                }
                if (addresses.Count() > 1)
                {
                    logger.Info("multihome: host {0}", host);
                }

                // When a host has several IPv4 addresses, the last one is used. This is the case
                // logged as multihome.
                IPAddress ipAddress = iPAddresses.Last(a => a.AddressFamily == AddressFamily.InterNetwork);



                IPEndPoint ipLocalEndPoint = new IPEndPoint(ipAddress, port);
                destinationPointsList.Add(ipLocalEndPoint);
            }
            );
            return destinationPointsList;
        }


        public static List<IPEndPoint> GetListenPointsFromHostPortList(this string hostPortList)
        {
            List<IPEndPoint> destinationPointsList = new List<IPEndPoint>();
            hostPortList.parseHostPortList((host, port) =>
             {
                 if (host == "localhost")
                 {
                     var endpoint = new IPEndPoint(IPAddress.Loopback, port);
                     destinationPointsList.Add(endpoint);

                 }
                 IPAddress ipAddress = null;
                 if (IPAddress.TryParse(host, out ipAddress))
                 {
                     IPEndPoint ipLocalEndPoint = new IPEndPoint(ipAddress, port);
                     destinationPointsList.Add(ipLocalEndPoint);
                 }
             }
            );
            return destinationPointsList;
        }

        /// <summary>
        /// Compiles a new Regex on every call. The match is unanchored, so a partial match counts.
        /// An invalid pattern throws ArgumentException.
        /// </summary>
        public static bool Match(this string expression, string pattern)
        {
            var regEx = new System.Text.RegularExpressions.Regex(pattern);
            var match = regEx.Match(expression);
            return match.Success;
        }

        /// <summary>
        /// Only non-blank strings make the list non-empty. Nulls and non-string items are ignored.
        /// For example, [null, " ", 5] is empty, and so is a list with no items.
        /// </summary>
        public static bool IsEmpty(this List<object> list)
        {
            foreach (var item in list)
            {
                if (item != null)
                {
                    var str = item as string;
                    if (str != null && !string.IsNullOrWhiteSpace(str)) return false;

                }
            }
            return true;
        }


        public static string normalizeURL(string url)
        {
            if (url == null)
                return string.Empty;

            url = url.Trim();

            return url;
        }

        /// <summary>
        /// Writes a randomly named file with a one-byte buffer and DeleteOnClose, so disposing it
        /// removes the file again. Any failure returns false, unless throwIfFails rethrows the
        /// original exception.
        /// </summary>
        public static bool IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                using (var fs = File.Create(
                    Path.Combine(dirPath, Path.GetRandomFileName()),
                    1,
                    FileOptions.DeleteOnClose)
                    )
                { }
                return true;
            }
            catch
            {
                if (throwIfFails)
                    throw;
                else
                    return false;
            }
        }

        /// <summary>
        /// Cache for GetDownloadDirectory.
        /// </summary>
        private static string downloadDirectory = null;

        public static string GetDownloadDirectory()
        {

            // The first non-null result is kept for later calls. A null result from WinExp.GetPath
            // leaves the cache empty, so the next call asks again.
            if (downloadDirectory != null) return downloadDirectory;

            downloadDirectory = WinExp.GetPath("{374DE290-123F-4565-9164-39C4925E467B}", WinExp.KnownFolderFlags.DontVerify);
            return downloadDirectory;

        }

        /// <summary>
        /// Case-sensitive check on the path part of the Uri only. Invalid or relative URLs return
        /// false.
        /// </summary>
        internal static bool isCarrierPortalURL(string targetUrl)
        {
            try
            {
                var uri1 = new Uri(targetUrl);
                if (uri1.LocalPath.Contains("CarrierPortal")) 
                { 
                    return true; 
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Falls back to Environment.MachineName only when the remote lookup yields an empty
        /// string. GetRemoteStationName itself returns the DNS host name when no session subkey
        /// exists, so the fallback is reached mainly when CLIENTNAME is missing or empty.
        /// </summary>
        public static string GetWorkstationOrRemoteStationName(bool considerRemote)
        {
            string hostName = "";
            if (considerRemote)
                hostName = GetRemoteStationName();
            if (hostName == "")
                return GetWorkstationName();
            return hostName;
        }

        public static string GetWorkstationName()
        {
            return Environment.MachineName;
        }

        public static string GetRemoteStationName()
        {
            // Starts with the DNS host name. It is replaced by CLIENTNAME from the first subkey
            // under HKCU "Volatile Environment", which defaults to "" when that value is absent.
            // If the key is missing or reading fails, the error is logged and the DNS name is
            // kept.
            string hostName = System.Net.Dns.GetHostName();
            try
            {
                var HKCU = Microsoft.Win32.Registry.CurrentUser;
                using (var RDPVolatileEnvironmentSubKey = HKCU.OpenSubKey("Volatile Environment", false))
                {
                    string[] subkeys = RDPVolatileEnvironmentSubKey.GetSubKeyNames();
                    if (subkeys.Length > 0)
                    {
                        using (var subkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Volatile Environment\\" + subkeys[0]))
                            hostName = (string)subkey.GetValue("CLIENTNAME", "");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error<Exception>("Dns.GetHostName();=" + hostName, e);
            }
            return hostName;
        }

        /// <summary>
        /// The name is appended to the application base directory by plain concatenation, not
        /// Path.Combine. Any read error is logged and returns "", so an empty file and a missing
        /// file look the same to callers.
        /// </summary>
        public static string ReadDistributionFile(string fileName)
        {
            try
            {
                string workingDirectory = AppDomain.CurrentDomain.BaseDirectory;
                return File.ReadAllText(workingDirectory + fileName);

            }
            catch (Exception e)
            {
                logger.Error("ReadDistributionFile({0}) - {1}", fileName, e.Message);
                return "";
            }
        }

        /// <summary>
        /// Numeric input is returned in normalized form, otherwise the text after the last
        /// underscore is returned. Example: "page_12" is not an integer, splits to "page" and "12",
        /// and gives "12". "-1" equals the sentinel but still comes back as "-1" through the split.
        /// A null input gives "0", because ToIntDefault converts null to 0.
        /// </summary>
        public static string LabelToID(string JSFID)
        {
            int idFromString = ToIntDefault(JSFID, -1);
            if (idFromString != -1)
            {
                return idFromString.ToString();
            }
            var pageIDString = JSFID.Trim().Split('_');
            if (pageIDString.Count() == 0) return "";
            return pageIDString[pageIDString.Count() - 1];
        }

        public static string GetPostDataValue(string text, string key)
        {
            // The key is inserted into the regex unescaped, so regex characters in it take effect.
            // A match needs '&' on both sides. Example: in "&a=1&b=2&", key "b" gives "2", but a
            // final pair with no trailing '&' is not found and returns "". Case is ignored.
            var pattern = "&" + key + "=([^&]*)&";
            var match = System.Text.RegularExpressions.Regex.Match(text, pattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            if (match.Success)
            {
                var escapedData = match.Groups[1].Value;
                // UnescapeDataString decodes percent escapes but leaves '+' as it is.
                var data = System.Uri.UnescapeDataString(escapedData);
                return data;
            }
            return "";
        }


        /// <summary>
        /// The message box blocks until the user dismisses it. Then WPF shutdown is requested, and
        /// the current process is killed.
        /// </summary>
        public static void FinalMessage(Exception e)
        {
            System.Windows.Forms.MessageBox.Show(e.Message, "The application must be restarted!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            System.Windows.Application.Current.Shutdown();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        public static void ErrorMessage(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
        }


        /// <summary>
        /// Hashes the UTF-8 bytes of input. The result is always 32 lowercase hex characters, two
        /// for each of the 16 hash bytes. A null input throws.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            StringBuilder sBuilder = new StringBuilder();
            // Create a new instance of the MD5 object.
            using (MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {

                // Convert the input string to a byte array and compute the hash.
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("x2"));
                }
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }
    }
}
