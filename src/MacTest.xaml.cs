using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Lists the network adapter addresses it is given.
    /// </summary>
    public partial class MacTest : ChildWindow
    {
        public MacTest()
        {
            InitializeComponent();
        }
    }
}
