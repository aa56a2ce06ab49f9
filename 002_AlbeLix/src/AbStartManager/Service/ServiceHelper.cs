using System;
using System.Diagnostics;
using System.ServiceProcess;

namespace AbStartManager.Service
{
    /// <summary>
    /// Reads and changes the start mode of a Windows service.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Sets the start mode through "sc.exe config", so the service manager takes it at once.
        /// </summary>
        public static void ChangeStartMode(ServiceController service, ServiceStartMode mode)
        {
            string start = mode == ServiceStartMode.Automatic ? "auto" : mode == ServiceStartMode.Manual ? "demand" : mode.ToString().ToLowerInvariant();
            using (Process sc = Process.Start(new ProcessStartInfo("sc.exe", "config \"" + service.ServiceName + "\" start= " + start) { UseShellExecute = false, CreateNoWindow = true }))
            {
                sc.WaitForExit();
                if (sc.ExitCode != 0) throw new InvalidOperationException("sc.exe config " + service.ServiceName + " failed with exit code " + sc.ExitCode);
            }
        }

        public static bool serviceDisabled(this ServiceController service)
        {
            return service.StartType == ServiceStartMode.Disabled;
        }
    }
}
