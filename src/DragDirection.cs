using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Specifies the direction that a user can drag what they are viewing.
    /// </summary>
    public enum DragDirection
    {
        /// <summary>
        /// Each value is a distinct power of two, so directions can be combined as flags, for
        /// example Top | Left = 3.
        /// </summary>
        Top = 1,

        Left = 2,

        Right = 4,

        Bottom = 8,
    }
}
