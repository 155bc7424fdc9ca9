/*
 * A single shared object that decides whether the UI runs in English or in one of the supported
 * languages, and that supplies localized fonts, asset paths and text. The culture is checked once,
 * when the object is built. For non-English cultures, Initialize loads per-font texture and info
 * files and then the textoutput settings file. The settings map each UI file name to items keyed
 * by element id. OverrideLocaleSettings pushes their text into a loaded page tree, using the
 * translation file loaded by LoadLanguage when it has an entry for the item's DupId.
 */
using System;
using System.Collections.Generic;
using com.talrerex.HurricaneXOL.Engine;
using System.Xml;
using System.IO;
using Engine.Base;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GUIEngine
{
    /// <summary>
    /// One localized entry from the settings file: the UI file and element id it targets, default
    /// text, and a DupId that keys its translation.
    /// </summary>
    public class LocalizeItem
    {
        public string File { get; set; }
        public string ItemName { get; set; }
        public bool UserProperty { get; set; }
        public string Text { get; set; }
        public int ReferenceID { get; set; }
        public int DuplicateId { get; set;}
    }


    public class Localization
    {
        private static Localization _instance = new Localization();
        public static Localization Instance { get { return _instance; } }

        /// <summary>
        /// UI file name, then element ReferenceID, then the item.
        /// </summary>
        private Dictionary<string, Dictionary<int, LocalizeItem>> _loadedLocalizer = new Dictionary<string, Dictionary<int, LocalizeItem>>();
        /// <summary>
        /// Translations keyed by DupId; null until LoadLanguage runs and again after an unload.
        /// </summary>
        private Dictionary<int, String> _language;
        private int _currentLocalOffset;

        public int CurrentLocalOffset { get { return _currentLocalOffset; } }
        private Font[] _currentFonts;

        public Font[] CurrentFonts { get { return _currentFonts; } }

        /// <summary>
        /// True only for an English culture to begin with. The constructor also sets it when the
        /// culture's language is not in the supported list.
        /// </summary>
        private bool _english = CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "en";
        private string[] _supportedLanguage = { "en", "ja", "de", "fr", "ko" };

        /// <summary>
        /// A culture whose two-letter name is not in the list, such as "it", falls back to English.
        /// </summary>
        private Localization()
        {
            if (!_english)
            {
                bool found = false;
                for (int c = 0; c < _supportedLanguage.Length; c++)
                {
                    if (_supportedLanguage[c] == CurrentLanguageName)
                    {
                        found = true;
                        break;
                    }
                }
                _english = !found;
            }
        }

        /// <summary>
        /// Uses the translated text when one is loaded for the DupId, otherwise the item's own
        /// Text.
        /// </summary>
        private string GetItemValue(LocalizeItem item)
        {
            if (_language != null && _language.ContainsKey(item.DuplicateId))
            {
                return _language[item.DuplicateId];
            }
            return item.Text;
        }

        /// <summary>
        /// Only ids found under root are changed. UserProperty items set the page's UserProperty on
        /// any page type, while the other items change text only on Label pages.
        /// </summary>
        internal void OverrideLocaleSettings(string fileName, Page root)
        {
            if (_loadedLocalizer.ContainsKey(fileName))
            {
                var page = _loadedLocalizer[fileName];
                foreach (LocalizeItem value in page.Values)
                {
                    Page target = root.GetChildByID(value.ReferenceID);
                    if (target != null)
                    {
                        if (value.UserProperty)
                        {
                            target.UserProperty = GetItemValue(value);
                        }
                        else
                        {
                            Label label = target as Label;
                            if (label != null)
                            {
                                label.Text = GetItemValue(value);
                            }
                        }
                    }
                }
            }
        }

        public string GetUIAssetName(string path)
        {
            if (English)
            {
                return path.Contains("uidata") ? path : FileSystem.Instance.GetUIPathRelative(path);
            }
            else
            {
                // Adds "_" and the language name before the extension, for example "a.png" becomes
                // "a_ja.png" under Japanese. Paths without "uidata" are then resolved through
                // GetUIPathRelative.
                string newName = path.Contains("uidata") ? (Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path) + "_" + CurrentLanguageName + Path.GetExtension(path)) : FileSystem.Instance.GetUIPathRelative(Path.GetDirectoryName(path) + "/" + Path.GetFileNameWithoutExtension(path) + "_" + CurrentLanguageName + Path.GetExtension(path));

                if (File.Exists(newName))
                {
                    return newName;
                }
                else
                {
                    // When no localized file exists, the path is returned unchanged, without going
                    // through GetUIPathRelative.
                    return path;
                }
            }
        }

        public void UnloadLanguage()
        {
            _language = null;
        }

        /// <summary>
        /// Unlike UnloadLanguage, this also drops all per-file settings.
        /// </summary>
        public void UnloadAll()
        {
            _language = null;
            _loadedLocalizer.Clear();
        }

        /// <summary>
        /// Replaces any earlier translations. Each Trans node gives an Id and a Value; a missing or
        /// unreadable Id leaves the id at 0, and a later node with the same id overwrites an
        /// earlier one. Returns false, after a warning, when the file cannot be opened or parsed.
        /// </summary>
        public bool LoadLanguage(string lang)
        {
            try
            {
                if (_language == null)
                {
                    _language = new Dictionary<int, string>();
                }
                else
                {
                    _language.Clear();
                }
                XmlDocument doc = new XmlDocument();
                using (Stream stream = FileSystem.Instance.LoadStream(PackingOptions.NonPacked, lang))
                {
                    doc.Load(stream);
                }

                XmlNodeList nodeList = doc.SelectNodes("HurricaneX/Trans");
                foreach (XmlNode node in nodeList)
                {
                    int id = 0;
                    string text = string.Empty;
                    foreach (XmlNode c in node.ChildNodes)
                    {
                        try
                        {
                            if (c.Name == "Id")
                            {
                                id = Convert.ToInt32(c.InnerText);
                            }
                            else if (c.Name == "Value")
                            {
                                text = c.InnerText;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Instance.Warn("Load translation failed for item {0}", ex.Message);
                        }
                    }
                    _language[id] = text;
                }
                return true;
            }
            catch (Exception exp)
            {
                Log.Instance.Warn("Load language failed {0}", exp.Message);
                return false;
            }
        }

        /// <summary>
        /// Settings already held are cleared even when the new file fails to load, and in that case
        /// the method returns false.
        /// </summary>
        public bool LoadLocalizedSettings(string settingPage)
        {
            _loadedLocalizer.Clear();
            try
            {
                XmlDocument doc = new XmlDocument();
                using (Stream stream = FileSystem.Instance.LoadStream(PackingOptions.NonPacked, settingPage))
                {
                    doc.Load(stream);
                }

                XmlNodeList nodeList = doc.SelectNodes("HurricaneX/LocalizedItems/LocalizedItem");
                foreach (XmlNode node in nodeList)
                {
                    LocalizeItem li = LoadSettings(node);
                    RegisterSetting(li);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ApplyLoadedSettings(string folder)
        {
            // Searches the top folder only. Each .ui file is loaded and written back to the same
            // path.
            foreach (string file in Directory.GetFiles(folder, "*.ui"))
            {
                Page page = Page.FromFile(file, false, false);
                Page.SaveToFile(file, page);
            }
        }

        public string CurrentLanguageName
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }
        }

        public void Initialize(Display display, string contentRoot)
        {
            if (!English)
            {
                // One slot per display font. A slot stays null when its .inf file or .dds texture
                // is missing.
                _currentFonts = new Font[Display.FontNames.Length];
                for (int c = 0; c < _currentFonts.Length; c++)
                {
                    // Builds the base name contentRoot + "locale/" + font name + "_" + language;
                    // the .inf and .dds files share it.
                    string des = contentRoot + "locale/" + Display.FontNames[c] + "_" + CurrentLanguageName;
                    string inf = des + ".inf";

                    if (File.Exists(inf))
                    {
                        Texture2D ft = display.GetRawTexture(des + ".dds");
                        if (ft != null)
                        {
                            FileStream fs = File.OpenRead(inf);
                            byte[] buffer = new byte[fs.Length];
                            fs.Read(buffer, 0, buffer.Length);
                            fs.Close();
                            _currentFonts[c] = new Font(ft, buffer);
                        }
                    }
                }
                LoadLanguageSettings(contentRoot);
            }
        }

        private void LoadLanguageSettings(string contentRoot)
        {
            // The settings file is always uidata\textoutput.xml under the content root.
            string des = string.Format("{0}uidata\\textoutput.xml", contentRoot);
            Localization.Instance.LoadLocalizedSettings(des);
        }

        public bool English
        {
            get
            {
                return _english;
            }
        }

        private void RegisterSetting(LocalizeItem li)
        {
            Dictionary<int, LocalizeItem> list;

            // Groups the items by UI file, creating each file's table on first use.
            if (!_loadedLocalizer.TryGetValue(li.File, out list))
            {
                list = new Dictionary<int, LocalizeItem>();
                _loadedLocalizer[li.File] = list;
            }

            // A later item with the same file and id replaces the earlier one.
            list[li.ReferenceID] = li;
        }

        private LocalizeItem LoadSettings(XmlNode item)
        {
            LocalizeItem li = new LocalizeItem();
            foreach (XmlNode node in item.ChildNodes)
            {
                try
                {
                    if (node.Value == string.Empty)
                    {
                        continue;
                    }
                    if (node.Name == "File")
                    {
                        li.File = node.InnerText;
                    }
                    else if (node.Name == "Name")
                    {
                        li.ItemName = node.InnerText;
                    }
                    else if (node.Name == "Value")
                    {
                        li.Text = node.InnerText;
                    }
                    else if (node.Name == "UserProperty")
                    {
                        li.UserProperty = bool.Parse(node.InnerText);
                    }
                    else if (node.Name == "Id")
                    {
                        li.ReferenceID = Int32.Parse(node.InnerText);
                    }
                    else if (node.Name == "DupId")
                    {
                        li.DuplicateId = Int32.Parse(node.InnerText);
                    }
                }
                catch (Exception)
                {
                }
            }
            return li;
        }

    }
}
