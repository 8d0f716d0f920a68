// Stand-in for the user's side of the Silverlight plug-in: clicks, keys, typing and choices arrive the
// way the host delivers them, each as an event run on the UI thread.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Silverlight
{
    /// <summary>
    /// What a user does with the mouse and the keyboard.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// Clicks a button: it takes the focus, a toggle button flips, and Click is raised. A disabled
        /// button ignores the click.
        /// </summary>
        public static void Click(ButtonBase button)
        {
            Plugin.Do(delegate
            {
                if (button.IsEnabled)
                {
                    button.Focus();
                    button.OnClick();
                }
            });
        }

        /// <summary>
        /// Chooses an item of a list or combo box, which raises SelectionChanged.
        /// </summary>
        public static void Choose(Selector selector, object item)
        {
            Plugin.Do(() => selector.SelectedItem = item);
        }

        /// <summary>
        /// Types into a text box: it takes the focus and its Text becomes the text, raising TextChanged.
        /// </summary>
        public static void Type(TextBox box, string text)
        {
            Plugin.Do(delegate
            {
                box.Focus();
                box.Text = text;
            });
        }

        /// <summary>
        /// Presses and releases a key over an element: KeyDown, then KeyUp, each raised on the element
        /// and then its parents until one handles it.
        /// </summary>
        public static void Press(UIElement element, Key key)
        {
            Plugin.Do(() => Bubble(element, new KeyEventArgs(key), (e, args) => e.RaiseKeyDown(args)));
            Plugin.Do(() => Bubble(element, new KeyEventArgs(key), (e, args) => e.RaiseKeyUp(args)));
        }

        /// <summary>
        /// Presses and releases the left mouse button over an element at a point of the window.
        /// </summary>
        public static void LeftClick(UIElement element, Point at)
        {
            Plugin.Do(() => Bubble(element, new MouseButtonEventArgs(at), (e, args) => e.RaiseMouseLeftButtonDown(args)));
            Plugin.Do(() => Bubble(element, new MouseButtonEventArgs(at), (e, args) => e.RaiseMouseLeftButtonUp(args)));
        }

        /// <summary>
        /// Presses the right mouse button over an element at a point of the window.
        /// </summary>
        public static void RightClick(UIElement element, Point at)
        {
            Plugin.Do(() => Bubble(element, new MouseButtonEventArgs(at), (e, args) => e.RaiseMouseRightButtonDown(args)));
        }

        /// <summary>
        /// Selects text of a rich text box, as a drag over it does.
        /// </summary>
        public static void Select(RichTextBox box, int start, int length)
        {
            Plugin.Do(() => box.Selection.Select(start, length));
        }

        private static void Bubble<T>(UIElement element, T args, System.Action<UIElement, T> raise) where T : RoutedEventArgs
        {
            for (var target = element; target != null && !args.Handled; target = target.parent)
                raise(target, args);
        }
    }
}
