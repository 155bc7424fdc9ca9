/*
 * Keeps a global table of named text styles loaded from an XML file. Label looks styles up by the
 * name written after the colon in a [text:format] tag. Each style records which of size, colour,
 * highlight and border colour it overrides, and only those are applied. Init must run before any
 * lookup.
 */
using System;
using System.Collections.Generic;
using com.talrerex.HurricaneXOL.Engine;
using System.Xml;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GUIEngine
{
    public class LabelFormat
    {
        /// <summary>
        /// Each *change flag says whether the value after it replaces the label's own; values whose
        /// flag is unset are ignored.
        /// </summary>
        public bool sizechange;
        public int size;
        public bool colorchange;
        public Color color;
        public bool highlightchange;
        public Color highLightColor;
        public bool borderchange;
        public Color borderColor;
        public string name;
        public LabelFormat(XmlNode node)
        {
            // The name attribute is required; a node without it throws here.
            name = node.Attributes["name"].Value;
            if (node.Attributes["size"] != null)
            {
                sizechange = true;
                size = Convert.ToInt32(node.Attributes["size"].Value);
            }
            if (node.SelectSingleNode("color") != null)
            {
                colorchange = true;
                color = Page.ReadColor(node, "color");
            }
            if (node.SelectSingleNode("highcolor") != null)
            {
                highlightchange = true;
                highLightColor = Page.ReadColor(node, "highcolor");
            }
            if (node.SelectSingleNode("bodercolor") != null)
            {
                borderchange = true;
                borderColor = Page.ReadColor(node, "bodercolor");
            }
        }


        #region static
        static Dictionary<string, LabelFormat> _formats;
        public static LabelFormat GetLabelFormat(string formatname)
        {
            // _formats is null until Init runs, so a lookup before then throws.
            if (_formats.ContainsKey(formatname))
            {
                return _formats[formatname];
            }
            return null;
        }

        public static void Init(string xmlfilename)
        {
            // A new table replaces any earlier one, so calling Init again drops styles missing
            // from the new file.
            _formats = new Dictionary<string, LabelFormat>();
            XmlDocument doc = new XmlDocument();
            using (Stream s = FileSystem.Instance.LoadUIStream(xmlfilename))
            {
                doc.Load(s);
            }
            // Formats elements are found anywhere in the document. Each of their child elements
            // becomes one style, while comments and text nodes are skipped.
            XmlNodeList list = doc.GetElementsByTagName("Formats");
            foreach (XmlNode formatsNode in list)
            {
                foreach (XmlNode node in formatsNode)
                {
                    if (!(node is XmlElement))
                        continue;
                    LabelFormat format = new LabelFormat(node);
                    // Dictionary.Add throws on a repeated name, so each style name must be unique.
                    _formats.Add(format.name, format);
                }
            }
        }
        #endregion

    }
}
