using System;
using System.Collections;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Script steps that several tests share: a new game, talking, map changes, battles.</summary>
    static class Steps
    {
        /// <summary>Start screen, Title: Start, a difficulty (0 Easy, 1 Normal...), the "Prologue" skipped: the name screen.</summary>
        public static IEnumerable ToNameScreen(GameRunner g, int difficultyRow = 0)
        {
            yield return g.WaitFor(Main.CurrentState.Start); // after the fade-in
            yield return g.Press(Keys.Space);
            yield return g.WaitFor(Main.CurrentState.Title);
            yield return g.Press(Keys.Space); // Start
            // The difficulty cursor starts on row 0, Easy, so difficultyRow counts rows from
            // there.
            yield return Down(g, difficultyRow);
            yield return g.Press(Keys.Space);
            yield return g.WaitFor(Main.CurrentState.Credits);
            Assert.Equal("Prologue", g.Get<Credits>("credits").name);
            yield return SkipCredits(g);
            yield return g.WaitFor(Main.CurrentState.NameSelect);
            // Until the timer reaches 0 the name screen ignores keys, so a press sent earlier
            // would be lost.
            yield return g.WaitUntil(() => g.Get<NameSelector>("nameSelector").timer == 0, "the name screen to take input");
        }

        /// <summary>A new game with the default name: exploring the campsite.</summary>
        public static IEnumerable NewGame(GameRunner g, int difficultyRow = 0)
        {
            yield return ToNameScreen(g, difficultyRow);
            // Enter with the untouched default keeps "Zachary Rickettz".
            yield return g.Press(Keys.Enter);
            yield return g.WaitFor(Main.CurrentState.Explore);
        }

        /// <summary>Moves a cursor (title, menu, choice, shop) down; they take the next move 150 ms after one.</summary>
        public static IEnumerable Down(GameRunner g, int times)
        {
            for (int i = 0; i < times; i++)
            {
                yield return g.Press(Keys.Down, 10);
            }
        }

        public static IEnumerable SkipCredits(GameRunner g)
        {
            yield return g.WaitFor(Main.CurrentState.Credits);
            // Space before the credits' timer reaches 0 would be ignored.
            yield return g.WaitUntil(() => g.Get<Credits>("credits").timer == 0, "the credits to take input");
            yield return g.Press(Keys.Space);
        }

        /// <summary>Waits out the hero's delay after a talk, a swing or a load (Player.attackTimer).</summary>
        public static IEnumerable Ready(GameRunner g)
        {
            // This returns the wait itself without yielding, so callers use it the same way as the
            // other steps.
            return g.WaitUntil(() => g.Get<Player>("player").attackTimer == 0, "the hero to be ready");
        }

        public static Npc Npc(GameRunner g, string name)
        {
            // Find gives null when no NPC has that name; the Assert then fails with the map's name
            // in its message.
            Npc npc = g.Get<Map>("map").npcs.Find(n => n.name == name);
            Assert.True(npc != null, "no NPC " + name + " on " + g.Get<Map>("map").name);
            return npc;
        }

        /// <summary>Puts the hero on the NPC (test setup) and talks with Space.</summary>
        public static IEnumerable Talk(GameRunner g, string npc)
        {
            // A Space sent while attackTimer is above 0 would not start the talk.
            yield return Ready(g);
            // Putting the hero on the NPC's own position makes their collisions overlap, so Space
            // reaches this NPC.
            g.Get<Player>("player").pos = Npc(g, npc).pos;
            yield return g.Press(Keys.Space);
        }

        /// <summary>Walks with the arrow key until the hero stands where Space talks to the NPC.</summary>
        public static IEnumerable WalkTo(GameRunner g, Keys arrow, Npc npc)
        {
            Player player = g.Get<Player>("player");
            g.KeyDown(arrow);
            // The finally block releases the arrow even when the wait fails, so a held key cannot
            // leak into later steps.
            try
            {
                yield return g.WaitUntil(() => player.collision.Intersects(npc.collision), "the hero beside " + npc.name, 120);
            }
            finally
            {
                g.KeyUp(arrow);
            }
            // Waits until the keyboard reports the key up, so the next step does not see it still
            // held.
            yield return g.WaitUntil(() => Keyboard.GetState().IsKeyUp(arrow), arrow + " up");
        }

        /// <summary>Space on the scene's page once it takes input.</summary>
        public static IEnumerable Page(GameRunner g)
        {
            yield return g.WaitUntil(() => g.Get<Scene>("scene").timer == 0, "the scene to take input");
            yield return g.Press(Keys.Space);
        }

        /// <summary>After LoadMap: waits out the fade and dismisses the load screen shown one time in five (with any left visible when credits took over an earlier one).</summary>
        public static IEnumerable Arrive(GameRunner g)
        {
            // A fade ends either on a load screen or straight in Explore.
            yield return g.WaitUntil(() => Main.currentState != Main.CurrentState.Transition, "the fade");
            if (Main.currentState == Main.CurrentState.LoadScreen)
            {
                // Only visible screens are checked; one left visible from earlier must also have a
                // timer of 0.
                yield return g.WaitUntil(() => g.load_screens.Where(s => s.isVisible).All(s => s.timer == 0), "the load screen to take input");
                yield return g.Press(Keys.Space);
            }
            yield return g.WaitFor(Main.CurrentState.Explore);
        }

        /// <summary>The 640x480 frame the game drew last (its render target), row by row from the top.</summary>
        public static Color[] LastFrame(GameRunner g)
        {
            // 640 × 480 = 307,200 pixels; GetData needs an array of exactly the target's size.
            Color[] pixels = new Color[640 * 480];
            g.target.GetData(pixels);
            return pixels;
        }

        /// <summary>BattleBandit: "Wanna Battle", then "Lets Battle", which ends in the Yes/No "Bandit Battle" choice.</summary>
        public static IEnumerable BanditChoice(GameRunner g)
        {
            yield return Talk(g, "BattleBandit");
            yield return Page(g);
            yield return Talk(g, "BattleBandit");
            yield return Page(g);
            Assert.Equal("Bandit Battle", g.Get<Choice>("choice").handle);
        }

        /// <summary>Yes to the bandit: an escapable battle against one or two Dream Wolves.</summary>
        public static IEnumerable BanditBattle(GameRunner g)
        {
            yield return BanditChoice(g);
            yield return g.Press(Keys.Space);
            yield return g.WaitFor(Main.CurrentState.Battle);
            yield return Ready(g);
        }

        /// <summary>Test setup: one wolf left, the hero on open ground at (160,160) facing east.</summary>
        public static Enemy Duel(GameRunner g)
        {
            Map map = g.Get<Map>("map");
            // This keeps only index 0; with no enemies at all, RemoveRange(1, -1) throws.
            map.enemies.RemoveRange(1, map.enemies.Count - 1);
            Player player = g.Get<Player>("player");
            player.pos = new Vector2(160, 160);
            player.currentAnimation = "StandEast";
            return map.enemies[0];
        }

        /// <summary>Test setup: the enemies to the far corner of the campsite, out of the hero's way.</summary>
        public static void Away(GameRunner g)
        {
            g.Get<Map>("map").enemies.ForEach(e => e.pos = new Vector2(900, 600));
        }

        /// <summary>Sword swings (Space) at each enemy, put just east of the hero (test setup), until the battle ends.</summary>
        public static IEnumerable Defeat(GameRunner g)
        {
            Player player = g.Get<Player>("player");
            player.currentAnimation = "StandEast";
            // The loop ends only when the battle state is left, not when the last hp reaches 0.
            while (Main.currentState == Main.CurrentState.Battle)
            {
                // This is null between the last enemy's death and the state changing, so the step
                // waits a frame.
                Enemy enemy = g.Get<Map>("map").enemies.Find(e => e.hp > 0);
                // Waits out the hero's and the enemy's cooldowns so that no swing is wasted on an
                // enemy that cannot be hit.
                if (enemy == null || player.attackTimer > 0 || enemy.invincibleTimer > 0)
                {
                    yield return null;
                    continue;
                }
                // 40 px east of the hero, who faces east (set above), so the swing reaches it.
                enemy.pos = player.pos + new Vector2(40, 0);
                // One frame passes so the moved enemy is in place before the swing.
                yield return null;
                yield return g.Hold(Keys.Space, 1);
            }
        }
    }

    /// <summary>Test setup for a map's rand: rolls <paramref name="value"/> out of <paramref name="outOf"/>, anything else at random.</summary>
    class Roll : Random
    {
        readonly int value, outOf;

        public Roll(int value, int outOf)
        {
            this.value = value;
            this.outOf = outOf;
        }

        /// <summary>
        /// Only Next(int) is overridden; Next(), NextDouble and the other overloads stay random.
        /// </summary>
        public override int Next(int maxValue)
        {
            // For example, Roll(0, 5) makes every Next(5) return 0; value must be below outOf to
            // stay inside Next's range.
            return maxValue == outOf ? value : base.Next(maxValue);
        }
    }
}
