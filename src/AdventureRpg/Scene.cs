/*
 * Runs a scripted dialogue or cutscene as a sequence of phases held in parallel lists. Each phase
 * has a box position, a header, and three text lines. A phase advances either on a key or button
 * press after a 300 ms delay, or, for move-command headers, once done_moving is set. After the
 * last phase, the scene wraps back to phase 0 and flips from on to end. Draw renders the current
 * phase's message box, with an optional portrait, and skips move-command phases.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TEA;
#endregion

namespace AdventureRpg
{
    public class Scene
    {
        // Conditional switches
        public bool on;
        public bool end;
        /// <summary>
        /// 1 makes the scene end on its first Update; 0 lets the player step through the phases.
        /// </summary>
        public int instant;
        /// <summary>
        /// Index into the event_handles array passed to Update. When that entry is 1, the scene
        /// ends at once.
        /// </summary>
        public int event_handle_switch;
        public string handle;
        
        /// <summary>
        /// Only reset in this class; a move-command phase waits until it is true.
        /// </summary>
        public bool done_moving;

        // Current phase of the scene
        public int phase;
        
        public int timer;
        
        // Determines if the header is show (if portrait), then the dialogue.
		public List<Vector2> pos=new List<Vector2>();
		/// <summary>
		/// Index-aligned with pos and the three text lists, so every phase needs one entry in each.
		/// </summary>
		public List<string> header=new List<string>();
		public List<string> text_1=new List<string>();
		public List<string> text_2=new List<string>();
		public List<string> text_3=new List<string>();

        public Scene()
        {
        }
        
        // Loads a scene from a specified text file.
        public Scene(string filename)
        {
            // A null name yields a single blank, instant phase at (32,32).
            if(filename!=null)
            {
                handle=filename;
                // After two header lines (instant, then the event switch index), the file repeats
                // six-line groups: x, y, header and three text lines. A truncated final group
                // makes int.Parse throw on a missing coordinate, and missing text lines are stored
                // as null.
                if(File.Exists("Data/Scenes/"+filename+".tea"))
                {
                    StreamReader reader=File.OpenText("Data/Scenes/"+filename+".tea");
                    instant=int.Parse(reader.ReadLine());
                    event_handle_switch=int.Parse(reader.ReadLine());
                    while(!reader.EndOfStream)
                    {
                        int xPos=int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                        int yPos=int.Parse(reader.ReadLine(), global::System.Globalization.CultureInfo.InvariantCulture);
                        pos.Add(new Vector2(xPos, yPos));
                        header.Add(reader.ReadLine());
                        text_1.Add(reader.ReadLine());
                        text_2.Add(reader.ReadLine());
                        text_3.Add(reader.ReadLine());
                    }
                    reader.Close();
                }
                else
                {
                    // A missing file becomes one blank phase at (0,0) that ends immediately.
                    instant=1;
                    event_handle_switch=0;
                    pos.Add(new Vector2(0, 0));
                    header.Add("");
                    text_1.Add("");
                    text_2.Add("");
                    text_3.Add("");
                }
                
                on=true;
                end=false;
                // Starts a 300 ms wait so a key still held from earlier cannot skip the first
                // phase.
                timer=300;
            }
            else
            {
                pos.Add(new Vector2(32, 32));
                header.Add("");
                text_1.Add("");
                text_2.Add("");
                text_3.Add("");
                instant=1;

                on=true;
                end=false;
                timer=300;
            }
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, int[] event_handles, Sound sound)
        {
            // Update the timer.
            timer-=gametime.ElapsedGameTime.Milliseconds;
            // Clamps at zero so that timer==0 is a stable "ready" state.
            if(timer<0)
                timer=0;
                
            KeyboardState kbState=Keyboard.GetState();
            GamePadState gmState=GamePad.GetState(pIndex);
            
            if(on)
            {
                if(instant==0)
                {
                    // Move-command phases ignore input and advance only when done_moving is set.
                    if(header[phase]!="MoveNpc"&&header[phase]!="MovePlayer"
                    &&header[phase]!="MoveCamera"&&header[phase]!="RotateCamera")
                    {
                        // && binds tighter than ||, so either input counts only once the timer has
                        // reached zero.
                        if(timer==0&&kbState.IsKeyDown(Keys.Space)||timer==0&&gmState.IsButtonDown(Buttons.B))
                        {
                            // Restarting the delay keeps one held key from advancing a phase on
                            // every frame.
                            timer=300;
                            phase++;
                            // For example, with three phases, the third advance makes phase 3,
                            // which equals Count, so the scene resets to 0 and ends.
                            if(phase==header.Count)
                            {
                                phase=0;
                                on=false;
                                end=true;
                            }
                            sound.PlaySfx(Main.cursorSound);
                        }
                    }
                    else if(done_moving)
                    {
                        timer=300;
                        phase++;
                        if(phase==header.Count)
                        {
                            phase=0;
                            on=false;
                            end=true;
                        }
                        done_moving=false;
                    }
                }
                // This is checked every update while on, even after a phase step. Because of
                // short-circuiting, when instant is 1 the event_handles array is never indexed.
                if(instant==1||event_handles[event_handle_switch]==1)
                {
                    phase=0;
                    on=false;
                    end=true;
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window, string playerName)
        {
            // Draws nothing for move commands, for empty or null headers, or once the scene is
            // off.
            if(header[phase]!="MoveNpc"&&header[phase]!="MovePlayer"
            &&header[phase]!="MoveCamera"&&header[phase]!="RotateCamera"
            &&header[phase]!=""&&header[phase]!=null&&on)
            {
                // Draw message box.
                batch.Draw(window.messageTex, new Rectangle(32,(int)pos[phase].Y,576,128), new Color(255,255,255,255));
                
                // A header that names a known face gets a 96-pixel portrait, and its text is
                // shifted right to clear it.
                if(window.faceSource.ContainsKey(header[phase]))
                {
                    // Draw portrait.
                    batch.Draw(window.faceSourceTex, new Rectangle(80,(int)pos[phase].Y+16,96,96), window.faceSource[header[phase]], new Color(255,255,255));
                    batch.Draw(window.frameTex, new Rectangle(80,(int)pos[phase].Y+16,96,96), Color.White);
                    // Replaces <player> in the header with the current name. With pos (0,320), the
                    // header lands at (160,336) and the text lines at y 368, 400 and 432.
                    font.Draw(batch, font.medium, (header[phase].Replace("<player>", playerName)), new Vector2(pos[phase].X+160,pos[phase].Y+16));
                    font.Draw(batch, font.medium, text_1[phase]??"", new Vector2(pos[phase].X+192,pos[phase].Y+48));
                    font.Draw(batch, font.medium, text_2[phase]??"", new Vector2(pos[phase].X+192,pos[phase].Y+80));
                    font.Draw(batch, font.medium, text_3[phase]??"", new Vector2(pos[phase].X+192,pos[phase].Y+112));
                }
                else
                {
                    // Without a portrait, text starts further left: the header at X+64 and the
                    // lines at X+96.
                    font.Draw(batch, font.medium, (header[phase].Replace("<player>", playerName)), new Vector2(pos[phase].X+64,pos[phase].Y+16));
                    font.Draw(batch, font.medium, text_1[phase]??"", new Vector2(pos[phase].X+96,pos[phase].Y+48));
                    font.Draw(batch, font.medium, text_2[phase]??"", new Vector2(pos[phase].X+96,pos[phase].Y+80));
                    font.Draw(batch, font.medium, text_3[phase]??"", new Vector2(pos[phase].X+96,pos[phase].Y+112));
                }
            }
        }
    }
}
