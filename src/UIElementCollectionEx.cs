using System.Collections.ObjectModel;
using System.Windows;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Provides a HTML Div like container to house user interface elements.
    /// </summary>
    ///
    public class UIElementCollectionEx : Collection<UIElement>
    {
    }
}
