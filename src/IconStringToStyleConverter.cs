using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace NationalInstruments.Devmon
{
    /// <summary>
    /// A class for converting a string to an actual Windows style object.
    /// Used in creating a dynamic "SplitButton" command object.  
    /// Instead of hard coding each box to a button, and or menu derivative, 
    /// the button's style is derived from the command object's assigned icon name.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Style))]
    public class IconStringToStyleConverter : IValueConverter
    {
        /// <summary>
        /// Prefix for the resource key. For example, Color "Dark" with value "LaunchIcon" looks up
        /// "DarkLaunchIcon".
        /// </summary>
        public string Color { get; set; }

        #region IValueConverter Members

        /// <summary>
        /// Converts an assigned style name, in this instance an IconName, to an actual Window style.
        /// </summary>
        /// <param name="value">The string representation of the style.</param>
        /// <param name="targetType">UNUSED</param>
        /// <param name="parameter">UNUSED</param>
        /// <param name="culture">UNUSED</param>
        /// <returns>Style object</returns>
        public object Convert(object value, System.Type targetType, object parameter,
            CultureInfo culture)
        {
            // A non-string value becomes null, and concatenation treats null as empty, so the key
            // is then Color alone.
            string strValue = value as string;

            // A missing key gives a null style. A resource that is not a Style makes the cast
            // throw.
            return (Style)Application.Current.TryFindResource(Color + strValue);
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
