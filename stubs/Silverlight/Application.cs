// Stand-in for Silverlight 5's application model (System.Windows): the application object, its out-of-
// browser window, its install and update state, message boxes and the clipboard. Where the host would
// draw a message box it writes one line on standard output, and the box answers OK.
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Xml.Linq;
using Silverlight;

namespace System.Windows
{
    public enum InstallState { NotInstalled, Installing, Installed, InstallFailed }

    public class StartupEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        internal ApplicationUnhandledExceptionEventArgs(Exception exception)
        {
            ExceptionObject = exception;
        }

        public Exception ExceptionObject { get; private set; }
        public bool Handled { get; set; }
    }

    public class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        internal CheckAndDownloadUpdateCompletedEventArgs(bool updateAvailable, Exception error)
        {
            UpdateAvailable = updateAvailable;
            Error = error;
        }

        public bool UpdateAvailable { get; private set; }
        public Exception Error { get; private set; }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public class Application
    {
        public Application()
        {
            Current = this;
            Popup.Open.Clear();
            UIElement.focused = null;
            Host = new SilverlightHost();
            MainWindow = new Window();
        }

        public static Application Current { get; private set; }

        public event EventHandler<StartupEventArgs> Startup;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;

        public Window MainWindow { get; private set; }
        public SilverlightHost Host { get; private set; }

        public bool IsRunningOutOfBrowser { get { return Plugin.IsRunningOutOfBrowser; } }
        public InstallState InstallState { get { return Plugin.InstallState; } }
        public bool HasElevatedPermissions { get { return Plugin.HasElevatedPermissions; } }

        private UIElement rootVisual;

        /// <summary>
        /// The element the window shows; it enters the live tree when set.
        /// </summary>
        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                rootVisual = value;
                value.SetLoaded(true);
            }
        }

        /// <summary>
        /// Installs the application out of browser, as the user's consent in the install prompt does.
        /// </summary>
        public bool Install()
        {
            Console.WriteLine("[Install] the application is installed");
            Plugin.InstallState = InstallState.Installed;
            return true;
        }

        /// <summary>
        /// There is no update server: the check completes with the host's UpdateAvailable and no error.
        /// </summary>
        public void CheckAndDownloadUpdateAsync()
        {
            Plugin.Post(delegate
            {
                if (CheckAndDownloadUpdateCompleted != null)
                    CheckAndDownloadUpdateCompleted(this, new CheckAndDownloadUpdateCompletedEventArgs(Plugin.UpdateAvailable, null));
            });
        }

        /// <summary>
        /// Loads a .xaml embedded in the assembly that the URI names ("/Assembly;component/Path.xaml")
        /// into the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            using (var stream = assembly.GetManifestResourceStream(parts[1]))
            {
                XamlLoader.Load(component, XDocument.Load(stream).Root);
            }
        }

        internal void RaiseStartup()
        {
            if (Startup != null)
                Startup(this, new StartupEventArgs());
        }

        internal void RaiseUnhandledException(Exception exception)
        {
            if (UnhandledException != null)
                UnhandledException(this, new ApplicationUnhandledExceptionEventArgs(exception));
        }
    }

    /// <summary>
    /// The out-of-browser window. A new size raises the content's Resized. Closing it raises Closing,
    /// which may cancel; once it has closed, the application settings are saved, as Silverlight does
    /// when an application exits.
    /// </summary>
    public class Window
    {
        private double width = 800;
        private double height = 600;

        public double Width
        {
            get { return width; }
            set { width = value; Application.Current.Host.Content.OnResized(); }
        }

        public double Height
        {
            get { return height; }
            set { height = value; Application.Current.Host.Content.OnResized(); }
        }

        public event EventHandler<System.ComponentModel.ClosingEventArgs> Closing;

        public void Close()
        {
            var e = new System.ComponentModel.ClosingEventArgs();
            if (Closing != null)
                Closing(this, e);
            if (e.Cancel)
                return;
            IsolatedStorageSettings.ApplicationSettings.Save();
            Plugin.OnMainWindowClosed();
        }
    }

    public class Deployment
    {
        private static readonly Deployment current = new Deployment();

        public static Deployment Current { get { return current; } }

        public System.Windows.Threading.Dispatcher Dispatcher { get { return System.Windows.Threading.Dispatcher.Current; } }
    }

    public enum MessageBoxButton { OK, OKCancel }

    public enum MessageBoxResult { None, OK, Cancel }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, null, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var text = (caption != null ? caption + ": " : "") + messageBoxText;
            Console.WriteLine("[MessageBox] " + text.Replace("\r", "").Replace('\n', ' '));
            return MessageBoxResult.OK;
        }
    }

    /// <summary>
    /// The system clipboard, kept in memory.
    /// </summary>
    public static class Clipboard
    {
        private static string text = string.Empty;

        public static void SetText(string text)
        {
            Clipboard.text = text;
        }

        public static string GetText()
        {
            return text;
        }
    }

    /// <summary>
    /// The graphics adapters the host reports; this host reports none.
    /// </summary>
    public class Analytics
    {
        public ReadOnlyCollection<GpuInformation> GpuCollection
        {
            get { return new ReadOnlyCollection<GpuInformation>(new GpuInformation[0]); }
        }
    }

    public class GpuInformation
    {
        public int DeviceId { get; private set; }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public SilverlightHost()
        {
            Content = new Content();
        }

        public Content Content { get; private set; }
    }

    /// <summary>
    /// The plug-in's content area, the size of the window; Resized is raised when the window changes size.
    /// </summary>
    public class Content
    {
        public double ActualWidth
        {
            get { return Application.Current.MainWindow.Width; }
        }

        public double ActualHeight
        {
            get { return Application.Current.MainWindow.Height; }
        }

        public event EventHandler Resized;

        internal void OnResized()
        {
            if (Resized != null)
                Resized(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows.Browser
{
    /// <summary>
    /// The web page that hosts the plug-in; out of browser there is none.
    /// </summary>
    public static class HtmlPage
    {
        public static HtmlWindow Window
        {
            get { throw new InvalidOperationException("There is no web page out of browser."); }
        }
    }

    public sealed class HtmlWindow
    {
        public object Eval(string code)
        {
            return null;
        }
    }
}

namespace System.ComponentModel
{
    public class ClosingEventArgs : CancelEventArgs
    {
    }
}

namespace System.Windows.Ink
{
    // Named only in using directives; a namespace reaches another assembly only through a type.
    internal static class NamespaceMarker
    {
    }
}

namespace System.Windows.Resources
{
    // Named only in using directives; a namespace reaches another assembly only through a type.
    internal static class NamespaceMarker
    {
    }
}
