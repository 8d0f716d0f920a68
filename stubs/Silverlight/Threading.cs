// Stand-in for Silverlight 5's dispatcher and dispatcher timer (System.Windows.Threading) and its input
// events (System.Windows.Input): work and ticks run on the host's one UI thread.
using System.Threading;
using Silverlight;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();

        public void BeginInvoke(Action a)
        {
            Plugin.Post(a);
        }
    }

    /// <summary>
    /// Raises Tick on the UI thread each time its real Interval passes, from Start until Stop.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
            Timer started = null;
            started = timer = new Timer(delegate
            {
                Plugin.Post(delegate
                {
                    // A tick already on its way when the timer stopped is dropped.
                    if (timer == started && Tick != null)
                        Tick(this, EventArgs.Empty);
                });
            }, null, period, period);
        }

        public void Stop()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
        }
    }
}

namespace System.Windows.Input
{
    public enum Key { Enter, Ctrl, Left, Up, Right, Down, C, E, F, G, M, O, W }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    /// <summary>
    /// Nothing is laid out, so a position is the same in every element's coordinates: the point of the
    /// window where the button went down.
    /// </summary>
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        private readonly Point position;

        internal MouseButtonEventArgs(Point position)
        {
            this.position = position;
        }

        public Point GetPosition(UIElement relativeTo)
        {
            return position;
        }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
