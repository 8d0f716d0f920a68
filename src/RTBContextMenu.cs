using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards {
    /// <summary>
    /// The context menu of a rich text box: Cut, Copy and Paste on its selection.
    /// </summary>
    public class RTBContextMenu : Dialog {
        // The text box the menu acts on.
        private RichTextBox _richTextBox;

        // Constructs a menu for the specified rich text box.
        public RTBContextMenu(RichTextBox richTextBox) {
            _richTextBox = richTextBox;
        }

        // Returns the menu; Cut and Paste change the text, so they are enabled only where it can be
        // edited.
        protected override FrameworkElement GetContent() {
            StackPanel menu = new StackPanel();
            menu.Children.Add(CreateItem("Cut", !_richTextBox.IsReadOnly, Cut));
            menu.Children.Add(CreateItem("Copy", true, Copy));
            menu.Children.Add(CreateItem("Paste", !_richTextBox.IsReadOnly, Paste));
            return menu;
        }

        // Closes the menu when clicked outside.
        protected override void OnClickOutside() {
            Close();
        }

        // Creates a menu item that runs the action and closes the menu.
        private Button CreateItem(string text, bool isEnabled, System.Action action) {
            Button item = new Button { Content = text, IsEnabled = isEnabled };
            item.Click += delegate {
                action();
                Close();
            };
            return item;
        }

        private void Cut() {
            Clipboard.SetText(_richTextBox.Selection.Text);
            _richTextBox.Selection.Text = string.Empty;
        }

        private void Copy() {
            Clipboard.SetText(_richTextBox.Selection.Text);
        }

        private void Paste() {
            _richTextBox.Selection.Text = Clipboard.GetText();
        }
    }
}
