/*
 * Adds a read-only flag to the app view model that is true only when an update exists and the UI
 * is visible.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using PritaNix.Commands;
using UpdateYeti.Utils.Helpers;
using UpdateYeti.Model.Comparing;
using AlbeLix.Tools.Internet;
using AlbeLix.Tools.Application;
using UpdateYeti.Properties;
using AlbeLix.Interfaces;

namespace UpdateYeti.Model.Software
{
    public partial class AppInfoViewModel : AppInfo, INotifyPropertyChanged
    {
        public bool IsUpdateButtonVisible
        {
            get
            {
                // With no backing field, bindings refresh only when PropertyChanged is raised for
                // this name after HasUpdate or IsUiVisible changes.
                return HasUpdate && IsUiVisible;
            }
        }
    }
}
