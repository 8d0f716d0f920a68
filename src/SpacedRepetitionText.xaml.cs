/*
 * Code-behind for the SpacedCardStats control; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UltrasoundFlashcards
{
    public partial class SpacedCardStats : UserControl
    {
        public SpacedCardStats()
        {
            InitializeComponent();
        }
    }
}
