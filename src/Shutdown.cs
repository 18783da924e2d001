/*
 * Runs portal status changes one at a time on a worker thread and tells Windows why the client is
 * holding up shutdown. ChangeStatus builds the status URL with ServletURL and enqueues a
 * StatusChangeTask. The worker started in the static constructor takes tasks in order, retries
 * each through the main window's script call, and ends the process on an AppExit task. The shared
 * waitingPortalAnswer flag tracks queued or in-flight work, and WaitForStatusChange polls it. Init
 * registers a shutdown-block reason, and CollectPasswordData stores login fields from posted form
 * data.
 */
namespace ACDMiniClient
{
    using CefSharp;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using NLog;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using Cookie = System.Net.Cookie;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Interop;
    public static class Shutdown
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by SetShuttingDown; within this class it is only ever set to true and read by
        /// IsShuttingDown.
        /// </summary>
        private static bool isShuttingDown = false;
        /// <summary>
        /// Consumed by the single worker thread; Take blocks that thread while the queue is empty,
        /// so tasks run one at a time in the order added.
        /// </summary>
        public static BlockingCollection<StatusChangeTask> statusChangeTasks = new BlockingCollection<StatusChangeTask>();
        /// <summary>
        /// True from enqueue until the worker finds the queue empty after a task; written by
        /// ChangeStatus and the worker thread, read by WaitForStatusChange.
        /// </summary>
        public static bool waitingPortalAnswer = false;

        /// <summary>
        /// user32 calls that attach or remove the text Windows shows for this window when it holds
        /// up a system shutdown.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ShutdownBlockReasonCreate([In] IntPtr hWnd, [In] string pwszReason);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool ShutdownBlockReasonDestroy([In] IntPtr hWnd);

        public static bool IsShuttingDown()
        {
            return isShuttingDown;
        }

        public static void SetShuttingDown()
        {
            isShuttingDown = true;
        }

        public static string ServletURL(string status)
        {
            // Maps the status label to a numeric id, with 1 as the default passed to ToIntDefault.
            int id = CommonTools.ToIntDefault(CommonTools.LabelToID(status), 1);
            string portal = Config.BasePortalURL;
            Uri uri = new Uri((!portal.Contains("://")? "http://" : "") + portal);
            // Uri.Port is -1 for a scheme with no known default port; such values become 80, so
            // the result always carries an explicit port.
            int port = uri.Port <= 0 ? 80 : uri.Port;
            // Scheme, host and port are rebuilt around the fixed CarrierPortal/status path, so id
            // 5 on host:8080 gives port 8080 and path /CarrierPortal/status/5.
            var result = uri.Scheme + "://" + uri.Host + ":" + port + "/CarrierPortal/status/" + id;
            logger.Info("ServletURL={0}", result);
            return result;
        }

        /// The Thread worker
        static Shutdown()
        {
            // The worker is created once, when the class is first used; a failure to start it is
            // only logged.
            try
            {
                logger.Info("OS = {0}", OSInfo.getOSInfo());
                // A default foreground thread that loops forever; it ends only through
                // Environment.Exit, on an AppExit task or on an escaping exception.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var statusChangeTask = statusChangeTasks.Take();
                            // AppExit waits behind any earlier tasks in the queue, so status
                            // changes queued before it are attempted before the process exits.
                            if (statusChangeTask.eventName == "AppExit")
                            {
                                waitingPortalAnswer = false;
                                logger.Info("Exit task");
                                // The one-second pause precedes Environment.Exit(0), which
                                // terminates the whole process, UI thread included.
                                Thread.Sleep(1000);
                                Environment.Exit(0);
                                break;
                            }
                            else
                            {
                                // Marks the portal call as in flight and keeps the machine awake
                                // while the attempts run.
                                waitingPortalAnswer = true;
                                NativeMethods.PreventSleep();
                                // Up to ten attempts, one second apart: counter is incremented
                                // before each call, so attempts see 1 to 10; after ten failures
                                // the test 10 < 10 fails and leaves counter at 11.
                                while (statusChangeTask.counter++ < 10)
                                {
                                    bool success = SendHTTPByJScript(statusChangeTask.counter, statusChangeTask.servletURL, statusChangeTask.action, statusChangeTask.eventName);
                                    if (success) break;
                                    Thread.Sleep(1000);
                                }

                                // A counter above 10 therefore means every attempt failed; success
                                // on the tenth attempt leaves it at 10.
                                if (statusChangeTask.counter > 10) logger.Info("( statusChangeTask.counter > 10 ) - 10 unsuccessful tries");

                                // After a power-mode resume the main window is asked to refresh
                                // after 3000 ms, whether or not the status call succeeded.
                                if (statusChangeTask.eventName == "PowerModeResume")
                                {
                                    MainWindow.MainWindowSingleton.RefreshAfterTimeout(3000);
                                }

                                // Stays true only if more tasks are already waiting, which lets
                                // WaitForStatusChange stop polling once the queue drains.
                                waitingPortalAnswer = statusChangeTasks.Count > 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception escaping the loop is logged, with logging errors ignored,
                        // and then ends the process with exit code 0.
                        try
                        {
                            logger.Error("Shutdown error: {0}", ex.Message);
                            logger.Error("Shutdown error: {0}", ex.StackTrace);
                        }
                        catch (Exception) { };
                        Environment.Exit(0);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Blocks the caller for a bounded time while a status change is pending.
        /// </summary>
        internal static void WaitForStatusChange()
        {
            var counter = 0;
            var millis = 100;
            var maxMillis = Config.StatusChangeOnCloseClientWait;
            // Polls every 100 ms until waitingPortalAnswer is cleared or the configured
            // milliseconds pass; with 1000 the loop tests counter 0 to 9, so at most ten sleeps,
            // and it returns the same way in both cases.
            while (counter++ * millis < maxMillis)
            {
                if (!waitingPortalAnswer)
                {
                    logger.Info("WaitForStatusChange counter:{0}", counter);
                    return;
                }
                logger.Info("WaitForStatusChange Sleep {0}, waiting counter:{1}", millis, counter);
                Thread.Sleep(millis);
            }
        }

        /// <summary>
        /// Registration waits for the window's Loaded event; EnsureHandle creates the native handle
        /// if it does not exist yet.
        /// </summary>
        public static void Init(Window window)
        {
            window.Loaded += (sender, e) =>
            {
                try
                {
                    var helper = new WindowInteropHelper(window);
                    helper.EnsureHandle();

                    // This will be shown if the shutdown is blocked when the user tries to shut down the system.
                    logger.Info("Init() ShutdownBlockReasonCreate({0})", helper.Handle);
                    // ShutdownBlockReasonCreate returns false on failure; because SetLastError is
                    // true, the last Win32 error is then turned into an HRESULT and an exception
                    // only to read its message.
                    if (!ShutdownBlockReasonCreate(helper.Handle, "Logging MiniClient Off..."))
                    {
                        // Handle error. For example, log error message.
                        logger.Error("!ShutdownBlockReasonCreate()");
                        logger.Error("Failed to create shutdown-block reason. Error: {0}", Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error()).Message);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            };
        }

        public static void ChangeStatus(string status, string eventName, Action<object> action)
        {
            try
            {
                string url = ServletURL(status);
                // The session id itself is not logged; *** only marks that one is present.
                logger.Info("ChangeStatus({0},{1})-{2},{3}", eventName, status, url, string.IsNullOrEmpty(App.JSESSIONID) ? "" : "***");
                NativeMethods.PreventSleep(); // Prevent the machine from go to sleep. Don't allow PC to go to sleep FSR.
                // Add returns at once; the status request is sent later by the worker thread.
                statusChangeTasks.Add(new StatusChangeTask(url, action, eventName));
                // Set here as well as by the worker so WaitForStatusChange sees pending work even
                // before the worker takes the task.
                waitingPortalAnswer = true;
                PowerEventsForm.LogChangeStatus(eventName, status);
            }
            catch (AggregateException ex)
            {
                // Every inner exception is logged and marked handled, so none is rethrown.
                ex.Handle((x) =>
                {
                    logger.Error("ChangeStatus({0},{1}) - {2}", ServletURL(status), status, x.Message);
                    return true;
                });
            }
            catch (Exception ex)
            {
                logger.Error("ChangeStatus({0}) - {1}", status, ex.Message);
            }
            finally
            {
                // Sleep is blocked only around the enqueue and re-allowed here even when
                // enqueueing fails; the worker calls PreventSleep again when it starts the task.
                NativeMethods.AllowSleep(); // Allow PC to go to sleep after status change attempt
            }
        }

        private static bool SendHTTPByJScript(int counter, string url, Action<object> action, string eventName)
        {
            // The boolean result of the main window's script call decides whether the worker
            // retries.
            return MainWindow.MainWindowSingleton.ChangeStatusWithScript(url, action);
        }

#pragma warning disable CS0618 // yes, we check that
        /// <summary>
        /// Sends the status GET with WebClient using the session cookie found in CEF's global
        /// store, blocking until the cookie callback reports a result.
        /// </summary>
        private static bool SendHTTPSync_(int counter, string url, Action<object> action, string eventName)
        {
            var cookieManager = Cef.GetGlobalCookieManager();
            // With no cookie manager it returns false without sending anything.
            if (cookieManager == null)
            {
                logger.Error("cookieManager == null - probably exit process");
                return false;
            }

            // Bridges the visitor callback to this synchronous method: true after a response or an
            // HTTP-level WebException, false for any other exception.
            var tcs = new TaskCompletionSource<bool>();
            var ce = new CookieSessionExtractor(url, (currentCookie) =>
            {
                // Only the session cookie's name and value are forwarded, as a single Cookie
                // header.
                var cookieHeader = currentCookie.Name + "=" + currentCookie.Value;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        // Config chooses between no proxy and the system proxy authenticated with
                        // the current user's default credentials.
                        if (Config.DoNotUseHttpProxy)
                        {
                            client.Proxy = null;
                        }
                        else
                        {
                            client.Proxy = WebRequest.GetSystemWebProxy();
                            client.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        }
                        client.Headers.Add(HttpRequestHeader.Cookie, cookieHeader);
                        var result = client.DownloadString(url);
                        logger.Info("SendHTTPSync({0},{1},'{2}') - {3}={4}", counter, eventName, url, currentCookie.Name, result);
                        // The result is set before the callback runs, so the waiting caller can
                        // resume while action(result) is still executing.
                        tcs.SetResult(true);
                        action(result);
                    }
                }
                catch (WebException ex)
                {
                    // A WebException carries an HttpWebResponse only when the server answered;
                    // then its status code and description are logged.
                    var response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        int statusCode = (int)response.StatusCode;
                        string description = response.StatusDescription;

                        logger.Error(string.Format("SendHTTPSync() - Status code: {0}", statusCode));
                        logger.Error(string.Format("SendHTTPSync() - Status: {0}", response.StatusCode));
                        logger.Error("SendHTTPSync() - Description: " + description);
                    }
                    else
                    {
                        logger.Error("SendHTTPSync() - No HTTP response available.");
                    }
                    // A WebException still counts as success for the caller, and the exception
                    // message goes to the callback in place of a response body.
                    tcs.SetResult(true);
                    action(ex.Message);
                    logger.Error("SendHTTPSync({0},{1},'{2}') - {3}={4}", counter, eventName, url, currentCookie.Name, ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other failure returns false and passes the message to the callback.
                    tcs.SetResult(false);
                    action(ex.Message);
                    logger.Error("SendHTTPSync({0},{1},'{2}') - {3}={4}", counter, eventName, url, currentCookie.Name, ex.Message);
                }
            });
            // The visitor runs over every cookie, and each JSESSIONID cookie matching the URL
            // domain triggers one request.
            cookieManager.VisitAllCookies(ce);
            // Blocks the calling thread until a matching cookie's callback has set the result.
            return tcs.Task.Result;
        }
#pragma warning restore CS0618 // Type or member is obsolete

        /// <summary>
        /// Sends the status GET with HttpClient using App.JSESSIONID and hands the JSON Result
        /// field, the reason phrase or an error text to action.
        /// </summary>
        private static async Task SendHTTPAsync_(string url, Action<object> action)
        {
            try
            {
                logger.Info("SendHTTPAsync({0}) - start", url);

                Uri baseAddress = new Uri(url);
                CookieContainer cookieContainer = new CookieContainer();
                using (var handler = new HttpClientHandler { CookieContainer = cookieContainer })
                using (var client = new HttpClient(handler) { BaseAddress = baseAddress })
                {
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // The session cookie is bound to the base address so HttpClient sends it with
                    // this request.
                    cookieContainer.Add(baseAddress, new Cookie("JSESSIONID", App.JSESSIONID));
                    // GetAsync is waited on with .Result, so its failures arrive wrapped in an
                    // AggregateException and reach the first catch.
                    HttpResponseMessage response = client.GetAsync(url).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonResult = await response.Content.ReadAsStringAsync();
                        logger.Info("SendHTTPAsync({0})={1}", url, jsonResult);
                        // The body must be a flat JSON object of strings; a missing Result key
                        // throws KeyNotFoundException, which the general catch turns into a
                        // callback with its message.
                        Dictionary<string, string> repo = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResult);
                        action(repo["Result"]);
                    }
                    else
                    {
                        logger.Error("SendHTTPAsync({0},{1})", url, response.ReasonPhrase);
                        action(response.ReasonPhrase);
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Inner exceptions are logged and handled, then the callback receives the fixed
                // text ERROR.
                ex.Handle((x) =>
                {
                    logger.Error("SendHTTPAsync({0}) - {1}", url, x.Message);
                    return true;
                });
                action("ERROR");
            }
            catch (Exception ex)
            {
                action(ex.Message);
                logger.Error("SendHTTPAsync({0}) - {1}", url, ex.Message);
            }
        }

        /// <summary>
        /// Picks login fields out of posted form data and stores them through PersistentData; the
        /// password is not written to the log.
        /// </summary>
        internal static void CollectPasswordData(string postedData)
        {
            try
            {
                if (postedData == null) return;
                // Field names are matched in URL-encoded form, as they appear in the raw posted
                // body.
                string password = CommonTools.GetPostDataValue(postedData, "M%3APassword");
                string user = CommonTools.GetPostDataValue(postedData, "M%3AUsersUID");
                string reseller = CommonTools.GetPostDataValue(postedData, "M%3AResellerUID");
                string clients = CommonTools.GetPostDataValue(postedData, "M%3AClientsUID");
                logger.Info("CollectPasswordData({0},{1},{2})", reseller, clients, user);

                // A blank field is skipped, so the value stored earlier stays.
                if (!String.IsNullOrWhiteSpace(reseller)) PersistentData.SetReseller(reseller);
                if (!String.IsNullOrWhiteSpace(clients)) PersistentData.SetClient(clients);
                // The password is stored only together with a non-blank user id, even when the
                // password field is empty.
                if (!String.IsNullOrWhiteSpace(user))
                {
                    PersistentData.SetPassword(password);
                    PersistentData.SetUser(user);
                }
            }
            catch (Exception ex)
            {
                logger.Error("CollectPasswordData() - {0}", ex.Message);
            }
        }
    }
}
