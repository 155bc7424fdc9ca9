/*
 * Loads bitmap fonts and image-atlas entries described by a UI XML file. FontManager.Init reads
 * the XML. Each Font element becomes a FontEx built from the textures in its directory plus a
 * binary .info table of glyph rectangles, and each Image element feeds a binary table of named
 * ImageInfo regions. The lookups GetFont, GetCharinfo and GetImageInfo return null, or a fallback
 * font, instead of throwing on unknown keys. Font is a separate, simpler glyph table built from a
 * byte array.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using com.talrerex.HurricaneXOL.Engine;
namespace GUIEngine
{
    public class Font
    {
        private Texture2D _tex = null;
        private Point[] _characterInfoArray = null;

        public Font(Texture2D tex, byte[] infos)
        {
            _tex = tex;

            _characterInfoArray = new Point[infos.Length / 2];

            for (int c = 0; c < _characterInfoArray.Length; ++c)
            {
                // Each glyph takes two bytes: the first is read as signed (-128..127) and the
                // second as unsigned (0..255). An odd trailing byte is dropped by the halved
                // length.
                _characterInfoArray[c] = new Point((sbyte)infos[c * 2], infos[c * 2 + 1]);
            }
        }

        public Texture2D Texture
        {
            get
            {
                return _tex;
            }
        }

        public Point[] CharacterInfoArray
        {
            get
            {
                return _characterInfoArray;
            }
        }

        public bool IsNumberFont
        {
            get
            {
                // True only for a table of exactly 10 entries, which means 20 input bytes.
                return _characterInfoArray.Length == 10;
            }
        }
    }

    public class FontManager
    {
        private Display _display;
        GraphicsDevice _device;
        public FontManager(GraphicsDevice device,  Display display)
        {
            _device = device;
            _display = display;
        }

        private System.Collections.Hashtable m_fonts = new System.Collections.Hashtable();
        public FontEx GetFont(string fontname)
        {
            // Hashtable returns null for an unknown key. The fallback then returns whichever font
            // enumerates first, an order Hashtable does not define. With no fonts loaded, the
            // result is null.
            FontEx font = m_fonts[fontname] as FontEx;
            if (font == null)
            {
                foreach (FontEx item in m_fonts.Values)
                {
                    return item;
                }
            }
            return font;
        }

        public void Init(string xmlfilename)
        {
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            using(System.IO.Stream stream = FileSystem.Instance.LoadUIStream(xmlfilename))
            {

                xml.Load(stream);
            }
            // Every Fonts element is processed. Only its direct Font and Image children are read;
            // other child nodes are ignored.
            System.Xml.XmlNodeList list = xml.GetElementsByTagName("Fonts");
            System.Collections.IEnumerator enumerator = list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                System.Xml.XmlNode node = (System.Xml.XmlNode)enumerator.Current;
                System.Xml.XmlNodeList childnodelist = node.ChildNodes;
                foreach(System.Xml.XmlNode childnode in childnodelist)
                {

                    if (childnode.Name == "Font")
                    {
                        string fontname = childnode.Attributes["name"].Value;
                        string dir = childnode.Attributes["dir"].Value;
                        // Backslashes become forward slashes so the paths are built under
                        // uidata/<dir>/. The glyph table is <name>.info in that directory.
                        dir = dir.Replace('\\', '/');
                        string infofile = "uidata/"+dir + "/" + fontname + ".info"; 
                        FontEx fontex = new FontEx(fontname, "uidata/"+dir + "/", new System.IO.BinaryReader(FileSystem.Instance.LoadStream(PackingOptions.Packing, infofile)), _device, _display);
                        // A later Font with the same name replaces the earlier one.
                        m_fonts[fontname] = fontex;
                    }
                    else if(childnode.Name == "Image")
                    {
                        string infofilename = childnode.Attributes["infofilename"].Value;
                        string dir = childnode.Attributes["dir"].Value;
                        dir = dir.Replace('\\', '/');
                        LoadImage("uidata/"+dir, infofilename);
                    }
                }
            }
        }

        /// <summary>
        /// One named texture rectangle with frame timing, filled in by LoadImage.
        /// </summary>
        public class ImageInfo
        {
            public string infoname;
            public Texture2D ptexture;//图片名称(带路径)
            public ushort startX;//图片区域左边坐标
            public ushort startY;//图片区域上边坐标
            public ushort width;//图片区域宽度
            public ushort height;//图片区域高度
            public int frameTime;//帧间隔时间
            public int num;//图片郑数
        }
        private void LoadImage(string dir, string infofilename)
        {
            System.IO.BinaryReader reader = new System.IO.BinaryReader(FileSystem.Instance.LoadStream(PackingOptions.Packing, dir + "/" + infofilename));
            // Layout: an Int32 count, then per entry two strings (entry name, image file) followed
            // by six Int32 values (x, y, width, height, frame time, frame count).
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                ImageInfo info = new ImageInfo();
                info.infoname = reader.ReadString();
                string imagename = reader.ReadString();
                // The texture path joins dir and the image name with a backslash, whereas the info
                // file path uses forward slashes.
                info.ptexture = _display.GetRawTexture(dir + "\\"+imagename);
                // Convert.ToUInt16 throws OverflowException for any value outside 0..65535.
                info.startX = Convert.ToUInt16(reader.ReadInt32());
                info.startY = Convert.ToUInt16(reader.ReadInt32());
                info.width = Convert.ToUInt16(reader.ReadInt32());
                info.height = Convert.ToUInt16(reader.ReadInt32());
                info.frameTime = reader.ReadInt32();
                info.num = reader.ReadInt32();
                // Dictionary.Add throws on an entry name that is already loaded, including one
                // that came from a different Image file.
                _imageinfos.Add(info.infoname, info);
            }
            reader.Close();
        }

        private Dictionary<string, ImageInfo> _imageinfos = new Dictionary<string, ImageInfo>();
        public ImageInfo GetImageInfo(string imagename)
        {
            ImageInfo info;
            if(_imageinfos.TryGetValue(imagename, out info))
            {
                return info;
            }
            return null;
        }

        public System.Collections.ICollection GetFontList()
        {
            // This is the table's live key collection, not a snapshot.
            return m_fonts.Keys;
        }
    }

    public class FontEx
    {
        string _fontname;
        private string FontName
        {
            get
            {
                return _fontname;
            }
        }

        System.Collections.Hashtable _textures = new System.Collections.Hashtable();

        Dictionary<int, CharInfo> _chars = new Dictionary<int, CharInfo>();

        public FontEx(string fontname, string texturepathname, System.IO.BinaryReader info, GraphicsDevice device, Display display)
        {
            _fontname = fontname;

            // Every .dds or .xnb file in the directory is a glyph page. Its name before the first
            // dot must parse as an integer page id, or Convert.ToInt32 throws. The extension test
            // is case-sensitive.
            System.Collections.Generic.List<string> files = FileSystem.Instance.GetFiles(PackingOptions.Packing, texturepathname);
            foreach (string item in files)
            {
                System.IO.FileInfo finfo = new System.IO.FileInfo(item);
                if (finfo.Extension == ".dds" || finfo.Extension == ".xnb")
                {
                    Texture2D texture = display.GetRawTexture(item);
                    string name = finfo.Name.Split('.')[0];
                    int id = Convert.ToInt32(name);
                    _textures[id] = texture;
                }
            }

            // Glyph table layout: an Int32 count, then per glyph an Int32 code, a byte page id and
            // four UInt16 values for the rectangle.
            int count = info.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                CharInfo cinfo = new CharInfo();
                cinfo.charcode = info.ReadInt32();
                cinfo.ptextureid = info.ReadByte();
                // ptextureid is an int, so its boxed key equals the boxed int keys stored above. A
                // page id with no loaded texture gives a null texture.
                cinfo.ptexture = _textures[cinfo.ptextureid] as Texture2D;
                cinfo.startX = info.ReadUInt16();
                cinfo.startY = info.ReadUInt16();
                cinfo.width = info.ReadUInt16();
                cinfo.height = info.ReadUInt16();
                // If a character code appears twice, the last entry wins.
                _chars[cinfo.charcode] = cinfo;
            }
            // The reader is closed here, so ownership of the info stream passes to this
            // constructor.
            info.Close();
        }

        

        public class CharInfo
        {
            public int charcode;
            public Texture2D ptexture;
            public int ptextureid;
            public ushort startX;//图片区域左边坐标
            public ushort startY;//图片区域上边坐标
            public ushort width;//图片区域宽度
            public ushort height;//图片区域高度
        }
        /// <summary>
        /// Returns null for a code that has no glyph.
        /// </summary>
        public CharInfo GetCharinfo(int unicode)
        {
            if (_chars.ContainsKey(unicode))
                return _chars[unicode];
            else
                return null;
        }
    }
}
