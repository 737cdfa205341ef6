/*
 * Holds one map tile's texture, position, source rectangle and collision box; size defaults to 64
 * unless given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Tile
    {
        public int size;

        public Texture2D tex;
        public Vector2 pos;
        public Vector2 origin;

        public bool collidable;
        public Rectangle collision;

        public Rectangle source;

        public Tile()
        {
            this.size = 64;
        }
        public Tile(int newSize)
        {
            this.size = newSize;
        }
    }
}
