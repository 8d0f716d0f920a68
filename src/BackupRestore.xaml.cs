/*
 * Runs backup, restore and deletion of the app's settings file and practice-session files, plus
 * whole-data copies between the local and isolated storages, inside a child window that shows a
 * progress bar. Each public operation first measures or counts on the calling thread, then sets
 * the title and the bar range, then starts a BackgroundWorker. The worker's DoWork copies or
 * deletes files and reports one step per session file. The matching completed handler shows any
 * captured exception, closes the window through DialogResult and raises Done with the operation
 * kind and a success flag. Backups live under "Backups", each in a folder named by the ticks of
 * its creation time, holding the settings file and a "Files" subfolder of sessions.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace UltrasoundFlashcards
{
    public partial class BackupRestore : ChildWindow
    {
        #region DoneEvent handling
        /// <summary>
        /// Raised once per operation from each completed handler, after DialogResult has already
        /// been set.
        /// </summary>
        public event EventHandler<BackupRestoreArgs> Done;
        protected virtual void OnDone(BackupRestoreArgs e)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException.
            var handler = Done;
            if (handler != null) handler(this, e);
        }
        #endregion

        /// <summary>
        /// Returns the byte size of the settings file under path plus every file in its
        /// practice-session folder (a backup's is "Files"). The settings file is measured whether or
        /// not it exists; the session folder is skipped when absent. For example, a 2 000-byte
        /// settings file and three 1 000-byte sessions give 5 000.
        /// </summary>
        private static long DataSize(StorageSystem storage, string path, string sessions = AppSettings.DirPracticeSessions)
        {
            var result = storage.GetFileSize(Path.Combine(path, AppSettings.Filename));
            var dir = Path.Combine(path, sessions);
            if (storage.DirectoryExists(dir))
            {
                foreach (var file in storage.GetFileNames(dir))
                    result += storage.GetFileSize(Path.Combine(dir, file));
            }
            return result;
        }
        /// <summary>
        /// Used only for failures while an operation is being prepared, before any worker starts;
        /// worker failures are shown by the completed handlers in an untitled message box.
        /// </summary>
        private static void ShowError(Exception exception)
        {
            MessageBox.Show(exception.Message, Resources.ResStrings.Error_Title, MessageBoxButton.OK);
        }

        public BackupRestore()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a ChildWindow closes it; the OK and Cancel buttons only
            // close the window and start no work.
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns true only when the space request succeeds and the worker has been started. False
        /// means nothing was copied: either space was refused, or preparing threw and the error was
        /// already shown. This method does not call Show, unlike the isolated-storage import and
        /// export.
        /// </summary>
        public bool Backup()
        {
            var result = false;
            try
            {
                // The size is the main storage's settings file plus every session file, measured
                // from the storage root.
                var toSave = DataSize(Storage.MainStorage, "");
                if (Storage.BackupStorage.RequestFreeSpace(toSave))
                {
                    Title = Resources.ResStrings.Backup_Title;
                    progressBar1.Minimum = 0;
                    // The bar counts one step per session file, and the settings file copy is not
                    // counted. For example, 4 session files give Maximum 4, and the bar reaches 4
                    // after the fourth ReportProgress.
                    progressBar1.Maximum = Storage.MainStorage.GetFileNames(AppSettings.DirPracticeSessions).Count();
                    progressBar1.Value = 0;
                    var backupWorker = new BackgroundWorker();
                    backupWorker.WorkerReportsProgress = true;
                    backupWorker.DoWork += new DoWorkEventHandler(backupWorker_DoWork);
                    backupWorker.ProgressChanged += new ProgressChangedEventHandler(backupWorker_ProgressChanged);
                    backupWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backupWorker_RunWorkerCompleted);
                    backupWorker.RunWorkerAsync();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            return result;
        }

        void backupWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage argument is ignored; the bar moves one step per reported file, so
            // Value runs from 0 up to Maximum.
            progressBar1.Value += 1;
        }

        void backupWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork catches every exception and stores it, so e.Error stays null and reading
            // e.Result does not rethrow; Result is either null or the captured exception.
            if (e.Result != null)
                MessageBox.Show(((Exception)e.Result).Message);
            DialogResult = true;
            OnDone(new BackupRestoreArgs(BackupRestoreMessage.Backup, e.Result == null));
        }

        void backupWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bwAsync = (BackgroundWorker)sender;
            // Counts copied session files; each new value is passed to ReportProgress, whose
            // handler only adds one.
            int count = 0;
            // On the background thread, failures are not thrown but stored as the result; the
            // completed handler on the UI thread shows the message, still closes the dialog and
            // raises Done with success set to false.
            e.Result = null;
            try
            {
                string backupDir = "Backups";
                string directory, file;
                Storage.BackupStorage.CreateDirectory(backupDir);
                // The folder name is the current time in ticks. Restore and Delete rebuild the
                // name from the DateTime they receive, so that value must match the creation time
                // to the tick. For example, ticks 500 give a folder named 500 under Backups, with
                // the settings file inside and the sessions in its Files subfolder.
                directory = Path.Combine(backupDir, DateTime.Now.Ticks.ToString());
                Storage.BackupStorage.CreateDirectory(directory);
                var targetDir = Path.Combine(directory, "Files");
                Storage.BackupStorage.CreateDirectory(targetDir);
                // The settings file is copied first, then each session file; an exception partway
                // leaves the backup folder holding only what was copied so far.
                Storage.BackupStorage.CopyFrom(Storage.MainStorage, AppSettings.Filename, Path.Combine(directory, AppSettings.Filename));
                foreach (var filename in Storage.MainStorage.GetFileNames(AppSettings.DirPracticeSessions))
                {
                    file = Path.Combine(AppSettings.DirPracticeSessions, filename);
                    Storage.BackupStorage.CopyFrom(Storage.MainStorage, file, Path.Combine(targetDir, filename));
                    bwAsync.ReportProgress(++count);
                }
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// Returns false without doing anything when point is null, when the main storage refuses
        /// the space, or when preparing throws; in the last case the error is shown. The same
        /// ticks-named folder as Backup is used.
        /// </summary>
        public bool Restore(DateTime? point)
        {
            var result = false;
            try
            {
                if (point != null)
                {
                    string directory = Path.Combine("Backups", ((DateTime)point).Ticks.ToString());
                    string file = Path.Combine(directory, "Files");
                    // Measures the backup's settings file and its Files subfolder; that total is
                    // what the main storage is asked to hold.
                    var toSave = DataSize(Storage.BackupStorage, directory, "Files");
                    if (Storage.MainStorage.RequestTotalSpace(toSave))
                    {
                        Title = Resources.ResStrings.Restore_Title;
                        progressBar1.Minimum = 0;
                        // The bar range is the number of session files in the backup, not in the
                        // main storage.
                        progressBar1.Maximum = Storage.BackupStorage.GetFileNames(file).Count();
                        progressBar1.Value = 0;
                        var restoreWorker = new BackgroundWorker();
                        restoreWorker.WorkerReportsProgress = true;
                        restoreWorker.DoWork += new DoWorkEventHandler(restoreWorker_DoWork);
                        restoreWorker.ProgressChanged += new ProgressChangedEventHandler(restoreWorker_ProgressChanged);
                        restoreWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(restoreWorker_RunWorkerCompleted);
                        // The nullable point is passed as the worker argument and cast back inside
                        // DoWork.
                        restoreWorker.RunWorkerAsync(point);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            return result;
        }

        void restoreWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Shows the captured exception; the window still closes, and Done reports success only
            // when no exception was stored.
            if (e.Result != null)
                MessageBox.Show(((Exception)e.Result).Message);
            DialogResult = true;
            OnDone(new BackupRestoreArgs(BackupRestoreMessage.Restore, e.Result == null));
        }

        void restoreWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value += 1;
        }

        void restoreWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bwAsync = (BackgroundWorker)sender;
            int count = 0;
            e.Result = null;
            try
            {
                // The cast to DateTime cannot fail here, since Restore only starts the worker when
                // point is not null.
                DateTime? toRestore = (DateTime?)e.Argument;
                string dir = Path.Combine("Backups", ((DateTime)toRestore).Ticks.ToString());
                string file = Path.Combine(dir, "Files");

                // The current settings file and session folder are removed before anything is
                // copied. An exception later in this block leaves the main storage with only the
                // sessions copied so far and no settings file, because that file is restored in
                // the last step.
                Storage.MainStorage.DeleteFile(AppSettings.Filename);
                Storage.MainStorage.DeleteDirectory(AppSettings.DirPracticeSessions);
                // The folder is recreated empty so the copies below have a target.
                Storage.MainStorage.CreateDirectory(AppSettings.DirPracticeSessions);
                foreach (var filename in Storage.BackupStorage.GetFileNames(file))
                {
                    Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(file, filename), Path.Combine(AppSettings.DirPracticeSessions, filename));
                    bwAsync.ReportProgress(++count);
                }
                // The settings file is restored last, after all session files.
                Storage.MainStorage.CopyFrom(Storage.BackupStorage, Path.Combine(dir, AppSettings.Filename), AppSettings.Filename);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// Unlike Backup and Restore, no space is requested; this returns false only when point is
        /// null or preparing throws.
        /// </summary>
        public bool Delete(DateTime? point)
        {
            var result = false;
            try
            {
                if (point != null)
                {
                    string dir = Path.Combine("Backups", ((DateTime)point).Ticks.ToString());
                    string file = Path.Combine(dir, "Files");

                    Title = Resources.ResStrings.Delete_Title;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = Storage.BackupStorage.GetFileNames(file).Count();
                    progressBar1.Value = 0;
                    var deleteWorker = new BackgroundWorker();
                    deleteWorker.WorkerReportsProgress = true;
                    deleteWorker.DoWork += new DoWorkEventHandler(deleteWorker_DoWork);
                    deleteWorker.ProgressChanged += new ProgressChangedEventHandler(deleteWorker_ProgressChanged);
                    deleteWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deleteWorker_RunWorkerCompleted);
                    deleteWorker.RunWorkerAsync(point);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
            return result;
        }

        void deleteWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value += 1;
        }

        void deleteWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed deletion still closes the window and raises Done with success false.
            if (e.Result != null)
                MessageBox.Show(((Exception)e.Result).Message);
            DialogResult = true;
            // Done carries the Delete kind; success is true only when every file and the folder
            // were removed without an exception.
            OnDone(new BackupRestoreArgs(BackupRestoreMessage.Delete, e.Result == null));
        }

        void deleteWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bwAsync = (BackgroundWorker)sender;
            int count = 0;
            e.Result = null;
            try
            {
                DateTime? toDelete = (DateTime?)e.Argument;
                string dir = Path.Combine("Backups", ((DateTime)toDelete).Ticks.ToString());
                string file = Path.Combine(dir, "Files");

                // Session files are deleted one at a time so each can advance the bar, and then
                // the backup folder itself is removed.
                foreach (var filename in Storage.BackupStorage.GetFileNames(file))
                {
                    Storage.BackupStorage.DeleteFile(Path.Combine(file, filename));
                    bwAsync.ReportProgress(++count);
                }

                Storage.BackupStorage.DeleteDirectory(dir);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// Import Isolated Storage into Local Storage
        /// </summary>
        public void ImportIsolatedStorage()
        {
            try
            {
                // Data is copied from the local storage into the isolated storage: the local data
                // is measured, and the isolated storage is asked for that total.
                var toSave = DataSize(StorageSystemLocal.Instance, "");
                if (StorageSystemIsolated.Instance.RequestTotalSpace(toSave))
                {
                    Title = Resources.ResStrings.ImportIsolated_Title;
                    progressBar1.Minimum = 0;
                    // The bar range is the number of local session files.
                    progressBar1.Maximum = StorageSystemLocal.Instance.GetFileNames(AppSettings.DirPracticeSessions).Count();
                    progressBar1.Value = 0;
                    var importIsolatedWorker = new BackgroundWorker();
                    importIsolatedWorker.WorkerReportsProgress = true;
                    importIsolatedWorker.DoWork += new DoWorkEventHandler(importIsolatedWorker_DoWork);
                    importIsolatedWorker.ProgressChanged += new ProgressChangedEventHandler(importIsolatedWorker_ProgressChanged);
                    importIsolatedWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(importIsolatedWorker_RunWorkerCompleted);
                    importIsolatedWorker.RunWorkerAsync();
                    // Unlike Backup, Restore and Delete, this method shows the window itself after
                    // starting the worker and returns nothing. A refused request or a preparation
                    // error leaves the window hidden.
                    Show();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        void importIsolatedWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value += 1;
        }

        void importIsolatedWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
                MessageBox.Show(((Exception)e.Result).Message);
            DialogResult = true;
            // Done carries the ImportIsolated kind with success true only when the whole copy ran
            // without an exception.
            OnDone(new BackupRestoreArgs(BackupRestoreMessage.ImportIsolated, e.Result == null));
        }

        void importIsolatedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bwAsync = (BackgroundWorker)sender;
            int count = 0;
            e.Result = null;
            try
            {
                StorageSystem srcStorage = StorageSystemLocal.Instance;
                StorageSystem dstStorage = StorageSystemIsolated.Instance;

                // The destination's settings file and session folder are removed first, even when
                // the source has no session folder. The folder is only recreated and filled when
                // the source has one, and the settings file is copied last.
                dstStorage.DeleteFile(AppSettings.Filename);
                dstStorage.DeleteDirectory(AppSettings.DirPracticeSessions);
                if (srcStorage.DirectoryExists(AppSettings.DirPracticeSessions))
                {
                    dstStorage.CreateDirectory(AppSettings.DirPracticeSessions);
                    foreach (var filename in srcStorage.GetFileNames(AppSettings.DirPracticeSessions))
                    {
                        dstStorage.CopyFrom(srcStorage, Path.Combine(AppSettings.DirPracticeSessions, filename), Path.Combine(AppSettings.DirPracticeSessions, filename));
                        bwAsync.ReportProgress(++count);
                    }
                }
                dstStorage.CopyFrom(srcStorage, AppSettings.Filename, AppSettings.Filename);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// Export Local Storage into Isolated Storage
        /// </summary>
        public void ExportIsolatedStorage()
        {
            try
            {
                // This mirrors the import in the other direction: isolated data is measured, the
                // local storage is asked for room, and the worker copies isolated into local.
                var toSave = DataSize(StorageSystemIsolated.Instance, "");
                if (StorageSystemLocal.Instance.RequestTotalSpace(toSave))
                {
                    Title = Resources.ResStrings.ExportIsolated_Title;
                    progressBar1.Minimum = 0;
                    progressBar1.Maximum = StorageSystemIsolated.Instance.GetFileNames(AppSettings.DirPracticeSessions).Count();
                    progressBar1.Value = 0;
                    var exportIsolatedWorker = new BackgroundWorker();
                    exportIsolatedWorker.WorkerReportsProgress = true;
                    exportIsolatedWorker.DoWork += new DoWorkEventHandler(exportIsolatedWorker_DoWork);
                    exportIsolatedWorker.ProgressChanged += new ProgressChangedEventHandler(exportIsolatedWorker_ProgressChanged);
                    exportIsolatedWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(exportIsolatedWorker_RunWorkerCompleted);
                    exportIsolatedWorker.RunWorkerAsync();
                    Show();
                }
            }
            catch (Exception ex)
            {
                ShowError(ex);
            }
        }

        void exportIsolatedWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar1.Value += 1;
        }

        void exportIsolatedWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
                MessageBox.Show(((Exception)e.Result).Message);
            DialogResult = true;
            // Done carries the ExportIsolated kind with success true only when the whole copy ran
            // without an exception.
            OnDone(new BackupRestoreArgs(BackupRestoreMessage.ExportIsolated, e.Result == null));
        }

        void exportIsolatedWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bwAsync = (BackgroundWorker)sender;
            int count = 0;
            e.Result = null;
            try
            {
                StorageSystem srcStorage = StorageSystemIsolated.Instance;
                StorageSystem dstStorage = StorageSystemLocal.Instance;

                // Same order as the import: clear the destination, copy sessions only if the
                // source folder exists, then copy the settings file.
                dstStorage.DeleteFile(AppSettings.Filename);
                dstStorage.DeleteDirectory(AppSettings.DirPracticeSessions);
                if (srcStorage.DirectoryExists(AppSettings.DirPracticeSessions))
                {
                    dstStorage.CreateDirectory(AppSettings.DirPracticeSessions);
                    foreach (var filename in srcStorage.GetFileNames(AppSettings.DirPracticeSessions))
                    {
                        dstStorage.CopyFrom(srcStorage, Path.Combine(AppSettings.DirPracticeSessions, filename), Path.Combine(AppSettings.DirPracticeSessions, filename));
                        bwAsync.ReportProgress(++count);
                    }
                }
                dstStorage.CopyFrom(srcStorage, AppSettings.Filename, AppSettings.Filename);
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
        }
    }
}
