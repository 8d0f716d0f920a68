using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Asks, when the window closes with unsaved changes, whether to save them before the application
    /// exits.
    /// </summary>
    public partial class ExitSaveConfirmation : ChildWindow
    {
        public ExitSaveConfirmation()
        {
            InitializeComponent();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            App.Instance.SaveAndShutdown();
        }

        private void DontSaveButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            App.Instance.Shutdown();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
