/*
 * Builds, once per application domain, a sequence of solid brushes from the named static colors in
 * the Colors class, skipping White, and exposes it through a read-only static property.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Linq;

namespace UltrasoundFlashcards
{
    public class StockSolidBrushes
    {
        public static IEnumerable<SolidColorBrush> Brushes { get; private set; }

        static StockSolidBrushes()
        {
            var type = typeof(Colors);
            var props = type.GetProperties(BindingFlags.Static | BindingFlags.Public);

            // Because the LINQ query is deferred, each enumeration of Brushes reflects again and
            // creates new SolidColorBrush instances. GetValue takes null because the properties
            // are static.
            Brushes = from prop in props
                      where (prop.PropertyType == typeof(Color)) && (prop.Name != "White")
                      let col = (Color)prop.GetValue(null, null)
                      select new SolidColorBrush(col);
        }
    }
}
