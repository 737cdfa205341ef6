/*
 * Drives the two TEA.Shop screens by talking to NPCs. The Merchant test buys and sells with Space
 * and the Right key, and checks that gold and item counts move only when the trade is allowed. The
 * Guild test answers the clerk's choice. Answers 1 and 2 play explanation scenes, and answer 0
 * opens the quest board (sell_type 2), where handing in items pays gold, items and guild rank.
 */
using System.Collections;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>The Merchant's shop and the Guild clerk's quest board (both TEA.Shop).</summary>
    public class ShopTests
    {
        [Fact]
        public void Merchant_buys_and_sells_for_gold_but_not_without_the_gold_nor_key_items()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Menu menu = g.Get<Menu>("menu");
                Item herb = g.items[0], badge = g.items[2];
                badge.count = 1;
                yield return Steps.Talk(g, "Merchant");
                Assert.Equal(Main.CurrentState.Shop, Main.currentState);
                yield return g.Press(Keys.Space); // buys a Herb Leaf for 10
                // A new game has 300 gold and 4 Herb Leaves: 300 − 10 = 290 and 4 + 1 = 5.
                Assert.Equal((290, 5), (menu.gold, herb.count));
                menu.gold = 9;
                // With 9 gold the 10-gold herb cannot be bought, so nothing changes.
                yield return g.Press(Keys.Space);
                Assert.Equal((9, 5), (menu.gold, herb.count));

                yield return g.Press(Keys.Right); // the selling side
                yield return g.Press(Keys.Space); // sells a Herb Leaf for 5
                // 9 + 5 = 14 gold, and the herbs go from 5 to 4.
                Assert.Equal((14, 4), (menu.gold, herb.count));
                yield return Steps.Down(g, 2);
                yield return g.Press(Keys.Space); // the Guild Badge, a key item
                // Key items cannot be sold, so the badge count and the gold stay as they were.
                Assert.Equal((14, 1), (menu.gold, badge.count));

                yield return g.Press(Keys.Escape);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }

        [Fact]
        public void Guild_clerk_explains_the_rank_and_the_guild_and_his_board_pays_quests_once_or_again_if_repeatable()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                string[] explanations = { "Guild Rank Explanation", "Guild Explanation" };
                // Each pass talks to the clerk again, picks answer 1 or 2 and pages through the
                // scene that follows.
                for (int answer = 1; answer <= 2; answer++)
                {
                    yield return Steps.Talk(g, "GuildClerk");
                    yield return Steps.Down(g, answer);
                    yield return g.Press(Keys.Space);
                    Assert.Equal(explanations[answer - 1], g.Get<Scene>("scene").handle);
                    yield return Steps.Page(g);
                }

                Menu menu = g.Get<Menu>("menu");
                Item herb = g.items[0], badge = g.items[2];
                yield return Steps.Talk(g, "GuildClerk");
                Assert.Equal("Guild Choice", g.Get<Choice>("choice").handle);
                yield return g.Press(Keys.Space); // answer 0: the board, with the quests of ranks 0 to 4
                TEA.Shop board = g.Get<TEA.Shop>("shop");
                Assert.Equal((Main.CurrentState.Shop, 2), (Main.currentState, board.sell_type));
                Assert.Equal(new[] { "G. Gardener", "B. Gardener", "Bone Finder", "Bow Seeker I", "Sword Seeker I", "Dagger Expert I", "The Mage I" }, board.quests.Select(q => q.name));

                yield return g.Press(Keys.Space); // G. Gardener: 3 Herb Leaves for 30 gold and a Guild Badge
                // 300 + 30 = 330 gold, 4 − 3 = 1 herb, the badge goes from 0 to 1, and the rank
                // rises to 1.
                Assert.Equal((330, 1, 1, 1), (menu.gold, herb.count, badge.count, menu.guildRank));
                Assert.True(g.quests.Single(q => q.name == "G. Gardener").isDone);
                herb.count = 10;
                yield return g.Press(Keys.Space); // not repeatable
                Assert.Equal((330, 10, 1, 1), (menu.gold, herb.count, badge.count, menu.guildRank));

                // Two rows down skips B. Gardener and lands on Bone Finder.
                yield return Steps.Down(g, 2); // Bone Finder: 5 Herb Leaves for 50 gold, any number of times
                yield return g.Press(Keys.Space);
                yield return g.Press(Keys.Space);
                // Ten herbs pay two rounds of 5: 330 + 50 + 50 = 430 gold and 0 herbs left. The
                // rank goes only from 1 to 2.
                Assert.Equal((430, 0, 2), (menu.gold, herb.count, menu.guildRank)); // the rank rises the first time only
            }
        }
    }
}
