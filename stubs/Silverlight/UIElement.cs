// Stand-in for Silverlight 5's element tree (System.Windows): elements keep their values, children and
// content, and raise their events; nothing is drawn, measured or laid out.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        public Dispatcher Dispatcher
        {
            get { return Dispatcher.Current; }
        }

        public object GetValue(DependencyProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        public void SetValue(DependencyProperty property, object value)
        {
            var old = GetValue(property);
            values[property] = value;
            if (!Equals(old, value) && property.Callback != null)
                property.Callback(this, new DependencyPropertyChangedEventArgs());
        }
    }

    public class DependencyProperty
    {
        internal Type PropertyType;
        internal object DefaultValue;
        internal PropertyChangedCallback Callback;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty { PropertyType = propertyType, DefaultValue = typeMetadata.DefaultValue, Callback = typeMetadata.Callback };
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return Register(name, propertyType, ownerType, defaultMetadata);
        }
    }

    public class PropertyMetadata
    {
        internal readonly object DefaultValue;
        internal readonly PropertyChangedCallback Callback;

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback = null)
        {
            DefaultValue = defaultValue;
            Callback = propertyChangedCallback;
        }
    }

    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class DependencyPropertyChangedEventArgs
    {
    }

    public class RoutedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// An element of the tree: its parent, whether it is in the live tree, and its input events.
    /// </summary>
    public class UIElement : DependencyObject
    {
        // The one element that has the keyboard focus.
        internal static UIElement focused;
        internal UIElement parent;
        internal bool isLoaded;

        public Visibility Visibility { get; set; }
        public Projection Projection { get; set; }
        public Transform RenderTransform { get; set; }

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event RoutedEventHandler LostFocus;

        internal virtual IEnumerable<UIElement> LogicalChildren
        {
            get { return Enumerable.Empty<UIElement>(); }
        }

        // Entering or leaving the live tree takes the element's children along.
        internal virtual void SetLoaded(bool loaded)
        {
            if (isLoaded == loaded)
                return;
            isLoaded = loaded;
            foreach (var child in LogicalChildren.ToList())
                child.SetLoaded(loaded);
        }

        // Puts a single child in the place of the old one and returns it.
        internal T Replace<T>(T old, T child)
        {
            Release(old);
            Adopt(child);
            return child;
        }

        internal static IEnumerable<UIElement> Single(object child)
        {
            return Enumerable.OfType<UIElement>(new[] { child });
        }

        internal void Adopt(object child)
        {
            var element = child as UIElement;
            if (element == null)
                return;
            element.parent = this;
            if (isLoaded)
                element.SetLoaded(true);
        }

        internal void Release(object child)
        {
            var element = child as UIElement;
            if (element == null)
                return;
            element.parent = null;
            element.SetLoaded(false);
        }

        internal bool TakeFocus()
        {
            var previous = focused;
            focused = this;
            if (previous != null && previous != this && previous.LostFocus != null)
                previous.LostFocus(previous, new RoutedEventArgs());
            return true;
        }

        internal void RaiseKeyDown(KeyEventArgs e) { if (KeyDown != null) KeyDown(this, e); }
        internal void RaiseKeyUp(KeyEventArgs e) { if (KeyUp != null) KeyUp(this, e); }
        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) { if (MouseLeftButtonDown != null) MouseLeftButtonDown(this, e); }
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) { if (MouseLeftButtonUp != null) MouseLeftButtonUp(this, e); }
        internal void RaiseMouseRightButtonDown(MouseButtonEventArgs e) { if (MouseRightButtonDown != null) MouseRightButtonDown(this, e); }
    }

    /// <summary>
    /// An element with size, margin, alignment, data and a name scope; Unloaded is raised when it leaves
    /// the live tree, and Loaded after it enters it, from the UI thread's queue, as the host does.
    /// </summary>
    public class FrameworkElement : UIElement
    {
        // The names registered by the .xaml this element was loaded from, when it is a component.
        internal Dictionary<string, object> names;

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public object DataContext { get; set; }
        public object Tag { get; set; }

        // Counts the element's entries into the live tree, so that only the latest raises Loaded.
        private int entries;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;

        internal override void SetLoaded(bool loaded)
        {
            if (isLoaded == loaded)
                return;
            base.SetLoaded(loaded);
            if (!loaded)
            {
                if (Unloaded != null)
                    Unloaded(this, new RoutedEventArgs());
                return;
            }
            // The assignment that brought the element in finishes first; an element that has left the
            // tree by the time its turn comes raises nothing.
            int entry = ++entries;
            Dispatcher.BeginInvoke(delegate
            {
                if (isLoaded && entry == entries && Loaded != null)
                    Loaded(this, new RoutedEventArgs());
            });
        }

        /// <summary>
        /// Finds a named element in the name scope of the nearest component this element belongs to.
        /// </summary>
        public object FindName(string name)
        {
            for (UIElement element = this; element != null; element = element.parent)
            {
                var scope = element as FrameworkElement;
                if (scope != null && scope.names != null)
                {
                    object found;
                    scope.names.TryGetValue(name, out found);
                    return found;
                }
            }
            return null;
        }
    }
}
