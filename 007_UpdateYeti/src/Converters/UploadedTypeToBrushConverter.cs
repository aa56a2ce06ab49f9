/*
 * Maps an upload state to a fill brush for one-way bindings: Unknown gives gray, Uploaded gives
 * green and NotUploaded gives red.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using UpdateYeti.Model.Recommender;

namespace UpdateYeti.Converters
{
    [ValueConversion(typeof(UploadedType), typeof(Brush))]
    public class UploadedTypeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // The value must be a boxed UploadedType; anything else fails on this cast.
            UploadedType state = (UploadedType) value;
            Brush b = new SolidColorBrush(Colors.Gray);
            switch (state)
            {
                case UploadedType.Unknown:
                    b = new SolidColorBrush(Colors.Gray);
                    break;
                case UploadedType.Uploaded:
                    b = new SolidColorBrush(Colors.Green);
                    break;
                case UploadedType.NotUploaded:
                    b = new SolidColorBrush(Colors.Red);
                    break;
                // Any other enum value throws rather than keeping the gray default.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return b;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Brushes can't be mapped back, so bindings using this converter must not write to
            // their source.
            throw new NotSupportedException();
        }
    }
}
