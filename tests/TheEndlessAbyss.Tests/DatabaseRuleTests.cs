using System;
using System.IO;
using AdventureRpg;
using Microsoft.Xna.Framework;
using Xunit;

namespace TheEndlessAbyss.Tests
{
    public class DatabaseRuleTests
    {
        public DatabaseRuleTests()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        [Fact]
        public void A_weapon_row_reads_its_columns_in_order()
        {
            Weapon bow = new Weapon("Short Bow");
            Assert.Equal(("Short Bow", "Bow", "Arrow", "Spark", 1), (bow.name, bow.texPath, bow.particleTexPath, bow.explosionTexPath, bow.explosionType));
            Assert.Equal((true, 1, 240, 0, 5), (bow.isRanged, bow.attack, bow.range, bow.stun, bow.weight));
            Assert.Equal(("swing", "hit"), (bow.attackSound, bow.hitSound));
        }

        [Fact]
        public void An_enemy_row_scales_hp_up_and_xp_down_with_the_difficulty()
        {
            float difficulty = Main.difficulty;
            Main.difficulty = 1.25f;
            Enemy wolf = new Enemy("Dream Wolf");
            Main.difficulty = difficulty;
            Assert.Equal((7, 7, 9), (wolf.maxHp, wolf.hp, wolf.xp));
            Assert.Equal(("Wolf Fang", 1), (wolf.weapons[0].name, wolf.weapons[0].attack));
            Assert.Equal((5, "Herb Leaf"), (wolf.goldReward, Assert.Single(wolf.itemReward)));
            Assert.Equal((4, 3, false), (wolf.maxBravery, wolf.maxStunResist, wolf.spawner));
            Assert.Equal(Enemy.Behavior.Normal, wolf.behavior);
        }

        [Fact]
        public void Magick_rows_read_cost_damage_and_target()
        {
            Magick fireBall = new Magick("Fire Ball");
            Magick cure = new Magick("Cure");
            Assert.Equal((1, 4f, 800, 2, 3, false, 200), (fireBall.fireType, fireBall.speed, fireBall.recastTime, fireBall.mpCost, fireBall.hpDamage, fireBall.self, fireBall.castLife));
            Assert.Equal((3, -4, true), (cure.mpCost, cure.hpDamage, cure.self));
        }

        [Fact]
        public void A_name_missing_from_its_table_is_not_loaded()
        {
            Assert.ThrowsAny<Exception>(() => new Weapon("Wind Blade"));
            Assert.ThrowsAny<Exception>(() => new Enemy("Wind Wolf"));
            Assert.ThrowsAny<Exception>(() => new Magick("Wind Slash"));
        }

        [Fact]
        public void A_kill_drops_its_item_on_a_roll_under_40()
        {
            Map map = new Map("Seaplains_Campsite", false);
            map.rand = new Roll(39);
            map.SpawnItem(new[] { "Herb Leaf" }, new Vector2(100, 200));
            map.rand = new Roll(40);
            map.SpawnItem(new[] { "Herb Leaf" }, new Vector2(100, 200));
            Item herb = Assert.Single(map.items);
            Assert.Equal(("Herb Leaf", new Vector2(100, 200)), (herb.name, herb.pos));
        }

        class Roll : Random
        {
            readonly int value;

            public Roll(int value)
            {
                this.value = value;
            }

            public override int Next(int maxValue)
            {
                return value;
            }
        }
    }
}
