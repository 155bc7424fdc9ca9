/*
 * Draws an elliptical pie gauge inside the control's rectangle. A value arc of ValueAngle degrees
 * starts at StartAngle, and a delta arc of DeltaAngle degrees follows straight on from it; each
 * arc is emitted as a triangle fan around the centre. With no texture, the two arcs are flat
 * ValueColor and DeltaColor fans. With a texture, ImageRegion is first drawn as a full rectangle,
 * and the arcs are then drawn over it with texture coordinates taken from MaskRegion. Angles are
 * kept in radians and exposed in degrees with clamping. Every property passes through
 * CopyProperties, binary Save/Load and XML write/read in matching order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace GUIEngine
{
    public class Fan : ImageBase
    {
        /// <summary>
        /// Texture-space rectangle drawn as the backdrop when a texture is set. A Width or Height
        /// of zero or less makes the UV run to the texture's right or bottom edge (1.0).
        /// </summary>
        private Rectangle _imgRegion = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Texture-space rectangle mapped onto the pie's ellipse for the value and delta fans. It
        /// is normalised by the same texture's size as ImageRegion.
        /// </summary>
        private Rectangle _maskRegion = new Rectangle(0, 0, 0, 0);

        private Color _valueColor = Color.Red;
        private Color _deltaColor = Color.DarkRed;

        private float _startAngle;
        /// <summary>
        /// Stored in radians. The default of 330 degrees leaves a 30-degree gap in a freshly
        /// created fan.
        /// </summary>
        private float _valueAngle = MathHelper.ToRadians(330);
        private float _deltaAngle;

        /// <summary>
        /// When true, the arcs advance with decreasing angle. Because GetPoint subtracts the Y
        /// offset, that runs clockwise on screen.
        /// </summary>
        private bool _clockwise;

        /// <summary>
        /// Used only for the textured fans. The backdrop rectangle and the untextured fans use the
        /// inherited BlendMode.
        /// </summary>
        private Display.BlendMode _valueBlendMode = Display.BlendMode.None;

        public Fan()
        {
            Name = string.Format("fan{0}", r.Next(9999));
            // The default 128 by 128 size gives a circle of radius 64.
            Width = 128;
            Height = 128;
        }

        public override void CopyProperties(Page page)
        {
            base.CopyProperties(page);
            Fan other = page as Fan;
            if (other == null)
                return;

            // Assigned through the public setters, so clamping is reapplied and the angles
            // round-trip through degrees.
            ImageRegion = other.ImageRegion;
            MaskRegion = other.MaskRegion;
            ValueColor = other.ValueColor;
            DeltaColor = other.DeltaColor;
            StartAngle = other.StartAngle;
            ValueAngle = other.ValueAngle;
            DeltaAngle = other.DeltaAngle;
            Clockwise = other.Clockwise;
            ValueBlendMode = other.ValueBlendMode;
            Reversed = other.Reversed;
        }

        public Display.BlendMode ValueBlendMode
        {
            get
            {
                return _valueBlendMode;
            }
            set
            {
                _valueBlendMode = value;
            }
        }
        public bool Reversed { get; set; }
        #region 属性
        public Rectangle ImageRegion
        {
            get
            {
                return _imgRegion;
            }
            set
            {
                _imgRegion = value;
                // Only the origin is clamped to zero. Width and Height keep the incoming values,
                // including zero or negative ones, which Draw treats as reaching the texture edge.
                _imgRegion.X = Math.Max(0, value.X);
                _imgRegion.Y = Math.Max(0, value.Y);
            }
        }

        public Rectangle MaskRegion
        {
            get
            {
                return _maskRegion;
            }
            set
            {
                _maskRegion = value;
                // Same rule as ImageRegion: the origin is clamped to zero and the size is kept as
                // given.
                _maskRegion.X = Math.Max(0, value.X);
                _maskRegion.Y = Math.Max(0, value.Y);
            }
        }

        public Color ValueColor
        {
            get
            {
                return _valueColor;
            }
            set
            {
                _valueColor = value;
            }
        }

        public Color DeltaColor
        {
            get
            {
                return _deltaColor;
            }
            set
            {
                _deltaColor = value;
            }
        }

        public float StartAngle
        {
            get
            {
                return MathHelper.ToDegrees(_startAngle);
            }
            set
            {
                // Degrees are clamped to [-360, 360] and stored in radians; for example, 450
                // becomes 360, stored as 2π.
                _startAngle = MathHelper.ToRadians(Math.Min(360, Math.Max(-360, value)));
            }
        }

        public float ValueAngle
        {
            get
            {
                return MathHelper.ToDegrees(_valueAngle);
            }
            set
            {
                // Clamped to [0, 360] degrees, so a negative input becomes 0 and Draw skips the
                // value fan.
                _valueAngle = MathHelper.ToRadians(Math.Min(360, Math.Max(0, value)));
            }
        }

        public float DeltaAngle
        {
            get
            {
                return MathHelper.ToDegrees(_deltaAngle);
            }
            set
            {
                // Same [0, 360] clamp; a value of 0 turns the delta fan off in Draw.
                _deltaAngle = MathHelper.ToRadians(Math.Min(360, Math.Max(0, value)));
            }
        }

        public bool Clockwise
        {
            get
            {
                return _clockwise;
            }
            set
            {
                _clockwise = value;
            }
        }
        #endregion

        public override void Draw(Display display, float deltaTime)
        {
            if (!Visible)
                return;

            // The texture is loaded lazily on first draw. The ImageBase File setter clears _image,
            // so a new file is fetched here, while an empty File with no texture selects the
            // flat-colour path.
            if (_image == null && File != "")
            {
                _image = display.GetTexture(File);
            }
            //------------------------------------
            float radiusX = Width * 0.5f, radiusY = Height * 0.5f, largeRadius = Math.Max(radiusX, radiusY);
            // The segment count grows with arc length on the larger radius, about one segment per
            // 10 pixels, plus 3 so there is always a centre and at least two rim points. Example:
            // 128x128 at 330 degrees ≈ 5.76 rad gives 64*5.76*0.1 ≈ 36.9, so 36 + 3 = 39 vertices
            // and 37 triangles. An angle of 0 still yields 3.
            int valueCount = (int)(largeRadius * _valueAngle * 0.1f) + 3, deltaCount = (int)(largeRadius * _deltaAngle * 0.1f) + 3;
            // One buffer holds both fans back to back: the value fan sits in [0, valueCount) and
            // the delta fan starts right after it.
            ShapeVert[] verts = display.PrepareVerts(valueCount + deltaCount);
            Point pos = WorldLocation;
            if (_image == null)
            {
                // Vertex 0 is the fan centre, at the middle of the control's rectangle in world
                // coordinates.
                verts[0].Position.X = pos.X + radiusX;
                verts[0].Position.Y = pos.Y + radiusY;
                verts[0].Color = ValueColor;

                // Vertex 1 is the rim point at StartAngle. The loop below adds valueCount - 2 more
                // points, each one step further, so the last one lands exactly at StartAngle ±
                // ValueAngle.
                GetPoint(_startAngle, verts[0].Position.X, verts[0].Position.Y, radiusX, radiusY, out verts[1].Position.X, out verts[1].Position.Y);
                verts[1].Color = ValueColor;

                // The step splits the arc into valueCount - 2 equal segments and is negative when
                // clockwise. After the loop, angle is left at the value arc's end; the delta fan
                // reuses it, so the delta arc continues exactly where the value arc stops.
                float angle = _startAngle, increment = _clockwise ? -_valueAngle / (valueCount - 2) : _valueAngle / (valueCount - 2);
                int start = 0;
                if (_valueAngle > 0)
                {
                    for (int i = 2; i < valueCount; ++i)
                    {
                        angle += increment;
                        GetPoint(angle, verts[0].Position.X, verts[0].Position.Y, radiusX, radiusY, out verts[i].Position.X, out verts[i].Position.Y);
                        verts[i].Color = ValueColor;
                    }

                    // Draws valueCount - 2 triangles sharing vertex 0.
                    display.DrawShapeFan(BlendMode, verts, 0, valueCount - 2);

                    // If the value fan was skipped, start stays 0, so the delta fan fills the
                    // front of the buffer and begins at StartAngle.
                    start = valueCount;
                }

                if (_deltaAngle > 0)
                {
                    // The delta fan repeats the centre as its own first vertex, because each fan
                    // is drawn from its own start index.
                    verts[start].Position.X = pos.X + radiusX;
                    verts[start].Position.Y = pos.Y + radiusY;
                    verts[start].Color = DeltaColor;

                    GetPoint(angle, verts[start].Position.X, verts[start].Position.Y, radiusX, radiusY, out verts[start + 1].Position.X, out verts[start + 1].Position.Y);
                    verts[start + 1].Color = DeltaColor;

                    // Same scheme as the value fan: DeltaAngle is split over deltaCount - 2
                    // segments, continuing from the current angle.
                    increment = _clockwise ? -_deltaAngle / (deltaCount - 2) : _deltaAngle / (deltaCount - 2);
                    for (int i = 2; i < deltaCount; ++i)
                    {
                        angle += increment;
                        int j = start + i;
                        GetPoint(angle, verts[start].Position.X, verts[start].Position.Y, radiusX, radiusY, out verts[j].Position.X, out verts[j].Position.Y);
                        verts[j].Color = DeltaColor;
                    }

                    display.DrawShapeFan(BlendMode, verts, start, deltaCount - 2);
                }
            }
            else
            {
                // UV rectangle as (left, top, right, bottom), normalised by the texture size.
                // Example: region (64, 0, 64, 32) on a 256x128 texture gives (0.25, 0, 0.5, 0.25).
                Vector4 uvRegion = new Vector4((float)_imgRegion.X / _image.Width, (float)_imgRegion.Y / _image.Height, _imgRegion.Width <= 0 ? 1 : (float)_imgRegion.Right / _image.Width, _imgRegion.Height <= 0 ? 1 : (float)_imgRegion.Bottom / _image.Height);

                // Reversed swaps the left and right UVs, mirroring the backdrop horizontally.
                if (Reversed)
                    uvRegion = new Vector4(_imgRegion.Width <= 0 ? 1 : (float)_imgRegion.Right / _image.Width, (float)_imgRegion.Y / _image.Height, (float)_imgRegion.X / _image.Width, _imgRegion.Height <= 0 ? 1 : (float)_imgRegion.Bottom / _image.Height);

                // The backdrop is the whole image region stretched over Region with the inherited
                // Color and BlendMode, drawn before the fans so they appear on top.
                display.DrawShapeRectange(BlendMode, _image, Region, uvRegion, Color, Color, Color, Color);

                // The mask UVs follow the same scheme on the same texture, and are mirrored the
                // same way when Reversed is set.
                if (Reversed)
                    uvRegion = new Vector4(_maskRegion.Width <= 0 ? 1 : (float)_maskRegion.Right / _image.Width, (float)_maskRegion.Y / _image.Height, (float)_maskRegion.X / _image.Width, _maskRegion.Height <= 0 ? 1 : (float)_maskRegion.Bottom / _image.Height);
                else
                    uvRegion = new Vector4((float)_maskRegion.X / _image.Width, (float)_maskRegion.Y / _image.Height, _maskRegion.Width <= 0 ? 1 : (float)_maskRegion.Right / _image.Width, _maskRegion.Height <= 0 ? 1 : (float)_maskRegion.Bottom / _image.Height);

                verts[0].Position.X = pos.X + radiusX;
                verts[0].Position.Y = pos.Y + radiusY;
                // The centre vertex samples the middle of the mask UV rectangle.
                verts[0].TexCoord.X = (uvRegion.X + uvRegion.Z) * 0.5f;
                verts[0].TexCoord.Y = (uvRegion.Y + uvRegion.W) * 0.5f;
                verts[0].Color = ValueColor;

                GetPoint(_startAngle, verts[0].Position.X, verts[0].Position.Y, radiusX, radiusY, ref uvRegion, out verts[1].Position.X, out verts[1].Position.Y, out verts[1].TexCoord.X, out verts[1].TexCoord.Y);
                verts[1].Color = ValueColor;

                float angle = _startAngle, increment = _clockwise ? -_valueAngle / (valueCount - 2) : _valueAngle / (valueCount - 2);
                int start = 0;
                if (_valueAngle > 0)
                {
                    for (int i = 2; i < valueCount; ++i)
                    {
                        angle += increment;
                        GetPoint(angle, verts[0].Position.X, verts[0].Position.Y, radiusX, radiusY, ref uvRegion, out verts[i].Position.X, out verts[i].Position.Y, out verts[i].TexCoord.X, out verts[i].TexCoord.Y);
                        verts[i].Color = ValueColor;
                    }

                    // Textured fans use ValueBlendMode together with the texture, unlike the
                    // flat-colour fans.
                    display.DrawShapeFan(ValueBlendMode, verts, 0, valueCount - 2, _image);

                    start = valueCount;
                }

                if (_deltaAngle > 0)
                {
                    verts[start].Position.X = pos.X + radiusX;
                    verts[start].Position.Y = pos.Y + radiusY;
                    verts[start].TexCoord.X = (uvRegion.X + uvRegion.Z) * 0.5f;
                    verts[start].TexCoord.Y = (uvRegion.Y + uvRegion.W) * 0.5f;
                    verts[start].Color = DeltaColor;

                    GetPoint(angle, verts[start].Position.X, verts[start].Position.Y, radiusX, radiusY, ref uvRegion, out verts[start + 1].Position.X, out verts[start + 1].Position.Y, out verts[start + 1].TexCoord.X, out verts[start + 1].TexCoord.Y);
                    verts[start + 1].Color = DeltaColor;

                    increment = _clockwise ? -_deltaAngle / (deltaCount - 2) : _deltaAngle / (deltaCount - 2);
                    for (int i = 2; i < deltaCount; ++i)
                    {
                        angle += increment;
                        int j = start + i;
                        GetPoint(angle, verts[start].Position.X, verts[start].Position.Y, radiusX, radiusY, ref uvRegion, out verts[j].Position.X, out verts[j].Position.Y, out verts[j].TexCoord.X, out verts[j].TexCoord.Y);
                        verts[j].Color = DeltaColor;
                    }

                    display.DrawShapeFan(ValueBlendMode, verts, start, deltaCount - 2, _image);
                }
            }

            // Reached only when Visible; the base draw runs after the fan.
            base.Draw(display, deltaTime);
        }

        /// <summary>
        /// Returns the point on the ellipse at angle radians. Angle 0 points right, and Y is
        /// subtracted, so increasing angles move up and counter-clockwise on screen. Example: π/2
        /// with centre (64, 64) and radii 64 gives (64, 0).
        /// </summary>
        private void GetPoint(float angle, float centerX, float centerY, float radiusX, float radiusY, out float pX, out float pY)
        {
            float sin = (float)Math.Sin(angle), cos = (float)Math.Cos(angle);
            pX = centerX + radiusX * cos;
            pY = centerY - radiusY * sin;
        }

        private void GetPoint(float angle, float centerX, float centerY, float radiusX, float radiusY, ref Vector4 uvRegion, out float pX, out float pY, out float u, out float v)
        {
            float sin = (float)Math.Sin(angle), cos = (float)Math.Cos(angle);
            pX = centerX + radiusX * cos;
            pY = centerY - radiusY * sin;
            // Places the UV inside the mask rectangle the same way the rim point sits in the
            // ellipse's bounding box: rate runs 0→1 from left to right and heightRate 0→1 from top
            // to bottom. Example: angle 0 gives rate 1 and heightRate 0.5, so u is the right edge
            // and v the vertical middle.
            float rate = cos * 0.5f + 0.5f, heightRate = 0.5f - sin * 0.5f;
            u = uvRegion.X * (1 - rate) + uvRegion.Z * rate;
            v = uvRegion.Y * (1 - heightRate) + uvRegion.W * heightRate;
        }
        #region 序列化相关
        public override void Save(System.IO.BinaryWriter writer)
        {
            // The type tag comes first and is not read by the binary Load below. The Fan fields
            // follow in a fixed order that Load mirrors, and the base data comes last.
            writer.Write((int)Type.Fan);

            writer.Write(ImageRegion.X);
            writer.Write(ImageRegion.Y);
            writer.Write(ImageRegion.Width);
            writer.Write(ImageRegion.Height);

            writer.Write(MaskRegion.X);
            writer.Write(MaskRegion.Y);
            writer.Write(MaskRegion.Width);
            writer.Write(MaskRegion.Height);

            writer.Write(ValueColor.R);
            writer.Write(ValueColor.G);
            writer.Write(ValueColor.B);
            writer.Write(ValueColor.A);

            writer.Write(DeltaColor.R);
            writer.Write(DeltaColor.G);
            writer.Write(DeltaColor.B);
            writer.Write(DeltaColor.A);

            // Angles are written in degrees in the order start, delta, value; Load must keep that
            // order.
            writer.Write(StartAngle);
            writer.Write(DeltaAngle);
            writer.Write(ValueAngle);

            writer.Write(Clockwise);

            writer.Write((int)ValueBlendMode);

            writer.Write(Reversed);

            base.Save(writer);
        }

        protected override void WriteXMLImpl(XmlWriter writer)
        {
            writer.WriteAttributeString("StartAngle", this.StartAngle.ToString());
            writer.WriteAttributeString("DeltaAngle", this.DeltaAngle.ToString());
            writer.WriteAttributeString("ValueAngle", this.ValueAngle.ToString());
            writer.WriteAttributeString("Clockwise", this.Clockwise.ToString());
            writer.WriteAttributeString("ValueBlendMode", ((int)ValueBlendMode).ToString());
            writer.WriteAttributeString("Reversed", this.Reversed.ToString());

            WriteRect(writer, "ImageRegion", this.ImageRegion);
            WriteRect(writer, "MaskRegion", this.MaskRegion);

            WriteColor(writer, "ValueColor", this.ValueColor);
            WriteColor(writer, "DeltaColor", this.DeltaColor);

            base.WriteXMLImpl(writer);
        }

        protected override void Load(XmlNode node, int version)
        {
            // Every attribute except Reversed must be present. A missing one makes Attributes
            // return null, and reading Value then throws.
            this.StartAngle = Convert.ToSingle(node.Attributes["StartAngle"].Value);
            this.DeltaAngle = Convert.ToSingle(node.Attributes["DeltaAngle"].Value);
            this.ValueAngle = Convert.ToSingle(node.Attributes["ValueAngle"].Value);
            this.Clockwise = Convert.ToBoolean(node.Attributes["Clockwise"].Value);
            this.ValueBlendMode = (Display.BlendMode)Convert.ToInt32(node.Attributes["ValueBlendMode"].Value);
            // Reversed exists only from format version 23; older data leave it at its current
            // value.
            if (version >= 23)
                this.Reversed = Convert.ToBoolean(node.Attributes["Reversed"].Value);

            this.ImageRegion = ReadRect(node, "ImageRegion");
            this.MaskRegion = ReadRect(node, "MaskRegion");

            this.ValueColor = ReadColor(node, "ValueColor");
            this.DeltaColor = ReadColor(node, "DeltaColor");

            base.Load(node, version);
        }

        protected override void Load(System.IO.BinaryReader reader, int version)
        {
            // The read order mirrors Save without the type tag. The four Int32 values are X, Y,
            // Width and Height, evaluated left to right.
            this.ImageRegion = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            this.MaskRegion = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());

            this.ValueColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
            this.DeltaColor = new Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());

            this.StartAngle = reader.ReadSingle();
            this.DeltaAngle = reader.ReadSingle();
            this.ValueAngle = reader.ReadSingle();

            // These fields were added in later versions: Clockwise from 11, ValueBlendMode from 12
            // and Reversed from 23. Older streams get false, None and the current Reversed value
            // respectively.
            if (version >= 11)
                Clockwise = reader.ReadBoolean();
            else
                Clockwise = false;

            if (version >= 12)
                ValueBlendMode = (Display.BlendMode)reader.ReadInt32();
            else
                ValueBlendMode = Display.BlendMode.None;

            if (version >= 23)
                Reversed = reader.ReadBoolean();

            base.Load(reader, version);
        }
        #endregion
    }
}
