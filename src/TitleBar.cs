using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// The test page's title bar.
    /// </summary>
    public class TitleBar : UserControl
    {
    }
}
