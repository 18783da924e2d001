/*
 * Holds one queued status change: target URL, event name, callback, creation time, and the retry
 * counter the Shutdown worker advances per attempt.
 */
namespace ACDMiniClient
{
    using System;

    public class StatusChangeTask
    {
        public string servletURL;
        public string eventName;
        public int counter;
        public Action<object> action;
        public DateTime time;

        public StatusChangeTask(string servletURL, Action<object> action, string eventName)
        {
            this.servletURL = servletURL;
            this.action = action;
            this.eventName = eventName;
            time = DateTime.Now;
        }
    }
}
