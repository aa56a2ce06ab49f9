/*
 * Backs view-model properties with Static.PersistentStore, using a key taken from the name of the
 * calling property. A property's getter calls GetSkValue and its setter calls
 * InvokeSkPropertyChanged, and both find the key by walking the call stack through
 * GetPropertyName. A setter stores the value only when the property's declared type matches the
 * overload, then raises the change notification. Errors in the setters are passed to C.ReportBug.
 */
using AlbeLix.Models.Bases;
using AlbeLix.Tools.Application;
using System;
using System.Diagnostics;
using System.Reflection;

namespace UpdateYeti.Utils
{
    public class ViewModelSettingsKeeperBase : ViewModelBase
    {
        public void InvokeSkPropertyChanged(string value)
        {
            try
            {
                var names = GetPropertyName();

                PropertyInfo pi = GetType().GetProperty(names);
                // The log call below reads the property back as a string, so a property of any
                // other type throws there and skips the notification. A name with no matching
                // property throws earlier, at PropertyType.
                if (pi.PropertyType == typeof(string))
                {
                    Static.PersistentStore.Set(names, value);
                }
                Static.Logger.Log((string)pi.GetValue(this, null));

                InvokePropertyChanged(names);
            }
            catch (Exception ex)
            {
                C.ReportBug(ex);
            }
        }

        public void InvokeSkPropertyChanged(bool value)
        {
            try
            {
                var names = GetPropertyName();

                PropertyInfo pi = GetType().GetProperty(names);
                if (pi.PropertyType == typeof(bool))
                {
                    Static.PersistentStore.Set(names, value);
                }

                InvokePropertyChanged(names);
            }
            catch (Exception ex)
            {
                C.ReportBug(ex);
            }
        }

        public void InvokeSkPropertyChanged(int value)
        {
            try
            {
                var names = GetPropertyName();

                PropertyInfo pi = GetType().GetProperty(names);
                if (pi.PropertyType == typeof(int))
                {
                    Static.PersistentStore.Set(names, value);
                }

                InvokePropertyChanged(names);
            }
            catch (Exception ex)
            {
                C.ReportBug(ex);
            }
        }

        public string GetPropertyName()
        {
            // Frame 0 is this method and frame 1 is the GetSkValue or InvokeSkPropertyChanged
            // overload, so frame 2 is the property accessor. For set_Volume, Remove(0, 4) strips
            // "set_" and leaves "Volume".
            var frame = new StackFrame(2);
            var method = frame.GetMethod();
            return method.Name.Remove(0, 4);
        }

        /// <summary>
        /// Returns the stored string boxed as an object, with an empty string as the default.
        /// </summary>
        public object GetSkValue()
        {
            return Static.PersistentStore.Get<string>(GetPropertyName(), string.Empty);
        }

        public string GetSkValue(string defaultValue)
        {
            return Static.PersistentStore.Get<string>(GetPropertyName(), defaultValue);
        }

        public bool GetSkValue(bool defaultValue)
        {
            return Static.PersistentStore.Get(GetPropertyName(), defaultValue);
        }

        public int GetSkValue(int defaultValue)
        {
            return Static.PersistentStore.Get(GetPropertyName(), defaultValue);
        }
    }
}
