/*
 * Builds an item by scanning a tab-separated item database for the row whose first column equals
 * the given name, then parses that row's columns by position. The second constructor adds a map
 * position and a pickup box. Use applies the row's recovery values to a player, clamped between 0
 * and the player's buffed maxima, and takes one from count, which Add raises.
 */
using System;
using System.IO;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Item
    {
        public string name;
        public string desc;
        public int count;

        public Texture2D tex;
        public string texPath;
        public Animation animation;

        public int price_buy;
        public int price_sell;
        public int hpRecover;
        public int mpRecover;
        public string useSound;
        public bool unUsable;
        public bool keyItem;

        // Dropped on the map
        public Vector2 pos;
        public Rectangle collision;

        public Item(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Items.txt");
            string[] currentLine = reader.ReadLine().Split('\t');
            // Rows are matched exactly, case included, on column 0, and the first matching row
            // wins.
            while (currentLine[0] != filename)
            {
                currentLine = reader.ReadLine().Split('\t');
            }
            reader.Close();

            this.name = currentLine[0];
            this.desc = currentLine[1];
            this.texPath = currentLine[2];
            // Numbers parse with the invariant culture, so the database reads the same under any
            // locale. bool.Parse below accepts True or False in any letter case.
            this.price_buy = int.Parse(currentLine[3], CultureInfo.InvariantCulture);
            this.price_sell = int.Parse(currentLine[4], CultureInfo.InvariantCulture);
            this.hpRecover = int.Parse(currentLine[5], CultureInfo.InvariantCulture);
            this.mpRecover = int.Parse(currentLine[6], CultureInfo.InvariantCulture);
            this.useSound = currentLine[7];
            this.unUsable = bool.Parse(currentLine[8]);
            this.keyItem = bool.Parse(currentLine[9]);
            this.count = 0;

            this.animation = new Animation(1, 100, new Vector2(0, 0), new Vector2(32, 32));
        }

        public Item(string filename, Vector2 position)
            : this(filename)
        {
            this.pos = position;
            // The box is 32x32 with pos at its bottom centre: pos (100, 200) gives x 84-116 and y
            // 168-200.
            this.collision = new Rectangle((int)pos.X - 16, (int)pos.Y - 32, 32, 32);
        }

        public void Update(GameTime gametime)
        {
            this.animation.Animate(gametime);
        }

        public void Use(Player player)
        {
            player.hp += hpRecover;
            // Example: hp 10, buffedHp 12 and hpRecover 5 give 15, which is clamped to 12. A
            // negative recovery stops at 0.
            if (player.hp > player.buffedHp) { player.hp = player.buffedHp; }
            if (player.hp < 0) { player.hp = 0; }

            player.mp += mpRecover;
            if (player.mp > player.buffedMp) { player.mp = player.buffedMp; }
            if (player.mp < 0) { player.mp = 0; }

            this.count--;
        }

        public void Add(int amount)
        {
            this.count += amount;
        }
    }
}
