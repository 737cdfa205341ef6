/*
 * Moves one sprite-sheet particle in a straight line and retires it once it has used up a set
 * budget. Each constructor sets the start position, velocity, rotation and an Animation frame
 * size. Update then advances the position by the velocity on each call, charges the lifespan
 * counter and rebuilds the collision rectangle. Draw places the current animation frame relative
 * to the camera. isDone is the only signal that the budget is spent.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace AdventureRpg
{
    public class Particle
    {
        public Vector2 pos;
        public Vector2 walkSpeed;
        public Rectangle collision;
        /// <summary>
        /// Counts up toward maxLifespan; while the particle moves, Update adds the distance
        /// travelled rather than one per frame.
        /// </summary>
        public int lifespan;
        public int maxLifespan;
        public bool isDone;
        /// <summary>
        /// Rotation in radians passed to SpriteBatch.Draw; 1.57 and 3.14 approximate a quarter turn
        /// and a half turn.
        /// </summary>
        public float rot;
        public Animation animation;
        /// <summary>
        /// Draw scale; only the five-argument constructor changes it from 1.
        /// </summary>
        public float scale = 1f;

        public Particle()
        {

        }
        /// <summary>
        /// Direction comes from the compass word that the animation name contains. The checks run
        /// in the order North, South, East, West, so a name holding two words ends with the later
        /// word's velocity and rotation. A name holding none leaves walkSpeed zero and rot 0.
        /// </summary>
        public Particle(Vector2 startPos, string playerAnimation, float speed, int particleLifespan)
        {
            this.maxLifespan = particleLifespan;

            this.pos = startPos;
            if (playerAnimation.Contains("North"))
            {
                this.walkSpeed = new Vector2(0, -speed);
                this.rot = 0;
            }

            if (playerAnimation.Contains("South"))
            {
                this.walkSpeed = new Vector2(0, speed);
                this.rot = 3.14f;
            }

            if (playerAnimation.Contains("East"))
            {
                this.walkSpeed = new Vector2(speed, 0);
                this.rot = 1.57f;
            }

            if (playerAnimation.Contains("West"))
            {
                this.walkSpeed = new Vector2(-speed, 0);
                this.rot = -1.57f;
            }

            this.animation = new Animation(4, 100, new Vector2(0, 0), new Vector2(32, 32));
            // The box is centred on pos horizontally and sits above it, with its bottom edge at
            // pos.Y; with a 32 by 32 frame and pos (100, 200) it is (84, 168, 32, 32).
            this.collision = new Rectangle((int)this.pos.X - animation.result.Width / 2, (int)this.pos.Y - (animation.result.Height), animation.result.Width, animation.result.Height);
        }
        /// <summary>
        /// Same as the constructor above, but also shifts the start across the line of travel:
        /// along X for north or south, along Y for east or west.
        /// </summary>
        public Particle(Vector2 startPos, int offset, string playerAnimation, float speed, int particleLifespan)
        {
            this.maxLifespan = particleLifespan;

            this.pos = startPos;
            if (playerAnimation.Contains("North"))
            {
                this.walkSpeed = new Vector2(0, -speed);
                this.rot = 0;
                this.pos += new Vector2(offset, 0);
            }

            if (playerAnimation.Contains("South"))
            {
                this.walkSpeed = new Vector2(0, speed);
                this.rot = 3.14f;
                this.pos += new Vector2(offset, 0);
            }

            if (playerAnimation.Contains("East"))
            {
                this.walkSpeed = new Vector2(speed, 0);
                this.rot = 1.57f;
                this.pos += new Vector2(0, offset);
            }

            if (playerAnimation.Contains("West"))
            {
                this.walkSpeed = new Vector2(-speed, 0);
                this.rot = -1.57f;
                this.pos += new Vector2(0, offset);
            }

            this.animation = new Animation(4, 100, new Vector2(0, 0), new Vector2(32, 32));
            this.collision = new Rectangle((int)this.pos.X - animation.result.Width / 2, (int)this.pos.Y - (animation.result.Height), animation.result.Width, animation.result.Height);
        }
        /// <summary>
        /// Takes the velocity as given and derives only the rotation from its signs. X is tested
        /// after Y, so a diagonal speed such as (2, -2) ends with the east rotation 1.57. A zero
        /// vector keeps rot at 0.
        /// </summary>
        public Particle(Vector2 startPos, string playerAnimation, Vector2 speed, int particleLifespan)
        {
            this.maxLifespan = particleLifespan;

            this.pos = startPos;
            this.walkSpeed = speed;
            if( speed.Y < 0)
                this.rot = 0;

            if (speed.Y > 0)
                this.rot = 3.14f;

            if (speed.X > 0)
                this.rot = 1.57f;

            if (speed.X < 0)
                this.rot = -1.57f;

            this.animation = new Animation(4, 100, new Vector2(0, 0), new Vector2(32, 32));
            this.collision = new Rectangle((int)this.pos.X - animation.result.Width / 2, (int)this.pos.Y - (animation.result.Height), animation.result.Width, animation.result.Height);
        }
        /// <summary>
        /// Unrotated variant whose Animation gets 16 by 16 instead of 32 by 32, and 75 instead of
        /// 100.
        /// </summary>
        public Particle(Vector2 startPos, Vector2 speed, int particleLifespan)
        {
            this.pos = startPos;
            this.maxLifespan = particleLifespan;
            this.walkSpeed = speed;
            this.rot = 0;

            this.animation = new Animation(4, 75, new Vector2(0, 0), new Vector2(16, 16));
            this.collision = new Rectangle((int)this.pos.X - animation.result.Width / 2, (int)this.pos.Y - (animation.result.Height), animation.result.Width, animation.result.Height);
        }
        /// <summary>
        /// Single-frame variant with a caller-chosen square size and scale; it never sets
        /// collision, which stays an empty rectangle until the first Update builds it.
        /// </summary>
        public Particle(Vector2 startPos, Vector2 speed, int particleLifespan, float randomScale, int size)
        {
            this.pos = startPos;
            this.scale = randomScale;

            this.maxLifespan = particleLifespan;
            this.walkSpeed = speed;
            this.rot = 0;

            this.animation = new Animation(1, 75, new Vector2(0, 0), new Vector2(size, size));
        }

        public void Update(GameTime gametime)
        {
            // Tests the truncated speed components, so speeds below 1 on both axes take the else
            // branch.
            if ((int)Math.Abs(this.walkSpeed.X) + (int)Math.Abs(this.walkSpeed.Y) != 0)
            {
                // Moving particles age by whole pixels per axis: at speed (2.5, 0) each call adds
                // 2, so a maxLifespan of 100 is reached after 50 calls.
                this.lifespan += (int)Math.Abs(this.walkSpeed.X);
                this.lifespan += (int)Math.Abs(this.walkSpeed.Y);
            }
            else
            {
                // Stationary or very slow particles age by one per call instead, so maxLifespan
                // then counts calls.
                this.lifespan++;
            }

            // isDone only ever changes to true; movement and animation below continue whether or
            // not it is set.
            if (Math.Abs(this.lifespan) >= this.maxLifespan)
            {
                this.isDone = true;
            }
            this.pos += this.walkSpeed;

            this.animation.Animate(gametime);
            // Rebuilt after moving so the box matches the new position and the current frame size.
            this.collision = new Rectangle((int)this.pos.X - animation.result.Width / 2, (int)this.pos.Y - (animation.result.Height), animation.result.Width, animation.result.Height);
        }
        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            // The screen position adds the offset from the camera to the point (320, 240) and
            // lifts the sprite by half its height. With the origin at the frame centre, the
            // frame's bottom lands near pos. A layer depth of 1/pos.Y gives sprites lower on the
            // map a smaller depth.
            batch.Draw(tex,
            new Vector2(320 + (int)this.pos.X - (int)camera.pos.X,
                240 + (int)this.pos.Y - (int)camera.pos.Y - this.animation.result.Height/2),
            this.animation.result,
            Color.White,
            this.rot,
            new Vector2(this.animation.result.Width / 2, this.animation.result.Height / 2),
            this.scale,
            SpriteEffects.None,
            1f / pos.Y);
        }
    }
}
