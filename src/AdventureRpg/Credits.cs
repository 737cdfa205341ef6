/*
 * Scrolls the lines of a credits text file up the screen and signals the end through isDone, which
 * the caller polls. Update advances scroll by speed on each call and sets isDone when every line
 * has passed the top, or on Space or A once the entry delay has run out. Draw places each line
 * from the current scroll, so the two methods share scroll and lines.
 */
#region Using Statements
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AdventureRpg
{
    public class Credits
    {
        public string name;
        public bool isDone;

        public List<string> lines;
        public float scroll; // How far the text has risen from the bottom of the screen
        public float speed = 1.0f;
        public int lineHeight = 32;

        public int timer;

        public Credits(string filename)
        {
            this.name = filename;
            lines = new List<string>();

            // A missing file leaves lines empty, so nothing is drawn and Update ends the credits
            // once scroll passes 480.
            if (File.Exists("Data/Credits/" + filename + ".txt"))
            {
                StreamReader reader = new StreamReader("Data/Credits/" + filename + ".txt");
                while (!reader.EndOfStream)
                {
                    lines.Add(reader.ReadLine());
                }
                reader.Close();
            }

            // Entered with a button press: wait before taking input
            timer = 1000;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            KeyboardState kbState = Keyboard.GetState();
            GamePadState gmState = GamePad.GetState(pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;

            // At speed 1 with 10 lines, the end comes once scroll exceeds 480 + 10 * 32 = 800, on
            // the 801st Update.
            scroll += speed;

            // Done once the last line has left the top of the screen
            if (scroll > 480 + lineHeight * lines.Count)
            {
                isDone = true;
            }

            if (timer == 0 && (kbState.IsKeyDown(Keys.Space) || gmState.IsButtonDown(Buttons.A)))
            {
                isDone = true;
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                Vector2 size = font.medium.MeasureString(lines[i]);
                // Line i sits lineHeight below line i-1 and is centred on x = 320. With scroll at
                // 0 the first line starts at y = 480.
                font.Draw(batch, font.medium, lines[i], new Vector2((int)(320 - size.X / 2), (int)(480 - scroll + lineHeight * i)));
            }
        }
    }
}
