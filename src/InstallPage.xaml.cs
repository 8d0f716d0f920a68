using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Shown in the browser, or out of browser without elevated trust: offers to install the application.
    /// </summary>
    public partial class InstallPage : UserControl
    {
        public InstallPage()
        {
            InitializeComponent();
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Install();
        }
    }
}
