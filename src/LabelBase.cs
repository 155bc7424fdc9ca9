/*
 * Defines the shared base for text labels. It holds font, colour, alignment and shadow settings,
 * and keeps a _textDirty flag that turns true whenever size, font, region or alignment change.
 * Concrete labels measure text into _textWidth and _textHeight through UpdateTextRegion.
 * UpdateRegion then turns that measured size and the alignment into the text's offset inside
 * LocalRegion, and GetPivot picks the matching anchor point. Both the versioned binary form and
 * the XML form handle this class's fields first and the base Page's fields last, so the read order
 * must mirror the write order.
 */
#region using

using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml;


#endregion

namespace GUIEngine
{
    public abstract class LabelBase : Page
    {
        /// <summary>
        /// Each concrete label implements this. The protected _textDirty, _textWidth, _textHeight,
        /// _textleft and _texttop fields below are the state it has to work with.
        /// </summary>
        public abstract void UpdateTextRegion( Display display );

        public bool ComplexString { get; set; }


        /// <summary>
        /// The getter builds a fresh struct from the four live colours, so changing a field of the
        /// returned value does not affect the label until it is assigned back. Color comes from the
        /// base Page.
        /// </summary>
        public FontColorSet ColorSet
        {
            get 
            {
                return new FontColorSet { color = Color, borderColor = BorderColor, highLightColor= HighlightColor, shadowColor = ShadowColor};
            }
            set
            {
                Color = value.color;
                BorderColor = value.borderColor;
                HighlightColor = value.highLightColor;
                ShadowColor = value.shadowColor;
            }

        }

        /// <summary>
        /// Hides the base property with new rather than overriding it, so only writes made through
        /// a LabelBase-typed reference mark the text dirty. A write through a Page reference goes
        /// straight to the base setter.
        /// </summary>
        public new Rectangle LocalRegion
        {
            get
            {
                return base.LocalRegion;
            }
            set
            {
                base.LocalRegion = value;
                _textDirty = true;
            }
        }


        public struct FontColorSet
        {
            public Color color;
            public Color highLightColor;
            public Color borderColor;
            public Color shadowColor;

            public FontColorSet( Color color_, Color highLightColor_, Color borderColor_, Color shadowColor_)
            {
                color = color_;
                highLightColor = highLightColor_;
                borderColor = borderColor_;
                shadowColor = shadowColor_;
            }

            public void Init(Color color_, Color highLightColor_, Color borderColor_,Color shadowColor_ )
            {
                color = color_;
                highLightColor = highLightColor_;
                borderColor= borderColor_;
                shadowColor = shadowColor_;
            }

            /// <summary>
            /// Blends each colour component-wise in Vector4 space, and t is not clamped here. For
            /// example, t = 0 gives set0, t = 1 gives set1, and t = 0.5 between opaque black and
            /// opaque white gives an opaque mid grey. The ref parameters avoid copying the two
            /// structs.
            /// </summary>
            static public FontColorSet Lerp(ref FontColorSet set0, ref FontColorSet set1,float t)
            {
                return new FontColorSet
                {
                    color = new Color( set0.color.ToVector4() * (1f - t) + set1.color.ToVector4() * t),
                    highLightColor = new Color(set0.highLightColor.ToVector4() * (1f - t) + set1.highLightColor.ToVector4() * t),
                    borderColor = new Color(set0.borderColor.ToVector4() * (1f - t) + set1.borderColor.ToVector4() * t),
                    shadowColor = new Color(set0.shadowColor.ToVector4() * (1f - t) + set1.shadowColor.ToVector4() * t)
                };
            }

            /// <summary>
            /// Any boxed value that is not a FontColorSet compares unequal. Otherwise all four
            /// colours must match exactly.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is FontColorSet))
                    return false;

                FontColorSet set = (FontColorSet)obj;
                return color == set.color && highLightColor == set.highLightColor
                    && borderColor == set.borderColor && shadowColor == set.shadowColor;
            }
        }

        /// <summary>
        /// By default the shadow is off, offset 5 pixels right and down, and drawn in black with
        /// alpha 200.
        /// </summary>
        bool _drawshadow = false;
        Point _shadowposition = new Point(5, 5);
        Color _colorofshadow = new Color(0, 0, 0, 200);

        public bool DrawShadow
        {
            get { return _drawshadow; }
            set { _drawshadow = value; }
        }

        public Point ShadowPosition
        {
            get { return _shadowposition; }
            set { _shadowposition = value; }
        }
        public Color ColorOfShadow
        {
            get { return _colorofshadow; }
            set { _colorofshadow = value; }
        }

        /// <summary>
        /// Copies the base state first. If the source is not a LabelBase, only that base state is
        /// taken. The last line forces the text dirty, whatever the source's flag was, so the copy
        /// re-measures.
        /// </summary>
        public override void CopyProperties(Page page)
        {
            base.CopyProperties(page); LabelBase other = page as LabelBase; if (other == null) return;
            _fontSize = other.FontSize;
            _additive = other.Additive;
            _alignment = other.Alignment;
            _borderColor = other.BorderColor;
            _highLightColor = other.HighlightColor;
            _italic = other.Italic;
            _shadowColor = other.ShadowColor;
            _drawshadow = other._drawshadow;
            _shadowposition = other._shadowposition;
            _colorofshadow = other._colorofshadow;
            _textDirty = other._textDirty;
            _textHeight = other._textHeight;
            _textWidth = other._textWidth;
            _fontIndex = other._fontIndex;
            _fontname = other._fontname;
            _textDirty = true;
        }

        /// <summary>
        /// Returns the point of LocalRegion that matches the alignment. For example, region (10,
        /// 20, 100, 40) with MiddleCenter gives (10 + 50, 20 + 20) = (60, 40). Integer division
        /// truncates, so a width of 101 still adds 50.
        /// </summary>
        protected override Point GetPivot()
        {
            switch (_alignment)
            {
                case Align.TopLeft:
                    return new Point(LocalRegion.X, LocalRegion.Y);
                case Align.TopCenter:
                    return new Point(LocalRegion.X + LocalRegion.Width / 2, LocalRegion.Y);
                case Align.TopRight:
                    return new Point(LocalRegion.X + LocalRegion.Width, LocalRegion.Y);
                case Align.MiddleLeft:
                    return new Point(LocalRegion.X, LocalRegion.Y + LocalRegion.Height / 2);
                case Align.MiddleCenter:
                    return new Point(LocalRegion.X + LocalRegion.Width / 2, LocalRegion.Y + LocalRegion.Height / 2);
                case Align.MiddleRight:
                    return new Point(LocalRegion.X + LocalRegion.Width, LocalRegion.Y + LocalRegion.Height / 2);
                case Align.BottomLeft:
                    return new Point(LocalRegion.X, LocalRegion.Y + LocalRegion.Height);
                case Align.BottomCenter:
                    return new Point(LocalRegion.X + LocalRegion.Width / 2, LocalRegion.Y + LocalRegion.Height);
                case Align.BottomRight:
                    return new Point(LocalRegion.X + LocalRegion.Width, LocalRegion.Y + LocalRegion.Height);
            }
            // Reached only when _alignment holds a value outside the nine named members, for
            // example an unknown integer cast in one of the Load methods.
            throw new Exception("can't be here!");
        }

        #region data
        bool _italic;

        public bool Italic { get { return _italic; } set { _italic = value; } }

        int _fontSize = 32;

        /// <summary>
        /// Marks the text dirty only when the size actually changes, but always reruns
        /// UpdateRegion. That call uses the _textWidth and _textHeight left by the last
        /// measurement.
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if( _fontSize != value) 
                    _textDirty = true;

                _fontSize = value;
                UpdateRegion();
            }
        }

        protected string GetFontName()
        {
              return _fontname;
        }

        /// <summary>
        /// Places the measured text block inside LocalRegion using the alignment. For example, with
        /// width 100 and text width 60, TopCenter gives left 20 and TopRight gives left 40. Text
        /// wider than the region gives a negative offset: width 100 with 140 of text centred gives
        /// -20. An alignment outside the nine cases leaves the offsets unchanged.
        /// </summary>
        protected void UpdateRegion()
        {
            switch (_alignment)
            {
                case Align.TopLeft:
                    _textleft = 0;
                    _texttop = 0;
                    break;
                case Align.TopCenter:
                    _textleft = (LocalRegion.Width - _textWidth) / 2;
                    _texttop = 0;
                    break;
                case Align.TopRight:
                    _textleft = (LocalRegion.Width - _textWidth);
                    _texttop = 0;
                    break;
                case Align.MiddleLeft:
                    _textleft = 0;
                    _texttop = (LocalRegion.Height - _textHeight) / 2;
                    break;
                case Align.MiddleCenter:
                    _textleft = (LocalRegion.Width - _textWidth) / 2;
                    _texttop = (LocalRegion.Height - _textHeight) / 2;
                    break;
                case Align.MiddleRight:
                    _textleft = (LocalRegion.Width - _textWidth);
                    _texttop = (LocalRegion.Height - _textHeight) / 2;
                    break;
                case Align.BottomLeft:
                    _textleft = 0;
                    _texttop = (LocalRegion.Height - _textHeight) ;
                    break;
                case Align.BottomCenter:
                    _textleft = (LocalRegion.Width - _textWidth) / 2;
                    _texttop = (LocalRegion.Height - _textHeight);
                    break;
                case Align.BottomRight:
                    _textleft = (LocalRegion.Width - _textWidth);
                    _texttop = (LocalRegion.Height - _textHeight);
                    break;
            }
        }

        #region additive

        bool _additive;

        public bool Additive
        {
            get { return _additive; }
            set { _additive = value; }
        }
        #endregion

        #region alignment

        public enum Align
        {
            TopLeft, TopCenter, TopRight,
            MiddleLeft, MiddleCenter, MiddleRight,
            BottomLeft, BottomCenter, BottomRight
        }

        Align _alignment = Align.TopLeft;

        /// <summary>
        /// The world pivot is read before _alignment changes because GetPivot depends on it. That
        /// old point is then passed to OnPivotModeChange. Assigning the same alignment again does
        /// nothing.
        /// </summary>
        public Align Alignment
        {
            get { return _alignment; }
            set
            {
                if (_alignment != value)
                {
                    Point pt = WorldPivot;
                    _alignment = value;
                    OnPivotModeChange(pt);
                    _textDirty = true;
                }
            }
        }
        #endregion

        Color _borderColor = Color.Black;

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }


        Color _shadowColor = Color.Black;

        public Color ShadowColor
        {
            get { return _shadowColor; }
            set { _shadowColor = value; }
        }

        Color _highLightColor = Color.Yellow;

        public Color HighlightColor
        {
            get { return _highLightColor; }
            set { _highLightColor = value; }
        }


        /// <summary>
        /// Starts true so the first update measures the text.
        /// </summary>
        protected bool _textDirty = true;

        /// <summary>
        /// Measured text size, filled in by the concrete label and used by UpdateRegion.
        /// </summary>
        protected int _textWidth;
        protected int _textHeight;

        /// <summary>
        /// Offset of the text block inside LocalRegion, computed by UpdateRegion.
        /// </summary>
        protected int _textleft;
        protected int _texttop;


        #region font

        /// <summary>
        /// Only a real change of name marks the text dirty.
        /// </summary>
        public string Font
        {
            get
            {
                return _fontname;
            }
            set
            {
                if (_fontname != value)
                    _textDirty = true;

                _fontname = value;
            }
        }

        protected string _fontname = "Default";


        protected int _fontIndex = 0;

        public int FontIndex
        {
            get { return _fontIndex; }
            // Only the upper end is clamped, to the last index of Display.FontNames, so negative
            // values pass through unchanged.
            set { _fontIndex = Math.Min(Display.FontNames.Length - 1, value); }
        }
        #endregion

        #endregion

        #region save/load
        #region save
        /// <summary>
        /// Binary layout, in order: additive, size, then border, highlight and shadow colours as R,
        /// G, B, A bytes, then alignment as an int, the font name as a length-prefixed string, and
        /// italic. The shadow flag, offset X and Y, and shadow colour follow, and the base Page's
        /// data comes last. The binary Load reads the same order for the newest version, so any
        /// change here needs a matching version gate there. FontIndex is not written.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            writer.Write(_additive);
            writer.Write(_fontSize);
            writer.Write(BorderColor.R);
            writer.Write(BorderColor.G);
            writer.Write(BorderColor.B);
            writer.Write(BorderColor.A);
            writer.Write(HighlightColor.R);
            writer.Write(HighlightColor.G);
            writer.Write(HighlightColor.B);
            writer.Write(HighlightColor.A);
            writer.Write(ShadowColor.R);
            writer.Write(ShadowColor.G);
            writer.Write(ShadowColor.B);
            writer.Write(ShadowColor.A);
            writer.Write((int)_alignment);
            writer.Write(Font);
            writer.Write(Italic);

            writer.Write(DrawShadow);
            writer.Write(ShadowPosition.X);
            writer.Write(ShadowPosition.Y);
            writer.Write(ColorOfShadow.R);
            writer.Write(ColorOfShadow.G);
            writer.Write(ColorOfShadow.B);
            writer.Write(ColorOfShadow.A);

            base.Save(writer);
        }

        /// <summary>
        /// Alignment is written as its integer value rather than its name. The colours and the
        /// point go through the base WriteColor and WritePoint helpers.
        /// </summary>
        protected override void WriteXMLImpl(XmlWriter writer )
        {
            writer.WriteAttributeString("Additive", _additive.ToString());
            writer.WriteAttributeString("FontSize", _fontSize.ToString());
            writer.WriteAttributeString("Alignment", ((int) _alignment).ToString());
            writer.WriteAttributeString("FontName", Font);
            writer.WriteAttributeString("Italic", Italic.ToString());
            writer.WriteAttributeString("DrawShadow", DrawShadow.ToString());




            WriteColor(writer, "BorderColor", BorderColor);
            WriteColor(writer, "HighlightColor", HighlightColor);
            WriteColor(writer, "ShadowColor", ShadowColor);

            WritePoint(writer , "ShadowPosition" , ShadowPosition );
            WriteColor(writer , "ColorofShadow" , ColorOfShadow );


            base.WriteXMLImpl(writer);
        }



        
        /// <summary>
        /// Reads every attribute by name. If an attribute is absent, the indexer returns null and
        /// the .Value access throws. _alignment and _fontSize are set directly, with no pivot
        /// adjustment and no UpdateRegion, while Font goes through its property and so marks the
        /// text dirty. The version only matters to the base.
        /// </summary>
        protected override void Load( XmlNode node, int version)
        {
            _additive = Convert.ToBoolean( node.Attributes["Additive"].Value);
            _fontSize = Convert.ToInt32(node.Attributes["FontSize"].Value);
            _alignment = (Align)Convert.ToInt32(node.Attributes["Alignment"].Value);
            Font = node.Attributes["FontName"].Value;
            _italic = Convert.ToBoolean(node.Attributes["Italic"].Value);

            BorderColor = ReadColor(node, "BorderColor");
            HighlightColor = ReadColor(node, "HighlightColor");
            ShadowColor = ReadColor(node, "ShadowColor");
            DrawShadow = Convert.ToBoolean( node.Attributes["DrawShadow"].Value);
            ShadowPosition = ReadPoint(node, "ShadowPosition");
            ColorOfShadow = ReadColor(node , "ColorofShadow");

            base.Load(node, version);
        }
        #endregion
        #region load
        /// <summary>
        /// Each field is read only from the format version that introduced it. Older streams skip
        /// it and keep its current value, as ShadowColor does below version 14. For example,
        /// version 10 reads additive, size, border, highlight, alignment, an int font ID, italic as
        /// false (without reading), and then the base.
        /// </summary>
        protected override void Load(BinaryReader reader , int version)
        {
                Additive = reader.ReadBoolean();
                FontSize = reader.ReadInt32();
                BorderColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                if( version >= 7)
                    HighlightColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                if( version >= 14 )
                    ShadowColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

                // Uses the property rather than the field, so a changed alignment also goes
                // through OnPivotModeChange.
                Alignment = (Align)reader.ReadInt32();
                // Before version 5 no font data was stored and the current font is kept. Versions
                // 5 to 20 stored a numeric font ID, which is mapped here to both an index and a
                // name.
                if (version >= 5)
                {
                    if( version >= 21 )
                        _fontname = reader.ReadString();
                    else
                    {
                        int fontID = reader.ReadInt32();
                        _fontIndex = Display.GetIndexByFontID(fontID);
                        // An ID with no match gives a negative index, which falls back to the
                        // first font.
                        if (_fontIndex < 0)
                            _fontIndex = 0;

                        _fontname = Display.GetFontStringByFontID(fontID);
                    }
                }
                Italic = (version >= 13)?reader.ReadBoolean():false;
                // Shadow drawing settings exist only from version 20 on.
                if (version >= 20)
                {
                    DrawShadow = reader.ReadBoolean();
                    ShadowPosition = new Point(reader.ReadInt32(), reader.ReadInt32());
                    ColorOfShadow = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                }


                base.Load(reader, version);
                // This must come after base.Load, because Color is read by the base. Files older
                // than version 7 had no highlight colour, so the text colour is reused for it.
                if (version < 7)
                    HighlightColor = Color;
        }
        #endregion
        #endregion
    }
}
