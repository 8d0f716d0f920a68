using System.Windows;
using System.Windows.Controls;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Asks for the grade of the card shown, with the grades of the study mode.
    /// </summary>
    public partial class Answer : ChildWindow
    {
        // The answer of a dialog closed without a grade; it matches no grade.
        private const int NoAnswer = int.MinValue;
        private int answer = NoAnswer;

        /// <summary>
        /// Offers Incorrect and Correct in normal mode (playMode true), else Fail, OK, Good and Excellent.
        /// </summary>
        public Answer(bool playMode)
        {
            InitializeComponent();
            NormalButtons.Visibility = playMode ? Visibility.Visible : Visibility.Collapsed;
            SpacedButtons.Visibility = playMode ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The grade given: -1 Incorrect, 0 Correct, 1 Fail, 2 OK, 3 Good, 4 Excellent; none of these
        /// when the dialog closed without one.
        /// </summary>
        public int GetAnswer
        {
            get { return answer; }
        }

        // Each button's Tag holds its grade.
        private void AnswerButton_Click(object sender, RoutedEventArgs e)
        {
            answer = int.Parse((string)((Button)sender).Tag);
            DialogResult = true;
        }
    }
}
