// Stand-in for Hardcodet.Wpf.TaskbarNotification (not served by the package registry): a thin
// TaskbarIcon under the Hardcodet name that hands on to H.NotifyIcon.Wpf's TaskbarIcon.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// H.NotifyIcon's TaskbarIcon with the Hardcodet members it lacks or keeps private.
    /// </summary>
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        /// <summary>
        /// True while the tray popup, the context menu or a custom balloon is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get
            {
                return (TrayPopupResolved != null && TrayPopupResolved.IsOpen)
                       || (ContextMenu != null && ContextMenu.IsOpen)
                       || (CustomBalloon != null && CustomBalloon.IsOpen);
            }
        }

        /// <summary>
        /// Virtual, so that a balloon closing itself through its parent icon reaches a subclass.
        /// </summary>
        public new virtual void CloseBalloon()
        {
            base.CloseBalloon();
        }

        /// <summary>
        /// A timed balloon is closed by a timer of this class through the virtual CloseBalloon,
        /// which H.NotifyIcon's own timer would skip.
        /// </summary>
        public new void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            base.ShowCustomBalloon(balloon, animation, null);
            if (timeout == null) return;
            var shown = CustomBalloon;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                // A balloon shown since then stays.
                if (shown != null && CustomBalloon == shown) CloseBalloon();
            };
            timer.Start();
        }

        public static new TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(element) as TaskbarIcon;
        }
    }
}
