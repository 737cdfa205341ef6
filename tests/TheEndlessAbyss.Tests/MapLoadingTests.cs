using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// How Main.LoadSafeMap / LoadMap turn the shipped Seaplains_Campsite map (Data/Maps/*.tea and its five
    /// layout images, one pixel a tile) into tiles and NPCs. The expected tiles are those of the map's
    /// ASCII layout in Content/make_art.py, written out here by hand.
    /// </summary>
    public class MapLoadingTests
    {
        const int W = 30, H = 20, T = 32;

        // Content/make_art.py, "Seaplains_Campsite": '#' wall, ',' dirt, 'T' tree, 'R' rock, '*' flowers, digits events.
        static readonly string[] Layout =
        {
            "##############################",
            "#............................#",
            "#..........5..6..7...........#",
            "#............................#",
            "#.......0.........T.....T....#",
            "#...,,,,,,,,,,,,,,,,,,,,,,,..#",
            "#...,..T...........1...R..,..#",
            "#...,....................,,..#",
            "#...,..*.*...T.....R.....,...#",
            "#...,...*................,...#",
            "#...,2..3................,,,4#",
            "#...,....................,...#",
            "#...,,,,,,,,,,,,,,,,,,,,,,...#",
            "#.........T..................#",
            "#...................8...9....#",
            "#.....R......T...............#",
            "#..................T.........#",
            "#....T.......................#",
            "#............................#",
            "##############################",
        };

        static readonly string[] EventPaths =
        {
            "JamesConrad", "BattleBandit", "Merchant", "GuildClerk", "Warp Seaplains_WindingPath_West",
            "Hermit", "Trader", "Cartographer", "Sorceress", "Isaac",
        };

        [Fact]
        public void The_map_file_gives_the_size_layer_names_fog_and_weather()
        {
            System.IO.Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
            Map map = new Map("Seaplains_Campsite", false);

            Assert.Equal("Seaplains_Campsite", map.name);
            Assert.False(map.hasEncounters);
            Assert.Equal(T, map.tileSize);
            Assert.Equal(new Vector2(W * T, H * T), map.size);
            Assert.Equal(new[] { 5, W, H }, new[] { map.tiles.GetLength(0), map.tiles.GetLength(1), map.tiles.GetLength(2) });
            Assert.Equal(new[] { "Grass", "Dirt", "Wall" }, map.groundPaths);
            Assert.Equal("Ground Seaplains_Campsite", map.groundMapPath);
            Assert.Equal(new[] { "Flowers" }, map.overlayPaths);
            Assert.Equal(new[] { "Tree", "Rock" }, map.objectPaths);
            Assert.Equal(EventPaths, map.eventPaths);
            Assert.Equal("Collision Seaplains_Campsite", map.collisionMapPath);
            Assert.Equal("Mist", map.fogTexPath);
            Assert.Equal("Rain", map.weatherPath);

            // Before the layouts are read, no tile has a texture and none blocks; object tiles stand one tile lower.
            Assert.All(map.tiles.Cast<Tile>(), t => Assert.Null(t.tex));
            Assert.All(map.tiles.Cast<Tile>(), t => Assert.False(t.collidable));
            Assert.Equal(new Vector2(3 * T, 4 * T), map.tiles[0, 3, 4].pos);
            Assert.Equal(new Vector2(3 * T, 5 * T), map.tiles[2, 3, 4].pos);
            Assert.Equal(new Rectangle(3 * T - 1, 4 * T - 1, T + 2, T + 2), map.tiles[4, 3, 4].collision);

            Map path = new Map("Seaplains_WindingPath", true);
            Assert.True(path.hasEncounters);
            Assert.Equal(new Vector2(52 * T, 25 * T), path.size);
            Assert.Equal(new[] { "" }, path.eventPaths);
        }

        [Fact]
        public void Loading_the_campsite_builds_its_tiles_collisions_and_npcs_from_the_layout_images()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                // The game loads the campsite in LoadContent, before its first Update; load it again as a warp back would.
                CheckCampsite(g);
                g.LoadSafeMap("Seaplains_Campsite", false);
                CheckCampsite(g);
                yield break;
            }
        }

        static void CheckCampsite(GameRunner g)
        {
            Map map = g.Get<Map>("map");
            ContentManager content = g.Get<ContentManager>("mapContent");
            Texture2D Load(string asset) => content.Load<Texture2D>(asset);

            Assert.Equal("Seaplains_Campsite", map.name);
            for (int x = 0; x < W; x++)
            {
                for (int y = 0; y < H; y++)
                {
                    char c = Layout[y][x];
                    string at = " at (" + x + "," + y + ") '" + c + "'";

                    // Ground: every tile has one of the three textures.
                    string ground = c == '#' ? "Wall" : c == ',' ? "Dirt" : "Grass";
                    Assert.True(ReferenceEquals(Load("Maps/Textures/" + ground), map.tiles[0, x, y].tex), "ground " + ground + at);

                    // Overlay: flowers where the layout has them, nothing elsewhere; never blocking.
                    if (c == '*')
                    {
                        Assert.True(ReferenceEquals(Load("Maps/Textures/Flowers"), map.tiles[1, x, y].tex), "flowers" + at);
                    }
                    else
                    {
                        Assert.True(map.tiles[1, x, y].tex == null, "no overlay" + at);
                    }
                    Assert.False(map.tiles[1, x, y].collidable, "overlay blocks" + at);

                    // Objects: trees and rocks block over their own tile (the tree's trunk end, 32 of its 64 px).
                    Tile obj = map.tiles[2, x, y];
                    if (c == 'T' || c == 'R')
                    {
                        Assert.True(ReferenceEquals(Load("Maps/Objects/" + (c == 'T' ? "Tree" : "Rock")), obj.tex), "object" + at);
                        Assert.True(obj.collidable, "object does not block" + at);
                        Assert.Equal(new Rectangle(x * T, y * T, T, T), obj.collision);
                        Assert.Equal(new Vector2(x * T, (y + 1) * T), obj.pos); // drawn standing on the tile's bottom edge
                        Assert.Equal(new Vector2(obj.tex.Width / 3, obj.tex.Height), obj.origin);
                    }
                    else
                    {
                        Assert.True(obj.tex == null, "object" + at);
                        Assert.False(obj.collidable, "object blocks" + at);
                    }

                    // The unused layer 3 never blocks; the collision layer blocks on the wall border only,
                    // one pixel past its tile on each side.
                    Assert.False(map.tiles[3, x, y].collidable, "layer 3 blocks" + at);
                    bool wall = x == 0 || y == 0 || x == W - 1 || y == H - 1;
                    Assert.Equal(c == '#', wall);
                    Assert.True(map.tiles[4, x, y].collidable == wall, "collision layer" + at);
                    if (wall)
                    {
                        Assert.Equal(new Rectangle(x * T - 1, y * T - 1, T + 2, T + 2), map.tiles[4, x, y].collision);
                    }
                }
            }

            // NPCs: event colour i is eventPaths[i], standing on its tile's bottom centre, with the Npcs.txt data.
            // They are made column by column (x, then y): the order the saved scene places are stored in.
            List<(string name, int x, int y)> expected = new List<(string, int, int)>();
            for (int x = 0; x < W; x++)
            {
                for (int y = 0; y < H; y++)
                {
                    if (char.IsDigit(Layout[y][x]))
                    {
                        expected.Add((EventPaths[Layout[y][x] - '0'], x, y));
                    }
                }
            }
            Assert.Equal(10, expected.Count);
            Assert.Equal(expected.Select(e => e.name), map.npcs.Select(n => n.name));
            for (int i = 0; i < expected.Count; i++)
            {
                Npc npc = map.npcs[i];
                Assert.Equal(new Vector2(expected[i].x * T + T / 2, expected[i].y * T + T), npc.pos);
                Assert.Equal(new Rectangle(expected[i].x * T, expected[i].y * T, 32, 32), npc.collision);
                Assert.True(ReferenceEquals(Load("Npcs/" + npc.texPath), npc.tex), npc.name + "'s texture");
                Assert.Equal(0, npc.scenePlace);
            }
            Npc james = map.npcs.Single(n => n.name == "JamesConrad");
            Assert.Equal("Villager", james.texPath);
            Assert.Equal("X", james.walkPath);
            Assert.Equal(new[] { "Meet Alice", "Alice Went Ahead" }, james.scenes);
            Npc bandit = map.npcs.Single(n => n.name == "BattleBandit");
            Assert.Equal("EEEEWWWW", bandit.walkPath);
            Assert.Equal(1, bandit.walkSpeed);
            Assert.Equal(new[] { "Wanna Battle", "Lets Battle" }, bandit.scenes);
            Assert.Equal(new[] { "Warp Seaplains_WindingPath_West" }, map.npcs.Single(n => n.name.StartsWith("Warp")).scenes);

            // Fog, weather and the HUD's bar.
            Assert.True(ReferenceEquals(Load("Fogs/Mist"), map.fogTex), "fog texture");
            Assert.True(map.weather.maxParticles > 0, "rain");
            Assert.True(ReferenceEquals(Load("Weather/Rain"), map.weather.tex), "rain texture");
            Assert.True(ReferenceEquals(Load("System/StatBar"), map.statBar), "stat bar");
        }
    }
}
