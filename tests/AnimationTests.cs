/*
 * Tests the animation system by advancing AnimationControlManager's singleton in 0.1 s steps with
 * Tick. Property controls are checked partway through, at their end and after Revert. Swap, sound
 * and gray controls are checked against elapsed time, with one control ended early by Stop. A
 * chain is saved to a .ui file, loaded, run and rerun, another is ended by StopAnimation and
 * StopAll, and helper parameter strings are read back through CreateAnimation. Controls built here
 * take part in ticks without being added by hand, so the manager and its registered controls are
 * shared by every test.
 */
using System.Collections.Generic;
using GUIEngine;
using GUIEngine.AnimationControl;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GUIEngine.Tests
{
    public class AnimationTests
    {
        /// <summary>
        /// Each tick passes 0.1 s; the timed asserts sit between ticks (0.29 s swaps, a 0.5 s gray
        /// control checked at 0.4 s), so float rounding in the summed times does not decide them.
        /// </summary>
        private static void Tick(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                AnimationControlManager.Instance.Update(0.1f);
            }
        }

        [Fact]
        public void PropertyControlsChangeTheirPageOverTicksAndEndAtTheTarget()
        {
            Panel alpha = new Panel();
            Panel color = new Panel();
            Panel visible = new Panel();
            Panel move = new Panel();
            Panel size = new Panel();
            // Only the Size target gets a region, because its 100×100 start is checked again after
            // Revert.
            size.LocalRegion = new Rectangle(0, 0, 100, 100);
            Label stamp = new Label();
            // Each of these controls runs for 1.05 s, so the eleventh tick, at 1.1 s, is the first
            // past their end.
            AlphaAnimationControl alphaControl = new AlphaAnimationControl(alpha, 0, 200, 1.05f, 1f);
            ColorAnimationControl colorControl = new ColorAnimationControl(color, Color.Black, Color.White, 1.05f, 0f);
            VisibleAnimationControl visibleControl = new VisibleAnimationControl(visible, false, true, 1.05f, 0.25f);
            MoveAnimationControl moveControl = new MoveAnimationControl(move, new Point(0, 0), new Point(100, 50), 1.05f, 0f, null);
            SizeAnimationControl sizeControl = new SizeAnimationControl(size, new Point(100, 100), new Point(200, 60), 1.05f, 0f, null);
            StampAnimationControl stampControl = new StampAnimationControl(stamp, Point.Zero, 20, 1.05f, 0f, null);
            // The stamp control hides its label as soon as it is built, before any tick.
            Assert.Equal(0, stamp.Alpha);
            // a stamp whose cycle is shorter than its time stays at its target once the cycle is over
            Label shortStamp = new Label();
            new StampAnimationControl(shortStamp, Point.Zero, 20, 1.05f, 0.5f, null);

            List<bool> shown = new List<bool>();
            int[] halfway = null;
            int ticks = 0;
            // The loop stops when the Move control ends, and the 20-tick limit ends it even if
            // that never happens; every other control is checked against the same tick count.
            while (!moveControl.Disposed && ticks < 20)
            {
                Tick(1);
                ++ticks;
                // Visible is sampled after each tick, so the list holds its state over the whole
                // run.
                shown.Add(visible.Visible);
                if (ticks == 1)
                {
                    // the first tick eases away from the start, with no jump
                    Assert.True(color.Color.R < 10 && move.Left < 10 && size.Width < 110);
                }
                // Tick 5 is 0.5 s, about halfway through the 1.05 s run.
                if (ticks == 5)
                {
                    halfway = new int[] { alpha.Alpha, color.Color.R, move.Left, size.Width, stamp.Alpha, stamp.FontSize };
                }
            }

            // halfway each value lies strictly between its start and its target
            Assert.InRange(halfway[0], 1, 199);
            Assert.InRange(halfway[1], 1, 254);
            Assert.InRange(halfway[2], 1, 99);
            Assert.InRange(halfway[3], 101, 199);
            Assert.InRange(halfway[4], 1, 254);
            // A FontSize above 20 at the halfway point shows the stamp starts larger than its
            // target size and shrinks to it.
            Assert.True(halfway[5] > 20);
            // Visible: shown at first, hidden while the sine is negative, shown at the end
            Assert.True(shown[0]);
            Assert.Contains(false, shown);

            // all end together at the tick after 1.05 s, exactly at their targets (Move used to overshoot to 104)
            Assert.Equal(11, ticks);
            Assert.True(alphaControl.Disposed && colorControl.Disposed && visibleControl.Disposed);
            Assert.True(sizeControl.Disposed && stampControl.Disposed);
            Assert.Equal(200, alpha.Alpha);
            Assert.Equal(Color.White, color.Color);
            Assert.True(visible.Visible);
            Assert.Equal(new Point(100, 50), new Point(move.Left, move.Top));
            Assert.Equal(new Point(200, 60), new Point(size.Width, size.Height));
            Assert.Equal(255, stamp.Alpha);
            Assert.Equal(20, stamp.FontSize);
            Assert.Equal((255, 20), (shortStamp.Alpha, shortStamp.FontSize));

            // ended controls change nothing more; Revert puts the start values back
            Tick(3);
            Assert.Equal(new Point(100, 50), new Point(move.Left, move.Top));
            alphaControl.Revert();
            colorControl.Revert();
            visibleControl.Revert();
            moveControl.Revert();
            sizeControl.Revert();
            Assert.Equal(0, alpha.Alpha);
            Assert.Equal(Color.Black, color.Color);
            Assert.False(visible.Visible);
            Assert.Equal(new Point(0, 0), new Point(move.Left, move.Top));
            // Revert restores the whole region: position 0,0 and the 100×100 start size.
            Assert.Equal(new Rectangle(0, 0, 100, 100), size.LocalRegion);
        }

        [Fact]
        public void SwapSoundAndGrayControlsActOverTheirTimeAndStopEndsAControl()
        {
            List<string> played = new List<string>();
            // Playback goes through this static callback, which here only records name:voice;
            // finally resets it to null because the field is shared by every test.
            SoundAnimationControl.PlaySoundCallback = (name, voice) => { played.Add(name + ":" + voice); return true; };
            try
            {
                Panel first = new Panel();
                Panel second = new Panel();
                // The asserts below show this control swapping every 0.29 s and ending between 1.0
                // s and 1.2 s with first hidden.
                SwapAnimationControl swap = new SwapAnimationControl(first, second, 0.29f, 1f);
                swap.Start();
                // The sound plays exactly once, between 0.4 s and 1.0 s, and never again.
                SoundAnimationControl sound = new SoundAnimationControl("click", true, 0.5f);
                sound.Start();
                // This control is never started; the Stop at 0.2 s disposes it without it ever
                // playing.
                SoundAnimationControl stopped = new SoundAnimationControl("never", false, 0.5f);
                Panel tinted = new Panel();
                ColorAnimationControl endless = new ColorAnimationControl(tinted, Color.Black, Color.White, 0f, 1f);
                AdvancedImage image = new AdvancedImage();
                image.RenderMode = AdvancedImage.ERenderMode.Gray;
                GrayAnimationControl gray = new GrayAnimationControl(image, 0.5f, 0f);
                // Building the gray control has already switched the image to Normal, before any
                // tick.
                Assert.Equal(AdvancedImage.ERenderMode.Normal, image.RenderMode);
                Assert.True(first.Visible && !second.Visible);

                List<bool> firstShown = new List<bool>();
                for (int i = 0; i < 10; ++i)
                {
                    Tick(1);
                    // At every tick exactly one of the two panels is shown.
                    Assert.True(first.Visible != second.Visible);
                    firstShown.Add(first.Visible);
                    if (i == 1)
                    {
                        // a Color control without TotalTime runs until stopped; Stop puts its target
                        Assert.NotEqual(Color.Black, tinted.Color);
                        Assert.NotEqual(Color.White, tinted.Color);
                        stopped.Stop();
                        endless.Stop();
                        Assert.Equal(Color.White, tinted.Color);
                        // Setting Red after Stop checks that the stopped Color control no longer
                        // writes to the panel; the assert after the loop still finds Red.
                        tinted.Color = Color.Red;
                    }
                    if (i == 3)
                    {
                        // 0.4 s: nothing played yet, the image still in colour
                        Assert.Empty(played);
                        Assert.Equal(AdvancedImage.ERenderMode.Normal, image.RenderMode);
                    }
                }

                // swapped every 0.29 s: after 0.3, 0.6 and 0.9 s
                Assert.Equal(new bool[] { true, true, false, false, false, true, true, true, false, false }, firstShown.ToArray());
                Assert.Equal(new string[] { "click:True" }, played.ToArray());
                Assert.True(sound.Disposed && stopped.Disposed && endless.Disposed && gray.Disposed);
                Assert.Equal(Color.Red, tinted.Color);
                Assert.Equal(AdvancedImage.ERenderMode.Gray, image.RenderMode);

                // Two more ticks reach 1.2 s, past the swap's end, which leaves first hidden; the
                // sound does not play again.
                Tick(2);
                Assert.True(swap.Disposed);
                Assert.False(first.Visible);
                Assert.Single(played);
            }
            finally
            {
                SoundAnimationControl.PlaySoundCallback = null;
            }
        }

        [Fact]
        public void SavedChainRunsEachActionAfterItsDelayAndEnds()
        {
            // The file is saved at game.UiPath and loaded by its bare name, so both paths must
            // resolve to the same file.
            using (GameContent game = new GameContent())
            {
                Panel page = new Panel();
                page.Name = "page";
                Panel box = new Panel();
                box.Name = "box";
                box.LocalRegion = new Rectangle(30, 40, 50, 50);
                page.AddChild(box);
                AnimationChain chain = new AnimationChain();
                chain.Name = "show";
                chain.Root = page;
                AlphaAnimationHelper fade = new AlphaAnimationHelper();
                fade.Target = "box";
                // The fade has no Delay, so it starts at the first tick and runs for 1 s from
                // alpha 255 to 0.
                fade.TotalTime = 1f;
                fade.StartAlpha = 255;
                fade.TargetAlpha = 0;
                MoveAnimationHelper slide = new MoveAnimationHelper();
                slide.Target = "box";
                // A 500 ms delay plus 0.5 s of time: the move runs from about 0.5 s to 1 s.
                slide.Delay = 500;
                slide.TotalTime = 0.5f;
                slide.StartPosition = new Point(0, 0);
                slide.TargetPosition = new Point(100, 20);
                chain.Actions.Add(fade);
                chain.Actions.Add(slide);
                page.Animations = new List<AnimationChain> { chain };
                Page.SaveToFile(game.UiPath("a.ui"), page);

                // The chain is checked on the loaded copy, so the chain, its two helpers and the
                // box name must all survive SaveToFile and FromFile.
                Page loaded = Page.FromFile("a.ui");
                Page loadedBox = loaded.FindChild("box", false);
                // An unknown chain name gives null rather than throwing.
                Assert.Null(loaded.RunAnimation("missing"));
                AnimationChain running = loaded.RunAnimation("show");
                Assert.NotNull(running);

                // the fade starts at the first tick, the move only after 500 ms
                Tick(1);
                Assert.Equal(255, loadedBox.Alpha);
                Tick(3);
                Assert.InRange(loadedBox.Alpha, 1, 254);
                // Before its delay passes, the move leaves the box at its saved 30,40, not at the
                // move's start of 0,0.
                Assert.Equal(new Point(30, 40), new Point(loadedBox.Left, loadedBox.Top));
                Tick(2);
                Assert.NotEqual(30, loadedBox.Left);

                // These 20 ticks bring the total to 2.6 s, well past the end of both actions.
                Tick(20);
                Assert.Equal(0, loadedBox.Alpha);
                Assert.Equal(new Point(100, 20), new Point(loadedBox.Left, loadedBox.Top));
                Assert.True(running.Actions[0].Control.Disposed && running.Actions[1].Control.Disposed);

                // the chain has ended: ticks change nothing until it is run again
                loadedBox.Alpha = 77;
                loadedBox.Left = 5;
                Tick(5);
                Assert.Equal(77, loadedBox.Alpha);
                Assert.Equal(5, loadedBox.Left);

                // A rerun starts again from the start values: alpha is back at 255 after one tick
                // and reaches the same end state after 25 more ticks.
                loaded.RunAnimation("show");
                Tick(1);
                Assert.Equal(255, loadedBox.Alpha);
                Tick(25);
                Assert.Equal(0, loadedBox.Alpha);
                Assert.Equal(100, loadedBox.Left);
            }
        }

        [Fact]
        public void StopAnimationStopsAChainThatRunsUntilStopped()
        {
            Panel page = new Panel();
            Panel box = new Panel();
            box.Name = "box";
            page.AddChild(box);
            AlphaAnimationHelper pulse = new AlphaAnimationHelper();
            pulse.Target = "box";
            // With TotalTime 0 the pulse runs until stopped, so this chain never ends by itself.
            pulse.TotalTime = 0f;
            pulse.CycleTime = 1f;
            pulse.StartAlpha = 0;
            pulse.TargetAlpha = 200;
            // Without a Root, the chain finds box under the page that runs it.
            AnimationChain chain = new AnimationChain();
            chain.Name = "pulse";
            chain.Actions.Add(pulse);
            page.Animations = new List<AnimationChain> { chain };

            page.RunAnimation("pulse");
            Tick(20);
            // After 2 s the pulse is still changing alpha three ticks later.
            byte before = box.Alpha;
            Tick(3);
            Assert.NotEqual(before, box.Alpha);
            Assert.False(pulse.Control.Disposed);

            page.StopAnimation();
            Assert.True(pulse.Control.Disposed);
            // StopAnimation leaves the target value of 200, as Stop did for the Color control in
            // the previous test.
            Assert.Equal(200, box.Alpha);
            box.Alpha = 9;
            Tick(3);
            Assert.Equal(9, box.Alpha);

            // StopAll also drops a chain started since the last tick
            page.RunAnimation("pulse");
            AnimationControlManager.Instance.StopAll();
            // Alpha keeps the 9 set by hand, so the restarted chain never got a tick.
            Tick(3);
            Assert.Equal(9, box.Alpha);
        }

        [Fact]
        public void HelperParamStringsReadBackThroughCreateAnimation()
        {
            AlphaAnimationHelper alpha = new AlphaAnimationHelper();
            alpha.StartAlpha = 10;
            alpha.TargetAlpha = 220;
            ColorAnimationHelper color = new ColorAnimationHelper();
            color.StartColor = new Color(1, 2, 3, 4);
            color.TargetColor = new Color(250, 240, 230, 220);
            VisibleAnimationHelper visible = new VisibleAnimationHelper();
            visible.StartVisible = true;
            visible.TargetVisible = true;
            MoveAnimationHelper move = new MoveAnimationHelper();
            move.StartPosition = new Point(-5, 7);
            move.TargetPosition = new Point(300, 400);
            SizeAnimationHelper size = new SizeAnimationHelper();
            size.StartSize = new Point(10, 20);
            size.TargetSize = new Point(30, 40);
            StampAnimationHelper stamp = new StampAnimationHelper();
            stamp.TargetPosition = new Point(12, 34);
            stamp.TargetFontSize = 56;
            SwapAnimationHelper swap = new SwapAnimationHelper();
            swap.Target1 = "on";
            swap.Target2 = "off";
            SoundAnimationHelper sound = new SoundAnimationHelper();
            sound.SoundName = "bell";
            sound.IsVoice = true;

            AnimationHelperBase[] helpers = { alpha, color, visible, move, size, stamp, swap, sound };
            foreach (AnimationHelperBase helper in helpers)
            {
                helper.Target = "item";
                helper.Delay = 250;
                helper.TotalTime = 1.5f;
                helper.CycleTime = 0.25f;
                string param = helper.GetParamString();

                // TypeString selects the case in CreateAnimation's switch, and the copy must give
                // back the same parameter string.
                AnimationHelperBase copy = AnimationChain.CreateAnimation(helper.TypeString, param);

                // every value is set apart from its default, so a value not read back shows
                Assert.IsType(helper.GetType(), copy);
                Assert.Equal(param, copy.GetParamString());
            }
            // Spin is not a case in CreateAnimation's switch, so null comes back whatever the
            // parameter string holds.
            Assert.Null(AnimationChain.CreateAnimation("Spin", "item\t0\t1\t1"));
        }
    }
}
