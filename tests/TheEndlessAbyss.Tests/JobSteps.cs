using System.Collections;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Steps the job tests share: a new game, talking to the NPC on an event tile, arriving on a new map.</summary>
    static class JobSteps
    {
        public static IEnumerable NewGame(GameRunner g, int difficultyRow = 0)
        {
            yield return g.WaitFor(Main.CurrentState.Start);
            yield return g.Press(Keys.Space);
            yield return g.Press(Keys.Space);
            yield return Down(g, difficultyRow);
            yield return g.Press(Keys.Space);
            yield return g.WaitUntil(() => Main.currentState == Main.CurrentState.Credits && g.Get<Credits>("credits").timer == 0, "the prologue");
            yield return g.Press(Keys.Space);
            yield return g.Press(Keys.Enter);
            yield return g.WaitFor(Main.CurrentState.Explore);
        }

        // Cursors (menu, title, choice, shop) take the next move 150 ms after one.
        public static IEnumerable Down(GameRunner g, int times)
        {
            for (int i = 0; i < times; i++)
            {
                yield return g.Press(Keys.Down, 10);
            }
        }

        public static IEnumerable TalkTo(GameRunner g, int tileX, int tileY)
        {
            Player player = g.Get<Player>("player");
            player.pos = new Vector2(tileX * 32 + 16, tileY * 32 + 32);
            yield return g.WaitUntil(() => player.attackTimer == 0, "the hero to be ready");
            yield return g.Press(Keys.Space);
        }

        // A map change through LoadMap fades out, and one time in five shows a load screen first.
        public static IEnumerable Arrive(GameRunner g)
        {
            yield return g.WaitUntil(() => Main.currentState == Main.CurrentState.Explore || Main.currentState == Main.CurrentState.LoadScreen, "the new map");
            if (Main.currentState == Main.CurrentState.LoadScreen)
            {
                yield return g.WaitUntil(() => g.load_screens.Single(s => s.isVisible).timer == 0, "the load screen");
                yield return g.Press(Keys.Space);
            }
        }
    }
}
