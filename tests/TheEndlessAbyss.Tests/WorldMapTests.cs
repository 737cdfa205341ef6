/*
 * Checks that the Cartographer opens the world map only after the Trader has told of a place.
 * Escape leaves the campsite unchanged, and Space travels: the credits start with the destination
 * map, position and music already set.
 */
using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>The world map: the Cartographer opens it once a place is known; Space travels, Escape cancels.</summary>
    public class WorldMapTests
    {
        [Fact]
        public void Trader_and_Cartographer_take_the_hero_to_Port_Maracas_in_the_Coming_Shadow()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                yield return Steps.Talk(g, "Cartographer"); // no place to go yet
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);

                yield return Steps.Talk(g, "Trader");
                yield return Steps.Page(g); // "An Odd Trinket", then "Thieves" tells of Port Maracas
                // Paging the Trader's scenes makes Port Maracas the only known location.
                Assert.Equal(("Thieves", "Port Maracas"), (g.Get<Scene>("scene").handle, Assert.Single(g.locations).world_name));
                yield return Steps.Page(g);

                yield return Steps.Talk(g, "Cartographer");
                Assert.Equal(Main.CurrentState.WorldMap, Main.currentState);
                // Escape closes the map without travelling.
                yield return g.Press(Keys.Escape);
                Assert.Equal((Main.CurrentState.Explore, "Seaplains_Campsite"), (Main.currentState, g.Get<Map>("map").name));

                yield return Steps.Talk(g, "Cartographer");
                // Space travels to the single known place. At that moment the map, the hero's
                // position and the music are already the destination's, before the credits end.
                yield return g.Press(Keys.Space);
                Assert.Equal((Main.CurrentState.Credits, "Coming Shadow"), (Main.currentState, g.Get<Credits>("credits").name));
                Assert.Equal(("PortMaracas_Gates", new Vector2(160, 160), "Peoples March"), (g.Get<Map>("map").name, g.Get<Player>("player").pos, g.Get<TEA.Sound>("sound").bgm.Name));
                // The state is Explore right after the credits are skipped, with no fade or load
                // screen to wait out.
                yield return Steps.SkipCredits(g);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }
    }
}
