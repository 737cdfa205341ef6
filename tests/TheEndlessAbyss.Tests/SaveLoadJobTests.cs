using System.Collections;
using System.IO;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class SaveLoadJobTests
    {
        [Fact]
        public void Journal_saves_the_game_to_the_chosen_slot_and_lists_it()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return JobSteps.NewGame(g);
                Map map = g.Get<Map>("map");
                AdventureRpg.System system = g.Get<AdventureRpg.System>("system");
                g.Get<Menu>("menu").gold = 123;
                map.npcs.Single(n => n.name == "JamesConrad").scenePlace = 1;
                yield return g.Hold(Keys.Right, 16);
                yield return g.Press(Keys.M);
                yield return JobSteps.Down(g, 5);
                yield return g.Press(Keys.Enter); // Journal
                yield return JobSteps.Down(g, 2);
                yield return g.Press(Keys.Enter);

                string saves = Path.Combine(StorageDevice.RootPath, "TEA", "SavedGames");
                string[] lines = File.ReadAllLines(Path.Combine(saves, "data_2.tea"));
                string npcData = string.Join("#", map.npcs.Select(n => n.scenePlace));
                Assert.Equal(new[] { "123", "0", "Zachary Rickettz", "1" }, lines[3..7]);
                Assert.Equal("4#4#0", lines[11]);
                Assert.Equal(new[] { "Seaplains_Campsite", "False", npcData }, lines[21..24]);
                Assert.Equal(new[] { "192", "160" }, lines[26..28]);
                Assert.Equal("Easy", lines[33]);
                Assert.Equal(npcData, File.ReadAllLines(Path.Combine(saves, "MapData", "Maps_2", "Seaplains_Campsite.tea"))[0]);
                Assert.Equal((7, "Zachary Rickettz", 1, null), (system.saveFiles.Count, system.saveFiles[2].playerName, system.saveFiles[2].level, system.saveFiles[0].playerName));

                yield return g.Press(Keys.Escape);
                yield return JobSteps.Down(g, 5);
                yield return g.Press(Keys.Enter);
                Assert.Equal(7, system.saveFiles.Count);
            }
        }

        [Fact]
        public void Load_on_the_title_does_nothing_in_trial_mode()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return g.WaitFor(Main.CurrentState.Start);
                yield return g.Press(Keys.Space);
                yield return JobSteps.Down(g, 1);
                yield return g.Press(Keys.Space);
                Assert.Equal((Main.CurrentState.Title, Title.CurrentState.Hub), (Main.currentState, g.Get<Title>("title").currentState));
            }
        }
    }
}
