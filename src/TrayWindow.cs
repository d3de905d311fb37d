/*
 * Registers TrayWindow as its own default style key, so WPF applies a theme style keyed to this
 * type rather than Window's.
 */
using System.Windows;

namespace NationalInstruments.Devmon
{
    public class TrayWindow : Window
    {
        static TrayWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(TrayWindow), new FrameworkPropertyMetadata(typeof(TrayWindow)));
        }
    }
}
