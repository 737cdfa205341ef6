using System;
using System.Collections;
using System.IO;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>
    /// Scene files (src/AdventureRpg/Scene.cs): Data/Scenes/NAME.tea holds "instant", the event switch, then six lines a
    /// phase: x, y, header, three lines of text. A missing file gives an instant scene (see WarpTests).
    /// </summary>
    public class SceneFileTests
    {
        /// <summary>
        /// Checks every shipped scene file, so a new or edited file must also keep the format and
        /// screen bounds.
        /// </summary>
        [Fact]
        public void Every_shipped_scene_file_reads_into_whole_phases_whose_box_fits_on_the_screen()
        {
            // "Data/Scenes" is relative and resolves from the test output folder, where the
            // shipped files are copied.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            string[] files = Directory.GetFiles("Data/Scenes", "*.tea");
            Assert.NotEmpty(files);
            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                string[] lines = File.ReadAllLines(file);
                // Two header lines plus six a phase, with at least one phase: 8 lines is one phase
                // and 14 lines is two.
                Assert.True(lines.Length >= 8 && (lines.Length - 2) % 6 == 0, name + ": " + lines.Length + " lines, not 2 + 6 a phase");
                int phases = (lines.Length - 2) / 6;

                Scene scene = new Scene(name);
                // The first two lines are read as the instant flag and the event switch.
                Assert.Equal((name, int.Parse(lines[0]), int.Parse(lines[1])), (scene.handle, scene.instant, scene.event_handle_switch));
                Assert.InRange(scene.event_handle_switch, 0, 199); // Main.eventHandles has 200
                Assert.Equal(phases, scene.header.Count);
                for (int i = 0; i < phases; i++)
                {
                    string[] phase = lines.Skip(2 + 6 * i).Take(6).ToArray();
                    Assert.Equal(new Vector2(int.Parse(phase[0]), int.Parse(phase[1])), scene.pos[i]);
                    // phase[2..] holds the header and the three lines of text, in that order.
                    Assert.Equal(phase[2..], new[] { scene.header[i], scene.text_1[i], scene.text_2[i], scene.text_3[i] });
                    // Scene.Draw puts the 576x128 box at (32, y) and the text from x+64 (x+160 beside a portrait).
                    Assert.True(scene.pos[i].X is >= 0 and <= 32 && scene.pos[i].Y is >= 0 and <= 480 - 128, name + ", phase " + i + ": box at " + scene.pos[i]);
                }
            }
        }

        [Fact]
        public void A_talk_whose_event_switch_is_set_ends_at_once_and_its_handler_does_not_run()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g);
                g.eventHandles[0] = 1; // "Meet Alice" has switch 0
                yield return Steps.Talk(g, "JamesConrad");
                Scene scene = g.Get<Scene>("scene");
                Assert.Equal(("Meet Alice", false), (scene.handle, scene.on)); // over with no page turned
                // JamesConrad's scenePlace staying 0 shows that the handler never ran.
                Assert.Equal(0, Steps.Npc(g, "JamesConrad").scenePlace); // "Meet Alice"'s handler runs only while its switch is below 1
            }
        }
    }
}
