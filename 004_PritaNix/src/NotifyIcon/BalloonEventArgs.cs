/*
 * Event arguments that hand one BalloonModel to handlers through a public field set by the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Hardcodet.Wpf.TaskbarNotification;
using PritaNix.Controls.NotifyIcon;

namespace PritaNix.NotifyIcon
{
    public class BalloonEventArgs : EventArgs
    {
        public BalloonModel BalloonModel;

        public BalloonEventArgs(BalloonModel balloonModel)
            : base()
        {
            BalloonModel = balloonModel;
        }
    }
}
