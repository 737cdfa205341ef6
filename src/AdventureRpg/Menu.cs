/*
 * Runs an in-game menu: Update reads the keyboard and gamepad and moves a cursor kept per layer in
 * pos. It also switches sub-screens through currentState and applies choices by writing into the
 * player's item, weapon and magick slots, into Main.screenSize or into a save slot. Draw then
 * renders whichever screen currentState names, reading the same pos, layer and filtered lists, so
 * the two must index lists the same way. Input is rate-limited by timer, which counts down in
 * milliseconds and must reach zero before any key is read again. UpdateTimer separately
 * accumulates play time that the hub and save screens format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

using DorroTia;
using TEA;

namespace AdventureRpg
{
    public class Menu
    {
        /// <summary>
        /// Cursor position per layer: Y is the selected row and X a column. Draw turns these into
        /// pixel positions, so they only ever hold whole numbers even though they are stored as
        /// floats.
        /// </summary>
        public Vector2[] pos;

        /// <summary>
        /// Which cursor in pos is live: 0 while browsing a screen's main list, 1 after confirming
        /// an entry. On layer 1 the arrows move through the player's slots or, in Config, edit the
        /// screen rectangle. The shown code only ever sets it to 0 or 1.
        /// </summary>
        public int layer;
        /// <summary>
        /// Milliseconds left before input is read again; Update decrements it and clamps it at
        /// zero.
        /// </summary>
        public int timer;
        /// <summary>
        /// Delays set after a confirm or cancel (clickTime, 300 ms) and after a cursor move
        /// (moveTime, 120 ms), so holding a direction repeats roughly eight times a second.
        /// </summary>
        public int clickTime = 300;
        public int moveTime = 120;

        /// <summary>
        /// Play-time counters, all in milliseconds despite their names. UpdateTimer adds each
        /// call's elapsed time to all three and wraps secondsPlayed at a minute and minutesPlayed
        /// at an hour, and Draw divides them into whole hours, minutes and seconds.
        /// </summary>
        public int hoursPlayed = 0;
        public int minutesPlayed = 0;
        public int secondsPlayed = 0;
        public int gold = 0;
        /// <summary>
        /// Shown on the hub only when above zero.
        /// </summary>
        public int guildRank;
        /// <summary>
        /// Set when reading or writing save files throws. The Save screen shows "Save failed" while
        /// it is true; it is cleared on entering the Save screen and after a successful save.
        /// </summary>
        public bool saveFailed;

        /// <summary>
        /// The screen shown; left unassigned it holds the enum's first value, Hub, so a new menu
        /// opens on the hub.
        /// </summary>
        public Menu.CurrentState currentState;

        /// <summary>
        /// Starts with every layer's cursor at the origin and no input delay, so the first key
        /// press is handled at once.
        /// </summary>
        public Menu()
        {
            pos = new Vector2[4];
            layer = 0;
            timer = 0;
            gold = 0;
        }

        /// <summary>
        /// Handles one frame of menu input. The timer gates everything except item animation and
        /// the window cursor, so at most one action happens per delay. Directions move pos[layer]
        /// and clamp it per screen, cancel steps back a layer or to the hub, and confirm acts on
        /// the current screen and usually resets the cursor. The player's item and magick lists are
        /// edited in place.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Window window, Player player, List<Item> items, List<Magick> magicks, List<Quest> quests, List<Location> locations, List<Weapon> weapons, System system, ref StorageContainer container, StorageDeviceManager deviceManager, Map map, Sound sound, int[] eventHandles)
        {
            // Both devices are polled on every call and keys have no edge detection, so a held key
            // acts again each time the timer expires.
            KeyboardState kbState = Keyboard.GetState();
            GamePadState gpState = GamePad.GetState(pIndex);

            // ElapsedGameTime.Milliseconds is the millisecond component (0 to 999) of the elapsed
            // time, which for frames shorter than a second is the whole frame.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }

            // Item animations advance only while the Item screen is open, both for the list and
            // for the player's slots.
            if (currentState == Menu.CurrentState.Item)
            {
                // Only entries with a positive count are kept; Draw applies the same filter, so
                // pos[0].Y names the same entry in both. Reassigning the parameter changes only
                // this method's local list.
                items = items.FindAll(delegate(Item i1) { return i1.count > 0; });
                foreach (Item item in items)
                {
                    item.Update(gametime);
                }

                foreach (Item item in player.items)
                {
                    item.Update(gametime);
                }
            }

            //changes the menu position
            if (timer == 0)
            {
                // Up, or the left stick pushed past half its range upward; Y is then clamped at
                // row 0.
                if (kbState.IsKeyDown(Keys.Up) || gpState.ThumbSticks.Left.Y > 0.5f)
                {
                    pos[layer].Y -= 1;
                    if (pos[layer].Y < 0)
                    {
                        pos[layer].Y = 0;
                    }

                    // In Config edit mode the row chosen on layer 0 (pos[0].Y) picks what the
                    // stick edits: row 0 moves the screen origin, row 1 resizes it. Up lowers Y
                    // down to 0 or Height down to 240, one pixel per repeat.
                    if (currentState == Menu.CurrentState.Config && layer == 1)
                    {
                        if (pos[0].Y == 0 && Main.screenSize.Y > 0)
                        {
                            Main.screenSize.Y -= 1;
                        }

                        if (pos[0].Y == 1 && Main.screenSize.Height > 240)
                        {
                            Main.screenSize.Height -= 1;
                        }
                    }
                    // Every move plays the cursor sound and arms moveTime, even when clamping left
                    // the cursor where it was.
                    sound.PlaySfx(Main.cursorSound);
                    timer = moveTime;
                }
                if (kbState.IsKeyDown(Keys.Down) || gpState.ThumbSticks.Left.Y < -0.5f)
                {
                    // Down has no shared upper bound; each screen below clamps against its own
                    // list length, and Status, which reads no cursor, leaves Y unclamped.
                    pos[layer].Y += 1;
					// The hub has eight rows, 0 to 7, matching the eight labels Draw lists.
					if (currentState == Menu.CurrentState.Hub && pos[layer].Y > 7)
                    {
                        pos[layer].Y = 7;
                    }

                    if (currentState == Menu.CurrentState.Item)
                    {
                        // The list cursor stops at the last entry of the filtered item list.
                        if (layer == 0 && pos[layer].Y > items.Count - 1)
                        {
                            pos[layer].Y = items.Count - 1;
                        }

                        // The slot cursor range depends on whether a slot is free: when full it
                        // stops on the last slot, otherwise it may go one past, to a row that
                        // means append. Example with maxItems 4 and two carried items: rows 0 and
                        // 1 replace, row 2 appends, and Y stops at 2.
                        if (layer == 1)
                        {
                            if (player.items.Count == player.maxItems && pos[layer].Y > player.items.Count - 1)
                            {
                                pos[layer].Y = player.items.Count - 1;
                            }

                            if (player.items.Count < player.maxItems && pos[layer].Y > player.items.Count)
                            {
                                pos[layer].Y = player.items.Count;
                            }
                        }
                    }

                    // The weapon list stops at its last entry, and the slot cursor has two rows,
                    // primary and secondary.
                    if (currentState == Menu.CurrentState.Equipment)
                    {
                        if (layer == 0 && pos[layer].Y > weapons.Count - 1)
                        {
                            pos[layer].Y = weapons.Count - 1;
                        }

                        if (layer == 1 && pos[layer].Y > 1)
                        {
                            pos[layer].Y = 1;
                        }
                    }

                    // Same range rule as items, checked against player.magicks and maxMagicks.
                    if (currentState == Menu.CurrentState.Magick)
                    {
                        if (layer == 0 && pos[layer].Y > magicks.Count - 1)
                        {
                            pos[layer].Y = magicks.Count - 1;
                        }

                        if (layer == 1)
                        {
                            if (player.magicks.Count == player.maxMagicks && pos[layer].Y > player.magicks.Count - 1)
                            {
                                pos[layer].Y = player.magicks.Count - 1;
                            }

                            if (player.magicks.Count < player.maxMagicks && pos[layer].Y > player.magicks.Count)
                            {
                                pos[layer].Y = player.magicks.Count;
                            }
                        }
                    }

                    // Config's layer 0 has three pages: screen position, screen size and the
                    // controls sheet.
                    if (currentState == Menu.CurrentState.Config)
                    {
                        if (layer == 0 && pos[0].Y > 2)
                        {
                            pos[0].Y = 2;
                        }

                        // Down raises screenSize.Y up to 240 on the position page or Height up to
                        // 480 on the size page, one pixel per repeat.
                        if (layer == 1)
                        {
                            if (pos[0].Y == 0 && Main.screenSize.Y < 240)
                            {
                                Main.screenSize.Y += 1;
                            }

                            if (pos[0].Y == 1 && Main.screenSize.Height < 480)
                            {
                                Main.screenSize.Height += 1;
                            }
                        }
                    }

                    // The Save screen offers rows 0 to 6.
                    if (currentState == Menu.CurrentState.Save && pos[0].Y > 6)
                    {
                        pos[0].Y = 6;
                    }
                    sound.PlaySfx(Main.cursorSound);
                    timer = moveTime;
                }
                // X never goes below 0.
                if (kbState.IsKeyDown(Keys.Left) || gpState.ThumbSticks.Left.X < -0.5f)
                {
                    pos[layer].X -= 1;
                    if (pos[layer].X < 0)
                    {
                        pos[layer].X = 0;
                    }

                    // In Config edit mode, Left lowers screenSize.X down to 0 on the position
                    // page, or Width down to 320 on the size page.
                    if (currentState == Menu.CurrentState.Config && layer == 1)
                    {
                        if (pos[0].Y == 0 && Main.screenSize.X > 0)
                        {
                            Main.screenSize.X -= 1;
                        }

                        if (pos[0].Y == 1 && Main.screenSize.Width > 320)
                        {
                            Main.screenSize.Width -= 1;
                        }
                    }

                    // On the Save screen, Left also pulls the row back to the last existing entry
                    // in saveFiles.
                    if (currentState == Menu.CurrentState.Save && pos[layer].Y > system.saveFiles.Count - 1)
                    {
                        pos[layer].Y = system.saveFiles.Count - 1;
                    }
                    sound.PlaySfx(Main.cursorSound);
                    timer = moveTime;
                }
                // Right has no general bound on X; Hub and Config layer 0 pin it to 0, and Draw
                // reads no X on any screen.
                if (kbState.IsKeyDown(Keys.Right) || gpState.ThumbSticks.Left.X > 0.5f)
                {
                    pos[layer].X += 1;
                    if (currentState == Menu.CurrentState.Hub && pos[layer].X > 0)
                    {
                        pos[layer].X = 0;
                    }

                    if (currentState == Menu.CurrentState.Config)
                    {
                        if (layer == 0 && pos[0].X > 0)
                        {
                            pos[0].X = 0;
                        }

                        // Right raises screenSize.X up to 320 or Width up to 640. With the other
                        // directions this keeps the origin within 0–320 by 0–240 and the size
                        // within 320–640 by 240–480.
                        if (layer == 1)
                        {
                            if (pos[0].Y == 0 && Main.screenSize.X < 320)
                            {
                                Main.screenSize.X += 1;
                            }

                            if (pos[0].Y == 1 && Main.screenSize.Width < 640)
                            {
                                Main.screenSize.Width += 1;
                            }
                        }
                    }
                    sound.PlaySfx(Main.cursorSound);
                    timer = moveTime;
                }

                // Cancel: at layer 0 outside the hub it returns to the hub, and at layer 1 it
                // steps back to layer 0. The cursor of the layer now in use is then reset, so
                // backing out of slot selection also puts the list cursor back on row 0.
                if (kbState.IsKeyDown(Keys.Escape) || gpState.IsButtonDown(Buttons.B))
                {
                    if (layer == 0 && currentState != Menu.CurrentState.Hub)
                    {
                        currentState = Menu.CurrentState.Hub;
                       
                    }
                    if (layer > 0)
                    {
                        layer--;
                    }

                    pos[layer] = new Vector2(0, 0);
                    timer = clickTime;
                    sound.PlaySfx(Main.decisionSound);
                }

                // Confirm. The Hub block sets timer, and every later block requires timer == 0, so
                // a press that opens a sub-screen is not also applied inside it on the same frame.
                if (kbState.IsKeyDown(Keys.Enter) || gpState.IsButtonDown(Buttons.A) )
                {
                    // Hub rows map to screens by index: 0 Status, 1 Item, 2 Equipment, 3 Magick, 4
                    // Config, 5 Save. Rows 6 and 7 change no state here.
                    if (currentState == Menu.CurrentState.Hub)
                    {
                        if (pos[layer].Y == 0) { currentState = Menu.CurrentState.Status; }
                        if (pos[layer].Y == 1) { currentState = Menu.CurrentState.Item; }
                        if (pos[layer].Y == 2) { currentState = Menu.CurrentState.Equipment; }
                        // Magick opens only when the magick list is non-empty; Draw shows "????"
                        // in that row otherwise.
                        if (pos[layer].Y == 3 && magicks.Count > 0) { currentState = Menu.CurrentState.Magick; }
                        if (pos[layer].Y == 4) { currentState = Menu.CurrentState.Config; }
                        // Entering Save rereads the save file list first; if that throws, the
                        // screen still opens, with saveFailed set.
                        if (pos[layer].Y == 5)
                        {
                            currentState = Menu.CurrentState.Save;
                            saveFailed = false;
                            try
                            {
                                system.LoadSaveFiles(ref container, deviceManager);
                            }
                            catch
                            {
                                saveFailed = true;
                            }

                        }
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    // Status has no actions; confirming only plays the sound and restarts the
                    // delay.
                    if (currentState == Menu.CurrentState.Status && timer == 0)
                    {
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    if (currentState == Menu.CurrentState.Item && timer == 0)
                    {
                        // The first press on layer 0 moves to slot selection, unless the list is
                        // empty or the item is marked unUsable. Setting timer here makes the layer
                        // 1 test below false, so the slot is chosen by a second press.
                        if (layer == 0 && timer == 0 && items.Count > 0 && items[(int)pos[0].Y].unUsable == false)
                        {
                            layer = 1;
                            timer = clickTime;
                        }
                        if (layer == 1 && timer == 0)
                        {
                            // Choosing an existing slot: if the item already sits in a slot, the
                            // two slots swap, otherwise the chosen slot is overwritten. Example:
                            // slots [Potion, Ether], placing Ether into slot 0 finds it at index
                            // 1, writes Potion there and Ether at 0, giving [Ether, Potion].
                            if (pos[layer].Y < player.items.Count)
                            {
                                bool exists = false;
                                for (int i = 0; i < player.items.Count; i++)
                                {
                                    if (player.items[i] == items[(int)pos[0].Y])
                                    {
                                        player.items[i] = player.items[(int)pos[1].Y];
                                        player.items[(int)pos[1].Y] = items[(int)pos[0].Y];
                                        exists = true;
                                    }
                                }
                                if (!exists)
                                {
                                    player.items[(int)pos[1].Y] = items[(int)pos[0].Y];
                                }                               
                            }

                            // Choosing the append row while room is left: an existing copy is
                            // removed first and the item is then added at the end, so it moves
                            // rather than being added again. Example: [Potion, Ether] with
                            // maxItems 4, placing Potion on row 2 gives [Ether], then [Ether,
                            // Potion].
                            if (pos[layer].Y >= player.items.Count && player.items.Count < player.maxItems)
                            {
                                for (int i = 0; i < player.items.Count; i++)
                                {
                                    if (player.items[i] == items[(int)pos[0].Y])
                                    {
                                        player.items.Remove(player.items[i]);
                                    }
                                }
                                player.items.Add(items[(int)pos[0].Y]);
                            }
                            // Either way the screen returns to list browsing.
                            layer = 0;
                            timer = clickTime;
                        }
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    // Equipment follows the same two-press pattern; the second press writes the
                    // chosen weapon straight into slot 0 or 1 without looking at the other slot,
                    // so one weapon can fill both.
                    if (currentState == Menu.CurrentState.Equipment && timer == 0)
                    {
                        if (layer == 0 && timer == 0)
                        {
                            layer = 1;
                            timer = clickTime;
                        }
                        if (layer == 1 && timer == 0)
                        {
                            if (pos[1].Y == 0)
                            {
                                player.weapons[0] = weapons[(int)pos[0].Y];
                            }

                            if (pos[1].Y == 1)
                            {
                                player.weapons[1] = weapons[(int)pos[0].Y];
                            }

                            layer = 0;
                            timer = clickTime;
                        }
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    // Magick uses the same two-press pattern and the same swap-or-overwrite and
                    // remove-then-append rules as items, against player.magicks and maxMagicks,
                    // but with no unUsable test on the first press.
                    if (currentState == Menu.CurrentState.Magick && timer == 0)
                    {
                        if (layer == 0 && timer == 0)
                        {
                            layer = 1;
                            timer = clickTime;
                        }
                        if (layer == 1 && timer == 0)
                        {
                            if (pos[layer].Y < player.magicks.Count)
                            {
                                bool exists = false;
                                for (int i = 0; i < player.magicks.Count; i++)
                                {
                                    if (player.magicks[i] == magicks[(int)pos[0].Y])
                                    {
                                        player.magicks[i] = player.magicks[(int)pos[1].Y];
                                        player.magicks[(int)pos[1].Y] = magicks[(int)pos[0].Y];
                                        exists = true;
                                    }
                                }
                                if (!exists)
                                {
                                    player.magicks[(int)pos[1].Y] = magicks[(int)pos[0].Y];
                                }
                            }

                            if (pos[layer].Y >= player.magicks.Count && player.magicks.Count < player.maxMagicks)
                            {
                                for (int i = 0; i < player.magicks.Count; i++)
                                {
                                    if (player.magicks[i] == magicks[(int)pos[0].Y])
                                    {
                                        player.magicks.Remove(player.magicks[i]);
                                    }
                                }
                                player.magicks.Add(magicks[(int)pos[0].Y]);
                            }
                            layer = 0;
                            timer = clickTime;
                        }
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    // Confirm toggles Config between browsing pages (layer 0) and editing with the
                    // stick (layer 1). The timer set when entering layer 1 keeps the second test
                    // from toggling straight back on the same press.
                    if (currentState == Menu.CurrentState.Config && timer == 0)
                    {
                        if (layer == 0 && timer == 0)
                        {
                            layer = 1;
                            timer = clickTime;
                        }
                        if (layer == 1 && timer == 0)
                        {
                            layer = 0;
                            timer = clickTime;
                        }
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    // Save writes map NPC data, then the game into slot pos[layer].Y, then rereads
                    // the slot list so Draw shows the new entry. Any exception from these three
                    // calls sets saveFailed instead of leaving Update.
                    if (currentState == Menu.CurrentState.Save && timer == 0)
                    {
                        try
                        {
                            system.SaveMapNpcData(map, ref container, deviceManager);
                            system.SaveGame((int)pos[layer].Y, map, player, items, weapons, magicks, quests, locations, this, ref container, deviceManager, sound, eventHandles);
                            system.LoadSaveFiles(ref container, deviceManager);
                            saveFailed = false;
                        }
                        catch
                        {
                            saveFailed = true;
                        }
                        sound.PlaySfx(Main.decisionSound);
                        timer = clickTime;
                    }

                    {
                        // Afterwards the current layer's cursor returns to the origin, except on
                        // hub rows 6 and 7, which keep their position. Because layer has already
                        // changed above, this puts slot selection at row 0 after the first press
                        // and the list back at row 0 after the second; opening a sub-screen from
                        // the hub likewise starts it at row 0.
                        if((currentState == Menu.CurrentState.Hub && pos[layer].Y != 6 && currentState == Menu.CurrentState.Hub &&
                             pos[layer].Y != 7) || currentState != Menu.CurrentState.Hub )
                        {
                            pos[layer] = new Vector2(0, 0);
                            sound.PlaySfx(Main.decisionSound);
                            timer = clickTime;
                        }
                    }
                }
            }
            // The window cursor animates on every call, regardless of the input delay.
            window.UpdateCursor(gametime);
        }

        /// <summary>
        /// Draws the menu over a full 640 by 480 window background, then only the block for
        /// currentState. Lists use fixed pixel steps: 32 px per row on the left and 64 px per slot
        /// on the right, with the cursor 32 px left of its row.
        /// </summary>
        public void Draw(SpriteBatch batch, Window window, Font font, Player player, List<Item> items, List<Magick> magicks, List<Weapon> weapons, System system)
        {
            batch.Draw(window.windowTex, new Rectangle(0, 0, 640, 480), new Color(255, 255, 255, 255));

            if (currentState == Menu.CurrentState.Hub)
            {
                font.Draw(batch, font.large, "Self", new Vector2(64, 32));
                font.Draw(batch, font.large, "Items", new Vector2(64, 64));
                font.Draw(batch, font.large, "Gear",  new Vector2(64, 96));
                if (magicks.Count > 0)
                {
                    font.Draw(batch, font.large, "Magicks", new Vector2(64, 128));
                }
                else
                {
                    font.Draw(batch, font.large, "????", new Vector2(64,128));
                }
                font.Draw(batch, font.large, "Config", new Vector2(64, 160));
                font.Draw(batch, font.large, "Journal", new Vector2(64, 192));
                font.Draw(batch, font.large, "Return", new Vector2(64, 224));
                font.Draw(batch, font.large, "ExitGame", new Vector2(64, 256));

                // Formats the millisecond counters: hours from the running total, minutes within
                // the hour and seconds within the minute, unpadded. Example: after 3,725,000 ms
                // the counters hold about 3,725,000, 125,000 and 5,000, shown as 1:2:5.
                font.Draw(batch, font.medium, "Game Time, " + (hoursPlayed / 3600000) + ":" + (minutesPlayed / 60000) + ":" + (secondsPlayed / 1000), new Vector2(96, 352));
                font.Draw(batch, font.medium, "Gold, " +gold, new Vector2(96, 384));
                if (guildRank > 0)
                {
                    font.Draw(batch, font.medium, "GuildRank, " + guildRank, new Vector2(96, 416));
                }
                // The cursor sits one column left of the labels and 16 px above each text row, at
                // 16 + 32 × row.
                window.DrawCursor(batch, new Rectangle(32, 16 + (32 * (int)pos[layer].Y), 32, 32));
            }

            if (currentState == Menu.CurrentState.Status)
            {
                font.Draw(batch, font.large, "Self: " + player.name, new Vector2(64, 32));
                font.Draw(batch, font.medium, "Health: "+player.hp + " / "+ player.buffedHp, new Vector2(64, 96));
                font.Draw(batch, font.medium, "Soul: "+player.mp +" / " + player.buffedMp, new Vector2(64, 128));
                // Weapon lines are skipped for empty slots.
                if (player.weapons[0] != null)
                {
                    font.Draw(batch, font.medium, "Primary: " + player.weapons[0].name, new Vector2(64, 192));
                }
                if (player.weapons[1] != null)
                {
                    font.Draw(batch, font.medium, "Secondary: " + player.weapons[1].name, new Vector2(64, 224));
                }

                font.Draw(batch, font.medium, "Level: "+ player.level, new Vector2(64, 288));
                font.Draw(batch, font.medium, "Experience: " + player.xp + " / " +player.neededXp, new Vector2(64, 320));
            }

            if (currentState == Menu.CurrentState.Item)
            {
                // Same filter as Update, so row indices agree between the two.
                items = items.FindAll(delegate(Item i1) { return i1.count > 0; });

                int i = 0;
                int factor = 0;
                // Pages of 11 rows: factor is the page holding pos[0].Y (rows 0–10 page 0, 11–21
                // page 1, 22–32 page 2, 33 and up page 3), and j is that page's first index.
                // Example: row 14 gives factor 1 and j = 11, so entries 11 to 21 are drawn and the
                // cursor lands at y = 80 + 32 × 3 = 176.
                if (pos[0].Y > 10)
                {
                    factor = 1;
                }
                if (pos[0].Y > 21)
                {
                    factor = 2;
                }
                if (pos[0].Y > 32)
                {
                    factor = 3;
                }
                int j = 11 * factor;

                for (i = j; i <= j + 10; i++)
                {
                    if (i < items.Count && items[i].count > 0)
                    { 
                        // The selected entry's description goes at the top; it is drawn once per
                        // visible entry, always at the same place.
                        font.Draw(batch, font.large, items[(int)pos[0].Y].desc ?? "", new Vector2(64, 32));
                        // Each visible entry sits at y = 96 + 32 × (i − j). The last term
                        // subtracts 384 for every 11 rows of pos[1].Y and is zero while pos[1].Y
                        // is below 11.
                        batch.Draw(items[i].tex, new Vector2(64, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)), items[i].animation.result, Color.White);
                        font.Draw(batch, font.medium, items[i].name ?? "", new Vector2(96, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)));
                        font.Draw(batch, font.medium, "Quan: " + items[i].count, new Vector2(256, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)));
                    }
                }
                window.DrawCursor(batch, new Rectangle(32, 80 + (32 * ((int)pos[0].Y - 11 * factor)) - 384 * (int)(pos[1].Y / 11), 32, 32));

                int k = 0;
                // The player's slots fill the right column, icon beside two text lines, so each
                // slot takes 64 px.
                foreach (Item item in player.items)
                {
                    batch.Draw(item.tex, new Vector2(384, 96 + 64 * k), item.animation.result, Color.White);
                    font.Draw(batch, font.medium, item.name ?? "", new Vector2(416, 96 + 64 * k));
                    font.Draw(batch, font.medium, "Quan: " + item.count, new Vector2(416, 128 + 64 * k));
                   
                    k++;
                }
                // The slot cursor for row Y sits at 80 + 64 × Y, so the append row lands just
                // below the last carried item.
                if (layer == 1)
                {
                    window.DrawCursor(batch, new Rectangle(352, 80 + 64 * (int)pos[1].Y, 32, 32));
                }
            }

            // Gear uses the same 11-row paging and cursor placement as Items, adding a melee or
            // ranged tag to each weapon.
            if (currentState == Menu.CurrentState.Equipment)
            {
                int i = 0;
                int factor = 0;
                if (pos[0].Y > 10)
                {
                    factor = 1;
                }
                if (pos[0].Y > 21)
                {
                    factor = 2;
                }
                if (pos[0].Y > 32)
                {
                    factor = 3;
                }
                int j = 11 * factor;

                for (i = j; i <= j + 10; i++)
                {
                    if (i < weapons.Count)
                    {

                        font.Draw(batch, font.large, weapons[(int)pos[0].Y].desc ?? "", new Vector2(64, 32));
                        font.Draw(batch, font.medium, weapons[i].name ?? "", new Vector2(64, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)));
                        if (weapons[i].isRanged)
                        {
                            font.Draw(batch, font.medium, "Ranged", new Vector2(288, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)));
                        }
                        if (!weapons[i].isRanged)
                        {
                            font.Draw(batch, font.medium, "Melee", new Vector2(288, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)));
                        }
                    }
                }
                window.DrawCursor(batch, new Rectangle(32, 80 + (32 * ((int)pos[0].Y - 11 * factor)) - 384 * (int)(pos[1].Y / 11), 32, 32));

                // The right column shows the two equipped weapons, slot 0 then slot 1, each with
                // its type on the line below.
                int k = 0;
                {
                    font.Draw(batch, font.medium, player.weapons[0].name ?? "", new Vector2(384, 96 + 64 * k));
                    if (player.weapons[0].isRanged)
                    {
                        font.Draw(batch, font.medium, "Ranged", new Vector2(384, 128 + 64 * k));
                    }
                    if (!player.weapons[0].isRanged)
                    {
                        font.Draw(batch, font.medium, "Melee", new Vector2(384, 128 + 64 * k));
                    }
                    k++;
                    font.Draw(batch, font.medium, player.weapons[1].name ?? "", new Vector2(384, 96 + 64 * k));
                    if (player.weapons[1].isRanged)
                    {
                        font.Draw(batch, font.medium, "Ranged", new Vector2(384, 128 + 64 * k));
                    }
                    if (!player.weapons[1].isRanged)
                    {
                        font.Draw(batch, font.medium, "Melee", new Vector2(384, 128 + 64 * k));
                    }
                }
                if (layer == 1)
                {
                    window.DrawCursor(batch, new Rectangle(352, 80 + 64 * (int)pos[1].Y, 32, 32));
                }
            }

            if(currentState == Menu.CurrentState.Magick)
            {
                int i = 0;
                int factor = 0;
                if (pos[0].Y > 10)
                {
                    factor = 1;
                }
                if (pos[0].Y > 21)
                {
                    factor = 2;
                }
                if (pos[0].Y > 32)
                {
                    factor = 3;
                }
                int j = 11 * factor;

                for (i = j; i <= j + 10; i++)
                {
                    if (i < magicks.Count)
                    {

                        font.Draw(batch, font.large, magicks[(int)pos[0].Y].desc ?? "", new Vector2(64, 32));
                        // Magick icons use the top-left 32 by 32 cell of their texture.
                        batch.Draw(magicks[i].tex, new Vector2(64, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)), new Rectangle(0, 0, 32, 32), Color.White);
                        font.Draw(batch, font.medium, magicks[i].name ?? "", new Vector2(96, 96 + (32 * (i - 11 * factor)) - 384 * (int)(pos[1].Y / 11)));
                    }
                }
                window.DrawCursor(batch, new Rectangle(32, 80 + (32 * ((int)pos[0].Y - 11 * factor)) - 384 * (int)(pos[1].Y / 11), 32, 32));

                // Only names are listed for the player's magicks, 64 px apart to line up with the
                // slot cursor.
                int k = 0;
                foreach (Magick magick in player.magicks)
                {
                    font.Draw(batch, font.medium, magick.name ?? "", new Vector2(384, 96 + 64 * k));
                    k++;
                }
                if (layer == 1)
                {
                    window.DrawCursor(batch, new Rectangle(352, 80 + 64 * (int)pos[1].Y, 32, 32));
                }
            }

            // pos[0].Y selects the page; on the two screen pages the hint shows whether confirm
            // has entered edit mode (layer 1).
            if (currentState == Menu.CurrentState.Config)
            {
                if (pos[0].Y == 0)
                {
                    font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(64, 64));
                    if (layer == 0)
                    {
                        font.Draw(batch, font.medium, "Press A", new Vector2(128, 288));
                    }
                    if (layer == 1)
                    {
                        font.Draw(batch, font.medium, "Use Thumbstick", new Vector2(128, 288));
                    }
                }
                if (pos[0].Y == 1)
                {
                    font.Draw(batch, font.xLarge, "Screen Size", new Vector2(64, 64));
                    if (layer == 0)
                    {
                        font.Draw(batch, font.medium, "Press A", new Vector2(128, 288));
                    }
                    if (layer == 1)
                    {
                        font.Draw(batch, font.medium, "Use Thumbstick", new Vector2(128, 288));
                    }
                }
                // A fixed control reference drawn from literal text.
                if (pos[0].Y == 2)
                {
                    font.Draw(batch, font.xLarge, "Controls...", new Vector2(64, 64));
                    font.Draw(batch, font.medium, "Move: Left ThumbStk", new Vector2(96, 128));
                    font.Draw(batch, font.medium, "Attk: A", new Vector2(96, 160));
                    font.Draw(batch, font.medium, "Spell: X", new Vector2(96, 192));
                    font.Draw(batch, font.medium, "Item: B", new Vector2(96, 224));
                    font.Draw(batch, font.medium, "Power: Y", new Vector2(96, 256));
                    font.Draw(batch, font.medium, "OK: A", new Vector2(320, 160));
                    font.Draw(batch, font.medium, "Cancel: B", new Vector2(320, 192));
                    font.Draw(batch, font.medium, "Menu: Start", new Vector2(320, 224));
                    font.Draw(batch, font.medium, "Swap Items: Left Shlder", new Vector2(96, 288));
                    font.Draw(batch, font.medium, "Swap Spells: Right Shlder", new Vector2(96, 320));
                    font.Draw(batch, font.medium, "Flee: Right & Left Triggers", new Vector2(96, 352));
                }
            }

            if (currentState == Menu.CurrentState.Save)
            {
                // One 64 px row per save file; entries with no player name count as empty and are
                // labelled as new files. The cursor at 32 + 64 × row lines up with each entry's
                // first line.
                for (int i = 0; i < system.saveFiles.Count; i++)
                {
                    if (system.saveFiles[i].playerName != null)
                    {
                        font.Draw(batch, font.medium, system.saveFiles[i].playerName +
                            ",  Lv " + system.saveFiles[i].level,
                            new Vector2(96, 32 + 64 * i));
                        // Same millisecond-to-hours:minutes:seconds formatting as the hub.
                        font.Draw(batch, font.medium, "Game Time, " + (system.saveFiles[i].hoursPlayed / 3600000) + ":" + (system.saveFiles[i].minutesPlayed / 60000) + ":" + (system.saveFiles[i].secondsPlayed / 1000),
                            new Vector2(96, 64 + 64 * i));
                    }
                    else
                    {
                        font.Draw(batch, font.large, "--New File--", new Vector2(96, 32 + 64 * i));
                    }
                }
                window.DrawCursor(batch, new Rectangle(64, 32 + (64 * (int)pos[layer].Y), 32, 32));
                if (saveFailed)
                {
                    font.Draw(batch, font.medium, "Save failed", new Vector2(416, 448));
                }
            }            
        }

        /// <summary>
        /// Adds the frame's milliseconds to all three counters. secondsPlayed drops by a minute
        /// once above 60,000 and minutesPlayed by an hour once above 3,600,000, so they hold time
        /// within the current minute and hour, while hoursPlayed keeps the running total.
        /// </summary>
        public void UpdateTimer(GameTime gametime)
        {
            secondsPlayed += gametime.ElapsedGameTime.Milliseconds;
            if (secondsPlayed > 60000)
            {
                secondsPlayed -= 60000;
            }
            minutesPlayed += gametime.ElapsedGameTime.Milliseconds;
            if (minutesPlayed > 3600000)
            {
                minutesPlayed -= 3600000;
            }
            hoursPlayed += gametime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Screens the menu can show; Update moves between them, Draw picks its block by them, and
        /// Hub is where cancel leads from every other screen.
        /// </summary>
        public enum CurrentState
        {
            Hub,
            Status,
            Item,
            Equipment,
            Magick,
            Config,
            Save
        }
    }
}
