/*
 * Shows either the library, with its commands and settings, or a running study. The constructor
 * reloads the settings, loads the library from Storage, fills the StorageBrowser and lists the
 * backups. The Study button builds a PlayControl from the checked card sets, and its end button
 * stops it and drops it. Each backup, restore, delete, import or export command makes a new
 * BackupRestore dialog and listens to its Done event. A restore or delete dialog is shown only
 * when its call returns true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// The main screen: the library with the commands and settings beside it, or the study screen while
    /// a study runs.
    /// </summary>
    public partial class MainContent : UserControl
    {
        // The folder of the backup store that holds one folder per backup.
        private const string BackupsFolder = "Backups";
        private bool isPlaying;

        public MainContent()
        {
            Settings.Instance.Reload();
            InitializeComponent();
            // The box stands for spaced mode, the opposite of PlayMode, where true means normal
            // mode. Setting IsChecked from code raises no Click, so the handlers below don't save
            // anything here.
            SpacedModeCheckBox.IsChecked = !Settings.Instance.PlayMode;
            AutoPromptCheckBox.IsChecked = Settings.Instance.AutoPrompt;
            // Storage must load before Refresh, because Refresh builds its list from
            // Storage.CardGroups.
            Storage.Load();
            StorageBrowser.Refresh();
            RefreshBackups();
        }

        /// <summary>
        /// Whether a study runs; the study screen then takes the place of the library.
        /// </summary>
        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                isPlaying = value;
                HomePanel.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                PlayContainer.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // Lists the backups, newest first; each folder is named by the ticks of the moment it was taken.
        private void RefreshBackups()
        {
            BackupList.Items.Clear();
            // Sorting the parsed ticks in descending order puts the newest backup first. A missing
            // Backups folder gives no names, so the list stays empty.
            foreach (long ticks in Storage.BackupStorage.GetDirectoryNames(BackupsFolder).Select(long.Parse).OrderByDescending(ticks => ticks))
            {
                BackupList.Items.Add(new DateTime(ticks));
            }
        }

        private void StudyButton_Click(object sender, RoutedEventArgs e)
        {
            PlayControl playControl = new PlayControl();
            // Hooking the end button here is what brings the library back when the study ends.
            playControl.BtnEndPlay.Click += BtnEndPlay_Click;
            PlayContainer.Content = playControl;
            // Only checked sets are passed, in library order; with none checked the list is empty.
            playControl.SetCardSets(StorageBrowser.SelectedCardSets);
            IsPlaying = true;
        }

        private void BtnEndPlay_Click(object sender, RoutedEventArgs e)
        {
            ((PlayControl)PlayContainer.Content).StopTimers();
            PlayContainer.Content = null;
            IsPlaying = false;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Save();
        }

        private void SpacedModeCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked box sets PlayMode to true, and the setting is saved at once.
            Settings.Instance.PlayMode = SpacedModeCheckBox.IsChecked != true;
            Settings.Instance.Save();
        }

        private void AutoPromptCheckBox_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.AutoPrompt = AutoPromptCheckBox.IsChecked == true;
            Settings.Instance.Save();
        }

        private void BackupButton_Click(object sender, RoutedEventArgs e)
        {
            BackupRestore dialog = CreateBackupRestore();
            if (dialog.Backup())
            {
                dialog.Show();
            }
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            BackupRestore dialog = CreateBackupRestore();
            // With no backup selected, SelectedItem is null and the cast gives null, which is what
            // Restore receives.
            if (dialog.Restore(BackupList.SelectedItem as DateTime?))
            {
                dialog.Show();
            }
        }

        private void DeleteBackupButton_Click(object sender, RoutedEventArgs e)
        {
            BackupRestore dialog = CreateBackupRestore();
            if (dialog.Delete(BackupList.SelectedItem as DateTime?))
            {
                dialog.Show();
            }
        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            CreateBackupRestore().ImportIsolatedStorage();
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            CreateBackupRestore().ExportIsolatedStorage();
        }

        private BackupRestore CreateBackupRestore()
        {
            // Each command gets a fresh dialog, so each Done handler is attached to only one
            // operation.
            BackupRestore dialog = new BackupRestore();
            dialog.Done += BackupRestore_Done;
            return dialog;
        }

        // A restore or an export rewrites the main store, so the library is read again.
        private void BackupRestore_Done(object sender, BackupRestoreArgs e)
        {
            if (e.Message == BackupRestoreMessage.Restore || e.Message == BackupRestoreMessage.ExportIsolated)
            {
                Storage.Load();
                StorageBrowser.Refresh();
            }
            RefreshBackups();
        }
    }
}
