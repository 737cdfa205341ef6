/*
 * Checks saving through the Journal. A new game (still in trial mode) saves to slot 2, which
 * writes the main data file and the campsite's NPC progress file and fills that slot in the
 * saved-files list. Reopening the Journal with a cut-short save reads seven slots again and lets
 * go of the file. A directory standing where slot 3's file belongs makes the save fail, and the
 * slot is left empty.
 */
using System.Collections;
using System.IO;
using System.Linq;
using AdventureRpg;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Saving from the menu's Journal; loading it back is in LoadRestoreTests.</summary>
    public class SaveLoadTests
    {
        [Fact]
        public void Journal_saves_the_game_and_the_map_s_npc_progress_to_the_chosen_slot_and_lists_it_once_or_says_it_failed()
        {
            GameRunner.Run(Script);

            static IEnumerable Script(GameRunner g)
            {
                yield return Steps.NewGame(g); // in trial mode, which blocks loading only
                AdventureRpg.System system = g.Get<AdventureRpg.System>("system");
                // The value 1 makes JamesConrad's entry in the saved NPC line differ from the
                // others' at a new game.
                Steps.Npc(g, "JamesConrad").scenePlace = 1;
                yield return g.Press(Keys.M);
                yield return Steps.Down(g, 5);
                yield return g.Press(Keys.Enter); // Journal
                // Two rows down from the top is slot 2, so the files are named data_2.
                yield return Steps.Down(g, 2);
                yield return g.Press(Keys.Enter);

                string saves = Path.Combine(StorageDevice.RootPath, "TEA", "SavedGames");
                Assert.True(File.Exists(Path.Combine(saves, "data_2.tea")));
                // The map file's first line holds every NPC's scene place in map order, joined by
                // '#'.
                string npcData = string.Join("#", g.Get<Map>("map").npcs.Select(n => n.scenePlace));
                Assert.Equal(npcData, File.ReadAllLines(Path.Combine(saves, "MapData", "Maps_2", "Seaplains_Campsite.tea"))[0]);
                // All seven slots are listed. Slot 2 holds the new player at level 1, and the
                // unused slot 0 has no player name.
                Assert.Equal((7, "Zachary Rickettz", 1, null), (system.saveFiles.Count, system.saveFiles[2].playerName, system.saveFiles[2].level, system.saveFiles[0].playerName));

                File.WriteAllText(Path.Combine(saves, "data_4.tea"), "1\n"); // a save cut short
                yield return g.Press(Keys.Escape);
                yield return Steps.Down(g, 5);
                yield return g.Press(Keys.Enter); // the Journal again: the same seven slots
                Assert.Equal(7, system.saveFiles.Count);
                // FileShare.None fails to open the file while any other handle to it is open, so
                // this proves the Journal closed the file after reading it.
                using (new FileStream(Path.Combine(saves, "data_4.tea"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { } // read and closed
                Assert.False(g.Get<Menu>("menu").saveFailed);

                // A directory with the file's name makes writing slot 3 fail. The menu's
                // saveFailed flag goes up and slot 3 keeps no name.
                Directory.CreateDirectory(Path.Combine(saves, "data_3.tea")); // a slot that can't be written
                yield return Steps.Down(g, 3);
                yield return g.Press(Keys.Enter);
                Assert.True(g.Get<Menu>("menu").saveFailed);
                Assert.Null(system.saveFiles[3].playerName);
            }
        }
    }
}
