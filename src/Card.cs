using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace UltrasoundFlashcards {

    /// <summary>
    /// One flashcard: its two faces, its normal-mode status and its place in the spaced schedule. A
    /// change marks it dirty, which puts it in ModifiedItemsContainer and marks its set dirty.
    /// </summary>
    public class Card: EditingBase, ISerialization {

        private string status;
        private DateTime? lastViewed;
        private DateTime? nextView;
        private double ef;
        private int iv;
        private int iteration;

        /// <summary>
        /// Reads the card's values from its element; a value the element lacks is that of a new card:
        /// "New", never viewed, EF 2.5, IV 1, first iteration.
        /// </summary>
        public Card(XElement storageElement, CardSet cardSet) : base(storageElement) {
            CardSet = cardSet;
            status = (string)storageElement.Attribute("Status") ?? "New";
            lastViewed = (DateTime?)storageElement.Attribute("LastViewed");
            nextView = (DateTime?)storageElement.Attribute("NextView");
            ef = (double?)storageElement.Attribute("EF") ?? 2.5;
            iv = (int?)storageElement.Attribute("IV") ?? 1;
            iteration = (int?)storageElement.Attribute("Iteration") ?? 1;
            FrontFace = new CardFace(FaceElement("Front"));
            BackFace = new CardFace(FaceElement("Back"));
            PropertyChanged += OnPropertyChanged;
        }

        public CardSet CardSet { get; private set; }

        public CardFace FrontFace { get; private set; }

        public CardFace BackFace { get; private set; }

        /// <summary>
        /// The normal-mode status: "New", "Missed" or "Correct".
        /// </summary>
        public string Status {
            get { return status; }
            set { Change(ref status, value, "Status"); }
        }

        public DateTime? LastViewed {
            get { return lastViewed; }
            set { Change(ref lastViewed, value, "LastViewed"); }
        }

        public DateTime? NextView {
            get { return nextView; }
            set { Change(ref nextView, value, "NextView"); }
        }

        /// <summary>
        /// The ease factor of the spaced schedule.
        /// </summary>
        public double EF {
            get { return ef; }
            set { Change(ref ef, value, "EF"); }
        }

        /// <summary>
        /// The interval of the spaced schedule, in days.
        /// </summary>
        public int IV {
            get { return iv; }
            set { Change(ref iv, value, "IV"); }
        }

        public int Iteration {
            get { return iteration; }
            set { Change(ref iteration, value, "Iteration"); }
        }

        /// <summary>
        /// The card's place in the spaced schedule, as the study counters count it: a new card, one
        /// missed today (last viewed and next due both today), one due for review, or a correct one
        /// that is not due yet.
        /// </summary>
        public string SpacedStatus {
            get {
                if (LastViewed == null || NextView == null) {
                    return "New card";
                }
                if (LastViewed.Value.Date == DateTime.Now.Date && NextView.Value.Date == DateTime.Now.Date) {
                    return "Missed today";
                }
                if (NextView.Value.Date <= DateTime.Now.Date) {
                    return "Due for review";
                }
                return "Correct";
            }
        }

        /// <summary>
        /// Detaches the card's element and clears IsDirty, which takes the card out of
        /// ModifiedItemsContainer; the set, whose element changed, is marked dirty.
        /// </summary>
        public void Remove() {
            StorageElement.Remove();
            IsDirty = false;
            CardSet.IsDirty = true;
        }

        /// <summary>
        /// Places the card's element among the Card elements of parent so that it becomes the one at
        /// index: after the one before that index when after is set, else before the one at it.
        /// </summary>
        internal void InsertStorageElement(XElement parent, int index, bool after) {
            if (StorageElement.Parent != null) {
                StorageElement.Remove();
            }
            var siblings = parent.Elements("Card").ToList();
            if (after && index > 0) {
                siblings[index - 1].AddAfterSelf(StorageElement);
            } else if (index < siblings.Count) {
                siblings[index].AddBeforeSelf(StorageElement);
            } else {
                parent.Add(StorageElement);
            }
        }

        public void Save() {
            StorageElement.SetAttributeValue("Status", Status);
            StorageElement.SetAttributeValue("LastViewed", LastViewed);
            StorageElement.SetAttributeValue("NextView", NextView);
            StorageElement.SetAttributeValue("EF", EF);
            StorageElement.SetAttributeValue("IV", IV);
            StorageElement.SetAttributeValue("Iteration", Iteration);
        }

        // Returns the element of the named face, adding an empty one to a card that has none.
        private XElement FaceElement(string name) {
            XElement face = StorageElement.Element(name);
            if (face == null) {
                face = new XElement(name);
                StorageElement.Add(face);
            }
            return face;
        }

        // Sets a value; a change is announced and marks the card dirty.
        private void Change<T>(ref T field, T value, string propertyName) {
            if (Equals(field, value)) {
                return;
            }
            field = value;
            NotifyPropertyChanged(propertyName);
            IsDirty = true;
        }

        /// <summary>
        /// When IsDirty changes, keeps the card's membership in ModifiedItemsContainer in step; a dirty
        /// card marks its set dirty.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName != "IsDirty") {
                return;
            }
            if (IsDirty) {
                if (!ModifiedItemsContainer.Items.Contains(this)) {
                    ModifiedItemsContainer.Items.Add(this);
                }
                CardSet.IsDirty = true;
            } else {
                ModifiedItemsContainer.Items.Remove(this);
            }
        }

    }

}
