/*
 * Holds four sizes of sprite font and a default color, and draws text with a drop shadow. Each
 * Draw method first writes the string in translucent black, offset by (2, 2), and then writes the
 * string itself over it. The methods differ only in the color of the top layer: the stored color,
 * a fixed gray, or a color passed in. No fonts are loaded here, so the fields must be assigned
 * before any drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Font 
    {
        public SpriteFont small;

        public SpriteFont medium;

        public SpriteFont large;

        public SpriteFont xLarge;

        public Color color;
        
        /// <summary>
        /// This constructor leaves color at default(Color), which is all zero, so the single-color
        /// Draw gives transparent text until color is set.
        /// </summary>
        public Font()
        {
            
        }

        public Font(Color newColor)
        {
            color = newColor;
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos)
        {
            // The shadow must be drawn first so that the text drawn next covers it.
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));

            batch.DrawString(font, input, pos, color);
        }

        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));

            batch.DrawString(font, input, pos, new Color(100, 100, 100));
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color newColor)
        {
            batch.DrawString(font, input, pos + new Vector2(2, 2), new Color(0, 0, 0, 150));

            batch.DrawString(font, input, pos, newColor);
        }
    }
}
