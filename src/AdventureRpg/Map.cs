/*
 * Holds one game area: a tile grid of five layers indexed [layer, x, y], the paths of its map
 * assets, and the lists of NPCs, enemies, fog, counters and items on it. The file constructor
 * reads a line-based .tea file to size the grid and collect path names, but neither constructor
 * assigns textures, weather or statBar, so those must be set before Update or the draw methods
 * run. Each frame Update advances every entity, tops up fog and prunes finished counters, fog and
 * enemies. Draw renders tile layers 0 to 2, NPCs, enemies and items around the camera, and the
 * other draw methods add the HUD and effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace AdventureRpg
{
    public class Map
    {
        #region Fields

        public string name;
        public int battleTimer;
        public bool hasEncounters;
        /// <summary>
        /// Indexed [layer, x, y] with five layers; only layers 2 and 4 get non-empty collision
        /// boxes in the file constructor.
        /// </summary>
        public Tile[,,] tiles;
        /// <summary>
        /// Pixel size, i.e. tile counts times tileSize; loops recover the tile counts by dividing
        /// back by tileSize.
        /// </summary>
        public Vector2 size;
        public int tileSize;

        public string[] groundPaths;
        public string groundMapPath;
        public Texture2D groundMap;
        public string[] overlayPaths;
        public string overlayMapPath;
        public Texture2D overlayMap;
        public string[] objectPaths;
        public string objectMapPath;
        public Texture2D objectMap;
        public string[] eventPaths;
        public string eventMapPath;
        public Texture2D eventMap;

        public List<Npc> npcs;
        public int[] npcSceneData;

        public List<Enemy> enemies;
        public List<Fog> fogs;
        public string fogTexPath;
        public Texture2D fogTex;

        public Weather weather;
        public string weatherPath;

        public string collisionMapPath;
        public Texture2D collisionMap;

        public Texture2D statBar;
        public List<Counter> counters;
        public List<Item> items;
        /// <summary>
        /// One random source shared by NPC walking, fog creation, weather and item drops.
        /// </summary>
        public Random rand;

        #endregion

        #region Initialization

        public Map()
        {
            rand = new Random();
            fogs = new List<Fog>();
            // Fixed 10 by 10 grid of 64-pixel tiles, so size is 640 by 640; only layer 0 is
            // filled.
            tiles = new Tile[5, 10, 10];
            tileSize = 64;
            size = new Vector2(10 * tileSize, 10 * tileSize);
            for (int x = 0; x < size.X / tileSize; x++)
            {
                for (int y = 0; y < size.Y / tileSize; y++)
                {
                    tiles[0, x, y] = new Tile();
                    tiles[0, x, y].pos = new Vector2(tileSize * x, tileSize * y);
                }
            }
        }
        public Map(string filename, bool encounters)
        {
            name = filename;
            hasEncounters = encounters;
            // Reads the whole file first; every later step indexes these lines by position.
            StreamReader sr = new StreamReader("Data/Maps/" + filename + ".tea");
            List<string> lines = new List<string>();
            while (!sr.EndOfStream)
            {
                lines.Add(sr.ReadLine());
            }
            sr.Close();
            rand = new Random();
            npcs = new List<Npc>();
            enemies = new List<Enemy>();
            counters = new List<Counter>();
            items = new List<Item>();
            tiles = new Tile[5, int.Parse(lines[0], global::System.Globalization.CultureInfo.InvariantCulture), int.Parse(lines[1], global::System.Globalization.CultureInfo.InvariantCulture)];
            tileSize = int.Parse(lines[2]);
            size = new Vector2(int.Parse(lines[0], global::System.Globalization.CultureInfo.InvariantCulture) * tileSize, int.Parse(lines[1], global::System.Globalization.CultureInfo.InvariantCulture) * tileSize);
            for (int z = 0; z < tiles.GetLength(0); z++)
            {
                for (int x = 0; x < size.X / tileSize; x++)
                {
                    for (int y = 0; y < size.Y / tileSize; y++)
                    {
                        // Layers 0, 1 and 3 get an empty collision box; layers 2 and 4 get one
                        // grown by a pixel on every side.
                        if (z != 2 && z != 4)
                        {
                            tiles[z, x, y] = new Tile(tileSize);
                            tiles[z, x, y].pos = new Vector2(tileSize * x, tileSize * y);
                            tiles[z, x, y].collision = new Rectangle(0, 0, 0, 0);
                            tiles[z, x, y].source = new Rectangle(0, 0, 32, 32);
                        }
                        else
                        {
                            if (z == 2)
                            {
                                tiles[z, x, y] = new Tile(tileSize);
                                // Layer 2 positions sit one tile lower, so pos marks the tile's
                                // bottom edge, which Draw uses for culling and depth; it also
                                // keeps pos.Y at least tileSize, so the 1 / pos.Y depth never
                                // divides by zero.
                                tiles[z, x, y].pos = new Vector2(tileSize * x, tileSize * y + tileSize);
                                // Example with tileSize 64 at x 2, y 3: pos is (128, 256) and the
                                // box is (127, 255, 66, 66).
                                tiles[z, x, y].collision = new Rectangle((int)tiles[z, x, y].pos.X - 1, (int)tiles[z, x, y].pos.Y - 1, tileSize + 2, tileSize + 2);
                                tiles[z, x, y].source = new Rectangle(0, 0, 32, 32);
                            }
                            else if (z == 4)
                            {
                                tiles[z, x, y] = new Tile(tileSize);
                                tiles[z, x, y].pos = new Vector2(tileSize * x, tileSize * y);
                                tiles[z, x, y].collision = new Rectangle((int)tiles[z, x, y].pos.X - 1, (int)tiles[z, x, y].pos.Y - 1, tileSize + 2, tileSize + 2);
                                tiles[z, x, y].source = new Rectangle(0, 0, 32, 32);
                            }
                        }
                    }
                }
            }
            groundPaths = lines[3].Split('#');
            groundMapPath = lines[4];
            overlayPaths = lines[5].Split('#');
            overlayMapPath = lines[6];
            objectPaths = lines[7].Split('#');
            objectMapPath = lines[8];
            eventPaths = lines[9].Split('#');
            eventMapPath = lines[10];
            collisionMapPath = lines[11];
            fogs = new List<Fog>();
            fogTexPath = lines[12];
            try
            {
                weatherPath = lines[13];
            }
            catch { }
        }

        #endregion

        #region Updating

        public void Update(GameTime gametime, Camera camera, Player player, bool sceneOn, bool choiceOn)
        {
            foreach (Item i in player.items)
            {
                i.Update(gametime);
            }
            foreach (Npc n in npcs)
            {
                n.Update(gametime, camera, tileSize);
                // Walking is paused only while the state is Explore and a scene or a choice is on;
                // in every other case NPCs keep walking.
                if ((sceneOn == false || (sceneOn == true &&
                    Main.currentState != Main.CurrentState.Explore)) &&
                    ((choiceOn == false || (choiceOn == true && Main.currentState !=
                    Main.CurrentState.Explore))))
                {
                    n.UpdateWalk(gametime, camera, tileSize, size, rand);
                }
            }
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].Update(gametime, player, this);
            }
            foreach (Fog f in fogs)
            {
                f.Update(gametime, camera);
            }
            // Keeps the fog count at (width + height) / 320 + 1; a 640 by 640 map keeps 5 fogs.
            // New fogs get their first update next frame.
            while (fogs.Count < (int)((size.Y + size.X) / 320) + 1)
            {
                fogs.Add(new Fog(rand, size));
            }
            foreach (Counter c in counters)
            {
                c.Update(gametime);
            }
            foreach (Item i in items)
            {
                i.Update(gametime);
            }
            // weather is not set by either constructor, so it must be assigned before Update is
            // called.
            weather.Update(gametime, rand, camera);
            // Pruning runs after all loops, because FindAll builds new lists and the foreach loops
            // above must not see them change. An enemy at zero hp stays while its invincibleTimer
            // is still running.
            counters = counters.FindAll(delegate(Counter c1) { return (c1.lifetime < c1.maxLifeTime); });
            fogs = fogs.FindAll(delegate(Fog f1) { return (f1.isDone == false); });
            enemies = enemies.FindAll(delegate(Enemy e1) { return (e1.hp > 0 || e1.invincibleTimer > 0); });
        }

        #endregion

        #region Drawing

        public void Draw(SpriteBatch batch, Camera camera)
        {
            // Only layers 0 to 2 are drawn here; layers 3 and 4 are never drawn by this class.
            for (int z = 0; z < 3; z++)
            {
                for (int x = 0; x < size.X / tileSize; x++)
                {
                    for (int y = 0; y < size.Y / tileSize; y++)
                    {
                        if ((tiles[z, x, y].tex != null))
                        {
                            if (z == 0 || z == 1)
                            {
                                // The view is 640 by 480 with camera.pos at its centre, hence the
                                // plus and minus 320 and 240 culling window and the 320, 240
                                // screen offset.
                                if (tiles[z, x, y].pos.X + tileSize > camera.pos.X - 320 &&
                                    tiles[z, x, y].pos.X < camera.pos.X + 320 &&
                                    tiles[z, x, y].pos.Y + tileSize > camera.pos.Y - 240 &&
                                    tiles[z, x, y].pos.Y < camera.pos.Y + 240)
                                {
                                    // Layer 1 gets a slightly smaller depth than layer 0 (0.99999
                                    // against 1.0), so the two layers sort apart.
                                    batch.Draw(tiles[z, x, y].tex, new Rectangle(320 + (int)tiles[z,
                                        x, y].pos.X -
                                        (int)camera.pos.X, 240 + (int)tiles[z, x, y].pos.Y -
                                        (int)camera.pos.Y, tiles[z, x, y].size, tiles[z, x, y].size),
                                        tiles[z, x, y].source, Color.White, 0, new Vector2(0, 0),
                                        SpriteEffects.None, 1.0f - 0.00001f * z);
                                }
                            }
                            else
                            {
                                // Layer 2 textures are culled as if they spread half their width
                                // to each side of pos and their full height upward from it.
                                if (tiles[z, x, y].pos.X + tiles[z, x, y].tex.Width / 2 >
                                    camera.pos.X - 320 &&
                                    tiles[z, x, y].pos.X - tiles[z, x, y].tex.Width / 2 <
                                    camera.pos.X + 320 &&
                                    tiles[z, x, y].pos.Y > camera.pos.Y - 240 &&
                                    tiles[z, x, y].pos.Y - tiles[z, x, y].tex.Height <
                                    camera.pos.Y + 240)
                                {
                                    // Depth 1 / pos.Y gives a smaller value the lower an object
                                    // sits, e.g. 1/256 against 1/128; items use the same formula,
                                    // so they sort together with layer 2 objects.
                                    batch.Draw(tiles[z, x, y].tex, new Vector2(320 + (int)
                                        tiles[z, x, y].pos.X - (int)camera.pos.X,
                                        240 + (int)tiles[z, x, y].pos.Y - (int)camera.pos.Y),
                                        new Rectangle(0, 0, tiles[z, x, y].tex.Width,
                                        tiles[z, x, y].tex.Height),
                                        Color.White, 0, tiles[z, x, y].origin, 1, SpriteEffects.None,
                                        1.0f / tiles[z, x, y].pos.Y);
                                }
                            }
                        }
                    }
                }
            }
            foreach (Npc n in npcs)
            {
                n.Draw(batch, camera);
            }
            foreach (Enemy e in enemies)
            {
                e.Draw(batch, camera);
            }
            foreach (Item i in items)
            {
                // Origin (16, 32) puts the item's position at the bottom centre of a 32-pixel
                // frame taken from its animation.
                batch.Draw(i.tex,
                    new Vector2(320 + (int)i.pos.X - (int)camera.pos.X,
                    240 + (int)i.pos.Y - (int)camera.pos.Y),
                    i.animation.result,
                    Color.White, 0, new Vector2(16, 32), 1, SpriteEffects.None,
                    1.0f / i.pos.Y);
            }
        }
        public void DrawStatBars(SpriteBatch batch, Player player, Font font)
        {
            if (enemies.Count > 0 && player.battleFleeTimer > 0)
            {
                // The shown number grows as battleFleeTimer falls from 5000 toward zero.
                if (!Main.battleNonEscapable)
                    font.Draw(batch, font.small, "Fleeing..." +
                        (1 + (5000 - player.battleFleeTimer + 1) / 1000), new Vector2(64, 128));
                if (Main.battleNonEscapable)
                    font.Draw(batch, font.small, "Cannot Flee!", new Vector2(64, 128));
            }
            if (player.items.Count > 0)
            {
                batch.Draw(player.items[player.selectedItem].tex, new Rectangle(16, 320, 32, 32),
                    player.items[player.selectedItem].animation.result, Color.White);
                font.Draw(batch, font.small, "" + player.items[player.selectedItem].count, new Vector2(32, 320), Color.White);
            }
            if (player.magicks.Count > 0)
            {
                // Any failure while drawing the magick icon is swallowed, so the icon is just
                // skipped. The source rectangle takes the first quarter of the texture's width.
                try
                {
                    batch.Draw(player.magicks[player.selectedMagick].tex,
                        new Rectangle(16, 352, 32, 32), new Rectangle(0, 0,
                        player.magicks[player.selectedMagick].tex.Width / 4,
                        player.magicks[player.selectedMagick].tex.Height), Color.White);
                }
                catch { }
            }
            // The second weapon's bonus counts half. These buffed values are written back to
            // player on every call, so other code reading them sees the values from the last draw.
            // weapons needs at least two entries.
            player.buffedHp = (int)(player.maxHp * (1 + player.weapons[0].changeHp +
                player.weapons[1].changeHp / 2));
            // Bar width scales hp into 128 pixels: buffedHp 130 and hp 65 give 64.
            int barWidth = (int)((128.0f / player.buffedHp) * player.hp);
            batch.Draw(statBar, new Rectangle(64, 320, 128, 16),
                new Color(100, 50, 50));
            batch.Draw(statBar, new Rectangle(64, 320, barWidth, 16),
                new Color(200, 100, 100));
            font.Draw(batch, font.small, "Health: " + player.hp + " / " +
                 player.buffedHp, new Vector2(64, 320), Color.White);

            player.buffedMp = (int)(player.maxMp * (1 + player.weapons[0].changeMp +
                player.weapons[1].changeMp / 2));
            barWidth = (int)((128.0f / player.buffedMp) * player.mp);
            batch.Draw(statBar, new Rectangle(64, 352, 128, 16),
                new Color(50, 50, 100));
            batch.Draw(statBar, new Rectangle(64, 352, barWidth, 16),
                new Color(100, 100, 200));
            font.Draw(batch, font.small, "Soul: " + player.mp +
                " / " + player.buffedMp, new Vector2(64, 352), Color.White);

            player.buffedSp = (int)(player.maxSp * (1 + player.weapons[0].changeSp +
                player.weapons[1].changeSp / 2));
            barWidth = (int)((128.0f / player.buffedSp) * player.sp);
            batch.Draw(statBar, new Rectangle(64, 384, 128, 16),
                new Color(50, 100, 50));
            batch.Draw(statBar, new Rectangle(64, 384, barWidth, 16),
                new Color(100, 200, 100));
            // Stamina shows as a percent: sp 50 of buffedSp 200 shows 25%.
            font.Draw(batch, font.small, "Stamina: " + (int)((100.0f / player.buffedSp) * player.sp) + "%",
                new Vector2(64, 384), Color.White);

            // Shows progress within the current level only: levelXp 100, neededXp 300 and xp 150
            // give 128 / 200 * 50 = 32 pixels.
            barWidth = (int)((128.0f / (player.neededXp - player.levelXp)) * (player.xp - player.levelXp));
            batch.Draw(statBar, new Rectangle(64, 416, 128, 16),
                new Color(100, 100, 100));
            batch.Draw(statBar, new Rectangle(64, 416, barWidth, 16),
                new Color(200, 200, 200));
            font.Draw(batch, font.small, "Xp:", new Vector2(64, 416), Color.White);

            player.maxPower = player.powerLevel * 32;
            // maxPower / powerLevel is 32, so the width is 4 times power; power 40 gives 160.
            barWidth = (int)((128.0f / (player.maxPower / player.powerLevel)) * player.power);
            batch.Draw(statBar, new Rectangle(416, 416, 128, 16),
                new Color(100, 100, 50));
            // Three stacked tiers of up to 128 pixels each: with width 160 the first tier is full
            // and the second is 32 wide. Each tier is drawn only once power passes its threshold,
            // so its width is never negative.
            if (player.power >= 0)
                batch.Draw(statBar, new Rectangle(416, 416, ValueCap(barWidth, 128), 16),
                    new Color(200, 200, 100));
            if (player.power >= 32)
                batch.Draw(statBar, new Rectangle(416, 416, ValueCap(barWidth - 128, 128), 16),
                new Color(255, 255, 100));
            if (player.power >= 64)
                batch.Draw(statBar, new Rectangle(416, 416, ValueCap(barWidth - 256, 128), 16),
                    new Color(255, 255, 200));

            font.Draw(batch, font.small, "PowLvl: " + (player.power / 32), new Vector2(416, 416), Color.White);

            int x = 0;
            // Enemy bars are laid out left to right, 160 pixels apart from x 64; the third enemy's
            // bar starts at 384.
            foreach (Enemy e in enemies)
            {
                font.Draw(batch, font.small, e.name + "", new Vector2(64 + 160 * x, 32), Color.White);
                barWidth = (int)((128.0f / e.maxHp) * e.hp);
                batch.Draw(statBar, new Rectangle(64 + 160 * x, 64, 128, 10),
                    new Color(100, 50, 50));
                batch.Draw(statBar, new Rectangle(64 + 160 * x, 64, barWidth, 10),
                    new Color(255, 200, 200));
                x++;
            }
        }
        /// <summary>
        /// Caps only the upper end: values above maxValue become maxValue, all others, negatives
        /// included, pass through unchanged.
        /// </summary>
        public int ValueCap(int value, int maxValue)
        {
            if (value >= maxValue)
            {
                value = maxValue;
            }
            return value;
        }
        public void DrawCounters(SpriteBatch batch, Font font, Camera camera)
        {
            foreach (Counter c in counters)
            {
                c.Draw(batch, font, camera);
            }
        }
        public void DrawFog(SpriteBatch batch, Camera camera)
        {
            foreach (Fog f in fogs)
            {
                // All fogs share the single fogTex, which this class never loads.
                f.Draw(batch, camera, fogTex);
            }
        }
        public void DrawWeather(SpriteBatch batch, Camera camera)
        {
            weather.Draw(batch, camera);
        }

        #endregion

        #region Other Functions

        public void SpawnItem(string[] itemNames, Vector2 pos)
        {
            string itemName = "";
            // Each name at index i has a threshold of 40 / (i + 1) in integer math (40, 20, 13,
            // 10, ...), and later matches overwrite earlier ones. A roll of 15 with three names
            // picks the second name, since 15 is below 20 but not 13. Rolls of 40 or more, or an
            // empty array, spawn nothing.
            int chance = rand.Next(100);
            for (int i = 0; i < itemNames.Length; i++)
            {
                if (chance < 40 / (i + 1))
                {
                    itemName = itemNames[i];
                }
            }
            if (itemName != "")
            {
                items.Add(new Item(itemName, pos));
            }
        }
        public void SpawnItem(string itemName, int spawnChance, Vector2 pos)
        {
            // spawnChance is a percent: 0 or less never spawns, 100 or more always does.
            if (itemName != "" && rand.Next(100) < spawnChance)
            {
                items.Add(new Item(itemName, pos));
            }
        }

        #endregion
    }
}
