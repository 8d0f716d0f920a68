using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows.Media;

namespace UltrasoundFlashcards {
    /// <summary>
    /// Holds the user's display and playback preferences, raises change notifications for binding,
    /// and persists them to isolated storage.
    /// </summary>
    public class Settings : INotifyPropertyChanged {
        // The single instance of the Settings class.
        private static Settings _instance;

        // The cards' front background (the brush).
        private Brush _cardFrontBackground;
        // The cards' back background (the brush).
        private Brush _cardBackBackground;
        // The amount of time that should pass before automatically showing the next card.
        private int _advanceDelay;

        // Whether or not play mode is enabled.
        private bool _playMode;
        // Whether or not prompts should be displayed before advancing the deck.
        private bool _autoPrompt;
        // Whether or not displayed images' links should be checked to make sure they're valid.
        private bool _checkLinkedImages;

        // Constructs an instance of the Settings class.
        static Settings() {
            // Creates the instance.
            _instance = new Settings();
        }

        // Attempts to retrieve the value from the application settings.
        private static T Get<T>(string key, T defaultValue) {
            // For brushes, the stored value is a string such as "#FFFFFFFF,#FFD0D0D0", which is
            // parsed back into a gradient instead of being read as a brush.
            object result = defaultValue;
            T value = defaultValue;

            if (value is Brush) {
                string str = null;

                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<string>(key, out str)) {
                    result = Settings.Parse(str);
                }
                else {
                    result = defaultValue;
                }
            }
            else if (IsolatedStorageSettings.ApplicationSettings.TryGetValue<T>(key, out value)) {
                result = value;
            }

            return (T)result;
        }

        /// <summary>
        /// Returns the single instance of the Settings class.
        /// </summary>
        public static Settings Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Restores the default settings.
        /// </summary>
        public void Reset() {
            // Reset restores only the two card brushes; the delay and the flags keep their current
            // values.
            this.CardFrontBackground = Settings.Brush(Colors.White, Color.FromArgb(255, 208, 208, 208));
            this.CardBackBackground = Settings.Brush(Colors.White, Color.FromArgb(255, 208, 208, 208));
        }

        /// <summary>
        /// Reloads settings.
        /// </summary>
        public void Reload() {
            this.CardFrontBackground = Get("CardFrontBackground", Settings.Brush(Colors.White, Color.FromArgb(255, 208, 208, 208)));
            this.CardBackBackground = Get("CardBackBackground", Settings.Brush(Colors.White, Color.FromArgb(255, 208, 208, 208)));
            // The stored value is returned as it is, with no range check, so any int saved earlier
            // comes back.
            this.AdvanceDelay = Get("AdvanceDelay", 11);
            this.PlayMode = Get("PlayMode", true);
            this.AutoPrompt = Get("AutoPrompt", false);
            this.CheckLinkedImages = Get("CheckLinkedImages", true);
        }

        /// <summary>
        /// Saves the application settings.
        /// </summary>
        public void Save() {
            // Any failure while storing or saving is swallowed, so settings may stay unsaved
            // without notice.
            try {
                // Converts the data to strings.
                IsolatedStorageSettings.ApplicationSettings["CardFrontBackground"] = Settings.ToString(this.CardFrontBackground);
                IsolatedStorageSettings.ApplicationSettings["CardBackBackground"] = Settings.ToString(this.CardBackBackground);
                // Stores the rest of the data as native data types.
                IsolatedStorageSettings.ApplicationSettings["AdvanceDelay"] = this.AdvanceDelay;
                IsolatedStorageSettings.ApplicationSettings["PlayMode"] = this.PlayMode;
                IsolatedStorageSettings.ApplicationSettings["AutoPrompt"] = this.AutoPrompt;
                IsolatedStorageSettings.ApplicationSettings["CheckLinkedImages"] = this.CheckLinkedImages;
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
            catch {
            }
        }

        /// <summary>
        /// Converts the Brush object to a string.
        /// </summary>
        private static string ToString(Brush brush) {
            // Assumes a LinearGradientBrush with at least two stops; any other brush throws here.
            LinearGradientBrush gb = ((LinearGradientBrush)brush);
            return string.Format("{0},{1}", gb.GradientStops[0].Color.ToString(), gb.GradientStops[1].Color.ToString());
        }
        
        /// <summary>
        /// Instantiates and returns a brush from the specified string.
        /// </summary>
        private static Brush Parse(string s) {
            // Expects exactly two comma-separated colours; a string with no comma makes the index
            // throw.
            string[] str = s.Split(',');
            return Settings.Brush(Settings.ToColor(str[0]), Settings.ToColor(str[1]));
        }

        /// <summary>
        /// Returns a brush with the specified colors.
        /// </summary>
        private static LinearGradientBrush Brush(Color color1, Color color2) {
            return new LinearGradientBrush {
                GradientStops = new GradientStopCollection {
                    new GradientStop { Color = color1 },
                    new GradientStop { Color = color2, Offset = 1 }
                }
            };
        }

        /// <summary>
        /// Converts the specified string to a color.
        /// </summary>
        public static Color ToColor(string s) {
            byte a, r, g, b;

            // "#RRGGBB" gets full opacity; "#AARRGGBB" is read with alpha; the first character is
            // skipped unchecked.
            if (s.Length == 7) {
                a = 255;
                r = Convert.ToByte(s.Substring(1, 2), 16);
                g = Convert.ToByte(s.Substring(3, 2), 16);
                b = Convert.ToByte(s.Substring(5, 2), 16);
            }
            else if (s.Length == 9) {
                a = Convert.ToByte(s.Substring(1, 2), 16);
                r = Convert.ToByte(s.Substring(3, 2), 16);
                g = Convert.ToByte(s.Substring(5, 2), 16);
                b = Convert.ToByte(s.Substring(7, 2), 16);
            }
            else {
                // Any other length yields transparent black rather than an error.
                a = r = g = b = 0;
            }

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Returns or sets the cards' front background.
        /// </summary>
        public Brush CardFrontBackground {
            get {
                return _cardFrontBackground;
            }
            set {
                // Brushes are compared by reference, so assigning a new but identical brush still
                // raises a change.
                if (_cardFrontBackground != value) {
                    _cardFrontBackground = value;
                    NotifyPropertyChanged("CardFrontBackground");
                }
            }
        }

        /// <summary>
        /// Returns or sets the cards' back background.
        /// </summary>
        public Brush CardBackBackground {
            get {
                return _cardBackBackground;
            }
            set {
                if (_cardBackBackground != value) {
                    _cardBackBackground = value;
                    NotifyPropertyChanged("CardBackBackground");
                }
            }
        }

        /// <summary>
        /// Returns or sets the amount of time that should pass before automatically showing the next card.
        /// </summary>
        public int AdvanceDelay {
            get {
                return _advanceDelay;
            }
            set {
                if (_advanceDelay != value) {
                    _advanceDelay = value;
                    NotifyPropertyChanged("AdvanceDelay");
                }
            }
        }

        /// <summary>
        /// Returns or sets whether or not play mode is enabled.
        /// </summary>
        public bool PlayMode {
            get {
                return _playMode;
            }
            set {
                if (_playMode != value) {
                    _playMode = value;
                    NotifyPropertyChanged("PlayMode");
                }
            }
        }

        /// <summary>
        /// Returns or sets whether or not prompts should be displayed before advancing the deck.
        /// </summary>
        public bool AutoPrompt {
            get {
                return _autoPrompt;
            }
            set {
                if (_autoPrompt != value) {
                    _autoPrompt = value;
                    NotifyPropertyChanged("AutoPrompt");
                }
            }
        }

        /// <summary>
        /// Returns or sets whether or not displayed images' links should be checked to make sure they're valid.
        /// </summary>
        public bool CheckLinkedImages {
            get {
                return _checkLinkedImages;
            }
            set {
                if (_checkLinkedImages != value) {
                    _checkLinkedImages = value;
                    NotifyPropertyChanged("CheckLinkedImages");
                }
            }
        }

        /// <summary>
        /// Occurs when the value of a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies property changes.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName) {
            // The handler is invoked only when subscribers exist.
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
