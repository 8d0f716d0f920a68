using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Lists the library's card groups, each followed by its card sets with a box to pick the set for
    /// study. A group with unsaved changes is marked with an asterisk.
    /// </summary>
    public partial class StorageBrowser : UserControl
    {
        public StorageBrowser()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sets picked for study, in library order.
        /// </summary>
        public List<CardSet> SelectedCardSets
        {
            get { return LayoutRoot.Children.OfType<CheckBox>().Where(box => box.IsChecked == true).Select(box => (CardSet)box.Tag).ToList(); }
        }

        /// <summary>
        /// Lists the groups and sets of the library as Storage holds it now.
        /// </summary>
        public void Refresh()
        {
            LayoutRoot.Children.Clear();
            foreach (CardGroup cardGroup in Storage.CardGroups)
            {
                TextBlock header = new TextBlock();
                ShowGroup(header, cardGroup);
                cardGroup.PropertyChanged += (sender, e) => ShowGroup(header, cardGroup);
                LayoutRoot.Children.Add(header);
                foreach (CardSet cardSet in cardGroup.CardSets)
                {
                    LayoutRoot.Children.Add(new CheckBox { Content = cardSet.Name, Tag = cardSet, Margin = new Thickness(12, 0, 0, 0) });
                }
            }
        }

        /// <summary>
        /// Clears every group's IsDirty, and with it the marks, once the library has been saved.
        /// </summary>
        public void ClearDirtyCardGroups()
        {
            foreach (CardGroup cardGroup in Storage.CardGroups)
            {
                cardGroup.IsDirty = false;
            }
        }

        private static void ShowGroup(TextBlock header, CardGroup cardGroup)
        {
            header.Text = cardGroup.IsDirty ? cardGroup.Name + " *" : cardGroup.Name;
        }
    }
}
