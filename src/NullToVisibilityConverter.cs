using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace NationalInstruments.Devmon
{
    /// <summary>
    /// A class for converting a text to a Visibility: null or empty text collapses the element.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class NullToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a text to a Visibility.
        /// </summary>
        /// <param name="value">The text to convert.</param>
        /// <param name="targetType">UNUSED</param>
        /// <param name="parameter">UNUSED</param>
        /// <param name="culture">UNUSED</param>
        /// <returns>Collapsed for null or empty text, otherwise Visible</returns>
        public object Convert(object value, System.Type targetType, object parameter,
            CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// UNUSED
        /// </summary>
        /// <param name="value">UNUSED</param>
        /// <param name="targetType">UNUSED</param>
        /// <param name="parameter">UNUSED</param>
        /// <param name="culture">UNUSED</param>
        /// <exception cref="System.NotImplementedException">Always thrown.</exception>
        /// <returns>NONE</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }
}
