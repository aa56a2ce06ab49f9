using System;
using System.Threading;
using System.Windows;

namespace PritaNix
{
    /// <summary>
    /// Keeps the application to one running instance: a later start signals the first one, which
    /// then runs the callback it registered.
    /// </summary>
    public static class WpfSingleInstance
    {
        private static Mutex _mutex;
        private static EventWaitHandle _secondStartEvent;
        private static Action _secondInstanceStarted;

        /// <summary>
        /// Returns true for the first instance, which from then on runs secondInstanceStarted on
        /// the application's dispatcher at every later start. A later instance signals the first
        /// one and gets false.
        /// </summary>
        public static bool Make(string uniqueName, Action secondInstanceStarted)
        {
            bool isFirst;
            _mutex = new Mutex(false, uniqueName + ".Mutex", out isFirst);
            _secondStartEvent = new EventWaitHandle(false, EventResetMode.AutoReset, uniqueName + ".Started");
            if (!isFirst)
            {
                _secondStartEvent.Set();
                return false;
            }
            _secondInstanceStarted = secondInstanceStarted;
            ThreadPool.RegisterWaitForSingleObject(_secondStartEvent, waitOrTimerCallback, null, Timeout.Infinite, false);
            return true;
        }

        /// <summary>
        /// Gives the name up, so that a new start becomes the first instance again.
        /// </summary>
        public static void Release()
        {
            if (_mutex != null)
            {
                _mutex.Dispose();
                _mutex = null;
            }
        }

        private static void waitOrTimerCallback(object state, bool timedOut)
        {
            var application = Application.Current;
            if (application != null && _secondInstanceStarted != null)
            {
                application.Dispatcher.BeginInvoke(_secondInstanceStarted);
            }
        }
    }
}
