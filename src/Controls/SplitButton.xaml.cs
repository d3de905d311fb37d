/*
 * User control that pairs a main button with an arrow button. Clicks on the main button are raised
 * again as this control's own Click event, and the arrow opens the main button's context menu
 * below it. The main button is looked up in the template on Loaded, so the arrow handler relies on
 * that lookup having run first.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace NationalInstruments.Devmon.Controls
{
    /// <summary>
    /// Main-Button Menu-Actions
    /// 
    /// Button with an added arrow button that behaves as a context menu button
    /// </summary>
    public partial class SplitButton : UserControl
    {
        public event RoutedEventHandler Click;
        public Collection<object> MenuItemsSource { get; set; }
        private Button _mainButton;

        public SplitButton()
        {
            // Created before InitializeComponent, so the collection already exists when the markup
            // loads; OnArrowClick checks its Count before opening the menu.
            MenuItemsSource = new ObservableCollection<object>();
            InitializeComponent();
        }

        private void OnArrowClick(object sender, RoutedEventArgs e)
        {
            var contextMenu = ContextMenuService.GetContextMenu(_mainButton);
            // only open the context menu if there are items availble to show
            if (MenuItemsSource.Count > 0 && contextMenu != null)
            {
                contextMenu.PlacementTarget = _mainButton;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                contextMenu.IsOpen = true;

                // The click routes no further only when the menu actually opened; with no items or
                // no menu it stays unhandled.
                e.Handled = true;
            }
        }

        private void SplitButton_OnLoaded(object sender, RoutedEventArgs e)
        {
            _mainButton = Template.FindName("MainButton", this) as Button;
        }

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}
