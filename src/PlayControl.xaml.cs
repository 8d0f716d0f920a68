/*
 * Runs a flashcard study session over cards pooled from card sets, in one of two modes chosen by
 * Settings.Instance.PlayMode: normal mode sorts cards by a Status string, and spaced mode
 * schedules them by LastViewed and NextView dates with EF and IV values. listOfIndecies holds
 * positions into cards for the current filter, and currentIndex points into that list.
 * NavigateToCard, ShowCard and the two flip storyboards show one face at a time. Buttons, hotkeys
 * and the auto-advance answer dialog all call the same grade handlers, which update the card,
 * refresh the counters and step on. Auto-advance pairs a per-face DispatcherTimer with a
 * one-second timer that fills the progress bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace UltrasoundFlashcards
{
	public partial class PlayControl : UserControl
    {
        // Elements of the layout
        internal Storyboard StoryboardFlipToMiddle;
        internal Storyboard StoryboardFlipFromMiddle;
        internal Grid LayoutRoot;
        internal Border border;
        internal PlaneProjection PlaneProjectionBorder;
        internal ScaleTransform ScaleTransform;
        internal Border CardFaceContainer;
        internal ContentControl CardFaceCanvasContainer;
        internal PlaneProjection CardFaceProjection;
        /// <summary>
        /// spNormalButtons and spNormalViewSelection show only in normal mode, and spSpacedButtons,
        /// spReview and ReviewMissedCheckBox show only in spaced mode, as the constructor sets
        /// them.
        /// </summary>
        internal StackPanel spNormalButtons;
        internal Button BtnIncorrect;
        internal Button BtnCorrect;
        internal StackPanel spSpacedButtons;
        internal Button BtnFail;
        internal Button BtnOK;
        internal Button BtnGood;
        internal Button BtnExcellent;
        internal TextBlock lblCorrect;
        internal TextBlock txtCorrect;
        internal StackPanel spReview;
        internal TextBlock lblReview;
        internal TextBlock txtReview;
        internal TextBlock lblMissed;
        internal TextBlock txtMissed;
        internal TextBlock lblNew;
        internal TextBlock txtNew;
        internal HyperlinkButton BtnResetToNew;
        internal StackPanel spNormalViewSelection;
        internal ComboBox cbPlaySelection;
        internal TextBlock TxtCardIndex;
        internal TextBlock TxtCardCount;
        internal CheckBox ReviewMissedCheckBox;
        internal Button GotoCardButton;
        internal TextBlock txtFrontBack;
        internal TextBlock txtCardStatus;
        internal CheckBox BacksFirstCheckBox;
        internal TextBox TxtAdvanceDelay;
        internal Button BtnEndPlay;
        internal Button btnShuffle;
        internal RepeatButton btnPrev;
        internal ToggleButton btnPlay;
        internal Image ImgPlay;
        internal RepeatButton btnNext;
        internal ProgressBar ProgressBarClock;
        internal Button FlipButton;

        // Local variables
        private bool initialized = false;
        private List<Card> cards; // For databinding. Number of cards selected
        private List<int> listOfIndecies; // Current list of cards in use (to be randomized or reset, etc.
        /// <summary>
        /// currentIndex is a position in listOfIndecies, not in cards. A value of -1 means the list
        /// was empty at the last navigation, and every input handler returns early on it.
        /// </summary>
        private int currentIndex; // Index of current card in use
        /// <summary>
        /// advanceTimer is null whenever auto-advance is off. The grade handlers test it to choose
        /// between stepping on and stopping play at the end of the deck.
        /// </summary>
        private DispatcherTimer advanceTimer; // Timer for autoadvance
        private DispatcherTimer progBarTimer; // Timer for progress bar
        /// <summary>
        /// newCount is refreshed only by SetStatusLabels, so only in normal mode. BtnCorrect_Click
        /// and BtnIncorrect_Click read it after UpdateStatusDisplay to find out that the new cards
        /// are used up.
        /// </summary>
        private int newCount;
        private int missedAgainCount;
        private int correctCount;

        private GotoCardDialog gotoDlg;

        public PlayControl()
        {
            cards = new List<Card>();
            // The progress timer is made once here and afterwards only started and stopped, while
            // the advance timer is made anew each time play starts.
            progBarTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 1) };
            progBarTimer.Tick += progBarTimer_Tick;
            gotoDlg = new GotoCardDialog();
            InitializeComponent();
            this.KeyDown += HandleHotkey;
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;

            // Normal mode grades Correct or Incorrect within the chosen filter; spaced mode grades on
            // the spaced schedule and can review the cards missed today.
            bool normal = Settings.Instance.PlayMode;
            // The mode is read only here, so these panels keep the layout chosen when the control
            // was built.
            spNormalButtons.Visibility = spNormalViewSelection.Visibility = normal ? Visibility.Visible : Visibility.Collapsed;
            spSpacedButtons.Visibility = spReview.Visibility = ReviewMissedCheckBox.Visibility = normal ? Visibility.Collapsed : Visibility.Visible;
            TxtAdvanceDelay.Text = Settings.Instance.AdvanceDelay.ToString();
        }

        /// <summary>
        /// Loads the XAML once, guarded by initialized, and binds each named element to its field
        /// with FindName. An element missing from the markup leaves its field null, because a cast
        /// of null succeeds.
        /// </summary>
        public void InitializeComponent()
        {
            if (!this.initialized)
            {
                this.initialized = true;
                Application.LoadComponent(this, new Uri("/UltrasoundFlashcards;component/PlayControl.xaml", UriKind.Relative));
                this.StoryboardFlipToMiddle = (Storyboard)this.FindName("StoryboardFlipToMiddle");
                this.StoryboardFlipFromMiddle = (Storyboard)this.FindName("StoryboardFlipFromMiddle");
                this.LayoutRoot = (Grid)this.FindName("LayoutRoot");
                this.border = (Border)this.FindName("border");
                this.PlaneProjectionBorder = (PlaneProjection)this.FindName("PlaneProjectionBorder");
                this.ScaleTransform = (ScaleTransform)this.FindName("ScaleTransform");
                this.CardFaceContainer = (Border)this.FindName("CardFaceContainer");
                this.CardFaceCanvasContainer = (ContentControl)this.FindName("CardFaceCanvasContainer");
                this.CardFaceProjection = (PlaneProjection)this.FindName("CardFaceProjection");
                this.spNormalButtons = (StackPanel)this.FindName("spNormalButtons");
                this.BtnIncorrect = (Button)this.FindName("BtnIncorrect");
                this.BtnCorrect = (Button)this.FindName("BtnCorrect");
                this.spSpacedButtons = (StackPanel)this.FindName("spSpacedButtons");
                this.BtnFail = (Button)this.FindName("BtnFail");
                this.BtnOK = (Button)this.FindName("BtnOK");
                this.BtnGood = (Button)this.FindName("BtnGood");
                this.BtnExcellent = (Button)this.FindName("BtnExcellent");
                this.lblCorrect = (TextBlock)this.FindName("lblCorrect");
                this.txtCorrect = (TextBlock)this.FindName("txtCorrect");
                this.spReview = (StackPanel)this.FindName("spReview");
                this.lblReview = (TextBlock)this.FindName("lblReview");
                this.txtReview = (TextBlock)this.FindName("txtReview");
                this.lblMissed = (TextBlock)this.FindName("lblMissed");
                this.txtMissed = (TextBlock)this.FindName("txtMissed");
                this.lblNew = (TextBlock)this.FindName("lblNew");
                this.txtNew = (TextBlock)this.FindName("txtNew");
                this.BtnResetToNew = (HyperlinkButton)this.FindName("BtnResetToNew");
                this.spNormalViewSelection = (StackPanel)this.FindName("spNormalViewSelection");
                this.cbPlaySelection = (ComboBox)this.FindName("cbPlaySelection");
                this.TxtCardIndex = (TextBlock)this.FindName("TxtCardIndex");
                this.TxtCardCount = (TextBlock)this.FindName("TxtCardCount");
                this.ReviewMissedCheckBox = (CheckBox)this.FindName("ReviewMissedCheckBox");
                this.GotoCardButton = (Button)this.FindName("GotoCardButton");
                this.txtFrontBack = (TextBlock)this.FindName("txtFrontBack");
                this.txtCardStatus = (TextBlock)this.FindName("txtCardStatus");
                this.BacksFirstCheckBox = (CheckBox)this.FindName("BacksFirstCheckBox");
                this.TxtAdvanceDelay = (TextBox)this.FindName("TxtAdvanceDelay");
                this.BtnEndPlay = (Button)this.FindName("BtnEndPlay");
                this.btnShuffle = (Button)this.FindName("btnShuffle");
                this.btnPrev = (RepeatButton)this.FindName("btnPrev");
                this.btnPlay = (ToggleButton)this.FindName("btnPlay");
                this.ImgPlay = (Image)this.FindName("ImgPlay");
                this.btnNext = (RepeatButton)this.FindName("btnNext");
                this.ProgressBarClock = (ProgressBar)this.FindName("ProgressBarClock");
                this.FlipButton = (Button)this.FindName("FlipButton");
            }
        }

        /// <summary>
        /// Stops and drops both timers. Afterwards advanceTimer is null, which the tick and grade
        /// handlers read as auto-advance being off.
        /// </summary>
        public void StopTimers()
        {
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
                advanceTimer = null;
            }
            if (progBarTimer != null)
            {
                progBarTimer.Stop();
                progBarTimer = null;
            }
        }
        /// <summary>
        /// Maps keys to the same handlers the buttons use, passing a null sender and null args. The
        /// handlers check the mode themselves, so the Correct and Incorrect keys do nothing in
        /// spaced mode, and F, O, G and E do nothing in normal mode. Every listed key is marked
        /// handled, even when its handler returns early.
        /// </summary>
        private void HandleHotkey(object sender, KeyEventArgs e)
        {
            switch(e.Key)
            {
                case Key.Ctrl:
                    FlipButton_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Down:
                case Key.M:
                case Key.W:
                    BtnIncorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.C:
                    BtnCorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Right:
                    btnNext_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Left:
                    btnPrev_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F:
                    BtnFail_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.O:
                    BtnOK_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.G:
                    BtnGood_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.E:
                    BtnExcellent_Click(null, null);
                    e.Handled = true;
                    break;
            }
        }

        private void ShowAdvanceArc()
        {
            ProgressBarClock.Visibility = System.Windows.Visibility.Visible;
            ImgPlay.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/UltrasoundFlashcards;component/Resources/pause.ico", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(this.btnPlay, "stop what's happening");
            // The delay is in whole seconds: an AdvanceDelay of 5 gives a 5-second interval for
            // each face.
            advanceTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, Settings.Instance.AdvanceDelay) };
            advanceTimer.Tick += advanceTimer_Tick;
            advanceTimer.Start();
            // The bar starts empty, and progBarTimer adds one to it each second from here.
            ProgressBarClock.Value = 0;
            progBarTimer.Start();
        }

        /// <summary>
        /// Switches the play button back to its play icon, hides the bar and stops both timers if
        /// auto-advance was running; the list is rebuilt in either case.
        /// </summary>
        private void HideAdvanceArc()
        {
            ImgPlay.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/UltrasoundFlashcards;component/Resources/playarrow.ico", UriKind.RelativeOrAbsolute));
            ToolTipService.SetToolTip(this.btnPlay, "play!");
            ProgressBarClock.Visibility = System.Windows.Visibility.Collapsed;
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
                advanceTimer = null;
                // progBarTimer is stopped alongside the advance timer because the two are only
                // started together.
                progBarTimer.Stop();
            }
            // Leaving auto-advance rebuilds the list unshuffled, so cards graded during play drop
            // out of the current filter; the study goes on from the first card of the new list.
            ResetListOfIndecies();
            UpdateStatusDisplay();
            NavigateToCard(0);
        }

        /// <summary>
        /// Flattens all sets into cards in the order given, so a card's position is its set's
        /// offset plus its place in the set. For example, sets of 3 and 4 cards put the second
        /// set's first card at index 3. The same cards list is cleared and refilled rather than
        /// replaced. The filter list is then rebuilt, the counters refreshed and the first card
        /// shown.
        /// </summary>
        public void SetCardSets(List<CardSet> cardSets)
        {
            cards.Clear();
            foreach (CardSet cardSet in cardSets)
            {
                foreach (Card card in cardSet.Cards)
                {
                    cards.Add(card);
                }
            }
            this.DataContext = cards;
            ResetListOfIndecies();
            UpdateStatusDisplay();
            NavigateToCard(0);
        }

        // reset our list of available cards, depending on mode
        private void ResetListOfIndecies()
        {
            if (Settings.Instance.PlayMode)
                ResetNormalListOfIndicies(false);
            else
                ResetSpacedListOfIndicies(false);
        }

        /// <summary>
        /// Rebuilds the current mode's list with shuffling and starts again at its first card.
        /// Other rebuilds, such as a filter change, do not shuffle.
        /// </summary>
        private void btnShuffle_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                ResetNormalListOfIndicies(true);
            else
                ResetSpacedListOfIndicies(true);

            NavigateToCard(0);
        }

        /// <summary>
        /// Builds listOfIndecies from the combo box text. "New cards", "Missed Cards" and "Correct
        /// Cards" each take one Status group, and "All" takes all three in the order New, Missed,
        /// Correct. Each group is shuffled on its own, so shuffling never mixes groups. Text that
        /// matches none of the four gives an empty list, which NavigateToCard shows as a completed
        /// deck.
        /// </summary>
        private void ResetNormalListOfIndicies(bool shuffle)
        {
            int[] newCards;
            int[] missed;
            int[] correct;
            string selected;

            listOfIndecies = new List<int>();

            // The selected item is cast to ComboBoxItem and its Content text is compared exactly,
            // so these literals have to match the items' text.
            selected = (((ComboBoxItem)(cbPlaySelection.SelectedValue)).Content).ToString();
            // Figure out what we want to do

            if (selected == "New cards" || selected == "All")
            {
                // IndexOf turns each matching card back into its position in cards, which is what
                // the list stores.
                newCards = cards.Where(x => x.Status == "New").Select(card => cards.IndexOf(card)).ToArray();
                if (shuffle)
                    newCards = RandomizeIndexList(newCards);
                listOfIndecies.AddRange(newCards);
            }

            if (selected == "All" || selected == "Missed Cards")
            {
                missed = cards.Where(x => x.Status == "Missed").Select(card => cards.IndexOf(card)).ToArray();
                if (shuffle)
                    missed = RandomizeIndexList(missed);
                listOfIndecies.AddRange(missed);
            }

            if (selected == "All" || selected == "Correct Cards")
            {
                correct = cards.Where(x => x.Status == "Correct").Select(card => cards.IndexOf(card)).ToArray();
                if (shuffle)
                    correct = RandomizeIndexList(correct);
                listOfIndecies.AddRange(correct);
            }
        }

        // Build the list of cards missed today
        private void ResetMissedListOfIndicies(bool shuffle)
        {
            int[] missed;

            listOfIndecies = new List<int>();

            // Uses the same date test as missedToday in ResetSpacedListOfIndicies and
            // ShowDayStats. ShowDayStats enables the review checkbox from that count, so the tests
            // have to agree for the box to find cards.
            missed = cards.Where(x => x.LastViewed != null && x.NextView != null && x.LastViewed.Value.Date == DateTime.Now.Date && x.NextView.Value.Date == DateTime.Now.Date)
                .Select(card => cards.IndexOf(card)).ToArray();

            if (shuffle)
                missed = RandomizeIndexList(missed);
            listOfIndecies.AddRange(missed);
        }

        // Build the list of indecies to draw from when in spaced view
        private void ResetSpacedListOfIndicies(bool shuffle)
        {
            int[] newCards;
            int[] missedToday;
            int[] review;

            // In missed-review mode the list holds only today's failures. If there are none, the
            // checkbox is cleared and the regular spaced list is built instead.
            if (IsReviewMissedCards)
            {
                ResetMissedListOfIndicies(shuffle);
                if (listOfIndecies.Count > 0)
                    return;
                ReviewMissedCheckBox.IsChecked = false;     // Nothing missed, back to the regular review
            }

            listOfIndecies = new List<int>();

            // A card with neither date has never been graded, and ResetAllToNew puts every card
            // back into this state.
            newCards = cards.Where(x => x.LastViewed == null && x.NextView == null)
                .Select(card => cards.IndexOf(card)).ToArray();
            if (shuffle)
                newCards = RandomizeIndexList(newCards);
            listOfIndecies.AddRange(newCards);

            DateTime today = DateTime.Now.Date;

            // A card counts as missed today when LastViewed and NextView both fall on today, which
            // only a failed grade produces; a failure left over from an earlier day is due for review.
            missedToday = cards.Where(x => x.LastViewed != null && x.NextView != null && x.LastViewed.Value.Date == today && x.NextView.Value.Date == today)
                .Select(card => cards.IndexOf(card)).ToArray();
            if (shuffle)
                missedToday = RandomizeIndexList(missedToday);
            listOfIndecies.AddRange(missedToday);

            // Cards due for review are always mixed
            review = cards.Where(x => x.LastViewed != null && x.LastViewed.Value.Date < today && x.NextView != null && x.NextView.Value.Date <= today)
                .Select(card => cards.IndexOf(card)).ToArray();
            // The list runs new, then missed today, then due reviews. With 2 new, 1 missed and 3
            // due, positions 0 and 1 are new, position 2 is the missed card, and positions 3 to 5
            // are reviews.
            listOfIndecies.AddRange(RandomizeIndexList(review));
        }

        /// <summary>
        /// Removes by position, unlike the remove by value used in normal-mode grading. The entry
        /// after it moves into the same position.
        /// </summary>
        private void RemoveFromListByIndex(int index)
        {
            listOfIndecies.RemoveAt(index);
        }

        // Refresh the counters for the current mode
        private void UpdateStatusDisplay()
        {
            if (Settings.Instance.PlayMode)
                SetStatusLabels();
            else
                ShowDayStats();
        }

        // Basic shuffle routine
        private int[] RandomizeIndexList(int[] lst)
        {
            // Shuffles the array in place and returns that same array. It makes 2n swaps, each
            // between two positions picked on their own, which may be the same position. An empty
            // array is returned untouched, and a one-element array only swaps with itself.
            Random rnd;

            rnd = new Random();
            // Exchange two randomly picked elements, twice as often as the list is long.
            {
                int n = lst.Count();
                int j;
                int k;

                // For example, a list of 4 gets 8 swaps.
                for (int i = 0; i < n * 2; ++i)
                {
                    // pick two cards randomly
                    j = rnd.Next(0, n);
                    k = rnd.Next(0, n);
                    var temp = lst[j];
                    lst[j] = lst[k];
                    lst[k] = temp;
                }
            }

            return lst;
        }

        public Canvas CardFaceCanvas
        {
            get { return GetValue(CardFaceCanvasProperty) as Canvas; }
            set { SetValue(CardFaceCanvasProperty, value); }
        }

        public static readonly DependencyProperty CardFaceCanvasProperty =
            DependencyProperty.Register("CardFaceCanvas", typeof(Canvas), typeof(PlayControl), new PropertyMetadata(null, OnCardFaceCanvasChanged));

        private static void OnCardFaceCanvasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        // Main routine that loads a card. Called when we navigate into a new card
        private void NavigateToCard(int index)
        {
            // Every navigation starts on the first face: with BackToFront true, ShowFrontCard
            // follows IsFrontFirst.
            BackToFront = true;

            // An empty list shows a completion message instead of a card. currentIndex -1 then
            // blocks flip, next, previous, grading, the advance tick and play.
            if (listOfIndecies.Count == 0)
            {
                TxtCardIndex.Text = "no more cards";
                TxtCardCount.Text = "0";
                txtFrontBack.Text = "";
                txtCardStatus.Text = "";
                currentIndex = -1;

                TextBlock newData = new TextBlock();    //We're at the end. Empty deck? or lather, rinse, repeat?
                newData.Text = "You have completed the deck.";
                newData.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                newData.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                newData.FontSize = 24;
                CardFaceCanvasContainer.Content = newData;  // simply a message to user

                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                return;
            }

            // Out-of-range indexes wrap: with 5 cards, -1 becomes 4 and 5 becomes 0, which is how
            // previous and next cycle through the deck. Callers step by one or pass a checked
            // index, so a single wrap is enough.
            if (index < 0)
                index = listOfIndecies.Count - 1;
            if (index >= listOfIndecies.Count)
                index = 0;

            currentIndex = index;
            ShowCard();
            TxtCardIndex.Text = (currentIndex + 1).ToString();
            TxtCardCount.Text = listOfIndecies.Count.ToString();
            if (Settings.Instance.PlayMode)
            {
                // Normal mode shows Status, with "New" shown as "New Card". Spaced mode shows the
                // card's SpacedStatus.
                string status = cards[listOfIndecies[currentIndex]].Status;
                if (status == "New")
                    status = "New Card";
                txtCardStatus.Text = status;
            }
            else
                txtCardStatus.Text = cards[listOfIndecies[currentIndex]].SpacedStatus;

            // Restart the advance interval for the new card
            if (advanceTimer != null)
            {
                // Stopping and restarting gives the new card a full interval. A running progress
                // timer keeps ticking, and only its bar is reset.
                advanceTimer.Stop();
                advanceTimer.Start();
                ProgressBarClock.Value = 0;
            }
        }

        /// <summary>
        /// Reads currentIndex, so it needs a non-empty list and a valid index; NavigateToCard and
        /// the flip provide these only after their -1 checks. ShowFrontCard decides which face
        /// shows, and the background colour and the FRONT or BACK label follow the face, not the
        /// flip state.
        /// </summary>
        private void ShowCard()
        {
            Canvas cardCanvas;

            if (ShowFrontCard)
            {
                // GetCanvas supplies the face's Canvas, which becomes the container's content.
                cardCanvas = cards[listOfIndecies[currentIndex]].FrontFace.GetCanvas();
                LoadCardContents(cardCanvas);
                CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                txtFrontBack.Text = "FRONT";
            }
            else
            {
                cardCanvas = cards[listOfIndecies[currentIndex]].BackFace.GetCanvas();
                LoadCardContents(cardCanvas);
                CardFaceContainer.Background = Settings.Instance.CardBackBackground;
                txtFrontBack.Text = "BACK";
            }
        }

        /// <summary>
        /// Checks only the direct children of the canvas. Each RichTextBox among them is made
        /// read-only, so the shown face cannot be edited during study.
        /// </summary>
        private void LoadCardContents(Canvas inCanvas)
        {
            this.CardFaceCanvasContainer.Content = inCanvas;
            foreach (var item in inCanvas.Children)
            {
                RichTextBox rtbSlide = item as RichTextBox;
                if (rtbSlide != null)
                    rtbSlide.IsReadOnly = true;
            }
        }

        // Restart autoadvance when the settings change
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any settings property change counts, not only AdvanceDelay, and nothing happens
            // while auto-advance is off.
            if (advanceTimer != null)
            {
                // Stopping and starting again picks up a new AdvanceDelay. It also rebuilds the
                // deck, from its first card, as a side effect of HideAdvanceArc.
                HideAdvanceArc();
                ShowAdvanceArc();
            }
        }

        // When the interval expires, flip the card, then ask or move on
        private void advanceTimer_Tick(object sender, EventArgs e)
        {
            if (currentIndex == -1)
                return;

            // Each card takes two intervals. The tick with the first face up flips the card, and
            // the next tick, with the second face up, prompts or moves on. With a 5-second delay,
            // a card is shown for about 10 seconds.
            if (BackToFront)
            {
                ProgressBarClock.Value = 0;
                FlipButton_Click(null, null);
                return;
            }

            if (Settings.Instance.AutoPrompt)
            {
                // With AutoPrompt on, both timers stop while the Answer dialog is open, and
                // answerDlg_Closed restarts them and applies the grade.
                Answer answerDlg = new Answer(Settings.Instance.PlayMode);
                answerDlg.Closed += new EventHandler(this.answerDlg_Closed);
                answerDlg.Show();
                ProgressBarClock.Value = 0;
                advanceTimer.Stop();
                progBarTimer.Stop();
                return;
            }

            // Without a prompt, the last card ends play. HideAdvanceArc stops the timers and
            // rebuilds the list, the play toggle is released, and the first card is shown.
            if (currentIndex >= listOfIndecies.Count - 1)
            {
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex + 1);
        }

        /// <summary>
        /// The timers restart before grading because a grade that reaches the end calls
        /// HideAdvanceArc, which sets advanceTimer to null; starting it after the grade would then
        /// fail. GetAnswer codes -1 and 0 are normal-mode Incorrect and Correct. Codes 1 to 4 are
        /// Fail, OK, Good and Excellent, whose ratings are 0, 2, 4 and 5. Any other code grades
        /// nothing.
        /// </summary>
        private void answerDlg_Closed(object sender, EventArgs e)
        {
            advanceTimer.Start();
            progBarTimer.Start();

            Answer answerDlg = sender as Answer;
            switch (answerDlg.GetAnswer)
            {
                case -1:
                    BtnIncorrect_Click(null, null);
                    break;
                case 0:
                    BtnCorrect_Click(null, null);
                    break;
                case 1:
                    BtnFail_Click(null, null);
                    break;
                case 2:
                    BtnOK_Click(null, null);
                    break;
                case 3:
                    BtnGood_Click(null, null);
                    break;
                case 4:
                    BtnExcellent_Click(null, null);
                    break;
            }
        }

        private void progBarTimer_Tick(object sender, System.EventArgs e)
        {
            // Adds one each second. NavigateToCard, the flip tick and ShowAdvanceArc set it back
            // to 0, so the bar shows the seconds spent on the current face.
            ProgressBarClock.Value += 1.0;
        }

        /// <summary>
        /// Starts only the first half of the flip. The face change and the BackToFront toggle
        /// happen in StoryboardFlipToMiddle_Completed.
        /// </summary>
        private void FlipButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentIndex == -1)
                return;
            StoryboardFlipToMiddle.Begin();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (currentIndex == -1)
                return;
            NavigateToCard(currentIndex + 1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (currentIndex == -1)
                return;
            NavigateToCard(currentIndex - 1);
        }

        /// <summary>
        /// Refuses to start on an empty deck by unchecking the toggle. Otherwise the toggle's new
        /// state starts or stops auto-advance.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (listOfIndecies.Count == 0 || currentIndex == -1)
            {
                btnPlay.IsChecked = false;
                return;
            }

            if (btnPlay.IsChecked == true)
                ShowAdvanceArc();
            else HideAdvanceArc();
        }

        // Event handlers
        private void BtnResetToNew_Click(object sender, RoutedEventArgs e)
        {
            // Each mode resets only its own data: Status in normal mode, the dates and schedule in
            // spaced mode.
            if (Settings.Instance.PlayMode)
                ResetAllToNormal();
            else
                ResetAllToNew();
        }

        // ResetAllCardsToNew (for spaced review mode)
        private void ResetAllToNew()
        {
            // With both dates null, each card counts as new in the spaced lists and counters. EF
            // 2.5, IV 1 and Iteration 1 are the starting schedule, and IV and Iteration are the
            // same values a failed grade sets.
            foreach (Card card in cards)
            {
                card.LastViewed = null;
                card.NextView = null;
                card.EF = 2.5;        //Floating point number
                card.IV = 1;
                card.Iteration = 1;
            }
            ResetListOfIndecies();
            UpdateStatusDisplay();
            NavigateToCard(0);
        }

        // ResetAllCardsToNormal (for normal mode)
        private void ResetAllToNormal()
        {
            // Only Status changes, so a reset in normal mode leaves the spaced schedule as it was.
            foreach (Card card in cards)
            {   // Mark all as new
                card.Status = "New";
            }
            ResetListOfIndecies();
            UpdateStatusDisplay();
            NavigateToCard(0);
        }

        private void StoryboardFlipToMiddle_Completed(object sender, EventArgs e)
        {
            this.CardFaceProjection.RotationY = 180;    // AFTER the flip, set it back around so we don't see a flipped image.
            BackToFront = !BackToFront;                 // The other face is up now.
            ShowCard();                                 // Put up the correct card.
            StoryboardFlipFromMiddle.Begin();   // Flip back over.
        }

        private void TxtAdvanceDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Moving the focus raises LostFocus on the box, and that is what applies the typed
                // delay.
                btnPlay.Focus(); // Take focus off the control, so Enter doesn't evoke both callbacks.
            }
        }

        // Leaving the box, as Enter does, sets the delay to the whole seconds typed; other text is put
        // back to the delay in force.
        private void TxtAdvanceDelay_LostFocus(object sender, RoutedEventArgs e)
        {
            int delay;
            if (Int32.TryParse(TxtAdvanceDelay.Text, out delay))
            {
                Settings.Instance.AdvanceDelay = delay;
                Settings.Instance.Save();
            }
            TxtAdvanceDelay.Text = Settings.Instance.AdvanceDelay.ToString();
        }

        private void StoryboardFlipFromMiddle_Completed(object sender, EventArgs e)
        {
            // Both projections go back to 0, so the next flip starts from a flat card.
            CardFaceProjection.RotationY = 0;           // Set it normal
            PlaneProjectionBorder.RotationY = 0;
        }

        /// <summary>
        /// Normal mode only. Marks the card Correct. Under a filter the card no longer matches, its
        /// entry is removed and currentIndex steps back one, so the +1 below lands on the card that
        /// moved up. For example, the list [3,7,9] at position 1 becomes [3,9] with currentIndex 0,
        /// and position 1, card 9, is shown next.
        /// </summary>
        private void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
                return;
            if (currentIndex == -1)
                return;

            cards[listOfIndecies[currentIndex]].Status = "Correct";
            string selected = (((ComboBoxItem)(cbPlaySelection.SelectedValue)).Content).ToString();

            if (selected == "New cards" || selected == "Missed Cards")
            {   // A correct card leaves the new and missed lists
                // Removes the first entry equal to the current card's index.
                listOfIndecies.Remove(listOfIndecies[currentIndex]);
                currentIndex--; // Here, set to the previous card so we advance properly.
            }
            // This has to run before the check below, because it is what refreshes newCount.
            UpdateStatusDisplay();

            // Once the New cards filter runs out, the selection moves to Missed Cards,
            // auto-advance is stopped, and the first card of the list is shown.
            if (selected == "New cards" && newCount == 0)
            {   // No new cards left, we need to switch to the missed cards
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "Missed Cards")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }
                currentIndex = 0;   // Don't forget to reset!
                if (advanceTimer != null)
                {
                    HideAdvanceArc();
                    btnPlay.IsChecked = false;
                }
                NavigateToCard(0);      // And start over.
                return;
            }

            // When not auto-advancing, stepping past the end wraps to the first card inside
            // NavigateToCard. When auto-advancing, grading the last entry ends play instead. With
            // 3 entries, that is currentIndex 2, or currentIndex 1 after a removal.
            if (advanceTimer == null)
                NavigateToCard(currentIndex + 1);
            else if (currentIndex >= listOfIndecies.Count - 1)    // If we're last and advancing, kill it.
            {
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex + 1);
        }

        /// <summary>
        /// Does the same as BtnCorrect_Click, with Missed. The card leaves the New and Correct
        /// filters but stays in All and Missed Cards, where the cursor simply moves to the next
        /// entry.
        /// </summary>
        private void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode)
                return;
            if (currentIndex == -1)
                return;

            cards[listOfIndecies[currentIndex]].Status = "Missed";
            string mode = (((ComboBoxItem)(cbPlaySelection.SelectedValue)).Content).ToString();

            if (mode == "New cards" || mode == "Correct Cards")
            {   // A missed card leaves the new and correct lists
                listOfIndecies.Remove(listOfIndecies[currentIndex]);
                currentIndex--;
            }
            UpdateStatusDisplay();

            if (mode == "New cards" && newCount == 0)
            {   // No new cards left, select missed card review
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "Missed Cards")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }
                currentIndex = 0;
                if (advanceTimer != null)
                {
                    HideAdvanceArc();
                    btnPlay.IsChecked = false;
                }
                NavigateToCard(0);
                return;
            }

            if (advanceTimer == null)
                NavigateToCard(currentIndex + 1);
            else if (currentIndex >= listOfIndecies.Count - 1)
            {
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex + 1);
        }

        /// <summary>
        /// Changing the filter rebuilds the list unshuffled, refreshes the counters and starts at
        /// the first card. Focus then moves to FlipButton, away from the combo box.
        /// </summary>
        private void cbPlaySelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResetListOfIndecies();
            UpdateStatusDisplay();
            NavigateToCard(0);
            FlipButton.Focus();
        }

        /// <summary>
        /// Spaced mode only. Rating 0 sets both dates to today, so the card counts as missed today.
        /// It stays in the current list, and the cursor moves to the next entry.
        /// </summary>
        private void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;
            if (currentIndex == -1)
                return;              // need to guard against empty deck

            Card thiscard = cards[listOfIndecies[currentIndex]];
            IncrementIteration(thiscard, 0); // card failed
            ShowDayStats();

            if (advanceTimer == null)
                NavigateToCard(currentIndex + 1);
            else if (currentIndex >= listOfIndecies.Count - 1)
            {   // no more cards (done)
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex + 1);
        }

        /// <summary>
        /// Rating 2 is also a failing grade in IncrementIteration. It lowers EF less than Fail does
        /// (2.5 becomes 2.18 instead of 1.7) but resets the schedule the same way, so the card
        /// comes back today.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;
            if (currentIndex == -1)
                return;

            Card thiscard = cards[listOfIndecies[currentIndex]];
            IncrementIteration(thiscard, 2);
            ShowDayStats();

            if (advanceTimer == null)
                NavigateToCard(currentIndex + 1);
            else if (currentIndex >= listOfIndecies.Count - 1)
            {   // no more cards (done)
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex + 1);
        }

        /// <summary>
        /// Rating 4 schedules the card ahead and removes its entry by position. The card after it
        /// moves into currentIndex and is shown without a +1. For example, [3,7,9] at position 1
        /// becomes [3,9], and card 9 is shown at position 1.
        /// </summary>
        private void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;
            if (currentIndex == -1)
                return;

            Card card = cards[listOfIndecies[currentIndex]];
            IncrementIteration(card, 4);
            RemoveFromListByIndex(currentIndex);

            // When reviewing today's misses, clearing the last one switches back to the regular
            // spaced list from its first card.
            if (IsReviewMissedCards && listOfIndecies.Count == 0)
            {   // Done with the missed cards, back to the regular review
                ReviewMissedCheckBox.IsChecked = false;
                ResetListOfIndecies();
                UpdateStatusDisplay();
                currentIndex = 0;
                if (advanceTimer != null)
                {
                    HideAdvanceArc();
                    btnPlay.IsChecked = false;
                }
                NavigateToCard(0);
                return;
            }

            ShowDayStats();

            if (advanceTimer == null)
                NavigateToCard(currentIndex);       // no advance, the next card moved up
            else if (currentIndex > listOfIndecies.Count - 1)
            {
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex);
        }

        /// <summary>
        /// Follows the same flow as BtnGood_Click, with rating 5, which raises EF by 0.1, so 2.5
        /// becomes 2.6.
        /// </summary>
        private void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
                return;
            if (currentIndex == -1)
                return;

            Card card = cards[listOfIndecies[currentIndex]];
            IncrementIteration(card, 5); // card passed - "I knew it well"
            RemoveFromListByIndex(currentIndex);

            if (IsReviewMissedCards && listOfIndecies.Count == 0)
            {   // Done with the missed cards, back to the regular review
                ReviewMissedCheckBox.IsChecked = false;
                ResetListOfIndecies();
                UpdateStatusDisplay();
                currentIndex = 0;
                if (advanceTimer != null)
                {
                    HideAdvanceArc();
                    btnPlay.IsChecked = false;
                }
                NavigateToCard(0);
                return;
            }

            ShowDayStats();

            if (advanceTimer == null)
                NavigateToCard(currentIndex);       // no advance, the next card moved up
            else if (currentIndex > listOfIndecies.Count - 1)
            {
                HideAdvanceArc();
                btnPlay.IsChecked = false;
                NavigateToCard(0);
            }
            else
                NavigateToCard(currentIndex);
        }

        // Counters for normal mode
        private void SetStatusLabels()
        {
            // Counts run over all cards, not just the filtered list. A Status other than these
            // three is counted nowhere.
            newCount = cards.Where(x => x.Status == "New").Count();
            missedAgainCount = cards.Where(x => x.Status == "Missed").Count();
            correctCount = cards.Where(x => x.Status == "Correct").Count();

            txtNew.Text = newCount.ToString();
            txtMissed.Text = missedAgainCount.ToString();
            txtCorrect.Text = correctCount.ToString();
        }

        // Counters for spaced review mode
        private void ShowDayStats()
        {
            // The four counts use the same date tests as ResetSpacedListOfIndicies, and correct
            // covers cards scheduled for a later day. For example, a card graded Good today with
            // IV 1 has LastViewed today and NextView tomorrow, so it counts as correct until
            // tomorrow and as review after that.
            int newCards = cards.Where(x => x.LastViewed == null && x.NextView == null).Count();
            DateTime today = DateTime.Now.Date;
            int missedToday = cards.Where(x => x.LastViewed != null && x.NextView != null && x.LastViewed.Value.Date == today && x.NextView.Value.Date == today).Count();
            int review = cards.Where(x => x.LastViewed != null && x.LastViewed.Value.Date < today && x.NextView != null && x.NextView.Value.Date <= today).Count();
            int correct = cards.Where(x => x.LastViewed != null && x.LastViewed.Value.Date <= today && x.NextView != null && x.NextView.Value.Date > today).Count();

            this.txtNew.Text = newCards.ToString();
            this.txtMissed.Text = missedToday.ToString();
            this.txtReview.Text = review.ToString();
            this.txtCorrect.Text = correct.ToString();
            // Missed review can be turned on only while something was missed today.
            this.ReviewMissedCheckBox.IsEnabled = missedToday > 0;
        }

        /// <summary>
        /// Ratings 0 to 3 count as failed: EF drops, and the schedule resets to Iteration 1 and IV
        /// 1 with NextView today. Ratings 4 and 5 advance the schedule and set NextView IV days
        /// ahead. Other ratings change nothing. The buttons use only 0, 2, 4 and 5.
        /// </summary>
        private void IncrementIteration(Card card, int rating)
        {
            switch (rating)
            {
                case 0:             // Failed - see it again today
                case 1:
                case 2:
                case 3:
                    card.EF = UpdateEF(card.EF, rating);
                    card.Iteration = 1;
                    card.IV = 1;
                    card.NextView = DateTime.Now.Date;
                    card.LastViewed = DateTime.Now.Date;
                    break;

                case 4:             // Good
                case 5:             // Excellent
                    // Good and Excellent update EF with their own grade: Good leaves it as it is,
                    // Excellent raises it.
                    card.EF = UpdateEF(card.EF, rating);
                    switch (card.Iteration)
                    {
                        // On the first pass a card at IV 1 keeps IV 1, so it is seen again
                        // tomorrow, and any other IV becomes 2.
                        case 1:
                            if (card.IV != 1)
                                card.IV = 2;
                            break;
                        // On the second pass IV 1 goes to 2 and anything else goes to 4. For
                        // example, a fresh card graded Good twice gets IV 1 and then IV 2, so it
                        // is seen after one day and then after two.
                        case 2:
                            if (card.IV == 1)
                                card.IV = 2;
                            else
                                card.IV = 4;
                            break;
                        default:
                            // From the third pass on the previous interval is multiplied by EF.
                            // Example: EF 2.5 with an interval of 4 gives 10.0, which stays 10 days.
                            card.IV = UpdateIV(card.EF, card.IV);
                            break;
                    }
                    card.Iteration = card.Iteration + 1;            // Iteration count
                    // Both dates are stored at midnight, so the schedule tests compare whole days.
                    card.NextView = DateTime.Now.Date.AddDays(card.IV);           // Here we want days....
                    card.LastViewed = DateTime.Now.Date;
                    break;
            }
        }

        /// <summary>
        /// Changes EF by 0.1 - (5 - r)(0.08 + (5 - r)0.02) and floors the result at 1.3. From 2.5,
        /// rating 5 gives 2.6, rating 4 leaves 2.5, rating 2 gives 2.18 and rating 0 gives 1.7. A
        /// second failure from 1.7 would give 0.9, which is raised to 1.3.
        /// </summary>
        private double UpdateEF(double oldEF, int rating)
        {
            var val = oldEF + (0.1 - (5 - rating) * (.08 + (5 - rating) * 0.02));

            if (val < 1.3)
                val = 1.3;

            return val;
        }
        private int UpdateIV(double oldEF, int iv)
        {
            // Rounds any fractional product up. Example: EF 2.36 with an interval of 5 gives 11.8,
            // which becomes 12.
            Double product = oldEF * iv;
            // product % 1 is the fractional part, so any nonzero fraction, however small, adds a
            // day.
            if ((product % 1) != 0)
                return ((int)product + 1);
            else return ((int)product);
        }

        private bool IsReviewMissedCards
        {
            // An unset (null) checkbox state reads as false.
            get { return ReviewMissedCheckBox.IsChecked.GetValueOrDefault(); }
        }

        /// <summary>
        /// Toggling missed review rebuilds the list for the new state and restarts from the first
        /// card.
        /// </summary>
        private void ReviewMissedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ResetListOfIndecies();
            UpdateStatusDisplay();
            NavigateToCard(0);
            FlipButton.Focus();
        }

        // Global toggle for which face to show first
        private bool IsFrontFirst
        {
            // Checked means backs first, so this is the checkbox's state inverted, with null
            // counted as fronts first.
            get { return !BacksFirstCheckBox.IsChecked.GetValueOrDefault(); }
        }

        // backToFront here is a toggle for whether the card is in flipped state or not.
        bool backToFront = false;

        /// <summary>
        /// Set true by every navigation, and toggled by each completed flip and by
        /// BacksFirstCheckBox_Click.
        /// </summary>
        private bool BackToFront
        {
            get { return backToFront; }
            set { backToFront = value; }
        }

        // The first face shows while backToFront is set, the other face after a flip.
        private bool ShowFrontCard
        {
            get
            {
                // With backs first checked, IsFrontFirst is false, so a newly shown card opens on
                // its back.
                if (BackToFront)
                    return IsFrontFirst;
                else
                    return !IsFrontFirst;
            }
        }

        /// <summary>
        /// BackToFront is toggled here and again when the flip completes, so it ends where it
        /// started. IsFrontFirst has switched in the meantime, so the card animates to the face
        /// that is now first. On an empty deck the flip is skipped, and the toggle stays until the
        /// next navigation resets it.
        /// </summary>
        private void BacksFirstCheckBox_Click(object sender, RoutedEventArgs e)
        {
            BackToFront = !BackToFront;
            FlipButton_Click(null, null);
        }

        private void GotoCardButton_Click(object sender, RoutedEventArgs e)
        {
            // gotoDlg, created with the control, is reused for every open.
            gotoDlg.Closed += new EventHandler(this.gotoDlg_Closed);
            gotoDlg.Show();
        }

        /// <summary>
        /// The typed number is 1-based, as shown in TxtCardIndex, so 3 goes to position 2. Zero, a
        /// number past the list, a non-number or a dialog not closed with a true result leaves the
        /// current card in place.
        /// </summary>
        private void gotoDlg_Closed(object sender, EventArgs e)
        {
            int cardNo;
            int gotoIndex = -1;

            if (gotoDlg.DialogResult == true)
            {
                if (Int32.TryParse(gotoDlg.CardNumber.Text, out cardNo))
                {
                    gotoIndex = cardNo - 1;

                    if (gotoIndex >= 0 && gotoIndex < listOfIndecies.Count)
                    {
                        NavigateToCard(gotoIndex);
                    }
                }
            }
            // Detaching here stops the reused dialog from gaining one more copy of this handler on
            // each open.
            gotoDlg.Closed -= new EventHandler(this.gotoDlg_Closed);
        }
    }
}
