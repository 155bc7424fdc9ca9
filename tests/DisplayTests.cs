/*
 * Checks how Panel trees draw through GameContent's Display and its recording device. Children go
 * out in Layer order, and clipping panels narrow the viewport and then restore it. The start point
 * and zoom shift sprites, shapes and text alike, and mixed draws give the expected sequence of
 * device calls. The logging HUD shows recent log lines. Most tests use game.Draw; the zoom test
 * calls Begin, Draw and End itself to pass a start point. The HUD test writes through the shared
 * Log.Instance, so an appended RecordingLogger sees the same lines.
 */
using System.Collections.Generic;
using System.Linq;
using Engine.Base;
using GUIEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class DisplayTests
    {
        /// <summary>
        /// Keeps every line it receives as "category message" so a test can check what Log passed
        /// on. Close does nothing.
        /// </summary>
        private class RecordingLogger : ILogger
        {
            public readonly List<string> Lines = new List<string>();

            public void WriteLine(Log.Category category, string message)
            {
                Lines.Add(category + " " + message);
            }

            public void Close()
            {
            }

            public ILogger NextLogger { get; set; }
        }

        /// <summary>
        /// Adds a coloured image at a local region and layer. The colour is how the tests tell draw
        /// records apart.
        /// </summary>
        private static StaticImage Image(Page parent, Rectangle region, Color color, int layer)
        {
            StaticImage image = new StaticImage();
            image.LocalRegion = region;
            image.Color = color;
            image.Layer = layer;
            parent.AddChild(image);
            return image;
        }

        private static Panel Clipped(Page parent, Rectangle region, int layer)
        {
            Panel panel = new Panel();
            panel.LocalRegion = region;
            panel.Clip = true;
            panel.Layer = layer;
            parent.AddChild(panel);
            return panel;
        }

        [Fact]
        public void DrawsChildrenInLayerOrder()
        {
            using (GameContent game = new GameContent())
            {
                Panel root = new Panel();
                StaticImage top = Image(root, new Rectangle(0, 0, 8, 8), Color.Red, 50);
                // Added second but on layer 10, so it draws before the layer-50 image.
                Image(root, new Rectangle(0, 0, 8, 8), Color.Yellow, 10);
                Assert.Equal(new[] { Color.Yellow, Color.Red }, game.Draw(root).Select(r => r.Color).ToArray());

                // a layer changed after adding sorts the children again
                top.Layer = 5;
                Assert.Equal(new[] { Color.Red, Color.Yellow }, game.Draw(root).Select(r => r.Color).ToArray());
            }
        }

        [Fact]
        public void ClipNarrowsTheViewportForChildrenAndRestoresIt()
        {
            using (GameContent game = new GameContent())
            {
                Panel root = new Panel();
                Panel outer = Clipped(root, new Rectangle(100, 50, 200, 100), 10);
                Image(outer, new Rectangle(10, 10, 50, 50), Color.Red, 1);
                // The outer panel starts at (100, 50), so the inner one's absolute region is (250,
                // 100, 100, 100). The outer panel ends at x 300 and y 150, leaving a 50 by 50
                // intersection.
                Panel inner = Clipped(outer, new Rectangle(150, 50, 100, 100), 2);
                Image(inner, new Rectangle(0, 0, 50, 50), Color.Black, 1);
                Image(outer, new Rectangle(0, 0, 50, 50), Color.White, 3);
                Image(root, new Rectangle(0, 0, 50, 50), Color.Gray, 20);

                // Order follows layers at each level. Inside outer come red (1), the inner panel's
                // black (2) and white (3); then, on root, gray (20) follows outer (10).
                var records = game.Draw(root);

                Assert.Equal(new[] { Color.Red, Color.Black, Color.White, Color.Gray }, records.Select(r => r.Color).ToArray());
                Assert.Equal("{X:100 Y:50 Width:200 Height:100}", records[0].Viewport.ToString());
                // The destination stays relative to the clipped viewport, not to the screen.
                Assert.Equal(new Rectangle(10, 10, 50, 50), records[0].Destination);
                // the inner clip is cut to the outer one
                Assert.Equal("{X:250 Y:100 Width:50 Height:50}", records[1].Viewport.ToString());
                // Once the inner panel is done, outer's viewport returns for white, and gray on
                // root gets the full 800 by 600.
                Assert.Equal("{X:100 Y:50 Width:200 Height:100}", records[2].Viewport.ToString());
                Assert.Equal("{X:0 Y:0 Width:800 Height:600}", records[3].Viewport.ToString());
            }
        }

        [Fact]
        public void BeginStartAndZoomMoveEveryDraw()
        {
            using (GameContent game = new GameContent())
            {
                Panel root = new Panel();
                Image(root, new Rectangle(30, 40, 50, 60), Color.Red, 1);
                Panel clip = Clipped(root, new Rectangle(30, 40, 50, 60), 2);
                Image(clip, new Rectangle(0, 0, 50, 60), Color.Black, 1);
                Fan fan = new Fan();
                fan.LocalRegion = new Rectangle(100, 100, 128, 128);
                fan.Layer = 3;
                root.AddChild(fan);
                Label label = new Label();
                label.Text = "A";
                label.Color = Color.White;
                label.Layer = 4;
                root.AddChild(label);

                game.Display.Zoom = 2;
                game.Display.Begin(10, 20);
                game.Device.Records.Clear();
                root.Draw(game.Display, 0.016f);
                game.Display.End();
                var records = game.Device.Records;

                // Positions are zoomed and then the start is subtracted: 30 * 2 - 10 = 50 and 40 *
                // 2 - 20 = 60, and sizes double to 100 by 120. The clip viewport moves the same
                // way, while its child's destination stays at the viewport origin with doubled
                // size.
                Assert.Equal(new Rectangle(50, 60, 100, 120), records[0].Destination);
                Assert.Equal("{X:50 Y:60 Width:100 Height:120}", records[1].Viewport.ToString());
                Assert.Equal(new Rectangle(0, 0, 100, 120), records[1].Destination);
                // the fan's centre (164, 164) in clip space
                Assert.Equal(-0.205f, records[2].Positions[0].X, 3);
                Assert.Equal(-0.0267f, records[2].Positions[0].Y, 3);
                // The label sits at the origin, so its first glyph starts at 0 * 2 - 10 = -10 and
                // 0 * 2 - 20 = -20.
                Assert.Equal(new Rectangle(-10, -20, 32, 64), GameContent.Glyphs(records)[0].Destination);
            }
        }

        [Fact]
        public void FrameMixingSpritesShapesItalicTextAndClipKeepsBeginEndPairs()
        {
            using (GameContent game = new GameContent())
            {
                Panel root = new Panel();
                Image(root, new Rectangle(0, 0, 50, 50), Color.Red, 1);
                Fan fan = new Fan();
                fan.Layer = 2;
                root.AddChild(fan);
                Panel clip = Clipped(root, new Rectangle(0, 0, 400, 300), 3);
                Label italic = new Label();
                italic.Italic = true;
                italic.Layer = 1;
                clip.AddChild(italic);
                Label plain = new Label();
                plain.Layer = 2;
                clip.AddChild(plain);
                Image(root, new Rectangle(0, 0, 50, 50), Color.Black, 4);

                var records = game.Draw(root);

                // Each record is named by call and technique, and collapsing consecutive repeats
                // leaves only the change points. These are: the first image as a sprite, the fan's
                // user primitives, the italic label as indexed primitives, the plain label back
                // through Draw, and the last image as a sprite again.
                string[] kinds = records.Select(r => r.Call + " " + r.Technique).ToArray();
                Assert.Equal(new[] { "Draw -1", "DrawUserPrimitives 1", "DrawUserIndexedPrimitives 3", "Draw 0", "Draw -1" },
                    kinds.Where((k, i) => i == 0 || k != kinds[i - 1]));
                // a frame that ends on a shape, then one with the HUD's own Begin/End at End
                fan.Layer = 9;
                game.Draw(root);
                game.Display.LoggingHUD.Enabled = true;
                // Record.Exception returning null shows both frames finish without throwing: the
                // one ending on the fan and the one with the HUD enabled.
                Assert.Null(Record.Exception(() => game.Draw(root)));
            }
        }

        [Fact]
        public void HudDrawsNewestLoggedLinesAtEndWhileEnabled()
        {
            using (GameContent game = new GameContent())
            {
                GUIHUDLog hud = game.Display.LoggingHUD;
                RecordingLogger logger = new RecordingLogger();
                // Appended to the shared Log.Instance, so it receives the same Warn lines the HUD
                // does.
                Log.Instance.AppendLogger(logger);
                Panel root = new Panel();
                hud.Enabled = true;
                // Logs MaxLines + 2 lines, the last numbered MaxLines + 1. The next assertion sees
                // that as 11, so MaxLines here is 10.
                for (int i = 0; i < hud.MaxLines + 2; i++)
                {
                    Log.Instance.Warn("line {0}", i);
                }

                Assert.Equal("Warning line 11", logger.Lines.Last());
                Assert.Equal(Enumerable.Range(2, hud.MaxLines).Reverse().Select(i => "line " + i),
                    game.Draw(root).Select(r => r.Text));

                hud.Enabled = false;
                // While disabled the HUD adds no draw records, though it still shows lines once
                // enabled again.
                Assert.Empty(game.Draw(root));

                hud.Enabled = true;
                // With LogCategory at Warning, the Debug line is dropped. Lowering it to Debug
                // lets the next Debug line in, and the draw lists them newest first.
                hud.LogCategory = Log.Category.Warning;
                hud.WriteLine(Log.Category.Debug, "debug dropped");
                Log.Instance.Warn("warning kept");
                hud.LogCategory = Log.Category.Debug;
                hud.WriteLine(Log.Category.Debug, "debug kept");
                Assert.Equal(new[] { "debug kept", "warning kept", "line 11" },
                    game.Draw(root).Select(r => r.Text).Take(3));
                // raising MaxLines past the slots Display made gives room for that many lines
                hud.MaxLines = 12;
                Log.Instance.Warn("room for twelve");
                // The new line is drawn first, ahead of the lines already held.
                Assert.Equal("room for twelve", game.Draw(root).First().Text);
            }
        }
    }
}
