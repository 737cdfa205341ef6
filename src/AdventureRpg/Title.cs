/*
 * Title screen menu with three states: the hub (Start, Load, Exit), difficulty selection, and a
 * paged list of save files. Update counts a shared timer down by elapsed milliseconds and reads
 * the keyboard and gamepad only when it reaches zero. Each accepted input moves or acts on the
 * cursor row pos.Y and resets the timer, so a held key repeats at a fixed delay. Choices set the
 * static difficulty values on Main, change currentState, or load save files through system. Draw
 * renders the current state and uses the same pos.Y to place the cursor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace AdventureRpg
{
    public class Title 
    {
        /// <summary>
        /// Milliseconds left before input is read again; at zero, input is read.
        /// </summary>
        public int timer = 0;

        public int moveDelay = 150; // Delay from pressing direction button to when position updates
        public int clickDelay = 300; // Delay from pressing A button to when position updates
        
        /// <summary>
        /// Only Y is used, as the index of the selected row.
        /// </summary>
        public Vector2 pos; // Cursor position in title screen

        public CurrentState currentState = CurrentState.Hub;
        public enum CurrentState
        {
            Hub,
            Loading,
            SelectDifficulty
        }
        
        public Texture2D tex; // Background image

        public Title()
        {
            currentState = CurrentState.Hub;

            moveDelay = 150;
            clickDelay = 300;

            // Starting at clickDelay means a key still held when the title appears is ignored for
            // the first 300 ms.
            timer = clickDelay;
        }
        
        public void Update(GameTime gametime, PlayerIndex pIndex, System system, ref StorageContainer container, DorroTia.StorageDeviceManager deviceManager, TEA.Sound sound)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(pIndex);

            timer = timer-gametime.ElapsedGameTime.Milliseconds;

            if (timer <= 0)
            {
                timer = 0;
            }

            // If several inputs are held, more than one branch below can run in the same update,
            // and each one resets the timer.
            if (timer == 0)
            {
                if (keyboard.IsKeyDown(Keys.Up) || gamepad.ThumbSticks.Left.Y > 0.5f)
                {
                    pos.Y--;

                    if (pos.Y <= 0)
                    {
                        pos.Y = 0;
                    }

                    timer = moveDelay;
                    sound.PlaySfx(Main.cursorSound);
                }
                if (keyboard.IsKeyDown(Keys.Down) || gamepad.ThumbSticks.Left.Y < -0.5f)
                {
                    pos.Y++;

                    // The hub and difficulty screens each have three rows, numbered 0 to 2.
                    if (currentState == CurrentState.Hub && pos.Y >= 2)
                    {
                        pos.Y = 2;
                    }

                    // In Loading the last row is saveFiles.Count - 1, so an empty list puts pos.Y
                    // at -1.
                    if (currentState == CurrentState.Loading && pos.Y >= system.saveFiles.Count - 1)
                    {
                        pos.Y = system.saveFiles.Count - 1;
                    }

                    if (currentState == CurrentState.SelectDifficulty && pos.Y > 2)
                    {
                        pos.Y = 2;
                    }

                    timer = moveDelay;
                    sound.PlaySfx(Main.cursorSound);
                }
                
                // Escape or B returns to the hub from the other two states. In the hub it only
                // resets the timer and plays the sound.
                if (keyboard.IsKeyDown(Keys.Escape) || gamepad.IsButtonDown(Buttons.B))
                {
                    if (currentState == CurrentState.Loading || currentState == CurrentState.SelectDifficulty)
                    {
                        currentState = CurrentState.Hub;
                        pos.Y = 0;
                    }

                    timer = clickDelay;
                    sound.PlaySfx(Main.cursorSound);
                }

                if (keyboard.IsKeyDown(Keys.Space) || gamepad.IsButtonDown(Buttons.A))
                {
                    // Choosing a difficulty sets the values on Main but does not change
                    // currentState or the timer here.
                    if (currentState == CurrentState.SelectDifficulty)
                    {
                        if (pos.Y == 0)
                        {
                            Main.currentDifficulty = Main.Difficulty.Easy;
                            // The difficulty multipliers are 0.5 for Easy, 1.0 for Normal and 1.25
                            // for Hard.
                            Main.difficulty = 0.5f;
                        }

                        if (pos.Y == 1)
                        {
                            Main.currentDifficulty = Main.Difficulty.Normal;
                            Main.difficulty = 1.0f;
                        }

                        if (pos.Y == 2)
                        {
                            Main.currentDifficulty = Main.Difficulty.Hard;

                            Main.difficulty = 1.25f;
                        }
                    }

                    // This check comes after the SelectDifficulty check, so choosing Start from
                    // the hub does not also apply a difficulty in the same call. Row 2 (Exit) has
                    // no branch here.
                    if (currentState == CurrentState.Hub)
                    {
                        if (pos.Y == 0)
                        {
                            currentState = CurrentState.SelectDifficulty;
                            timer = clickDelay;
                            pos.Y = 0;
                        }

                        if (pos.Y == 1)
                        {
                            // In trial mode, Load only resets the timer.
                            if (Main.trialMode == false)
                            {
                                try
                                {
                                    // The state is set to Loading before the load call, which is
                                    // why the catch has to set it back.
                                    currentState = CurrentState.Loading;

                                    system.LoadSaveFiles(ref container, deviceManager);

                                    pos.Y = 0;
                                    timer = clickDelay;
                                }
                                catch
                                {
                                    // If LoadSaveFiles throws, the menu returns to the hub with
                                    // the cursor on row 0.
                                    currentState = CurrentState.Hub;
                                    timer = clickDelay;
                                    pos.Y = 0;
                                }
                            }
                            else
                            {
                                timer = clickDelay;
                            }
                        }
                    }

                    // The decision sound plays for every accepted press, including Exit and Load
                    // in trial mode.
                    sound.PlaySfx(Main.decisionSound);
                }
            }
        }

        public void Draw(SpriteBatch batch, System system, Window window, Font font)
        {
            batch.Draw(tex, new Rectangle(0, 0, 640, 480), Color.White);

            if (currentState == CurrentState.Hub)
            {
                font.Draw(batch, font.xLarge, "The Endless Abyss", new Vector2(96, 64));
                font.Draw(batch, font.medium, "The Warrior's Journal", new Vector2(128, 128));

                font.Draw(batch, font.large, "Start", new Vector2(384, 320));
                font.Draw(batch, font.large, "Load", new Vector2(384, 352));
                font.Draw(batch, font.large, "Exit", new Vector2(384, 384));
                
                // The cursor's y is 304 + 32 * row, so row 1 puts it at y 336, next to Load at
                // 352.
                window.DrawCursor(batch, new Rectangle(352, 304 + 32*(int)pos.Y, 32, 32));
            }

            if (currentState == CurrentState.SelectDifficulty)
            {
                font.Draw(batch, font.xLarge, "Select Difficulty", new Vector2(96, 64));
                font.Draw(batch, font.medium, "Settings may be modified later in config", new Vector2(96, 128));

                font.Draw(batch, font.large, "Easy", new Vector2(384, 320));
                font.Draw(batch, font.large, "Normal", new Vector2(384, 352));
                font.Draw(batch, font.large, "Hard", new Vector2(384, 384));

                window.DrawCursor(batch, new Rectangle(352, 304 + 32 * (int)pos.Y, 32, 32));
            }

            if (currentState == CurrentState.Loading)
            {
                int i = 0;

                int j = 0;
                
                // Saves are shown in pages of eight: rows 0-7 are page 0, 8-15 page 1, 16-23 page
                // 2, and every row from 24 on uses page 3.
                if (pos.Y > 7)
                {
                    j = 1;
                }

                if (pos.Y > 15)
                {
                    j = 2;
                }

                if (pos.Y > 23)
                {
                    j = 3;
                }

                int p = 8 * j;

                // This draws rows p to p + 7 and skips any index past the end of the list.
                for (i = p; i <= p+7; i++)
                {
                    if (i < system.saveFiles.Count)
                    {
                        // A null playerName marks an empty slot, which is drawn as a new file.
                        if (system.saveFiles[i].playerName != null)
                        {
                            font.Draw(batch, font.medium, system.saveFiles[i].playerName + ",  Lv " + system.saveFiles[i].level, new Vector2(96, 32 + 64 * (i - p)));

                            // Each time field is divided by the number of milliseconds in an hour,
                            // a minute or a second, so an hoursPlayed of 7200000 shows as 2.
                            font.Draw(batch, font.medium, "Game Time, " + (system.saveFiles[i].hoursPlayed/3600000) + ":" + (system.saveFiles[i].minutesPlayed/60000) + ":" + (system.saveFiles[i].secondsPlayed/1000), new Vector2(96, 64 + 64 * (i - p))); 
                        }
                        else
                        {
                            font.Draw(batch, font.large, "--New File--", new Vector2(96, 32 + 64 * (i - p)));
                        }
                    }
                }

                // The cursor is drawn at 48 + 64 * (row within page), so pos.Y 9 on page 1 gives y
                // 112, next to the entry drawn at y 96.
                window.DrawCursor(batch, new Rectangle(64, 48 + 64 * ((int)pos.Y - (8 * j)), 32, 32));
            }
        }
    }
}
