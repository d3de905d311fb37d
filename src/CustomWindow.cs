using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NationalInstruments.Internal.Media;

namespace NationalInstruments.Devmon
{
    /// <summary>
    /// A custom window that has a custom title bar, icon etc.
    /// </summary>
    [TemplatePart(Name = PartTitleBar, Type = typeof(Panel))]
    [TemplatePart(Name = PartCloseTitleBar, Type = typeof(Button))]
    public class CustomWindow : Window
    {
        /// <summary>
        /// Template elements must use these names to get drag and close behavior.
        /// </summary>
        public const string PartTitleBar = "PART_TitleBar";     // the element that when clicked on will allow the window to be moved around
        public const string PartCloseTitleBar = "PART_CloseTitleBar";  //declarations of Control names that derived class can use to change behavior of this control
        private Panel _partTitleBar;
        private Button _partCloseTitleBar;
        
        // Check out http://msdn.microsoft.com/en-us/magazine/cc785479.aspx for more details on how to do UI testing easily on controls such as this.
        static CustomWindow()  // this is static so that this static method would run before the constructor is run.  MSDN doesnt say it explicitly, but in order for code that sets OverrideMetadata for a type to run in design mode where there isnt a real AppDomain, it must be called in a static method and this is the way to do it.
        {
            // we call OverrideMetadata here so that we can pass in type CustomWindow instead of typeof(Window)
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
        }

        public CustomWindow()
        {
            PreviewKeyDown += CustomWindow_PreviewKeyDown;
            Closing += CustomWindow_Closing;
        }

        #region public properties

        public ImageSource TitleBarIcon
        {
            get { return MediaManager.GetBitmapSourceFromBitmap(NationalInstruments.Devmon.Resources.ApplicationIcon); }
        }

        #endregion

        #region public methods

        /// <summary>
        /// When there is a Style for this derived class, it doesnt look this method up in the base class.  So in order to
        /// invoke base logic, this method overrides the virtual.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied more than once, so handlers on the previous parts are
            // removed before new ones are looked up.
            if (_partTitleBar != null)
            {
                _partTitleBar.MouseDown -= TitleBar_MouseDown;
            }
            // Any Panel with this name, as the template part declares, hooks up dragging.
            _partTitleBar = GetTemplateChild(PartTitleBar) as Panel;
            if (_partTitleBar != null)
            {
                _partTitleBar.MouseDown += TitleBar_MouseDown;
            }

            if (_partCloseTitleBar != null)
            {
                _partCloseTitleBar.Click -= CloseButton_Click;
            }
            _partCloseTitleBar = GetTemplateChild(PartCloseTitleBar) as Button;
            if (_partCloseTitleBar != null)
            {
                _partCloseTitleBar.Click += CloseButton_Click;
            }
        }


        #endregion

        #region private and protected methods

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down and throws otherwise.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        protected void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CustomWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Escape closes the window whichever child has focus.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void CustomWindow_Closing(object sender, CancelEventArgs e)
        {
            // Both handlers are removed on the first Closing event.
            PreviewKeyDown -= CustomWindow_PreviewKeyDown;
            Closing -= CustomWindow_Closing;
        }

        #endregion
    }
}
