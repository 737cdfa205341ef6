/*
 * Holds the shared interface textures, which the caller assigns, along with a map from a scene
 * header to its 96x96 portrait cell and an animated cursor. UpdateCursor sets cursorOffset from a
 * repeating timer, and DrawCursor draws cursorTex shifted by that offset, so UpdateCursor must run
 * each frame for the cursor to move.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Window
    {
        public Texture2D windowTex; // Menu, shop and quest board background
        public Texture2D frameTex; // Frame over a portrait
        public Texture2D messageTex; // Message box
        public Texture2D faceSourceTex; // Portraits, 96x96 each
        public Texture2D cursorTex;

        // Scene header -> its portrait in faceSourceTex
        public Dictionary<string, Rectangle> faceSource;

        public int cursorTimer;
        public int cursorOffset;

        public Window()
        {
            faceSource = new Dictionary<string, Rectangle>();
            faceSource.Add("<player>", new Rectangle(0, 0, 96, 96));
            faceSource.Add("James Conrad", new Rectangle(96, 0, 96, 96));
        }

        public void UpdateCursor(GameTime gametime)
        {
            cursorTimer += gametime.ElapsedGameTime.Milliseconds;
            // The cycle is 600 ms: the offset is 0 for the first 300 ms and 4 after that. For
            // example, 590 + 16 = 606 wraps back to 0.
            if (cursorTimer >= 600)
            {
                cursorTimer = 0;
            }

            // The feather bobs left and right
            cursorOffset = 0;
            if (cursorTimer >= 300)
            {
                cursorOffset = 4;
            }
        }

        public void DrawCursor(SpriteBatch batch, Rectangle rect)
        {
            batch.Draw(cursorTex, new Rectangle(rect.X + cursorOffset, rect.Y, rect.Width, rect.Height), Color.White);
        }
    }
}
