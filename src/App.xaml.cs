/*
 * Starts the Silverlight application and guards its exit. In the browser it only shows an install
 * page; out of browser it first checks for an update. Only when no update is pending and the app
 * has elevated permissions does it show MainPage and hook the window's Closing event. Save and the
 * closing handler share the static ModifiedItemsContainer list and Storage's dirty flag, and
 * Shutdown sets IsShuttingDown so that handler lets the close through.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Browser;
using System.Windows.Threading;

namespace UltrasoundFlashcards
{
    public partial class App : Application
    {
        // The main window the app is displayed in.
        private Window mainWindow;
        MACAddressManager mac;
        MacTest dlg;
        public App()
        {
            // Event handling.
            this.Startup += this.Application_Startup;
            this.UnhandledException += this.Application_UnhandledException;

            this.InitializeComponent();
        }

        private void ShowMacDialog(object sender, EventArgs e)
        {
            // The sender must be a MACAddressManager; any other sender throws InvalidCastException
            // here.
            MACAddressManager mac2 = (MACAddressManager)sender;
            dlg.ListBox.Items.Add(mac2.MACAddress);
        }            

        /// <summary>
        /// Provides static access to App object.
        /// </summary>
        ///
        public static App Instance { get { return (App)Application.Current; } }

        /// <summary>
        /// Provides access to MainPage object.
        /// </summary>
        ///
        public MainPage MainPage { get { return this.RootVisual as MainPage; } }

        /// <summary>
        /// Provides access to MainContent object.
        /// </summary>
        ///
        public MainContent MainContent { get { MainPage mainPage = this.RootVisual as MainPage; return (mainPage != null) ? mainPage.MainContent : null; } }

        /// <summary>
        /// Flag to indicate whether any refresh should occur when the application ends.
        /// </summary>
        ///
        public bool IsShuttingDown { get; set; }

        /// <summary>
        /// Shutsdown the application.
        /// </summary>
        ///
        public void Shutdown()
        {
            // Shut down the application
            IsShuttingDown = true;
            // IsShuttingDown must be set first, otherwise MainWindow_Closing may cancel this close
            // when changes are unsaved or a session is playing.
            Current.MainWindow.Close();
        }

        /// <summary>
        /// Saves the current local storage and closes the application.
        /// </summary>
        ///
        public void SaveAndShutdown()
        {
            // Shut down the application
            Save(false);
            // Save runs with false so no OK/Cancel prompt can stop it, and Shutdown then bypasses
            // the closing checks.
            Shutdown();
        }

        ////////////////////////////////////////////////////////////////////
        //
        // CODE-BEHIND FILE EVENT HANDLERS
        //
        ////////////////////////////////////////////////////////////////////

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // If we are not running out of browser, we should not check for an update.
            if (!Application.Current.IsRunningOutOfBrowser)
            {
                // In the browser the main UI never starts: an installed app shows
                // AlreadyInstalled, otherwise InstallPage is shown.
                if (Application.Current.InstallState == InstallState.Installed)
                {
                    RootVisual = new AlreadyInstalled();
                }
                else
                {
                    // Since not running out of browser, no local install.
                    RootVisual = new InstallPage();
                }
                return;
            }

            this.mainWindow = Current.MainWindow;

            // We execute the startup only if we have no update.
            Application.Current.CheckAndDownloadUpdateCompleted += new CheckAndDownloadUpdateCompletedEventHandler(Current_CheckAndDownloadUpdateCompleted);
            // The result arrives in Current_CheckAndDownloadUpdateCompleted; an update found is
            // downloaded and only takes effect on the next launch, which is why startup stops
            // then.
            Application.Current.CheckAndDownloadUpdateAsync();
        }

        private void Current_CheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            // Startup is refused when an update is available or the package is unsupported; any
            // other error from the check is ignored and the app starts.
            bool canStart = true;
            if (e.UpdateAvailable)
            {
                MessageBox.Show("An update is available. Please start the application again.");
                canStart = false;
            }
            else if (e.Error != null)
            {
                if (e.Error is PlatformNotSupportedException)
                {
                    MessageBox.Show("Package Error");
                    canStart = false;
                }
            }

            if (canStart == false)
            {
                Current.MainWindow.Close();
                return;
            }

            if (!Application.Current.HasElevatedPermissions)
            {
                RootVisual = new InstallPage();
                return;
            }

            RootVisual = new MainPage();
            // The exit guard is attached only on this path, so in-browser pages and refused starts
            // close without prompts.
            mainWindow.Closing += new EventHandler<System.ComponentModel.ClosingEventArgs>(MainWindow_Closing);
        }

        /// <summary>
        /// Works only when HasUnsavedChanges is true; with askConfirmation true, Cancel leaves
        /// everything pending, otherwise items, Storage and dirty card groups are saved or cleared
        /// in that order.
        /// </summary>
        public void Save(bool askConfirmation = true)
        {
            if (HasUnsavedChanges())
            {
                if (askConfirmation == true)
                {
                    MessageBoxResult result = MessageBox.Show("Do you want to save your changes?", "Save Changes", MessageBoxButton.OKCancel);
                    if (result != MessageBoxResult.OK)
                    {
                        // Cancel saving.
                        return;
                    }
                }

                foreach (var i in ModifiedItemsContainer.Items)
                {
                    // Every queued object must implement ISerialization or this cast throws; if
                    // any Save throws, Clear is not reached and the queue keeps every item.
                    ISerialization item = (ISerialization)i;
                    item.Save();
                }
                ModifiedItemsContainer.Items.Clear();

                Storage.Save();

                this.MainContent.StorageBrowser.ClearDirtyCardGroups();
            }

        }

        /// <summary>
        /// Indicates whether there are changes that have not been saved yet.
        /// </summary>
        ///
        private static bool HasUnsavedChanges()
        {
            // Either source is enough: a clean Storage with one queued item still counts as
            // unsaved.
            return Storage.IsDirty || ModifiedItemsContainer.Items.Count > 0;
        }

        /// <summary>
        /// Prevents application from closing.
        /// </summary>
        ///
        private void MainWindow_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            // START save screen size
            try
            {
                // Any failure storing the window size is swallowed so it never blocks closing.
                IsolatedStorageSettings.ApplicationSettings["8w"] = Application.Current.MainWindow.Width;
                IsolatedStorageSettings.ApplicationSettings["9h"] = Application.Current.MainWindow.Height;
            }
            catch
            {
            }
            // END save screen size

            // Cancel shut down unless it has been temporarily allowed.
            if (IsShuttingDown == false)
            {
                // Unsaved changes are checked before IsPlaying, so when both hold only the save
                // confirmation appears; each case cancels this close and leaves the choice to the
                // child window.
                if (HasUnsavedChanges())
                {
                    ChildWindow confirmation = new ExitSaveConfirmation();
                    confirmation.Show();
                    e.Cancel = true;
                    return;
                }

                if (this.MainContent.IsPlaying == true)
                {
                    ChildWindow confirmation = new ExitConfirmation();
                    confirmation.Show();

                    e.Cancel = true;
                    return;
                }
            }

        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }


        ////////////////////////////////////////////////////////////////////
        //
        // UNHANDLED EXCEPTION
        //
        ////////////////////////////////////////////////////////////////////

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Both branches set Handled, so the app keeps running after any unhandled exception;
            // only without a debugger is it reported.
            if (Debugger.IsAttached)
            {
                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                e.Handled = true;
            }
            else
            {
                //This asynchronously sends the exception to our exception handler function (below).
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate() { this.ReportErrorToDOM(e); });
                e.Handled = true;
            }

        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Double quotes become single quotes and CRLF pairs become a literal backslash-n,
                // so the text fits inside the double-quoted JavaScript string below.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", @"\n");

                // Eval throws a JavaScript Error in the host page; if the bridge or the script
                // fails, the catch drops it silently.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
