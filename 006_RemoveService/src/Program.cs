/*
 * Run with the first argument "ScheduleStart", the program only enables autostart: it removes
 * tasks whose names start with OtherTaskname, replaces any task named with the Taskname prefix,
 * and registers a new daily task. Otherwise it kills running processes under three names, each
 * tried with and without ".exe", and then disables autostart by uninstalling the Taskname tasks.
 * Errors caught in Main and unhandled exceptions both go to HandleException, which has an empty
 * body. If uninstalling is denied, the program starts its own executable again with elevation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using AbStartManager;
using AbStartManager.Service;

namespace RemoveService
{
  class Program
  {
    public static String Taskname = "UpdateYeti scan";
    public static String OtherTaskname = "Updater scan";
    
    private static void Main(String[] args)
    {
      try
      {
        // The handler is registered before anything else so that exceptions raised later also
        // reach HandleException.
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

        if (args.Length > 0)
        {
          // after installation - activate scheduled tasks
          if (args[0] == "ScheduleStart")
          {
            // The setter only acts when this differs from the current state, so nothing changes if
            // matching tasks already exist.
            AutostartEnabled = true;
            return;
          }
        }

        Process[] processes = Process.GetProcessesByName("CHIPUpdater");
        foreach (var process in processes)
        {
          process.Kill();
        }
        processes = Process.GetProcessesByName("CHIPUpdater.exe");
        foreach (var process in processes)
        {
          process.Kill();
        }
        processes = Process.GetProcessesByName("UpdateYeti");
        foreach (var process in processes)
        {
          process.Kill();
        }
        processes = Process.GetProcessesByName("UpdateYeti.exe");
        foreach (var process in processes)
        {
          process.Kill();
        }
        processes = Process.GetProcessesByName("SoftwareRecommender");
        foreach (var process in processes)
        {
          process.Kill();
        }
        processes = Process.GetProcessesByName("SoftwareRecommender.exe");
        foreach (var process in processes)
        {
          process.Kill();
        }
        AutostartEnabled = false;
      }
      catch (Exception e)
      {
        HandleException(e);
      }
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      HandleException((Exception) e.ExceptionObject);
    }

    public static void HandleException(Exception e)
    {
    }
    public static Boolean AutostartEnabled
    {
      get
      {
        // True when at least one scheduled task name starts with Taskname; the setter reads this
        // to decide whether anything needs to change.
        return StaticTaskService.TasksScheduledStartingWith(Taskname).Count > 0;
      }
      set
      {
        if (AutostartEnabled != value)
        {
          if (value)
          {
            CheckToUninstallTasksForWrongUpdaterVersion();
            ReinitializeCheckService();
          }
          else
          {
            try
            {
              StaticTaskService.UninstallTasks(Taskname);
            }
            catch (UnauthorizedAccessException)
            {
              // The elevated copy gets no arguments, so it runs the whole kill-and-uninstall path
              // again with administrator rights.
              String app = Path.Combine(GetAppDirectory(), "RemoveService.exe");
              Process.Start(new ProcessStartInfo(app) { Verb = "runas", UseShellExecute = true });
            }
          }
        }
      }
    }

    public static String GetAppDirectory()
    {
      Assembly assembly = Assembly.GetEntryAssembly();
      if (assembly == null)
      {
        return AppDomain.CurrentDomain.BaseDirectory; // important for services because the assembly is empty / not found
      }
      else
      {
        return Path.GetDirectoryName(assembly.Location);
      }
    }

    /// <summary>
    /// Sollten alte Service Tasks nicht gelöscht sein (z.B. weil updateYeti über die Konsole gestartet wurde),
    /// werden sie hier entfernt.
    /// </summary>
    private static void CheckToUninstallTasksForWrongUpdaterVersion()
    {
      if(!String.IsNullOrWhiteSpace(OtherTaskname)
      && StaticTaskService.TasksScheduledStartingWith(OtherTaskname).Count>0)
      {
        StaticTaskService.UninstallTasks(OtherTaskname);
      }
    }

    private static void ReinitializeCheckService()
    {
      if (StaticTaskService.TasksScheduledStartingWith(Taskname).Count > 0)
      {
        StaticTaskService.UninstallTasks(Taskname);
      }
      // The task runs the executable from the application directory with the argument "-m".
      Task task = new Task(Taskname, Path.Combine(GetAppDirectory(), "UpdateYeti.exe"), "-m", "Updater scans if there are new updates available");
      Int32 scanTime = ScanTime;

      // The first run is always the next day at the scan hour, on the hour. For example, with
      // ScanTime 8, a call at 23:30 on day D gives 08:00 on day D+1.
      DateTime startDate = (new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, scanTime, 0, 0)).AddDays(1);
      task.CreateDailyTrigger(1, startDate, true);
      Boolean serviceStarted = false;
      try
      {
        // A TaskNotRunningException leads to an attempt to enable and start the "Schedule"
        // service. Any other exception is ignored, and the task stays unregistered.
        task.RegisterTask(false, true, true);
      }
      catch (TaskNotRunningException)
      {
        List<ServiceController> services = new List<ServiceController>(ServiceController.GetServices());
        try
        {
          ServiceController schedulerService = services.Find(p => p.ServiceName.Equals("Schedule"));
          if (schedulerService != null)
          {
            // A disabled service has to be switched to Automatic before Start can succeed.
            if (schedulerService.serviceDisabled())
            {
              ServiceHelper.ChangeStartMode(schedulerService, ServiceStartMode.Automatic);
            }
            if (schedulerService.Status != ServiceControllerStatus.Running)
            {
              schedulerService.Start();
              serviceStarted = true;
            }
          }
        }
        catch (Exception) { }
      }
      catch (Exception)
      {

      }
      try
      {
        // The retry happens only if this call started the service. If the service was already
        // running, or starting it threw, no second registration is attempted.
        if (serviceStarted)
        {
          task.RegisterTask(false, true, true);
        }
      }
      catch (Exception) {}
    }

    /// <summary>
    /// This instance property returns the static ScanTime value and is not used in this file.
    /// </summary>
    public Int32 ScanHour
    {
      get
      {
        return ScanTime;
      }
    }

    private static Int32 mScanTime = -1;
    public static Int32 ScanTime
    {
      get
      {
        // -1 marks "not chosen yet". Next(7, 10) excludes the upper bound, so the hour is 7, 8 or
        // 9. That value is then kept for the rest of the process.
        if (mScanTime == -1)
        {
          Random rnd = new Random();
          mScanTime = rnd.Next(7, 10);
        }
        return mScanTime;
      }
    }
  }
}
