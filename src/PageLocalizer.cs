/*
 * Scans UI page files and turns every label text and every non-empty user property into a
 * localization record. It then writes the records to one XML file and the unique strings to a
 * second XML file. Identical strings share one DuplicateId through _dupMapping, which ExtractPath
 * clears once and then fills across every file in the run, so the same text in two files gets the
 * same id. Each page loaded by Page.FromFile is walked recursively, and any existing output file
 * is first renamed to a backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace GUIEngine {
    public class PageLocalizer{
        public void ExtractPath(string directory, bool recursive, string resultConfig, string resultDup) {
            // If the directory is missing, this is reported through Trace.Fail and nothing is
            // written. recursive decides whether subfolders are also searched for *.ui files.
            DirectoryInfo dinfo = new DirectoryInfo(directory);
            if (!dinfo.Exists) {
                Trace.Fail("file does not exist!", directory);
                return;
            }
            FileInfo[] infos = dinfo.GetFiles("*.ui", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            List<LocalizeItem> list = new List<LocalizeItem>();
            // Clearing here, once per run rather than per file, is what lets duplicate ids be
            // shared between files.
            _dupMapping.Clear();
            for (int i = 0; i < infos.Length; i++) {
                ExtractStrings(infos[i], list);
            }
            SaveToFile(list, resultConfig);
            SaveDupLang(_dupMapping, resultDup);
        }

        private void SaveDupLang(Dictionary<int, string> dupMapping, string resultDup) {
            FileInfo info = new FileInfo(resultDup);
            if (info.Exists) {
                // The existing file is renamed to <name>_<TickCount>.backup, so earlier output is
                // kept rather than overwritten.
                string newFilename = String.Format("{0}_{1}.backup", resultDup, Environment.TickCount);
                File.Move(resultDup, newFilename);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            // Output is a HurricaneX root with one Trans element per unique string, each holding
            // Id and Value, in dictionary enumeration order.
            XmlWriter myWriter = XmlWriter.Create(resultDup, settings);
            myWriter.WriteStartElement("HurricaneX");
            
            foreach (int id in dupMapping.Keys) {
                myWriter.WriteStartElement("Trans");
                myWriter.WriteElementString("Id", id.ToString());
                myWriter.WriteElementString("Value", dupMapping[id]);
                myWriter.WriteEndElement();
            }
            
            myWriter.WriteEndElement();
            myWriter.Flush();
            myWriter.Close();
        }

        private void SaveToFile(List<LocalizeItem> results, string resultConfig) {
            FileInfo info = new FileInfo(resultConfig);
            if (info.Exists) {
                string newFilename = String.Format("{0}_{1}.backup", resultConfig, Environment.TickCount);
                File.Move(resultConfig, newFilename);
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "\t";
            // Output nests HurricaneX, then LocalizedItems, then one LocalizedItem per record in
            // list order.
            XmlWriter myWriter = XmlWriter.Create(resultConfig, settings);
            myWriter.WriteStartElement("HurricaneX");
            myWriter.WriteStartElement("LocalizedItems");

            foreach (LocalizeItem item in results) {
                WriteItem(item, myWriter);
            }

            myWriter.WriteEndElement();
            myWriter.WriteEndElement();
            myWriter.Flush();
            myWriter.Close();
        }

        private void WriteItem(LocalizeItem item, XmlWriter myWriter) {
            myWriter.WriteStartElement("LocalizedItem");
            myWriter.WriteElementString("File", item.File);
            myWriter.WriteElementString("Name", item.ItemName);
            myWriter.WriteElementString("Value", item.Text);
            // Id is the page ID and DupId is the key into the duplicate-strings file; UserProperty
            // is written as the literal true or false.
            myWriter.WriteElementString("Id", item.ReferenceID.ToString());
            myWriter.WriteElementString("DupId", item.DuplicateId.ToString());
            myWriter.WriteElementString("UserProperty", item.UserProperty ? "true" : "false");
            myWriter.WriteEndElement();
        }

        public bool ExtractStrings(string uiFileName, List<LocalizeItem> localizeItems) {
            // Returns false only when the file does not exist; the FileInfo overload returns true
            // once the page has loaded.
            FileInfo info = new FileInfo(uiFileName);
            if (!info.Exists) {
                return false;
            }
            return ExtractStrings(info, localizeItems);
        }

        public bool ExtractStrings(FileInfo fi, List<LocalizeItem> localizeItems) {
            Page page = Page.FromFile(fi.FullName, true, false);
            GetPageStrings(page, fi.Name, localizeItems, 0);
            return true;
        }

        private void GetPageStrings(Page page, string fileName, List<LocalizeItem> localizeItems, int depth) {
            // depth is 1 for the root page's direct children. Nesting deeper than 20 levels is
            // reported via Trace.Fail and that branch is skipped, while records already collected
            // are kept.
            depth++;
            if (depth > 20) {
                Trace.Fail("GetPageStrings::Stack Overflow!", "support at most 20 recursive");
                return;
            }
            for (int i = 0; i < page.ChildCount; i++) {
                Page child = page.GetChild(i);
                // A Label gives one record holding its text. A child with a user property gives a
                // further record flagged UserProperty, so a label that has both yields two
                // records.
                if (child is Label) {
                    Label label = child as Label;
                    if (label != null) {
                        LocalizeItem item = CreateLocalizeItem(fileName, label.Name, label.Text, child.ID);
                        localizeItems.Add(item);
                    }
                }
                if (!string.IsNullOrEmpty(child.UserProperty)) {
                    localizeItems.Add(CreateLocalizeItem(fileName, child.Name, true, child.UserProperty, child.ID));
                }
                if (child.ChildCount > 0) {
                    GetPageStrings(child, fileName, localizeItems, depth);
                }
            }
        }

        private int GetMappingKey() {
            // Starts at Count and steps up to the first unused key. Here keys are added from 0
            // upward without gaps, so Count is normally free: with keys 0 and 1, a new string gets
            // 2.
            int key = _dupMapping.Count;
            while (_dupMapping.ContainsKey(key)) {
                key++;
            }
            return key;
        }

        private LocalizeItem CreateLocalizeItem(string fileName, string itemName, bool isUserProperty, string value, int id) {
            LocalizeItem item = new LocalizeItem();
            item.File = fileName;
            item.ItemName = itemName;
            item.UserProperty = isUserProperty;
            item.Text = value;
            item.ReferenceID = id;

            bool isDuplicate = false;
            // The comparison is exact and case-sensitive. A text is added to the mapping only when
            // no entry matches it, so at most one key can match.
            foreach (int key in _dupMapping.Keys) {
                if (_dupMapping[key] == item.Text) {
                    isDuplicate = true;
                    item.DuplicateId = key;
                }
            }
            if (!isDuplicate) {
                item.DuplicateId = GetMappingKey();
                _dupMapping[item.DuplicateId] = item.Text;
            }

            return item;
        }
        private LocalizeItem CreateLocalizeItem(string fileName, string itemName, string defaultValue, int id) {
            return CreateLocalizeItem(fileName, itemName, false, defaultValue, id);
        }
        /// <summary>
        /// Maps each DuplicateId to its text; it is shared by all calls until ExtractPath clears
        /// it.
        /// </summary>
        Dictionary<int, string> _dupMapping = new Dictionary<int, string>();
    }
}
