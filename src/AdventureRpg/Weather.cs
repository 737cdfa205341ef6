/*
 * Keeps a field of snow or rain particles around the camera. The constructor picks a preset, and
 * Update culls particles that leave the view and tops the list back up to maxParticles at random
 * spots on screen. Draw renders each particle with the shared tex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace AdventureRpg
{
    public class Weather
    {
        public List<Particle> particles;

        public Vector2 speed;
        public float randomScale;
        public Vector2 randomDirection;
        public int maxParticles;
        public int size;

        public Texture2D tex;
        public string texPath;

        /// <summary>
        /// Any type other than Snow or Rain leaves maxParticles at 0, so Update never spawns
        /// particles.
        /// </summary>
        public Weather(string weatherType)
        {
            particles = new List<Particle>();
            if (weatherType == "Snow")
            {
                this.texPath = "Snow";
                this.speed = new Vector2(0, 1.5f);
                this.randomScale = 0.5f;
                this.randomDirection = new Vector2(0.5f, 0.3f);
                this.maxParticles = 100;
                this.size = 8;
            }
            if (weatherType == "Rain")
            {
                this.texPath = "Rain";
                this.speed = new Vector2(0, 8.5f);
                this.randomScale = 0.5f;
                this.randomDirection = new Vector2(0.25f, 0.3f);
                this.maxParticles = 100;
                this.size = 16;
            }
        }

        public void Update(GameTime gametime, Random rand, Camera camera)
        {
            foreach (Particle particle in this.particles)
            {
                particle.Update(gametime);
                // A particle counts as visible within the 640x480 view around the camera plus one
                // sprite width or height of margin; isDone is rewritten from this test alone.
                if (particle.pos.X > camera.pos.X - 320 - particle.animation.result.Width && particle.pos.X < camera.pos.X + 320 + particle.animation.result.Width &&
                    particle.pos.Y > camera.pos.Y - 240 - particle.animation.result.Height && particle.pos.Y < camera.pos.Y + 240 + particle.animation.result.Height)
                {
                    particle.isDone = false;
                }
                else
                {
                    particle.isDone = true;
                }
            }
            this.particles = this.particles.FindAll(p1 => p1.isDone == false);
            while (particles.Count < this.maxParticles)
            {
                // New particles appear anywhere in view. Velocity is speed plus up to half of
                // randomDirection either way, so snow gets x in [-0.25, 0.25) and y in [1.35,
                // 1.65). Scale is 1 plus or minus a quarter.
                particles.Add(
                    new Particle(
                        new Vector2(rand.Next(640) - 320 + camera.pos.X, rand.Next(480) - 240 + camera.pos.Y), 
                        (this.speed + new Vector2((float)(rand.NextDouble() - 0.5) * this.randomDirection.X, (float)(rand.NextDouble() - 0.5) * this.randomDirection.Y)),
                        640,
                        1.0f + (float)((rand.NextDouble() - 0.5) * this.randomScale),
                        this.size
                        )
                    );
            }
        }

        public void Draw(SpriteBatch batch, Camera camera)
        {
            foreach (Particle particle in this.particles)
            {
                particle.Draw(batch, camera, this.tex);
            }
        }
    }
}
