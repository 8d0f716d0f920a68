/*
 * Checks how card faces and media players treat their sources and how the text context menu
 * behaves, plus two helpers: encryption and the stock brushes. A face whose media names a data
 * file gets a video page that reads that file's stream. The stream is kept in
 * MediaPlayer.OpenStreams until the study ends. A web address yields a thumbnail placeholder, a
 * sized video page or an error message, depending on its scheme and host. The menu tests drive a
 * popup built as a full-window grid whose second child holds the edit buttons.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Silverlight;
using Xunit;

namespace UltrasoundFlashcards.Tests
{
    public class FaceAndMediaTests
    {
        /// <summary>
        /// The player is built on the plugin's UI thread through Plugin.Invoke and handed back to
        /// the test.
        /// </summary>
        private static MediaPlayer Player(Uri source)
        {
            return Plugin.Invoke(() => new MediaPlayer(source));
        }

        [Fact]
        public void AFaceNamingADataFileHandsThePlayerItsStreamUntilUnloaded()
        {
            App app = Harness.Start(Harness.Library(Harness.Group("G", Harness.Set("S", Harness.Card("Clip", "back", media: "clip.mp4"),
                Harness.Card("Missing", "back", media: "nothere.mp4"), Harness.Card("After", "back")))));
            Harness.WriteFile(Path.Combine(AppSettings.DirPracticeSessions, "clip.mp4"), "video bytes");
            PlayControl play = Harness.Study(app, "S");
            // The study's face canvas holds exactly one MediaPlayer for the first card.
            MediaPlayer player = ((Canvas)play.CardFaceCanvasContainer.Content).Children.OfType<MediaPlayer>().Single();
            Assert.Equal("clip.mp4", player.Source);
            Stream stream = ((VideoPlayer.Page)player.Content).Stream;
            // The player's stream is the only open one, and reading it gives the data file's text.
            Assert.Equal(new[] { stream }, MediaPlayer.OpenStreams);
            Assert.Equal("video bytes", new StreamReader(stream).ReadToEnd());

            // A missing data file fails only once its card is shown, in App's UnhandledException.
            Input.Click(play.btnNext);
            Assert.Equal("Missing", Harness.Shown(play));
            Input.Click(play.btnNext);
            Assert.Equal("After", Harness.Shown(play));

            Input.Click(play.BtnEndPlay);
            // Ending the study closes the stream and drops it from the list.
            Assert.Empty(MediaPlayer.OpenStreams);
            Assert.False(stream.CanRead);
        }

        [Fact]
        public void WebAddressesGiveAPlaceholderAPlayerOrAMessage()
        {
            Harness.Start();
            // Each pair is a watch address and the player address its thumbnail is loaded from.
            // https watch addresses map to the same http player address.
            foreach (string[] service in new[]
            {
                new[] { "http://www.youtube.com/watch?v=ab-C_1", "http://www.youtube.com/embed/ab-C_1" },
                new[] { "https://www.youtube.com/watch?v=ab-C_1", "http://www.youtube.com/embed/ab-C_1" },
                new[] { "http://vimeo.com/1234", "http://player.vimeo.com/video/1234" },
                new[] { "https://vimeo.com/1234", "http://player.vimeo.com/video/1234" },
            })
            {
                MediaPlayerPlaceholder placeholder = Assert.IsType<MediaPlayerPlaceholder>(Player(new Uri(service[0])).Content);
                Assert.Equal(new Uri(service[0]), placeholder.Source);
                Assert.Equal(new Uri(service[1]), ((BitmapImage)placeholder.Thumbnail.Source).UriSource);
            }

            // Any other http or https address gets a video page of fixed size, 256 by 192.
            VideoPlayer.Page page = Assert.IsType<VideoPlayer.Page>(Player(new Uri("https://example.org/liver.mp4")).Content);
            Assert.Equal(new[] { 256d, 192d }, new[] { page.Width, page.Height });
            Assert.Equal(new Uri("https://example.org/liver.mp4"), page.Source);

            // Other schemes and relative addresses give no content and show the exception in a
            // message box. Only one such message is checked, whichever call printed it.
            Assert.Null(Player(new Uri("ftp://example.org/liver.mp4")).Content);
            Assert.Null(Player(new Uri("liver.mp4", UriKind.Relative)).Content);
            Assert.Contains("[MessageBox] System.Exception: Unrecognized URI", Harness.Printed);
        }

        [Fact]
        public void OnlyYouTubeAddressesGetAPlayerPage()
        {
            string html;
            // Only YouTube yields player HTML, embedding the player address with the JavaScript
            // API query. Other services return false with an empty string.
            Assert.True(MediaPlayer.GetVideoServicesPlayerHTML(new Uri("http://www.youtube.com/watch?v=ab-C_1"), out html));
            Assert.Contains("src='http://www.youtube.com/embed/ab-C_1?enablejsapi=1&version=3'", html);
            Assert.False(MediaPlayer.GetVideoServicesPlayerHTML(new Uri("http://vimeo.com/1234"), out html));
            Assert.Equal(string.Empty, html);
        }

        // Right-clicks the box and returns the menu's popup: the faded window, then the menu.
        private static Popup OpenMenu(RichTextBox box, Point at)
        {
            // The menu just opened is taken as the last open popup.
            Input.RightClick(box, at);
            return VisualTreeHelper.GetOpenPopups().Last();
        }

        /// <summary>
        /// The buttons sit in the StackPanel that is the grid's second child: 0 Cut, 1 Copy, 2
        /// Paste, as the edits below show.
        /// </summary>
        private static Button Item(Popup menu, int index)
        {
            return (Button)((StackPanel)((Grid)menu.Child).Children[1]).Children[index];
        }

        [Fact]
        public void TheTextMenuCutsCopiesAndPastesTheSelection()
        {
            App app = Harness.Start(Harness.Standard);
            Canvas face = Storage.CardGroups[0].CardSets[0].Cards[0].FrontFace.GetCanvas();
            RichTextBox box = (RichTextBox)face.Children[0];
            // Set if the right-click reaches the face behind the box; the menu has to take the
            // click for itself.
            bool behind = false;
            face.MouseRightButtonDown += (sender, e) => behind = true;
            Input.Select(box, 0, 5);
            Popup menu = OpenMenu(box, new Point(30, 40));
            Assert.False(behind);
            // The menu panel is placed at the click point through its margin.
            Assert.Equal(new Thickness(30, 40, 0, 0), ((FrameworkElement)((Grid)menu.Child).Children[1]).Margin);
            Plugin.Do(() => app.MainWindow.Width = 1024);
            // The overlay grid tracks the window's width, so it still covers the window after a
            // resize.
            Assert.Equal(1024, ((Grid)menu.Child).Width);
            Input.Click(Item(menu, 1));
            Assert.False(menu.IsOpen);

            // Worked case: the box reads "Liver A", 7 characters. Copy took characters 0 to 5,
            // "Liver". Pasting at 7 with nothing selected appends it, giving "Liver ALiver".
            // Cutting the first 6 characters then leaves "ALiver".
            Input.Select(box, 7, 0);
            Input.Click(Item(OpenMenu(box, new Point(0, 0)), 2));
            Assert.Equal("Liver ALiver", Harness.Text(box));
            Input.Select(box, 0, 6);
            Input.Click(Item(OpenMenu(box, new Point(0, 0)), 0));
            Assert.Equal("ALiver", Harness.Text(box));

            menu = OpenMenu(box, new Point(0, 0));
            // A click on the grid's first child, the faded window, away from the panel closes the
            // menu.
            Input.LeftClick(((Grid)menu.Child).Children[0], new Point(300, 300));
            Assert.False(menu.IsOpen);

            // In a study the text is read-only: only Copy is offered.
            PlayControl play = Harness.Study(app, "Liver");
            menu = OpenMenu(((Canvas)play.CardFaceCanvasContainer.Content).Children.OfType<RichTextBox>().Single(), new Point(0, 0));
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(index => Item(menu, index).IsEnabled));
        }

        [Fact]
        public void EncryptionRoundTripsOnlyWithThePassword()
        {
            // A wrong password may either throw or return other bytes; both count as failing to
            // recover the text.
            byte[] plain = Encoding.UTF8.GetBytes("Liver, segment IV");
            MemoryStream encrypted = new MemoryStream();
            EncryptionUtility.Encrypt(new MemoryStream(plain), "secret", encrypted);
            Assert.NotEqual(plain, encrypted.ToArray());
            Assert.Equal(plain, ((MemoryStream)EncryptionUtility.Decrypt(new MemoryStream(encrypted.ToArray()), "secret")).ToArray());

            byte[] wrong;
            try
            {
                wrong = ((MemoryStream)EncryptionUtility.Decrypt(new MemoryStream(encrypted.ToArray()), "guess")).ToArray();
            }
            catch (CryptographicException)
            {
                wrong = null;
            }
            Assert.NotEqual(plain, wrong);
        }

        [Fact]
        public void StockBrushesCoverEveryNamedColourButWhite()
        {
            // Every static Colors property except White, in reflection order, must match the stock
            // brushes one for one, 14 in all.
            Color[] named = typeof(Colors).GetProperties().Where(p => p.Name != "White").Select(p => (Color)p.GetValue(null)).ToArray();
            Assert.Equal(14, named.Length);
            Assert.Equal(named, StockSolidBrushes.Brushes.Select(brush => brush.Color));
        }
    }
}
