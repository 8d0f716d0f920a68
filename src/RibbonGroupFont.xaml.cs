/*
 * A user control whose only behavior is loading its markup-defined content at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls.Ribbon;

namespace UltrasoundFlashcards
{
    public partial class RibbonGroupFont : UserControl
    {
        public RibbonGroupFont()
        {
            InitializeComponent();
        }
    }
}
