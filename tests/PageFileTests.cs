/*
 * Checks that page trees survive round trips through the binary .ui format and the XML format, and
 * that old binary layouts still load. BuildTree and AssertTree work as a pair. BuildTree makes a
 * panel holding pages of several kinds with their own properties set, and AssertTree checks each
 * of those properties on a tree that was loaded or cloned. Each test runs inside a GameContent
 * scope and writes files to paths from UiPath, while FromFile is given only the bare file name.
 * PageTreeTests reuses Child and BuildTree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using GUIEngine;
using GUIEngine.AnimationControl;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class PageFileTests
    {
        /// <summary>
        /// Creates a T through its parameterless constructor, names it and attaches it through
        /// AddChild, so its Parent is set the same way as for any added child. It returns the page
        /// so the caller can set more properties.
        /// </summary>
        internal static T Child<T>(Page parent, string name) where T : Page, new()
        {
            T page = new T();
            page.Name = name;
            parent.AddChild(page);
            return page;
        }

        // a tree holding every page type, each with a few properties of its own
        internal static Panel BuildTree()
        {
            // Every value set here is asserted in AssertTree, so a property added to one must be
            // added to the other. bar goes under panel rather than root, which gives the tree a
            // second level to save and load.
            Panel root = new Panel();
            root.Name = "root";
            root.LocalRegion = new Rectangle(10, 20, 300, 200);
            root.Clip = true;
            root.UserProperty = "prop";
            root.UserNumber = 7;
            StaticImage image = Child<StaticImage>(root, "image");
            image.File = "a.dds";
            image.BlendMode = Display.BlendMode.Additive;
            image.Color = Color.Red;
            image.Visible = false;
            image.Layer = 5;
            Label label = Child<Label>(root, "label");
            // The ampersand has to be escaped in XML, so this text also checks that SaveXML and
            // FromXML handle escaping.
            label.Text = "Tom & Jerry";
            label.FontSize = 48;
            label.Alignment = LabelBase.Align.MiddleCenter;
            label.BorderColor = Color.White;
            label.Italic = true;
            label.DrawShadow = true;
            label.ShadowPosition = new Point(2, 3);
            IntLabel number = Child<IntLabel>(root, "number");
            number.Value = 125;
            number.TimeFormat = true;
            AdvancedImage anim = Child<AdvancedImage>(root, "anim");
            anim.File = "f.dds";
            anim.SrcRegion = new Rectangle(0, 0, 64, 64);
            anim.Frames = 4;
            anim.FramePlayTime = 0.1f;
            anim.Rotation = 90;
            anim.RenderMode = AdvancedImage.ERenderMode.TwoColorBlend;
            anim.BlendColor = Color.Gray;
            Fan fan = Child<Fan>(root, "fan");
            fan.StartAngle = 30;
            fan.ValueAngle = 120;
            fan.DeltaAngle = 45;
            fan.Clockwise = true;
            fan.Reversed = true;
            fan.ImageRegion = new Rectangle(1, 2, 3, 4);
            fan.ValueColor = Color.White;
            fan.ValueBlendMode = Display.BlendMode.Translucent;
            ImagePanel panel = Child<ImagePanel>(root, "panel");
            panel.File = "p.dds";
            Bar bar = Child<Bar>(panel, "bar");
            bar.File = "bar.dds";
            bar.BlendMode = Display.BlendMode.PreAlphaTranslucent;
            return root;
        }

        internal static void AssertTree(Page root)
        {
            Assert.IsType<Panel>(root);
            // Six children are expected: image, label, number, anim, fan and panel. bar sits under
            // panel, so it does not count here.
            Assert.Equal(("root", new Rectangle(10, 20, 300, 200), true, "prop", 7, 6),
                (root.Name, root.LocalRegion, root.Clip, root.UserProperty, root.UserNumber, root.ChildCount));
            // FindChild with false looks only at direct children, which also checks that each page
            // came back under root and not somewhere deeper.
            StaticImage image = Assert.IsType<StaticImage>(root.FindChild("image", false));
            Assert.Equal(("a.dds", Display.BlendMode.Additive, Color.Red, false, 5),
                (image.File, image.BlendMode, image.Color, image.Visible, image.Layer));
            Label label = Assert.IsType<Label>(root.FindChild("label", false));
            Assert.Equal(("Tom & Jerry", 48, LabelBase.Align.MiddleCenter, Color.White, true, true, new Point(2, 3)),
                (label.Text, label.FontSize, label.Alignment, label.BorderColor, label.Italic, label.DrawShadow, label.ShadowPosition));
            IntLabel number = Assert.IsType<IntLabel>(root.FindChild("number", false));
            Assert.Equal((125, true), (number.Value, number.TimeFormat));
            AdvancedImage anim = Assert.IsType<AdvancedImage>(root.FindChild("anim", false));
            // Rotation and, below, the fan angles are rounded to three places before comparison,
            // so small floating-point drift across a save and load does not fail the test.
            Assert.Equal(("f.dds", new Rectangle(0, 0, 64, 64), 4, 0.1f, 90.0, AdvancedImage.ERenderMode.TwoColorBlend, Color.Gray),
                (anim.File, anim.SrcRegion, anim.Frames, anim.FramePlayTime, Math.Round(anim.Rotation, 3), anim.RenderMode, anim.BlendColor));
            Fan fan = Assert.IsType<Fan>(root.FindChild("fan", false));
            Assert.Equal((30.0, 120.0, 45.0, true, true, new Rectangle(1, 2, 3, 4), Color.White, Display.BlendMode.Translucent),
                (Math.Round(fan.StartAngle, 3), Math.Round(fan.ValueAngle, 3), Math.Round(fan.DeltaAngle, 3), fan.Clockwise,
                fan.Reversed, fan.ImageRegion, fan.ValueColor, fan.ValueBlendMode));
            ImagePanel panel = Assert.IsType<ImagePanel>(root.FindChild("panel", false));
            // Reading panel's children by index lets Assert.Single prove that the loaded panel
            // gained no extra child and that its only child is a Bar.
            Bar bar = Assert.IsType<Bar>(Assert.Single(Enumerable.Range(0, panel.ChildCount).Select(panel.GetChild)));
            // panel is cast to Page so this tuple has the same element types as the one holding
            // bar.Parent, which is typed Page.
            Assert.Equal(("p.dds", "bar", "bar.dds", Display.BlendMode.PreAlphaTranslucent, (Page)panel),
                (panel.File, bar.Name, bar.File, bar.BlendMode, bar.Parent));
        }

        [Fact]
        public void BinaryFileKeepsEveryPageTypeAndItsAnimations()
        {
            using (GameContent game = new GameContent())
            {
                Panel tree = BuildTree();
                AnimationChain chain = new AnimationChain();
                chain.Name = "fade";
                // The chain stores its root both by name in RootItem and by reference in Root.
                // Both are checked after loading.
                chain.RootItem = "panel";
                chain.Root = tree.FindChild("panel", false);
                // The tab-separated parameter string is only compared verbatim after loading, so
                // its fields need no meaning here.
                chain.Actions.Add(AnimationChain.CreateAnimation("Alpha", "bar\t100\t1\t1\t0\t255"));
                tree.Animations = new List<AnimationChain> { chain };

                Page.SaveToFile(game.UiPath("x.ui"), tree);
                // The file was written to the UiPath location but is loaded by bare name, which
                // relies on FromFile's own lookup.
                Page root = Page.FromFile("x.ui");

                AssertTree(root);
                AnimationChain loaded = Assert.Single(root.Animations);
                // Root must point at the loaded panel instance, so the loader has to re-link the
                // chain to the new tree and not just keep the name.
                Assert.Equal(("fade", "panel", root.FindChild("panel", false)), (loaded.Name, loaded.RootItem, loaded.Root));
                AnimationHelperBase action = Assert.Single(loaded.Actions);
                Assert.Equal(("Alpha", "bar\t100\t1\t1\t0\t255"), (action.TypeString, action.GetParamString()));

                // a chain whose root is no longer in the tree loads without Root and saves its root's name again
                root.RemoveChild(root.FindChild("panel", false));
                // After panel is removed, the chain refers to a page outside the tree, and it is
                // saved in that state first.
                Page.SaveToFile(game.UiPath("y.ui"), root);
                Page.SaveToFile(game.UiPath("z.ui"), Page.FromFile("y.ui"));
                Assert.Equal("panel", Assert.Single(Page.FromFile("z.ui").Animations).RootItem);
            }
        }

        [Fact]
        public void OldLabelLoadsItsFontByID()
        {
            using (GameContent game = new GameContent())
            {
                // Writes a version-20 Label by hand in the order the loader expects. Type-specific
                // fields come first, then the shared Page fields, then the child count.
                using (BinaryWriter writer = new BinaryWriter(File.Create(game.UiPath("old.ui"))))
                {
                    writer.Write(20);                         // file version
                    writer.Write((int)Page.Type.Label);
                    writer.Write("Old");                      // Label: text
                    writer.Write(false);                      // LabelBase: additive, size, border, highlight, shadow colours
                    writer.Write(40);
                    // Twelve zero bytes cover the three colours, at four bytes each.
                    writer.Write(new byte[12]);
                    writer.Write((int)LabelBase.Align.TopLeft);
                    writer.Write(Display.GetFontID(2));       // the font by ID before version 21
                    writer.Write(true);                       // italic, then the drop shadow of version 20
                    writer.Write(true);
                    writer.Write(4);
                    writer.Write(5);
                    writer.Write(new byte[4]);
                    writer.Write("old");                      // Page: name, region, colour, visible, clip, layer
                    // Sixteen zero bytes give the region as four 32-bit integers.
                    writer.Write(new byte[16]);
                    // These four bytes are expected back as new Color(1, 2, 3, 4).
                    writer.Write(new byte[] { 1, 2, 3, 4 });
                    writer.Write(true);
                    writer.Write(false);
                    writer.Write(32);
                    writer.Write("");                         // user property, number, ID, children
                    writer.Write(0);
                    writer.Write(9);
                    // A child count of zero ends the page.
                    writer.Write(0);
                }

                Label label = Assert.IsType<Label>(Page.FromFile("old.ui"));

                // The font ID written from index 2 must resolve back to Display.FontNames[2], and
                // the value 9 written as the ID must appear as label.ID.
                Assert.Equal(("Old", "old", 40, Display.FontNames[2], true, new Point(4, 5), new Color(1, 2, 3, 4), 9),
                    (label.Text, label.Name, label.FontSize, label.Font, label.Italic, label.ShadowPosition, label.Color, label.ID));

                using (BinaryWriter writer = new BinaryWriter(File.Create(game.UiPath("old1.ui"))))
                {
                    // Version 1 comes before the blended flag was dropped and before the blend
                    // colour was stored, so both older paths are exercised here.
                    writer.Write(1);                          // file version
                    writer.Write((int)Page.Type.AdvancedImage);
                    // Twenty zero bytes fill the effect and source region fields together.
                    writer.Write(new byte[20]);               // AdvancedImage: effect, source region
                    writer.Write("a.dds");                    // ImageBase: file, blended before version 3
                    writer.Write(true);
                    writer.Write("old");                      // Page: name, region, colour, visible, clip, layer, children
                    writer.Write(new byte[16]);
                    // This page colour is what the loader must copy into BlendColor.
                    writer.Write(new byte[] { 10, 20, 30, 200 });
                    writer.Write(true);
                    writer.Write(false);
                    writer.Write(0);
                    writer.Write(0);
                }

                // before version 10 the blend colour is the page's colour
                Assert.Equal(new Color(10, 20, 30, 200), Assert.IsType<AdvancedImage>(Page.FromFile("old1.ui")).BlendColor);
            }
        }

        [Fact]
        public void XmlKeepsEveryPageTypeAndItsFramesAndTime()
        {
            using (GameContent game = new GameContent())
            {
                // The texture is 256 wide and the source region is 64 wide, which gives room for
                // the four frames.
                game.WriteTexture(game.UiPath("textures/f.dds"), 256, 64);
                Page.SaveXML(game.UiPath("x.xml"), BuildTree());

                Page root = Page.FromXML(game.UiPath("x.xml"));

                AssertTree(root);
                // the frames step as the image is drawn
                Page anim = root.FindChild("anim", false);
                // At 0.1 s per frame, 0.15 s reaches frame 1 (X 64). A further 0.15 s, 0.3 s in
                // all, reaches frame 3 (X 192). This shows that elapsed time carries over between
                // draws.
                Assert.Equal(64, game.Draw(anim, 0.15f).Single().Source.Value.X);
                Assert.Equal(192, game.Draw(anim, 0.15f).Single().Source.Value.X);
                // the time is drawn as 02:05, as by a label built in code
                IntLabel built = new IntLabel();
                built.Value = 125;
                built.TimeFormat = true;
                // A label built in code gives the reference glyph sources. Five glyphs match the
                // two digits, colon and two digits of 02:05.
                Rectangle?[] expected = GameContent.Glyphs(game.Draw(built)).Select(r => r.Source).ToArray();
                Assert.Equal(5, expected.Length);
                Assert.Equal(expected, GameContent.Glyphs(game.Draw(root.FindChild("number", false))).Select(r => r.Source));

                // a child that can't be read fails the load with its own error
                File.WriteAllText(game.UiPath("bad.xml"), File.ReadAllText(game.UiPath("x.xml")).Replace("Layer=\"5\"", "Layer=\"five\""));
                // Assert.Throws needs the exact exception type, so the test fails if the loader
                // wraps the parse error in another exception.
                Assert.Throws<FormatException>(() => Page.FromXML(game.UiPath("bad.xml")));
            }
        }

        [Fact]
        public void FromFileFindsUidataUnderRootAndTheControllersPage()
        {
            using (GameContent game = new GameContent())
            {
                Panel plain = new Panel();
                plain.Name = "plain";
                // The plain file and its _pad variant share a base name, so which one loads
                // depends only on the controller setting.
                Page.SaveToFile(game.UiPath("howtoplay2.ui"), plain);
                Panel pad = new Panel();
                pad.Name = "pad";
                Page.SaveToFile(game.UiPath("howtoplay2_pad.ui"), pad);
                string current = Directory.GetCurrentDirectory();
                try
                {
                    // Moving the working directory away means the bare-name load cannot succeed
                    // through a relative path and must rely on FromFile's own search.
                    Directory.SetCurrentDirectory(Path.GetTempPath());
                    Assert.Equal("plain", Page.FromFile("howtoplay2.ui").Name);
                    EngineX.Controller = "pad";
                    // With Controller set to "pad", the same name now resolves to
                    // howtoplay2_pad.ui.
                    Assert.Equal("pad", Page.FromFile("howtoplay2.ui").Name);
                    Assert.Throws<FileNotFoundException>(() => Page.FromFile("missing.ui"));
                }
                finally
                {
                    // Controller and the working directory are both process-wide, so they are
                    // restored even when an assert fails, keeping the change from leaking into
                    // other tests.
                    EngineX.Controller = null;
                    Directory.SetCurrentDirectory(current);
                }
            }
        }
    }
}
