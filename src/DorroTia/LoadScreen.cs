/*
 * Holds a loading-screen image drawn stretched to a 640 by 480 screen, plus a millisecond timer
 * that counts down and stops at zero.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using AdventureRpg;
#endregion

namespace DorroTia
{
    public class LoadScreen
    {
        public Texture2D screenTex;
        public string screenPath;
        public bool isVisible;
        public int timer;
        
        /// <summary>
        /// Only stores the path. screenTex stays null until it is set, and Draw needs it set.
        /// </summary>
        public LoadScreen(string path)
        {
            this.screenPath=path;
            this.isVisible=false;
        }

        public void Update(GameTime gametime)
        {
            timer-=gametime.ElapsedGameTime.Milliseconds;
            // Clamps at zero so that callers can test timer==0 as a finished state.
            if(timer<=0)
                timer=0;
        }

        public void Draw(SpriteBatch batch)
        {
            batch.Draw(screenTex, new Rectangle(0,0,640,480), Color.White);
        }
    }
}
