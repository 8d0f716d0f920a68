/*
 * Checks how the library file loads into groups, sets and cards. It also checks that edits keep
 * each set's XML element and card list in step and mark items dirty in ModifiedItemsContainer.
 * Finally it checks that saving writes the changes back and clears the marks. Reloading after a
 * save uses Start with keepFiles, so the saved file is read again.
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Silverlight;
using Xunit;

namespace UltrasoundFlashcards.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void TheBrowserListsTheGroupsAndSetsOfTheLibraryFile()
        {
            App app = Harness.Start(Harness.Standard);
            // Children alternate between group headers (TextBlock) and set check boxes, in file
            // order.
            string[] shown = app.MainContent.StorageBrowser.LayoutRoot.Children
                .Select(item => item is TextBlock ? ((TextBlock)item).Text : (string)((CheckBox)item).Content).ToArray();
            Assert.Equal(new[] { "Abdomen", "Liver", "Kidney", "Heart", "Valves" }, shown);
        }

        [Fact]
        public void WithNoLibraryFileTheLibraryIsEmpty()
        {
            App app = Harness.Start();
            Assert.Empty(Storage.CardGroups);
            Assert.Empty(app.MainContent.StorageBrowser.LayoutRoot.Children);
        }

        [Fact]
        public void CardSetEditsKeepTheXmlAndTheCardsInOneOrderAndTrackChanges()
        {
            Harness.Start(Harness.Standard);
            CardGroup group = Storage.CardGroups[0];
            CardSet liver = group.CardSets[0];
            Assert.Equal(new[] { "Liver A", "Liver B", "Liver C" }, liver.Cards.Select(Front));
            Assert.Empty(ModifiedItemsContainer.Items);

            // AddCard appends a card with status New and no next-view date.
            Card added = liver.AddCard();
            Assert.Equal("New", added.Status);
            Assert.Null(added.NextView);
            Card first = new Card(new XElement("Card"), liver);
            // Worked order: [A, B, C, added] becomes [first, A, B, C, added] after inserting at 0.
            // Inserting at 2 gives [first, A, third, B, C, added]. Removing Cards[1], which is A,
            // leaves [first, third, B, C, added].
            liver.Insert(first, 0);
            Card third = new Card(new XElement("Card"), liver);
            liver.Insert(third, 2, true);
            liver.RemoveCard(liver.Cards[1]);
            // The set's Card child elements must stay in the same order as Cards.
            Assert.Equal(liver.Cards.Select(card => card.StorageElement), liver.StorageElement.Elements("Card"));
            Assert.Equal(new[] { first, third }, liver.Cards.Take(2));
            Assert.Equal(new[] { "Liver B", "Liver C" }, liver.Cards.Skip(2).Take(2).Select(Front));
            Assert.Same(added, liver.Cards[4]);
            Assert.True(liver.IsDirty);
            Assert.True(group.IsDirty);
            Assert.Contains(liver, ModifiedItemsContainer.Items);

            // Changing a card's EF marks the card itself as modified.
            added.EF = 2.1;
            Assert.Contains(added, ModifiedItemsContainer.Items);
            // Clearing the group's flag clears it down through its sets and cards and empties the
            // container.
            group.IsDirty = false;
            Assert.False(liver.IsDirty);
            Assert.False(added.IsDirty);
            Assert.Empty(ModifiedItemsContainer.Items);

            liver.Name = "Hepatic";
            Assert.True(liver.IsDirty);
            // Removing a set detaches its XML element and takes it out of the container even
            // though it was dirty.
            liver.OnRemove();
            Assert.Null(liver.StorageElement.Parent);
            Assert.DoesNotContain(liver, ModifiedItemsContainer.Items);
        }

        [Fact]
        public void SavingWritesTheChangedValuesAndClearsTheMarks()
        {
            App app = Harness.Start(Harness.Standard);
            CardSet kidney = Storage.CardGroups[0].CardSets[1];
            Card card = kidney.Cards[0];
            // The edits run on the UI thread so that the browser updates.
            Plugin.Do(delegate
            {
                card.Status = "Missed";
                card.EF = 1.96;
                card.Iteration = 3;
                kidney.Name = "Renal";
            });
            TextBlock header = (TextBlock)app.MainContent.StorageBrowser.LayoutRoot.Children[0];
            // A dirty group shows " *" after its name in the browser header.
            Assert.Equal("Abdomen *", header.Text);

            Plugin.Do(() => app.Save(false));
            Assert.Empty(ModifiedItemsContainer.Items);
            Assert.Equal("Abdomen", header.Text);

            // Restart without clearing files so that the saved library is loaded.
            Harness.Start(keepFiles: true);
            kidney = Storage.CardGroups[0].CardSets[1];
            Assert.Equal("Renal", kidney.Name);
            Assert.Equal("Missed", kidney.Cards[0].Status);
            Assert.Equal(1.96, kidney.Cards[0].EF);
            Assert.Equal(3, kidney.Cards[0].Iteration);
        }

        [Fact]
        public void TheSaveButtonAsksAndSaves()
        {
            App app = Harness.Start(Harness.Standard);
            Plugin.Do(() => Storage.CardGroups[1].CardSets[0].Cards[0].Status = "Correct");
            Input.Click(app.MainContent.SaveButton);
            // The question prints as a message box line, and afterwards the file holds the new
            // status.
            Assert.Contains("[MessageBox] Save Changes: Do you want to save your changes?", Harness.Printed);
            Assert.Contains("Status=\"Correct\"", File.ReadAllText(Path.Combine(Harness.LibraryFolder, AppSettings.Filename)));
        }

        private static string Front(Card card)
        {
            // The front face's canvas holds the card's text box as its first child.
            return Harness.Text((RichTextBox)card.FrontFace.GetCanvas().Children[0]);
        }
    }
}
