/*
 * Loads a quest by finding the row of a tab-separated quest database whose first column equals the
 * given name. It reads that row's columns in order: name, description, required item and count,
 * repeatable flag, gold, reward item and quantity, and reward equipment. Every quest starts not
 * done.
 */
using System.IO;
using System.Globalization;

namespace DorroTia
{
    public class Quest
    {
        public string name;
        public string description;
        public bool isDone;
        public bool repeatable;

        // Items the guild wants
        public string itemRequired;
        public int numRequired;

        // What the guild pays
        public int rewardGold;
        public string rewardItem;
        public int rewardQuantity;
        public string rewardEquip;

        public Quest(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Quests.txt");
            string[] currentLine = reader.ReadLine().Split('\t');
            while (currentLine[0] != filename)
            {
                currentLine = reader.ReadLine().Split('\t');
            }
            reader.Close();

            name = currentLine[0];
            description = currentLine[1];
            itemRequired = currentLine[2];
            // Counts parse with the invariant culture. A row with fewer than nine columns throws
            // here or below.
            numRequired = int.Parse(currentLine[3], CultureInfo.InvariantCulture);
            repeatable = bool.Parse(currentLine[4]);
            rewardGold = int.Parse(currentLine[5], CultureInfo.InvariantCulture);
            rewardItem = currentLine[6];
            rewardQuantity = int.Parse(currentLine[7], CultureInfo.InvariantCulture);
            rewardEquip = currentLine[8];
            isDone = false;
        }
    }
}
