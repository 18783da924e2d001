using System.Windows.Forms;

using Microsoft.Win32;
using NLog;

namespace ACDMiniClient
{
    /// <summary>
    /// Never shown: changes the agent's status when the computer suspends or resumes.
    /// </summary>
    class PowerEventsForm : Form
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public PowerEventsForm()
        {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            logger.Info("PowerModeChanged({0})", e.Mode);
            if (e.Mode == PowerModes.StatusChange)
                return;
            string status = e.Mode == PowerModes.Suspend ? Config.CloseClientStatus : Config.StartClientStatus;
            Shutdown.ChangeStatus(status, "PowerMode" + e.Mode, (x) => logger.Info("PowerMode{0} - {1}", e.Mode, x));
        }

        internal static void LogChangeStatus(string eventName, string status)
        {
            logger.Info("ChangeStatus({0},{1}) queued", eventName, status);
        }
    }
}
