/*
 * Base for controls that draw a texture. It holds the image file name, a texture cache that
 * subclasses fill lazily in Draw, and the blend mode, and it saves File and BlendMode ahead of the
 * base Page data.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace GUIEngine
{
    public class ImageBase : Page
    {
        private Display.BlendMode _blendMode = Display.BlendMode.None;
        protected Texture2D _image;
        private string _file = "";

        public override void CopyProperties(Page page)
        {
            base.CopyProperties(page);
            ImageBase other = page as ImageBase;
            if (other == null)
                return;

            File = other.File;
            BlendMode = other.BlendMode;
        }

        public string File
        {
            get { return _file; }
            set
            {
                // Assigning the same name keeps the cached texture. A new name drops the cache so
                // the next Draw reloads it.
                if (_file == value)
                    return;

                _file = value;
                _image = null;
            }
        }

        public Color RenderColor
        {
            get
            {
                // PreAlphaTranslucent expects premultiplied colour, so RGB is scaled by alpha; for
                // example, (1, 0.5, 0, 0.5) becomes (0.5, 0.25, 0, 0.5).
                if (BlendMode == Display.BlendMode.PreAlphaTranslucent)
                {
                    Vector4 color = Color.ToVector4();
                    return new Color(new Vector4(color.X * color.W, color.Y * color.W, color.Z * color.W, color.W));
                }
                else
                {
                    return Color;
                }
            }
        }

        public Display.BlendMode BlendMode
        {
            get
            {
                return _blendMode;
            }
            set
            {
                _blendMode = value;
            }
        }

        public void SetImage(Texture2D tex)
        {
            // File is cleared first because its setter nulls _image. With File empty, Fan's Draw
            // will not replace the texture assigned here.
            File = "";
            _image = tex;
        }
        #region 序列化相关
        public override void Save(System.IO.BinaryWriter writer)
        {
            writer.Write(_file);
            writer.Write((int)BlendMode);
            base.Save(writer);
        }

        protected override void Load(System.IO.BinaryReader reader, int version)
        {
            File = reader.ReadString();
            // Before version 3 the blend mode was stored as a bool: true means Translucent and
            // false means None.
            if (version < 3)
                _blendMode = reader.ReadBoolean() ? Display.BlendMode.Translucent : Display.BlendMode.None;
            else
                _blendMode = (Display.BlendMode)reader.ReadInt32();

            base.Load(reader, version);
        }
        protected override void WriteXMLImpl(XmlWriter writer)
        {
            writer.WriteElementString("File", _file);
            writer.WriteElementString("BlendMode", ((int)_blendMode).ToString());
            base.WriteXMLImpl(writer);
        }

        protected override void Load(XmlNode node, int version)
        {
            _file = ReadString(node, "File");
            _blendMode = (Display.BlendMode)Convert.ToInt32(ReadString(node, "BlendMode"));
            base.Load(node, version);
        }
        #endregion
    }
}
