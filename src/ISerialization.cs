/*
 * Declares a contract for types that can save themselves, with one parameterless Save method that
 * returns nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace UltrasoundFlashcards
{
    public interface ISerialization
    {
        void Save();
    }
}
