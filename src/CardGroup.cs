/*
 * Wraps one group element of the card XML. The constructor builds a CardSet for each CardSet child
 * element, passing this group along, and then follows its own IsDirty, so the group stays in
 * ModifiedItemsContainer exactly while it is dirty. Save writes only the group's Name back into
 * its element.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace UltrasoundFlashcards {

    public class CardGroup: EditingBase, ISerialization {

        public CardGroup(XElement storageElement) : base(storageElement) {
            CardSets = storageElement.Elements("CardSet").Select(element => new CardSet(element, this)).ToList();
            // This is attached only after CardSets is assigned, because the handler walks that
            // list when IsDirty clears.
            PropertyChanged += OnPropertyChanged;
        }

        public List<CardSet> CardSets { get; private set; }

        /// <summary>
        /// When IsDirty changes, keeps the group's membership in ModifiedItemsContainer in step; clearing
        /// it also clears every set, and through them their cards.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName != "IsDirty") {
                return;
            }
            if (IsDirty) {
                if (!ModifiedItemsContainer.Items.Contains(this)) {
                    ModifiedItemsContainer.Items.Add(this);
                }
            } else {
                ModifiedItemsContainer.Items.Remove(this);
                foreach (CardSet cardSet in CardSets) {
                    cardSet.IsDirty = false;
                }
            }
        }

        public void Save() {
            StorageElement.SetAttributeValue("Name", Name);
        }

    }

}
