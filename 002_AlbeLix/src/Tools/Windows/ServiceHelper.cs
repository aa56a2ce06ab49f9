/*
 * Checks Windows services and the Task Scheduler service's registry start mode, and can set that
 * mode so the scheduler starts automatically at the next boot. Both registry methods walk
 * HKLM\SYSTEM\CurrentControlSet\services\Schedule one key at a time. Failures in the write method
 * are raised through the static DidntWork event rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Win32;

namespace AlbeLix.Tools.Windows
{
    public class ServiceHelper
    {
        public static bool IsServiceInstalled(string name, bool AndIsServiceRunning = false)
        {
            ServiceController[] controllers = ServiceController.GetServices();

            foreach (ServiceController controller in controllers)
            {
                // Names are compared exactly and case-sensitively. The first match decides, and it
                // returns false when the service must be running but has any other status.
                if (controller.ServiceName == name)
                {
                    if (AndIsServiceRunning == true)
                        if (controller.Status != ServiceControllerStatus.Running)
                            return false;
                    return true;
                }
            }

            return false;
        }

        public static bool IsTaskSchedulerServiceDeactivatedInRegistry()
        {
            RegistryKey system = Registry.LocalMachine.OpenSubKey("SYSTEM");

            RegistryKey controlSet = system.OpenSubKey("CurrentControlSet");

            RegistryKey services = controlSet.OpenSubKey("services");

            RegistryKey schedule = services.OpenSubKey("Schedule");

            // Start value 2 is the automatic start mode, and any other value counts as
            // deactivated; a missing key or value throws here, because nothing is caught.
            string val = schedule.GetValue("Start").ToString();

            return val != "2";
        }

        public static event EventHandler DidntWork;

        /// <summary>
        /// Handlers get a null sender and the exception wrapped as non-terminating; the local copy
        /// keeps an unsubscribe between the check and the call from causing a null call.
        /// </summary>
        public static void InvokeDidntWork(Exception e)
        {
            var h = DidntWork;
            if (h != null)
                h(null, new UnhandledExceptionEventArgs(e, false));
        }

        public static bool StartSchedulerServiceViaRegistryOnNextWindowsStart()
        {
            try
            {
                // LocalMachine, Registry Editor"
                RegistryKey system = Registry.LocalMachine.OpenSubKey("SYSTEM");

                // Computer\HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\Schedule
                RegistryKey controlSet = system.OpenSubKey("CurrentControlSet");

                // Computer\HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\Schedule
                RegistryKey services = controlSet.OpenSubKey("services");

                // Computer\HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\services\Schedule
                RegistryKey schedule = services.OpenSubKey("Schedule", true);

                string val = schedule.GetValue("Start").ToString();


                if (val != "2")
                {
                    // 2 = on start activate. Window must be restarted
                    schedule.SetValue("Start", 2);

                    // Reads the value back to confirm the write took effect before reporting
                    // success.
                    string valAfterWrite = schedule.GetValue("Start").ToString();
                    if (valAfterWrite == "2")
                        return true;
                    else
                        InvokeDidntWork(new ApplicationException("Scheduler wasn't on 2 (off) after changing the value"));
                }
                else
                    InvokeDidntWork(new ApplicationException("Scheduler wasn't on 2 (off), but on"+val));
            }
            catch (Exception e)
            {
                // Registry errors, such as lacking rights to open the key for writing, go to the
                // event and end in false.
                InvokeDidntWork(e);
            }
            return false;
        }

    }
}
