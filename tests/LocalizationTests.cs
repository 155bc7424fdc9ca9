/*
 * Checks Localization and PageLocalizer against files written into the temporary content folder.
 * Settings files list LocalizedItem entries that tie a page file and control ID to a DupId and a
 * default text. Language files map DupIds to translated text, and pages loaded afterwards show
 * those texts. Localization.Instance is process-wide state, so each test that loads into it
 * unloads in a finally block, and the assembly runs tests one at a time. Other tests cover failed
 * loads, a German culture setup, and extracting items and translations from saved pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Engine.Base;
using GUIEngine;
using Xunit;

namespace GUIEngine.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Collects the logged messages so a test can check which warnings were written.
        /// </summary>
        private class WarningLog : ILogger
        {
            public readonly List<string> Lines = new List<string>();
            public ILogger NextLogger { get; set; }
            public void WriteLine(Log.Category category, string message) { Lines.Add(message); }
            public void Close() { }
        }

        // A menu: two labels and a panel whose user property is a hint, with the IDs the settings name.
        private static Panel Menu()
        {
            Panel root = new Panel();
            Label start = new Label();
            start.ID = 1;
            start.Name = "start";
            start.Text = "Start";
            Label quit = new Label();
            quit.ID = 2;
            quit.Name = "quit";
            quit.Text = "Quit";
            Panel box = new Panel();
            box.ID = 3;
            box.Name = "box";
            box.UserProperty = "hint";
            // quit sits inside box, so ID 2 has to be found below the first level of the tree.
            box.AddChild(quit);
            root.AddChild(start);
            root.AddChild(box);
            return root;
        }

        /// <summary>
        /// Builds one LocalizedItem. Name is always n, because the tests here match controls by ID.
        /// </summary>
        private static string Item(string file, int id, int dupId, string value, bool userProperty = false)
        {
            return "<LocalizedItem><File>" + file + "</File><Name>n</Name><Value>" + value + "</Value><Id>" + id
                + "</Id><DupId>" + dupId + "</DupId><UserProperty>" + (userProperty ? "true" : "false")
                + "</UserProperty></LocalizedItem>";
        }

        private static void WriteSettings(string path, params string[] items)
        {
            // Wraps the given items in the root element and the LocalizedItems element.
            File.WriteAllText(path, "<HurricaneX><LocalizedItems>" + string.Concat(items) + "</LocalizedItems></HurricaneX>");
        }

        private static string LabelText(Page root, int id)
        {
            return ((Label)root.GetChildByID(id)).Text;
        }

        [Fact]
        public void LoadedPagesTakeLocalizedTextsAndApplyRewritesFiles()
        {
            using (GameContent game = new GameContent())
            {
                try
                {
                    Page.SaveToFile(game.UiPath("menu.ui"), Menu());
                    Page.SaveXML(game.UiPath("menu.xml"), Menu());
                    // Item 99 names no control and shares DupId 7, and the item for
                    // uidata/menu.xml applies only to the XML page.
                    WriteSettings(game.UiPath("text.xml"),
                        Item("menu.ui", 1, 7, "Begin"), Item("menu.ui", 2, 8, "Leave"),
                        Item("menu.ui", 3, 9, "tip", true), Item("menu.ui", 99, 7, "nobody"),
                        Item("uidata/menu.xml", 2, 7, "Begin"));
                    // Translations exist only for DupIds 7 and 9, so DupId 8 keeps its item's
                    // Value.
                    File.WriteAllText(game.UiPath("de.xml"), "<HurricaneX><Trans><Id>7</Id><Value>Anfangen</Value></Trans>"
                        + "<Trans><Id>9</Id><Value>Tipp</Value></Trans></HurricaneX>");

                    Assert.True(Localization.Instance.LoadLocalizedSettings("uidata/text.xml"));
                    Assert.True(Localization.Instance.LoadLanguage("uidata/de.xml"));

                    // by ID: the translation of the DupId where the language has one, else the item's Value
                    Page binary = Page.FromFile("menu.ui");
                    Assert.Equal("Anfangen", LabelText(binary, 1));
                    Assert.Equal("Leave", LabelText(binary, 2));
                    // The item marked as a user property replaces the panel's UserProperty instead
                    // of a label's text.
                    Assert.Equal("Tipp", binary.GetChildByID(3).UserProperty);

                    // an XML page is known by its path as given; items of other files leave it alone
                    Page xml = Page.FromXML("uidata/menu.xml");
                    // There is no item for label 1 of uidata/menu.xml, so it keeps Start.
                    Assert.Equal("Start", LabelText(xml, 1));
                    Assert.Equal("Anfangen", LabelText(xml, 2));

                    // Writes the loaded texts into the page files under uidata, so after UnloadAll
                    // the reload below shows texts taken from the file itself.
                    Localization.Instance.ApplyLoadedSettings(Path.Combine(game.Root, "uidata"));
                    Localization.Instance.UnloadAll();
                    // Loaded by full path with both flags false, and the translation still shows
                    // because it was saved into the file.
                    Page saved = Page.FromFile(game.UiPath("menu.ui"), false, false);
                    Assert.Equal("Anfangen", LabelText(saved, 1));
                    Assert.Equal("Tipp", saved.GetChildByID(3).UserProperty);
                }
                finally
                {
                    Localization.Instance.UnloadAll();
                }
            }
        }

        [Fact]
        public void MissingSettingsOrLanguageFileReturnsFalse()
        {
            using (GameContent game = new GameContent())
            {
                WarningLog log = new WarningLog();
                Log.Instance.AppendLogger(log);
                try
                {
                    Assert.False(Localization.Instance.LoadLocalizedSettings("uidata/none.xml"));
                    Assert.False(Localization.Instance.LoadLanguage("uidata/none.xml"));
                    // Both loads fail, but only the language load writes a line with this start.
                    // Single fails if there are none or two.
                    Assert.Single(log.Lines, line => line.StartsWith("Load language failed"));
                }
                finally
                {
                    Localization.Instance.UnloadAll();
                }
            }
        }

        [Fact]
        public void GermanCultureFindsItsFontsSettingsAndPages()
        {
            // Kept so the finally block can restore the culture for later tests.
            CultureInfo culture = CultureInfo.CurrentCulture;
            using (GameContent game = new GameContent())
            {
                try
                {
                    CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                    // The non-public constructor gives a fresh Localization, created after the
                    // culture switch and separate from Localization.Instance.
                    Localization german = (Localization)Activator.CreateInstance(typeof(Localization), true);

                    string locale = Path.Combine(game.Root, "locale");
                    Directory.CreateDirectory(locale);
                    // Font info for the first font name with the _de suffix. 0xFE reads back as
                    // -2, so the bytes are taken as signed, and the four values form two points.
                    File.WriteAllBytes(Path.Combine(locale, "Default_de.inf"), new byte[] { 0xFE, 20, 3, 30 });
                    game.WriteTexture(Path.Combine(locale, "Default_de.dds"), 256, 128);
                    Page.SaveToFile(game.UiPath("menu.ui"), Menu());
                    // The assertion below shows that Initialize reads textoutput.xml. With no
                    // language loaded, the item's Value Anfangen is what shows.
                    WriteSettings(game.UiPath("textoutput.xml"), Item("menu.ui", 1, 0, "Anfangen"));

                    german.Initialize(game.Display, game.Root + "/");

                    // There is one slot for each name in Display.FontNames, and slot 1 has no _de
                    // files here, so it stays null.
                    Assert.Equal(Display.FontNames.Length, german.CurrentFonts.Length);
                    Font font = german.CurrentFonts[0];
                    // The texture comes from Default_de.dds, which is 256 wide.
                    Assert.Equal(256, font.Texture.Width);
                    Assert.Equal(new[] { -2, 20, 3, 30 }, font.CharacterInfoArray.SelectMany(p => new[] { p.X, p.Y }));
                    Assert.Null(german.CurrentFonts[1]);
                    Assert.Equal("Anfangen", LabelText(Page.FromFile("menu.ui"), 1));

                    // the language's own file where there is one, else the path as it came
                    File.WriteAllText(game.UiPath("menu_de.ui"), "");
                    // menu_de.ui exists, so the full path gains the _de suffix, and a relative
                    // name resolves to the same file.
                    Assert.Equal(game.UiPath("menu_de.ui"), german.GetUIAssetName(game.UiPath("menu.ui")));
                    Assert.Equal(game.UiPath("menu_de.ui"), Path.GetFullPath(german.GetUIAssetName("menu.ui")));
                    // help.ui comes back exactly as it was passed.
                    Assert.Equal("help.ui", german.GetUIAssetName("help.ui"));
                }
                finally
                {
                    // Restored even when an assertion fails, because the changed culture would
                    // otherwise stay on this thread for later tests.
                    CultureInfo.CurrentCulture = culture;
                    Localization.Instance.UnloadAll();
                }
            }
        }

        [Fact]
        public void ExtractPathWritesItemsAndTranslationsThatLoadBack()
        {
            using (GameContent game = new GameContent())
            {
                try
                {
                    Panel menu = Menu();
                    // A second label with the same text as label 1, so that equal texts share one
                    // DupId.
                    Label again = new Label();
                    again.ID = 4;
                    again.Name = "again";
                    again.Text = "Start";
                    menu.AddChild(again);
                    Page.SaveToFile(game.UiPath("menu.ui"), menu);
                    Directory.CreateDirectory(game.UiPath("sub"));
                    Panel other = new Panel();
                    Label back = new Label();
                    back.ID = 1;
                    back.Name = "back";
                    back.Text = "Back";
                    other.AddChild(back);
                    // A page in a subfolder shows that ExtractPath with true also searches
                    // subfolders.
                    Page.SaveToFile(game.UiPath("sub/other.ui"), other);
                    string items = Path.Combine(game.Root, "items.xml");
                    string trans = Path.Combine(game.Root, "trans.xml");

                    // Writes every item to items.xml and one translation entry for each distinct
                    // text to trans.xml.
                    new PageLocalizer().ExtractPath(Path.Combine(game.Root, "uidata"), true, items, trans);

                    var found = XDocument.Load(items).Root.Element("LocalizedItems").Elements("LocalizedItem")
                        .Select(i => (string)i.Element("File") + ":" + (string)i.Element("Id") + ":" + (string)i.Element("Name")
                            + ":" + (string)i.Element("Value") + ":" + (string)i.Element("UserProperty")).OrderBy(s => s);
                    // File holds only the file name, so sub/other.ui is listed as other.ui, and
                    // the user property hint is listed with UserProperty true.
                    Assert.Equal(new[] { "menu.ui:1:start:Start:false", "menu.ui:2:quit:Quit:false", "menu.ui:3:box:hint:true",
                        "menu.ui:4:again:Start:false", "other.ui:1:back:Back:false" }, found);
                    // ToDictionary throws on a repeated Value, so this also checks that each text
                    // appears only once.
                    Dictionary<string, string> texts = XDocument.Load(trans).Root.Elements("Trans")
                        .ToDictionary(t => (string)t.Element("Value"), t => (string)t.Element("Id"));
                    // Ordinal order puts upper-case letters before lower-case ones, so hint comes
                    // last.
                    Assert.Equal(new[] { "Back", "Quit", "Start", "hint" }, texts.Keys.OrderBy(s => s, StringComparer.Ordinal));

                    // round trip: the translator's German for "Start" reaches both labels that share its DupId
                    XDocument german = XDocument.Load(trans);
                    german.Root.Elements("Trans").Single(t => (string)t.Element("Value") == "Start").Element("Value").Value = "Anfangen";
                    german.Save(trans);
                    // The extracted files load back by full path, the same way hand-written files
                    // do.
                    Assert.True(Localization.Instance.LoadLocalizedSettings(items));
                    Assert.True(Localization.Instance.LoadLanguage(trans));
                    Page page = Page.FromFile("menu.ui");
                    Assert.Equal("Anfangen", LabelText(page, 1));
                    Assert.Equal("Anfangen", LabelText(page, 4));
                    // Quit's translation was left unchanged, so it keeps its English text.
                    Assert.Equal("Quit", LabelText(page, 2));
                }
                finally
                {
                    Localization.Instance.UnloadAll();
                }
            }
        }

        [Fact]
        public void ExtractPathOfMissingFolderWritesNothing()
        {
            using (GameContent game = new GameContent())
            {
                // the game's process: the default trace listener alone, its assert dialog turned off
                TraceListener[] listeners = new TraceListener[Trace.Listeners.Count];
                // Copies the listeners so the finally block can put them back.
                Trace.Listeners.CopyTo(listeners, 0);
                Trace.Listeners.Clear();
                DefaultTraceListener listener = new DefaultTraceListener();
                // With the dialog off, any failed Trace or Debug assert during the call is written
                // out instead of opening a window.
                listener.AssertUiEnabled = false;
                Trace.Listeners.Add(listener);
                try
                {
                    string items = Path.Combine(game.Root, "items.xml");
                    string trans = Path.Combine(game.Root, "trans.xml");
                    // The folder does not exist, so neither output file may be created.
                    new PageLocalizer().ExtractPath(Path.Combine(game.Root, "missing"), true, items, trans);
                    Assert.False(File.Exists(items));
                    Assert.False(File.Exists(trans));
                }
                finally
                {
                    // Puts back the listeners that were saved before the test.
                    Trace.Listeners.Clear();
                    Trace.Listeners.AddRange(listeners);
                }
            }
        }
    }
}
