// Stand-in for Silverlight 5's media types (System.Windows.Media, .Animation, .Imaging, .Shapes): brushes,
// colours, projections and images hold their values; nothing is drawn, decoded or animated.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    /// <summary>
    /// Silverlight's fifteen named colours.
    /// </summary>
    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class GradientStopCollection : Collection<GradientStop>
    {
    }

    public class LinearGradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class Projection : DependencyObject
    {
    }

    public class PlaneProjection : Projection
    {
        public double RotationY { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class ScaleTransform : Transform
    {
    }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// The popups open now, child windows among them, oldest first.
        /// </summary>
        public static IEnumerable<Popup> GetOpenPopups()
        {
            return Popup.Open.ToList();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Keeps the address of its image; nothing is downloaded or decoded.
    /// </summary>
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
    }

    /// <summary>
    /// There is no animation: Begin raises Completed at once.
    /// </summary>
    public sealed class Storyboard : Timeline
    {
        public event EventHandler Completed;

        public void Begin()
        {
            // Handlers run before Begin returns, and again on every Begin. In Silverlight,
            // Completed comes only after the timeline has run, never inside Begin.
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Shapes
{
    public class Shape : FrameworkElement
    {
    }

    public sealed class Rectangle : Shape
    {
    }

    public sealed class Path : Shape
    {
    }
}
