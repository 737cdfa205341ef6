/*
 * Shows a short piece of floating text that rises from a point in the world. Each constructor
 * stores the text and color, and places the text 32 pixels above the given position. Update moves
 * it up and adds elapsed milliseconds to timer and lifetime, and Draw converts it to screen
 * coordinates around the camera. Nothing here removes the counter, so lifetime and maxLifeTime are
 * left public for comparison.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Counter
    {
        public string value;
        public Color valColor;
        public Vector2 pos;
        public int timer;
        public int lifetime;
        public int maxLifeTime;

        public Counter(int val, Vector2 position, Color color)
        {
            valColor = color;
            lifetime = 0;
            value = val.ToString();
            pos = position + new Vector2(0, -32);
            // A number is shown for 500 ms, while the string constructor gives text 1500 ms.
            maxLifeTime = 500;
        }

        public Counter(string val, Vector2 position, Color color)
        {
            valColor = color;
            lifetime = 0;
            value = val ?? "";
            pos = position + new Vector2(0, -32);
            maxLifeTime = 1500;
        }

        public void Update(GameTime gametime)
        {
            timer = timer+gametime.ElapsedGameTime.Milliseconds;
            lifetime = timer;

            // The text moves one pixel per call rather than per elapsed time, so how fast it rises
            // depends on the frame rate.
            pos = pos + new Vector2(0, -1);
        }

        public void Draw(SpriteBatch batch, Font font, Camera camera)
        {
            // Adding 320 and 240 centres the camera on a 640x480 screen, so text at (400, 100)
            // with the camera at (400, 100) is drawn at (320, 240).
            font.Draw(batch, font.small, value ?? "", new Vector2(320 + (int)pos.X - (int)camera.pos.X, 240 + (int)pos.Y - (int)camera.pos.Y), valColor);
        }
    }
}
