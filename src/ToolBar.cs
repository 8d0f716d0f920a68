using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// The test page's tool bar.
    /// </summary>
    public class ToolBar : UserControl
    {
    }
}
