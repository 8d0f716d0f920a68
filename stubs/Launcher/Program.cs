// Stand-in for Silverlight's out-of-browser launcher: the host's part and no more. It sets the host facts
// of an installed application running out of browser with elevated trust, creates App, raises Startup
// and runs the UI thread until the main window closes. The end of standard input closes the main
// window, as a user closing it would.
using System;
using System.Threading;
using System.Windows;
using Silverlight;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            Plugin.IsRunningOutOfBrowser = true;
            Plugin.InstallState = InstallState.Installed;
            Plugin.HasElevatedPermissions = true;
            Plugin.Start(() => new UltrasoundFlashcards.App());
            var input = new Thread(delegate()
            {
                Console.In.ReadToEnd();
                Plugin.Do(() => Application.Current.MainWindow.Close());
            });
            input.IsBackground = true;
            input.Start();
            Plugin.WaitForMainWindow();
        }
    }
}
