using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace NationalInstruments.Devmon
{
    /// <summary>
    /// A class for converting a bool to a Visibility: true shows the element, false collapses it.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a bool to a Visibility.
        /// </summary>
        /// <param name="value">The bool to convert; anything else counts as false.</param>
        /// <param name="targetType">UNUSED</param>
        /// <param name="parameter">"True" inverts the result.</param>
        /// <param name="culture">UNUSED</param>
        /// <returns>Visible or Collapsed</returns>
        public object Convert(object value, System.Type targetType, object parameter,
            CultureInfo culture)
        {
            bool visible = value is bool && (bool)value;
            if (string.Equals(parameter as string, bool.TrueString, System.StringComparison.OrdinalIgnoreCase))
            {
                visible = !visible;
            }
            return visible ? Visibility.Visible : Visibility.Collapsed;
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
