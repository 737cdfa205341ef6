/*
 * A fog patch that drifts left, fades in, fades out, and then marks itself finished. The
 * constructor picks a random start point, and Update moves the patch one fixed step per call. For
 * the first 25 seconds of accumulated lifetime the alpha rises by 0.5 per call, and after that it
 * falls by 0.5. isDone is set when alpha falls back to zero or the patch drifts past x = -640.
 * Draw uses the same camera-centred screen offset as the other drawing code.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Fog
    {
        public Vector2 speed;
        public Vector2 pos;

        public bool isDone;
        public float fade;

        public int lifetime;

        public Fog(Random rand, Vector2 mapSize){
            speed = new Vector2(-0.7f, 0f);

            // rand.Next(mapSize.Y + 480) - 480 gives a Y from -480 up to mapSize.Y - 1, so a patch
            // can start up to a full screen height above the map.
            pos = new Vector2( rand.Next( (int)mapSize.X ), rand.Next( (int)mapSize.Y+480 ) - 480);

            fade = 0;
        }

        public void Update(GameTime gametime, Camera camera)
        {
            pos = pos + speed;

            lifetime = lifetime+gametime.ElapsedGameTime.Milliseconds;

            // Because of integer division, the fade-in phase covers lifetimes from 0 to 24999 ms.
            if (lifetime/1000 < 25)
            {
                // At 0.5 per call, alpha takes 510 calls to reach 255, which is about 8.5 seconds
                // at 60 updates per second.
                fade = fade+0.5f;
                if (fade > 255)
                {
                    fade = 255;
                }
            }

            if (lifetime/1000 >= 25)
            {
                fade = fade-0.5f;
                if (fade <= 0)
                {
                    fade = 0;
                }

                if (fade == 0)
                {
                    isDone = true;
                }
            }

            // This also ends patches that drift off to the left while they are still visible.
            if (pos.X < -640)
            {
                isDone = true;
            }
        }
        
        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            // fade is cut down to an int to use as the alpha of a white tint, so the texture keeps
            // its own colors and only its opacity changes.
            batch.Draw(tex, new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y),
                new Rectangle(0, 0, tex.Width, tex.Height), new Color(255, 255, 255, (int)fade), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f );
        }
    }
}
