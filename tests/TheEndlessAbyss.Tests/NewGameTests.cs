/*
 * Checks new-game setup from the title: Easy sets the difficulty, the name screen edits a default
 * name, and Enter starts exploring the campsite. Steps.ToNameScreen reaches the name screen and
 * ClearName empties the name. g.Type enters letters, and the player's name and position are then
 * read back.
 */
using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>A new game: Start → Easy → "Prologue" → name screen → exploring the campsite.</summary>
    public class NewGameTests
    {
        [Fact]
        public void A_new_game_on_Easy_starts_at_the_campsite_with_the_typed_name_of_at_most_16_letters()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                // Zero is not a value any difficulty uses, so reading 0.5 afterwards shows that
                // choosing Easy wrote it.
                Main.difficulty = 0;
                yield return Steps.ToNameScreen(g);
                Assert.Equal(0.5f, Main.difficulty);
                NameSelector selector = g.Get<NameSelector>("nameSelector");
                Assert.Equal("Zachary Rickettz", selector.name); // the default, shown to be edited

                yield return ClearName(g);
                yield return g.Type("AdaLovelaceByronKing"); // capitals with Shift; letters past 16 are not taken
                Assert.Equal("AdaLovelaceByron", selector.name);
                yield return g.Press(Keys.Enter);

                // Enter on the name screen goes straight to exploring and copies the selector's
                // name to the player.
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Player player = g.Get<Player>("player");
                Assert.Equal("AdaLovelaceByron", player.name);
                Assert.Equal("Seaplains_Campsite", g.Get<Map>("map").name);
                Assert.Equal(new Vector2(160, 160), player.pos);
            }
        }

        [Fact]
        public void A_blank_name_keeps_the_default_name()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.ToNameScreen(g);
                yield return ClearName(g);
                // A name made only of spaces counts as blank, so the default name stays.
                yield return g.Type("   ");
                yield return g.Press(Keys.Enter);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Equal("Zachary Rickettz", g.Get<Player>("player").name);
            }
        }

        /// <summary>Clears the name with Backspace, one tap a letter.</summary>
        static IEnumerable ClearName(GameRunner g)
        {
            NameSelector selector = g.Get<NameSelector>("nameSelector");
            // The cap of 64 taps ends the loop if Backspace stops shortening the name. The
            // assertion then fails instead of the test hanging.
            for (int i = 0; i < 64 && selector.name.Length > 0; i++)
            {
                yield return g.Hold(Keys.Back, 1);
            }
            Assert.Equal("", selector.name);
        }
    }
}
