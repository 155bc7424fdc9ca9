/*
 * Exercises the TextMenu, ListBox and MessageBox controls by driving each one a frame at a time
 * with a ScriptedInput and checking selection, colours, visibility and the callbacks each control
 * fires. Each control has a builder that wires its callbacks to append formatted strings to a
 * shared log list. It also has a Frame overload that presses keys for exactly one Update and then
 * clears them, so a held key is modelled by repeating Frame. Assertions compare the whole log, so
 * the order of leave, enter, select, back and update events is part of what is tested. The
 * MessageBox drawing test reads the glyph draw records back into text.
 */
using System.Collections.Generic;
using System.Linq;
using com.talrerex.HurricaneXOL.Engine;
using GUIEngine;
using GUIEngine.AnimationControl;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// Builds a menu with one Label per name. Each label carries "name hint" as its
        /// UserProperty, which the hint label later shows, and has enter, leave and select
        /// callbacks that all write to the same log.
        /// </summary>
        private static TextMenu Menu(List<string> log, params string[] names)
        {
            TextMenu menu = new TextMenu();
            foreach (string name in names)
            {
                Label label = new Label();
                label.Name = name;
                label.UserProperty = name + " hint";
                menu.AddSubItem(label, Record(log, "enter"), Record(log, "leave"), Record(log, "select"));
            }
            // Clearing here drops anything logged while the items were added, so each test's log
            // holds only what its own frames cause.
            log.Clear();
            return menu;
        }

        /// <summary>
        /// Each entry reads: what, whether the sender is a TextMenu, the Label's Name or else the
        /// raw argument, and intArg. A null argument formats as empty, which is why back entries
        /// contain two spaces, as in "back True  -1".
        /// </summary>
        private static Control.OnEvent Record(List<string> log, string what)
        {
            return (sender, arg, intArg) => log.Add(string.Format("{0} {1} {2} {3}", what, sender is TextMenu,
                arg is Label ? ((Label)arg).Name : arg, intArg));
        }

        /// <summary>
        /// Runs one 0.016-second update with exactly these keys down, then clears them so the next
        /// Frame starts with nothing pressed unless it presses a key again.
        /// </summary>
        private static void Frame(TextMenu menu, ScriptedInput input, params GameKeys[] keys)
        {
            input.Press(keys);
            menu.Update(0.016f, input);
            input.Clear();
        }

        [Fact]
        public void TextMenuMovesTheSelectionAndRunsItsCallbacks()
        {
            List<string> log = new List<string>();
            List<string> sounds = new List<string>();
            TextMenu menu = Menu(log, "A", "B", "C");
            menu.SoundSelect = "move";
            menu.SoundConfirm = "ok";
            menu.SoundPlayEventHanlder = (sender, sound, intArg) => sounds.Add(sound + " " + intArg);
            menu.HintLabel = new Label();
            menu.OnBPressed = Record(log, "back");
            ScriptedInput input = new ScriptedInput();
            menu.Focus();

            // One Down moves from A (0) to B (1). The leave callback for the old item fires before
            // enter for the new one, the move sound gets the new index, and the hint label copies
            // B's UserProperty.
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(1, menu.CurrentSelection);
            Assert.Equal(new[] { "leave True A 0", "enter True B 1" }, log);
            Assert.Equal(new[] { "move 1" }, sounds);
            Assert.Equal("B hint", menu.HintLabel.Text);

            log.Clear();
            // Enter and EnterButton both select B and play the confirm sound. Back and
            // CancleButton both reach OnBPressed with no argument and index -1, and they play no
            // sound.
            Frame(menu, input, GameKeys.Enter);
            Frame(menu, input, GameKeys.EnterButton);
            Frame(menu, input, GameKeys.Back);
            Frame(menu, input, GameKeys.CancleButton);
            Assert.Equal(new[] { "select True B 1", "select True B 1", "back True  -1", "back True  -1" }, log);
            Assert.Equal(new[] { "move 1", "ok 1", "ok 1" }, sounds);
        }

        [Fact]
        public void TextMenuWrapsSkipsDisabledItemsAndStopsAtTheEnds()
        {
            List<string> log = new List<string>();
            ScriptedInput input = new ScriptedInput();
            TextMenu menu = Menu(log, "A", "B", "C", "D");
            menu.HintLabel = new Label();
            // With item 0 disabled, Focus puts the selection on the first enabled item, 1, rather
            // than 0.
            menu.SetEnable(0, false);
            menu.Focus();
            Assert.Equal(1, menu.CurrentSelection);
            Assert.Equal("B hint", menu.HintLabel.Text);

            // Wrapping skips the disabled item in both directions: Up from 1 lands on 3, and Down
            // from 3 lands on 1 instead of 0.
            Frame(menu, input, GameKeys.Up);
            Assert.Equal(3, menu.CurrentSelection);
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(1, menu.CurrentSelection);
            // Disabling by name returns the item's index, or -2 when no item has that name. Once C
            // (2) is disabled, Down from 1 skips straight to 3.
            Assert.Equal(-2, menu.SetEnable("nobody", false));
            Assert.Equal(2, menu.SetEnable("C", false));
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(3, menu.CurrentSelection);

            // Index -1 re-enables the items, so the Up presses below can reach 0. With RoundMove
            // off, Down at the last item and extra Ups at the first leave the selection where it
            // is.
            menu.SetEnable(-1, true);
            menu.RoundMove = false;
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(3, menu.CurrentSelection);
            for (int i = 0; i < 4; i++)
            {
                Frame(menu, input, GameKeys.Up);
            }
            Assert.Equal(0, menu.CurrentSelection);

            // In horizontal mode Down is ignored and Left and Right move instead: two Rights from
            // 0 reach 2, and Left returns to 1.
            menu.Mode = TextMenu.MenuMode.Horizental;
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(0, menu.CurrentSelection);
            Frame(menu, input, GameKeys.Right);
            Frame(menu, input, GameKeys.Right);
            Frame(menu, input, GameKeys.Left);
            Assert.Equal(1, menu.CurrentSelection);
        }

        [Fact]
        public void TextMenuColoursItsItemsAndIgnoresKeysWithoutFocus()
        {
            List<string> log = new List<string>();
            ScriptedInput input = new ScriptedInput();
            TextMenu menu = Menu(log, "A", "B", "C");
            TextMenu other = Menu(log, "X");
            // Both select colour slots get the same set, so the checks hold whichever slot the
            // selected item uses.
            LabelBase.FontColorSet select = new LabelBase.FontColorSet(Color.Red, Color.DarkRed, Color.Black, Color.White);
            menu.SelectColor0 = select;
            menu.SelectColor1 = select;
            menu.SetEnable(2, false);

            // Before Focus the menu neither moves nor logs, yet its items already carry the
            // selected, normal and disabled colour sets.
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(0, menu.CurrentSelection);
            Assert.Empty(log);
            Assert.Equal(select, menu.GetLabel(0).ColorSet);
            Assert.Equal(menu.NormalColor, menu.GetLabel(1).ColorSet);
            Assert.Equal(menu.DisableColor, menu.GetLabel(2).ColorSet);

            menu.Focus();
            Frame(menu, input, GameKeys.Down);
            Assert.Equal(select, menu.GetLabel(1).ColorSet);
            Assert.Equal(menu.NormalColor, menu.GetLabel(0).ColorSet);
            // A disabled menu ignores keys. Focusing another menu takes focus from this one, so Up
            // again has no effect.
            menu.Enabled = false;
            Frame(menu, input, GameKeys.Up);
            Assert.Equal(1, menu.CurrentSelection);
            menu.Enabled = true;

            other.Focus();
            Assert.False(menu.IsFocus);
            Frame(menu, input, GameKeys.Up);
            Assert.Equal(1, menu.CurrentSelection);
        }

        /// <summary>
        /// Takes an explicit frame time because the ListBox's movement on a held key depends on how
        /// much time passes while the key stays down.
        /// </summary>
        private static void Frame(ListBox list, ScriptedInput input, float deltaTime, params GameKeys[] keys)
        {
            input.Press(keys);
            list.Update(deltaTime, input);
            input.Clear();
        }

        /// <summary>
        /// Builds a ListBox with the fixed Init values that every position assertion below depends
        /// on, holding count items. Its Tag "tag" reaches OnSelect as the argument, and the update
        /// callback logs the pointer, the selection and the fromUpper flag.
        /// </summary>
        private static ListBox List(int count, Panel scroll, Panel select, AdvancedImage up, AdvancedImage down, List<string> log)
        {
            ListBox list = new ListBox();
            list.Tag = "tag";
            list.Init(3, scroll, 100, 200, select, 50, 20, up, down, true);
            list.Reset(count);
            list.OnListBoxUpdate = (tag, intTag, pointer, selection, fromUpper) =>
                log.Add(string.Format("update {0} {1} {2}", pointer, selection, fromUpper));
            list.OnSelect = (sender, arg, intArg) => log.Add(string.Format("select {0} {1}", arg, intArg));
            list.OnBPressed = (sender, arg, intArg) => log.Add(string.Format("back {0} {1}", arg, intArg));
            return list;
        }

        [Fact]
        public void ListBoxBrowsesAfterTheDelayAndMovesItsMarksAndArrows()
        {
            List<string> log = new List<string>();
            ScriptedInput input = new ScriptedInput();
            Panel scroll = new Panel();
            Panel select = new Panel();
            AdvancedImage up = new AdvancedImage();
            AdvancedImage down = new AdvancedImage();
            // Six items with the selection at the top: the up arrow starts hidden and the down
            // arrow visible.
            ListBox list = List(6, scroll, select, up, down, log);
            Assert.Equal(100, scroll.Height);
            Assert.False(up.Visible);
            Assert.True(down.Visible);

            // A first 0.3-second Down frame does not move yet. The second, still held, moves to 1,
            // so movement on a held key waits for time to build up.
            Frame(list, input, 0.3f, GameKeys.Down);
            Assert.Equal(0, list.SelectIndex);
            Frame(list, input, 0.3f, GameKeys.Down);
            Assert.Equal(1, list.SelectIndex);
            Frame(list, input, 0.3f, GameKeys.Down);
            // The empty frame releases Down before it is pressed again.
            Frame(list, input, 0.016f);
            Frame(list, input, 0.016f, GameKeys.Down);
            Assert.Equal(AdvancedImage.ERenderMode.Gray, down.RenderMode);

            Frame(list, input, 0.5f, GameKeys.Down);
            // Three moves took the selection from 0 to 3, and the pointer goes from 0 to 1 only on
            // the last. The select mark sits at 50 plus 20 per row below the pointer: selection 3
            // minus pointer 1 gives row 2, so Top is 90.
            Assert.Equal(new[] { "update 0 1 False", "update 0 2 True", "update 1 3 True" }, log);
            Assert.Equal(50 + 2 * 20, select.Top);
            Assert.Equal(100 + 100 * 3 / 5, scroll.Top);
            Assert.True(up.Visible);
            Assert.True(down.Visible);
            Assert.Equal(AdvancedImage.ERenderMode.Gray, up.RenderMode);
            Assert.Equal(AdvancedImage.ERenderMode.Normal, down.RenderMode);
            // The arrows' render mode is driven through AnimationControlManager, stepped here by
            // hand. The down arrow is still Normal 0.3 seconds after the move and is back to Gray
            // after 0.6 seconds.
            AnimationControlManager.Instance.Update(0.3f);
            Assert.Equal(AdvancedImage.ERenderMode.Normal, down.RenderMode);
            AnimationControlManager.Instance.Update(0.3f);
            Assert.Equal(AdvancedImage.ERenderMode.Gray, down.RenderMode);

            log.Clear();
            Frame(list, input, 0.016f);
            // PageDown from 3 reaches the last item, 5, with the pointer staying at 3, as the log
            // below shows. The down arrow hides and the scroll bar reaches 200.
            Frame(list, input, 0.016f, GameKeys.PageDown);
            Assert.False(down.Visible);
            Assert.Equal(200, scroll.Top);

            Frame(list, input, 0.016f);
            for (int i = 0; i < 3; i++)
            {
                // Three held Ups go 5 to 4 to 3 to 2, and the pointer follows to 2 on the last
                // step. That puts the mark back on row 0 at Top 50.
                Frame(list, input, 0.5f, GameKeys.Up);
            }
            Assert.Equal(50, select.Top);
            Assert.Equal(AdvancedImage.ERenderMode.Normal, up.RenderMode);
            AnimationControlManager.Instance.Update(0.6f);
            Assert.Equal(AdvancedImage.ERenderMode.Gray, up.RenderMode);

            // Confirm calls OnSelect with the list's Tag and the selection, 2. PageUp then jumps
            // to 0 with pointer 0, hiding the up arrow and showing the down arrow.
            Frame(list, input, 0.016f, GameKeys.Confirm);
            Frame(list, input, 0.016f, GameKeys.PageUp);
            Assert.False(up.Visible);
            Assert.True(down.Visible);

            // Cancel and Option both reach OnBPressed with no argument and -1.
            Frame(list, input, 0.016f, GameKeys.Cancel);
            Frame(list, input, 0.016f, GameKeys.Option);
            Assert.Equal(new[] { "update 3 5 False", "update 3 4 False", "update 3 3 True", "update 2 2 True",
                "select tag 2", "update 0 0 False", "back  -1", "back  -1" }, log);

            // a held PageDown pages once, then waits for the browse delay
            Frame(list, input, 0.016f);
            Frame(list, input, 0.016f, GameKeys.PageDown);
            Frame(list, input, 0.016f, GameKeys.PageDown);
            // From 0, the first PageDown lands on 3, and the second, still-held press adds
            // nothing.
            Assert.Equal(3, list.SelectIndex);
        }

        [Fact]
        public void EmptyListBoxIgnoresKeysButGoesBack()
        {
            List<string> log = new List<string>();
            ScriptedInput input = new ScriptedInput();
            // With zero items, Down and Confirm produce nothing, but Cancel still reaches
            // OnBPressed.
            ListBox list = List(0, new Panel(), new Panel(), new AdvancedImage(), new AdvancedImage(), log);
            Frame(list, input, 0.5f, GameKeys.Down);
            Frame(list, input, 0.5f, GameKeys.Confirm);
            Frame(list, input, 0.5f, GameKeys.Cancel);
            Assert.Equal(new[] { "back  -1" }, log);
        }

        /// <summary>
        /// Gives the root the named labels and panels the MessageBox is built from. The Yes label
        /// starts yellow and the others white, which the colour checks rely on.
        /// </summary>
        private static MessageBox Box(Panel root, List<string> log)
        {
            foreach (string name in new[] { "Message", "Yes", "No" })
            {
                Label label = new Label();
                label.Name = name;
                label.Color = name == "Yes" ? Color.Yellow : Color.White;
                root.AddChild(label);
            }
            foreach (string name in new[] { "YesSlash", "NoSlash", "OK" })
            {
                Panel page = new Panel();
                page.Name = name;
                root.AddChild(page);
            }
            MessageBox box = new MessageBox(root);
            // Calling DisappeareOver inside the delegate finishes hiding at once. The log shows
            // the chosen callback runs only after "disappear".
            box.disappear = () =>
            {
                log.Add("disappear");
                box.DisappeareOver();
            };
            return box;
        }

        /// <summary>
        /// Takes InputKey values rather than GameKeys, since MessageBox.Update reads those.
        /// </summary>
        private static void Frame(MessageBox box, ScriptedInput input, params InputKey[] keys)
        {
            input.Press(keys);
            box.Update(0.016f, input);
            input.Clear();
        }

        [Fact]
        public void MessageBoxTogglesYesAndNoAndRunsTheChosenCallback()
        {
            List<string> log = new List<string>();
            ScriptedInput input = new ScriptedInput();
            Panel root = new Panel();
            MessageBox box = Box(root, log);
            Control.OnEvent yes = (sender, arg, intArg) => log.Add("yes " + arg + " " + intArg);
            Control.OnEvent no = (sender, arg, intArg) => log.Add("no " + arg + " " + intArg);
            Label yesLabel = (Label)root.FindChild("Yes", true);
            Label noLabel = (Label)root.FindChild("No", true);

            // Show with true starts on Yes. Left switches to No: NoSlash appears and the Yes and
            // No labels swap colours.
            box.Show("Quit?", true, yes, no, "arg", 7);
            Assert.Equal("Quit?", ((Label)root.FindChild("Message", true)).Text);
            Frame(box, input, InputKey.Left);
            Assert.False(box.Yes);
            Assert.True(root.FindChild("NoSlash", true).Visible);
            Assert.Equal(Color.Yellow, noLabel.Color);
            Assert.Equal(Color.White, yesLabel.Color);
            Frame(box, input, InputKey.Right);
            Assert.True(box.Yes);
            Assert.Equal(Color.Yellow, yesLabel.Color);
            // Fire2 confirms the current choice. The box hides, then yes runs with "arg" and 7.
            Frame(box, input, InputKey.Fire2);
            Assert.False(box.IsShow);

            // Show with false starts on No, and Start confirms it. In the third box, Fire3 does
            // not close it but leaves No chosen, so the following Fire2 runs no with 9.
            box.Show("Quit?", false, yes, no, "again", 8);
            Frame(box, input, InputKey.Start);
            box.Show("Quit?", true, yes, no, "third", 9);
            Frame(box, input, InputKey.Fire3);
            Frame(box, input, InputKey.Fire2);
            Assert.Equal(new[] { "disappear", "yes arg 7", "disappear", "no again 8", "disappear", "no third 9" }, log);
        }

        [Fact]
        public void MessageBoxOkIgnoresLeftRightAndDrawsOnlyWhileShown()
        {
            using (GameContent game = new GameContent())
            {
                List<string> log = new List<string>();
                ScriptedInput input = new ScriptedInput();
                Panel root = new Panel();
                MessageBox box = Box(root, log);
                // Fire2 before any Show triggers nothing.
                Frame(box, input, InputKey.Fire2);
                Assert.Empty(log);

                // The single-callback Show has only OK. Left and Fire3 neither reveal NoSlash nor
                // call the callback.
                box.Show("Saved", (sender, arg, intArg) => log.Add("ok " + arg + " " + intArg), "arg", 3);
                Frame(box, input, InputKey.Left);
                Frame(box, input, InputKey.Fire3);
                Assert.False(root.FindChild("NoSlash", true).Visible);
                Assert.True(root.FindChild("OK", true).Visible);
                Assert.Empty(log);

                Assert.Equal("Saved", Text(GameContent.Glyphs(Draw(game, box))));

                // Fire2 hides the box and calls ok with "arg" and 3. After that, a hidden box
                // makes no draw calls.
                Frame(box, input, InputKey.Fire2);
                Assert.Equal(new[] { "disappear", "ok arg 3" }, log);
                Assert.Empty(Draw(game, box));
            }
        }

        /// <summary>
        /// Records are cleared after Begin, so the list holds only the calls made by box.Draw and
        /// End.
        /// </summary>
        private static List<DrawRecord> Draw(GameContent game, MessageBox box)
        {
            game.Display.Begin(0, 0);
            game.Device.Records.Clear();
            box.Draw(game.Display, 0.016f);
            game.Display.End();
            return game.Device.Records;
        }

        private static string Text(IEnumerable<DrawRecord> glyphs)
        {
            // Maps each glyph's source rectangle back to a character, using 32-pixel-wide cells in
            // 64-pixel-high rows of 16 characters, starting at code 32. For example, source X 64
            // and Y 128 give 32 + 2 + 2 * 16 = 66, which is 'B'.
            return new string(glyphs.Select(g => (char)(32 + g.Source.Value.X / 32 + g.Source.Value.Y / 64 * 16)).ToArray());
        }
    }
}
