/*
 * Shows an integer on screen, either as a plain number or, when TimeFormat is on, as a count of
 * seconds split into hours, minutes and seconds. The Value and TimeFormat setters mark the text
 * dirty and refresh the cached time parts. Draw then calls UpdateTextRegion, which remeasures only
 * when dirty, before drawing the number through the display. The XML and binary forms both store
 * the value and the time flag next to the base label data.
 */
#region Using Statements
using System;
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
	/// IntLabel是显示文本的类
	/// </summary>
	 
    public class IntLabel : LabelBase
    {
        bool _timeFormat = false;
        /// <summary>
        /// 显示时间格式
        /// </summary>
        public bool TimeFormat
        {
            get { return _timeFormat; }
            // Turning the flag on recomputes the time parts. The text is marked dirty either way
            // because the measured width differs between the two formats.
            set
            {
                _timeFormat = value;
                if (_timeFormat)
                {
                    UpdateTime();
                }
                _textDirty = true;
            }
        }


		public override void CopyProperties(Page page)
		{
			base.CopyProperties(page);
			IntLabel l = page as IntLabel;
			if (l == null)
			{
				return;
			}
			// Fields are assigned directly rather than through the setters, so the time parts are
			// refreshed here by hand.
			this._value = l.Value;
            this._timeFormat = l.TimeFormat;
            if (_timeFormat)
            {
                UpdateTime();
            }
		}


		int _value = 0;
		/// <summary>
		/// 整数值
		/// </summary>
		public int Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Only a real change dirties the text, but the time parts are recomputed on every
				// set.
				if (_value != value)
				{
					_textDirty = true;
				}
                _value = value;
                if (_timeFormat)
                {
                    UpdateTime();
                }
                    
			}
		}
		/// <summary>
		/// 初始化类型和名称
		/// </summary>
		public IntLabel()
		{
			Name = string.Format( "il{0}", r.Next(9999) );
		}
        int _hh = 0;
        int _mm = 0;
        int _ss = 0;
        /// <summary>
        /// 更新时间信息
        /// </summary>
        void UpdateTime()
        {
            // e.g. 3725 seconds gives 1 hour, (3725 % 3600) / 60 = 2 minutes and 3725 % 60 = 5
            // seconds.
            _hh = _value / 3600;
            _mm = (_value % 3600) / 60;
            _ss = (_value % 60);
        }
        /// <remarks>
        /// 调用display的接口绘制整数值文字
        /// </remarks>
        public override void Draw(Display display, float deltaTime)
        {
            if (!Visible)
                return;
            UpdateTextRegion(display);

            // The value int.MinValue suppresses the number, while the base class still draws.
            if (Value != int.MinValue)
            {
                display.DrawInt(GetFontName(), Value, Color, BorderColor,
                    HighlightColor, ShadowColor, new Point(WorldLocation.X + _textleft, WorldLocation.Y + _texttop),
                    FontSize, Additive ? Display.BlendMode.Additive : Display.BlendMode.Translucent, Italic, _timeFormat, _hh, _mm, _ss);
            }
            base.Draw(display, deltaTime);
        }
        /// <summary>
        /// 更新绘制文本区域信息
        /// </summary>
        public override void UpdateTextRegion(Display display)
        {
            if (!_textDirty)
            {
                return;
            }
            if (_timeFormat)
            {
                string hh = _hh < 10 ? "0" + System.Convert.ToString(_hh) : System.Convert.ToString(_hh);
                string mm = _mm < 10 ? "0" + System.Convert.ToString(_mm) : System.Convert.ToString(_mm);
                string ss = _ss < 10 ? "0" + System.Convert.ToString(_ss) : System.Convert.ToString(_ss);
                // Hours are left out when zero, so 125 seconds measures as "02:05" and 3725 as
                // "01:02:05".
                if (_hh == 0)
                {
                    string timeText = mm + ":" + ss;

                    display.GetStringStandardLength(GetFontName(), timeText.GetEnumerator(), out _textWidth, out _textHeight);
                }
                else
                {
                    string timeText = hh + ":" + mm + ":" + ss;
                    display.GetStringStandardLength(GetFontName(), timeText.GetEnumerator(), out _textWidth, out _textHeight);
                }
            }
            else
            {
                display.GetIntStandardLength(GetFontName(), _value, out _textWidth, out _textHeight);
            }
            // Measurements come at a base size of 64, so a width of 128 at FontSize 32 becomes 64.
            _textWidth = _textWidth * FontSize / 64;
            _textHeight = _textHeight * FontSize / 64;
            _textDirty = false;
            UpdateRegion();
        }

        #region Save/Load
        protected override void WriteXMLImpl(XmlWriter writer)
        {
            base.WriteXMLImpl(writer);
            writer.WriteElementString("Value", _value.ToString());
            writer.WriteElementString("TimeFormat", _timeFormat.ToString());
        }

        protected override void Load(XmlNode node, int version)
        {
            // The value is stored before the TimeFormat setter runs, so the time parts are
            // computed from the loaded number.
            _value = Convert.ToInt32(ReadString(node, "Value"));
            TimeFormat = Convert.ToBoolean(ReadString(node,"TimeFormat"));
            base.Load(node, version);
        }

        public override void Save(BinaryWriter writer)
        {
            // The type code goes first; the binary Load then reads the value and the flag in this
            // same order.
            writer.Write((int)Type.IntLabel);
            writer.Write(_value);
            writer.Write(_timeFormat);
            base.Save(writer);
        }
        protected override void Load(BinaryReader reader, int version)
        {
            Value = reader.ReadInt32();
            // Data before version 16 has no time flag, so TimeFormat keeps its current value.
            if (version >= 16)
            {
                TimeFormat = reader.ReadBoolean();
            }
            base.Load(reader, version);
        }

        #endregion
	}
}
