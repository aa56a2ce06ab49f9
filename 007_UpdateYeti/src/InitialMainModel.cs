/*
 * Supplies bindable state for a WPF view: IsObrotia and IsChip store flags and notify bindings
 * through the base class only when the value actually changes.
 */
using System;
using AlbeLix.Models.Bases;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace UpdateYeti
{
    public class InitialMainModel : ViewModelBase
	{
        bool _isChip = false;
        /// <summary>
        /// Returns true no matter what IsChip holds.
        /// </summary>
        public bool IsChipGif { get {return true;} }

        public bool IsReloadVisible { get; set; }
        /// <summary>
        /// Each read constructs a new BitmapImage from the application's pack resource URI.
        /// </summary>
        public ImageSource RedImageSource { get { return new BitmapImage(new Uri("pack://application:,,,/Images/red.png")); } }

        bool _isObrotia = true;
		public bool IsObrotia
		{
			get { return _isObrotia; }
			set
			{
				if (value == _isObrotia) return;
				_isObrotia = value;
				InvokePropertyChanged("IsObrotia");
			}
		}

        public bool IsChip
        {
            get { return _isChip; }
            set
            {
                if (value == _isChip) return;
                _isChip = value;
                InvokePropertyChanged("IsChip");
            }
        }
        bool _isRecommender = false;
    }

}
