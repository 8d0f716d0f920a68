// Stand-in for the Silverlight plug-in: the host facts its launcher sets, and the one UI thread on which
// every event, dispatcher call, timer tick and background worker's report runs, one item at a time.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Silverlight
{
    /// <summary>
    /// The host: its facts, its UI thread, and the start and end of the application it runs.
    /// </summary>
    public static class Plugin
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static readonly ManualResetEventSlim closed = new ManualResetEventSlim();
        private static readonly Thread thread;
        private static int pending;

        static Plugin()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public static bool IsRunningOutOfBrowser { get; set; }

        public static InstallState InstallState { get; set; }

        public static bool HasElevatedPermissions { get; set; }

        /// <summary>
        /// Whether the update check finds a newer version; there is no update server, so it is false
        /// unless a test says otherwise.
        /// </summary>
        public static bool UpdateAvailable { get; set; }

        /// <summary>
        /// True once the main window has closed, which ends the application.
        /// </summary>
        public static bool MainWindowClosed
        {
            get { return closed.IsSet; }
        }

        /// <summary>
        /// Creates the application on the UI thread and raises its Startup.
        /// </summary>
        public static Application Start(Func<Application> create)
        {
            closed.Reset();
            var application = Invoke(create);
            Do(application.RaiseStartup);
            return application;
        }

        /// <summary>
        /// Blocks until the main window has closed.
        /// </summary>
        public static void WaitForMainWindow()
        {
            closed.Wait();
        }

        /// <summary>
        /// Runs the function on the UI thread and returns its result; an exception goes to the caller.
        /// </summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread == thread)
                return function();
            var result = new TaskCompletionSource<T>();
            Post(delegate
            {
                try { result.SetResult(function()); }
                catch (Exception ex) { result.SetException(ex); }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Runs the action on the UI thread as the host runs an event, then waits until the thread has
        /// nothing left to do; an exception raises the application's UnhandledException.
        /// </summary>
        public static void Do(Action action)
        {
            Post(action);
            WaitIdle();
        }

        private static void WaitIdle()
        {
            while (Volatile.Read(ref pending) > 0)
                Thread.Sleep(1);
        }

        /// <summary>
        /// Waits, checking on the UI thread, until the condition holds; false when the timeout passes.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (!Invoke(condition))
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        internal static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        internal static void OnMainWindowClosed()
        {
            closed.Set();
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UIContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[Unhandled] " + ex);
                    if (Application.Current != null)
                        Application.Current.RaiseUnhandledException(ex);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        // Hands work posted from other threads, such as a BackgroundWorker's reports, to the UI thread.
        private sealed class UIContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Plugin.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => { d(state); return true; });
            }
        }
    }
}
