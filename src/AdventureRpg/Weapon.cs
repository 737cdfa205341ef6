/*
 * Describes a weapon as a sprite: its combat stats, stat modifiers, sounds and a table of
 * animations keyed by action and direction. The default constructor builds a fixed 32-pixel
 * layout. The other constructor reads one row of a weapon database and scales the same layout by
 * that row's sprite size. Update advances the current animation and keeps the particle and
 * explosion lists to live entries. Draw and DrawExplosions render them relative to the camera. Any
 * name set in currentAnimation must be one of the keys added here, because Update and Draw index
 * the dictionary with it directly.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Globalization;

namespace AdventureRpg
{
    public class Weapon: Sprite
    {
        public int attack;
        public int range;
        public int stun;
        public int weight;
        public bool isRanged;
        /// <summary>
        /// Stat modifiers read from columns 13 to 16 of the weapon row; the default constructor
        /// leaves them at 0.
        /// </summary>
        public float changeHp, changeMp, changeSp, changeSpeed;
        public int price_buy;
        public int price_sell;
        public bool playerHas;

        public Weapon()
        {
            // In this default layout each cell is 32x32, and rows run South, East, North, West
            // from the top. Every Walk, Run, Stand and Stun entry is a single frame, so those
            // actions show the same still cell per direction and differ only in rate.
            this.animations = new Dictionary<string, Animation>();
            //Walk
            this.animations.Add("WalkSouth", new Animation(1, 100, new Vector2(0 * 32, 0 * 32), new Vector2(32, 32)));
            this.animations.Add("WalkEast", new Animation(1, 100, new Vector2(0 * 32, 1 * 32), new Vector2(32, 32)));
            this.animations.Add("WalkNorth", new Animation(1, 100, new Vector2(0 * 32, 2 * 32), new Vector2(32, 32)));
            this.animations.Add("WalkWest", new Animation(1, 100, new Vector2(0 * 32, 3 * 32), new Vector2(32, 32)));

            //Run
            this.animations.Add("RunSouth", new Animation(1, 50, new Vector2(0 * 32, 0 * 32), new Vector2(32, 32)));
            this.animations.Add("RunEast", new Animation(1, 50, new Vector2(0 * 32, 1 * 32), new Vector2(32, 32)));
            this.animations.Add("RunNorth", new Animation(1, 50, new Vector2(0 * 32, 2 * 32), new Vector2(32, 32)));
            this.animations.Add("RunWest", new Animation(1, 50, new Vector2(0 * 32, 3 * 32), new Vector2(32, 32)));

            //Stand
            this.animations.Add("StandSouth", new Animation(1, 100, new Vector2(0 * 32, 0 * 32), new Vector2(32, 32)));
            this.animations.Add("StandEast", new Animation(1, 100, new Vector2(0 * 32, 1 * 32), new Vector2(32, 32)));
            this.animations.Add("StandNorth", new Animation(1, 100, new Vector2(0 * 32, 2 * 32), new Vector2(32, 32)));
            this.animations.Add("StandWest", new Animation(1, 100, new Vector2(0 * 32, 3 * 32), new Vector2(32, 32)));

            //Attack
            this.animations.Add("SwingSouth", new Animation(4, 20, false, new Vector2(0 * 64, 2 * 64), new Vector2(64, 64), new Vector2(24, 46)));
            // The swing animations use four 64x64 frames, 20 ms each, played once. Their rows
            // start at y 128 with SwingSouth, because the four 32-pixel rows above fill y 0 to
            // 127. Each direction has its own origin as the pivot.
            this.animations.Add("SwingEast", new Animation(4, 20, false, new Vector2(0 * 64, 3 * 64), new Vector2(64, 64), new Vector2(32, 40)));
            this.animations.Add("SwingNorth", new Animation(4, 20, false, new Vector2(0 * 64, 4 * 64), new Vector2(64, 64), new Vector2(38, 40)));
            this.animations.Add("SwingWest", new Animation(4, 20, false, new Vector2(0 * 64, 5 * 64), new Vector2(64, 64), new Vector2(32, 40)));

            //Stun
            this.animations.Add("StunSouth", new Animation(1, 100, new Vector2(0 * 32, 0 * 32), new Vector2(32, 32)));
            this.animations.Add("StunEast", new Animation(1, 100, new Vector2(0 * 32, 1 * 32), new Vector2(32, 32)));
            this.animations.Add("StunNorth", new Animation(1, 100, new Vector2(0 * 32, 2 * 32), new Vector2(32, 32)));
            this.animations.Add("StunWest", new Animation(1, 100, new Vector2(0 * 32, 3 * 32), new Vector2(32, 32)));

            this.currentAnimation = "StandSouth";
            this.texPath = "Sword";

            this.particles = new List<Particle>();
            this.particleTexPath = "";

            this.explosions = new List<Explosion>();
            this.explosionTexPath = "";

            this.isRanged = false;

            this.name = "Osmond's Sword";
            this.desc = "A Gift From Osmond";
            this.particleTexPath = "";
            this.attack = 1;
            this.range = 36;
            this.stun = 1;
            this.weight = 3;
            this.particles = new List<Particle>();
        }

        /// <summary>
        /// Loads a weapon by name from the tab-separated file Data/Database/Weapons.txt, reading
        /// lines until one whose first column equals filename exactly (case-sensitive). If none
        /// matches, ReadLine returns null at the end of the file and the Split call throws.
        /// </summary>
        public Weapon(string filename)
        {
            StreamReader reader = new StreamReader("Data/Database/Weapons.txt");
            string[] currentLine = reader.ReadLine().Split('\t');
            while (!currentLine[0].Equals(filename))
            {
                currentLine = reader.ReadLine().Split('\t');
            }
            reader.Close();
            this.name = currentLine[0];
            this.desc = currentLine[1];
            this.texPath = currentLine[2];
            this.particleTexPath = currentLine[3];
                this.particles = new List<Particle>();
            this.explosionTexPath = currentLine[4];
            // Numbers are parsed with the invariant culture, so decimals in the file must use a
            // dot whatever the system locale; a malformed field throws from Parse.
            this.explosionType = int.Parse(currentLine[5], CultureInfo.InvariantCulture);

            // bool.Parse accepts True or False in any letter case.
            this.isRanged = bool.Parse(currentLine[6]);
            this.attack = int.Parse(currentLine[7], CultureInfo.InvariantCulture);
            this.range = int.Parse(currentLine[8], CultureInfo.InvariantCulture);
            this.stun = int.Parse(currentLine[9], CultureInfo.InvariantCulture);
            this.weight = int.Parse(currentLine[10], CultureInfo.InvariantCulture);
            // Columns 11 and 12 scale the layout in 32-pixel cells. With (2,1), walking cells are
            // 64x32 and the East row starts at y 32.
            Vector2 spriteSize = new Vector2(int.Parse(currentLine[11], CultureInfo.InvariantCulture), int.Parse(currentLine[12], CultureInfo.InvariantCulture));
            this.changeHp = float.Parse(currentLine[13], CultureInfo.InvariantCulture);
            this.changeMp = float.Parse(currentLine[14], CultureInfo.InvariantCulture);
            this.changeSp = float.Parse(currentLine[15], CultureInfo.InvariantCulture);
            this.changeSpeed = float.Parse(currentLine[16], CultureInfo.InvariantCulture);
            // Columns 17 and 18 hold the attack and hit sound names, stored as given.
            this.attackSound = currentLine[17];
            this.hitSound = currentLine[18];
            this.particles = new List<Particle>();
            this.explosions = new List<Explosion>();

            this.animations = new Dictionary<string, Animation>();
            //Walk
            this.animations.Add("WalkSouth", new Animation(1, 100, new Vector2(0 * 32, 0 * 32), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("WalkEast", new Animation(1, 100, new Vector2(0 * 32, 1 * 32 * spriteSize.Y), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("WalkNorth", new Animation(1, 100, new Vector2(0 * 32, 32 * spriteSize.Y * 2), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("WalkWest", new Animation(1, 100, new Vector2(0 * 32, 32 * spriteSize.Y * 3), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));

            //Run
            this.animations.Add("RunSouth", new Animation(1, 50, new Vector2(0, 0), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("RunEast", new Animation(1, 50, new Vector2(0, 32 * spriteSize.Y), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("RunNorth", new Animation(1, 50, new Vector2(0, 32 * spriteSize.Y * 2), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("RunWest", new Animation(1, 50, new Vector2(0, 32 * spriteSize.Y * 3), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));

            //Stand
            this.animations.Add("StandSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("StandEast", new Animation(1, 100, new Vector2(0, 32 * spriteSize.Y), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("StandNorth", new Animation(1, 100, new Vector2(0, 32 * spriteSize.Y * 2), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("StandWest", new Animation(1, 100, new Vector2(0, 32 * spriteSize.Y * 3), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));

            //Attack
            this.animations.Add("SwingSouth", new Animation(4, 20, false, new Vector2(0, 64 * spriteSize.Y * 2), new Vector2(64 * spriteSize.X, 64 * spriteSize.Y), new Vector2(24 * spriteSize.X, 46 * spriteSize.Y)));
            // Swing frames are 64x64 cells times spriteSize and start at y = 128 × spriteSize.Y,
            // just below the four walking rows. For spriteSize (2,1), SwingEast reads 128x64
            // frames from y 192 with origin (64,40).
            this.animations.Add("SwingEast", new Animation(4, 20, false, new Vector2(0, 64 * spriteSize.Y * 3), new Vector2(64 * spriteSize.X, 64 * spriteSize.Y), new Vector2(32 * spriteSize.X, 40 * spriteSize.Y)));
            this.animations.Add("SwingNorth", new Animation(4, 20, false, new Vector2(0, 64 * spriteSize.Y * 4), new Vector2(64 * spriteSize.X, 64 * spriteSize.Y), new Vector2(38 * spriteSize.X, 40 * spriteSize.Y)));
            this.animations.Add("SwingWest", new Animation(4, 20, false, new Vector2(0, 64 * spriteSize.Y * 5), new Vector2(64 * spriteSize.X, 64 * spriteSize.Y), new Vector2(32 * spriteSize.X, 40 * spriteSize.Y)));

            //Stun
            this.animations.Add("StunSouth", new Animation(1, 100, new Vector2(0, 0), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("StunEast", new Animation(1, 100, new Vector2(0, 32 * spriteSize.Y), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("StunNorth", new Animation(1, 100, new Vector2(0, 32 * spriteSize.Y * 2), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));
            this.animations.Add("StunWest", new Animation(1, 100, new Vector2(0, 32 * spriteSize.Y * 3), new Vector2(32 * spriteSize.X, 32 * spriteSize.Y)));

            // Every instance starts in StandSouth, one of the keys added above.
            this.currentAnimation = "StandSouth";
        }

        /// <summary>
        /// Advances only the current animation. It then drops finished particles and explosions
        /// with no particles left before updating the rest, so a particle that finishes during this
        /// call is removed on the next one.
        /// </summary>
        public void Update(GameTime gametime)
        {
            this.animations[currentAnimation].Animate(gametime);

            this.particles = this.particles.FindAll(p1 => p1.isDone == false);
            this.explosions = this.explosions.FindAll(e1 => e1.particles.Count > 0);
            foreach (Particle particle in this.particles)
            {
                particle.Update(gametime);
            }
            foreach(Explosion explosion in this.explosions)
            {
                explosion.Update(gametime);
            }
        }

        public void Draw(SpriteBatch batch, Camera camera)
        {
            // The camera position maps to screen point (320,240), and coordinates are truncated to
            // whole pixels before subtracting. The current animation's origin is placed at that
            // point.
            batch.Draw(
                this.tex, 
                new Vector2(320 + (int)this.pos.X - (int)camera.pos.X, 240 + (int)this.pos.Y - (int)camera.pos.Y), 
                this.animations[this.currentAnimation].result, 
                Color.White, 
                0.0f, 
                this.animations[currentAnimation].origin, 
                1.0f, 
                SpriteEffects.None, 
                0.0f
                );
        }

        /// <summary>
        /// Draws every live explosion with the weapon's shared explosionTex.
        /// </summary>
        public void DrawExplosions(SpriteBatch batch, Camera camera)
        {
            foreach(Explosion explosion in this.explosions)
            {
                explosion.Draw(batch, camera, this.explosionTex);
            }
        }
    }
}
