/*
 * Adds two localizable UI strings to the partial Language class, each carrying German text in an
 * attribute and English text as its DefaultValue.
 */
using AlbeLix.Interfaces;
using AlbeLix.Models;
using AlbeLix.Models.Attributes;
using AlbeLix.Tools;
using AlbeLix.Tools.Application;
using AlbeLix.Tools.Language;
using AlbeLix.Tools.ProcessTools;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UpdateYeti
{
    public partial class Language : INotifyPropertyChanged
    {
        /// <summary>
        /// Label for the tracked programs, as German and English text.
        /// </summary>
        [German("Überwachte Programme")]
        [DefaultValue("Tracked programs")]
        public string TrackedPrograms { get; set; }

        /// <summary>
        /// Cancel label, under the MsgBox_ naming.
        /// </summary>
        [German("Abbrechen")]
        [DefaultValue("Cancel")]
        public string MsgBox_Cancel { get; set; }
    }
}
