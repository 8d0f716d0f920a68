using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UltrasoundFlashcards {
    /// <summary>
    /// Manages events and control interaction in a RichTextBox.
    /// </summary>
    public class RTBController {
        // The text box to manage.
        private RichTextBox _richTextBox;

        // Constructs a controller for the specified rich text box.
        public RTBController(RichTextBox richTextBox) {
            _richTextBox = richTextBox;
            InitializeEvents();
        }

        // Initializes event handlers.
        private void InitializeEvents() {
            // Both handlers must be attached for the controller to replace the box's default mouse
            // handling.
            _richTextBox.MouseLeftButtonDown += new MouseButtonEventHandler(MouseLeftButtonDown);
            _richTextBox.MouseRightButtonDown += new MouseButtonEventHandler(MouseRightButtonDown);
        }

        // Fired when the left mouse button clicked over the rich text box.
        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Marking the left click handled keeps it from bubbling to the elements behind the
            // text box.
            e.Handled = true;
        }

        // Fired when the right mouse button is clicked over the rich text box.
        private void MouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // Marking the right click handled keeps the host's own menu from opening beside this one.
            e.Handled = true;
            RTBContextMenu dialog;
            dialog = new RTBContextMenu(_richTextBox);
            // The position is taken relative to the root visual because the dialog places its
            // content using margins from the host's top-left.
            dialog.Show(e.GetPosition(Application.Current.RootVisual));
        }
    }
}
