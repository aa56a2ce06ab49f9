/*
 * Holds a static threading timer that, once started, first fires its callback after a 10 second
 * delay and then every second. Keeping the timer in a static field keeps it from being collected
 * while it runs.
 */
using System.Threading;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Controller.Software
{
    internal static class Uninstaller
    {
        static Timer _uninstallCheckTimer;

        internal static void StartChecktimer()
        {
            _uninstallCheckTimer = new Timer(UninstallCheckTimerTick, null, 10000, 1000);
        }

        private static void UninstallCheckTimerTick(object state)
        {
            
        }
        

        public static bool UninstallSoftware(ApplicationModel modelSoftwareEntry)
        {
            return false;
        }

    }
}
