using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Asks, when the window closes while a study runs, whether to exit.
    /// </summary>
    public partial class ExitConfirmation : ChildWindow
    {
        public ExitConfirmation()
        {
            InitializeComponent();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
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
