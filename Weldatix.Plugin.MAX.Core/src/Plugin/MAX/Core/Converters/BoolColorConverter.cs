/*
 * A WPF value converter that turns a boolean into a text brush. True gives the red brush and any
 * other value gives the white brush.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media;


namespace Weldatix.Plugin.MAX.Core.Converters
{
    public class BoolColorConverter : IValueConverter
    {
        /// <summary>
        /// Both brushes are static, so every converter instance hands out the same two brush
        /// objects.
        /// </summary>
        internal static readonly SolidColorBrush ms_brushText = new SolidColorBrush(Colors.White);
        internal static readonly SolidColorBrush ms_brushInvalidText = new SolidColorBrush(Colors.Red);


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? isValid = value as bool?;

            // Only a boxed true picks red. False, null or a non-bool value all fall back to white.
            return ((isValid.HasValue && isValid.GetValueOrDefault()) ? ms_brushInvalidText : ms_brushText);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }
}
