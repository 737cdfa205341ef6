using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class WorldMapJobTests
    {
        [Fact]
        public void Trader_and_Cartographer_take_the_hero_to_Port_Maracas()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return JobSteps.NewGame(g);
                yield return JobSteps.TalkTo(g, 17, 2); // no place to go yet
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);

                yield return JobSteps.TalkTo(g, 14, 2);
                yield return g.Press(Keys.Space);
                Assert.Equal(("Thieves", 1, "Port Maracas"), (g.Get<Scene>("scene").handle, g.eventHandles[13], Assert.Single(g.locations).world_name));
                yield return g.Press(Keys.Space);

                yield return JobSteps.TalkTo(g, 17, 2);
                Assert.Equal(Main.CurrentState.WorldMap, Main.currentState);
                yield return g.Press(Keys.Escape);
                Assert.Equal((Main.CurrentState.Explore, "Seaplains_Campsite"), (Main.currentState, g.Get<Map>("map").name));

                yield return JobSteps.TalkTo(g, 17, 2);
                yield return g.Press(Keys.Space);
                Assert.Equal((Main.CurrentState.Credits, "Coming Shadow"), (Main.currentState, g.Get<Credits>("credits").name));
                Assert.Equal(("PortMaracas_Gates", new Vector2(160, 160), "Peoples March"), (g.Get<Map>("map").name, g.Get<Player>("player").pos, g.Get<TEA.Sound>("sound").bgm.Name));
                yield return g.WaitUntil(() => g.Get<Credits>("credits").timer == 0, "the credits' input delay");
                yield return g.Press(Keys.Space);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }
    }
}
