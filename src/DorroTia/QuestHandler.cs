/*
 * Writes and reads the quest completion flags of a save slot as a plain text file in the storage
 * container. Save writes two lines per quest, the name and then isDone, and Load reads them back
 * in the same pairs, so the two methods must keep this order in step.
 */
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;

namespace DorroTia
{
    public class QuestHandler
    {
        /// <summary>
        /// Opens the container into the caller's variable. The file is named Quests_ plus the slot
        /// number plus .tea, in Data/SavedGames under the container path; it is created or
        /// overwritten, and isDone is written as True or False.
        /// </summary>
        public void Save(List<Quest> quests, int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            using (container = deviceManager.Device.OpenContainer(AdventureRpg.Main.storagePath))
            {
                string saveGameDirectory = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(saveGameDirectory);

                using StreamWriter writer = new StreamWriter(saveGameDirectory + "Quests_" + slot + ".tea");
                foreach(Quest q in quests)
                {
                    writer.WriteLine(q.name);
                    writer.WriteLine(q.isDone);
                }
                writer.Close();

                container.Dispose();
            }
        }
        public List<Quest> Load(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            List<Quest> quests = new List<Quest>();
            using (container = deviceManager.Device.OpenContainer(AdventureRpg.Main.storagePath))
            {
                string saveGameDirectory = Path.Combine(container.Path, "Data/SavedGames/");
                Directory.CreateDirectory(saveGameDirectory);

                using StreamReader reader = new StreamReader(saveGameDirectory + "Quests_" + slot + ".tea");
                // Each pass consumes a name line and a flag line; a file with an odd number of
                // lines leaves ReadLine returning null, which makes bool.Parse throw.
                while (!reader.EndOfStream)
                {
                    quests.Add(new Quest(reader.ReadLine()));
                    quests[quests.Count - 1].isDone = bool.Parse(reader.ReadLine());
                }
                reader.Close();

                container.Dispose();

                return quests;
            }
        }
    }
}
