/*
 * Passes an application's icon through to the view and substitutes a default icon when there is
 * none.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UpdateYeti.Converters
{
    [ValueConversion(typeof(ImageSource), typeof(ImageSource))]
    public class SoftwareIconConverter : System.Windows.Data.IValueConverter
    {
        private static readonly FrameworkElement fe = new FrameworkElement();
        private static Random rand = new Random();
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // In the designer a fixed bundled image is shown instead of real data.
            if(DesignerProperties.GetIsInDesignMode(fe))
            {
                return new BitmapImage(new Uri("../Images/Software-32.1.png", UriKind.Relative));
            }

            // rand.Next(3) yields 0, 1 or 2, so a missing icon becomes one of three default
            // resources picked at random; the detached element's lookup falls back to application
            // resources.
            if (value == null) { return fe.FindResource("DefaultSoftwareIconSource" + rand.Next(3)); }
            var imageSource = (ImageSource)value;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
