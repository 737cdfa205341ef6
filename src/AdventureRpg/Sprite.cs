using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace AdventureRpg
{
    /// <summary>
    /// Plain data holder with no constructor. The lists, dictionary and weapons array stay null
    /// until something assigns them, so code using them must check or assign first.
    /// </summary>
    public class Sprite
    {
        //health etc
        public string name;
        public string desc;
        public int hp;
        public int maxHp;
        public int buffedHp;
        public int mp;
        public int maxMp;
        public int buffedMp;
        public int sp;
        public int maxSp;
        public int buffedSp;
        public int powerLevel;
        public int power;
        public int maxPower;
        public bool isCharging;//if the sprite is charging
        public int attackCharge;//charge of the attack

        // positioning
        public Vector2 pos;
        public float walkSpeed;
        public float buffedSpeed;
        public string walkPath;//the path it is walking currently
        public int walkTimer;//distance walked into the current tile
        public int walkPlace;//the place on th wlkpath it is on

        // Stats
        public int xp;
        public int neededXp;
        public int level;
        public int levelXp;
        public Weapon[] weapons;//array of the sprites weapons

        //graphics
        public Texture2D tex;
        public string texPath;
        public string particleTexPath;
        public Texture2D particleTex;
        public string explosionTexPath;
        public Texture2D explosionTex;
        public List<Explosion> explosions;//explosions the sprite uses as an attack
        public int explosionType;

        // Animation
        public string currentAnimation;
        public int attackTimer;
        public int slideTimer;

        // collisions and contact
        public Rectangle collision;
        public Rectangle attackCollision;
        public int invincibleTimer;
        public int flashTimer;
        public int recoverTimer;
        public int chargeTimer;
        public Color flashColor;

        // special effects
        public List<Particle> particles;

        //animations
        public Dictionary<string, Animation> animations;
        public string attackSound;
        public string hitSound;

        //war stuff
        public bool isDone;
        public bool isHidden;
    }
}
