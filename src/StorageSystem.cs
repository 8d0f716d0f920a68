using System.IO;

namespace UltrasoundFlashcards {
    /// <summary>
    /// A store of files and folders, addressed by paths relative to its root.
    /// </summary>
    public abstract class StorageSystem {
        /// <summary>
        /// Returns the size in bytes of the file, or 0 when there is no such file.
        /// </summary>
        public abstract long GetFileSize(string path);

        public abstract bool DirectoryExists(string path);

        /// <summary>
        /// Returns the names, without their folder, of the files in the folder; none for a missing folder.
        /// </summary>
        public abstract string[] GetFileNames(string path);

        /// <summary>
        /// Returns the names of the folders in the folder; none for a missing folder.
        /// </summary>
        public abstract string[] GetDirectoryNames(string path);

        public abstract void CreateDirectory(string path);

        public abstract Stream OpenFile(string path, FileMode mode, FileAccess access);

        /// <summary>
        /// Deletes the file, if there is one.
        /// </summary>
        public abstract void DeleteFile(string path);

        /// <summary>
        /// Deletes the folder with everything it holds, if there is one.
        /// </summary>
        public abstract void DeleteDirectory(string path);

        /// <summary>
        /// Makes room for size more bytes; false when the store cannot grow that much.
        /// </summary>
        public abstract bool RequestFreeSpace(long size);

        /// <summary>
        /// Makes the store able to hold size bytes in all; false when it cannot grow that much.
        /// </summary>
        public abstract bool RequestTotalSpace(long size);

        /// <summary>
        /// Copies a file of the source store to the target path of this one, replacing what is there.
        /// </summary>
        public void CopyFrom(StorageSystem source, string sourcePath, string targetPath) {
            using (Stream input = source.OpenFile(sourcePath, FileMode.Open, FileAccess.Read)) {
                using (Stream output = OpenFile(targetPath, FileMode.Create, FileAccess.Write)) {
                    input.CopyTo(output);
                }
            }
        }
    }
}
