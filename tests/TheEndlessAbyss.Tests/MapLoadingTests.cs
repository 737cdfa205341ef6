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
    /// How Main.LoadSafeMap turns the shipped Seaplains_Campsite map (Data/Maps/*.tea and its five layout
    /// images, one pixel a tile) into tiles and NPCs. The expected tiles are those of the map's ASCII layout
    /// in Content/make_art.py, written out here by hand.
    /// </summary>
    public class MapLoadingTests
    {
        /// <summary>
        /// 30 × 20 tiles of 32 px make the 960 × 640 campsite that the camera test clamps to.
        /// </summary>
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

        /// <summary>
        /// An event digit d in Layout names EventPaths[d].
        /// </summary>
        static readonly string[] EventPaths =
        {
            "JamesConrad", "BattleBandit", "Merchant", "GuildClerk", "Warp Seaplains_WindingPath_West",
            "Hermit", "Trader", "Cartographer", "Sorceress", "Isaac",
        };

        [Fact]
        public void Loading_the_campsite_builds_its_tiles_collisions_and_npcs_from_the_layout_images()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                // The game loads the campsite in LoadContent, before its first Update.
                Map map = g.Get<Map>("map");
                ContentManager content = g.Get<ContentManager>("mapContent");
                Texture2D Load(string asset) => content.Load<Texture2D>(asset);
                Assert.Equal(("Seaplains_Campsite", new Vector2(W * T, H * T)), (map.name, map.size));

                for (int x = 0; x < W; x++)
                {
                    for (int y = 0; y < H; y++)
                    {
                        char c = Layout[y][x];
                        string at = " at (" + x + "," + y + ") '" + c + "'";
                        bool obj = c == 'T' || c == 'R';

                        // Layers: ground, overlay, objects, unused, collision. Only objects and the wall border block.
                        string ground = c == '#' ? "Wall" : c == ',' ? "Dirt" : "Grass";
                        // ContentManager returns its cached instance for an asset it has already
                        // loaded, so reference equality tells which texture the tile got.
                        Assert.True(ReferenceEquals(Load("Maps/Textures/" + ground), map.tiles[0, x, y].tex), "ground " + ground + at);
                        Assert.True(ReferenceEquals(c == '*' ? Load("Maps/Textures/Flowers") : null, map.tiles[1, x, y].tex), "overlay" + at);
                        Assert.True(ReferenceEquals(obj ? Load("Maps/Objects/" + (c == 'T' ? "Tree" : "Rock")) : null, map.tiles[2, x, y].tex), "object" + at);
                        bool[] blocks = Enumerable.Range(0, 5).Select(layer => map.tiles[layer, x, y].collidable).ToArray();
                        Assert.True(blocks.SequenceEqual(new[] { false, false, obj, false, c == '#' }), "blocking layers" + at);

                        // An object blocks its own tile (a tree's trunk end, 32 of its 64 px) and is drawn standing on the tile's
                        // bottom edge; a wall tile blocks one pixel past its tile on each side.
                        if (obj)
                        {
                            Assert.Equal(new Rectangle(x * T, y * T, T, T), map.tiles[2, x, y].collision);
                            Assert.Equal(new Vector2(x * T, (y + 1) * T), map.tiles[2, x, y].pos);
                        }
                        if (c == '#')
                        {
                            // A 34 × 34 box. The top wall row, tile y 0, blocks from y=-1 to y=33,
                            // which is where the hero stops in ExploringTests.
                            Assert.Equal(new Rectangle(x * T - 1, y * T - 1, T + 2, T + 2), map.tiles[4, x, y].collision);
                        }
                    }
                }

                // NPCs: event colour i is eventPaths[i], standing on its tile's bottom centre. They are made column by
                // column (x, then y): the order the saved scene places are stored in.
                List<(string name, int x, int y)> expected = new List<(string, int, int)>();
                // x runs outer and y inner, to match the order in which the game makes the NPCs.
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
                Assert.Equal(expected.Select(e => e.name), map.npcs.Select(n => n.name));
                for (int i = 0; i < expected.Count; i++)
                {
                    Npc npc = map.npcs[i];
                    // Worked: the bandit's '1' at tile (19,6) stands at (19 × 32 + 16, 6 × 32 +
                    // 32) = (624,224), the west end of his path.
                    Assert.Equal(new Vector2(expected[i].x * T + T / 2, expected[i].y * T + T), npc.pos);
                    Assert.Equal(new Rectangle(expected[i].x * T, expected[i].y * T, T, T), npc.collision);
                    Assert.True(ReferenceEquals(Load("Npcs/" + npc.texPath), npc.tex), npc.name + "'s texture");
                }

                Assert.True(ReferenceEquals(Load("Fogs/Mist"), map.fogTex), "fog texture");
                Assert.True(ReferenceEquals(Load("Weather/Rain"), map.weather.tex), "rain texture");
                // The yield makes the method an iterator. The script ends within the first frame.
                yield break;
            }
        }
    }
}
