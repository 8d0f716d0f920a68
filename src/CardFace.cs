using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;

namespace UltrasoundFlashcards {

    /// <summary>
    /// One face of a card: its rich text, stored as the Section its element holds, and the media its
    /// Media attribute names, a data file or a web address.
    /// </summary>
    public class CardFace {

        private readonly XElement storageElement;

        public CardFace(XElement storageElement) {
            this.storageElement = storageElement;
        }

        /// <summary>
        /// A small picture of the face; unloading a set drops it.
        /// </summary>
        public ImageSource Thumbnail { get; set; }

        /// <summary>
        /// Builds the face to show: its text in a RichTextBox under an RTBController, and a MediaPlayer
        /// when the face names media. An absolute address goes to the player as a Uri, any other name as
        /// the name of a data file.
        /// </summary>
        public Canvas GetCanvas() {
            Canvas canvas = new Canvas();
            RichTextBox richTextBox = new RichTextBox();
            XElement section = storageElement.Elements().FirstOrDefault();
            if (section != null) {
                richTextBox.Xaml = section.ToString();
            }
            new RTBController(richTextBox);
            canvas.Children.Add(richTextBox);
            string media = (string)storageElement.Attribute("Media");
            if (media != null) {
                Uri uri;
                canvas.Children.Add(new MediaPlayer(Uri.TryCreate(media, UriKind.Absolute, out uri) ? (object)uri : media));
            }
            return canvas;
        }

    }

}
