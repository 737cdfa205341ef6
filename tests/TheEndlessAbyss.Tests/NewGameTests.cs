using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Job "New game": Start → difficulty → "Prologue" → name screen → exploring the campsite.</summary>
    public class NewGameTests
    {
        [Fact]
        public void A_new_game_goes_through_the_prologue_and_the_name_screen_to_the_campsite_with_the_typed_name()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToNameScreen(g);
                NameSelector selector = g.Get<NameSelector>("nameSelector");
                Assert.Equal("Zachary Rickettz", selector.name); // the default, shown to be edited

                yield return NewGameSteps.ClearName(g);
                yield return g.Type("Ada");
                Assert.Equal("Ada", selector.name);
                Assert.Equal(Main.CurrentState.NameSelect, Main.currentState);

                yield return g.Press(Keys.Enter);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Player player = g.Get<Player>("player");
                Assert.Equal("Ada", player.name);
                Map map = g.Get<Map>("map");
                Assert.Equal("Seaplains_Campsite", map.name);
                Assert.Equal(new Vector2(160, 160), player.pos);

                // Nothing ends the game by itself: ten seconds of standing still stay in Explore,
                // with the hero alive where he stood.
                for (int i = 0; i < 600; i++)
                {
                    Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                    Assert.True(player.hp > 0, "hp " + player.hp + " after " + i + " frames");
                    yield return null;
                }
                Assert.Equal(player.maxHp, player.hp);
                Assert.Equal(new Vector2(160, 160), player.pos);
                Assert.Same(map, g.Get<Map>("map"));
            }
        }

        [Fact]
        public void Confirming_an_empty_name_keeps_the_default_name()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToNameScreen(g);
                yield return NewGameSteps.ClearName(g);
                yield return g.Press(Keys.Enter);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Equal("Zachary Rickettz", g.Get<Player>("player").name);
            }
        }

        [Fact]
        public void A_name_of_spaces_only_keeps_the_default_and_a_typed_name_is_trimmed_and_capped()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToNameScreen(g);
                NameSelector selector = g.Get<NameSelector>("nameSelector");

                // Letters past 16 are not taken.
                yield return NewGameSteps.ClearName(g);
                yield return g.Type("abcdefghijklmnopqrs");
                Assert.Equal("abcdefghijklmnop", selector.name);

                // Only spaces: blank, so the default name.
                yield return NewGameSteps.ClearName(g);
                yield return g.Type("   ");
                Assert.Equal("   ", selector.name);
                yield return g.Press(Keys.Enter);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                Assert.Equal("Zachary Rickettz", g.Get<Player>("player").name);
            }
        }
    }
}
