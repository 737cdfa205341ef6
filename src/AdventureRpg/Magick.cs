/*
 * Defines a spell that loads its stats from a tab-separated database row and spawns projectile
 * particles in one of several patterns when cast. Use fills the particle list, Update moves those
 * particles and drops finished ones, and Draw renders particles with the spell texture and
 * explosions with the explosion texture. Casting also sets the caster's recast timer.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AdventureRpg
{
    public class Magick:Sprite
    {
        // Stats for the magick item.
        public int recastTime;
        public int mpCost;
        public int hpDamage;
        public int mpDamage;
        public bool self;
        public float speed;
        public int castLife;
        /// <summary>
        /// Chooses the shot pattern in Use: 1 fires a single shot, 2 and 3 fire spread shots, 4
        /// fires along all four axis directions, and 5 fires left and right. Any other value adds
        /// no shots.
        /// </summary>
        public int fireType;

        /// <summary>
        /// Builds a fixed default spell with a recast of 1000 and a cost of 1. Stats not set here
        /// keep zero values, so fireType 0 makes Use spawn no shots.
        /// </summary>
        public Magick()
        {
            name="Fire Ball";
            desc="Shoot Fire";
            particles=new List<Particle>();
            texPath="Fire Ball";
            recastTime=1000;
            mpCost=1;
        }

        // Loads the magick item with its corresponding stats.
        public Magick(string filename)
        {
            // Finds the row by scanning the database from the top until the first tab field equals
            // the given name. If no row matches, ReadLine returns null at the end of the file and
            // the Split call throws.
            StreamReader reader=new StreamReader("Data/Database/Magicks.txt");
            string[] stats=reader.ReadLine().Split('\t');
            while(stats[0]!=filename)
                stats=reader.ReadLine().Split('\t');
            reader.Close();
            // Reads columns by fixed position, 0 through 14, so a row needs at least fifteen
            // tab-separated fields or indexing throws.
            name=stats[0];
            desc=stats[1];
            particles=new List<Particle>();
            texPath=stats[2];
            explosions=new List<Explosion>();
            explosionTexPath=stats[3];
            // Invariant culture makes numbers, such as the decimal point in speed, parse the same
            // way under any system locale.
            explosionType=int.Parse(stats[4], global::System.Globalization.CultureInfo.InvariantCulture);
            fireType=int.Parse(stats[5], global::System.Globalization.CultureInfo.InvariantCulture);
            speed=float.Parse(stats[6], global::System.Globalization.CultureInfo.InvariantCulture);
            recastTime=int.Parse(stats[7], global::System.Globalization.CultureInfo.InvariantCulture);
            mpCost=int.Parse(stats[8], global::System.Globalization.CultureInfo.InvariantCulture);
            hpDamage=int.Parse(stats[9], global::System.Globalization.CultureInfo.InvariantCulture);
            mpDamage=int.Parse(stats[10], global::System.Globalization.CultureInfo.InvariantCulture);
            self=bool.Parse(stats[11]);
            castLife=int.Parse(stats[12], global::System.Globalization.CultureInfo.InvariantCulture);
            attackSound=stats[13];
            hitSound=stats[14];
        }

        public void Update(GameTime gametime)
        {
            foreach(Particle particle in particles)
                particle.Update(gametime);

            foreach(Explosion explosion in explosions)
                explosion.Update(gametime);

			// Pruning runs after both update loops so the lists are not changed while being
			// enumerated. Explosions are kept only while they still hold particles.
			particles=particles.FindAll(delegate(Particle p1)
			{
			    return !p1.isDone;
			});

			explosions=explosions.FindAll(delegate(Explosion e1)
			{
			    return e1.particles.Count>0;
			});
        }

        public void Draw(SpriteBatch batch, Camera camera)
        {
            foreach(Particle particle in particles)
                particle.Draw(batch, camera, tex);

            foreach(Explosion explosion in explosions)
                explosion.Draw(batch, camera, explosionTex);
        }

        public void Use(ref Player player)
        {
            // Add new particles depending on the firetype.
            if(fireType==1)
                particles.Add(new Particle(pos, currentAnimation, speed, castLife));
            if(fireType==2)
            {
                particles.Add(new Particle(pos, -18, currentAnimation, speed, castLife));
                particles.Add(new Particle(pos, 18, currentAnimation, speed, castLife));
            }
            if(fireType==3)
            {
                particles.Add(new Particle(pos, -18, currentAnimation, speed, castLife));
                particles.Add(new Particle(pos, currentAnimation, speed, castLife));
                particles.Add(new Particle(pos, 18, currentAnimation, speed, castLife));
            }
            if(fireType==4)
            {
                particles.Add(new Particle(pos, currentAnimation, new Vector2(speed, 0), castLife));
                particles.Add(new Particle(pos, currentAnimation, new Vector2(-speed, 0), castLife));
                particles.Add(new Particle(pos, currentAnimation, new Vector2(0, speed), castLife));
                particles.Add(new Particle(pos, currentAnimation, new Vector2(0, -speed), castLife));
            }
            if(fireType==5)
            {
                particles.Add(new Particle(pos, currentAnimation, new Vector2(speed, 0), castLife));
                particles.Add(new Particle(pos, currentAnimation, new Vector2(-speed, 0), castLife));
            }

            // The cost comes off the mp field this object inherits; the player argument only gets
            // its recast timer set.
            player.recastTimer=recastTime;
            mp-=mpCost;
        }
    }
}
