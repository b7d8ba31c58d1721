using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxmeDex
{
    /// <summary>
    /// Переводит высоту в пикселях в длину строки сетки и обратно, чтобы разделитель менял высоту
    /// нижней панели в модели представления
    /// </summary>
    public class PixelLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new GridLength((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)((GridLength)value).Value;
        }
    }
}
