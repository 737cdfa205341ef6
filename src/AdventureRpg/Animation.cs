/*
 * Steps through a horizontal strip of equal-sized frames on a sprite sheet and leaves the current
 * frame's source rectangle in result. Callers run Animate once per update, then draw with result
 * and origin. Reset rewinds the animation to its first frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Animation
    {
        /// <summary>
        /// Milliseconds left before the next frame advance. It starts at 0, so the first Animate
        /// call advances at once unless Reset ran first.
        /// </summary>
        public int timer;
        /// <summary>
        /// Index of the last frame, which is one less than the frame count passed in.
        /// </summary>
        public int maxFrames;
        public int frame;
        public bool repeats;
        public Vector2 size;
        public Rectangle result;
        public int frameRate;
        public Vector2 startPos;
        public Vector2 origin;

        public Animation()
        {
        }

        public Animation(int frames, int rate, Vector2 startPosition, Vector2 frameSize)//For Repeaters
        {
            this.repeats = true;
            // Bottom middle of the frame, so the draw position marks that point.
            origin = new Vector2(frameSize.X / 2, frameSize.Y);
            this.maxFrames = frames - 1;
            this.size = frameSize;
            this.startPos = startPosition;
            this.frameRate = rate;
            this.result = new Rectangle(0, 0, (int)this.size.X, (int)this.size.Y);
        }

        public Animation(int frames, int rate, bool repeatable, Vector2 startPosition, Vector2 frameSize, Vector2 newOrigin)//For Ones
        {
            this.repeats = repeatable;
            origin = newOrigin;
            this.maxFrames = frames - 1;
            this.size = frameSize;
            this.startPos = startPosition;
            this.frameRate = rate;
            this.result = new Rectangle(0, 0, (int)this.size.X, (int)this.size.Y);
        }

        public void Animate(GameTime gametime)
        {
            this.timer -= gametime.ElapsedGameTime.Milliseconds;
            if (this.timer <= 0)
            {
                this.timer = 0;
            }
            if (this.timer == 0)
            {
                this.frame++;
                // Past the last frame, a repeating animation wraps to 0 and a one-shot animation
                // holds on its last frame.
                if (this.frame > this.maxFrames)
                {
                    if (this.repeats)
                    {
                        this.frame = 0;
                    }
                    if (!this.repeats)
                    {
                        this.frame = this.maxFrames;
                    }
                }
                this.timer = this.frameRate;
            }
            // Frames sit side by side from startPos. For example, 64-wide frames at startPos
            // (0,128) on frame 2 give (128,128,64,64).
            this.result = new Rectangle((int)this.startPos.X + ((int)this.size.X * this.frame), (int)this.startPos.Y, (int)this.size.X, (int)this.size.Y);
        }

        public void Reset()
        {
            this.frame = 0;
            this.timer = this.frameRate;
        }
    }
}
