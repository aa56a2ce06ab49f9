/*
 * Holds a thread-pool timer whose handler first runs ten seconds after StartChecktimer and then
 * every second, plus an uninstall entry point that returns a bool for an application model.
 */
using System.Threading;
using UpdateYeti.Model;
using UpdateYeti.Model.Software;

namespace UpdateYeti.Controller.Software
{
    static class Uninstaller
    {
        private static Timer _uninstallCheckTimer;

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
