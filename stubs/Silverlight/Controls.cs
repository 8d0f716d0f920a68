// Stand-in for Silverlight 5's controls (System.Windows.Controls) and the SDK's ChildWindow: plain
// holders of their values, children and items that raise their events; nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's child elements go to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// Children of a panel or items of a list; adding and removing them joins them to their owner.
    /// </summary>
    public class OwnedCollection<T> : Collection<T>
    {
        private readonly UIElement owner;

        internal OwnedCollection(UIElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.Adopt(item);
            var selector = owner as Selector;
            if (selector != null)
                selector.OnItemAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            owner.Release(item);
            OnRemoved();
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items)
                owner.Release(item);
            OnRemoved();
        }

        // A list whose chosen item is gone has none chosen.
        private void OnRemoved()
        {
            var selector = owner as Selector;
            if (selector != null && selector.SelectedItem != null && !Contains((T)selector.SelectedItem))
                selector.SelectedItem = null;
        }
    }

    public class UIElementCollection : OwnedCollection<UIElement>
    {
        internal UIElementCollection(UIElement owner) : base(owner)
        {
        }
    }

    public class ItemCollection : OwnedCollection<object>
    {
        internal ItemCollection(UIElement owner) : base(owner)
        {
        }
    }

    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// In this stub this is a plain flag that raises no IsEnabledChanged and ignores the
        /// parent. In Silverlight, a control inside a disabled one is disabled too.
        /// </summary>
        public bool IsEnabled { get; set; }

        public bool Focus()
        {
            return IsEnabled && TakeFocus();
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        private object content;

        public object Content
        {
            get { return content; }
            set { content = Replace(content, value); }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Single(content); }
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set { content = Replace(content, value); }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Single(content); }
        }
    }

    /// <summary>
    /// A navigation page (System.Windows.Controls.Navigation in the SDK).
    /// </summary>
    public class Page : UserControl
    {
        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0));

        public Grid()
        {
            // These are plain lists here, unlike Silverlight's RowDefinitionCollection and
            // ColumnDefinitionCollection types.
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }
        public List<ColumnDefinition> ColumnDefinitions { get; private set; }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public enum Orientation { Vertical, Horizontal }

    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }

    public class Canvas : Panel
    {
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        private UIElement child;

        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return child; }
            set { child = Replace(child, value); }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Single(child); }
        }
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public double FontSize { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class TextBox : Control
    {
        private string text = string.Empty;

        public event TextChangedEventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                if (text == value)
                    return;
                text = value;
                if (TextChanged != null)
                    TextChanged(this, new TextChangedEventArgs());
            }
        }
    }

    /// <summary>
    /// Holds its document as plain paragraphs of text; Xaml reads and writes them as a Section of
    /// Paragraphs of Runs.
    /// </summary>
    public class RichTextBox : Control
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        internal string text = string.Empty;

        public RichTextBox()
        {
            Selection = new TextSelection(this);
        }

        public bool IsReadOnly { get; set; }
        public TextSelection Selection { get; private set; }

        public string Xaml
        {
            get
            {
                var ns = System.Xml.Linq.XNamespace.Get(Presentation);
                return new System.Xml.Linq.XElement(ns + "Section", text.Split('\n').Select(line =>
                    new System.Xml.Linq.XElement(ns + "Paragraph", new System.Xml.Linq.XElement(ns + "Run", new System.Xml.Linq.XAttribute("Text", line))))).ToString();
            }
            set
            {
                var section = System.Xml.Linq.XElement.Parse(value);
                // Bold, Italic and other wrappers around a Run are dropped, and only its text is
                // kept. Silverlight keeps the formatting of the Xaml it is given.
                text = string.Join("\n", section.Elements().Select(paragraph =>
                    string.Concat(paragraph.Descendants().Where(e => e.Name.LocalName == "Run").Select(run => (string)run.Attribute("Text") ?? run.Value))));
                Selection.Select(0, 0);
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ProgressBar : RangeBase
    {
    }

    public class Button : ButtonBase
    {
    }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class CheckBox : ToggleButton
    {
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new ItemCollection(this);
        }

        public ItemCollection Items { get; private set; }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Items.OfType<UIElement>(); }
        }
    }

    public class ListBox : Selector
    {
    }

    public class ComboBox : Selector
    {
    }

    public class ListBoxItem : ContentControl
    {
        public bool IsSelected { get; set; }
    }

    public class ComboBoxItem : ListBoxItem
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), new PropertyMetadata(null));

        public static void SetToolTip(DependencyObject element, object value)
        {
            element.SetValue(ToolTipProperty, value);
        }
    }

    /// <summary>
    /// A modal window of the SDK (System.Windows.Controls.dll). Where the host would draw it, Show
    /// writes one line on standard output; it stays among the open popups until it closes.
    /// </summary>
    public class ChildWindow : ContentControl
    {
        private readonly Popup popup = new Popup();
        private bool? dialogResult;

        public object Title { get; set; }

        public event EventHandler Closed;

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                Close();
            }
        }

        public void Show()
        {
            Console.WriteLine("[ChildWindow] " + GetType().Name + (Title != null ? ": " + Title : ""));
            dialogResult = null;
            popup.Child = this;
            popup.IsOpen = true;
        }

        public void Close()
        {
            // No Closing event is raised first, so nothing can cancel the close. Silverlight's
            // ChildWindow raises a cancellable Closing.
            if (!popup.IsOpen)
                return;
            popup.IsOpen = false;
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Documents
{
    /// <summary>
    /// The selected text of a RichTextBox; setting Text replaces it and leaves the caret after it.
    /// </summary>
    public class TextSelection
    {
        private readonly System.Windows.Controls.RichTextBox box;
        private int start;
        private int length;

        internal TextSelection(System.Windows.Controls.RichTextBox box)
        {
            this.box = box;
        }

        public string Text
        {
            get { return box.text.Substring(start, length); }
            set
            {
                box.text = box.text.Remove(start, length).Insert(start, value);
                Select(start + value.Length, 0);
            }
        }

        internal void Select(int start, int length)
        {
            this.start = start;
            this.length = length;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }
}
