using System;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Tells the listeners of BackupRestore.Done which operation finished and whether it succeeded.
    /// </summary>
    public class BackupRestoreArgs : EventArgs
    {
        public BackupRestoreArgs(BackupRestoreMessage message, bool success)
        {
            Message = message;
            Success = success;
        }

        public BackupRestoreMessage Message { get; private set; }

        public bool Success { get; private set; }
    }
}
