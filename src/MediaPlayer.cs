/*
 * Builds what a player shows for a media source. A string is read as a data file name and shown in
 * a video page, which opens its stream only when the page loads. An absolute http or https URI
 * becomes a placeholder for a recognised video service, or otherwise a fixed-size video page. Each
 * stream opened this way goes into the static OpenStreams list and is released when the player
 * unloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using VideoPlayer;

namespace UltrasoundFlashcards {
    public class MediaPlayer: ContentControl {
        private object source;
        private Stream stream = null;

        /// <summary>
        /// Shared by all players, so it holds every stream any player's file page currently has
        /// open.
        /// </summary>
        public static List<Stream> OpenStreams = new List<Stream>();

        private MediaPlayer() {
        }

        /// <summary>
        /// Shows the element made for the source, and closes its stream once the player is unloaded.
        /// </summary>
        public MediaPlayer(object source) {
            this.source = source;
            Content = CreateContent(source);
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
            // The field is cleared after the first unload, so a second unload does nothing.
            if (stream != null) {
                stream.Dispose();
                OpenStreams.Remove(stream);
                stream = null;
            }
        }

        public object Source {
            get {
                return source;
            }
        }

        /// <summary>
        /// Takes the numeric Vimeo id or the YouTube v value from the URL text and builds the
        /// player address; for example, a watch URL with v=abc-12 gives an address ending in
        /// /embed/abc-12. If no pattern matches, it returns false with null.
        /// </summary>
        private static bool TryGetVideoServiceUri(System.Uri uri, out System.Uri serviceUri) {
            if (uri.Host.Contains("vimeo.com")) {
                // The http and https forms both match.
                var regex = new System.Text.RegularExpressions.Regex("https?://vimeo.com/(\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var matches = regex.Matches(uri.ToString());
                if (matches.Count > 0) {
                    if (matches[0].Groups.Count > 0) {
                        var videoId = matches[0].Groups[1].Value;
                        serviceUri = new System.Uri(string.Format("http://player.vimeo.com/video/{0}", videoId), UriKind.RelativeOrAbsolute);
                        return true;
                    }
                }
            } else if (uri.Host.Contains("youtube.com")) {
                // [/?] accepts both watch?v= and watch/v=, and [\w-] takes letters, digits,
                // underscores and hyphens for the id.
                var regex = new System.Text.RegularExpressions.Regex("youtube.com/watch[/?]v=([\\w-]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var matches = regex.Matches(uri.ToString());
                if (matches.Count > 0) {
                    if (matches[0].Groups.Count > 0) {
                        var videoId = matches[0].Groups[1].Value;
                        serviceUri = new System.Uri(string.Format("http://www.youtube.com/embed/{0}", videoId), UriKind.RelativeOrAbsolute);
                        return true;
                    }
                }
            }
            serviceUri = null;
            return false;
        }

        /// <summary>
        /// Handles only YouTube, returning an iframe that fills the body; for any other URL it
        /// returns false with an empty string.
        /// </summary>
        public static bool GetVideoServicesPlayerHTML(System.Uri uri, out string html) {
            if (uri.Host.Contains("youtube.com")) {
                var regex = new System.Text.RegularExpressions.Regex("youtube.com/watch[/?]v=([\\w-]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var matches = regex.Matches(uri.ToString());
                if (matches.Count > 0) {
                    if (matches[0].Groups.Count > 0) {
                        var videoId = matches[0].Groups[1].Value;
                        html = string.Format("<body style='margin: 0 0 0 0'><iframe id='player' frameborder='0' width='100%' height='100%' src='http://www.youtube.com/embed/{0}?enablejsapi=1&version=3' /></body>", videoId);
                        return true;
                    }
                }
            }
            html = string.Empty;
            return false;
        }

        private System.Windows.FrameworkElement CreateContent(object content) {
            System.Windows.FrameworkElement element = null;
            // Any source that is not a string is cast to Uri, and a failed cast falls into the
            // catch below.
            string fileName = content as string;
            if (fileName != null) {
                var page = new VideoPlayer.Page() { Tag = fileName };
                // The stream opens only once the page loads and is kept in both the field and the
                // shared list for OnUnloaded.
                page.Loaded += delegate(object sender, RoutedEventArgs e) {
                    stream = Storage.OpenDataFileForReading(fileName);
                    OpenStreams.Add(stream);
                    page.SetSource(stream);
                };
                element = page;
            } else {
                try {
                    var uri = (Uri)content;
                    if (uri.IsAbsoluteUri) {
                        if (uri.Scheme == "http" || uri.Scheme == "https") {
                            Uri thumbnailUri;
                            // For a recognised service, the player address becomes the source of
                            // the placeholder's thumbnail image, and the placeholder is returned
                            // at once.
                            if (TryGetVideoServiceUri(uri, out thumbnailUri)) {
                                var placeholder = new MediaPlayerPlaceholder();
                                placeholder.Source = uri;
                                placeholder.Thumbnail.Source = new System.Windows.Media.Imaging.BitmapImage() {
                                    UriSource = thumbnailUri
                                };
                                return placeholder;
                            } else {
                                var videoPage = new VideoPlayer.Page();
                                videoPage.Width = 256;
                                videoPage.Height = 192;
                                videoPage.Source = uri;
                                element = videoPage;
                            }
                        } else {
                            throw new Exception("Unrecognized URI");
                        }
                    } else {
                        throw new Exception("Unrecognized URI");
                    }
                } catch (Exception ex) {
                    MessageBox.Show(ex.ToString());
                }
            }
            return element;
        }

    }

}
