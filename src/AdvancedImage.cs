/*
 * Draws part of a texture with rotation, one of three render modes and an optional effect, and can
 * step that part through a sprite-sheet animation. The texture is loaded from the display by file
 * name the first time it is needed and cached in the inherited _image field. Draw advances the
 * animation clock by deltaTime, picks a frame and shifts the source rectangle to it, then calls
 * the display method that matches RenderMode. The binary and XML save and load methods handle the
 * same fields in a fixed order before passing on to the base class. The binary loader reads some
 * fields only from certain format versions on.
 */
using System;
using System.Linq;
using System.Xml;
using com.talrerex.HurricaneXOL.Engine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;

namespace GUIEngine
{
    public class AdvancedImage : ImageBase
    {
        /// <summary>
        /// Normal by default; Draw uses it to choose which display call renders the texture.
        /// </summary>
        private ERenderMode _renderMode = ERenderMode.Normal;
        /// <summary>
        /// Used only by TwoColorBlend rendering. When binary data older than version 10 is loaded,
        /// it is replaced by the base Color.
        /// </summary>
        private Color _blendColor = Color.Yellow;
        private ImageEffect _effect;
        /// <summary>
        /// Source rectangle in texture pixels. With animation on, it gives the first frame's
        /// position and every frame's size.
        /// </summary>
        private Rectangle _srcRegion = new Rectangle(0, 0, 0, 0);
        private int _frames;
        private float _framePlayTime;
        /// <summary>
        /// Always equal to _framePlayTime * _frames, because both setters recompute it, so Frames
        /// and FramePlayTime can be set in either order. For example, 4 frames at 0.25 each give a
        /// 1.0 cycle.
        /// </summary>
        private float _totalFramePlayTime;
        /// <summary>
        /// Stored in radians; Rotation reads and writes it in degrees.
        /// </summary>
        private float _angle;
        /// <summary>
        /// Time elapsed in the current animation cycle, advanced only by Draw.
        /// </summary>
        private float _currentPlayTime;

        /// <summary>
        /// Loads the texture through the display on the first call when File is not empty and
        /// caches it. Returns null while File is empty.
        /// </summary>
        public Texture2D GetTexture(Display display)
        {
            if (_image == null && File != "")
            {
                _image = display.GetTexture(File);
            }
            return _image;
        }


        /// <summary>
        /// Image-specific settings are copied only when the source is also an AdvancedImage; any
        /// other page contributes only its base properties.
        /// </summary>
        public override void CopyProperties(Page page)
        {
            base.CopyProperties(page);

            AdvancedImage source = page as AdvancedImage;
            if (source == null) return;
            Effect = source.Effect;
            SrcRegion = source.SrcRegion;
            Rotation = source.Rotation;
            BlendColor = source.BlendColor;
            RenderMode = source.RenderMode;
            Frames = source.Frames;
            FramePlayTime = source.FramePlayTime;
        }

        public Color BlendColor
        {
            get
            {
                return _blendColor;
            }
            set
            {
                _blendColor = value;
            }
        }

        public ERenderMode RenderMode
        {
            get
            {
                return _renderMode;
            }
            set
            {
                _renderMode = value;
            }
        }

        public AdvancedImage()
            : base()
        {
            Name = string.Format("aimg{0}", Page.r.Next(9999));
            Width = 128;
            Height = 128;
        }

        public ImageEffect Effect
        {
            get
            {
                return _effect;
            }
            set
            {
                _effect = value;
            }
        }

        public Rectangle SrcRegion
        {
            get
            {
                return _srcRegion;
            }
            set
            {
                // Width and height are kept as given, but X and Y are clamped to zero, so a region
                // at (-5, 10) becomes (0, 10).
                _srcRegion = value;
                _srcRegion.X = Math.Max(0, value.X);
                _srcRegion.Y = Math.Max(0, value.Y);
            }
        }

        public int Frames
        {
            get
            {
                return _frames;
            }
            set
            {
                // Negative counts become zero, which turns animation off in Draw.
                _frames = Math.Max(0, value);
                _totalFramePlayTime = _framePlayTime * _frames;
            }
        }

        public float FramePlayTime
        {
            get
            {
                return _framePlayTime;
            }
            set
            {
                // Negative times become zero, which makes the cycle total zero and also turns
                // animation off.
                _framePlayTime = Math.Max(0, value);
                _totalFramePlayTime = _framePlayTime * _frames;
            }
        }

        /// <summary>
        /// 角度 <see cref="Angle"/>
        /// </summary>
        public float Rotation
        {
            get
            {
                return MathHelper.ToDegrees(_angle);
            }
            set
            {
                _angle = MathHelper.ToRadians(value);
            }
        }

        /// <summary>
        /// Sets the stored angle directly in radians, with no conversion from degrees.
        /// </summary>
        public void SetAngleInRadian(float angle)
        {
            _angle = angle;
        }

        public override void Draw(Display display, float deltaTime)
        {
            if (!Visible)
            {
                return;
            }

            if (_image == null && File != "")
            {
                _image = display.GetTexture(File);
            }

            Rectangle src = SrcRegion;
            if (_image != null)
            {
                // Animation runs only when there is at least one frame and the whole cycle lasts
                // longer than zero.
                if (_frames > 0 && _totalFramePlayTime > 0)
                {
                    _currentPlayTime += deltaTime;
                    // Wraps the clock by taking off one cycle. If the clock is still past the
                    // cycle length, the modulo below keeps the frame index in range.
                    if (_currentPlayTime >= _totalFramePlayTime)
                    {
                        _currentPlayTime -= _totalFramePlayTime;
                    }

                    // The frame index is in proportion to the time elapsed: 4 frames, a 1.0 cycle
                    // and 0.6 elapsed give frame 2.
                    int id = (int)(_frames * _currentPlayTime / _totalFramePlayTime);
                    id %= _frames;

                    // Frames run left to right and wrap onto the next row when they pass the
                    // texture width. With a 256-wide texture, region X 0 and width 96, frame 3
                    // gives offset 288, so X becomes 32 and Y moves down one region height.
                    int offset = src.X + id * SrcRegion.Width;
                    src.X = offset % _image.Width;
                    src.Y += (offset / _image.Width) * SrcRegion.Height;
                }

            }

            // With no texture, a plain rectangle is drawn instead and the null texture is passed
            // through.
            if (_image == null)
            {
                display.DrawRectange(RenderColor, Region, BlendMode, _image);
            }
            else
            {
                switch (RenderMode)
                {
                    case ERenderMode.Normal:
                        display.DrawImageEx(RenderColor, Region, _image, src, _angle, BlendMode, _effect);
                        break;
                    case ERenderMode.TwoColorBlend:
                        display.DrawBlendColorImageEx(RenderColor, BlendColor, Region, _image, src, _angle, BlendMode, _effect);
                        break;
                    case ERenderMode.Gray:
                        display.DrawGrayImageEx(RenderColor, Region, _image, src, _angle, BlendMode, _effect);
                        break;
                    // An unknown mode draws no image, but base drawing below still runs.
                    default:
                        break;
                }
            }
            base.Draw(display, deltaTime);
        }

        public override void Save(BinaryWriter writer)
        {
            // Writes the AdvancedImage type tag before the body.
            writer.Write((int)Type.AdvancedImage);
            InternalSave(writer);
        }

        /// <summary>
        /// The order must match the current-version path of Load(BinaryReader): effect, region X,
        /// Y, width and height, angle in radians, render mode as an int, blend colour bytes R, G,
        /// B, A, frame count, frame time, then the base data.
        /// </summary>
        public void InternalSave(BinaryWriter writer)
        {
            writer.Write((int)_effect);
            writer.Write(SrcRegion.X);
            writer.Write(SrcRegion.Y);
            writer.Write(SrcRegion.Width);
            writer.Write(SrcRegion.Height);
            writer.Write(_angle);
            writer.Write((int)RenderMode);
            writer.Write(BlendColor.R);
            writer.Write(BlendColor.G);
            writer.Write(BlendColor.B);
            writer.Write(BlendColor.A);
            writer.Write(_frames);
            writer.Write(_framePlayTime);
            base.Save(writer);
        }

        protected override void WriteXMLImpl(XmlWriter writer)
        {
            WriteXMLInternal(writer);
        }

        internal void WriteXMLInternal(System.Xml.XmlWriter writer)
        {
            // Numbers are written with ToString, so they use the current culture's format. The
            // angle is written in radians.
            writer.WriteAttributeString("Effect", ((int)_effect).ToString());
            writer.WriteAttributeString("Angle", _angle.ToString());
            writer.WriteAttributeString("RenderMode", ((int)RenderMode).ToString());
            writer.WriteAttributeString("Frames", _frames.ToString());
            writer.WriteAttributeString("FramePlayTime", _framePlayTime.ToString());
            WriteRect(writer, "SrcRegion", SrcRegion);
            WriteColor(writer, "BlendColor", BlendColor);
            base.WriteXMLImpl(writer);
        }

        /// <summary>
        /// Reads the attributes that WriteXMLInternal writes, and each of them must be present. The
        /// angle is assigned directly, so the radian value comes back without conversion.
        /// </summary>
        protected override void Load(System.Xml.XmlNode node, int version)
        {
            _effect = (ImageEffect)Convert.ToInt32((node.Attributes["Effect"].Value));
            _angle = Convert.ToSingle(node.Attributes["Angle"].Value);
            RenderMode = (ERenderMode)Convert.ToInt32(node.Attributes["RenderMode"].Value);
            Frames = Convert.ToInt32(node.Attributes["Frames"].Value);
            FramePlayTime = Convert.ToSingle(node.Attributes["FramePlayTime"].Value);
            SrcRegion = ReadRect(node, "SrcRegion");
            BlendColor = ReadColor(node, "BlendColor");
            base.Load(node, version);
        }

        internal void LoadXMLInternal(XmlNode node, int version)
        {
            Load(node, version);
        }

        /// <summary>
        /// What the binary layout contains depends on the version: the angle from version 6, render
        /// mode and blend colour from 10, render mode as an int from 17 (a bool meaning
        /// TwoColorBlend before that), and the animation fields from 15.
        /// </summary>
        protected override void Load(System.IO.BinaryReader reader, int version)
        {
            Effect = (ImageEffect)reader.ReadInt32();
            SrcRegion = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

            if (version >= 6)
            {
                _angle = reader.ReadSingle();
            }

            if (version >= 10)
            {
                if (version >= 17)
                {
                    RenderMode = (ERenderMode)reader.ReadInt32();
                }
                else
                {
                    //Blend Mode. Only Use such mode in the following several version
                    RenderMode = (reader.ReadBoolean()) ? ERenderMode.TwoColorBlend : ERenderMode.Normal;
                }

                // The bytes are read in R, G, B, A order, which matches InternalSave.
                BlendColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            }
            else
            {
                RenderMode = ERenderMode.Normal;
            }

            if (version >= 15)
            {
                Frames = reader.ReadInt32();
                FramePlayTime = reader.ReadSingle();
            }

            base.Load(reader, version);
            // Older data holds no blend colour, so it is taken from the base Color once the base
            // class has loaded it.
            if (version < 10)
                BlendColor = Color;
        }

        /// <summary>
        /// Public entry point to the protected binary loader; LoadXMLInternal does the same for
        /// XML.
        /// </summary>
        public void _Load(BinaryReader reader, int version)
        {
            Load(reader, version);
        }

        /// <summary>
        /// Chooses which display call Draw uses: plain, blended with BlendColor, or grayscale.
        /// </summary>
        public enum ERenderMode
        {
            Normal,
            TwoColorBlend,
            Gray
        }
    }
}
