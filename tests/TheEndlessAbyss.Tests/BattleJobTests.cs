using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class BattleJobTests
    {
        [Fact]
        public void Sword_kill_gives_xp_gold_and_a_level_then_the_battle_ends_to_the_old_music()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.BanditBattle(g);
                TEA.Sound sound = g.Get<TEA.Sound>("sound");
                Assert.Equal("It Comes", sound.bgm.Name);
                Map map = g.Get<Map>("map");
                Player player = g.Get<Player>("player");
                Menu menu = g.Get<Menu>("menu");
                Enemy wolf = Play.Duel(g);
                Assert.Equal(3, wolf.hp);

                for (int hp = 1; hp >= 0; hp--)
                {
                    yield return g.WaitUntil(() => wolf.invincibleTimer == 0 && player.attackTimer == 0, "a swing");
                    wolf.pos = player.pos + new Vector2(40, 0);
                    yield return null;
                    yield return g.Hold(Keys.Space, 1);
                    Assert.Equal(hp, wolf.hp);
                    Assert.Contains(map.counters, c => c.value == "2");
                }
                Assert.Equal(24, player.xp);
                Assert.Equal(305, menu.gold);
                Assert.Equal(2, player.level);
                Assert.Contains(map.counters, c => c.value == "Level Up!");

                yield return g.WaitFor(Main.CurrentState.Explore, 30);
                Assert.Equal("Lonely Night", sound.bgm.Name);
            }
        }

        [Fact]
        public void An_arrow_hurts_by_the_bow_s_attack_though_the_sword_is_taken_while_it_flies()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.BanditBattle(g);
                Player player = g.Get<Player>("player");
                Enemy wolf = Play.Duel(g);
                Play.Away(g);
                yield return g.Press(Keys.X);
                Assert.Equal("Short Bow", player.weapons[player.selectedWeapon].name);

                yield return g.Hold(Keys.Space, 1);
                yield return Play.Ready(g);
                yield return g.Hold(Keys.X, 1);
                Assert.Equal(0, player.selectedWeapon);
                wolf.pos = Assert.Single(player.weapons[1].particles).pos + new Vector2(40, 0);
                yield return g.WaitUntil(() => wolf.hp < wolf.maxHp, "the arrow's hit", 10);
                Assert.Equal(wolf.maxHp - 1, wolf.hp);
            }
        }

        [Fact]
        public void Walking_on_the_winding_path_meets_wolves()
        {
            GameRunner.Run(Script, 5000);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.Talk(g, "Warp Seaplains_WindingPath_West");
                yield return Play.Settle(g);
                Assert.Equal("Seaplains_WindingPath", g.Get<Map>("map").name);

                for (int i = 0; i < 60 && Main.currentState == Main.CurrentState.Explore; i++)
                {
                    yield return g.Hold(i / 10 % 2 == 0 ? Keys.Right : Keys.Left, 60);
                }
                yield return g.WaitFor(Main.CurrentState.Battle);
                Assert.False(Main.battleNonEscapable);
                Assert.InRange(g.Get<Map>("map").enemies.Count, 1, 2);
                Assert.Equal("It Comes", g.Get<TEA.Sound>("sound").bgm.Name);
            }
        }

        [Fact]
        public void Holding_R_five_seconds_flees_an_escapable_battle()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                yield return Play.BanditBattle(g);
                for (int i = 0; i < 2; i++)
                {
                    Play.Away(g);
                    yield return g.Hold(Keys.R, 250);
                    Assert.Equal(Main.CurrentState.Battle, Main.currentState);
                }
                Play.Away(g);
                yield return g.Hold(Keys.R, 320);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Empty(g.Get<Map>("map").enemies);
                Assert.Equal("Lonely Night", g.Get<TEA.Sound>("sound").bgm.Name);
            }
        }

        [Fact]
        public void No_hp_is_game_over_and_Back_starts_again()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Play.NewGame(g);
                Player player = g.Get<Player>("player");
                g.Get<Menu>("menu").gold = 0;
                player.hp = 0;
                yield return g.WaitFor(Main.CurrentState.GameOver, 2);
                yield return g.Press(Keys.Back);
                Assert.Equal(Main.CurrentState.Start, Main.currentState);
                Assert.NotSame(player, g.Get<Player>("player"));
                Assert.Equal(12, g.Get<Player>("player").hp);
                Assert.Equal(300, g.Get<Menu>("menu").gold);
            }
        }
    }
}
