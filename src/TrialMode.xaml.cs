/*
 * Shows a child window whose OK and Cancel buttons close it, leaving DialogResult true or false
 * for the caller to read.
 */
using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards {
    public partial class TrialMode : ChildWindow {
        public TrialMode() {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the ChildWindow.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }
    }
}
