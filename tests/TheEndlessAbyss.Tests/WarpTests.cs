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
    /// Job "Warps": the cyan ring on the campsite's east wall (NPC "Warp Seaplains_WindingPath_West", whose scene
    /// file does not exist, so its scene ends at once) loads the winding path with a fade from the last frame shown,
    /// and one time in five a load screen that Space dismisses.
    /// </summary>
    public class WarpTests
    {
        static readonly Color Grass = new Color(70, 140, 60);

        [Fact]
        public void The_warp_loads_the_winding_path_with_a_fade_from_the_campsite_and_maybe_a_load_screen()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                Player player = g.Get<Player>("player");
                Npc warp = NewGameSteps.Npc(g, "Warp Seaplains_WindingPath_West");
                Assert.Equal(new Vector2(28 * 32 + 16, 11 * 32), warp.pos);
                Map campsite = g.Get<Map>("map");

                // Walk east along row 10 to the ring.
                player.pos = new Vector2(840, 350);
                yield return NewGameSteps.HoldUntil(g, Keys.Right, () => NewGameSteps.CanTalkTo(g, warp), "the hero on the warp", 120);
                yield return g.WaitUntil(() => player.attackTimer == 0, "the hero ready", 60);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);

                // Space, keeping the frame shown just before the game's Update that warps.
                Color[] shown = null;
                NewGameSteps.KeyDown(Keys.Space);
                yield return g.WaitUntil(() =>
                {
                    shown = NewGameSteps.LastFrame(g);
                    return Keyboard.GetState().IsKeyDown(Keys.Space);
                }, "Space down");
                NewGameSteps.KeyUp(Keys.Space);
                yield return null;

                // The winding path, an encounter map, with the hero on tile (2,12).
                Map path = g.Get<Map>("map");
                Assert.NotSame(campsite, path);
                Assert.Equal("Seaplains_WindingPath", path.name);
                Assert.True(path.hasEncounters);
                Assert.Equal(new Vector2(64, 384), player.pos);

                // The fade starts from the campsite's last frame: mostly grass, not black.
                Assert.Equal(Main.CurrentState.Transition, Main.currentState);
                Main.CurrentState after = g.lastState;
                Assert.True(after == Main.CurrentState.Explore || after == Main.CurrentState.LoadScreen, "after the fade: " + after);
                Transition transition = g.Get<Transition>("transition");
                Assert.Same(g.lastScreen, transition.screen);
                Assert.Equal(640, g.lastScreen.Width);
                Assert.Equal(480, g.lastScreen.Height);
                Color[] last = new Color[640 * 480];
                g.lastScreen.GetData(last);
                Assert.True(shown.SequenceEqual(last), "lastScreen is not the frame shown before the warp");
                int grass = NewGameSteps.CountNear(last, Grass, 30);
                int black = NewGameSteps.CountNear(last, Color.Black, 8);
                Assert.True(grass > last.Length / 3, "grass pixels: " + grass);
                Assert.True(black < last.Length / 10, "black pixels: " + black);

                // Its first frames show that screen under a still faint black pane.
                yield return null;
                Color[] fading = NewGameSteps.LastFrame(g);
                Assert.True(NewGameSteps.CountNear(fading, Grass, 40) > fading.Length / 3, "grass at the fade's start");
                yield return g.WaitUntil(() => Main.currentState != Main.CurrentState.Transition, "the fade to end", 120);
                Assert.True(transition.isDone);
                Assert.Equal(after, Main.currentState);

                if (after == Main.CurrentState.LoadScreen)
                {
                    yield return DismissLoadScreen(g);
                }
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);

                // Exploring the winding path from its west end, where the warp put him.
                yield return g.Wait(30);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Same(path, g.Get<Map>("map"));
                Assert.Equal(new Vector2(64, 384), player.pos);
                Assert.Equal(new Vector2(320, 384), g.Get<Camera>("camera").pos);
                Assert.True(NewGameSteps.CountNear(NewGameSteps.LastFrame(g), Grass, 40) > 640 * 480 / 3, "the winding path drawn");
            }
        }

        /// <summary>A shown load screen takes no input for a second, then Space goes back to exploring.</summary>
        static IEnumerable DismissLoadScreen(GameRunner g)
        {
            Assert.Equal(Main.CurrentState.LoadScreen, Main.currentState);
            LoadScreen shown = g.load_screens.Single(l => l.isVisible);
            Assert.NotNull(shown.screenTex);

            // Drawn over the whole screen.
            yield return null;
            Color[] frame = NewGameSteps.LastFrame(g);
            Color[] image = new Color[shown.screenTex.Width * shown.screenTex.Height];
            shown.screenTex.GetData(image);
            Assert.True(NewGameSteps.CountNear(frame, image[image.Length / 2], 2) > frame.Length * 9 / 10, "the load screen fills the screen");

            if (shown.timer > 100)
            {
                yield return g.Press(Keys.Space, 0);
                Assert.Equal(Main.CurrentState.LoadScreen, Main.currentState);
                Assert.True(shown.isVisible);
            }
            yield return g.WaitUntil(() => shown.timer == 0, "the load screen to take input", 90);
            yield return g.Press(Keys.Space, 0);
            Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            Assert.False(shown.isVisible);
            Assert.DoesNotContain(g.load_screens, l => l.isVisible);
        }

        [Fact]
        public void A_load_screen_shows_about_one_time_in_five_and_Space_dismisses_it_after_a_second()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                Assert.Equal(2, g.load_screens.Count); // Data/Database/LoadScreens.txt

                // DisplayLoadScreen, as LoadMap calls it after a new game's first load: one time in five.
                int shown = 0;
                const int tries = 1000;
                for (int i = 0; i < tries; i++)
                {
                    g.DisplayLoadScreen();
                    if (Main.currentState == Main.CurrentState.LoadScreen)
                    {
                        shown++;
                        LoadScreen screen = g.load_screens.Single(l => l.isVisible);
                        Assert.Equal(1000, screen.timer);
                        screen.isVisible = false;
                        Main.currentState = Main.CurrentState.Explore;
                    }
                }
                Assert.InRange(shown, 140, 260); // 200 expected; 4.7 standard deviations either side

                // One shown in play.
                for (int i = 0; i < 100 && Main.currentState != Main.CurrentState.LoadScreen; i++)
                {
                    g.DisplayLoadScreen();
                }
                yield return DismissLoadScreen(g);
                yield return g.Wait(10);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }
    }
}
