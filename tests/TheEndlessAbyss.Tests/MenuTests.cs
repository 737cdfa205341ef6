using System.Collections;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>The menu (M): Items, Gear, Magicks, Journal (see SaveLoadTests), Return, ExitGame.</summary>
    public class MenuTests
    {
        /// <summary>
        /// One usable item is slotted, a key item is refused, two slots swap, Left Ctrl uses the
        /// first slot, and Enter on an empty list does nothing.
        /// </summary>
        [Fact]
        public void Items_puts_a_usable_item_in_the_quick_slot_and_Left_Ctrl_uses_it_and_an_empty_list_takes_Enter()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                Menu menu = g.Get<Menu>("menu");
                Item herb = g.items[0];
                // A count of 1 puts the badge in the Items list, on the third row after g.items[0]
                // and g.items[1].
                g.items[2].count = 1; // Guild Badge
                yield return g.Press(Keys.M);
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter); // Items
                Assert.Equal(Menu.CurrentState.Item, menu.currentState);
                yield return Steps.Down(g, 2);
                yield return g.Press(Keys.Enter); // the Guild Badge, a key item: not taken into the quick slot
                // Layer 0 means Enter on a key item opened no slot choice.
                Assert.Equal(0, menu.layer);

                yield return g.Press(Keys.Enter); // the cursor is back on Herb Leaf
                // The Enter above took Herb Leaf; with maxItems still 1, this one puts it in the
                // only slot.
                yield return g.Press(Keys.Enter);
                Assert.Equal(new[] { herb }, player.items);
                Item ginseng = g.items[1];
                player.maxItems = 2; // a second slot, as level 5 gives
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter);
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter); // Ginseng Leaf into the second slot
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter);
                yield return g.Press(Keys.Up);
                yield return g.Press(Keys.Enter); // and into the first: the two trade places
                Assert.Equal(new[] { ginseng, herb }, player.items);
                yield return g.Press(Keys.Enter);
                yield return g.Press(Keys.Enter); // Herb Leaf back into the first
                Assert.Equal(new[] { herb, ginseng }, player.items);

                // Escape puts the hub cursor back on row 0, so the Down counts here and below are
                // rows from the top: Items 1, Gear 2, Magicks 3, Config 4, Journal 5, Return 6,
                // ExitGame 7.
                yield return g.Press(Keys.Escape);
                yield return Steps.Down(g, 6);
                yield return g.Press(Keys.Enter); // Return
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);

                // Three below full, so one use brings hp back to buffedHp, and herb.count falling
                // from 4 to 3 shows only one leaf was used.
                player.hp = player.buffedHp - 3;
                // A one-frame hold is a single press, so only one item is used.
                yield return g.Hold(Keys.LeftControl, 1);
                Assert.Equal((player.buffedHp, 3), (player.hp, herb.count));

                g.items.ForEach(i => i.count = 0); // every item used up
                yield return g.Press(Keys.M);
                yield return Steps.Down(g, 1);
                yield return g.Press(Keys.Enter); // Items: an empty list
                // With no entries, Enter must not open the slot layer: the state stays Item and
                // the layer stays 0.
                yield return g.Press(Keys.Enter);
                Assert.Equal((Menu.CurrentState.Item, 0), (menu.currentState, menu.layer));
            }
        }

        [Fact]
        public void Gear_equips_a_weapon_Magicks_opens_only_with_one_and_ExitGame_quits()
        {
            // The script ends on ExitGame, so the runner is told to expect the game to quit.
            GameRunner.Run(Script, gameQuits: true);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                Menu menu = g.Get<Menu>("menu");
                yield return g.Press(Keys.M);
                yield return Steps.Down(g, 2);
                yield return g.Press(Keys.Enter); // Gear
                yield return Steps.Down(g, 1); // Short Bow
                yield return g.Press(Keys.Enter);
                yield return g.Press(Keys.Enter); // into the first slot
                // The slot holds the same Weapon object as g.weapons, not a copy.
                Assert.Same(g.weapons[1], player.weapons[0]);

                yield return g.Press(Keys.Escape);
                yield return Steps.Down(g, 3);
                yield return g.Press(Keys.Enter); // Magicks, with none known: not opened
                Assert.Equal(Menu.CurrentState.Hub, menu.currentState);

                yield return g.Press(Keys.Escape); // back to exploring
                g.magicks.Add(new Magick("Fire Ball"));
                yield return g.Press(Keys.M);
                yield return Steps.Down(g, 3);
                yield return g.Press(Keys.Enter);
                Assert.Equal(Menu.CurrentState.Magick, menu.currentState);

                yield return g.Press(Keys.Escape);
                yield return Steps.Down(g, 4);
                yield return g.Press(Keys.Enter); // Config, on the hub's row 4
                // Screen Pos is four rows above the row the Config cursor opens on.
                for (int i = 0; i < 4; i++)
                {
                    yield return g.Press(Keys.Up, 10);
                }
                yield return g.Press(Keys.Enter); // Screen Pos
                Main.screenSize = new Rectangle(320, 0, 608, 448); // at its top and right limits
                yield return g.Press(Keys.Up, 10);
                yield return g.Press(Keys.Right, 10);
                // Up and Right at the limits leave every field of the rectangle as it was.
                Assert.Equal(new Rectangle(320, 0, 608, 448), Main.screenSize);
                yield return g.Press(Keys.Escape);
                yield return g.Press(Keys.Escape);
                yield return Steps.Down(g, 7);
                yield return g.Press(Keys.Enter); // ExitGame
            }
        }
    }
}
