/*
 * Checks the licence prompt at startup and what closing the main window does. With nothing changed
 * it closes at once, changed cards prompt a save question, and a running study prompts an exit
 * confirmation. Plugin.MainWindowClosed shows whether the close went through.
 */
using System.IO;
using System.IO.IsolatedStorage;
using Silverlight;
using Xunit;

namespace UltrasoundFlashcards.Tests
{
    public class LicenseAndExitTests
    {
        [Fact]
        public void WithNoStoredLicenceTheStartAsksForOneAndCancelShutsDown()
        {
            Harness.Start(Harness.Standard);
            Assert.Contains("[ChildWindow] LicenseCode", Harness.Printed);
            LicenseCode license = Harness.Dialog<LicenseCode>();

            // A 35-character serial number keeps OK disabled; 36 characters enable it.
            Input.Type(license.txtSerialNumber, new string('7', 35));
            Assert.False(license.OKButton.IsEnabled);
            Input.Type(license.txtSerialNumber, new string('7', 36));
            Assert.True(license.OKButton.IsEnabled);

            // Cancelling the licence prompt closes the main window.
            Input.Click(license.CancelButton);
            Assert.True(Plugin.MainWindowClosed);
        }

        [Fact]
        public void ClosingWithNoChangesClosesAndKeepsTheWindowSize()
        {
            App app = Harness.Start(Harness.Standard);
            Plugin.Do(() => app.MainWindow.Width = 1024);
            Plugin.Do(() => app.MainWindow.Close());
            Assert.True(Plugin.MainWindowClosed);

            Harness.Start(keepFiles: true);
            // The width set before closing is read back from the application settings after a
            // restart that keeps the files.
            Assert.Equal(1024d, IsolatedStorageSettings.ApplicationSettings["8w"]);
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksToSaveThem()
        {
            StartWithAGradedCard();
            Assert.True(Plugin.MainWindowClosed);
            Assert.Contains("Status=\"Correct\"", File.ReadAllText(Path.Combine(Harness.LibraryFolder, AppSettings.Filename)));

            // Don't Save closes without writing, leaving the Standard library, which has no Status
            // attributes.
            StartWithAGradedCard(dialog => dialog.DontSaveButton);
            Assert.True(Plugin.MainWindowClosed);
            Assert.DoesNotContain("Status=", File.ReadAllText(Path.Combine(Harness.LibraryFolder, AppSettings.Filename)));

            // Cancel keeps the window open and dismisses the dialog.
            StartWithAGradedCard(dialog => dialog.CancelButton);
            Assert.False(Plugin.MainWindowClosed);
            Assert.Null(Harness.Dialog<ExitSaveConfirmation>());
        }

        [Fact]
        public void ClosingWhileAStudyRunsAsksToExit()
        {
            App app = Harness.Start(Harness.Standard);
            Harness.Study(app, "Kidney");
            Plugin.Do(() => app.MainWindow.Close());
            Assert.False(Plugin.MainWindowClosed);

            Input.Click(Harness.Dialog<ExitConfirmation>().ExitButton);
            Assert.True(Plugin.MainWindowClosed);
        }

        // Grades a card in a study, ends it, closes the window and answers the save question.
        private static void StartWithAGradedCard(System.Func<ExitSaveConfirmation, System.Windows.Controls.Button> answer = null)
        {
            // Grading Correct marks the card changed, so the close has to ask instead of closing.
            // With no answer given, the Save button is clicked.
            App app = Harness.Start(Harness.Standard);
            PlayControl play = Harness.Study(app, "Kidney");
            Input.Click(play.BtnCorrect);
            Input.Click(play.BtnEndPlay);
            Plugin.Do(() => app.MainWindow.Close());
            Assert.False(Plugin.MainWindowClosed);
            ExitSaveConfirmation confirmation = Harness.Dialog<ExitSaveConfirmation>();
            Input.Click(answer != null ? answer(confirmation) : confirmation.SaveButton);
        }
    }
}
