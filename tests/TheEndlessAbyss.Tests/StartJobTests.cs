using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class StartJobTests
    {
        [Fact]
        public void Space_opens_the_title_and_Exit_quits_the_game()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.False(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                Main.trialMode = false;
                yield return g.WaitFor(Main.CurrentState.Start); // after the fade-in
                Assert.True(Main.trialMode);

                yield return g.Press(Keys.Space);
                yield return g.WaitFor(Main.CurrentState.Title);
                yield return g.Press(Keys.Down);
                yield return g.Press(Keys.Down);
                yield return g.Press(Keys.Enter);
                Assert.Fail("Enter on Exit did not quit the game");
            }
        }

        [Fact]
        public void Start_then_Easy_begins_a_new_game_with_the_prologue()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                Main.difficulty = 0;
                yield return g.WaitFor(Main.CurrentState.Start);
                yield return g.Press(Keys.Space);
                yield return g.WaitFor(Main.CurrentState.Title);
                yield return g.Press(Keys.Space);
                yield return g.Press(Keys.Space);
                yield return g.WaitFor(Main.CurrentState.Credits);
                Assert.Equal(0.5f, Main.difficulty);
            }
        }
    }
}
