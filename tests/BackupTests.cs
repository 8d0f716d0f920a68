/*
 * Drives the backup dialog through the main page's buttons and then checks both isolated stores. A
 * backup copies the library file and every practice-session file into a folder of the backup
 * store. A restore, import or export copies one store over the other, and a worker that fails
 * still reports through its Done event. Each test starts the app afresh with two known data files,
 * so no test relies on the stores another left behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Silverlight;
using Xunit;

namespace UltrasoundFlashcards.Tests
{
    public class BackupTests
    {
        /// <summary>
        /// A one-group library unlike Standard. It is written over the live or backup copy so that
        /// a restore or export can be seen to replace it.
        /// </summary>
        private static readonly string Other = Harness.Library(Harness.Group("Thorax", Harness.Set("Lung", Harness.Card("Lung A", "a"))));

        /// <summary>
        /// Standard library plus two data files in the practice-sessions folder. Their contents are
        /// compared after copying, so the two must differ.
        /// </summary>
        private static App StartWithDataFiles()
        {
            App app = Harness.Start(Harness.Standard);
            Harness.WriteFile(Path.Combine(AppSettings.DirPracticeSessions, "one.mp4"), "first clip");
            Harness.WriteFile(Path.Combine(AppSettings.DirPracticeSessions, "two.mp4"), "second clip");
            return app;
        }

        private static string Read(StorageSystem store, string path)
        {
            using (StreamReader reader = new StreamReader(store.OpenFile(path, FileMode.Open, FileAccess.Read)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Clicks Backup, waits for the list to hold exactly one entry, selects it and returns that
        /// backup's folder in the backup store. List items are DateTime values and folders are
        /// named by their Ticks, so a backup whose time has Ticks n lives under Backups/n. Waiting
        /// for a count of one assumes the store held no earlier backup.
        /// </summary>
        private static string BackedUp(App app)
        {
            Input.Click(app.MainContent.BackupButton);
            Assert.True(Harness.WaitFor(() => app.MainContent.BackupList.Items.Count == 1));
            Input.Choose(app.MainContent.BackupList, app.MainContent.BackupList.Items[0]);
            return Path.Combine("Backups", ((DateTime)app.MainContent.BackupList.SelectedItem).Ticks.ToString());
        }

        /// <summary>
        /// Group headers are the browser's TextBlocks; set check boxes are left out, so only group
        /// names come back.
        /// </summary>
        private static string[] Shown(App app)
        {
            return app.MainContent.StorageBrowser.LayoutRoot.Children.OfType<TextBlock>().Select(header => header.Text).ToArray();
        }

        [Fact]
        public void ABackupCopiesTheLibraryAndEveryDataFile()
        {
            App app = StartWithDataFiles();
            string backup = BackedUp(app);
            // Dialog progress goes to the captured console with a [ChildWindow] prefix.
            Assert.Contains("[ChildWindow] BackupRestore: Backing up the library", Harness.Printed);
            Assert.Equal(Harness.Standard, Read(Storage.BackupStorage, Path.Combine(backup, AppSettings.Filename)));
            // Data files land under a Files subfolder of the backup. They are ordered by name so
            // the test does not rely on the order GetFileNames returns.
            Assert.Equal(new[] { "one.mp4", "two.mp4" }, Storage.BackupStorage.GetFileNames(Path.Combine(backup, "Files")).OrderBy(name => name));
            Assert.Equal("second clip", Read(Storage.BackupStorage, Path.Combine(backup, "Files", "two.mp4")));
        }

        [Fact]
        public void ARestoreReplacesTheLiveData()
        {
            App app = StartWithDataFiles();
            BackedUp(app);
            // The live library and data folder change after the backup, so the restore has to both
            // overwrite and remove.
            Harness.WriteFile(AppSettings.Filename, Other);
            Harness.WriteFile(Path.Combine(AppSettings.DirPracticeSessions, "three.mp4"), "live only");
            Input.Click(app.MainContent.RestoreButton);
            Assert.True(Harness.WaitFor(() => Harness.Dialog<BackupRestore>() == null));
            Assert.Equal(new[] { "Abdomen", "Heart" }, Shown(app));
            // three.mp4 is gone, so the restore replaces the folder rather than merging into it.
            Assert.Equal(new[] { "one.mp4", "two.mp4" }, Storage.MainStorage.GetFileNames(AppSettings.DirPracticeSessions).OrderBy(name => name));
            // The in-memory library is reloaded as well, not just the browser.
            Assert.Equal("Liver", Storage.CardGroups[0].CardSets[0].Name);
        }

        [Fact]
        public void ADeleteRemovesTheBackupAndNothingIsDoneWithNoneChosen()
        {
            App app = StartWithDataFiles();
            string backup = BackedUp(app);
            Input.Click(app.MainContent.DeleteBackupButton);
            Assert.True(Harness.WaitFor(() => app.MainContent.BackupList.Items.Count == 0));
            Assert.False(Storage.BackupStorage.DirectoryExists(backup));

            // The list is empty, so nothing is selected and neither button may open the dialog.
            Input.Click(app.MainContent.RestoreButton);
            Input.Click(app.MainContent.DeleteBackupButton);
            Assert.Null(Harness.Dialog<BackupRestore>());
        }

        [Fact]
        public void ImportAndExportCopyOneStoreOverTheOther()
        {
            App app = StartWithDataFiles();
            Input.Click(app.MainContent.ImportButton);
            // Import copies the main store into the root of the backup store under the same names.
            // The test waits for the library file to be non-empty before reading it.
            Assert.True(Harness.WaitFor(() => Storage.BackupStorage.GetFileSize(AppSettings.Filename) > 0));
            Assert.True(Harness.WaitFor(() => Harness.Dialog<BackupRestore>() == null));
            Assert.Equal(Harness.Standard, Read(Storage.BackupStorage, AppSettings.Filename));
            Assert.Equal("first clip", Read(Storage.BackupStorage, Path.Combine(AppSettings.DirPracticeSessions, "one.mp4")));

            // Delete the backup's data folder and overwrite its library, so the export has to
            // carry both the new library and the missing folder.
            Storage.BackupStorage.DeleteDirectory(AppSettings.DirPracticeSessions);
            using (StreamWriter writer = new StreamWriter(Storage.BackupStorage.OpenFile(AppSettings.Filename, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(Other);
            }
            Input.Click(app.MainContent.ExportButton);
            Assert.True(Harness.WaitFor(() => Shown(app).SequenceEqual(new[] { "Thorax" })));
            Assert.Equal(Other, Read(Storage.MainStorage, AppSettings.Filename));
            // The folder disappears from the main store too, so export replaces rather than
            // merges.
            Assert.False(Storage.MainStorage.DirectoryExists(AppSettings.DirPracticeSessions));
        }

        [Fact]
        public void AFailingWorkerShowsItsMessageAndReportsNoSuccess()
        {
            Harness.Start(Harness.Standard);
            BackupRestoreArgs done = null;
            // The dialog is built and run on the plugin's UI thread, and Done is read from the
            // test thread once WaitFor sees it set.
            BackupRestore dialog = Plugin.Invoke(() => new BackupRestore());
            dialog.Done += (sender, e) => done = e;
            Plugin.Do(() => dialog.Backup());
            Assert.True(Harness.WaitFor(() => done != null));
            Assert.True(done.Success);

            // Restarting with no library leaves no library file, so the same backup now fails when
            // it reads it.
            Harness.Start();
            done = null;
            dialog = Plugin.Invoke(() => new BackupRestore());
            dialog.Done += (sender, e) => done = e;
            Plugin.Do(() => dialog.Backup());
            Assert.True(Harness.WaitFor(() => done != null));
            // A failed backup still raises Done, naming the operation and with Success false,
            // after the exception text is shown in a message box.
            Assert.Equal(BackupRestoreMessage.Backup, done.Message);
            Assert.False(done.Success);
            Assert.Contains("[MessageBox] Could not find file", Harness.Printed);
        }
    }
}
