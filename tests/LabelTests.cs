/*
 * Checks how labels lay out and draw text with the shipped font: glyph by glyph, with line breaks,
 * bracketed format marks, picture marks between backslashes, alignment, shadow, italics, and
 * IntLabel's number and time output. Text turns each glyph record back into its character from the
 * source cell, so most tests compare strings and destinations. A font cell is 32x64, and a plain
 * glyph lands 16x32, half the cell.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GUIEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class LabelTests
    {
        // the shipped font: glyph c sits in cell c - 32, 16 cells of 32x64 to a row
        private static string Text(IEnumerable<DrawRecord> records)
        {
            // For example, 'A' is 65, which is cell 33 at row 2, column 1, so its source is (32,
            // 128). Y / 64 and X / 32 give back 2 and 1, and 32 + 2 * 16 + 1 = 65.
            return new string(GameContent.Glyphs(records)
                .Select(r => (char)(32 + r.Source.Value.Y / 64 * 16 + r.Source.Value.X / 32)).ToArray());
        }

        private static Point At(DrawRecord record)
        {
            return new Point(record.Destination.X, record.Destination.Y);
        }

        private static Label NewLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.Color = Color.White;
            // The region starts at (10, 20) and is 200 wide and 100 high, and the alignment tests
            // measure against these edges.
            label.LocalRegion = new Rectangle(10, 20, 200, 100);
            return label;
        }

        [Fact]
        public void DrawsPlainTextGlyphByGlyphAndBreaksLines()
        {
            using (GameContent game = new GameContent())
            {
                var glyphs = GameContent.Glyphs(game.Draw(NewLabel("AB\nC")));

                Assert.Equal("ABC", Text(glyphs));
                Assert.Equal(new Rectangle(10, 20, 16, 32), glyphs[0].Destination);
                Assert.Equal(new Rectangle(32, 128, 32, 64), glyphs[0].Source);
                // B follows A by one glyph width, at 10 + 16 = 26. C after the newline starts at x
                // 10 one line down, at 20 + 32 = 52.
                Assert.Equal(new Rectangle(26, 20, 16, 32), glyphs[1].Destination);
                Assert.Equal(new Rectangle(10, 52, 16, 32), glyphs[2].Destination);
                Assert.All(glyphs, g => Assert.Equal(Color.White, g.Color));
                // Plain glyphs record technique 0, compared with technique 3 for italic quads
                // below.
                Assert.All(glyphs, g => Assert.Equal(0, g.Technique));
            }
        }

        [Fact]
        public void FormatMarkTakesSizeAndColourFromLabelFormat()
        {
            using (GameContent game = new GameContent())
            {
                var glyphs = GameContent.Glyphs(game.Draw(NewLabel("a[BIG:title]b[x:nosuch]")));

                // A format mark shows the text before its colon, and the name after it selects the
                // format. An unknown name such as nosuch still shows its text.
                Assert.Equal("aBIGbx", Text(glyphs));
                // the title is 48 high and yellow; the rest, centred on its line, keeps the label's own
                Assert.Equal(new Rectangle(26, 20, 24, 48), glyphs[1].Destination);
                Assert.Equal(new Color(255, 255, 0, 255), glyphs[1].Color);
                // The 48-high title sets the line height, so 32-high glyphs are centred (48 - 32)
                // / 2 = 8 lower, at y 28.
                Assert.Equal(new Rectangle(10, 28, 16, 32), glyphs[0].Destination);
                // b starts after three title glyphs of 24, at 26 + 3 * 24 = 98, and x then follows
                // at 98 + 16 = 114.
                Assert.Equal(new Rectangle(98, 28, 16, 32), glyphs[4].Destination);
                Assert.Equal(new Rectangle(114, 28, 16, 32), glyphs[5].Destination);
                Assert.Equal(Color.White, glyphs[5].Color);
            }
        }

        [Fact]
        public void PictureMarkDrawsTheFontImageScaled()
        {
            using (GameContent game = new GameContent())
            {
                // Replaces fonts.xml with one that names a picture folder besides the default
                // font.
                File.WriteAllText(game.UiPath("font/fonts.xml"), "<Fonts><Font name=\"Default\" dir=\"font\\Default\" />"
                    + "<Image infofilename=\"images.info\" dir=\"font\\images\" /></Fonts>");
                game.WriteTexture(game.UiPath("font/images/star.dds"), 32, 32);
                // images.info holds an entry count, then for each entry the name and file as
                // length-prefixed strings followed by six integers.
                using (BinaryWriter writer = new BinaryWriter(File.Create(game.UiPath("font/images/images.info"))))
                {
                    writer.Write(1);
                    writer.Write("star");
                    writer.Write("star.dds");
                    foreach (int value in new[] { 0, 0, 32, 32, 0, 1 })
                    {
                        writer.Write(value);
                    }
                }

                var records = game.Draw(NewLabel("A\\star:2\\B"));

                DrawRecord star = Assert.Single(records, r => r.Texture.Replace('\\', '/').EndsWith("font/images/star"));
                // A is 16 wide, so the star starts at x 26 and takes 32 px, and B then starts at
                // 26 + 32 = 58.
                Assert.Equal(new Rectangle(26, 20, 32, 32), star.Destination);
                Assert.Equal("AB", Text(records));
                Assert.Equal(58, GameContent.Glyphs(records)[1].Destination.X);
                // an unknown picture draws nothing, not even its mark
                Assert.Equal("AB", Text(game.Draw(NewLabel("A\\nosuch\\B"))));
                // a shadowed, centred label draws its picture once, where the text pass does
                Label shadowed = NewLabel("x\\star\\");
                shadowed.Alignment = LabelBase.Align.MiddleCenter;
                shadowed.DrawShadow = true;
                // Single fails on a second star record, so the shadow pass must not draw the
                // picture again.
                Assert.Single(game.Draw(shadowed), r => r.Texture.EndsWith("star"));
            }
        }

        [Fact]
        public void AlignmentPlacesTextInsideTheRegion()
        {
            using (GameContent game = new GameContent())
            {
                Label topRight = NewLabel("AB");
                topRight.Alignment = LabelBase.Align.TopRight;
                // TopRight: AB is 32 wide, so it starts at 10 + 200 - 32 = 178.
                Assert.Equal(new Point(178, 20), At(GameContent.Glyphs(game.Draw(topRight))[0]));

                Label bottom = NewLabel("AB");
                bottom.Alignment = LabelBase.Align.BottomCenter;
                // Centred across, it starts at 10 + (200 - 32) / 2 = 94, and at the bottom its top
                // is 20 + 100 - 32 = 88.
                Assert.Equal(new Point(94, 88), At(GameContent.Glyphs(game.Draw(bottom))[0]));

                // a line of mixed sizes stands on one baseline at the bottom of the region
                Label mixed = NewLabel("a[B:title]");
                mixed.Alignment = LabelBase.Align.BottomLeft;
                // 120 is the region's bottom edge, 20 + 100, for both the 32-high and the 48-high
                // glyphs.
                Assert.All(GameContent.Glyphs(game.Draw(mixed)), g => Assert.Equal(120, g.Destination.Bottom));
            }
        }

        [Fact]
        public void ShadowDrawsFirstAndItalicDrawsSlantedQuads()
        {
            using (GameContent game = new GameContent())
            {
                Label shadowed = NewLabel("A");
                shadowed.DrawShadow = true;
                shadowed.ShadowPosition = new Point(3, 4);
                shadowed.ColorOfShadow = new Color(10, 20, 30, 200);
                var glyphs = GameContent.Glyphs(game.Draw(shadowed));

                Assert.Equal(2, glyphs.Count);
                // The shadow glyph comes before the text glyph and sits at the label position plus
                // ShadowPosition, (10 + 3, 20 + 4). Only its RGB is compared.
                Assert.Equal(new Point(13, 24), At(glyphs[0]));
                Assert.Equal(new byte[] { 10, 20, 30 }, new[] { glyphs[0].Color.R, glyphs[0].Color.G, glyphs[0].Color.B });
                Assert.Equal(new Point(10, 20), At(glyphs[1]));
                Assert.Equal(Color.White, glyphs[1].Color);

                Label italic = NewLabel("AB");
                italic.Italic = true;
                var records = game.Draw(italic);

                // Italic glyphs go through DrawUserIndexedPrimitives, one call per glyph, and none
                // go through Draw.
                Assert.DoesNotContain(records, r => r.Call == "Draw");
                Assert.Equal(2, records.Count(r => r.Call == "DrawUserIndexedPrimitives"));
                Assert.All(records, r =>
                {
                    Assert.Equal(3, r.Technique);
                    // Vertex 0 lies right of vertex 1 in every quad, which is the italic slant.
                    Assert.True(r.Positions[0].X > r.Positions[1].X);
                });
            }
        }

        [Fact]
        public void IntLabelDrawsNumberAndTime()
        {
            using (GameContent game = new GameContent())
            {
                IntLabel label = new IntLabel();
                label.Color = Color.White;
                label.Value = 1234;
                Assert.Equal("1234", Text(game.Draw(label)));

                label.TimeFormat = true;
                label.Value = 754;
                // TimeFormat reads Value as seconds: 754 is 12 min 34 s. 3725 is 1 h 2 min 5 s,
                // which adds an hour field padded to two digits.
                Assert.Equal("12:34", Text(game.Draw(label)));
                label.Value = 3725;
                Assert.Equal("01:02:05", Text(game.Draw(label)));

                label.Value = int.MinValue;
                // int.MinValue draws nothing at all.
                Assert.Empty(game.Draw(label));
            }
        }
    }
}
