#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using AdventureRpg;
using DorroTia;
#endregion

namespace TEA
{
    /// <summary>
    /// Inventory operations on a caller-owned List&lt;Item&gt;. Entries are kept unique by name and
    /// capped at 99.
    /// </summary>
    public class Item_Handler
    {
        // Adds an Item to the player's inventory.
        public void Add(string name, int amount, List<Item> items)
        {
            // Counts the entries seen since the last name match. It equals items.Count only when
            // no entry matched, which includes an empty list (0 == 0), and that is the signal to
            // append. For example, a match at index 0 of 3 entries leaves 2, so nothing is
            // appended.
            int slots_since_match=0;

            for(int item_slot=0;item_slot<items.Count;item_slot++)
            {
                slots_since_match++;
                // If this item is already in the player's inventory,
                if(items[item_slot].name==name)
                {
                    // Give it only enough for 99 count.
                    items[item_slot].count+=amount;
                    // Only the upper bound is clamped, so a negative amount can leave count below
                    // zero.
                    if(items[item_slot].count>99)
                        items[item_slot].count=99;
                    slots_since_match=0;
                }
            }
            
            // Add this new item to the inventory.
            if(slots_since_match==items.Count)
            {
                items.Add(new Item(name));
                // The amount is added on top of whatever count the new Item starts with, and the
                // same 99 cap applies.
                items[items.Count-1].count+=amount;
                if(items[items.Count-1].count>99)
                    items[items.Count-1].count=99;
            }
        }

        // Use an item on a player or enemy, returning the change in the target's statistics.
        public int Use(int side_choice, int item_slot, int player_slot, List<Item> items, List<Player> players, List<Enemy> enemies, Sound sound)
        {
            // Returns the item's nominal amount, not the clamped gain. With hp 10 of 12 and
            // hpRecover 5, hp becomes 12 but change is 5. When both HP and MP recover, the MP
            // amount wins because it is assigned last. If side_choice is not 1, no stats change,
            // but the item is still consumed.
            int change=0;
			
            // If it's a player,
        	if(side_choice==1)
            {
            	// Change HP if an item has the ability to recover HP.
                if(items[item_slot].hpRecover!=0)
                {
                    players[player_slot].hp+=items[item_slot].hpRecover;
                    if(players[player_slot].hp>players[player_slot].maxHp)
                        players[player_slot].hp=players[player_slot].maxHp;
                    if(players[player_slot].hp<0)
                        players[player_slot].hp=0;
                    change=items[item_slot].hpRecover;
                }
                
                // Change MP if an item has the ability to recover MP.
                if(items[item_slot].mpRecover!=0)
                {
                    players[player_slot].mp+=items[item_slot].mpRecover;
                    if(players[player_slot].mp>players[player_slot].maxMp)
                        players[player_slot].mp=players[player_slot].maxMp;
                    if(players[player_slot].mp<0)
                        players[player_slot].mp=0;
                    change=items[item_slot].mpRecover;
                }
            }
            
            // Decrease the count of the item.
            items[item_slot].count--;
            
            return change;
        }

        // Save the inventory.
        public void Save(List<Item> items, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // The container is handed back through the ref parameter, so the caller holds the same
            // instance.
            container=deviceManager.Device.OpenContainer(Main.storagePath);

            try
            {
                // Get the path of the save game.
                string saveGameDirectory=Path.Combine(container.Path, "Data/SavedGames/");

                // Create the data directory if it doesn't exist.
                Directory.CreateDirectory(saveGameDirectory);

                using StreamWriter writer=new StreamWriter(saveGameDirectory+"Items_"+slot+".tea");
                foreach(Item item in items)
                {
                    writer.WriteLine(item.name);
                    writer.WriteLine(item.count);
                }
                writer.Close();
                container.Dispose();
			}
    		finally
    		{
        		// Ensure the container is always disposed, even on error.
        		if(container!=null)
            		container.Dispose();
    		}
        }

        // Load the inventory.
        public List<Item> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Item> items=new List<Item>();
			
            container=deviceManager.Device.OpenContainer(Main.storagePath);

			try
			{
	            // Get the path of the save game.
	            string saveGameDirectory=Path.Combine(container.Path, "Data/SavedGames/");
	
	            // Create the data directory if it doesn't exist.
	            Directory.CreateDirectory(saveGameDirectory);
	
	            // If the file exists,
	            if(File.Exists(saveGameDirectory+"Items_"+slot+".tea"))
	            {
	                using StreamReader reader=new StreamReader(saveGameDirectory+"Items_"+slot+".tea");
	                while(!reader.EndOfStream)
	                {
	                    // Each name and count pair goes through Add. Duplicate names in the file
	                    // merge into one entry, and counts are capped at 99. An odd line count
	                    // passes null to int.Parse, which throws.
	                    Add(reader.ReadLine(), int.Parse(reader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture), items);
	                }
	                reader.Close();
	            }
			    container.Dispose();
				// A missing save file yields an empty inventory rather than an error.
				return items;
			}
    		finally
    		{
        		// Ensure the container is always disposed, even on error.
        		if(container!=null)
            		container.Dispose();
    		}
        }
    }
}
