using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace UltrasoundFlashcards {
    /// <summary>
    /// Provides a dialog popup.
    /// </summary>
    public abstract partial class Dialog {
        // The location the dialog should be shown at.
        private Point _location;
        // Whether or not a dialog is currently being shown.
        private bool _showing;
        // The dialog's popup.
        private Popup _popup;
        // The dialog's window.
        private Grid _window;
        // A faded background that appears behind the window.
        private Canvas _fade;
        // A reference to the window's content.
        private FrameworkElement _content;

        /// <summary>
        /// Returns the dialog's content.
        /// </summary>
        /// <returns>An instance of FrameworkElement containing the content.</returns>
        protected abstract FrameworkElement GetContent();

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <param name="location">The location to show the window at.</param>
        public void Show(Point location) {
            // Each instance supports one open popup at a time; showing it again before Close
            // throws instead of stacking a second popup.
            if (_showing) {
                throw new System.InvalidOperationException();
            }
            _showing = true;
            // The location must be stored before InitializePopup, which reads it to set the
            // content margin.
            _location = location;
            InitializePopup();
            _popup.IsOpen = true;
        }

        /// <summary>
        /// Closes the dialogs.
        /// </summary>
        public void Close() {
            _showing = false;
            if (_popup != null) {
                _popup.IsOpen = false;
            }
        }

        /// <summary>
        /// When overridden, defines what should happen if the dialog is clicked outside.
        /// </summary>
        protected virtual void OnClickOutside() {
        }

        // Initializes the dialog.
        private void InitializePopup() {
            // The popup is built only once, so the location from the first Show stays in place for
            // later calls.
            if (_popup != null) {
                return;
            }
            _popup = new Popup();
            Application.Current.Host.Content.Resized += new System.EventHandler(OnApplicationWindowSizeChanged);

            // The window grid fills the whole host so the fade canvas underneath can catch clicks
            // anywhere outside the content.
            _window = new Grid();   
            _popup.Child = _window;
            
            _fade = new Canvas();
            // A transparent background, not a null one, is what lets the empty canvas receive
            // mouse hits.
            _fade.Background = new SolidColorBrush(Colors.Transparent);
            _fade.MouseLeftButtonDown += new MouseButtonEventHandler(FadeLeftMouseButton);
            _fade.MouseRightButtonDown += new MouseButtonEventHandler(FadeRightMouseButton);
            // The fade is added before the content so the content sits on top and clicks on it do
            // not reach the fade.
            _window.Children.Add(_fade);

            _content = GetContent();
            _content.HorizontalAlignment = HorizontalAlignment.Left;
            _content.VerticalAlignment = VerticalAlignment.Top;
            // Content is pinned to the top-left and pushed out by margins, so the location is
            // measured from the host's top-left corner.
            _content.Margin = new Thickness(_location.X, _location.Y, 0d, 0d);
            _window.Children.Add(_content);

            Update();
        }

        // Fired when the Application's window size has changed.
        private void OnApplicationWindowSizeChanged(object o, System.EventArgs e) {
            Update();
        }

        // Updates the window.
        private void Update() {
            // Sizes come from the host's current actual size; when the host is resized they only
            // change if Update runs again.
            _window.Width = Application.Current.Host.Content.ActualWidth;
            _window.Height = Application.Current.Host.Content.ActualHeight;
            if (_fade != null) {
                _fade.Width = _window.Width;
                _fade.Height = _window.Height;
            }
        }
    }

    // Provides event handlers.
    public abstract partial class Dialog {
        // Fired when the left mouse button is clicked outside the dialog.
        private void FadeLeftMouseButton(object sender, MouseButtonEventArgs e) {
            // Does nothing unless a subclass overrides OnClickOutside; the popup stays open by
            // default.
            OnClickOutside();
        }

        // Fired when the right mouse button is clicked outside the dialog.
        private void FadeRightMouseButton(object sender, MouseButtonEventArgs e) {
            // To prevent opening context for RTBController's content when you've right-clicked
            // on the dialog that's overlaying it.
            e.Handled = true;
            OnClickOutside();
        }
    }
}
