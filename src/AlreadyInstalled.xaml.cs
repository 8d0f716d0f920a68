using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards {
    /// <summary>
    /// Provides a warning to the users stating that the application is already installed.
    /// </summary>
    public partial class AlreadyInstalled : UserControl {

        // Constructs an instance of the AlreadyInstalled class.
        public AlreadyInstalled() {
            // The warning's visuals come from the XAML loaded here.
            InitializeComponent();
        }
    }
}
