using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Script steps the job tests share: the way into a new game, talking, map changes, battles.</summary>
    static class Play
    {
        /// <summary>Start, Title, New Game, Easy, Prologue skipped, default name: Explore on Seaplains_Campsite.</summary>
        public static IEnumerable NewGame(GameRunner g)
        {
            yield return g.WaitFor(Main.CurrentState.Start);
            yield return g.Press(Keys.Space);
            yield return g.Press(Keys.Space);
            yield return g.Press(Keys.Space);
            yield return SkipCredits(g);
            yield return g.WaitFor(Main.CurrentState.NameSelect);
            yield return g.Press(Keys.Enter);
            yield return g.WaitFor(Main.CurrentState.Explore);
        }

        public static IEnumerable SkipCredits(GameRunner g)
        {
            yield return g.WaitFor(Main.CurrentState.Credits);
            yield return g.WaitUntil(() => g.Get<Credits>("credits").timer == 0, "credits take input");
            yield return g.Press(Keys.Space);
        }

        public static IEnumerable Ready(GameRunner g)
        {
            return g.WaitUntil(() => g.Get<Player>("player").attackTimer == 0, "the hero can act");
        }

        /// <summary>Stands on the NPC (test setup) and talks with Space.</summary>
        public static IEnumerable Talk(GameRunner g, string npc)
        {
            yield return Ready(g);
            g.Get<Player>("player").pos = g.Get<Map>("map").npcs.Find(n => n.name == npc).pos;
            yield return g.Press(Keys.Space);
        }

        /// <summary>Space on the scene's page once it takes input.</summary>
        public static IEnumerable Page(GameRunner g)
        {
            yield return g.WaitUntil(() => g.Get<Scene>("scene").timer == 0, "the scene takes input");
            yield return g.Press(Keys.Space);
        }

        /// <summary>After a map change: waits out the fade and dismisses the load screen the game may show.</summary>
        public static IEnumerable Settle(GameRunner g)
        {
            yield return g.WaitUntil(() => Main.currentState != Main.CurrentState.Transition, "the fade");
            if (Main.currentState == Main.CurrentState.LoadScreen)
            {
                yield return g.Wait(64);
                yield return g.Press(Keys.Space);
            }
            yield return g.WaitFor(Main.CurrentState.Explore);
        }

        /// <summary>BattleBandit: "Wanna Battle", then "Lets Battle" and Yes: an escapable battle.</summary>
        public static IEnumerable BanditBattle(GameRunner g)
        {
            yield return Talk(g, "BattleBandit");
            yield return Page(g);
            yield return Talk(g, "BattleBandit");
            yield return Page(g);
            yield return g.Press(Keys.Space);
            yield return g.WaitFor(Main.CurrentState.Battle);
            yield return Ready(g);
        }

        /// <summary>Test setup: one wolf left, the hero on open ground at (160,160) facing east.</summary>
        public static Enemy Duel(GameRunner g)
        {
            Map map = g.Get<Map>("map");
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
            while (Main.currentState == Main.CurrentState.Battle)
            {
                Enemy enemy = g.Get<Map>("map").enemies.Find(e => e.hp > 0);
                if (enemy == null || player.attackTimer > 0 || enemy.invincibleTimer > 0)
                {
                    yield return null;
                    continue;
                }
                enemy.pos = player.pos + new Vector2(40, 0);
                yield return null;
                yield return g.Hold(Keys.Space, 1);
            }
        }
    }
}
