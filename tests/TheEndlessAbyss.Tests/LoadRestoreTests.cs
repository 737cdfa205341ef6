/*
 * Checks that a game saved from the menu's Journal comes back whole through Load on the title
 * screen. The script starts a game on the second difficulty row and changes a name, the gold, an
 * item count and an event handle. It then warps to another map, saves to slot 1 and lets the
 * player die back to the title. There it moves the difficulty fields off the saved values, loads
 * slot 1 and compares every changed value.
 */
using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>A game saved in the Journal comes back through Load on the title (not in trial mode).</summary>
    public class LoadRestoreTests
    {
        [Fact]
        public void Load_on_the_title_restores_a_saved_game()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                // Loading is blocked in trial mode, so trial mode is switched off before the game
                // starts.
                Guide.IsTrialMode = false;
                yield return Steps.NewGame(g, difficultyRow: 1);
                g.Get<Player>("player").name = "Ann";
                g.Get<Menu>("menu").gold = 77;
                g.items[1].count = 9;
                g.eventHandles[42] = 3;
                // The warp takes the player off the campsite, so the load must bring back the
                // other map, its encounters and the position.
                yield return Steps.Talk(g, "Warp Seaplains_WindingPath_West");
                yield return Steps.Arrive(g);
                // Read after arrival, this is the position the save records.
                Vector2 savedPos = g.Get<Player>("player").pos;
                yield return g.Press(Keys.M);
                yield return Steps.Down(g, 5);
                yield return g.Press(Keys.Enter); // Journal
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter); // slot 1
                // The two Escapes leave the slot list and then the menu, so exploring resumes and
                // zero hp can lead to game over.
                yield return g.Press(Keys.Escape);
                yield return g.Press(Keys.Escape);

                g.Get<Player>("player").hp = 0;
                yield return g.WaitFor(Main.CurrentState.GameOver);
                yield return g.Press(Keys.Back);
                yield return g.WaitFor(Main.CurrentState.Start);
                Main.currentDifficulty = Main.Difficulty.Hard; // the save's Normal must come back
                Main.difficulty = 1.25f;
                // The title menu takes Space where the in-game menu took Enter.
                yield return g.Press(Keys.Space);
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Space); // Load
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Space); // slot 1

                Player player = g.Get<Player>("player");
                Map map = g.Get<Map>("map");
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Equal(("Ann", 77, 9, 3), (player.name, g.Get<Menu>("menu").gold, g.items[1].count, g.eventHandles[42]));
                Assert.Equal(("Seaplains_WindingPath", true, savedPos), (map.name, map.hasEncounters, player.pos));
                Assert.Equal((Main.Difficulty.Normal, 1.0f), (Main.currentDifficulty, Main.difficulty));
            }
        }
    }
}
