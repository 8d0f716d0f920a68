using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UltrasoundFlashcards {
    /// <summary>
    /// Holds the card library, read from the main store, and names the stores it is kept and backed up
    /// in.
    /// </summary>
    public static class Storage {
        // The library document, as read from AppSettings.Filename.
        private static XDocument document;

        /// <summary>
        /// The store the library lives in: a folder in the user's documents.
        /// </summary>
        public static StorageSystem MainStorage {
            get {
                return StorageSystemLocal.Instance;
            }
        }

        /// <summary>
        /// The store backups are kept in: the application's isolated storage.
        /// </summary>
        public static StorageSystem BackupStorage {
            get {
                return StorageSystemIsolated.Instance;
            }
        }

        /// <summary>
        /// Whether the library document has changes that Save has not written yet.
        /// </summary>
        public static bool IsDirty { get; set; }

        /// <summary>
        /// The library's card groups, in document order.
        /// </summary>
        public static List<CardGroup> CardGroups { get; private set; }

        /// <summary>
        /// Reads the library from the main store, or starts an empty one where there is no file yet.
        /// Changes not saved to the library read before are dropped with it.
        /// </summary>
        public static void Load() {
            if (MainStorage.GetFileSize(AppSettings.Filename) > 0) {
                using (Stream stream = MainStorage.OpenFile(AppSettings.Filename, FileMode.Open, FileAccess.Read)) {
                    document = XDocument.Load(stream);
                }
            } else {
                document = new XDocument(new XElement("Library"));
            }
            CardGroups = document.Root.Elements("CardGroup").Select(element => new CardGroup(element)).ToList();
            ModifiedItemsContainer.Items.Clear();
            IsDirty = false;
        }

        /// <summary>
        /// Writes the library document back to the main store.
        /// </summary>
        public static void Save() {
            using (Stream stream = MainStorage.OpenFile(AppSettings.Filename, FileMode.Create, FileAccess.Write)) {
                document.Save(stream);
            }
            IsDirty = false;
        }

        /// <summary>
        /// Adds a card to the collection for each Card element of the set's element, in order.
        /// </summary>
        public static void LoadCards(XElement cardSetElement, CardSet cardSet, ObservableCollection<Card> cards) {
            foreach (XElement element in cardSetElement.Elements("Card")) {
                cards.Add(new Card(element, cardSet));
            }
        }

        /// <summary>
        /// Opens a data file that a card names, from the practice-session folder of the main store.
        /// </summary>
        public static Stream OpenDataFileForReading(string name) {
            return MainStorage.OpenFile(Path.Combine(AppSettings.DirPracticeSessions, name), FileMode.Open, FileAccess.Read);
        }
    }
}
