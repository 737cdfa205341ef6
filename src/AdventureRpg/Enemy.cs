/*
 * Defines a map enemy that is built either from a hard-coded template or from a tab-separated
 * record in the enemy database, then driven each frame by Update and rendered by Draw. Update
 * counts down shared millisecond timers and rolls a random tactic into currentState. It then moves
 * the enemy toward, around or away from the player, starts melee swings or spell casts, and keeps
 * the enemy inside the map and off collidable tiles. Draw reads the currentAnimation and
 * appearSize that Update leaves behind, so Update runs before Draw each frame. A new enemy starts
 * in Appearing, the enum's default value, and acts only after it has grown to full width.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

#region Using Statements
using System.IO;
using System.Globalization;
#endregion

namespace AdventureRpg
{
    /// <summary>
    /// The position pos is the bottom-centre of the sprite: the draw origin, the map clamp and the
    /// collision box all measure half a width sideways and a full height upward from it.
    /// </summary>
    public class Enemy : Sprite
    {
        /// <summary>
        /// Set from the database record: Distance when the enemy has at least one magick, Normal
        /// otherwise. It weights the random tactic roll in Update.
        /// </summary>
        public enum Behavior
        {
            Normal,
            Distance
        }
        /// <summary>
        /// Appearing is listed first, so it is the state of a freshly constructed enemy. Update
        /// leaves it only when appearSize reaches the frame width.
        /// </summary>
        public enum CurrentState
        {
            Appearing,
            Standby,
            Charging,
            Evading,
            Stunned,
            Fleeing
        }
        /// <summary>
        /// Distance in map units under which a Standby enemy switches to Charging.
        /// </summary>
        public int sense;
        public int attack;
        /// <summary>
        /// At 0, Charging and Evading switch to Fleeing. Update refills it to maxBravery once
        /// recoverTimer has run out.
        /// </summary>
        public int bravery;
        public int maxBravery;
        /// <summary>
        /// Counted down in milliseconds by Update; while it is above 0 the tactic timer is frozen.
        /// </summary>
        public int stunTimer;
        public int stunRate;
        /// <summary>
        /// At 0 it puts a Charging or Evading enemy into Stunned. It is refilled to maxStunResist
        /// when recoverTimer expires, and that refill is what ends the stun.
        /// </summary>
        public int stunResist;
        public int maxStunResist;
        /// <summary>
        /// Counts down from appearRate milliseconds; each time it expires, appearSize grows by 2
        /// pixels.
        /// </summary>
        public int appearTimer;
        public int appearRate;
        /// <summary>
        /// Width in pixels at which the sprite is drawn while Appearing.
        /// </summary>
        public int appearSize;
        /// <summary>
        /// Milliseconds until the next tactic roll. It starts at 0, so the first roll comes soon
        /// after appearing, and it is set to 3000 after each roll.
        /// </summary>
        public int tacticTimer;

        /// <summary>
        /// Milliseconds before another spell may be cast; set to twice the chosen magick's
        /// recastTime.
        /// </summary>
        public int recastTimer;
        /// <summary>
        /// Set to -1 or 1 by each tactic roll, choosing which way Evading circles the player; it is
        /// 0 before the first roll.
        /// </summary>
        public int evadeType;

        /// <summary>
        /// Database name of the enemy this one summons; numSpawns is how many appear per summon.
        /// </summary>
        public string enemySpawn;
        public int numSpawns;
        //rewards
        public int goldReward;
        /// <summary>
        /// Split on '#'. Unlike the magick list, empty entries are kept.
        /// </summary>
        public string[] itemReward;

        public Enemy.Behavior behavior;

        /// <summary>
        /// True only when the record gave numSpawns above 0; the default constructor leaves it
        /// false.
        /// </summary>
        public bool spawner;
        public Enemy.CurrentState currentState;
        /// <summary>
        /// Initialized here so that both constructors and Update can read Count without a null
        /// check.
        /// </summary>
        public List<Magick> magicks = new List<Magick>();
        /// <summary>
        /// Builds a fixed 32x32 enemy with sense 100, its weapon range halved and no magicks, so
        /// behavior keeps its default of Normal.
        /// </summary>
        public Enemy()
        {
            sense = 100;
            walkSpeed = 1;
            texPath = "Lizard Man";
            maxHp = 7;
            hp = maxHp;
            weapons = new Weapon[1];
            weapons[0] = new Weapon();
            weapons[0].range = weapons[0].range / 2;
            appearRate = 40;
            maxBravery = 1;
            bravery = maxBravery;
            maxStunResist = 3;
            stunResist = maxStunResist;
            stunRate = 1000;

            // Sheet rows are South, East, North and West at y 0, 32, 64 and 96. Walk and Run share
            // the same 4 cells from column 0 and differ only in the second argument, 100 against
            // 50. Stand and Stun reuse the first cell of each row. Swing uses column 1, except
            // SwingNorth, which takes column 3 at x 96.
            animations = new Dictionary<string, Animation>();
            animations.Add("WalkSouth", new Animation(4, 100, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("WalkEast", new Animation(4, 100, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("WalkNorth", new Animation(4, 100, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("WalkWest", new Animation(4, 100, new Vector2(0, 96), new Vector2(32, 32)));
            animations.Add("RunSouth", new Animation(4, 50, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("RunEast", new Animation(4, 50, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("RunNorth", new Animation(4, 50, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("RunWest", new Animation(4, 50, new Vector2(0, 96), new Vector2(32, 32)));
            animations.Add("StandSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("StandEast", new Animation(1, 100, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("StandNorth", new Animation(1, 100, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("StandWest", new Animation(1, 100, new Vector2(0, 96), new Vector2(32, 32)));
            animations.Add("SwingSouth", new Animation(1, 40, new Vector2(32, 0), new Vector2(32, 32)));
            animations.Add("SwingEast", new Animation(1, 40, new Vector2(32, 32), new Vector2(32, 32)));
            animations.Add("SwingNorth", new Animation(1, 40, new Vector2(96, 64), new Vector2(32, 32)));
            animations.Add("SwingWest", new Animation(1, 40, new Vector2(32, 96), new Vector2(32, 32)));
            animations.Add("StunSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32, 32)));
            animations.Add("StunEast", new Animation(1, 100, new Vector2(0, 32), new Vector2(32, 32)));
            animations.Add("StunNorth", new Animation(1, 100, new Vector2(0, 64), new Vector2(32, 32)));
            animations.Add("StunWest", new Animation(1, 100, new Vector2(0, 96), new Vector2(32, 32)));
            currentAnimation = "StandSouth";
        }

        /// <summary>
        /// Scans Data/Database/Enemies.txt from the top for the record whose first tab-separated
        /// column equals filename. If no line matches, ReadLine returns null at the end of the file
        /// and the Split call on it throws.
        /// </summary>
        public Enemy(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Enemies.txt");
            string[] currentLine = reader.ReadLine().Split(new char[] { '\t' });
            while (currentLine[0] != filename)
            {
                currentLine = reader.ReadLine().Split(new char[] { '\t' });
            }
            reader.Close();
            // Columns: 0 name, 1 texture path, 2 walk speed, 3 max HP, 4 max MP, 5 weapon name, 6
            // max bravery, 7 max stun resist, 8 and 9 sprite scale, 10 XP, 11 spawn count, 12
            // spawned enemy name, 13 magick names, 14 gold, 15 item rewards.
            this.name = currentLine[0];
            sense = 600;
            texPath = currentLine[1];


            behavior = Enemy.Behavior.Normal;

            walkSpeed = float.Parse(currentLine[2], CultureInfo.InvariantCulture);
            maxHp = int.Parse(currentLine[3], CultureInfo.InvariantCulture);
            // HP is multiplied by Main.difficulty and truncated to an int. For example, 10 HP at
            // difficulty 1.5 becomes 15, and 7 HP becomes 10.
            maxHp = (int)(maxHp * Main.difficulty);
            hp = maxHp;
            maxMp = int.Parse(currentLine[4], CultureInfo.InvariantCulture);
            mp = maxMp;
            weapons = new Weapon[1];
            weapons[0] = new Weapon(currentLine[5]);
            appearRate = 50;
            maxBravery = int.Parse(currentLine[6], CultureInfo.InvariantCulture);
            bravery = maxBravery;
            maxStunResist = int.Parse(currentLine[7], CultureInfo.InvariantCulture);
            stunResist = maxStunResist;
            stunRate = 7500;

            // Integer scale factors multiply the 32-pixel cell size; a scale of (2, 1) gives 64x32
            // frames.
            Vector2 scaling = new Vector2(int.Parse(currentLine[8], CultureInfo.InvariantCulture), int.Parse(currentLine[9], CultureInfo.InvariantCulture));
            // XP is divided by the same difficulty, so harder settings give tougher enemies that
            // pay less: 30 XP at difficulty 1.5 yields 20.
            xp = int.Parse(currentLine[10]);
            xp = (int)(xp / Main.difficulty);

            numSpawns = int.Parse(currentLine[11], CultureInfo.InvariantCulture);
            if (numSpawns > 0)
            {
                spawner = true;
            }
            enemySpawn = currentLine[12];

            // Magick names are '#'-separated and empty pieces are skipped, so an empty column or a
            // trailing '#' adds nothing.
            string[] magickNames = currentLine[13].Split(new char[] { '#' });
            foreach (string s in magickNames)
            {
                if (s != "")
                {
                    magicks.Add(new Magick(s));
                }
            }
            // Any magick makes the enemy a Distance fighter, which favours Evading over Charging
            // in Update.
            if (magicks.Count > 0)
            {
                behavior = Enemy.Behavior.Distance;
            }
            else
            {
                behavior = Enemy.Behavior.Normal;
            }
            goldReward = int.Parse(currentLine[14], CultureInfo.InvariantCulture);
            itemReward = currentLine[15].Split(new char[] { '#' });


            // Uses the same sheet layout as the default constructor with every offset and size
            // scaled. With scaling (2, 2), WalkNorth sits at y 128 in 64x64 frames and SwingNorth
            // at x 192.
            animations = new Dictionary<string, Animation>();
            animations.Add("WalkSouth", new Animation(4, 100, new Vector2(0, 0), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("WalkEast", new Animation(4, 100, new Vector2(0, 32 * scaling.Y), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("WalkNorth", new Animation(4, 100, new Vector2(0, 32 * scaling.Y * 2), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("WalkWest", new Animation(4, 100, new Vector2(0, 32 * scaling.Y * 3), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("RunSouth", new Animation(4, 50, new Vector2(0, 0), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("RunEast", new Animation(4, 50, new Vector2(0, 32 * scaling.Y), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("RunNorth", new Animation(4, 50, new Vector2(0, 32 * scaling.Y * 2), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("RunWest", new Animation(4, 50, new Vector2(0, 32 * scaling.Y * 3), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StandSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StandEast", new Animation(1, 100, new Vector2(0, 32 * scaling.Y), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StandNorth", new Animation(1, 100, new Vector2(0, 32 * scaling.Y * 2), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StandWest", new Animation(1, 100, new Vector2(0, 32 * scaling.Y * 3), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("SwingSouth", new Animation(1, 40, new Vector2(32 * scaling.X, 0), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("SwingEast", new Animation(1, 40, new Vector2(32 * scaling.X, 32 * scaling.Y), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("SwingNorth", new Animation(1, 40, new Vector2(32 * scaling.X * 3, 32 * scaling.Y * 2), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("SwingWest", new Animation(1, 40, new Vector2(32 * scaling.X, 32 * scaling.Y * 3), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StunSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StunEast", new Animation(1, 100, new Vector2(0, 32 * scaling.Y), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StunNorth", new Animation(1, 100, new Vector2(0, 32 * scaling.Y * 2), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            animations.Add("StunWest", new Animation(1, 100, new Vector2(0, 32 * scaling.Y * 3), new Vector2(32 * scaling.X, 32 * scaling.Y)));
            currentAnimation = "StandSouth";
        }

        /// <summary>
        /// Runs one frame of enemy logic. posDiff points from the player to the enemy, so moving
        /// along its angle goes away from the player and moving against it goes toward the player.
        /// </summary>
        public void Update(GameTime gametime, Player player, Map map)
        {
            Vector2 posDiff = this.pos - player.pos;

            // All timers are in milliseconds. Each counts down by the frame's elapsed time and is
            // clamped at 0, so a test for == 0 means the timer has expired.
            attackTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (attackTimer <= 0) { attackTimer = 0; }
            recastTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (recastTimer <= 0) { recastTimer = 0; }
            stunTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (stunTimer <= 0) { stunTimer = 0; }
            slideTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (slideTimer <= 0) { slideTimer = 0; }

            // The tactic clock pauses during a stun or a swing and before the enemy has appeared.
            if (stunTimer == 0 && attackTimer == 0 && currentState != CurrentState.Appearing)
            {
                tacticTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (tacticTimer <= 0) { tacticTimer = 0; }
            }
            if (tacticTimer == 0 && currentState != CurrentState.Appearing)
            {
                // Once the clock has expired there is a 1-in-3 chance per frame of rolling, so a
                // new tactic arrives a few frames after the 3000 ms run out rather than exactly on
                // time.
                int x = map.rand.Next(3);
                if (x == 0 && tacticTimer == 0)
                {
                    tacticTimer = 3000;
                    // A six-way roll. Normal enemies Charge on 0-2, Evade on 3-4 and Flee on 5;
                    // Distance enemies Evade on 0-2, Flee on 3-4 and Charge on 5. The roll can
                    // also replace Standby or Stunned.
                    int decision = map.rand.Next(6);
                    if (behavior == Behavior.Normal)
                    {
                        if (decision == 0 || decision == 1 || decision == 2)
                        {
                            currentState = CurrentState.Charging;
                        }
                        if (decision == 3 || decision == 4)
                        {
                            currentState = CurrentState.Evading;
                        }
                        if (decision == 5)
                        {
                            currentState = CurrentState.Fleeing;
                        }
                    }
                    if (behavior == Behavior.Distance)
                    {
                        if (decision == 0 || decision == 1 || decision == 2)
                        {
                            currentState = CurrentState.Evading;
                        }
                        if (decision == 3 || decision == 4)
                        {
                            currentState = CurrentState.Fleeing;
                        }
                        if (decision == 5)
                        {
                            currentState = CurrentState.Charging;
                        }
                    }
                    // Each roll also picks a fresh circling direction for Evading.
                    int n = map.rand.Next(2);
                    if (n == 0) { evadeType = -1; }
                    if (n == 1) { evadeType = 1; }
                }
            }

            // With appearRate 50 and a 32-pixel frame, appearSize goes 0, 2, and so on up to 32 in
            // 16 steps, about 800 ms, and then the state becomes Standby. The equality test works
            // because the width, 32 times an integer scale, is even.
            if (currentState == CurrentState.Appearing)
            {
                appearTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (appearTimer <= 0) { appearTimer = 0; }
                if (appearTimer == 0)
                {
                    appearSize += 2;
                    appearTimer = appearRate;
                }
                if (appearSize == animations[currentAnimation].result.Width)
                {
                    currentState = CurrentState.Standby;
                }
            }

            // Depleted bravery or stun resistance comes back in full only once recoverTimer has
            // run out; values above 0 are left as they are.
            recoverTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (recoverTimer <= 0) { recoverTimer = 0; }
            if (recoverTimer == 0)
            {
                if (bravery == 0) { bravery = maxBravery; }
                if (stunResist == 0) { stunResist = maxStunResist; }
            }

            invincibleTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (invincibleTimer <= 0) { invincibleTimer = 0; }

            // While invincible, the tint alternates between white and grey every 50 ms, and each
            // toggle also knocks the enemy three walk steps away from the player. Once
            // invincibility ends, the tint resets to white.
            flashTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (flashTimer <= 0)
            {
                flashTimer = 0;
                if (invincibleTimer > 0)
                {
                    if (flashTimer == 0)
                    {
                        // Only one toggle fires per pass, because the first sets flashTimer to 50
                        // and the second test then fails.
                        if (flashColor == Color.White || flashColor == new Color(255, 255, 255))
                        {
                            flashColor = new Color(200, 200, 200);
                            flashTimer = 50;
                        }
                    }
                    if (flashTimer == 0)
                    {
                        if (flashColor == Color.White || flashColor == new Color(200, 200, 200))
                        {
                            flashColor = new Color(255, 255, 255);
                            flashTimer = 50;
                        }
                    }
                    // Cos and sin of posDiff's angle form a unit vector from the player toward the
                    // enemy, so the push is directly away from the player.
                    this.pos.X += walkSpeed * 3 * (float)Math.Cos(Math.Atan2(posDiff.Y, posDiff.X));
                    this.pos.Y += walkSpeed * 3 * (float)Math.Sin(Math.Atan2(posDiff.Y, posDiff.X));
                }
                else
                {
                    flashColor = Color.White;
                    flashTimer = 0;
                }
            }
            // The square root of the summed squares is the plain Euclidean distance. At dx 300 and
            // dy 400 it is 500, inside a loaded enemy's sense of 600 but outside the default of
            // 100.
            if (currentState == CurrentState.Standby &&
                Math.Sqrt(Math.Abs((posDiff.X * posDiff.X)) + Math.Abs((posDiff.Y * posDiff.Y))) < sense)
            {
                currentState = CurrentState.Charging;
            }

            if (currentState == CurrentState.Charging)
            {
                // Nothing in this branch runs while a swing is still locking the enemy.
                if (attackTimer == 0)
                {
                    if (invincibleTimer == 0)
                    {
                        // Subtracting the unit vector steps walkSpeed toward the player. Movement
                        // is frozen during invincibility, when knockback moves the enemy instead.
                        this.pos.X -= walkSpeed * (float)Math.Cos(Math.Atan2(posDiff.Y, posDiff.X));
                        this.pos.Y -= walkSpeed * (float)Math.Sin(Math.Atan2(posDiff.Y, posDiff.X));
                    }
                    if (bravery == 0)
                    {
                        currentState = CurrentState.Fleeing;
                    }
                    // Checked after bravery, so an enemy out of both ends up Stunned rather than
                    // Fleeing.
                    if (stunResist == 0)
                    {
                        currentState = CurrentState.Stunned;
                    }
                    // Facing comes from a = atan2(dy, dx) + 1.57 on the enemy-minus-player vector,
                    // with sector edges on the diagonals. A player to the west gives 1.57, West;
                    // to the north 3.14, North; to the east 4.71, East. A player to the south
                    // gives 0, which matches no test and keeps South.
                    currentAnimation = "WalkSouth";
                    if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 0.785 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < 2.355)
                    {
                        currentAnimation = "WalkWest";
                    }
                    else if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 2.355 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < 3.924)
                    {
                        currentAnimation = "WalkNorth";
                    }
                    else if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 3.924 || (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > -1.57 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < -0.785))
                    {
                        currentAnimation = "WalkEast";
                    }

                    // Within 40 units the enemy swings. The hit box sits beside the sprite on the
                    // facing side: one sprite wide and range deep for South and North, range wide
                    // and one sprite tall for East and West.
                    if (Math.Sqrt(Math.Abs((posDiff.X * posDiff.X)) + Math.Abs((posDiff.Y * posDiff.Y))) < 40)
                    {
                        if (currentAnimation.Contains("South"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2,
                                (int)this.pos.Y + weapons[0].range / 2,
                                this.animations[currentAnimation].result.Width, weapons[0].range);
                        }
                        if (currentAnimation.Contains("North"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2,
                                (int)this.pos.Y - this.animations[currentAnimation].result.Height - weapons[0].range / 2,
                                this.animations[currentAnimation].result.Width, weapons[0].range);
                        }
                        if (currentAnimation.Contains("East"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X + this.animations[currentAnimation].result.Width / 2,
                                (int)this.pos.Y - this.animations[currentAnimation].result.Height,
                                weapons[0].range, this.animations[currentAnimation].result.Height);
                        }
                        if (currentAnimation.Contains("West"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2 - weapons[0].range,
                                (int)this.pos.Y - this.animations[currentAnimation].result.Height,
                                weapons[0].range, this.animations[currentAnimation].result.Height);
                        }
                        // The facing Walk name becomes the matching Swing key, which must exist in
                        // both the enemy's and the weapon's animation tables.
                        this.currentAnimation = currentAnimation.Replace("Walk", "Swing");
                        this.currentAnimation = currentAnimation.Replace("Run", "Swing");
                        this.currentAnimation = currentAnimation.Replace("Stand", "Swing");
                        // The swing lock lasts the weapon animation's full cycle plus 200 ms:
                        // frameRate 40 with maxFrames 3 gives 40 * 4 + 200 = 360.
                        attackTimer = weapons[0].animations[currentAnimation].frameRate * (weapons[0].animations[currentAnimation].maxFrames + 1) + 200;
                        weapons[0].animations[currentAnimation].Reset();
                        slideTimer = 50;
                    }
                    else if (Math.Sqrt(Math.Abs((posDiff.X * posDiff.X)) + Math.Abs((posDiff.Y * posDiff.Y))) < 160 && magicks.Count > 0 && recastTimer == 0)
                    {
                        // Between 40 and 160 units, an enemy with magicks and no pending recast
                        // picks one of its magicks at random and casts it.
                        int x = map.rand.Next(this.magicks.Count);
                        // Any exception while building or adding particles is swallowed, and
                        // recastTimer is then left at 0, so the cast can be tried again next
                        // frame.
                        try
                        {
                            // fireType chooses the spread. Type 1 fires one particle along the
                            // facing, type 2 fires two passing -18 and 18, and type 3 adds a
                            // centre one to those. Type 4 fires four along +x, -x, +y and -y, and
                            // type 5 fires two along +x and -x. Any other value adds nothing but
                            // still sets the recast delay.
                            if (this.magicks[x].fireType == 1) { this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife)); }
                            if (this.magicks[x].fireType == 2) { this.magicks[x].particles.Add(new Particle(this.pos, -18, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, 18, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife)); }
                            if (this.magicks[x].fireType == 3) { this.magicks[x].particles.Add(new Particle(this.pos, -18, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, 18, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife)); }
                            if (this.magicks[x].fireType == 4) { this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, new Vector2(this.magicks[x].speed, 0), this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, new Vector2(-this.magicks[x].speed, 0), this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, new Vector2(0, this.magicks[x].speed), this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, new Vector2(0, -this.magicks[x].speed), this.magicks[x].castLife));}
                            if (this.magicks[x].fireType == 5) { this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, new Vector2(this.magicks[x].speed,0), this.magicks[x].castLife)); this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, new Vector2(-this.magicks[x].speed, 0), this.magicks[x].castLife)); }
                            recastTimer = magicks[x].recastTime * 2;
                        }
                        catch
                        { }
                    }
                }
            }

            // Evading repeats Charging's bravery and stun checks, facing and melee logic, but
            // moves sideways instead of closer.
            if (currentState == CurrentState.Evading)
            {
                if (attackTimer == 0)
                {
                    if (invincibleTimer == 0)
                    {
                        // (-sin, cos) is the unit vector perpendicular to posDiff, so the enemy
                        // circles the player at roughly its current distance, in the direction set
                        // by evadeType.
                        this.pos.X -= this.evadeType * walkSpeed * (float)Math.Sin(Math.Atan2(posDiff.Y, posDiff.X));
                        this.pos.Y += this.evadeType * this.walkSpeed * (float)Math.Cos(Math.Atan2(posDiff.Y, posDiff.X));
                    }
                    if (bravery == 0)
                    {
                        currentState = CurrentState.Fleeing;
                    }
                    if (stunResist == 0)
                    {
                        currentState = CurrentState.Stunned;
                    }
                    currentAnimation = "WalkSouth";
                    if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 0.785 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < 2.355)
                    {
                        currentAnimation = "WalkWest";
                    }
                    else if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 2.355 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < 3.924)
                    {
                        currentAnimation = "WalkNorth";
                    }
                    else if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 3.924 || (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > -1.57 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < -0.785))
                    {
                        currentAnimation = "WalkEast";
                    }

                    if (Math.Sqrt(Math.Abs((posDiff.X * posDiff.X)) + Math.Abs((posDiff.Y * posDiff.Y))) < 40)
                    {
                        if (currentAnimation.Contains("South"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2,
                                (int)this.pos.Y + weapons[0].range / 2,
                                this.animations[currentAnimation].result.Width, weapons[0].range);
                        }
                        if (currentAnimation.Contains("North"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2,
                                (int)this.pos.Y - this.animations[currentAnimation].result.Height - weapons[0].range / 2,
                                this.animations[currentAnimation].result.Width, weapons[0].range);
                        }
                        if (currentAnimation.Contains("East"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X + this.animations[currentAnimation].result.Width / 2,
                                (int)this.pos.Y - this.animations[currentAnimation].result.Height,
                                weapons[0].range, this.animations[currentAnimation].result.Height);
                        }
                        if (currentAnimation.Contains("West"))
                        {
                            weapons[0].attackCollision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2 - weapons[0].range,
                                (int)this.pos.Y - this.animations[currentAnimation].result.Height,
                                weapons[0].range, this.animations[currentAnimation].result.Height);
                        }
                        this.currentAnimation = currentAnimation.Replace("Walk", "Swing");
                        this.currentAnimation = currentAnimation.Replace("Run", "Swing");
                        this.currentAnimation = currentAnimation.Replace("Stand", "Swing");
                        attackTimer = weapons[0].animations[currentAnimation].frameRate * (weapons[0].animations[currentAnimation].maxFrames + 1) + 200;
                        weapons[0].animations[currentAnimation].Reset();
                        slideTimer = 50;
                    }
                    else if (Math.Sqrt(Math.Abs((posDiff.X * posDiff.X)) + Math.Abs((posDiff.Y * posDiff.Y))) < 160 && magicks.Count > 0 && recastTimer == 0)
                    {
                        // Unlike Charging, an evading cast always fires a single particle,
                        // whatever the magick's fireType.
                        int x = map.rand.Next(this.magicks.Count);
                        try
                        {
                            this.magicks[x].particles.Add(new Particle(this.pos, currentAnimation, this.magicks[x].speed, this.magicks[x].castLife));
                            recastTimer = magicks[x].recastTime * 2;
                        }
                        catch
                        { }
                    }
                }
            }

            // A stunned enemy does not move itself; only knockback shifts it. It shows the Stun
            // frame of its current facing and returns to Standby once recoverTimer has refilled
            // stunResist.
            if (currentState == CurrentState.Stunned)
            {
                currentAnimation = currentAnimation.Replace("Walk", "Stun");
                currentAnimation = currentAnimation.Replace("Run", "Stun");
                currentAnimation = currentAnimation.Replace("Stand", "Stun");
                currentAnimation = currentAnimation.Replace("Swing", "Stun");
                if (stunResist > 0)
                {
                    currentState = CurrentState.Standby;
                }
            }

            // Adding the unit vector steps walkSpeed away from the player. With bravery above 0
            // the state returns to Charging after this one step, so a rolled Flee lasts only while
            // bravery is 0.
            if (currentState == CurrentState.Fleeing)
            {
                if (invincibleTimer == 0)
                {
                    this.pos.X += walkSpeed * (float)Math.Cos(Math.Atan2(posDiff.Y, posDiff.X));
                    this.pos.Y += walkSpeed * (float)Math.Sin(Math.Atan2(posDiff.Y, posDiff.X));
                }
                if (bravery > 0)
                {
                    currentState = CurrentState.Charging;
                }
                // The sectors are mirrored from Charging so the enemy faces away from the player;
                // a player to the south gives a = 0 and leaves the North default.
                currentAnimation = "WalkNorth";
                if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 0.785 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < 2.355)
                {
                    currentAnimation = "WalkEast";
                }
                else if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 2.355 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < 3.924)
                {
                    currentAnimation = "WalkSouth";
                }
                else if (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > 3.924 || (Math.Atan2(posDiff.Y, posDiff.X) + 1.57 > -1.57 && Math.Atan2(posDiff.Y, posDiff.X) + 1.57 < -0.785))
                {
                    currentAnimation = "WalkWest";
                }
            }

            // A spawner summons only when it is the last enemy on the map. Each call has a
            // 1-in-180 chance to add numSpawns new enemies of type enemySpawn, each loaded from
            // the database and starting in Appearing.
            if (spawner && map.enemies.Count == 1)
            {
                int randChance = map.rand.Next(3 * 60);
                if (randChance == 0)
                {
                    for(int i = 0; i < numSpawns; i++)
                        map.enemies.Add(new Enemy(enemySpawn));
                }
            }

            // The weapon takes the enemy's animation name, so both show the same direction and
            // action.
            animations[currentAnimation].Animate(gametime);
            weapons[0].currentAnimation = this.currentAnimation;
            weapons[0].Update(gametime);

            foreach (Magick magick in this.magicks)
            {
                magick.Update(gametime);
            }

            // Keeps the whole frame on the map, given that pos is the bottom-centre: x stays half
            // a width inside each side edge, and y stays at least one height from the top and at
            // most map.size.Y.
            if (this.pos.X <= this.animations[currentAnimation].result.Width / 2) { this.pos.X = this.animations[currentAnimation].result.Width / 2; }
            if (this.pos.Y <= this.animations[currentAnimation].result.Height) { this.pos.Y = this.animations[currentAnimation].result.Height; }
            if (this.pos.X >= map.size.X - this.animations[currentAnimation].result.Width / 2) { this.pos.X = map.size.X - this.animations[currentAnimation].result.Width / 2; }
            if (this.pos.Y >= map.size.Y) { this.pos.Y = map.size.Y; }

            // The box spans the frame upward and to both sides from the bottom-centre position.
            this.collision = new Rectangle((int)this.pos.X - this.animations[currentAnimation].result.Width / 2,
                (int)this.pos.Y - this.animations[currentAnimation].result.Height,
                this.animations[currentAnimation].result.Width, this.animations[currentAnimation].result.Height);

            // Each overlapping solid tile pushes the enemy one walkSpeed away from the tile's
            // centre: vertically if its x lies inside the tile's span, otherwise horizontally if
            // its y does. A 32-pixel tile at y 64 has its centre at 80, so an enemy at y 70 moves
            // up and one at y 90 moves down; one exactly at 80 stays put.
            foreach (Tile tile in map.tiles)
            {
                if (tile.collidable)
                {
                    if (tile.collision.Intersects(this.collision))
                    {
                        if (this.pos.X > tile.collision.X && this.pos.X < tile.collision.X + tile.collision.Width)
                        {
                            if (this.pos.Y < tile.collision.Y + tile.collision.Height / 2)
                            {
                                this.pos.Y -= walkSpeed;
                            }
                            if (this.pos.Y > tile.collision.Y + tile.collision.Height / 2)
                            {
                                this.pos.Y += walkSpeed;
                            }
                        }
                        else if (this.pos.Y > tile.collision.Y && this.pos.Y < tile.collision.Y + tile.collision.Height)
                        {
                            if (this.pos.X < tile.collision.X + tile.collision.Width / 2)
                            {
                                this.pos.X -= walkSpeed;
                            }
                            if (this.pos.X > tile.collision.X + tile.collision.Width / 2)
                            {
                                this.pos.X += walkSpeed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws at pos minus camera.pos plus (320, 240), with the origin at the bottom-centre of
        /// the frame. Layer depth is 1 / pos.Y, so depth falls as the enemy moves down the map.
        /// </summary>
        public void Draw(SpriteBatch batch, Camera camera)
        {
            if (currentState != CurrentState.Appearing)
            {
                batch.Draw(this.tex, new Vector2(320 + (int)this.pos.X - (int)camera.pos.X, 240 + (int)this.pos.Y - (int)camera.pos.Y),
                    this.animations[currentAnimation].result, flashColor, 0f, new Vector2(this.animations[currentAnimation].result.Width / 2, this.animations[currentAnimation].result.Height),
                    1f, SpriteEffects.None, 1/this.pos.Y);
            }
            else
            {
                // While appearing, the full source frame is squeezed into a destination appearSize
                // pixels wide at full height, so the enemy widens from nothing to full size.
                batch.Draw(this.tex, new Rectangle(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y,
                    appearSize, animations[currentAnimation].result.Height), animations[currentAnimation].result, 
                    flashColor, 0f, new Vector2(appearSize / 2, animations[currentAnimation].result.Height), SpriteEffects.None, 1/this.pos.Y);
            }
            // && binds tighter than ||, so the weapon gets a depth just above the enemy's when
            // facing South outside a swing or during SwingEast or SwingNorth, and just below it
            // otherwise. Which one shows in front depends on the batch's sort mode.
            if (weapons[0].currentAnimation.Contains("South") && !weapons[0].currentAnimation.Contains("Swing") || weapons[0].currentAnimation.Contains("SwingEast") || weapons[0].currentAnimation.Contains("SwingNorth"))
            {
                // The weapon frame is looked up with the enemy's currentAnimation, so the weapon's
                // table needs every name the enemy can use, Stun keys included.
                batch.Draw(weapons[0].tex, new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y),
                    weapons[0].animations[currentAnimation].result, Color.White, 0f, weapons[0].animations[currentAnimation].origin, 1, SpriteEffects.None, 1 / this.pos.Y+.000001f);
            }
            else
            {
                batch.Draw(weapons[0].tex, new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y),
                    weapons[0].animations[currentAnimation].result, Color.White, 0f, weapons[0].animations[currentAnimation].origin, 1, SpriteEffects.None, 1 / this.pos.Y - .000001f);
            }
            // Each magick draws its own particles, after the enemy and its weapon.
            foreach(Magick magick in this.magicks)
            {
                magick.Draw(batch, camera);
            }
        }
    }
}
