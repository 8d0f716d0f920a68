/*
 * A page that only stores the media source that MediaPlayer assigns to it, alongside its thumbnail
 * image.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Navigation;

namespace UltrasoundFlashcards {
    public partial class MediaPlayerPlaceholder: Page {
        private object source;

        public MediaPlayerPlaceholder() {
            InitializeComponent();
        }

        public object Source {
            get {
                return source;
            }
            set {
                source=value;
            }
        }
    }
}
