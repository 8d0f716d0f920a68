/*
 * Maps the StorageSystem operations onto plain files under Root, turning every relative path into
 * a full one through FullPath. Like the isolated store, it gives 0 or an empty array for missing
 * entries and ignores deletes of them, while both space requests always succeed. Instance is the
 * only object, because the constructor is private.
 */
using System;
using System.IO;
using System.Linq;

namespace UltrasoundFlashcards {
    /// <summary>
    /// The store in a folder of the user's documents, which elevated trust gives access to.
    /// </summary>
    public class StorageSystemLocal : StorageSystem {
        public static readonly StorageSystemLocal Instance = new StorageSystemLocal();

        private StorageSystemLocal() {
        }

        // The store's folder, found anew on each call so that it follows the user's documents folder.
        private static string Root {
            get {
                // DoNotVerify returns the path even when the folder does not exist yet.
                string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
                return Path.Combine(documents, "UltrasoundFlashcards");
            }
        }

        private static string FullPath(string path) {
            return Path.Combine(Root, path);
        }

        public override long GetFileSize(string path) {
            FileInfo file = new FileInfo(FullPath(path));
            return file.Exists ? file.Length : 0;
        }

        public override bool DirectoryExists(string path) {
            return Directory.Exists(FullPath(path));
        }

        public override string[] GetFileNames(string path) {
            // Directory.GetFiles gives full paths. Path.GetFileName cuts them to bare names, which
            // matches what the isolated store returns.
            return DirectoryExists(path) ? Directory.GetFiles(FullPath(path)).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public override string[] GetDirectoryNames(string path) {
            return DirectoryExists(path) ? Directory.GetDirectories(FullPath(path)).Select(Path.GetFileName).ToArray() : new string[0];
        }

        public override void CreateDirectory(string path) {
            Directory.CreateDirectory(FullPath(path));
        }

        public override Stream OpenFile(string path, FileMode mode, FileAccess access) {
            // Only Root is created here. A first write works for a top-level file, but a file in a
            // subfolder still needs CreateDirectory first.
            Directory.CreateDirectory(Root);
            return File.Open(FullPath(path), mode, access);
        }

        public override void DeleteFile(string path) {
            if (File.Exists(FullPath(path))) {
                File.Delete(FullPath(path));
            }
        }

        public override void DeleteDirectory(string path) {
            if (DirectoryExists(path)) {
                // The recursive flag removes all contents in one call, which the isolated store
                // must do entry by entry.
                Directory.Delete(FullPath(path), true);
            }
        }

        // The user's documents have no quota to raise.
        public override bool RequestFreeSpace(long size) {
            return true;
        }

        public override bool RequestTotalSpace(long size) {
            return true;
        }
    }
}
