/*
 * Runs the real game through GameRunner scripts that yield frames or waiting steps. Each script
 * stages a case by setting fields such as positions, hp and power directly, then asserts on state
 * read back through Get. Most tests start a new game, enter the bandit's battle and take the enemy
 * from Steps.Duel, and they wait on invincibleTimer, attackTimer or switchTimer before each input
 * so the game does not ignore it. Two tests skip the game loop and call Particle and Enemy Update
 * directly with the fixed 16 ms Frame.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Battles: sword, bow, random encounters, fleeing, game over. The bandit's battle is escapable.</summary>
    public class BattleTests
    {
        [Fact]
        public void Sword_kill_gives_xp_gold_and_a_level_then_the_battle_ends_to_the_old_music()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.BanditBattle(g);
                Player player = g.Get<Player>("player");
                Enemy wolf = Steps.Duel(g);
                // The wolf enters with 3 hp. The first swing takes 2 and the second takes the last
                // 1, so hp runs 3, 1, 0.
                Assert.Equal(3, wolf.hp);

                for (int hp = 1; hp >= 0; hp--)
                {
                    // Each swing waits for the wolf's invincibility and the hero's attack cooldown
                    // to end, so that the swing can hit.
                    yield return g.WaitUntil(() => wolf.invincibleTimer == 0 && player.attackTimer == 0, "a swing");
                    // The wolf is put 40 px to the right of the hero, and one frame passes before
                    // Space goes down.
                    wolf.pos = player.pos + new Vector2(40, 0);
                    yield return null;
                    yield return g.Hold(Keys.Space, 1);
                    Assert.Equal(hp, wolf.hp);
                }
                // A new game starts with 300 gold (see the game-over test), so the kill pays 5.
                Assert.Equal((24, 305, 2), (player.xp, g.Get<Menu>("menu").gold, player.level));

                // Winning returns to exploring within 30 frames, and the earlier music plays
                // again.
                yield return g.WaitFor(Main.CurrentState.Explore, 30);
                Assert.Equal("Lonely Night", g.Get<TEA.Sound>("sound").bgm.Name);
            }
        }

        [Fact]
        public void An_arrow_hurts_by_the_bow_s_attack_though_the_sword_is_taken_while_it_flies_and_its_kill_pays()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.BanditBattle(g);
                Player player = g.Get<Player>("player");
                Enemy wolf = Steps.Duel(g);
                Steps.Away(g);
                yield return g.Press(Keys.X);
                Assert.Equal("Short Bow", player.weapons[player.selectedWeapon].name);

                yield return g.Hold(Keys.Space, 1);
                yield return Steps.Ready(g);
                // Holding X switches back to the sword while the arrow is still in flight.
                yield return g.Hold(Keys.X, 1);
                Assert.Equal(0, player.selectedWeapon);
                // The arrow in the air is the bow's only particle, and the wolf is placed 40 px to
                // the right of it.
                wolf.pos = Assert.Single(player.weapons[1].particles).pos + new Vector2(40, 0);
                yield return g.WaitUntil(() => wolf.hp < wolf.maxHp, "the arrow's hit", 10);
                // One hp is taken, the arrow's damage, even though the sword is now selected.
                Assert.Equal(wolf.maxHp - 1, wolf.hp);

                // An arrow's kill pays like the sword's.
                wolf.hp = 1;
                yield return g.WaitUntil(() => player.switchTimer == 0, "a switch");
                yield return g.Hold(Keys.X, 1);
                yield return g.WaitUntil(() => wolf.invincibleTimer == 0 && player.attackTimer == 0, "a shot");
                yield return g.Hold(Keys.Space, 1);
                // Last picks the arrow that was just shot.
                wolf.pos = player.weapons[1].particles.Last().pos + new Vector2(40, 0);
                yield return g.WaitUntil(() => wolf.hp == 0, "the killing arrow", 10);
                Assert.Equal((24, 305, 2), (player.xp, g.Get<Menu>("menu").gold, player.level));
            }
        }

        [Fact]
        public void A_charged_swing_hurts_by_its_charge_on_any_frame_of_the_swing()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.BanditBattle(g);
                Player player = g.Get<Player>("player");
                Enemy wolf = Steps.Duel(g);
                Steps.Away(g);
                player.power = 32;
                yield return g.Hold(Keys.RightAlt, 1);
                Assert.True(player.isCharging);
                yield return g.Hold(Keys.Space, 1); // released with the wolf out of reach
                // The wolf is moved into reach only after the release, so the hit comes on a later
                // frame of the swing.
                wolf.pos = player.pos + new Vector2(40, 0);
                yield return g.WaitUntil(() => wolf.hp < wolf.maxHp, "the late hit", 10);
                Assert.Equal(0, wolf.hp); // 3 hp: the sword's 2 and its charge
            }
        }

        /// <summary>
        /// One 60 Hz step of 16 ms, for tests that call Update directly without the game loop.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));

        [Fact]
        public void A_shot_slower_than_a_pixel_a_frame_still_ends_at_its_life()
        {
            Particle shot = new Particle(Vector2.Zero, "WalkEast", 0.5f, 20);
            for (int i = 0; i < 20; i++)
            {
                shot.Update(Frame);
            }
            Assert.True(shot.isDone);
        }

        [Fact]
        public void A_new_enemy_grows_to_its_full_width_before_it_takes_a_tactic()
        {
            // Sets the current directory to the test output folder so that the game's relative
            // Data paths resolve.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Enemy wolf = new Enemy("Dream Wolf");
            Map map = new Map("Seaplains_Campsite", false);
            map.rand = new Roll(0, 3); // the tactic roll comes up on every frame
            while (wolf.currentState == Enemy.CurrentState.Appearing)
            {
                wolf.Update(Frame, new Player(), map);
            }
            // After Appearing ends, appearSize must equal the width of the current animation
            // frame.
            Assert.Equal(wolf.animations[wolf.currentAnimation].result.Width, wolf.appearSize);
        }

        [Fact]
        public void Walking_on_an_encounter_map_meets_wolves_on_a_roll_of_0()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                // Each 120 ms of walking on a map with encounters rolls map.rand.Next(50): 0 starts an escapable battle.
                yield return Steps.NewGame(g);
                g.Get<Map>("map").rand = new Roll(0, 50);
                yield return g.Hold(Keys.Right, 30);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState); // the campsite has none

                yield return Steps.Talk(g, "Warp Seaplains_WindingPath_West");
                yield return Steps.Arrive(g);
                Map path = g.Get<Map>("map");
                path.rand = new Roll(0, 50);
                yield return g.Wait(30);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState); // standing rolls nothing

                yield return g.Hold(Keys.Right, 10);
                // Ten frames of walking cover at least one 120 ms roll, and the battle must then
                // start within 60 frames.
                yield return g.WaitFor(Main.CurrentState.Battle, 60);
                Assert.False(Main.battleNonEscapable);
                Assert.InRange(path.enemies.Count, 1, 2);
            }
        }

        [Fact]
        public void Holding_R_five_seconds_at_a_stretch_flees_an_escapable_battle()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.BanditBattle(g);
                // Two holds of 200 Updates (3200 ms each) fall short of 5000 ms, which shows that
                // letting go starts the count again.
                for (int i = 0; i < 2; i++)
                {
                    Steps.Away(g); // out of reach: a hit would start the count again, as letting go of R does
                    yield return g.Hold(Keys.R, 200);
                    Assert.Equal(Main.CurrentState.Battle, Main.currentState);
                }
                Steps.Away(g);
                yield return g.Hold(Keys.R, 320); // 5000 ms in Updates of 16 ms
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                // Fleeing clears the map's enemies.
                Assert.Empty(g.Get<Map>("map").enemies);
            }
        }

        [Fact]
        public void No_hp_is_game_over_and_Back_starts_again()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                // Gold is zeroed first, so seeing 300 after the restart shows a reset rather than
                // the old value.
                g.Get<Menu>("menu").gold = 0;
                player.hp = 0;
                yield return g.WaitFor(Main.CurrentState.GameOver, 2);
                yield return g.Press(Keys.Back);
                Assert.Equal(Main.CurrentState.Start, Main.currentState);
                // Back builds a new Player object rather than healing the old one.
                Assert.NotSame(player, g.Get<Player>("player"));
                Assert.Equal((12, 300), (g.Get<Player>("player").hp, g.Get<Menu>("menu").gold));
            }
        }
    }
}
