using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Raised after the selected color has changed; shares its event argument type with the
    /// changing handler below.
    /// </summary>
    public delegate void SelectedColorChangedHandler(object sender, SelectedColorEventArgs e);
    /// <summary>
    /// A Handler for the SelectedColorChanging event
    /// </summary>
    public delegate void SelectedColorChangingHandler(object sender, SelectedColorEventArgs e);
}
