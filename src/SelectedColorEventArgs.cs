using System;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// The event argument of the SelectedColorChanged and SelectedColorChanging handlers.
    /// </summary>
    public class SelectedColorEventArgs : EventArgs
    {
    }
}
