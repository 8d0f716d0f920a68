/*
 * Holds one process-wide list of modified objects, created once by the static constructor;
 * App.Save saves each as ISerialization and then empties it.
 */
using System.Collections.Generic;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// This class is intended to be where session specific information is archived.
    /// </summary>
    ///
    public static class ModifiedItemsContainer
    {
        /// <summary>
        /// Provides a way to archive all current app items.
        /// </summary>
        ///
        public static List<object> Items;

        static ModifiedItemsContainer()
        {
            Items = new List<object>();
        }
    }
}
