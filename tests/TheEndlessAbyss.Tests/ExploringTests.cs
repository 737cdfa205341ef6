using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Exploring the campsite (layout in MapLoadingTests): the hero walks with the arrows, stops at the
    /// wall border and at trees, the camera follows him inside the map's edges, and the bandit walks his path.
    /// </summary>
    public class ExploringTests
    {
        [Fact]
        public void The_hero_walks_2_px_a_frame_with_the_arrows_and_stops_at_the_wall_and_at_a_tree()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");

                // North from the start (160,160) over open grass, then into the top wall (row 0, blocking up to y=32 and a pixel more).
                yield return g.Hold(Keys.Up, 30);
                Assert.Equal(160, player.pos.X);
                // Thirty frames at 2 px carry him 60 px, to y=100; the range allows a frame or two
                // either side.
                Assert.InRange(player.pos.Y, 96, 106);
                // Ninety more frames would take him 180 px further, well past the wall, so where
                // he stops comes from the collision.
                yield return g.Hold(Keys.Up, 90);
                Assert.InRange(player.pos.Y, 46, 52); // his box (16 px tall above his feet) stays off the wall

                // East into the tree on tile (7,6), which blocks x 224-256, y 192-224.
                player.pos = new Vector2(160, 216);
                // Sixty frames would carry him 120 px, to x=280, well past the trunk at x=224.
                yield return g.Hold(Keys.Right, 60);
                Assert.Equal(216, player.pos.Y);
                Assert.InRange(player.pos.X, 206, 214); // his box's right edge (x+13) at the trunk
            }
        }

        [Fact]
        public void The_camera_follows_the_hero_but_stays_inside_the_map()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                Camera camera = g.Get<Camera>("camera");
                Assert.Equal(new Vector2(320, 240), camera.pos); // the hero at (160,160): held half a screen inside the top-left corner

                player.pos = new Vector2(200, 380);
                yield return g.Hold(Keys.Right, 120);
                // From x=200, 120 frames at 2 px come to about x=440.
                Assert.InRange(player.pos.X, 400, 460);
                // At (440,380) he is more than half a screen from every edge (320 from x 0 and
                // 960, 240 from y 0 and 640), so the camera sits on him.
                Assert.Equal(player.pos, camera.pos);

                player.pos = new Vector2(880, 600); // near the bottom-right corner of the 960x640 campsite
                // The position is set between Updates, and the camera moves only in the game's
                // Updates that follow.
                yield return g.Wait(2);
                Assert.Equal(new Vector2(960 - 320, 640 - 240), camera.pos);
            }
        }

        [Fact]
        public void Space_picks_up_every_item_the_hero_stands_on()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Player player = g.Get<Player>("player");
                Map map = g.Get<Map>("map");
                map.items.Add(new Item("Herb Leaf", player.pos));
                map.items.Add(new Item("Ginseng Leaf", player.pos));
                yield return Steps.Ready(g);
                // One press must take both items on his tile, not just the first.
                yield return g.Press(Keys.Space);
                Assert.Empty(map.items);
                Assert.Equal((5, 5), (g.items[0].count, g.items[1].count));
            }
        }

        [Fact]
        public void The_bandit_walks_his_path_three_whole_tiles_east_and_back_while_James_stands()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                Npc bandit = Steps.Npc(g, "BattleBandit");
                Npc james = Steps.Npc(g, "JamesConrad");
                Vector2 jamesAt = james.pos;

                List<Vector2> path = new List<Vector2>();
                // One round of "EEEWWW" takes 6 × 32 = 192 frames, so 200 frames cover a full trip
                // east and back.
                for (int i = 0; i < 200; i++)
                {
                    path.Add(bandit.pos);
                    yield return null;
                }

                // Path "EEEWWW" at speed 1 from tile (19,6): one pixel a frame, a tile (32 px) a letter, between x=624 and x=720.
                Assert.All(path, p => Assert.Equal(224, p.Y));
                Assert.Equal((624, 720), (path.Min(p => p.X), path.Max(p => p.X)));
                // Steps of at most one pixel show that he walks between the path's ends and never
                // jumps.
                Assert.All(path.Zip(path.Skip(1), (a, b) => b.X - a.X), step => Assert.InRange(step, -1, 1));

                Assert.Equal(jamesAt, james.pos); // his path is "X"
            }
        }
    }
}
