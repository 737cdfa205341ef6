/*
 * Lets the player type a name on the keyboard, starting from a default, and hands it back through
 * playerName when Enter or the gamepad's Start is pressed; it then switches Main.currentState to
 * Explore. Update compares each key with the previous call's keyboard state so that a held key
 * types only once, and it ignores all input until clickDelay milliseconds have passed. Draw shows
 * the current text followed by an underscore cursor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class NameSelector
    {
        public string defaultName;
        public string name;
        public int maxLength = 16;

        public int timer;
        public int clickDelay = 300; // Delay before the screen takes input

        public KeyboardState oldKeyboard;

        public NameSelector(string newDefaultName)
        {
            defaultName = newDefaultName;
            name = newDefaultName;
            timer = clickDelay;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, ref string playerName)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(pIndex);

            timer = timer - gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }

            if (timer == 0)
            {
                bool shift = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);
                foreach (Keys key in keyboard.GetPressedKeys())
                {
                    // Only keys that went down since the last Update count, so holding a letter
                    // adds it once.
                    if (oldKeyboard.IsKeyDown(key))
                    {
                        continue;
                    }

                    // At maxLength (16 characters), letters and spaces are ignored, but Backspace
                    // still shortens the name.
                    if (key >= Keys.A && key <= Keys.Z && name.Length < maxLength)
                    {
                        // Keys.A to Keys.Z print as single capitals and are lowered unless a Shift
                        // key is down: Shift+J then O gives "Jo".
                        string letter = key.ToString();
                        name += shift ? letter : letter.ToLower();
                    }
                    if (key == Keys.Space && name.Length < maxLength)
                    {
                        name += " ";
                    }
                    if (key == Keys.Back && name.Length > 0)
                    {
                        name = name.Substring(0, name.Length - 1);
                    }
                }

                if ((keyboard.IsKeyDown(Keys.Enter) && !oldKeyboard.IsKeyDown(Keys.Enter)) || gamepad.IsButtonDown(Buttons.Start))
                {
                    // A blank name keeps the hero's own
                    if (name.Trim() == "")
                    {
                        name = defaultName;
                    }
                    // Leading and trailing spaces are dropped, so " Ann " is stored as "Ann".
                    playerName = name.Trim();
                    Main.currentState = Main.CurrentState.Explore;
                }
            }

            // This is saved on every call, during the delay too, so a key still held from the
            // press that opened this screen is not read as new.
            oldKeyboard = keyboard;
        }

        public void Draw(SpriteBatch batch, Window window, Font font)
        {
            font.Draw(batch, font.xLarge, "Your Name", new Vector2(96, 64));
            font.Draw(batch, font.medium, "Type a name, Enter to accept", new Vector2(96, 128));

            batch.Draw(window.messageTex, new Rectangle(32, 192, 576, 128), Color.White);
            font.Draw(batch, font.large, name + "_", new Vector2(96, 232));
        }
    }
}
