/*
 * Formats a signed byte count for display with a unit suffix scaled by powers of 1024, for one-way
 * WPF bindings.
 */
using System;
using System.Windows.Data;

namespace UpdateYeti.Converters
{
    [ValueConversion(typeof(long), typeof(string))]
    public class ByteLongToReadableStringConverter : System.Windows.Data.IValueConverter
    {
        private String[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

        public object Convert(object size, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Int64 value = (long)size;

            if (value == 0)
                return string.Empty;

            Int64 bytes = Math.Abs(value);
            // The power of 1024 picks the suffix: 1536 gives a log of about 1.06, so place 1, then
            // 1536/1024 = 1.5, shown as "1.5KB"; -2048 gives "-2KB". The number is formatted with
            // the current culture, not with the culture argument.
            int place = System.Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double scaled = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(value) * scaled).ToString() + suffixes[place];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
