using System.Collections;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class ShopJobTests
    {
        [Fact]
        public void Merchant_buys_and_sells_for_gold_but_not_key_items()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return JobSteps.NewGame(g);
                Menu menu = g.Get<Menu>("menu");
                Item herb = g.items[0], badge = g.items[2];
                badge.count = 1;
                yield return JobSteps.TalkTo(g, 5, 10);
                Assert.Equal(Main.CurrentState.Shop, Main.currentState);
                yield return g.Press(Keys.Space);
                Assert.Equal((290, 5), (menu.gold, herb.count));
                menu.gold = 9;
                yield return g.Press(Keys.Space);
                Assert.Equal((9, 5), (menu.gold, herb.count));

                yield return g.Press(Keys.Right);
                yield return g.Press(Keys.Space);
                Assert.Equal((14, 4), (menu.gold, herb.count));
                yield return JobSteps.Down(g, 2);
                yield return g.Press(Keys.Space);
                Assert.Equal((14, 1), (menu.gold, badge.count));

                yield return g.Press(Keys.Escape);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }

        [Fact]
        public void Guild_board_pays_a_quest_once_and_raises_the_rank()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return JobSteps.NewGame(g);
                Menu menu = g.Get<Menu>("menu");
                Item herb = g.items[0], badge = g.items[2];
                yield return JobSteps.TalkTo(g, 8, 10);
                Assert.Equal("Guild Choice", g.Get<Choice>("choice").handle);
                yield return g.Press(Keys.Space);
                TEA.Shop board = g.Get<TEA.Shop>("shop");
                Assert.Equal((Main.CurrentState.Shop, 2), (Main.currentState, board.sell_type));
                Assert.Equal(new[] { "G. Gardener", "B. Gardener", "Bone Finder", "Bow Seeker I", "Sword Seeker I", "Dagger Expert I", "The Mage I" }, board.quests.Select(q => q.name));

                yield return g.Press(Keys.Space); // G. Gardener: 3 Herb Leaves for 30 gold and a Guild Badge
                Assert.Equal((330, 1, 1, 1), (menu.gold, herb.count, badge.count, menu.guildRank));
                Assert.True(g.quests.Single(q => q.name == "G. Gardener").isDone);
                herb.count = 5;
                yield return g.Press(Keys.Space);
                Assert.Equal((330, 5, 1, 1), (menu.gold, herb.count, badge.count, menu.guildRank));
            }
        }

        [Fact]
        public void Guild_answers_1_and_2_explain_the_rank_and_the_guild()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return JobSteps.NewGame(g);
                string[] explanations = { "Guild Rank Explanation", "Guild Explanation" };
                for (int answer = 1; answer <= 2; answer++)
                {
                    yield return JobSteps.TalkTo(g, 8, 10);
                    yield return JobSteps.Down(g, answer);
                    yield return g.Press(Keys.Space);
                    Assert.Equal(explanations[answer - 1], g.Get<Scene>("scene").handle);
                    yield return g.Press(Keys.Space);
                }
            }
        }
    }
}
