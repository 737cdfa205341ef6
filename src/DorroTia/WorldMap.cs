/*
 * Lets the player pick one location from a list on a world map image. Update uses a countdown
 * timer: when it reaches zero, Up or Left moves the selection index pos.Y back, and Down or Right
 * moves it forward, kept within the list. Each move waits 250 ms. A sets done and worldSelected,
 * and B sets only done; both wait 350 ms. Draw shows the map, a translucent box with the selected
 * location's world_name, and a cursor 32 pixels up and to the left of its world_pos.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using TEA;
using AdventureRpg;

namespace DorroTia
{
    public class WorldMap
    {
        public string[] places;

        public string texPath;
        /// <summary>
        /// The constructor stores only texPath, so tex must be assigned before Draw is called.
        /// </summary>
        public Texture2D tex;

        public List<Location> locations;        
        
        public Vector2 pos;

        public int timer;

        public bool done;

        public bool worldSelected;

        public WorldMap(string ImagePath, List<Location> insertLocations)
        {
            done = false;
            // The starting 300 ms delay ignores input still held from the previous screen.
            timer = 300;

            locations = insertLocations;

            texPath = ImagePath;
        }
        
        public void Update(GameTime gametime, PlayerIndex pIndex)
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
                if (keyboard.IsKeyDown(Keys.Up) || gamepad.DPad.Up == ButtonState.Pressed || gamepad.ThumbSticks.Left.Y > 0.5f)
                {
                    pos.Y--;

                    if (pos.Y < 0)
                    {
                        pos.Y = 0;
                    }

                    timer = 250;
                }

                if (keyboard.IsKeyDown(Keys.Down) || gamepad.DPad.Down == ButtonState.Pressed || gamepad.ThumbSticks.Left.Y < -0.5f)
                {
                    pos.Y++;
                    
                    // With an empty list this clamps pos.Y to -1.
                    if (pos.Y > locations.Count-1)
                    {
                        pos.Y = locations.Count - 1;
                    }

                    timer = 250;
                }

                // Right works the same as Down, and Left works the same as Up.
                if (keyboard.IsKeyDown(Keys.Right) || gamepad.DPad.Right == ButtonState.Pressed || gamepad.ThumbSticks.Left.X > 0.5f)
                {
                    pos.Y++;

                    if (pos.Y > locations.Count - 1)
                    {
                        pos.Y = locations.Count - 1;
                    }

                    timer = 250; 
                }

                if (keyboard.IsKeyDown(Keys.Left) || gamepad.DPad.Left == ButtonState.Pressed || gamepad.ThumbSticks.Left.X < -0.5f)
                {
                    pos.Y--;

                    if (pos.Y < 0)
                    {
                        pos.Y = 0;
                    }

                    timer = 250;
                }
                
                if (keyboard.IsKeyDown(Keys.Space) || gamepad.Buttons.A == ButtonState.Pressed)
                {
                    done = true;
                    worldSelected = true;

                    timer = 350;
                }
                
                if (keyboard.IsKeyDown(Keys.Escape) || gamepad.Buttons.B == ButtonState.Pressed)
                {
                        // Cancelling does not clear worldSelected, and nothing here resets it, so
                        // once set it stays true.
                        done = true;

                        timer = 350;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window)
        {
            batch.Draw(tex, new Rectangle(0, 0, 640, 480), Color.White);
            
            batch.Draw(window.messageTex, new Rectangle(32, 32, 300, 64), new Color(255, 255, 255, 175));
            // Draw indexes locations by pos.Y, so there must be at least one location.
            font.Draw(batch, font.medium, locations[(int)pos.Y].world_name ?? "", new Vector2(48, 48));

            window.DrawCursor(batch, new Rectangle((int)locations[(int)pos.Y].world_pos.X-32, (int)locations[(int)pos.Y].world_pos.Y-32, 32, 32));
        }
    }
}
