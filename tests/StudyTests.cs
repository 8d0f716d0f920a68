/*
 * Drives study sessions through PlayControl. In normal mode grades move cards between the New,
 * Missed and Correct filters, and in spaced mode cards are scheduled by EF, interval and
 * iteration. The navigation, flip, auto-advance and auto-prompt controls are covered too. Each
 * test builds a small library, studies chosen sets and reads the counters and card text the
 * control shows. Expected values are traced from the grades given, so the order of clicks matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Silverlight;
using Xunit;

namespace UltrasoundFlashcards.Tests
{
    public class StudyTests
    {
        /// <summary>
        /// Name of the filter chosen in the selection combo box.
        /// </summary>
        private static string Selected(PlayControl play)
        {
            return (string)((ComboBoxItem)play.cbPlaySelection.SelectedItem).Content;
        }

        /// <summary>
        /// New, missed and correct counts separated by spaces, as in "3 0 0".
        /// </summary>
        private static string Counters(PlayControl play)
        {
            return string.Join(" ", play.txtNew.Text, play.txtMissed.Text, play.txtCorrect.Text);
        }

        [Fact]
        public void NormalModeGradesMoveCardsBetweenTheFilters()
        {
            App app = Harness.Start(Harness.Standard);
            PlayControl play = Harness.Study(app, "Liver");
            Assert.True(app.MainContent.IsPlaying);
            Assert.Equal(Visibility.Collapsed, play.spSpacedButtons.Visibility);
            Assert.Equal("New cards", Selected(play));
            // All three Liver cards are ungraded, so all count as new.
            Assert.Equal("3 0 0", Counters(play));
            Assert.Equal("New Card", play.txtCardStatus.Text);

            Input.Click(play.BtnCorrect);
            Assert.Equal("Liver B", Harness.Shown(play));
            // Liver A graded Correct and Liver B Incorrect leave only Liver C new: 1 new, 1
            // missed, 1 correct, and one card in the New filter.
            Input.Click(play.BtnIncorrect);
            Assert.Equal("1 1 1", Counters(play));
            Assert.Equal("1", play.TxtCardCount.Text);

            // The last new card graded switches to the missed cards.
            Input.Click(play.BtnCorrect);
            Assert.Equal("Missed Cards", Selected(play));
            Assert.Equal("Liver B", Harness.Shown(play));
            Assert.Equal("Missed", play.txtCardStatus.Text);

            // Grading the only missed card empties that filter: all three cards are correct and
            // none is left to show.
            Input.Click(play.BtnCorrect);
            Assert.Equal("0 0 3", Counters(play));
            Assert.Equal("no more cards", play.TxtCardIndex.Text);
            Input.Choose(play.cbPlaySelection, play.cbPlaySelection.Items[3]);
            Assert.Equal("3", play.TxtCardCount.Text);

            // Reset makes every card new again.
            Input.Click(play.BtnResetToNew);
            Assert.Equal("3 0 0", Counters(play));
            Input.Click(play.BtnEndPlay);
            Assert.False(app.MainContent.IsPlaying);
        }

        [Fact]
        public void SpacedModeSchedulesTheGradedCards()
        {
            DateTime today = DateTime.Now.Date;
            // Due cards: last viewed six days ago, due today, EF 2.5, interval 6, iteration 3.
            // Dates use the sortable "s" format.
            string due = "LastViewed=\"" + today.AddDays(-6).ToString("s") + "\" NextView=\"" + today.ToString("s") + "\" EF=\"2.5\" IV=\"6\" Iteration=\"3\"";
            App app = Harness.Start(Harness.Library(Harness.Group("G", Harness.Set("S",
                Harness.Card("New A", "a"), Harness.Card("New B", "b"), Harness.Card("Due C", "c", due), Harness.Card("Due D", "d", due)))));
            Input.Click(app.MainContent.SpacedModeCheckBox);
            PlayControl play = Harness.Study(app, "S");
            List<Card> cards = Storage.CardGroups[0].CardSets[0].Cards.ToList();
            Assert.Equal(Visibility.Collapsed, play.spNormalButtons.Visibility);
            // New, missed, review and correct: two new cards and two due, nothing missed or
            // correct yet.
            Assert.Equal("2 0 2 0", string.Join(" ", play.txtNew.Text, play.txtMissed.Text, play.txtReview.Text, play.txtCorrect.Text));
            // Nothing has been missed yet, so reviewing missed cards is disabled.
            Assert.False(play.ReviewMissedCheckBox.IsEnabled);

            // Fail keeps the card for today.
            Input.Click(play.BtnFail);
            // EF falls to 1.7 and the card stays in the session: 4 cards are still counted and 1
            // is missed.
            Assert.Equal(1.7, cards[0].EF, 6);
            Assert.Equal(today, cards[0].NextView);
            Assert.Equal("Missed today", cards[0].SpacedStatus);
            Assert.Equal("4", play.TxtCardCount.Text);
            Assert.Equal("1", play.txtMissed.Text);

            // Good on New B keeps EF at 2.5, sets interval 1, iteration 2 and next view tomorrow.
            // The card leaves the session, so the count drops to 3.
            Input.Click(play.BtnGood);
            Assert.Equal(new object[] { 2.5, 1, 2, today.AddDays(1) }, new object[] { cards[1].EF, cards[1].IV, cards[1].Iteration, cards[1].NextView });
            Assert.Equal("3", play.TxtCardCount.Text);

            // From the third pass on, the old interval is multiplied by the new EF; due cards come shuffled.
            Card first = Harness.Shown(play) == "Due C" ? cards[2] : cards[3];
            // G grades Good: 6 × 2.5 gives 15 days at iteration 4.
            Input.Press(play.FlipButton, Key.G);
            Assert.Equal(new object[] { 2.5, 15, 4, today.AddDays(15) }, new object[] { first.EF, first.IV, first.Iteration, first.NextView });
            Card second = first == cards[2] ? cards[3] : cards[2];
            // E grades Excellent: EF rises to 2.6 and 6 × 2.6 = 15.6 becomes 16 days. EF is
            // rounded because the sum is floating point.
            Input.Press(play.FlipButton, Key.E);
            Assert.Equal(new object[] { 2.6, 16, 4 }, new object[] { Math.Round(second.EF, 6), second.IV, second.Iteration });
            Assert.Equal("Correct", second.SpacedStatus);
            // Only New A is still missed; the other three are correct.
            Assert.Equal("0 1 0 3", string.Join(" ", play.txtNew.Text, play.txtMissed.Text, play.txtReview.Text, play.txtCorrect.Text));

            // Reviewing the missed cards, until none is left.
            Input.Click(play.ReviewMissedCheckBox);
            Assert.Equal("1", play.TxtCardCount.Text);
            Assert.Equal("New A", Harness.Shown(play));
            // With no missed card left, the review box clears itself.
            Input.Click(play.BtnExcellent);
            Assert.False(play.ReviewMissedCheckBox.IsChecked);
            Assert.Equal("no more cards", play.TxtCardIndex.Text);

            // Reset puts all four cards back to new, wiping their spaced status.
            Input.Click(play.BtnResetToNew);
            Assert.All(cards, card => Assert.Equal("New card", card.SpacedStatus));
            Assert.Equal("4", play.txtNew.Text);
        }

        [Fact]
        public void ACardFailedOnAnEarlierDayIsDueForReviewOnce()
        {
            string failed = DateTime.Now.Date.AddDays(-2).ToString("s");
            // Old B has both view dates two days back and no scheduling values.
            App app = Harness.Start(Harness.Library(Harness.Group("G", Harness.Set("S",
                Harness.Card("New A", "a"), Harness.Card("Old B", "b", "LastViewed=\"" + failed + "\" NextView=\"" + failed + "\"")))));
            Input.Click(app.MainContent.SpacedModeCheckBox);
            PlayControl play = Harness.Study(app, "S");
            Assert.Equal("2", play.TxtCardCount.Text);
            // Old B counts under review, not missed, and both cards are in the session.
            Assert.Equal("1 0 1 0", string.Join(" ", play.txtNew.Text, play.txtMissed.Text, play.txtReview.Text, play.txtCorrect.Text));
            Input.Click(play.btnNext);
            Assert.Equal("Due for review", play.txtCardStatus.Text);
        }

        [Fact]
        public void NavigationWrapsJumpsShufflesAndFlips()
        {
            App app = Harness.Start(Harness.Standard);
            PlayControl play = Harness.Study(app, "Liver");
            // Previous from card 1 wraps to card 3, and Right from card 3 wraps back to 1.
            Input.Click(play.btnPrev);
            Assert.Equal("3", play.TxtCardIndex.Text);
            Input.Press(play.FlipButton, Key.Right);
            Assert.Equal("1", play.TxtCardIndex.Text);
            // Left then Next returns to card 1.
            Input.Press(play.FlipButton, Key.Left);
            Input.Click(play.btnNext);
            Assert.Equal("1", play.TxtCardIndex.Text);

            Input.Click(play.GotoCardButton);
            GotoCardDialog dialog = Harness.Dialog<GotoCardDialog>();
            // Going to card 2 shows Liver B; the same dialog object is used again below.
            Input.Type(dialog.CardNumber, "2");
            Input.Click(dialog.OKButton);
            Assert.Equal("Liver B", Harness.Shown(play));
            Input.Click(play.GotoCardButton);
            // Card 4 is past the end of a three-card set, so the position stays at 2.
            Input.Type(dialog.CardNumber, "4");
            Input.Click(dialog.OKButton);
            Assert.Equal("2", play.TxtCardIndex.Text);

            Input.Click(play.btnShuffle);
            // After shuffling, three Next clicks must visit each card exactly once, whatever the
            // order.
            HashSet<string> shuffled = new HashSet<string>();
            for (int i = 0; i < 3; i++)
            {
                shuffled.Add(Harness.Shown(play));
                Input.Click(play.btnNext);
            }
            Assert.Equal(new[] { "Liver A", "Liver B", "Liver C" }, shuffled.OrderBy(front => front));

            // Flipping shows the back, whose text begins with "back" for every Liver card; Ctrl
            // flips it again.
            Input.Click(play.FlipButton);
            Assert.Equal("BACK", play.txtFrontBack.Text);
            Assert.StartsWith("back", Harness.Shown(play));
            Input.Press(play.FlipButton, Key.Ctrl);
            Assert.Equal("FRONT", play.txtFrontBack.Text);

            // With backs first on, each new card opens on its back.
            Input.Click(play.BacksFirstCheckBox);
            Assert.Equal("BACK", play.txtFrontBack.Text);
            Input.Click(play.btnNext);
            Assert.Equal("BACK", play.txtFrontBack.Text);

            // C grades Correct, so the New filter drops from three cards to two. M grades Missed,
            // giving one missed card.
            Input.Press(play.FlipButton, Key.C);
            Assert.Equal("2", play.TxtCardCount.Text);
            Input.Press(play.FlipButton, Key.M);
            Assert.Equal("1", play.txtMissed.Text);
        }

        [Fact]
        public void AutoAdvanceFlipsMovesOnAndStopsAfterTheLastCard()
        {
            App app = Harness.Start(Harness.Library(Harness.Group("G", Harness.Set("S", Harness.Card("One", "1"), Harness.Card("Two", "2")))));
            PlayControl play = Harness.Study(app, "S");
            // The delay takes effect on Enter and is stored in the shared Settings.
            Input.Type(play.TxtAdvanceDelay, "1");
            Input.Press(play.TxtAdvanceDelay, Key.Enter);
            Assert.Equal(1, Settings.Instance.AdvanceDelay);

            // Play shows the progress clock, flips the card and moves to the next. After the last
            // card it stops, unchecks, hides the clock and is back on the first card.
            Input.Click(play.btnPlay);
            Assert.Equal(Visibility.Visible, play.ProgressBarClock.Visibility);
            Assert.True(Harness.WaitFor(() => play.txtFrontBack.Text == "BACK"));
            Assert.True(Harness.WaitFor(() => Harness.Shown(play) == "Two"));
            Assert.True(Harness.WaitFor(() => play.btnPlay.IsChecked == false));
            Assert.Equal(Visibility.Collapsed, play.ProgressBarClock.Visibility);
            Assert.Equal("One", Harness.Shown(play));
        }

        [Fact]
        public void StoppingAutoAdvanceGradesTheCardShown()
        {
            App app = Harness.Start(Harness.Library(Harness.Group("G", Harness.Set("S", Harness.Card("One", "1"), Harness.Card("Two", "2"), Harness.Card("Three", "3")))));
            Input.Click(app.MainContent.SpacedModeCheckBox);
            PlayControl play = Harness.Study(app, "S");
            // Grades are given while auto-advance runs: Fail, then play again and Good.
            Input.Click(play.btnPlay);
            Input.Click(play.BtnFail);
            Input.Click(play.btnPlay);
            string shown = Harness.Shown(play);
            Input.Click(play.BtnGood);
            // Good gives iteration 2, as in the spaced test, so the one card at iteration 2 is the
            // one graded. Its front must match the text shown when Good was clicked.
            Card graded = Storage.CardGroups[0].CardSets[0].Cards.Single(card => card.Iteration == 2);
            Assert.Equal(shown, Harness.Text((RichTextBox)graded.FrontFace.GetCanvas().Children[0]));
        }

        [Fact]
        public void AutoPromptAppliesTheGradeGiven()
        {
            App app = Harness.Start(Harness.Standard);
            Input.Click(app.MainContent.AutoPromptCheckBox);
            PlayControl play = Harness.Study(app, "Kidney");
            // The delay is typed without Enter; starting play still commits it.
            Input.Type(play.TxtAdvanceDelay, "1");
            Input.Click(play.btnPlay);
            Assert.Equal(1, Settings.Instance.AdvanceDelay);

            // With auto prompt on, a tick opens an Answer dialog.
            Assert.True(Harness.WaitFor(() => Harness.Dialog<Answer>() != null));
            Plugin.Do(() => Harness.Dialog<Answer>().Close());
            Assert.Equal("New", Storage.CardGroups[0].CardSets[1].Cards[0].Status);

            // Closed with no answer, the prompt comes back at the next tick.
            Assert.True(Harness.WaitFor(() => Harness.Dialog<Answer>() != null));
            Answer answer = Harness.Dialog<Answer>();
            // In normal mode the dialog hides its spaced grade buttons.
            Assert.Equal(Visibility.Collapsed, answer.SpacedButtons.Visibility);
            Input.Click(answer.CorrectButton);
            Assert.Equal("Correct", Storage.CardGroups[0].CardSets[1].Cards[0].Status);
            // Answering stops play.
            Assert.False(play.btnPlay.IsChecked);
        }
    }
}
