using System.ComponentModel;
using System.Xml.Linq;

namespace UltrasoundFlashcards {
    /// <summary>
    /// Base of the library's editable items: the element the item is stored in, its name and whether it
    /// has unsaved changes, with change notification.
    /// </summary>
    public abstract class EditingBase : INotifyPropertyChanged {
        private string name;
        private bool isDirty;

        /// <summary>
        /// Reads the name from the element without marking the item dirty.
        /// </summary>
        protected EditingBase(XElement storageElement) {
            StorageElement = storageElement;
            name = (string)storageElement.Attribute("Name");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public XElement StorageElement { get; private set; }

        /// <summary>
        /// A rename marks the item dirty.
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                if (name == value) {
                    return;
                }
                name = value;
                NotifyPropertyChanged("Name");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Raises a change of "IsDirty" each time the flag changes.
        /// </summary>
        public bool IsDirty {
            get {
                return isDirty;
            }
            set {
                if (isDirty == value) {
                    return;
                }
                isDirty = value;
                NotifyPropertyChanged("IsDirty");
            }
        }

        protected void NotifyPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
