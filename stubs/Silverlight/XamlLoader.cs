// Stand-in for Silverlight 5's XAML parser, as Application.LoadComponent uses it: builds the elements of
// a .xaml into its component, sets attribute values converted to each property's type, fills content,
// children and items, keeps x:Name'd resources, hooks event attributes to the component's methods, and
// registers names for FindName.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    public struct GridLength
    {
        public GridLength(double pixels) : this()
        {
            Value = pixels;
        }

        public static GridLength Auto
        {
            get { return new GridLength { IsAuto = true }; }
        }

        public bool IsAuto { get; private set; }
        public double Value { get; private set; }
    }

    internal static class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string ClrNamespace = "clr-namespace:";
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] Namespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes"
        };

        internal static void Load(object component, XElement root)
        {
            var names = new Dictionary<string, object>();
            // Events are hooked once the whole tree is built, so that values set while loading raise none.
            var hooks = new List<Action>();
            Fill(component, root, component, names, hooks);
            var scope = component as FrameworkElement;
            if (scope != null)
                scope.names = names;
            foreach (var hook in hooks)
                hook();
        }

        private static object Create(XElement element, object component, Dictionary<string, object> names, List<Action> hooks)
        {
            var instance = Activator.CreateInstance(Resolve(element.Name));
            Fill(instance, element, component, names, hooks);
            return instance;
        }

        private static void Fill(object target, XElement element, object component, Dictionary<string, object> names, List<Action> hooks)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                // A braced value such as {StaticResource …} or {Binding …} is not evaluated in
                // this stub but converted as plain text, unlike Silverlight.
                var value = attribute.Value;
                if (attribute.Name.Namespace == X)
                {
                    // Other x: attributes, x:Key among them, are ignored, so a resource is
                    // reachable only by its x:Name. Silverlight files resources under their key.
                    if (name == "Name")
                    {
                        names[value] = target;
                        var named = target as FrameworkElement;
                        if (named != null)
                            named.Name = value;
                    }
                }
                else if (name.Contains("."))
                {
                    // An attached property such as Grid.Row, set through its owner's DependencyProperty.
                    var parts = name.Split('.');
                    var property = (DependencyProperty)Resolve(XName.Get(parts[0], Presentation)).GetField(parts[1] + "Property").GetValue(null);
                    ((DependencyObject)target).SetValue(property, Convert(value, property.PropertyType));
                }
                else if (type.GetEvent(name) != null)
                {
                    var info = type.GetEvent(name);
                    var method = component.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    hooks.Add(() => info.AddEventHandler(target, Delegate.CreateDelegate(info.EventHandlerType, component, method)));
                }
                else
                {
                    var property = type.GetProperty(name);
                    property.SetValue(target, Convert(value, property.PropertyType));
                }
            }
            foreach (var child in element.Elements())
            {
                var dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    var content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(type, typeof(ContentPropertyAttribute));
                    Add(target, type.GetProperty(content.Name), Create(child, component, names, hooks));
                    continue;
                }
                // A property element; Resources keep their items by x:Name only.
                var property = type.GetProperty(child.Name.LocalName.Substring(dot + 1));
                if (property == null && !child.Name.LocalName.EndsWith(".Resources"))
                    throw new InvalidOperationException("Unknown property " + child.Name.LocalName);
                foreach (var item in child.Elements())
                {
                    var value = Create(item, component, names, hooks);
                    if (property != null)
                        Add(target, property, value);
                }
            }
        }

        private static void Add(object target, PropertyInfo property, object value)
        {
            var list = property.GetValue(target) as IList;
            if (list != null)
                list.Add(value);
            else
                property.SetValue(target, value);
        }

        private static Type Resolve(XName name)
        {
            IEnumerable<Type> candidates;
            if (name.NamespaceName == Presentation)
            {
                candidates = Namespaces.Select(ns => typeof(UIElement).Assembly.GetType(ns + "." + name.LocalName));
            }
            else
            {
                var ns = name.NamespaceName.Substring(ClrNamespace.Length).Split(';')[0];
                candidates = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(ns + "." + name.LocalName));
            }
            var type = candidates.FirstOrDefault(t => t != null);
            if (type == null)
                throw new InvalidOperationException("Unknown element " + name);
            return type;
        }

        private static object Convert(string value, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(object))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute));
            if (type == typeof(GridLength))
                return value == "Auto" ? GridLength.Auto : new GridLength(double.Parse(value, CultureInfo.InvariantCulture));
            if (type == typeof(Thickness))
            {
                var sides = value.Split(',').Select(side => double.Parse(side, CultureInfo.InvariantCulture)).ToArray();
                // One or four values are read. Silverlight also accepts two values, a form that
                // fails here with an index error.
                return sides.Length == 1 ? new Thickness(sides[0]) : new Thickness(sides[0], sides[1], sides[2], sides[3]);
            }
            // A brush or colour written as text, such as Background="Red", cannot pass ChangeType
            // here, whereas Silverlight converts it to a SolidColorBrush.
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
