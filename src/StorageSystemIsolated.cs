/*
 * Maps the StorageSystem operations onto the application's isolated store, which Store opens
 * afresh for every call. Reading a missing entry gives 0 or an empty array, and deleting one does
 * nothing, so callers need not check first. The two space requests return true at once when the
 * quota already suffices; otherwise they ask to raise it.
 */
using System.IO;
using System.IO.IsolatedStorage;

namespace UltrasoundFlashcards {
    /// <summary>
    /// The store in the application's isolated storage.
    /// </summary>
    public class StorageSystemIsolated : StorageSystem {
        public static readonly StorageSystemIsolated Instance = new StorageSystemIsolated();

        private StorageSystemIsolated() {
        }

        // The application's store, opened for each call.
        private static IsolatedStorageFile Store {
            get {
                return IsolatedStorageFile.GetUserStoreForApplication();
            }
        }

        public override long GetFileSize(string path) {
            IsolatedStorageFile store = Store;
            // A file that does not exist counts as size 0 instead of failing on open.
            if (!store.FileExists(path)) {
                return 0;
            }
            using (Stream stream = store.OpenFile(path, FileMode.Open, FileAccess.Read)) {
                return stream.Length;
            }
        }

        public override bool DirectoryExists(string path) {
            return Store.DirectoryExists(path);
        }

        public override string[] GetFileNames(string path) {
            // The "*" pattern lists every entry of the folder. The results are bare names, so
            // callers join them with path again, as DeleteDirectory does.
            return DirectoryExists(path) ? Store.GetFileNames(Path.Combine(path, "*")) : new string[0];
        }

        public override string[] GetDirectoryNames(string path) {
            return DirectoryExists(path) ? Store.GetDirectoryNames(Path.Combine(path, "*")) : new string[0];
        }

        public override void CreateDirectory(string path) {
            Store.CreateDirectory(path);
        }

        public override Stream OpenFile(string path, FileMode mode, FileAccess access) {
            return Store.OpenFile(path, mode, access);
        }

        public override void DeleteFile(string path) {
            IsolatedStorageFile store = Store;
            if (store.FileExists(path)) {
                store.DeleteFile(path);
            }
        }

        // Isolated storage deletes only empty folders, so what the folder holds goes first.
        public override void DeleteDirectory(string path) {
            if (!DirectoryExists(path)) {
                return;
            }
            foreach (string file in GetFileNames(path)) {
                DeleteFile(Path.Combine(path, file));
            }
            foreach (string directory in GetDirectoryNames(path)) {
                DeleteDirectory(Path.Combine(path, directory));
            }
            Store.DeleteDirectory(path);
        }

        public override bool RequestFreeSpace(long size) {
            IsolatedStorageFile store = Store;
            // Quota minus free space is the space in use. For example, with quota 1000, 200 free
            // and size 500, 800 is used, so the request is 1300, which leaves exactly 500 free.
            // Enough free space short-circuits with no request.
            return store.AvailableFreeSpace >= size || store.IncreaseQuotaTo(store.Quota - store.AvailableFreeSpace + size);
        }

        public override bool RequestTotalSpace(long size) {
            IsolatedStorageFile store = Store;
            // Unlike RequestFreeSpace, size here is the whole quota wanted rather than extra room.
            // It is requested as is only when the quota is below it.
            return store.Quota >= size || store.IncreaseQuotaTo(size);
        }
    }
}
