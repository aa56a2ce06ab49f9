/*
 * Handles command-line switches at startup. With -uninstall it records an analytics event, sends
 * one API call flagged as uninstalling, and shuts the application down. Exceptions are returned
 * rather than thrown, and null means nothing failed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AlbeLix.Interfaces;
using AlbeLix.Models.BugReports;
using AlbeLix.Properties;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Collections;
using AlbeLix.Tools.Internet;
using PelbeLio.ApiDefaults.Model;

namespace PelbeLio
{
    public class CommandLineApi
    {
        public static Exception ExecuteCommandLineCommandsAndShutdownIfNecessary(string[] args)
        {
            return
                ExecuteCommandLineCommandsAndShutdownIfNecessary(
                    DictionaryHelper.CommandLineArgsToDictionary(args, new List<string>(new[]
                    {
                        "-uninstall"
                    })));
        }

        /// <summary>
        /// Only the -uninstall key is acted on; any other parsed arguments are ignored.
        /// </summary>
        private static Exception ExecuteCommandLineCommandsAndShutdownIfNecessary(
            Dictionary<string, string> commandLineArguments)
        {
            try
            {
                if (commandLineArguments.ContainsKey("-uninstall"))
                {
                    Analytics.IncrementOnce("UNINSTALLED", 1);

                    // The call runs on the thread pool while this thread blocks on the event,
                    // which ApiCallFinished sets. After 15 seconds without that signal the wait
                    // gives up and shutdown goes ahead anyway.
                    var waitHandle = new ManualResetEvent(false);
                    var settings = ApiDefaults.ApiDefaults.DefaultSettings(true);
                    settings.data.Add("uninstalling", "true");
                    settings.UiNotifications = false;
                    var api = new GarmeTo.GarmeToCall(settings);
                    api.ApiCallFinished += (sender, e) => waitHandle.Set();
                    api.ResponseExecution.AnalyticsSavedCommandReceived +=
                        new ApiDefaults.ApiHandlers.DefaultApiAnalyticsSavedHandler().HandleAnalyticsSaved;
                    ThreadPool.QueueUserWorkItem(state => api.Call());
                    waitHandle.WaitOne(15000);

                    // There is a short pause before Shutdown ends the WPF application. Shutdown is
                    // reached whether or not the call finished.
                    Thread.Sleep(300);
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                return ex;
            }

            return null;
        }
    }
}
