/*
 * Wraps server-side software info for WPF binding, adding change notification for the icon and the
 * linked app view model, a Url with any query string removed, equality based on that cleaned Url,
 * and visibility flags derived from Name and Url. The icon getter builds a bitmap from Icon.Url on
 * each read and falls back to packaged images when no URL is set or loading throws. Setting
 * LinkedAppInfoViewModel raises notifications for both it and IsLinked.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UpdateYeti.Model.Software
{
    public class ServersideSoftwareInfoViewModel : ServersideSoftwareInfo, INotifyPropertyChanged
    {
        private ImageSource _iconImageSource;
        private AppInfoViewModel _linkedAppInfoViewModel;

        // This is the INotifyPropertyChanged interface implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed; the setters call it after
        /// storing the new value.
        /// </summary>
        public void InvokePropertyChanged(string propertyName)
        {
            // If something is subscribed to "PropertyChanged", invoke the PropertyChangedEvent
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public new string Url
        {
            get
            {
                if (base.Url != null && base.Url.Contains("?")) // This is a legacy fix; Incorrectly cached url can be cleaned with it
                    return base.Url.Remove(base.Url.IndexOf("?"));
                return base.Url;
            }
            set
            {
                base.Url = value;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ServersideSoftwareInfoViewModel;
            if (other == null)
                return false;

            // Compares the cleaned Urls, so entries differing only by query string are equal;
            // GetHashCode uses the same value to stay consistent with this.
            return string.Equals(Url, other.Url);
        }

        public override int GetHashCode()
        {
            return Url == null ? 0 : Url.GetHashCode();
        }

        /// <summary>
        /// Server-side Id (used by client to check if software is running)
        /// </summary>
        public string ServersideID
        {
            get
            {
                // A process installation entry has an Id, a chip entry may have only a ChipID
                if (Id != null)
                    return Id;
                // The result is null when both Id and ChipID are null.
                return ChipID;
            }
        }

        /// <summary>
        /// Icon image source
        /// </summary>
        public ImageSource IconImageSource
        {
            get
            {
                Uri iconUri = null;
                if (Icon != null && !string.IsNullOrWhiteSpace(Icon.Url))
                {
                    try
                    {
                        iconUri = new Uri(Icon.Url);
                        // Each read with a URL creates a new bitmap and overwrites the field, so a
                        // value assigned through the setter is replaced on the next read.
                        _iconImageSource = new BitmapImage(iconUri);
                    }
                    catch (Exception)
                    {
                        // Fallback image when building the Uri or the bitmap throws; the field
                        // keeps its previous value.
                        return new BitmapImage(new Uri("pack://application:,,,/Images/Software-32.3.png"));
                    }
                }
                else
                {
                    // A different fallback when Icon is null or its Url is blank.
                    return new BitmapImage(new Uri("pack://application:,,,/Images/Software-32.2.png"));
                }
                return _iconImageSource;
            }
            set
            {
                _iconImageSource = value;
                InvokePropertyChanged("IconImageSource");
            }
        }

        public bool IsImageSourceEmpty
        {
            // Goes through the getter, so fallback images are measured too; true only when the
            // height is zero.
            get { return IconImageSource.Height == 0; }
        }

        public AppInfoViewModel LinkedAppInfoViewModel
        {
            get
            {
                return _linkedAppInfoViewModel;
            }
            set
            {
                _linkedAppInfoViewModel = value;
                InvokePropertyChanged("LinkedAppInfoViewModel");
                // IsLinked is notified as well so bindings re-read it after the link changes.
                InvokePropertyChanged("IsLinked");
            }
        }

        public bool IsLinked
        {
            get { return true; }
        }

        public bool IsUiVisible
        {
            get { return !string.IsNullOrWhiteSpace(Name); }
        }

        public bool IsLinkIconVisible
        {
            get { return !string.IsNullOrWhiteSpace(Name); }
        }

        public bool IsStopIconVisible
        {
            get { return !string.IsNullOrWhiteSpace(Name); }
        }

        public bool IsWebLinkVisible
        {
            // Uses the cleaned Url, so a query string alone never affects visibility.
            get { return !string.IsNullOrWhiteSpace(Url); }
        }
    }
}
