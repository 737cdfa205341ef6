using System.Collections;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class StoryJobTests
    {
        [Fact]
        public void The_dream_of_the_Sorceress_awakens_magick_which_Left_Alt_casts()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.Talk(g, "Sorceress");
                yield return Play.Page(g);
                yield return g.WaitFor(Main.CurrentState.Credits);
                Assert.Equal("Awakening Self", g.Get<Credits>("credits").name);
                Assert.Equal("JunasCastle_PlayersRoom", g.Get<Map>("map").name);
                Assert.Equal(1, g.eventHandles[1]);
                yield return Play.SkipCredits(g);
                Assert.Equal("Awakening", g.Get<Scene>("scene").handle);
                yield return Play.Page(g);

                yield return Play.Talk(g, "Osmond");
                Assert.Equal("Mission Report 001", g.Get<Scene>("scene").handle);
                Assert.Equal(2, g.eventHandles[1]);
                yield return Play.Page(g);

                yield return Play.Talk(g, "PlayersBed");
                yield return Play.Settle(g);
                Assert.Equal("JunasCastle_TrainingYard", g.Get<Map>("map").name);
                Assert.Equal(new[] { "Fire Ball", "Cure" }, g.magicks.Select(m => m.name));
                Player player = g.Get<Player>("player");
                Assert.Equal("Fire Ball", Assert.Single(player.magicks).name);
                yield return Play.Page(g);
                Assert.Equal("Was That Magick", g.Get<Scene>("scene").handle);
                yield return Play.Page(g);
                yield return Play.Settle(g);
                Assert.Equal("JunasCastle_PlayersRoom", g.Get<Map>("map").name);

                yield return Play.Ready(g);
                yield return g.Hold(Keys.LeftAlt, 1);
                Assert.Equal(10, player.mp);
                Particle fireBall = Assert.Single(player.magicks[0].particles);
                Vector2 start = fireBall.pos;
                yield return g.Wait(5);
                Assert.Equal(20, Vector2.Distance(start, fireBall.pos));
            }
        }

        [Fact]
        public void The_Hermit_s_tutorial_leads_to_a_battle_that_cannot_be_fled_then_to_the_winding_path()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.Talk(g, "Hermit");
                yield return Play.Page(g);
                Assert.Equal(Main.CurrentState.Tutorial, Main.currentState);
                Tutorial tutorial = g.Get<Tutorial>("tutorial");
                Assert.Equal("Combat Basics", tutorial.name);
                for (int pane = 1; pane <= 2; pane++)
                {
                    yield return g.WaitUntil(() => tutorial.timer == 0, "the tutorial takes input");
                    yield return g.Press(Keys.Space);
                    Assert.Equal(pane % 2, tutorial.tutPlace);
                }

                yield return g.WaitFor(Main.CurrentState.Battle);
                Assert.True(Main.battleNonEscapable);
                Assert.Equal("Fire Storm", g.Get<TEA.Sound>("sound").bgm.Name);
                Assert.Equal("Fight Or Flee", g.Get<Scene>("scene").handle);
                Play.Away(g);
                yield return Play.Ready(g);
                yield return g.Hold(Keys.R, 320);
                Assert.Equal(Main.CurrentState.Battle, Main.currentState);
                Assert.Single(g.Get<Map>("map").enemies);

                yield return Play.Defeat(g);
                yield return g.WaitFor(Main.CurrentState.Explore);
                yield return Play.Page(g);
                yield return Play.Settle(g);
                Assert.Equal("Seaplains_WindingPath", g.Get<Map>("map").name);
                Assert.Equal(new Vector2(49 * 32, 12 * 32), g.Get<Player>("player").pos);
            }
        }

        [Fact]
        public void Isaac_s_defeat_brings_the_epilogue_and_the_end_credits_back_to_the_start_screen()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.Talk(g, "Isaac");
                yield return Play.Page(g);
                yield return g.WaitFor(Main.CurrentState.Battle);
                Assert.True(Main.battleNonEscapable);
                Assert.Equal("Isaac Dead", g.Get<Scene>("scene").handle);
                Assert.True(g.Get<Map>("map").npcs.Find(n => n.name == "Isaac").isDone);

                yield return Play.Defeat(g);
                yield return g.WaitFor(Main.CurrentState.Explore);
                yield return Play.Page(g);
                Assert.Equal("Epilogue", g.Get<Credits>("credits").name);
                Assert.Equal("JunasCastle_PlayersRoom", g.Get<Map>("map").name);
                Assert.Equal("New Beginnings", g.Get<Scene>("scene").handle);
                yield return Play.SkipCredits(g);
                yield return Play.Page(g);
                Assert.Equal("End Credits", g.Get<Credits>("credits").name);
                yield return Play.SkipCredits(g);
                Assert.Equal(Main.CurrentState.Start, Main.currentState);
            }
        }
    }
}
