// Stand-in for Silverlight 5's control primitives (System.Windows.Controls.Primitives): buttons, ranges,
// selectors and popups keep their state and raise their events; nothing is drawn.
using System.Collections.Generic;

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal virtual void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class RepeatButton : ButtonBase
    {
    }

    public class ToggleButton : ButtonBase
    {
        public ToggleButton()
        {
            IsChecked = false;
        }

        public bool? IsChecked { get; set; }

        internal override void OnClick()
        {
            IsChecked = IsChecked != true;
            base.OnClick();
        }
    }

    public class RangeBase : Control
    {
        public double Minimum { get; set; }
        public double Maximum { get; set; }
        public double Value { get; set; }
    }

    /// <summary>
    /// A list whose chosen item raises SelectionChanged; an item marked IsSelected in XAML starts out
    /// chosen without raising it.
    /// </summary>
    public class Selector : ItemsControl
    {
        private object selectedItem;

        public event SelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedValue
        {
            get { return selectedItem; }
        }

        internal void OnItemAdded(object item)
        {
            var listItem = item as ListBoxItem;
            if (listItem != null && listItem.IsSelected)
                selectedItem = item;
        }
    }

    /// <summary>
    /// Shows its child over the window while open; VisualTreeHelper.GetOpenPopups lists the open ones.
    /// </summary>
    public class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();
        private bool isOpen;

        public UIElement Child { get; set; }

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                if (isOpen == value)
                    return;
                isOpen = value;
                if (value)
                    Open.Add(this);
                else
                    Open.Remove(this);
                SetLoaded(value);
            }
        }

        internal override IEnumerable<UIElement> LogicalChildren
        {
            get { return Single(Child); }
        }
    }
}
