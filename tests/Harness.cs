/*
 * Every test starts the app through Start. Start clears the stores, writes the library, resets the
 * console capture and sets the Plugin flags before building App. The XML builders produce the
 * library text that Start writes. Message boxes and child windows show up as prefixed lines in
 * Printed, and the query helpers read the browser, the open dialogs and the card faces. HOME, the
 * console and the Plugin flags are shared statics, so tests run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using Silverlight;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace UltrasoundFlashcards.Tests
{
    /// <summary>
    /// Starts the app as the launcher does, on files a test writes, in a temporary home, and reads what
    /// it shows.
    /// </summary>
    internal static class Harness
    {
        /// <summary>
        /// Two groups with three sets. Liver's three cards let a study move, wrap and shuffle,
        /// while Kidney and Valves hold one card each. No card carries scheduling attributes.
        /// </summary>
        internal static readonly string Standard = Library(
            Group("Abdomen",
                Set("Liver", Card("Liver A", "back A"), Card("Liver B", "back B"), Card("Liver C", "back C")),
                Set("Kidney", Card("Kidney A", "back K"))),
            Group("Heart", Set("Valves", Card("Valve A", "back V"))));

        /// <summary>
        /// Replaced on every Start, so Printed covers only the latest start.
        /// </summary>
        private static StringWriter output = new StringWriter();

        /// <summary>
        /// Runs once before any test, giving the whole run one fresh home folder named by a new
        /// GUID. The library folder and the isolated-storage folder below both fall under it.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "flashcards-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
        }

        internal static string LibraryFolder
        {
            // Read from HOME on each call, so it follows the value the module initializer set.
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents", "UltrasoundFlashcards"); }
        }

        /// <summary>
        /// What the app printed where the host would draw, since it started.
        /// </summary>
        internal static string Printed
        {
            get { return output.ToString(); }
        }

        /// <summary>
        /// Starts the app on the library given, in empty stores unless keepFiles is set.
        /// </summary>
        internal static App Start(string library = null, bool keepFiles = false, bool outOfBrowser = true,
            InstallState installState = InstallState.Installed, bool elevated = true, bool update = false)
        {
            if (!keepFiles)
            {
                // The isolated stores live under the home's .local/share/IsolatedStorage folder.
                // Deleting it along with the library folder starts the app on empty stores.
                string isolated = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".local", "share", "IsolatedStorage");
                // Only folders that exist are deleted, so a first start with nothing on disk does
                // not throw.
                foreach (string folder in new[] { LibraryFolder, isolated }.Where(Directory.Exists))
                    Directory.Delete(folder, true);
                if (library != null)
                    WriteFile(AppSettings.Filename, library);
            }
            // A fresh writer on each start keeps earlier runs' messages out of Printed.
            output = new StringWriter();
            Console.SetOut(output);
            // The flags are set before App is built, because startup picks its page from them.
            Plugin.IsRunningOutOfBrowser = outOfBrowser;
            Plugin.InstallState = installState;
            Plugin.HasElevatedPermissions = elevated;
            Plugin.UpdateAvailable = update;
            return (App)Plugin.Start(() => new App());
        }

        internal static void WriteFile(string path, string text)
        {
            // Paths are relative to the library folder, and missing parent folders are created, so
            // a data file can be written before its folder exists.
            string full = Path.Combine(LibraryFolder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, text);
        }

        /// <summary>
        /// Names and texts are pasted into the XML unescaped, so they must not contain quotes,
        /// ampersands or angle brackets.
        /// </summary>
        internal static string Library(params string[] groups)
        {
            return "<Library>" + string.Concat(groups) + "</Library>";
        }

        internal static string Group(string name, params string[] sets)
        {
            return "<CardGroup Name=\"" + name + "\">" + string.Concat(sets) + "</CardGroup>";
        }

        internal static string Set(string name, params string[] cards)
        {
            return "<CardSet Name=\"" + name + "\">" + string.Concat(cards) + "</CardSet>";
        }

        internal static string Card(string front, string back, string attributes = "", string media = null)
        {
            // attributes goes straight after "<Card ", so it is either empty or a list of whole
            // attributes such as Status="New". Media goes on the Front element only.
            string mediaAttribute = media == null ? "" : " Media=\"" + media + "\"";
            return "<Card " + attributes + "><Front" + mediaAttribute + ">" + Section(front) + "</Front><Back>" + Section(back) + "</Back></Card>";
        }

        internal static string Section(string text)
        {
            return "<Section xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph><Run Text=\"" + text + "\" /></Paragraph></Section>";
        }

        /// <summary>
        /// The dialog of that type that is open, the latest one if several are.
        /// </summary>
        internal static T Dialog<T>() where T : class
        {
            // Null when no such dialog is open.
            return VisualTreeHelper.GetOpenPopups().Select(popup => popup.Child).OfType<T>().LastOrDefault();
        }

        internal static CheckBox SetBox(App app, string name)
        {
            // First check box whose content equals the set name; throws if there is none.
            return app.MainContent.StorageBrowser.LayoutRoot.Children.OfType<CheckBox>().First(box => (string)box.Content == name);
        }

        /// <summary>
        /// Picks the sets in the browser and starts a study of them.
        /// </summary>
        internal static PlayControl Study(App app, params string[] sets)
        {
            // A click toggles the box, so naming a set twice leaves it unselected.
            foreach (string name in sets)
                Input.Click(SetBox(app, name));
            Input.Click(app.MainContent.StudyButton);
            return (PlayControl)app.MainContent.PlayContainer.Content;
        }

        /// <summary>
        /// The text of the card face the study shows.
        /// </summary>
        internal static string Shown(PlayControl play)
        {
            RichTextBox box = ((Canvas)play.CardFaceCanvasContainer.Content).Children.OfType<RichTextBox>().Single();
            return Text(box);
        }

        internal static string Text(RichTextBox box)
        {
            // Joins every descendant's Text attribute in document order. Elements without one give
            // null, which Concat skips, so a text split over two runs still reads as one string.
            return string.Concat(XElement.Parse(box.Xaml).Descendants().Select(run => (string)run.Attribute("Text")));
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            // Polls for up to ten seconds and returns false on timeout, so callers assert the
            // result.
            return Plugin.WaitUntil(condition, TimeSpan.FromSeconds(10));
        }
    }
}
