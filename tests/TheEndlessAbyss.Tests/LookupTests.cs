using System;
using System.IO;
using AdventureRpg;
using DorroTia;
using Microsoft.Xna.Framework;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class LookupTests
    {
        public LookupTests()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        [Fact]
        public void Item_reads_every_column_of_its_row()
        {
            Item ginseng = new Item("Ginseng Leaf");
            Item badge = new Item("Guild Badge");
            Assert.Equal(("Ginseng Leaf", "Restores 5 soul", "Ginseng Leaf", 15, 7, 0, 5, "heal", false, false, 0),
                (ginseng.name, ginseng.desc, ginseng.texPath, ginseng.price_buy, ginseng.price_sell, ginseng.hpRecover, ginseng.mpRecover, ginseng.useSound, ginseng.unUsable, ginseng.keyItem, ginseng.count));
            Assert.Equal((true, true), (badge.unUsable, badge.keyItem));
        }

        [Fact]
        public void Quest_reads_every_column_of_its_row()
        {
            Quest gardener = new Quest("G. Gardener");
            Assert.Equal(("G. Gardener", "The guild needs 3 Herb Leaves", "Herb Leaf", 3, false, 30, "Guild Badge", 1, "", false),
                (gardener.name, gardener.description, gardener.itemRequired, gardener.numRequired, gardener.repeatable, gardener.rewardGold, gardener.rewardItem, gardener.rewardQuantity, gardener.rewardEquip, gardener.isDone));
            Assert.Equal((true, "Short Bow"), (new Quest("Bone Finder").repeatable, new Quest("Bow Seeker I").rewardEquip));
        }

        [Fact]
        public void Location_reads_every_column_of_its_row()
        {
            TEA.Location port = new TEA.Location("Port Maracas");
            Assert.Equal(("Port Maracas", new Vector2(420, 300), "PortMaracas_Gates", false, new Vector2(5, 5), "Peoples March", "", 4),
                (port.world_name, port.world_pos, port.start_map, port.hasEnemies, port.start_pos, port.start_music, port.start_bgs, port.worldID));
        }

        [Fact]
        public void An_unknown_name_runs_off_the_end_of_the_table()
        {
            Assert.Throws<NullReferenceException>(() => new Item("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new Quest("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new TEA.Location("Dragon Egg"));
        }
    }
}
