/*
 * WPF value converter whose Convert and ConvertBack both throw NotSupportedException, so every
 * conversion through it raises that exception.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace telsaVan.Utilities
{
    public class StartPositionConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
