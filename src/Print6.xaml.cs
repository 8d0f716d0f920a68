/*
 * Defines a navigable page that adds no behavior when navigation reaches it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace UltrasoundFlashcards
{
    public partial class Print6 : Page
    {
        /// <summary>
        /// The override has an empty body, so arriving here runs no extra code.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }
}
