/*
 * Draws text that may mix plain runs, styled runs written as [text:format] and inline pictures
 * written as \name:scale\, laid out across lines split at newlines. When Text changes,
 * UpdateTextRegion reparses it through UpdateWildCard into a list of text runs and a list of
 * picture pages, each with offsets. It then measures the union of these to size the label. Draw
 * reads both lists each frame: first a shadow pass, then the text runs, then the pictures, each
 * placed relative to the label's world location and text offsets.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using com.talrerex.HurricaneXOL.Engine;
using System.IO;
using System.Xml;
#endregion

namespace GUIEngine
{

    /// <summary>
    /// 显示文本的类
    /// </summary>
 
    public class Label : LabelBase
    {
        /// <summary>
        /// Raw text including its markup; the parsed layout lives in substrings and subPages.
        /// </summary>
        string _text = "Label";

        /// <summary>
        /// One laid-out text run: its offsets in pixels from the text origin, plus either the
        /// label's style (useStyle false) or its own size and colours taken from a LabelFormat.
        /// </summary>
        private class DrawstringInfo
        {
            public int startx;
            public int starty;
            public string _text;

            public bool useStyle;
            public int size;
            public Color _color;
            public Color _highlightcolor;
            public Color _bodercolor;
        }
        //存储绘制文本中的小图片
        private class SubPageInfo
        {
            public int startx;//小图片左上角的坐标
            public int starty;
            public int width;//小图片大小
            public int height;
            public Page thepage;//小图片贴图
        }

        /// <summary>
        /// Both lists are rebuilt only by UpdateWildCard and hold the layout from the last parse.
        /// </summary>
        List<SubPageInfo> subPages = new List<SubPageInfo>();
        List<DrawstringInfo> substrings = new List<DrawstringInfo>();

        private System.CharEnumerator _textCE;

        public override void CopyProperties(Page page)
        {
            base.CopyProperties(page);
            Label l = page as Label;
            if (l == null)
            {
                return;
            }
            // Assigned to the field directly, so the Text setter's dirty marking does not run
            // here.
            this._text = l.Text;
            this._textCE = l._textCE;
        }

        /// <summary>
        /// 文本内容
        /// 文本内容中可含有以下形式的标记:
        /// 格式标记: [要显示的文本内容：格式名称]
        /// 图片标记：\图片名称：图片放大系数\
        ///        图片名称字段为必填项，名称必须为中文；
        ///        图片放大系数为选填内容，当不填写时默认为1，图片显示大小为原始大小。
        ///        当数据有异常时，图片显示不出来。
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Setting the same text again keeps the cached layout.
                if (_text != value)
                {
                    _text = value;
                    _textDirty = true;
                }
            }
        }

        public Label()
        {
            Name = string.Format("lb{0}", r.Next(9999));
            // Markup parsing is on by default for new labels.
            ComplexString = true;
        }


        /// <remarks>
        /// 调用display绘制文本内容
        /// </remarks>
        public override void Draw(Display display, float deltaTime)
        {
            if (!base.Visible)
                return;
            UpdateTextRegion(display);
            // After a reparse with ComplexString false, UpdateWildCard has emptied both lists, so
            // this single call draws the text; it does not add the _textleft/_texttop offsets.
            if (!ComplexString)
            {
                display.DrawString(GetFontName(), _text, Color, BorderColor,
                    HighlightColor, ShadowColor, new Point(WorldLocation.X, WorldLocation.Y),
                    base.FontSize, Additive ? Display.BlendMode.Additive : Display.BlendMode.Translucent, Italic);
            }


            // The shadow pass runs before the main pass, so the text lands on top of it. Every run
            // is drawn in the shadow colour at the label's Alpha, moved by ShadowPosition, with no
            // border or highlight.
            if (base.DrawShadow)
            {
                foreach (DrawstringInfo di in substrings)
                {
                    Color shadowcolor = ColorOfShadow;
                    if (di.useStyle)
                    {
                        // Writing the label's alpha into the stored run colour lets styled runs
                        // fade with the label; the change stays in the run.
                        di._color.A = Color.A;
                        shadowcolor.A = Alpha;
                        Point pt = Point.Zero;
                        pt.X = WorldLocation.X + di.startx + _textleft + (ShadowPosition.X);
                        pt.Y = WorldLocation.Y + di.starty + _texttop + (ShadowPosition.Y);
                        display.DrawString(GetFontName(), di._text, shadowcolor, Color.TransparentBlack,
                           Color.TransparentBlack, Color.TransparentBlack,
                            pt, di.size,
                            Additive ? Display.BlendMode.Additive : Display.BlendMode.Translucent, Italic);
                    }
                    else
                    {
                        shadowcolor.A = Alpha;
                        Point pt = Point.Zero;
                        pt.X = WorldLocation.X + di.startx + _textleft + (ShadowPosition.X);
                        pt.Y = WorldLocation.Y + di.starty + _texttop + (ShadowPosition.Y);
                        display.DrawString(GetFontName(), di._text, shadowcolor,
                         Color.TransparentBlack, Color.TransparentBlack, Color.TransparentBlack,
                           pt, base.FontSize,
                           Additive ? Display.BlendMode.Additive : Display.BlendMode.Translucent, Italic);
                    }
                }
            }

            // Styled runs keep their own size and colours. Plain runs use the label's current
            // values, so colour changes show without a reparse.
            foreach (DrawstringInfo di in substrings)
            {
                if (di.useStyle)
                {
                    di._color.A = Color.A;
                    display.DrawString(GetFontName(), di._text, di._color, di._bodercolor,
                        di._highlightcolor, ShadowColor, new Point(WorldLocation.X + di.startx + _textleft, WorldLocation.Y + di.starty + _texttop),
                        di.size,
                        Additive ? Display.BlendMode.Additive : Display.BlendMode.Translucent, Italic);
                }
                else
                {
                    display.DrawString(GetFontName(), di._text, Color, BorderColor,
                        HighlightColor, ShadowColor, new Point(WorldLocation.X + di.startx + _textleft, WorldLocation.Y + di.starty + _texttop), base.FontSize
                        , Additive ? Display.BlendMode.Additive : Display.BlendMode.Translucent, Italic);
                }
            }
            foreach (SubPageInfo si in subPages)
            {
                // Picture pages are repositioned every frame from their stored offsets; their
                // drawn size is scaled by FontSize/64, and they take the label's alpha.
                si.thepage.LocalRegion = new Rectangle(WorldLocation.X + si.startx, WorldLocation.Y + si.starty * base.FontSize / 64, si.width * base.FontSize / 64, si.height * base.FontSize / 64);
                si.thepage.WorldLocation = new Point(WorldLocation.X + si.startx + _textleft, WorldLocation.Y + si.starty + _texttop);
                si.thepage.Alpha = Alpha;
                si.thepage.Draw(display, deltaTime);
            }


            base.Draw(display, deltaTime);
        }

        /// <remarks>
        /// 更新substring中的每个字符串的显示方式
        /// 包括位置和格式
        /// </remarks>
        private void UpdateWildCard(Display display)
        {
            // Walks the text once, cutting the pending plain run at each newline, '[' or
            // backslash. lastx is the pen position on the current line and starty is the line top.
            // lastsize is the tallest item so far on the line, and textStart is the first
            // character not yet emitted.
            substrings.Clear();
            subPages.Clear();
            if (true != ComplexString)
                return;
            int textStart = 0;
            int lastx = 0;
            int lastsize = FontSize;
            int starty = 0;
            for (int i = 0; i < _text.Length; i++)
            {
                string str = _text.Substring(i, 1);
                //回车处理的特殊分支
                //回车起到分开多个DrawstringInfo的作用，重要调整的变量有
                //lastx,starty,y坐标的纵向调整
                if (str == "\n")
                {
                    DrawstringInfo di = new DrawstringInfo();
                    // The run before a newline gets no size or colours, so both Draw and the line
                    // centring treat it as a plain run at FontSize.
                    di._text = _text.Substring(textStart, i - textStart);
                    di.startx = lastx;
                    di.starty = starty;
                    substrings.Add(di);
                    lastx = 0;
                    textStart = i + 1;
                    // Every item on the finished line is centred within the line height; e.g. a
                    // 32-high plain run on a 48-high line moves down 8.
                    foreach (DrawstringInfo dstr in substrings)
                    {
                        if (dstr.starty == starty)
                        {
                            if (dstr.size == 0)
                            {
                                dstr.starty = starty + (lastsize - FontSize) / 2;
                            }
                            else
                            {
                                dstr.starty = starty + (lastsize - dstr.size) / 2;
                            }
                        }
                    }
                    foreach (SubPageInfo dstr in subPages)
                    {
                        if (dstr.starty == starty)
                        {
                            dstr.starty = starty + (lastsize - dstr.height * FontSize / 64) / 2;
                        }
                    }
                    // The next line starts below the tallest item of this one, and its height
                    // resets to FontSize.
                    starty += lastsize;
                    lastsize = FontSize;

                    continue;
                }
                //简单格式的处理
                //简单格式的处理比较简单，用中括号做为识别的号
                if (str == "[")
                {
                    DrawstringInfo di = new DrawstringInfo();
                    di._text = _text.Substring(textStart, i - textStart);
                    di.startx = lastx;
                    di.starty = starty;
                    di.size = FontSize;
                    di._color = Color;
                    di._highlightcolor = base.HighlightColor;
                    di._bodercolor = base.BorderColor;
                    substrings.Add(di);
                    int standardlength = 0;
                    int standardheight = 0;
                    // Widths are measured at size 64 and then scaled, so 100 units at FontSize 32
                    // advance lastx by 50.
                    display.GetStringStandardLength(GetFontName(), di._text.GetEnumerator(), out standardlength, out standardheight);
                    lastx += standardlength * FontSize / 64;
                    // If no closing bracket follows, textStart stays on the '[', so the rest of
                    // the text, bracket included, ends up in a later plain run.
                    textStart = i;

                    for (int k = i + 1; k < _text.Length; k++)
                    {
                        if (_text.Substring(k, 1) == "]")
                        {
                            //获取所包含的内容
                            string content = _text.Substring(i + 1, k - i - 1);
                            //格式解析
                            string[] str1 = content.Split(new char[] { ':' });
                            // Only the first colon splits: "Hi:gold" gives the text "Hi" and the
                            // format "gold", and anything after a second colon is dropped. Without
                            // a colon, indexing str1[1] throws, and the style name stays empty for
                            // the lookup.
                            string strMeaning = str1[0];
                            string strStyle = "";
                            try
                            {
                                strStyle = str1[1];
                            }
                            catch (Exception)
                            {
                            }
                            LabelFormat format = LabelFormat.GetLabelFormat(strStyle);

                            DrawstringInfo di1 = new DrawstringInfo();
                            di1._text = strMeaning;
                            di1.startx = lastx;
                            di1.starty = starty;
                            // An unknown format name falls back to the label's own style, and the
                            // run is marked plain.
                            if (format == null)
                            {
                                di1.size = FontSize;
                                di1._color = Color;
                                di1._highlightcolor = HighlightColor;
                                di1._bodercolor = BorderColor;
                            }
                            else
                            {
                                di1.useStyle = true;
                                // Each override flag chooses between the format's value and the
                                // label's, so a format may change only the colour, for example.
                                di1.size = format.sizechange ? format.size : FontSize;
                                di1._color = format.colorchange ? format.color : Color;
                                di1._highlightcolor = format.highlightchange ? format.highLightColor : HighlightColor;
                                di1._bodercolor = format.borderchange ? format.borderColor : BorderColor;
                            }

                            substrings.Add(di1);
                            int standardlength1 = 0;
                            int standardheight1 = 0;
                            display.GetStringStandardLength(GetFontName(), di1._text.GetEnumerator(), out standardlength1, out standardheight1);
                            lastx += standardlength1 * di1.size / 64;
                            // lastsize grows to the measured height scaled by the run size, which
                            // makes the line as tall as its largest run.
                            lastsize = Math.Max(lastsize, (standardheight1) * di1.size / 64);
                            // i lands on the ']', and the loop's increment steps past it;
                            // textStart points just after it.
                            i = k;
                            textStart = i;
                            textStart++;
                            break;
                        }
                    }


                    continue;
                }
                if (str == "\\")
                {
                    DrawstringInfo di = new DrawstringInfo();
                    di._text = _text.Substring(textStart, i - textStart);
                    di.startx = lastx;
                    di.starty = starty;
                    di.size = FontSize;
                    di._color = Color;
                    di._highlightcolor = base.HighlightColor;
                    di._bodercolor = base.BorderColor;
                    substrings.Add(di);
                    int standardlength = 0;
                    int standardheight = 0;
                    display.GetStringStandardLength(GetFontName(), di._text.GetEnumerator(), out standardlength, out standardheight);
                    lastx += standardlength * FontSize / 64;
                    textStart = i;

                    for (int k = i + 1; k < _text.Length; k++)
                    {
                        if (_text.Substring(k, 1) == "\\")
                        {
                            //获取所包含的内容
                            string content = _text.Substring(i + 1, k - i - 1);
                            //格式解析
                            string[] str1 = content.Split(new char[] { ':' });
                            string strPicName = str1[0];
                            float scale = 1;
                            // The scale is read only when the tag has exactly one colon; a missing
                            // or unreadable scale means 1.
                            if (str1.Length == 2)
                            {
                                try
                                {
                                    scale = Convert.ToSingle(str1[1]);
                                }
                                catch (Exception)
                                {
                                    scale = 1f;
                                }
                            }
                            FontManager.ImageInfo imginfo = display.FontManager.GetImageInfo(strPicName);
                            // An unknown picture name drops the whole tag without advancing lastx.
                            if (imginfo == null)
                            {
                                i = k;
                                textStart = i + 1;
                                break;
                            }

                            if (imginfo.num == 1)
                            {
                                StaticImage simg = new StaticImage();
                                simg.SetImage(imginfo.ptexture);
                                simg.WorldLocation = new Point(lastx, starty);
                                simg.Color = Color.White;
                                simg.LocalRegion = new Rectangle(lastx, starty, Convert.ToInt32(imginfo.width * scale), Convert.ToInt32(imginfo.height * scale));
                                simg.BlendMode = Display.BlendMode.Translucent;

                                SubPageInfo spi = new SubPageInfo();
                                spi.thepage = simg;
                                spi.startx = lastx;
                                spi.starty = starty;
                                spi.width = Convert.ToInt32(imginfo.width * scale);
                                spi.height = Convert.ToInt32(imginfo.height * scale);
                                lastsize = Math.Max(lastsize, spi.height * FontSize / 64);
                                subPages.Add(spi);
                            }
                            // A picture with two or more frames becomes an AdvancedImage set with
                            // the frame count. frameTime is divided by 1000, so 100 becomes 0.1,
                            // and the source rectangle uses the unscaled size.
                            if (imginfo.num >= 2)
                            {
                                AdvancedImage aimg = new AdvancedImage();
                                aimg.SetImage(imginfo.ptexture);
                                aimg.WorldLocation = new Point(lastx, starty);
                                aimg.Frames = imginfo.num;
                                aimg.FramePlayTime = imginfo.frameTime / 1000f;
                                aimg.Color = Color.White;
                                aimg.SrcRegion = new Rectangle(imginfo.startX, imginfo.startY, imginfo.width, imginfo.height);
                                aimg.BlendMode = Display.BlendMode.Translucent;

                                SubPageInfo spi = new SubPageInfo();
                                spi.thepage = aimg;
                                spi.startx = lastx;
                                spi.starty = starty;
                                spi.width = Convert.ToInt32(imginfo.width * scale);
                                spi.height = Convert.ToInt32(imginfo.height * scale);
                                lastsize = Math.Max(lastsize, spi.height * FontSize / 64);
                                subPages.Add(spi);
                            }
                            // The pen advances by the scaled width times FontSize/64, even when
                            // the frame count is below one and no page was added; e.g. width 32,
                            // scale 2 and FontSize 32 advance it by 32.
                            lastx += Convert.ToInt32(imginfo.width * scale * FontSize / 64f);
                            i = k;
                            textStart = i + 1;
                            break;
                        }
                    }
                }
            }
            //原始内容，普通字符串
            {
                DrawstringInfo di = new DrawstringInfo();
                // Whatever follows the last tag or newline becomes the final plain run, which may
                // be empty.
                di._text = _text.Substring(textStart);
                di.startx = lastx;
                di.starty = starty;
                di.size = FontSize;
                di._color = Color;
                di._highlightcolor = base.HighlightColor;
                di._bodercolor = base.BorderColor;

                substrings.Add(di);
                foreach (DrawstringInfo dstr in substrings)
                {
                    if (dstr.starty == starty)
                    {
                        // On the last line, bottom alignments push runs down to the line's bottom,
                        // and any other alignment centres them; earlier lines were centred in the
                        // newline branch.
                        if (Alignment == Align.BottomCenter || Alignment == Align.BottomLeft || Alignment == Align.BottomRight)
                        {
                            dstr.starty = starty + (lastsize - dstr.size);

                        }
                        else
                        {
                            dstr.starty = starty + (lastsize - dstr.size) / 2;
                        }
                    }
                }
                foreach (SubPageInfo dstr in subPages)
                {
                    if (dstr.starty == starty)
                    {
                        dstr.starty = starty + (lastsize - dstr.height * FontSize / 64) / 2;
                    }
                }
            }
        }


        /// <remarks>
        /// 更新标签的位置区域，更新后父类中朗存在的更新函数UpdateRegion()
        /// </remarks>
        public override void UpdateTextRegion(Display display)
        {
            // Only a dirty label is reparsed and remeasured, although Draw calls this every frame.
            if (_textDirty == false)
                return;
            _textCE = _text.GetEnumerator();

            UpdateWildCard(display);

            // The union starts from an empty rectangle at the origin, so the measured area always
            // includes the text origin.
            Rectangle localRegion = new Rectangle();
            foreach (DrawstringInfo ds in substrings)
            {
                int standardlength;
                int standardheight;
                display.GetStringStandardLength(GetFontName(), ds._text.GetEnumerator(), out standardlength, out standardheight);
                // Run offsets are turned back into the size-64 units that GetStringStandardLength
                // reports; e.g. startx 50 at FontSize 32 becomes 100.
                Rectangle dsr = new Rectangle(ds.startx * 64 / FontSize, ds.starty * 64 / FontSize, standardlength, standardheight);
                localRegion = new Rectangle(Math.Min(dsr.Left, localRegion.Left), Math.Min(dsr.Top, localRegion.Top), Math.Max(dsr.Right, localRegion.Right) - Math.Min(dsr.Left, localRegion.Left), Math.Max(dsr.Bottom, localRegion.Bottom) - Math.Min(dsr.Top, localRegion.Top));
            }
            foreach (SubPageInfo si in subPages)
            {
                // Picture sizes are already pixels at the scale given in the tag, and they are
                // treated here as size-64 units.
                Rectangle ds = new Rectangle(si.startx * 64 / FontSize, si.starty * 64 / FontSize, si.width, si.height);
                localRegion = new Rectangle(Math.Min(ds.Left, localRegion.Left), Math.Min(ds.Top, localRegion.Top), Math.Max(ds.Right, localRegion.Right) - Math.Min(ds.Left, localRegion.Left), Math.Max(ds.Bottom, localRegion.Bottom) - Math.Min(ds.Top, localRegion.Top));
            }
            // The union is scaled back to pixels; e.g. 200 by 64 units at FontSize 32 gives 100 by
            // 32.
            _textWidth = localRegion.Width * FontSize / 64;
            _textHeight = localRegion.Height * FontSize / 64;
            _textDirty = false;
            UpdateRegion();
        }

        #region Save/Load

        public override void Save(System.IO.BinaryWriter writer)
        {
            // Written as type code, then text, then the base data; the binary Load reads the text
            // before handing over to the base.
            writer.Write((int)Type.Label);
            writer.Write(_text);
            base.Save(writer);
        }

        protected override void Load(System.IO.BinaryReader reader, int version)
        {
            // Going through the setter marks the layout dirty when the text differs.
            Text = reader.ReadString();
            base.Load(reader, version);
        }

        protected override void WriteXMLImpl(XmlWriter writer)
        {
            base.WriteXMLImpl(writer);
            writer.WriteElementString("Text", _text);
        }

        protected override void Load(XmlNode node, int version)
        {
            // The field is set directly, so the dirty flag is left as it was.
            _text = ReadString(node, "Text");
            base.Load(node, version);
        }

        #endregion
    }
}
