/*
 * Shows a dialogue box of up to three option lines with a cursor, moved by the arrow keys or the
 * left stick and confirmed by Space or the A button. Update reads input on a cooldown timer and
 * sets choiceMade and end once a line is confirmed. Draw renders the box and options for the
 * current phase, whose lists the constructor fills at index 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AdventureRpg
{
    public class Choice : Scene
    {
        public int maxChoices;
        public int choiceMade;
        public int currentChoice;

        public Choice(Vector2 position, string handle, string c1, string c2, string c3, int numChoices)
        {
            this.handle = handle;
            this.text_1.Add(c1);
            this.text_2.Add(c2);
            this.text_3.Add(c3);
            // Input is ignored for the first 300 ms after the box appears.
            this.timer = 300;
            // Highest cursor index. With numChoices 2 the third line still draws, but the cursor
            // cannot reach it.
            this.maxChoices = numChoices - 1;
            this.currentChoice = 0;
            this.pos.Add(position);
            this.on = true;
            this.end = false;
            this.phase = 0;
        }

        public Choice()
        {
            this.on = false;
            this.end = false;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            this.timer -= gametime.ElapsedGameTime.Milliseconds;
            if (this.timer < 0)
            {
                this.timer = 0;
            }
            KeyboardState key = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(pIndex);
            // Each accepted move starts a 150 ms cooldown, so holding a direction steps one line
            // per 150 ms rather than one per frame.
            if (this.timer == 0)
            {
                if (key.IsKeyDown(Keys.Up) || gamepad.ThumbSticks.Left.Y > 0.5f)
                {
                    this.currentChoice--;
                    if (this.currentChoice < 0)
                    {
                        this.currentChoice = 0;
                    }
                    this.timer = 150;
                }
                if (key.IsKeyDown(Keys.Down) || gamepad.ThumbSticks.Left.Y < -0.5f)
                {
                    this.currentChoice++;
                    if (this.currentChoice > this.maxChoices)
                    {
                        this.currentChoice = this.maxChoices;
                    }
                    this.timer = 150;
                }
                // Confirming copies the cursor index into choiceMade and sets end. The 300 ms
                // cooldown keeps the same held press from registering again at once.
                if (key.IsKeyDown(Keys.Space) || gamepad.IsButtonDown(Buttons.A))
                {
                    this.choiceMade = this.currentChoice;
                    this.end = true;
                    this.timer = 300;
                }
            }
        }

        public void Draw(SpriteBatch batch, Window window, Font font)
        {
            batch.Draw(window.messageTex, new Rectangle(32, (int)this.pos[this.phase].Y, 576, 128), new Color(255, 255, 255, 255));
            font.Draw(batch, font.medium, this.text_1[this.phase] ?? "", new Vector2(this.pos[this.phase].X + 96, this.pos[this.phase].Y - 8 + 32));
            font.Draw(batch, font.medium, this.text_2[this.phase] ?? "", new Vector2(this.pos[this.phase].X + 96, this.pos[this.phase].Y - 8 + 64));
            font.Draw(batch, font.medium, this.text_3[this.phase] ?? "", new Vector2(this.pos[this.phase].X + 96, this.pos[this.phase].Y - 8 + 96));
            // The cursor's y follows the text rows at pos.Y + 24 + 32 per choice. For example,
            // choice 2 sits at pos.Y + 88, level with the third line.
            window.DrawCursor(batch, new Rectangle((int)this.pos[this.phase].X + 64, (int)this.pos[this.phase].Y - 8 + 32 + (32 * this.currentChoice), 32, 32));
        }
    }
}
