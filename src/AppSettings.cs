namespace UltrasoundFlashcards {
    /// <summary>
    /// Names the card library's files within a store.
    /// </summary>
    public static class AppSettings {
        /// <summary>
        /// The data file: the card library, one XML document of card groups, their card sets and their
        /// cards.
        /// </summary>
        public const string Filename = "Flashcards.xml";

        /// <summary>
        /// The folder beside the data file holding the data files that cards name, such as videos.
        /// </summary>
        public const string DirPracticeSessions = "PracticeSessions";
    }
}
