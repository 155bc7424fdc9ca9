/*
 * Checks how the image controls draw, using GameContent, which returns every device call as a
 * DrawRecord. StaticImage, ImagePanel and Bar share one plain path. AdvancedImage adds frame
 * animation, rotation, flips and render modes. Fan builds vertex fans for its value and delta
 * sectors. Textures are only DDS headers that carry a size. Each test draws a page and inspects
 * the records, and Parent shifts a child by its panel, so expected destinations add (100, 50) to
 * the child's region.
 */
using System;
using System.Linq;
using GUIEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A new array on each call, so each test sets up its own instances of the three plain
        /// image types.
        /// </summary>
        private static ImageBase[] PlainImages()
        {
            return new ImageBase[] { new StaticImage(), new ImagePanel(), new Bar() };
        }

        /// <summary>
        /// Puts the child in a panel at (100, 50), so the child's LocalRegion is measured from that
        /// corner.
        /// </summary>
        private static Panel Parent(Page child)
        {
            Panel root = new Panel();
            root.LocalRegion = new Rectangle(100, 50, 400, 400);
            root.AddChild(child);
            return root;
        }

        [Fact]
        public void ImagesDrawTheirTextureOverTheirRegion()
        {
            using (GameContent game = new GameContent())
            {
                game.WriteTexture(game.UiPath("textures/x.dds"), 64, 32);
                game.WriteTexture(game.UiPath("textures/y.dds"), 64, 32);
                foreach (ImageBase image in PlainImages())
                {
                    image.LocalRegion = new Rectangle(10, 20, 30, 40);
                    image.Color = Color.Red;
                    image.File = "x.dds";
                    Panel root = Parent(image);

                    // Single asserts that a plain image draws exactly one record, one quad with no
                    // extra pass.
                    var drawn = game.Draw(root).Single();

                    Assert.EndsWith("uidata/textures/x", drawn.Texture);
                    // Region (10, 20) plus the parent's (100, 50) gives (110, 70), and width and
                    // height pass through unchanged.
                    Assert.Equal(new Rectangle(110, 70, 30, 40), drawn.Destination);
                    Assert.Equal(Color.Red, drawn.Color);
                    // The default blend mode leaves the device's source blend at SourceAlpha, and
                    // the second draw below shows PreAlphaTranslucent switching it to One.
                    Assert.Equal(Blend.SourceAlpha, game.Device.RenderState.SourceBlend);

                    // a new File replaces the loaded texture; PreAlphaTranslucent premultiplies the colour
                    image.File = "y.dds";
                    image.BlendMode = Display.BlendMode.PreAlphaTranslucent;
                    image.Color = new Color(255, 128, 0, 128);
                    drawn = game.Draw(root).Single();

                    Assert.EndsWith("uidata/textures/y", drawn.Texture);
                    // Premultiplied means each channel is multiplied by alpha 128/255, so 255
                    // becomes 128, 128 becomes 64 and 0 stays 0, while alpha stays 128.
                    Assert.Equal(new Color(128, 64, 0, 128), drawn.Color);
                    Assert.Equal(Blend.One, game.Device.RenderState.SourceBlend);
                }
            }
        }

        [Fact]
        public void ImagesWithoutTextureDrawAColourRectangle()
        {
            using (GameContent game = new GameContent())
            {
                foreach (ImageBase image in PlainImages())
                {
                    image.LocalRegion = new Rectangle(10, 20, 30, 40);
                    image.Color = new Color(255, 128, 0, 128);
                    image.BlendMode = Display.BlendMode.Translucent;
                    Panel root = Parent(image);

                    var drawn = game.Draw(root).Single();

                    // With no File the texture is the one recorded as "white", tinted with the
                    // colour as set and not premultiplied under Translucent.
                    Assert.Equal("white", drawn.Texture);
                    Assert.Equal(new Rectangle(110, 70, 30, 40), drawn.Destination);
                    Assert.Equal(new Color(255, 128, 0, 128), drawn.Color);

                    // A File that does not exist falls back to the same white rectangle instead of
                    // drawing nothing.
                    image.File = "missing.dds";
                    Assert.Equal("white", game.Draw(root).Single().Texture);

                    image.Visible = false;
                    // An invisible image issues no device call at all.
                    Assert.Empty(game.Draw(root));
                }
            }
        }

        [Fact]
        public void AdvancedImageStepsThroughFramesOverTime()
        {
            using (GameContent game = new GameContent())
            {
                game.WriteTexture(game.UiPath("textures/strip.dds"), 128, 64);
                AdvancedImage image = new AdvancedImage();
                image.File = "strip.dds";
                image.SrcRegion = new Rectangle(0, 16, 32, 24);
                image.Frames = 6;
                // Frames step along the row by the SrcRegion width of 32 in a 128-wide texture, at
                // 0.1 s each, so six frames make a 0.6 s loop.
                image.FramePlayTime = 0.1f;

                // the 5th frame (offset 128) wraps onto the next row; past 0.6 s the loop goes on from 0.15 s
                float[] steps = { 0.05f, 0.1f, 0.2f, 0.1f, 0.3f };
                Rectangle[] sources =
                {
                    new Rectangle(0, 16, 32, 24), new Rectangle(32, 16, 32, 24), new Rectangle(96, 16, 32, 24),
                    new Rectangle(0, 40, 32, 24), new Rectangle(32, 16, 32, 24),
                };
                // Times add up. At 0.05 s it is frame 0. At 0.15 s it is frame 1 (x 32), and at
                // 0.35 s frame 3 (x 96). At 0.45 s frame 4 wraps to x 0 one row down, at y 16 + 24
                // = 40. At 0.75 s it is 0.15 s into the next loop, frame 1 again.
                for (int i = 0; i < steps.Length; i++)
                {
                    Assert.Equal(sources[i], game.Draw(image, steps[i]).Single().Source);
                }
            }
        }

        [Fact]
        public void AdvancedImageRenderModesTakeRotationAndFlips()
        {
            using (GameContent game = new GameContent())
            {
                game.WriteTexture(game.UiPath("textures/ship.dds"), 64, 32);
                AdvancedImage image = new AdvancedImage();
                image.File = "ship.dds";
                image.LocalRegion = new Rectangle(10, 20, 128, 128);
                image.Color = Color.White;
                image.Rotation = 90;
                image.Effect = ImageEffect.FlipCenter;

                // Every mode is drawn with the same rotation and flip, so only the recorded
                // technique differs between them.
                AdvancedImage.ERenderMode[] modes =
                {
                    AdvancedImage.ERenderMode.Normal, AdvancedImage.ERenderMode.TwoColorBlend, AdvancedImage.ERenderMode.Gray,
                };
                // The technique each mode records, in the same order as modes, with Normal
                // recording -1.
                int[] techniques = { -1, 2, 4 };
                for (int i = 0; i < modes.Length; i++)
                {
                    image.RenderMode = modes[i];
                    var drawn = game.Draw(image).Single();

                    Assert.Equal(techniques[i], drawn.Technique);
                    Assert.EndsWith("uidata/textures/ship", drawn.Texture);
                    // drawn about its centre; an empty SrcRegion is the whole texture, mirrored by FlipCenter
                    Assert.Equal(new Rectangle(74, 84, 128, 128), drawn.Destination);
                    // The whole 64x32 texture is mirrored by a source at x 64 with width -64, and
                    // FlipCenter also sets FlipHorizontally in the effects.
                    Assert.Equal(new Rectangle(64, 0, -64, 32), drawn.Source);
                    Assert.Equal(SpriteEffects.FlipHorizontally, drawn.Effects);
                    // Rotation is set in degrees, and 90 reaches the record as pi/2 radians,
                    // compared to five decimal places.
                    Assert.Equal(MathHelper.PiOver2, drawn.Rotation, 5);
                    Assert.Equal(Color.White, drawn.Color);
                }

                image.RenderMode = AdvancedImage.ERenderMode.Normal;
                image.Effect = ImageEffect.FlipVertically;
                var flipped = game.Draw(image).Single();
                Assert.Equal(SpriteEffects.FlipVertically, flipped.Effects);
                // FlipVertically leaves the source unmirrored at (0, 0, 64, 32) and carries the
                // flip in the sprite effects only.
                Assert.Equal(new Rectangle(0, 0, 64, 32), flipped.Source);

                image.File = "missing.dds";
                var plain = game.Draw(image).Single();
                Assert.Equal("white", plain.Texture);
                // The white rectangle draws at the plain region (10, 20), without the centre
                // offset (74, 84) that the textured draw used.
                Assert.Equal(new Rectangle(10, 20, 128, 128), plain.Destination);
            }
        }

        // clip space of the 800x600 viewport, y up
        private static void AssertAt(float x, float y, Vector3 position)
        {
            // Maps pixel x to clip space: 200 gives (0.25 - 0.5) * 2 = -0.5.
            Assert.Equal((x / 800 - 0.5f) * 2, position.X, 3);
            // Y is flipped, so pixel 130 gives (0.5 - 0.2167) * 2 ≈ 0.567, and a smaller screen y
            // means a larger clip Y.
            Assert.Equal((0.5f - y / 600) * 2, position.Y, 3);
        }

        private static Fan MakeFan()
        {
            Fan fan = new Fan();
            // A 100x60 region at (100, 100) gives centre (150, 130) and radii 50 across and 30
            // down, so the sectors are elliptic.
            fan.LocalRegion = new Rectangle(100, 100, 100, 60);
            fan.Color = Color.White;
            fan.ValueColor = Color.Red;
            fan.DeltaColor = Color.Yellow;
            // The value sector spans 0 to 90 degrees, and the delta sector follows it for another
            // 45.
            fan.ValueAngle = 90;
            fan.DeltaAngle = 45;
            return fan;
        }

        [Fact]
        public void FanDrawsValueAndDeltaSectors()
        {
            using (GameContent game = new GameContent())
            {
                Fan fan = MakeFan();
                var records = game.Draw(fan).ToList();

                // largeRadius 50: (int)(50 * pi/2 * 0.1) + 3 = 10 and (int)(50 * pi/4 * 0.1) + 3 = 6 vertices
                Assert.Equal(2, records.Count);
                var value = records[0];
                var delta = records[1];
                Assert.All(records, r => Assert.Equal(PrimitiveType.TriangleFan, r.Primitive));
                Assert.All(records, r => Assert.Equal("white", r.Texture));
                Assert.Equal(10, value.Positions.Length);
                // A triangle fan of 10 vertices makes 10 - 2 = 8 triangles, all sharing the centre
                // vertex.
                Assert.Equal(8, value.PrimitiveCount);
                Assert.Equal(6, delta.Positions.Length);
                Assert.All(value.Colors, c => Assert.Equal(Color.Red, c));
                Assert.All(delta.Colors, c => Assert.Equal(Color.Yellow, c));

                // counter-clockwise from 0 to 90 degrees, then the delta on to 135 degrees
                AssertAt(150, 130, value.Positions[0]);
                // Vertex 1 is the rim at 0 degrees, which is centre x 150 plus radius 50.
                AssertAt(200, 130, value.Positions[1]);
                // A larger clip Y is higher on screen, so the sweep from 0 degrees goes upward,
                // counter-clockwise.
                Assert.True(value.Positions[2].Y > value.Positions[1].Y);
                AssertAt(150, 100, value.Positions[9]);
                AssertAt(150, 130, delta.Positions[0]);
                AssertAt(150, 100, delta.Positions[1]);
                // The rim at 135 degrees lies 0.70711 (cos and sin of 45 degrees) times radii 50
                // and 30 from the centre.
                AssertAt(150 - 50 * 0.70711f, 130 - 30 * 0.70711f, delta.Positions[5]);

                fan.Clockwise = true;
                records = game.Draw(fan).ToList();
                // Clockwise mirrors the sweep downward: the value ends at 90 degrees below the
                // centre, at (150, 160), and the delta ends below-left.
                Assert.True(records[0].Positions[2].Y < records[0].Positions[1].Y);
                AssertAt(150, 160, records[0].Positions[9]);
                AssertAt(150 - 50 * 0.70711f, 130 + 30 * 0.70711f, records[1].Positions[5]);
            }
        }

        [Fact]
        public void FanWithImageDrawsTexturedRectangleThenFans()
        {
            using (GameContent game = new GameContent())
            {
                game.WriteTexture(game.UiPath("textures/fan.dds"), 64, 64);
                Fan fan = MakeFan();
                fan.File = "fan.dds";
                var records = game.Draw(fan).ToList();

                // With a File, a textured rectangle is drawn first, and both fans then draw with
                // the same texture.
                Assert.Equal(3, records.Count);
                Assert.All(records, r => Assert.EndsWith("uidata/textures/fan", r.Texture));
                Assert.Equal(PrimitiveType.TriangleStrip, records[0].Primitive);
                // A strip of four vertices makes two triangles, covering the region from (100,
                // 100) to (200, 160) in white.
                Assert.Equal(2, records[0].PrimitiveCount);
                AssertAt(100, 100, records[0].Positions[0]);
                AssertAt(200, 160, records[0].Positions[3]);
                Assert.All(records[0].Colors, c => Assert.Equal(Color.White, c));
                Assert.Equal(PrimitiveType.TriangleFan, records[1].Primitive);
                Assert.Equal(10, records[1].Positions.Length);
                Assert.All(records[1].Colors, c => Assert.Equal(Color.Red, c));
                Assert.Equal(PrimitiveType.TriangleFan, records[2].Primitive);
                Assert.Equal(6, records[2].Positions.Length);
                Assert.All(records[2].Colors, c => Assert.Equal(Color.Yellow, c));

                // the device keeps no texture coordinates: read them from the vertices the fan filled
                // in the Display's buffer; the value fan's rim vertex at 0 degrees takes u = 1, or 0 Reversed
                Assert.Equal(1f, game.Display.PrepareVerts(0)[1].TexCoord.X, 5);
                fan.Reversed = true;
                Assert.Equal(3, game.Draw(fan).Count);
                // The redraw refilled the Display's buffer, so index 1 now holds the Reversed
                // fan's rim vertex.
                Assert.Equal(0f, game.Display.PrepareVerts(0)[1].TexCoord.X, 5);
            }
        }
    }
}
