using System;
using System.Collections;
using System.Linq;
using AdventureRpg;
using DorroTia;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Warps: the cyan ring on the campsite's east wall (NPC "Warp Seaplains_WindingPath_West", whose scene
    /// file does not exist, so its scene ends at once) loads the winding path with a fade from the last frame shown,
    /// and one time in five a load screen that Space dismisses.
    /// </summary>
    public class WarpTests
    {
        /// <summary>
        /// This is the reference grass colour for CountNear. The tolerances below are 30 on the
        /// still frame and 40 under the black pane.
        /// </summary>
        static readonly Color Grass = new Color(70, 140, 60);

        [Fact]
        public void The_warp_loads_the_winding_path_with_a_fade_from_the_campsite_s_last_frame()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                // The hero is put here so that walking right reaches the warp ring.
                player.pos = new Vector2(840, 350);
                yield return Steps.WalkTo(g, Keys.Right, Steps.Npc(g, "Warp Seaplains_WindingPath_West"));
                yield return Steps.Ready(g);

                // Space, keeping the frame shown just before the game's Update that warps.
                Color[] shown = null;
                // Space is held down rather than pressed so the frame can be read on each Update
                // until the game sees the key.
                g.KeyDown(Keys.Space);
                // Each poll overwrites shown, so it ends up holding the frame drawn just before
                // Space registered.
                yield return g.WaitUntil(() =>
                {
                    shown = Steps.LastFrame(g);
                    return Keyboard.GetState().IsKeyDown(Keys.Space);
                }, "Space down");
                g.KeyUp(Keys.Space);
                // One more frame lets the warp's Update run after the release.
                yield return null;

                Map path = g.Get<Map>("map");
                Assert.Equal(("Seaplains_WindingPath", true, new Vector2(64, 384)), (path.name, path.hasEncounters, player.pos));

                // The fade starts from the campsite's last frame, and its first frames show it under a still faint black pane.
                Assert.Equal(Main.CurrentState.Transition, Main.currentState);
                // The transition must hold the very texture lastScreen refers to.
                Assert.Same(g.lastScreen, g.Get<Transition>("transition").screen);
                Color[] last = new Color[640 * 480];
                g.lastScreen.GetData(last);
                Assert.True(shown.SequenceEqual(last), "lastScreen is not the frame shown before the warp");
                // More than a third of 640*480 means more than 102400 pixels within 30 of grass in
                // each channel.
                Assert.True(CountNear(last, Grass, 30) > last.Length / 3, "grass pixels: " + CountNear(last, Grass, 30));
                yield return null;
                // The tolerance is wider here because the faint pane darkens the grass a little.
                Assert.True(CountNear(Steps.LastFrame(g), Grass, 40) > last.Length / 3, "grass at the fade's start");

                yield return Steps.Arrive(g);
                Assert.Same(path, g.Get<Map>("map"));
                Assert.Equal(new Vector2(64, 384), player.pos);
                yield return null;
                Assert.True(CountNear(Steps.LastFrame(g), Grass, 40) > last.Length / 3, "the winding path drawn");
            }
        }

        [Fact]
        public void A_load_screen_shows_about_one_time_in_five_and_Space_dismisses_it_after_a_second()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);

                // DisplayLoadScreen, as LoadMap calls it once a game is on, rolls its own new Random: only a count shows the rate.
                int shown = 0;
                for (int i = 0; i < 1000; i++)
                {
                    g.DisplayLoadScreen();
                    if (Main.currentState == Main.CurrentState.LoadScreen)
                    {
                        shown++;
                        // The screen is hidden and the state put back so the next call starts as
                        // the first one did.
                        g.load_screens.Single(l => l.isVisible).isVisible = false;
                        Main.currentState = Main.CurrentState.Explore;
                    }
                }
                Assert.InRange(shown, 140, 260); // 200 expected; 4.7 standard deviations either side

                // This loop forces one visible screen. With a one-in-five rate, 100 misses in a
                // row has a chance of 0.8^100, about 2e-10.
                for (int i = 0; i < 100 && Main.currentState != Main.CurrentState.LoadScreen; i++)
                {
                    g.DisplayLoadScreen();
                }
                LoadScreen screen = g.load_screens.Single(l => l.isVisible);

                // Drawn over the whole screen.
                yield return null;
                Color[] frame = Steps.LastFrame(g);
                Color[] image = new Color[screen.screenTex.Width * screen.screenTex.Height];
                screen.screenTex.GetData(image);
                // The centre pixel of the image stands in for the whole image. At least 90% of the
                // frame must be within 2 of it.
                Assert.True(CountNear(frame, image[image.Length / 2], 2) > frame.Length * 9 / 10, "the load screen fills the screen");

                // Space does nothing for a second (1000 ms, 16 ms an Update): not at 50 Updates.
                yield return g.Wait(49);
                // 1000 ms at 16 ms an Update is 62.5 Updates. After 49 waits plus the press, the
                // timer has not yet run out.
                yield return g.Press(Keys.Space, 0);
                Assert.Equal(Main.CurrentState.LoadScreen, Main.currentState);
                // The timer must reach 0 within 90 frames.
                yield return g.WaitUntil(() => screen.timer == 0, "the load screen to take input", 90);
                yield return g.Press(Keys.Space, 0);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.DoesNotContain(g.load_screens, l => l.isVisible);
            }
        }

        /// <summary>How many pixels are within <paramref name="tolerance"/> of the colour in each channel.</summary>
        static int CountNear(Color[] frame, Color color, int tolerance)
        {
            // The test is per channel, so it accepts a box around the colour, not a distance.
            return frame.Count(c => Math.Abs(c.R - color.R) <= tolerance && Math.Abs(c.G - color.G) <= tolerance && Math.Abs(c.B - color.B) <= tolerance);
        }
    }
}
