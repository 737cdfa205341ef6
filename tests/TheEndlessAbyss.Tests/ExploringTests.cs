using System;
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
    /// Job "Exploring" on the campsite (layout in MapLoadingTests): the hero walks with the arrows (2 px a frame),
    /// stops at the wall border and at trees and rocks, the camera follows him, and the bandit walks his path.
    /// </summary>
    public class ExploringTests
    {
        [Fact]
        public void The_hero_walks_with_the_arrows_and_stops_at_the_wall_at_a_tree_and_at_a_rock()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                Player player = g.Get<Player>("player");

                // North from the start (160,160) over open grass to the top wall (row 0, blocking up to y=32 and a pixel more).
                Assert.Equal(new Vector2(160, 160), player.pos);
                yield return g.Hold(Keys.Up, 30);
                yield return null; // the Update that sees the key up
                Assert.Equal(160, player.pos.X);
                Assert.InRange(player.pos.Y, 96, 106); // walked about 60 px
                Assert.Equal("StandNorth", player.currentAnimation);
                yield return g.Hold(Keys.Up, 90);
                Assert.Equal(160, player.pos.X);
                Assert.InRange(player.pos.Y, 46, 52); // held below the wall: his box (16 px tall above his feet) stays off it
                float stopped = player.pos.Y;
                yield return g.Hold(Keys.Up, 30);
                Assert.InRange(player.pos.Y, stopped - 2, stopped + 2);

                // East into the tree on tile (7,6), which blocks x 224-256, y 192-224.
                player.pos = new Vector2(160, 216);
                yield return g.Hold(Keys.Right, 60);
                Assert.Equal(216, player.pos.Y);
                Assert.InRange(player.pos.X, 206, 214); // his box's right edge (x+13) at the trunk

                // North into the rock on tile (19,8), which blocks x 608-640, y 256-288.
                player.pos = new Vector2(624, 340);
                yield return g.Hold(Keys.Up, 60);
                Assert.Equal(624, player.pos.X);
                Assert.InRange(player.pos.Y, 300, 306); // his box's top edge (y-16) at the rock's foot

                // West along open ground beside the rock is not blocked.
                yield return g.Hold(Keys.Left, 40);
                Assert.InRange(player.pos.X, 540, 550);
            }
        }

        [Fact]
        public void The_camera_follows_the_hero_inside_the_map_edges_and_the_hero_stays_drawn_at_the_screen_centre()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                Player player = g.Get<Player>("player");
                Camera camera = g.Get<Camera>("camera");
                Map map = g.Get<Map>("map");

                // At the start (160,160) the camera is held at the map's top-left corner (half a screen in).
                Assert.Equal(new Vector2(320, 240), camera.pos);

                // Along row 11 (open grass from x=160 to x=800): the camera stays at x=320 until the hero passes it,
                // then moves with him.
                player.pos = new Vector2(200, 380);
                List<(Vector2 hero, Vector2 cam)> seen = new List<(Vector2, Vector2)>();
                NewGameSteps.KeyDown(Keys.Right);
                for (int i = 0; i < 160; i++)
                {
                    yield return null;
                    seen.Add((player.pos, camera.pos)); // both as the last Update left them
                }
                NewGameSteps.KeyUp(Keys.Right);
                yield return g.Wait(2);
                Assert.InRange(player.pos.X, 500, 520);
                foreach ((Vector2 hero, Vector2 cam) in seen)
                {
                    Vector2 expected = new Vector2(MathHelper.Clamp(hero.X, 320, map.size.X - 320), MathHelper.Clamp(hero.Y, 240, map.size.Y - 240));
                    Assert.Equal(expected, cam);
                }
                Assert.Equal(player.pos, camera.pos);

                // Drawn: the hero (a blue figure, feet at his position) at the screen centre, grass around him.
                yield return null;
                Color[] frame = NewGameSteps.LastFrame(g);
                Color centre = NewGameSteps.At(frame, 320, 230);
                Assert.True(Near(centre, new Color(70, 110, 230), 40) || Near(centre, new Color(35, 55, 115), 40), "hero at the centre: " + centre);
                Assert.True(Near(NewGameSteps.At(frame, 320, 300), new Color(70, 140, 60), 40), "grass below him: " + NewGameSteps.At(frame, 320, 300));

                // Near the east edge the camera stops at the map's edge and the hero walks off the centre.
                player.pos = new Vector2(880, 380);
                yield return g.Wait(2);
                Assert.Equal(new Vector2(map.size.X - 320, 380), camera.pos);
            }
        }

        static bool Near(Color a, Color b, int tolerance)
        {
            return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
        }

        [Fact]
        public void The_bandit_walks_his_path_four_tiles_east_and_back_while_others_stand()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                Npc bandit = NewGameSteps.Npc(g, "BattleBandit");
                Npc james = NewGameSteps.Npc(g, "JamesConrad");
                Vector2 jamesAt = james.pos;

                List<Vector2> path = new List<Vector2>();
                for (int i = 0; i < 300; i++)
                {
                    path.Add(bandit.pos);
                    yield return null;
                }

                // Path "EEEEWWWW" at speed 1 from tile (19,6): x between 624 and 688, one pixel a frame, y fixed.
                Assert.All(path, p => Assert.Equal(224, p.Y));
                Assert.Equal(624, path.Min(p => p.X));
                Assert.Equal(688, path.Max(p => p.X));
                int[] steps = path.Zip(path.Skip(1), (a, b) => (int)(b.X - a.X)).ToArray();
                Assert.All(steps, s => Assert.InRange(s, -1, 1));

                // It turns only at its ends, after 64 px (four tiles of 16 frames) each way.
                List<int> turns = new List<int>();
                for (int i = 1; i < steps.Length; i++)
                {
                    if (steps[i] != 0 && steps[i - 1] != 0 && steps[i] != steps[i - 1])
                    {
                        turns.Add(i);
                        Assert.True(path[i].X == 624 || path[i].X == 688, "turned at x=" + path[i].X);
                    }
                }
                Assert.True(turns.Count >= 2, "turns: " + turns.Count);
                for (int i = 1; i < turns.Count; i++)
                {
                    Assert.Equal(64, turns[i] - turns[i - 1]);
                }
                Assert.StartsWith("Walk", bandit.currentAnimation);

                // James has no path ("X"): he stands.
                Assert.Equal(jamesAt, james.pos);
            }
        }
    }
}
