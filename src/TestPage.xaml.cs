/*
 * A user control that loads its markup and declares handlers for loading, title-bar closing,
 * closed and minimized events, and a mouse-button press, all with empty bodies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls.Ribbon;
using System.Windows.Resources;

namespace UltrasoundFlashcards
{
    public partial class TestPage : UserControl
    {
        /// <summary>
        /// InitializeComponent must run before any named element from the markup can be used.
        /// </summary>
        public TestPage()
        {
            InitializeComponent();
        }
        void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        void TitleBar_Closing(object sender, EventArgs e)
        {
        }

        void TitleBar_Closed(object sender, EventArgs e)
        {
        }

        void TitleBar_Minimized(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Receives the mouse-button event but does nothing, so that press has no effect here.
        /// </summary>
        void ResizeWindowFromBottom(object sender, MouseButtonEventArgs e)
        {
        }

    }
}
