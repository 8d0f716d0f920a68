/*
 * Keeps a named set of cards stored under one XML element and loads its cards from storage the
 * first time Cards is read. Adding, inserting and removing cards change both the XML and the
 * observable list. A change to IsDirty adds or removes the set in the shared
 * ModifiedItemsContainer list and, when set, also marks the owning CardGroup dirty. Setting
 * IsLoaded to false clears face thumbnails, and Save writes back only the name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Linq;

namespace UltrasoundFlashcards {

    public class CardSet: EditingBase, ISerialization {

        private bool cardsLoaded;
        private bool isLoaded = false;
        private ReadOnlyObservableCollection<Card> readOnlyCards;
        private ObservableCollection<Card> cards;
        private CardGroup cardGroup;

        public CardSet(XElement storageElement, CardGroup cardGroup) : base(storageElement) {
            CardGroup = cardGroup;
            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Setting dirty adds this set to the modified list once; clearing it takes the set out
            // and clears every loaded card, so no card stays dirty under a clean set.
            if (e.PropertyName == "IsDirty") {
                if (IsDirty) {
                    if (!ModifiedItemsContainer.Items.Contains(this)) {
                        ModifiedItemsContainer.Items.Add(this);
                    }
                    this.CardGroup.IsDirty = true;
                } else {
                    if (ModifiedItemsContainer.Items.Contains(this)) {
                        ModifiedItemsContainer.Items.Remove(this);
                    }
                    // cards stays null until Cards is first read, so there are no loaded cards to
                    // reset.
                    if (cards != null) {
                        foreach (Card card in cards) {
                            card.IsDirty = false;
                        }
                    }
                }
            }
        }

        public CardGroup CardGroup {
            get {
                return cardGroup;
            }
            private set {
                cardGroup = value;
            }
        }

        public bool IsLoaded {
            get {
                return isLoaded;
            }
            set {
                if (isLoaded == value) {
                    return;
                }
                isLoaded = value;
                NotifyPropertyChanged("IsLoaded");
                // Only the change to unloaded clears thumbnails, on both faces of each card.
                if (IsLoaded) {
                    return;
                }
                foreach (Card card in cards) {
                    card.FrontFace.Thumbnail = null;
                    card.BackFace.Thumbnail = null;
                }
            }
        }

        public ReadOnlyObservableCollection<Card> Cards {
            get {
                // The first read creates the list, wraps it read-only and fills it from storage;
                // later reads return the same wrapper, so callers see later edits through it.
                if (!cardsLoaded) {
                    cards = new ObservableCollection<Card>();
                    readOnlyCards = new ReadOnlyObservableCollection<Card>(cards);
                    Storage.LoadCards(StorageElement, this, cards);
                    cardsLoaded = true;
                }
                return readOnlyCards;
            }
        }

        public void RemoveCard(Card card) {
            card.Remove();
            cards.Remove(card);
        }

        public void OnRemove() {
            // Detaching the element drops the set from the stored document; clearing IsDirty then
            // takes it out of the modified list.
            StorageElement.Remove();
            IsDirty = false;
        }

        public void Save() {
            StorageElement.SetAttributeValue("Name", Name);
        }

        public Card AddCard() {
            // The new element is appended, so the card comes last both in storage and in the list.
            XElement cardElement = new XElement("Card");
            StorageElement.Add(cardElement);
            var card = new Card(cardElement, this);
            cards.Add(card);
            IsDirty = true;
            return card;
        }

        internal void Insert(Card card, int targetIndex, bool after = false) {
            // The XML move and the list insert use the same targetIndex, which keeps storage order
            // and list order aligned.
            card.InsertStorageElement(StorageElement, targetIndex, after);
            cards.Insert(targetIndex, card);
            IsDirty = true;
        }

    }

}
