/*
 * Checks that each data class's constructor finds the table row named by its argument and copies
 * its columns into fields. An enemy row is scaled by the static Main.difficulty when it is read.
 * Level-ups teach magicks from their own rows. A name with no row throws. A kill's item drop
 * depends on the roll in map.rand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AdventureRpg;
using DorroTia;
using Microsoft.Xna.Framework;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    /// <summary>Data rows (Data/Database/*.txt): each class reads the row whose first column is its name.</summary>
    public class LookupTests
    {
        /// <summary>
        /// xUnit runs the constructor before each fact. It points the working directory at the test
        /// output, where the relative Data paths resolve.
        /// </summary>
        public LookupTests()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        [Fact]
        public void Each_table_s_row_is_read_column_by_column()
        {
            Weapon bow = new Weapon("Short Bow");
            Assert.Equal(("Short Bow", "Bow", "Arrow", "Spark", 1), (bow.name, bow.texPath, bow.particleTexPath, bow.explosionTexPath, bow.explosionType));
            Assert.Equal((true, 1, 240, 0, 5, "swing", "hit"), (bow.isRanged, bow.attack, bow.range, bow.stun, bow.weight, bow.attackSound, bow.hitSound));

            Magick fireBall = new Magick("Fire Ball");
            Assert.Equal((1, 4f, 800, 2, 3, false, 200), (fireBall.fireType, fireBall.speed, fireBall.recastTime, fireBall.mpCost, fireBall.hpDamage, fireBall.self, fireBall.castLife));

            Item ginseng = new Item("Ginseng Leaf");
            Assert.Equal(("Ginseng Leaf", "Restores 5 soul", "Ginseng Leaf", 15, 7, 0, 5, "heal", false, false, 0),
                (ginseng.name, ginseng.desc, ginseng.texPath, ginseng.price_buy, ginseng.price_sell, ginseng.hpRecover, ginseng.mpRecover, ginseng.useSound, ginseng.unUsable, ginseng.keyItem, ginseng.count));

            Quest gardener = new Quest("G. Gardener");
            Assert.Equal(("G. Gardener", "The guild needs 3 Herb Leaves", "Herb Leaf", 3, false, 30, "Guild Badge", 1, "", false),
                (gardener.name, gardener.description, gardener.itemRequired, gardener.numRequired, gardener.repeatable, gardener.rewardGold, gardener.rewardItem, gardener.rewardQuantity, gardener.rewardEquip, gardener.isDone));

            TEA.Location port = new TEA.Location("Port Maracas");
            Assert.Equal(("Port Maracas", new Vector2(420, 300), "PortMaracas_Gates", false, new Vector2(5, 5), "Peoples March", "", 4),
                (port.world_name, port.world_pos, port.start_map, port.hasEnemies, port.start_pos, port.start_music, port.start_bgs, port.worldID));
        }

        [Fact]
        public void An_enemy_row_scales_hp_up_and_xp_down_with_the_difficulty()
        {
            // Main.difficulty is static and shared by other tests, so it is saved and put back as
            // soon as the enemy is built.
            float difficulty = Main.difficulty;
            Main.difficulty = 1.25f;
            Enemy wolf = new Enemy("Dream Wolf");
            Main.difficulty = difficulty;
            // The scaled hp of 6 × 1.25 = 7.5 is held as the whole number 7.
            Assert.Equal((7, 7, 9), (wolf.maxHp, wolf.hp, wolf.xp)); // 6 and 12 in the row
            Assert.Equal(("Wolf Fang", 1), (wolf.weapons[0].name, wolf.weapons[0].attack));
            Assert.Equal((5, "Herb Leaf"), (wolf.goldReward, Assert.Single(wolf.itemReward)));
            Assert.Equal((4, 3, false, Enemy.Behavior.Normal), (wolf.maxBravery, wolf.maxStunResist, wolf.spawner, wolf.behavior));
        }

        [Fact]
        public void Once_a_magick_is_known_levels_9_to_33_teach_the_thirteen_others_from_their_rows()
        {
            // The map is passed to LevelUp and the known list goes by ref so that LevelUp can
            // append to it.
            Player player = new Player();
            List<Magick> known = new List<Magick> { new Magick("Fire Ball") };
            Map map = new Map("Seaplains_Campsite", false);
            // Going from level 2 to 33 makes 32 calls. One known magick plus thirteen learned
            // gives 14.
            for (int level = 2; level <= 33; level++)
            {
                player.LevelUp(map, ref known);
            }
            Assert.Equal(14, known.Count);
            // Index 1 is the first magick learned and index 13 the last, each with its cost taken
            // from its own row.
            Assert.Equal(("Wind Slash", 3, "Shock Ball", 10), (known[1].name, known[1].mpCost, known[13].name, known[13].mpCost));
        }

        [Fact]
        public void An_unknown_name_runs_off_the_end_of_the_table()
        {
            // Each constructor scans its table for the name. When none matches it ends in a
            // NullReferenceException, which this test pins down for all six tables.
            Assert.Throws<NullReferenceException>(() => new Weapon("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new Enemy("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new Magick("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new Item("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new Quest("Dragon Egg"));
            Assert.Throws<NullReferenceException>(() => new TEA.Location("Dragon Egg"));
        }

        [Fact]
        public void A_kill_drops_its_item_on_a_roll_under_40()
        {
            Map map = new Map("Seaplains_Campsite", false);
            // A roll of 39 drops the herb at the given spot, and a roll of 40 drops nothing. So
            // exactly one item is on the map afterwards.
            map.rand = new Roll(39, 100);
            map.SpawnItem(new[] { "Herb Leaf" }, new Vector2(100, 200));
            map.rand = new Roll(40, 100);
            map.SpawnItem(new[] { "Herb Leaf" }, new Vector2(100, 200));
            Item herb = Assert.Single(map.items);
            Assert.Equal(("Herb Leaf", new Vector2(100, 200)), (herb.name, herb.pos));
        }
    }
}
