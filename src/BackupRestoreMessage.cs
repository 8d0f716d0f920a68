namespace UltrasoundFlashcards
{
    /// <summary>
    /// The operations of the BackupRestore dialog.
    /// </summary>
    public enum BackupRestoreMessage
    {
        Backup,
        Restore,
        Delete,
        ImportIsolated,
        ExportIsolated,
    }
}
