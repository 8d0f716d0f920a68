using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// The page the window shows: holds the main content and, once shown, asks for a licence unless a
    /// valid one is stored.
    /// </summary>
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LicenseCode license = new LicenseCode();
            if (!license.isValidLicense())
            {
                license.Show();
            }
        }
    }
}
