using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Asks for the number of the card to go to; DialogResult is true when OK was clicked.
    /// </summary>
    public partial class GotoCardDialog : ChildWindow
    {
        public GotoCardDialog()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
