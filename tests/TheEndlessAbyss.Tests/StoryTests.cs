/*
 * Plays three story chains from a fresh game through to their ends. Each test hands GameRunner an
 * iterator script, and GameRunner advances the game by each step the script yields. The scripts
 * build on the shared Steps helpers (NewGame, Talk, Page, Arrive, SkipCredits, Defeat) and check
 * Main's state, the current map, scene or credits, and the hero between steps. The order of steps
 * matters: talking or paging only works once the earlier state change has finished.
 */
using System.Collections;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>The story's chains: the Sorceress's dream and magick, the Hermit's tutorial, Isaac and the end.</summary>
    public class StoryTests
    {
        [Fact]
        public void The_dream_of_the_Sorceress_awakens_magick_which_Left_Alt_casts()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                // Paging the Sorceress's scene starts the "Awakening Self" credits. The map has
                // already switched to the hero's room before those credits are skipped, and
                // skipping them leaves the "Awakening" scene on.
                yield return Steps.NewGame(g);
                yield return Steps.Talk(g, "Sorceress");
                yield return Steps.Page(g);
                yield return g.WaitFor(Main.CurrentState.Credits);
                Assert.Equal("Awakening Self", g.Get<Credits>("credits").name);
                Assert.Equal("JunasCastle_PlayersRoom", g.Get<Map>("map").name);
                yield return Steps.SkipCredits(g);
                Assert.Equal("Awakening", g.Get<Scene>("scene").handle);
                yield return Steps.Page(g);

                yield return Steps.Talk(g, "Osmond");
                Assert.Equal("Mission Report 001", g.Get<Scene>("scene").handle);
                yield return Steps.Page(g);

                // Talking to the bed loads a new map, so Arrive waits out the fade and any load
                // screen before the next checks.
                yield return Steps.Talk(g, "PlayersBed");
                yield return Steps.Arrive(g);
                Assert.Equal("JunasCastle_TrainingYard", g.Get<Map>("map").name);
                // The game knows two magicks, but the hero has learnt only the first one.
                Assert.Equal(new[] { "Fire Ball", "Cure" }, g.magicks.Select(m => m.name));
                Player player = g.Get<Player>("player");
                Assert.Equal("Fire Ball", Assert.Single(player.magicks).name); // learnt, and ready on Left Alt
                yield return Steps.Page(g);
                Assert.Equal("Was That Magick", g.Get<Scene>("scene").handle);
                yield return Steps.Page(g);
                yield return Steps.Arrive(g);
                Assert.Equal("JunasCastle_PlayersRoom", g.Get<Map>("map").name);

                // The hero has a delay after the last load. Left Alt would do nothing until Ready
                // sees attackTimer back at zero.
                yield return Steps.Ready(g);
                yield return g.Hold(Keys.LeftAlt, 1);
                Assert.Equal(10, player.mp); // 12 less Fire Ball's cost
                Particle fireBall = Assert.Single(player.magicks[0].particles);
                Vector2 start = fireBall.pos;
                // Five Updates at 4 px each put the fire ball 20 px from where it started.
                yield return g.Wait(5);
                Assert.Equal(20, Vector2.Distance(start, fireBall.pos)); // its speed, 4 px a frame
            }
        }

        [Fact]
        public void The_Hermit_s_tutorial_leads_to_a_battle_that_cannot_be_fled_then_to_the_winding_path()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.Talk(g, "Hermit");
                yield return Steps.Page(g);
                Assert.Equal(Main.CurrentState.Tutorial, Main.currentState);
                Tutorial tutorial = g.Get<Tutorial>("tutorial");
                Assert.Equal("Combat Basics", tutorial.name);
                // After pane 1, tutPlace is 1 % 2 = 1. After pane 2 it is 2 % 2 = 0, back at the
                // start once the tutorial has ended.
                for (int pane = 1; pane <= 2; pane++) // two panes; Space on the last one ends the tutorial
                {
                    yield return g.WaitUntil(() => tutorial.timer == 0, "the tutorial takes input");
                    yield return g.Press(Keys.Space);
                    Assert.Equal(pane % 2, tutorial.tutPlace);
                }

                yield return g.WaitFor(Main.CurrentState.Battle);
                Assert.True(Main.battleNonEscapable);
                Assert.Equal("Fire Storm", g.Get<TEA.Sound>("sound").bgm.Name);
                Assert.Equal("Fight Or Flee", g.Get<Scene>("scene").handle);
                // Moves the enemies to the far corner so they stay out of the hero's way during
                // the long R hold.
                Steps.Away(g);
                yield return Steps.Ready(g);
                // 320 Updates of R would flee an escapable battle. Here the state stays Battle and
                // the single enemy remains.
                yield return g.Hold(Keys.R, 320); // as long as flees an escapable battle
                Assert.Equal(Main.CurrentState.Battle, Main.currentState);
                Assert.Single(g.Get<Map>("map").enemies);

                // Defeat keeps swinging until the state leaves Battle. After that, one page of the
                // following scene leads to a map load.
                yield return Steps.Defeat(g);
                yield return g.WaitFor(Main.CurrentState.Explore);
                yield return Steps.Page(g);
                yield return Steps.Arrive(g);
                Assert.Equal("Seaplains_WindingPath", g.Get<Map>("map").name);
                // The entry point is tile (49, 12) on 32-px tiles, which is pixel (1568, 384).
                Assert.Equal(new Vector2(49 * 32, 12 * 32), g.Get<Player>("player").pos);
            }
        }

        [Fact]
        public void Isaac_s_defeat_brings_the_epilogue_and_the_end_credits_back_to_the_start_screen()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                // Paging Isaac's scene starts a battle that cannot be fled, and his NPC is already
                // marked done when it starts.
                yield return Steps.Talk(g, "Isaac");
                yield return Steps.Page(g);
                yield return g.WaitFor(Main.CurrentState.Battle);
                Assert.True(Main.battleNonEscapable);
                Assert.Equal("Isaac Dead", g.Get<Scene>("scene").handle);
                Assert.True(Steps.Npc(g, "Isaac").isDone);

                yield return Steps.Defeat(g);
                // Winning brings back Explore. The next page starts the Epilogue credits over the
                // hero's room with the "New Beginnings" scene waiting. Skipping those credits and
                // paging that scene starts the End Credits, and skipping those returns to the
                // start screen.
                yield return g.WaitFor(Main.CurrentState.Explore);
                yield return Steps.Page(g);
                Assert.Equal("Epilogue", g.Get<Credits>("credits").name);
                Assert.Equal("JunasCastle_PlayersRoom", g.Get<Map>("map").name);
                Assert.Equal("New Beginnings", g.Get<Scene>("scene").handle);
                yield return Steps.SkipCredits(g);
                yield return Steps.Page(g);
                Assert.Equal("End Credits", g.Get<Credits>("credits").name);
                yield return Steps.SkipCredits(g);
                Assert.Equal(Main.CurrentState.Start, Main.currentState);
            }
        }
    }
}
