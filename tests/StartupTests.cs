/*
 * Checks which root visual startup picks from the Plugin flags. Out of browser with elevated trust
 * it shows the main page; otherwise it shows an already-installed warning or an install page. An
 * available update brings a restart message and closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using Silverlight;
using Xunit;

namespace UltrasoundFlashcards.Tests
{
    public class StartupTests
    {
        [Fact]
        public void OutOfBrowserWithElevatedTrustShowsTheMainPage()
        {
            App app = Harness.Start();
            Assert.IsType<MainPage>(app.RootVisual);
            Assert.NotNull(app.MainContent);
            Assert.False(Plugin.MainWindowClosed);
        }

        [Fact]
        public void InTheBrowserTheInstalledAppWarnsAndTheOtherOffersToInstall()
        {
            App app = Harness.Start(outOfBrowser: false);
            AlreadyInstalled warning = Assert.IsType<AlreadyInstalled>(app.RootVisual);
            Assert.Contains("already installed", ((TextBlock)warning.LayoutRoot.Child).Text);

            app = Harness.Start(outOfBrowser: false, installState: InstallState.NotInstalled);
            InstallPage page = Assert.IsType<InstallPage>(app.RootVisual);
            Input.Click(page.InstallButton);
            Assert.Equal(InstallState.Installed, Plugin.InstallState);

            // Out of browser but without elevated trust also gets the install page.
            Assert.IsType<InstallPage>(Harness.Start(elevated: false).RootVisual);
        }

        [Fact]
        public void AnAvailableUpdateAsksForARestartAndClosesTheWindow()
        {
            App app = Harness.Start(update: true);
            Assert.Contains("[MessageBox] An update is available. Please start the application again.", Harness.Printed);
            // With an update pending, no page is shown at all.
            Assert.Null(app.RootVisual);
            Assert.True(Plugin.MainWindowClosed);
        }
    }
}
