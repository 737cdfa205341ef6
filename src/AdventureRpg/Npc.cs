/*
 * Models a map character that loads its stats from a tab-separated data file, walks a path of
 * direction letters, flashes while invincible and draws itself relative to a camera. The
 * file-based constructor fills the fields and the animation table, which UpdateWalk and Draw then
 * read through currentAnimation. Update handles the invincibility timer, death and flashing, while
 * UpdateWalk handles movement, animation and map clamping. Both stop doing anything once isDone is
 * set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.IO;

namespace AdventureRpg
{
    public class Npc : Sprite
    {
        #region Public Fields

        public bool attackable;
        public string[] scenes;
        public int scenePlace;

        public string[] itemNames;
        public int spawnChance;

        /// <summary>
        /// The direction letter currently in effect, taken from walkPath as the walk advances.
        /// </summary>
        public char path;

        #endregion

        #region Constructors

        public Npc(Vector2 position)
        {
            pos = position;
            // This constructor centres a 32 by 32 box on pos: pos (100,100) gives a box from
            // (84,84).
            collision = new Rectangle((int)pos.X - 16, (int)pos.Y - 16, 32, 32);
            texPath = "Grass";
            maxHp = 1;
            hp = maxHp;
            flashColor = Color.White;
            attackable = true;
        }

        public Npc(String filename, Vector2 position, int tilesize)
        {
            StreamReader read = new StreamReader(@"Data/Database/Npcs.txt");
            String[] atts = read.ReadLine().Split('\t');
            // Lines are read until the first field equals filename; a name that is not in the file
            // runs ReadLine to the end, where it returns null and the Split call throws.
            while (atts[0] != filename) { atts = read.ReadLine().Split('\t'); }
            read.Close();

            name = atts[0];

            texPath = atts[1];

            walkPath = atts[2];
            // walkPath must have at least one character here, or indexing it throws.
            path = walkPath[0];
            walkSpeed = int.Parse(atts[3], global::System.Globalization.CultureInfo.InvariantCulture);

            maxHp = int.Parse(atts[4], global::System.Globalization.CultureInfo.InvariantCulture);
            hp = maxHp;

            attackable = bool.Parse(atts[5]);

            // Fields 6 and 7 are '#'-separated lists; field 7 and 8 are item names and
            // spawnChance, parsed with the invariant culture like the other numbers.
            scenes = atts[6].Split('#');

            itemNames = atts[7].Split('#');
            spawnChance = int.Parse(atts[8], global::System.Globalization.CultureInfo.InvariantCulture);

            // pos becomes the bottom-centre of the tile: tilesize 32 and position (64,96) give
            // (80,128).
            pos = position + new Vector2(tilesize / 2, tilesize);
            animations = new Dictionary<String, Animation>();
            // Each direction uses its own sheet row (South 0, East 32, North 64, West 96); Walk
            // and Run share those rows and differ only in the second argument (100 and 50), and
            // Stand uses 1 as its first argument.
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
            currentAnimation = "StandSouth";
            // The box sits above pos with pos at its bottom-centre, matching the draw origin.
            collision = new Rectangle((int)pos.X - animations[currentAnimation].result.Width / 2,
                         (int)pos.Y - animations[currentAnimation].result.Height,
                         animations[currentAnimation].result.Width,
                         animations[currentAnimation].result.Height);
        }

        #endregion

        #region Public Methods

        public void Update(GameTime gametime, Camera camera, int tileSize)
        {
            if (!isDone)
            {
                invincibleTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (invincibleTimer <= 0)
                {
                    invincibleTimer = 0;
                }

                // Death waits until invincibility has run out, so the hit flash plays fully before
                // isDone is set.
                if (hp <= 0 && invincibleTimer == 0)
                {
                    isDone = true;
                }

                flashTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (flashTimer <= 0)
                {
                    flashTimer = 0;
                    // While invincible, the colour alternates between grey (200,200,200) and white
                    // every 50 ms. The first branch sets flashTimer to 50, so the second branch is
                    // skipped in the same call and the toggle happens once per period.
                    if (invincibleTimer > 0)
                    {
                        if (flashTimer == 0)
                        {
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
                    }
                    else
                    {
                        flashColor = Color.White;
                        flashTimer = 0;
                    }

                }
            }
        }

        public void UpdateWalk(GameTime gametime, Camera camera, int tileSize, Vector2 size, Random rand)
        {
            if (!isDone)
            {
                // An empty walkPath or "X" means the character never moves.
                if (walkPath != "" && walkPath != "X")
                {
                    if (path == 'N') { currentAnimation = "WalkNorth"; pos.Y -= (int)walkSpeed; }
                    if (path == 'S') { currentAnimation = "WalkSouth"; pos.Y+=(int)walkSpeed;}
                    if (path == 'E') { currentAnimation = "WalkEast"; pos.X += (int)walkSpeed; }
                    if (path == 'W') { currentAnimation = "WalkWest"; pos.X -= (int)walkSpeed; }
                    // walkTimer counts pixels moved in the current step; with speed 0 it still
                    // counts 1 per call, so the path keeps cycling. Example: speed 2 and tileSize
                    // 32 give 16 calls of 2 pixels, one tile, before the next letter.
                    if (walkSpeed != 0) { walkTimer += (int)walkSpeed; }
                    if (walkSpeed == 0) { walkTimer += 1; }
                    if (walkTimer >= tileSize)
                    {
                        walkTimer = 0;
                        // walkPlace wraps to 0 after the last letter, so the path loops forever.
                        if (walkPlace < walkPath.Length-1) { walkPlace+= 1; }
                        else { walkPlace = 0; }
                        char oldPath = path;
                        path = walkPath[walkPlace];
                        // 'R' keeps the previous direction three times in four; otherwise it picks
                        // N, S, E or W with equal chance. A letter outside N, S, E, W and R moves
                        // nothing but still advances the timer, so it acts as a pause of one step.
                        if (path == 'R')
                        {
                            int chance = rand.Next(4);
                            if (chance == 0)
                            {
                                chance = rand.Next(4);
                                if (chance == 0) { path = 'N'; }
                                if (chance == 1) { path = 'S'; }
                                if (chance == 2) { path = 'E'; }
                                if (chance == 3) { path = 'W'; }
                            }
                            else { path = oldPath; }
                        }
                    }
                    collision = new Rectangle((int)pos.X - animations[currentAnimation].result.Width / 2,
                         (int)pos.Y - animations[currentAnimation].result.Height,
                         animations[currentAnimation].result.Width,
                         animations[currentAnimation].result.Height);
                }
                if (walkPath != "X" && walkPath != "")
                {
                    // Frames are advanced only when the character is within 320 plus frame width
                    // horizontally and 240 plus frame height vertically of the camera, the same
                    // window Draw uses.
                    if (pos.X > camera.pos.X - (320 + animations[currentAnimation].result.Width) &&
                    pos.X < camera.pos.X + (320 + animations[currentAnimation].result.Width) &&
                    pos.Y > camera.pos.Y - (240 + animations[currentAnimation].result.Height) &&
                    pos.Y < camera.pos.Y + (240 + animations[currentAnimation].result.Height))
                    {
                        animations[currentAnimation].Animate(gametime);
                    }
                    // pos is clamped to the map size in pixels (tileSize times size), after the
                    // collision box for this call was already built.
                    if (pos.X > tileSize * size.X) { pos.X = tileSize * size.X; }
                    if (pos.X < 0) { pos.X = 0; }
                    if (pos.Y > tileSize * size.Y) { pos.Y = tileSize * size.Y; }
                    if (pos.Y < 0) { pos.Y = 0; }
                }
            }
        }

        public void Draw(SpriteBatch batch, Camera camera)
        {
            if (!isDone)
            {
                if (pos.X > camera.pos.X - (320 + animations[currentAnimation].result.Width) &&
                    pos.X < camera.pos.X + (320 + animations[currentAnimation].result.Width) &&
                    pos.Y > camera.pos.Y - (240 + animations[currentAnimation].result.Height) &&
                    pos.Y < camera.pos.Y + (240 + animations[currentAnimation].result.Height))
                {
                    // The camera position maps to screen point (320,240). The origin at
                    // bottom-centre keeps pos at the feet. The layer depth 1/pos.Y shrinks as Y
                    // grows (Y 100 gives 0.01, Y 200 gives 0.005); how that orders sprites depends
                    // on the batch's sort mode.
                    batch.Draw(tex, new Vector2(320 + ((int)(pos.X) - (int)camera.pos.X), 240 + (((int)(pos.Y) - (int)camera.pos.Y))), animations[currentAnimation].result, flashColor, 0,
                    new Vector2(animations[currentAnimation].result.Width / 2, animations[currentAnimation].result.Height), 1.0f, SpriteEffects.None, 1 / pos.Y);
                }
            }
        }

        #endregion
    }
}
