/*
 * Builds a small burst of particles from a type number and an animation name, then advances and
 * draws them until each one finishes. The constructor picks a start offset from the direction in
 * the animation name and adds up to four particles in a fixed pattern. Update advances every
 * particle and then drops the finished ones. Draw passes the camera and texture on to each
 * remaining particle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace AdventureRpg
{
    public class Explosion
    {
        #region Public Fields

        /// <summary>
        /// Update replaces this list with a new filtered one, so a reference kept from before an
        /// Update call goes stale.
        /// </summary>
        public List<Particle> particles = new List<Particle>();

        #endregion

        #region Constructors

        public Explosion(int explosionType, String currentAnimation, Vector2 pos)
        {
            Vector2 offset = Vector2.Zero;
            // These checks run in order and a later match overwrites an earlier one, so a name
            // containing both "South" and "West" ends with a zero offset. Only South (down 16) and
            // East (right 16) shift the start point.
            if(currentAnimation.Contains("South")) { offset = new Vector2(0,16); }
            if(currentAnimation.Contains("East")) { offset = new Vector2(16,0); }
            if(currentAnimation.Contains("West")) { offset = new Vector2(0,0); }
            if(currentAnimation.Contains("North")) { offset = new Vector2(0,0); }
            // Type 0 adds one particle, types 1 to 3 add four each, and any other number leaves
            // the list empty. The four particles differ only in the second vector argument, or in
            // type 3 in a start point stepped 8 apart.
            if (explosionType == 0) 
            { 
                particles.Add(new Particle(pos + offset, new Vector2(0, 0), 50));
            }
            if (explosionType == 1)
            {
                particles.Add(new Particle(pos + offset, new Vector2(1, 0), 50));
                particles.Add(new Particle(pos + offset, new Vector2(-1, 0), 50));
                particles.Add(new Particle(pos + offset, new Vector2(0, 1), 50));
                particles.Add(new Particle(pos + offset, new Vector2(0, -1), 50));
            }
            if (explosionType == 2)
            {
                particles.Add(new Particle(pos + offset, new Vector2(1, 1), 50));
                particles.Add(new Particle(pos + offset, new Vector2(-1, -1), 50));
                particles.Add(new Particle(pos + offset, new Vector2(-1, 1), 50));
                particles.Add(new Particle(pos + offset, new Vector2(1, -1), 50));
            }
            if (explosionType == 3)
            {
                particles.Add(new Particle(pos + offset + new Vector2(-16, 0), new Vector2(0, -1), 50));
                particles.Add(new Particle(pos + offset + new Vector2(-8, 0), new Vector2(0, -1), 50));
                particles.Add(new Particle(pos + offset + new Vector2(0, 0), new Vector2(0, -1), 50));
                particles.Add(new Particle(pos + offset + new Vector2(8, 0), new Vector2(0, -1), 50));
            }
        }

        #endregion

        #region Public Methods

        public void Update(GameTime gametime)
        {
            foreach (Particle part in particles)
            {
                part.Update(gametime);
            }
            // The list is rebuilt after the loop rather than edited inside it, because removing
            // items during foreach would throw.
            particles = particles.FindAll(p1 => p1.isDone == false);
        }

        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            foreach (Particle part in particles)
            {
                part.Draw(batch, camera, tex);
            }
        }

        #endregion
    }
}
