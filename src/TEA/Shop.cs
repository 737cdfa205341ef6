/*
 * Runs an in-game shop screen that trades items, trades equipment or takes guild quest hand-ins,
 * depending on sell_type. The shop keeps only its own stock and a cursor. The player's items,
 * equipment, quests, gold and guild rank live elsewhere and are passed into Update and Draw each
 * frame. Update reads the keyboard and gamepad, moves the cursor, switches between buying and
 * selling, and applies purchases, sales and hand-ins through Buy, Sell, Complete and ResolveItems.
 * Draw renders the page of the list that holds the cursor. The timer throttles input so that a
 * held key repeats at a fixed rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using AdventureRpg;
using DorroTia;

namespace TEA
{
    public class Shop
    {
        public string[] item_handles;
        /// <summary>
        /// Stock for item shops; built only when sell_type is 0.
        /// </summary>
        public List<Item> items;

        public string[] equip_handles;
        /// <summary>
        /// Stock for equipment shops; built only when sell_type is 1.
        /// </summary>
        public List<Weapon> equips;

        public string[] quest_handles;
        /// <summary>
        /// The guild's quest board; only the quest constructor fills it.
        /// </summary>
        public List<Quest> quests;

        public int sell_type;//0=items,1=equips,2=quests

        /// <summary>
        /// Only Y is used: it is the cursor's index into whichever list is shown, from 0 up to that
        /// list's count minus one.
        /// </summary>
        public Vector2 pos;

        /// <summary>
        /// Milliseconds left before input is read again; Update subtracts the frame time and reads
        /// input only once the timer reaches 0.
        /// </summary>
        public int timer;

        public enum GameState
        {
            Buying,
            Selling
        }
        public string sell_sound;
        public string buy_sound;
        /// <summary>
        /// Starts as Buying, the enum's first value; quest shops never leave it.
        /// </summary>
        public GameState current_state;

        /// <summary>
        /// Any type other than 0 or 1 leaves both stock lists null. The starting timer of 300 ms
        /// blocks input for that long after the shop is created.
        /// </summary>
        public Shop(int type, string[] supplies)
        {
            sell_type = type;

            timer = 300;

            if (type == 0)
            {
                items = new List<Item>();
                foreach (string str in supplies)
                {
                    items.Add(new Item(str));
                }
            }
            if (type == 1)
            {
                equips = new List<Weapon>();
                foreach (string str in supplies)
                {
                    equips.Add(new Weapon(str));
                }
            }
            pos = Vector2.Zero;
        }
        /// <summary>
        /// Each supply name becomes a new Quest on this board. It is also added to the player's
        /// main_quests when no quest of that name is there yet, so later name lookups in Update and
        /// Complete find a match. Duplicate names in supplies give duplicate board entries but only
        /// one main entry.
        /// </summary>
        public Shop(ref List<DorroTia.Quest> main_quests, string[] supplies)
        {
            sell_type = 2;

            timer = 300;

            quests = new List<DorroTia.Quest>();
            foreach (string str in supplies)
            {
                quests.Add(new Quest(str));

                bool exists = false;

                foreach (Quest q in main_quests)
                {
                    if (q.name == str)
                    {
                        exists = true;
                    }
                }
                if (!exists)
                    main_quests.Add(new DorroTia.Quest(str));
            }
        }
        public void Update( GameTime gametime, 
            PlayerIndex pIndex,
            Sound sound,
            List<Item> main_items, 
            List<Weapon> main_equips,
            List<DorroTia.Quest> main_quests,
            Item_Handler item_handler,
            QuestHandler quest_handler,
            AdventureRpg.Menu menu)
        {
            KeyboardState keyb = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);

            // The board holds its own Quest objects, so each call first copies isDone from the
            // player's quest of the same name.
            if (this.sell_type == 2)
            {
                foreach (Quest q in quests)
                {
                    foreach (Quest m_q in main_quests)
                    {
                        if (q.name == m_q.name)
                        {
                            q.isDone = m_q.isDone;
                        }
                    }
                }
            }

            // When selling, rows index a list of owned items only (count above 0), filtered the
            // same way Draw filters, so pos.Y means the same row in both. The new list replaces
            // only the parameter; the caller's list reference is unchanged.
            if (this.current_state == GameState.Selling)
            {
                main_items = main_items.FindAll(i1 =>
                {
                    return i1.count > 0;
                });
            }

            //input
            this.timer -= gametime.ElapsedGameTime.Milliseconds;

            // Clamped at zero so the equality test below can pass; for example, 300 minus three
            // 120 ms frames ends at 0 rather than -60.
            if (this.timer <= 0)
            {
                this.timer = 0;
            }

            if (this.timer == 0)
            {
                // Up stops at the top row instead of wrapping.
                if (keyb.IsKeyDown(Keys.Up) || pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > 0.5f)
                {
                    this.pos.Y -= 1;
                    this.timer = 150;

                    if (this.pos.Y < 0)
                    {
                        this.pos.Y = 0;
                    }
                    sound.PlaySfx(AdventureRpg.Main.cursorSound);
                    this.timer = 150;
                }

                // Down wraps to row 0 once it passes the end of the list in view. That list is the
                // shop stock when buying, the player's owned items or equipment when selling, or
                // the quest board.
                if (keyb.IsKeyDown(Keys.Down) || pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -0.5f)
                {
                    this.pos.Y += 1;
                    this.timer = 150;

                    if (sell_type == 0)
                    {
                        if (this.current_state == GameState.Buying && this.pos.Y >= items.Count)
                        {
                            this.pos.Y = 0;
                        }

                        if (this.current_state == GameState.Selling && this.pos.Y >= main_items.Count)
                        {
                            this.pos.Y = 0;
                        }
                    }

                    if (sell_type == 1)
                    {
                        if (this.current_state == GameState.Buying && this.pos.Y >= equips.Count)
                        {
                            this.pos.Y = 0;
                        }

                        if (this.current_state == GameState.Selling && this.pos.Y >= main_equips.Count)
                        {
                            this.pos.Y = 0;
                        }
                    }

                    if (sell_type == 2 && this.pos.Y >= quests.Count)
                    {
                        this.pos.Y = 0;

                    }
                    sound.PlaySfx(AdventureRpg.Main.cursorSound);
                    this.timer = 150;
                }

                // Left and right both just toggle between buying and selling; quest shops ignore
                // them.
                if (keyb.IsKeyDown(Keys.Right) || keyb.IsKeyDown(Keys.Left) || pad.DPad.Right == ButtonState.Pressed || pad.DPad.Left == ButtonState.Pressed || pad.ThumbSticks.Left.X < -0.5f || pad.ThumbSticks.Left.X > 0.5f)
                {

                    if (sell_type == 0 || sell_type == 1)
                    {
                        // done stops the second test from switching straight back in the same call
                        // after the first test has changed the state.
                        bool done = false;


                        if (!done && this.current_state == GameState.Buying)
                        {
                            this.current_state = GameState.Selling;
                            done = true;
                            this.pos.Y = 0;
                        }


                        if (!done && this.current_state == GameState.Selling)
                        {
                            this.current_state = GameState.Buying;
                            done = true;
                            this.pos.Y = 0;
                        }
                        // A longer 250 ms pause than the 150 ms cursor repeat.
                        this.timer = 250;
                        sound.PlaySfx(AdventureRpg.Main.cursorSound);
                    }
                }

                if (keyb.IsKeyDown(Keys.Space) || pad.Buttons.A == ButtonState.Pressed)
                {
                    if (sell_type == 0)
                    {
                        // Buying needs enough gold for the row's buy price: with 50 gold, an item
                        // priced 50 can be bought and one priced 51 cannot.
                        if (this.current_state == GameState.Buying 
                            && this.items[(int)this.pos.Y].price_buy <= menu.gold)
                        {
                            main_items = Buy(items[(int)this.pos.Y].name, (int)this.pos.Y, main_items, item_handler, ref menu.gold);
                            sound.PlaySfx(AdventureRpg.Main.decisionSound);
                            this.timer = 250;
                        }
                        // Selling needs a row that exists in the filtered list, at least one
                        // owned, and an item not marked as a key item.
                        if (this.current_state == GameState.Selling 
                            && main_items.Count > 0
                            && this.pos.Y < main_items.Count
                            &&main_items[(int)this.pos.Y].count > 0
                            && !main_items[(int)this.pos.Y].keyItem)
                        {
                            main_items = Sell("", (int)this.pos.Y, main_items, item_handler, ref menu.gold);
                            sound.PlaySfx(AdventureRpg.Main.decisionSound);
                            this.timer = 250;
                        }
                    }

                    // A hand-in scans the player's items for the one the selected quest asks for.
                    // It goes through only when that count meets numRequired and the quest is
                    // either not yet done or repeatable.
                    if (sell_type == 2)
                    {
                        foreach (Item item_i in main_items)
                        {
                            if (quests[(int)this.pos.Y].itemRequired == item_i.name)
                            {
                                if (quests[(int)this.pos.Y].numRequired <= item_i.count)
                                {
                                    if (!quests[(int)this.pos.Y].isDone || quests[(int)this.pos.Y].repeatable)
                                    {
                                        // Guild rank rises only on a first completion; repeats of
                                        // a repeatable quest pay rewards but leave the rank alone.
                                        if (!quests[(int)this.pos.Y].isDone)
                                        {
                                            menu.guildRank++;
                                        }

                                        // Complete runs before ResolveItems, and both look up the
                                        // selected quest again through pos.Y.
                                        main_quests = Complete(quests[(int)this.pos.Y].name, (int)this.pos.Y, main_quests, menu);
                                        main_items = ResolveItems(quests[(int)this.pos.Y].itemRequired, quests[(int)this.pos.Y], (int)this.pos.Y, main_items, main_equips, item_handler, quests[(int)this.pos.Y].numRequired);

                                        sound.PlaySfx(AdventureRpg.Main.decisionSound);
                                        this.timer = 250;
                                    }
                                }
                            }

                        }
                    }
                }
            }     
        }

        /// <summary>
        /// Draws a full 640 by 480 window and the 11-row page that holds the cursor. page is the
        /// number of complete 11-row blocks before the cursor: pos.Y 0 to 10 is page 0, 11 to 21 is
        /// page 1, and so on up to page 8. Row i is drawn at y = 96 + 32 times its position within
        /// the page. For example, pos.Y 13 gives page 1 with rows 11 to 21, and row 13 at y 160.
        /// </summary>
        public void Draw(SpriteBatch batch, GameTime gametime, AdventureRpg.Font font, AdventureRpg.Menu menu, List<Item> main_items, List<Weapon> main_equips, AdventureRpg.Window window)
        {
            //show buy items + info
            //show sell items + info

            int page = 0;

            Color itemcolor = new Color(100, 100, 100);

            if (this.pos.Y > 10)
            {
                page = 1;
            }
            if (this.pos.Y > 21)
            {
                page = 2;
            }
            if (this.pos.Y > 32)
            {
                page = 3;
            }
            if (this.pos.Y > 43)
            {
                page = 4;
            }
            if (this.pos.Y > 54)
            {
                page = 5;
            }
            if (this.pos.Y > 65)
            {
                page = 6;
            }
            if (this.pos.Y > 76)
            {
                page = 7;
            }
            if (this.pos.Y > 87)
            {
                page = 8;
            }

            int x = 11 * page;

            if (sell_type == 0)
            {
                batch.Draw(window.windowTex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.medium, "Currency: " + menu.gold, new Vector2(416, 48));

                if (this.current_state == GameState.Buying)
                {
                    font.Draw(batch, font.medium, "BUY", new Vector2(64, 32));
                    if (this.pos.Y < this.items.Count)
                    {
                        font.Draw(batch, font.medium, this.items[(int)this.pos.Y].desc ?? "", new Vector2(160, 32));
                    }

                    for (int i = x; i <= x + 10; i++)
                    {
                        if (i < items.Count)
                        {
                            font.Draw(batch, font.medium, this.items[i].name, new Vector2(64, 96 + 32 * (i- 11*page)));
                            // Looks up the player's entry with the same name to show how many are
                            // owned; temp[0] requires the player's list to hold an entry for every
                            // item this shop stocks.
                            List<Item> temp = main_items.FindAll(i1 => { return i1.name == this.items[i].name; });
                            font.Draw(batch, font.medium, "Owned: " + temp[0].count, new Vector2(288, 96 + 32 * (i - 11 * page)));
                            //cost
                            font.Draw(batch, font.medium, "Price: " + this.items[i].price_buy, new Vector2(480, 96 + 32 * (i - 11 * page)));
                        }
                    }
                }
                if (this.current_state == GameState.Selling)
                {
                    // Drops items with count 0 so the listed rows match the indices Update uses
                    // when selling.
                    main_items = main_items.FindAll(i1 =>
                    {
                        return i1.count > 0;
                    });

                    font.Draw(batch, font.medium, "SELL", new Vector2(64, 32));

                    if (main_items.Count > 0 && this.pos.Y < main_items.Count)
                    {
                        font.Draw(batch, font.medium, main_items[(int)this.pos.Y].desc ?? "", new Vector2(160, 32));
                    }
                    main_items = main_items.FindAll(i1 =>
                    {
                        return i1.count > 0;
                    });

                    for (int i = x; i <= x + 10; i++)
                    {
                        if (i < main_items.Count)
                        {
                            font.Draw(batch, font.medium, main_items[i].name, new Vector2(64, 96 + 32 * (i - 11 * page)));
                            List<Item> temp = main_items.FindAll(i1 => { return i1.name == main_items[i].name; });
                            font.Draw(batch, font.medium, "Owned: " + temp[0].count, new Vector2(288, 96 + 32 * (i - 11 * page)));
                            font.Draw(batch, font.medium, "Price: " + main_items[i].price_sell, new Vector2(480, 96 + 32 * (i - 11 * page)));
                        }
                    }
                }
            }
            if (sell_type == 1)
            {
                batch.Draw(window.windowTex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.medium, "Currency: " + menu.gold, new Vector2(416, 48));

                if (this.current_state == GameState.Buying)
                {
                    font.Draw(batch, font.medium, "BUY", new Vector2(32, 32));
                    font.Draw(batch, font.medium, this.equips[(int)this.pos.Y].desc ?? "", new Vector2(96, 32));

                    for (int i = x; i <= x + 10; i++)
                    {
                        if (i < equips.Count)
                        {
                            font.Draw(batch, font.medium, this.equips[i].name, new Vector2(32, 96 + 32 * (i - 11 * page)));
                            List<Weapon> temp = main_equips.FindAll(i1 => { return i1.name == this.equips[i].name; });
                            //cost
                            font.Draw(batch, font.medium, "Price: " + this.equips[i].price_buy, new Vector2(480, 96 + 32 * (i - 11 * page)));
                        }
                    }
                }
                if (this.current_state == GameState.Selling)
                {
                    font.Draw(batch, font.medium, "SELL", new Vector2(32, 32));

                    if (main_equips.Count > 0 && this.pos.Y < main_equips.Count)
                    {
                        font.Draw(batch, font.medium, main_equips[(int)this.pos.Y].desc ?? "", new Vector2(96, 32));
                    }

                    for (int i = x; i <= x + 10; i++)
                    {
                        if (i < main_equips.Count)
                        {
                            font.Draw(batch, font.medium, main_equips[i].name, new Vector2(32, 96 + 32 * (i - 11 * page)));
                            List<Weapon> temp = main_equips.FindAll(i1 => { return i1.name == main_equips[i].name; });
                        }
                    }
                }
            }

            if (sell_type == 2)
            {
                batch.Draw(window.windowTex, new Rectangle(0, 0, 640, 480), Color.White);
                font.Draw(batch, font.medium, "Rank: " + menu.guildRank, new Vector2(512, 432));
                font.Draw(batch, font.medium, this.quests[(int)this.pos.Y].description ?? "", new Vector2(64, 32));
                font.Draw(batch, font.medium, "Quest", new Vector2(64, 64));
                font.Draw(batch, font.medium, "Status", new Vector2(224, 64));
                font.Draw(batch, font.medium, "Obj", new Vector2(320, 64));
                font.Draw(batch, font.medium, "Reward", new Vector2(480, 64));

                for(int i = x; i <= x + 10; i++)
                {
                    if (i < quests.Count)
                    {
                        font.Draw(batch, font.small, this.quests[i].name, new Vector2(64, 96 + 32 * (i - 11 * page)));

                        // Status shows In Prg while a quest is open; a finished quest shows Fin,
                        // drawn gray when it cannot be repeated.
                        if (!this.quests[i].isDone)
                        {
                            font.Draw(batch, font.small, "In Prg", new Vector2(224, 96 + 32 * (i - 11 * page)));
                        }

                        if (quests[i].isDone)
                        {
                            if (quests[i].repeatable)
                            {
                                font.Draw(batch, font.small, "Fin", new Vector2(224, 96 + 32 * (i - 11 * page)));
                            }
                            else
                            {
                                font.DrawGray(batch, font.small, "Fin", new Vector2(224, 96 + 32 * (i - 11 * page)));
                            }
                        }

                        font.Draw(batch, font.small, this.quests[i].itemRequired + "x" + this.quests[i].numRequired, new Vector2(320, 96 + 32 * (i - 11 * page)));

                        // The reward column shows the first non-empty choice: reward item with its
                        // quantity, then reward equipment, or else the gold reward followed by G.
                        if (this.quests[i].rewardItem != null && this.quests[i].rewardItem != "")
                        {
                            font.Draw(batch, font.small, this.quests[i].rewardItem + "x" + this.quests[i].rewardQuantity, new Vector2(480, 96 + 32 * (i - 11 * page)));
                        }
                        else if (this.quests[i].rewardEquip != null && this.quests[i].rewardEquip != "")
                        {
                            font.Draw(batch, font.small, this.quests[i].rewardEquip ?? "", new Vector2(480, 96 + 32 * (i - 11 * page)));
                        }
                        else
                        {
                            font.Draw(batch, font.small, this.quests[i].rewardGold +" G.", new Vector2(480, 96 + 32 * (i - 11 * page)));
                        }
                    }
                }
            }
            // The cursor uses the same paging: its y is 80 + 32 times the row's position within
            // its page. pos.Y 13 puts it at 80 + 64 = 144, which is 16 pixels above that row's
            // text at 160.
            window.DrawCursor(batch, new Rectangle(30, (int)(80 + 32 * this.pos.Y - 32*11 * (int)(this.pos.Y/11)), 32,32));
        }

        /// <summary>
        /// Adds one of the named item through the item handler and charges the stock price at index
        /// x; the caller checks gold first.
        /// </summary>
        public List<Item> Buy( string item_name, int x, List<Item> main_items, Item_Handler handler, ref int gold)
        {
            handler.Add(item_name, 1, main_items);
            gold -= this.items[x].price_buy;

            return main_items;
        }
        /// <summary>
        /// Ignores item_name and works on row x of the list it receives, removing one and crediting
        /// that item's sell price.
        /// </summary>
        public List<Item> Sell( string item_name, int x, List<Item> main_items, Item_Handler handler, ref int gold)
        {
            main_items[x].count--;
            gold += main_items[x].price_sell;

            return main_items;
        }
        /// <summary>
        /// The equipment overloads change only gold and return the list as given.
        /// </summary>
        public List<Weapon> Buy(string item_name, int x, List<Weapon> main_items, ref int gold)
        {
            gold -= this.equips[x].price_buy;

            return main_items;
        }
        public List<Weapon> Sell(string item_name, int x, List<Weapon> main_items, ref int gold)
        {
            gold += main_items[x].price_sell;

            return main_items;
        }

        /// <summary>
        /// Marks each main quest with this name that is open or repeatable as done, and pays its
        /// rewardGold into menu.gold; x is not used.
        /// </summary>
        public List<Quest> Complete(string quest_name, int x, List<Quest> main_quests, AdventureRpg.Menu menu)
        {
            foreach (Quest q in main_quests)
            {
                if (q.name == quest_name && (!q.isDone || q.repeatable))
                {
                    q.isDone = true;
                    menu.gold += q.rewardGold;
                }
            }

            return main_quests;
        }

        //function for taking away items in a quest also giving equipment/items
        public List<Item> ResolveItems(string item_name, Quest quest, int x, List<Item> main_items, List<Weapon> main_equips, Item_Handler item_handler, int take_away)
        {
            foreach (Item i in main_items)
            {
                if (i.name == item_name)
                {
                    i.count -= take_away;
                }
            }

            if (quest.rewardEquip != "")
            {
                main_equips.Add(new Weapon(quest.rewardEquip));
            }

            if (quest.rewardItem != "")
            {
                item_handler.Add(quest.rewardItem, quest.rewardQuantity, main_items);
            }

            return main_items;
        }
    }
}
