/*
 * Checks the title hub's Load and Exit rows. The script steps to each row from the start screen,
 * and it runs with gameQuits: true because its last step picks Exit.
 */
using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>The title's hub: Start (see NewGameTests), Load, Exit.</summary>
    public class StartTests
    {
        [Fact]
        public void On_the_title_Load_does_nothing_in_trial_mode_and_Exit_quits_the_game()
        {
            GameRunner.Run(Script, gameQuits: true);

            static IEnumerable Script(GameRunner g)
            {
                yield return g.WaitFor(Main.CurrentState.Start);
                yield return g.Press(Keys.Space);
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Space); // Load: Guide.IsTrialMode, as GameRunner starts every game
                Assert.Equal((Main.CurrentState.Title, Title.CurrentState.Hub), (Main.currentState, g.Get<Title>("title").currentState));

                // The cursor is still on Load, so one more step down reaches Exit.
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter); // Exit
            }
        }
    }
}
