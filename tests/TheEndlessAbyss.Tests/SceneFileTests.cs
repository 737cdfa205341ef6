using System;
using System.Collections;
using System.IO;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Scene files (src/main/Scene.cs): Data/Scenes/NAME.tea holds "instant", the event switch, then six lines a
    /// phase: x, y, header, three lines of text. Scene.Update reads the keyboard and gamepad, so the Update checks
    /// run inside a running game (SDL up), on a scene of their own or through the game's own talk.
    /// </summary>
    public class SceneFileTests
    {
        static readonly GameTime OneFrame = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(166667));

        public SceneFileTests()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        [Fact]
        public void A_shipped_scene_file_gives_its_phases_positions_headers_and_lines()
        {
            Scene scene = new Scene("Meet Alice");

            Assert.Equal("Meet Alice", scene.handle);
            Assert.Equal(0, scene.instant);
            Assert.Equal(0, scene.event_handle_switch);
            Assert.True(scene.on);
            Assert.False(scene.end);
            Assert.Equal(0, scene.phase);
            Assert.Equal(300, scene.timer);

            Assert.Equal(new[] { new Vector2(32, 304), new Vector2(32, 304) }, scene.pos);
            Assert.Equal(new[] { "James Conrad", "<player>" }, scene.header);
            Assert.Equal(new[] { "Ah, you're awake. Alice went ahead", "Then I'd better catch up" }, scene.text_1);
            Assert.Equal(new[] { "to scout the road east. Talk to", "with her." }, scene.text_2);
            Assert.Equal(new[] { "the others before you follow her.", "" }, scene.text_3);
        }

        public static TheoryData<string> ShippedScenes()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            TheoryData<string> names = new TheoryData<string>();
            foreach (string file in Directory.GetFiles("Data/Scenes", "*.tea").OrderBy(f => f, StringComparer.Ordinal))
            {
                names.Add(Path.GetFileNameWithoutExtension(file));
            }
            return names;
        }

        [Theory]
        [MemberData(nameof(ShippedScenes))]
        public void Every_shipped_scene_file_parses_into_whole_phases_whose_box_fits_on_the_screen(string name)
        {
            string[] lines = File.ReadAllLines("Data/Scenes/" + name + ".tea");
            Assert.True(lines.Length >= 8 && (lines.Length - 2) % 6 == 0, name + ": " + lines.Length + " lines, not 2 + 6 a phase");
            int phases = (lines.Length - 2) / 6;

            Scene scene = new Scene(name);
            Assert.Equal(name, scene.handle);
            Assert.InRange(scene.instant, 0, 1);
            Assert.InRange(scene.event_handle_switch, 0, 199); // Main.eventHandles has 200
            Assert.Equal(phases, scene.header.Count);
            Assert.Equal(phases, scene.pos.Count);
            Assert.Equal(phases, scene.text_1.Count);
            Assert.Equal(phases, scene.text_2.Count);
            Assert.Equal(phases, scene.text_3.Count);
            for (int i = 0; i < phases; i++)
            {
                Assert.Equal(lines[2 + 6 * i + 2], scene.header[i]);
                Assert.NotNull(scene.text_3[i]);
                Assert.InRange(scene.pos[i].X, 0, 640 - 576 - 32); // Scene.Draw puts the 576-wide box at x=32, text from x+64
                Assert.InRange(scene.pos[i].Y, 0, 480 - 128); // and the 128-tall box at y
            }
        }

        [Fact]
        public void A_blank_scene_is_off_and_a_null_name_gives_an_instant_scene()
        {
            Scene blank = new Scene();
            Assert.False(blank.on);
            Assert.False(blank.end);
            Assert.Null(blank.handle);
            Assert.Empty(blank.header);

            Scene none = new Scene(null);
            Assert.Null(none.handle);
            Assert.Equal(1, none.instant);
            Assert.True(none.on);
            Assert.Equal(new[] { new Vector2(32, 32) }, none.pos);
            Assert.Equal(new[] { "" }, none.header);
        }

        [Fact]
        public void A_missing_scene_file_gives_an_instant_scene_that_ends_on_its_first_Update()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return null; // the game's first Update: SDL is up
                Assert.False(File.Exists("Data/Scenes/No Such Scene.tea"));
                Scene scene = new Scene("No Such Scene");
                Assert.Equal("No Such Scene", scene.handle);
                Assert.Equal(1, scene.instant);
                Assert.Equal(0, scene.event_handle_switch);
                Assert.True(scene.on);
                Assert.False(scene.end);
                Assert.Equal(new[] { Vector2.Zero }, scene.pos);
                Assert.Equal(new[] { "" }, scene.header);
                Assert.Equal(new[] { "" }, scene.text_1);

                scene.Update(OneFrame, PlayerIndex.One, new int[200], g.Get<TEA.Sound>("sound"));
                Assert.False(scene.on);
                Assert.True(scene.end);
                Assert.Equal(0, scene.phase);
            }
        }

        [Fact]
        public void A_scene_waits_for_Space_but_ends_at_once_when_its_event_switch_is_already_1()
        {
            GameRunner game = GameRunner.Run(Script);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return null;
                Assert.True(Keyboard.GetState().GetPressedKeys().Length == 0);
                TEA.Sound sound = g.Get<TEA.Sound>("sound");
                int[] handles = new int[200];

                // Switch 0 at 0: no key, no end, however long.
                Scene waiting = new Scene("Meet Alice");
                for (int i = 0; i < 60; i++)
                {
                    waiting.Update(OneFrame, PlayerIndex.One, handles, sound);
                }
                Assert.True(waiting.on);
                Assert.False(waiting.end);
                Assert.Equal(0, waiting.phase);
                Assert.Equal(0, waiting.timer);

                // Switch 0 at 1: ends on the first Update, back at phase 0.
                handles[0] = 1;
                Scene done = new Scene("Meet Alice");
                done.Update(OneFrame, PlayerIndex.One, handles, sound);
                Assert.False(done.on);
                Assert.True(done.end);
                Assert.Equal(0, done.phase);

                // Other switches do not matter.
                handles[0] = 0;
                handles[1] = 1;
                Scene other = new Scene("Meet Alice");
                other.Update(OneFrame, PlayerIndex.One, handles, sound);
                Assert.True(other.on);
            }
        }

        [Fact]
        public void In_play_a_talk_whose_event_switch_is_set_ends_at_once_and_its_handler_does_not_run()
        {
            GameRunner game = GameRunner.Run(Script, 4000);
            Assert.True(game.ScriptFinished);

            static IEnumerable Script(GameRunner g)
            {
                yield return NewGameSteps.ToExplore(g);
                Npc james = NewGameSteps.Npc(g, "JamesConrad");
                yield return NewGameSteps.HoldUntil(g, Keys.Right, () => NewGameSteps.CanTalkTo(g, james), "the hero beside James", 120);
                yield return g.WaitUntil(() => g.Get<Player>("player").attackTimer == 0, "the hero ready", 60);

                g.eventHandles[0] = 1; // "Meet Alice" has switch 0
                yield return g.Press(Keys.Space, 0);
                Player player = g.Get<Player>("player");
                Assert.InRange(player.attackTimer, 480, 500); // he talked (a talk sets 500; a swing less, and swings)
                Assert.DoesNotContain("Swing", player.currentAnimation);
                Scene scene = g.Get<Scene>("scene");
                Assert.False(scene.on); // ended (and cleared) in the Update that started it
                Assert.Equal(0, james.scenePlace); // "Meet Alice"'s handler runs only while its switch is below 1
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            }
        }
    }
}
