/*
 * Runs a full-screen color fade by stepping an alpha value each Update and drawing a tinted pane
 * over an optional captured screen image. The constructor picks the direction and starting alpha,
 * Update moves alpha toward its end and sets isDone, and Draw uses the color computed by the last
 * Update.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AdventureRpg
{
    public class Transition
    {
    	// Types of Transitions.
        public enum TranType
        {
            FadeIn,
            FadeOut,
            WipeRight,
            WipeLeft,
            Dissolve
        }
        
        public TranType tranType;

        public Texture2D screen; // This is for the screen before the transition.
        public Texture2D screenTex; // This is the transition screen.
        public string screenTexPath;
        public Color color;
        public Color currentColor;
        public int screenAlpha; // How see-through the transition will be.
        public int tranSpeed;
        public int maxTran=255;
        public bool isDone;
        public string sound;
        
        /// <summary>
        /// tran 0 fades out from alpha 0 and tran 1 fades in from 255. Any other value keeps the
        /// default FadeIn with alpha 0, so it finishes on the first Update.
        /// </summary>
        public Transition(int tran, Color col, int speed)
        {
        	this.tranSpeed=speed;
            if(tran==0)
            {
                tranType=TranType.FadeOut;
                this.screenAlpha=0;
                this.color=col;
                screenTexPath="System/Pane";
            }
            if(tran==1)
            {
                tranType=TranType.FadeIn;
                this.screenAlpha=maxTran;
                this.color=col;
                screenTexPath="System/Pane";
            }
        }

        /// <summary>
        /// The color is captured before the step. With speed 51, a fade-out sets isDone on the
        /// fifth call while currentColor still holds alpha 204.
        /// </summary>
        public void Update()
        {
            if(tranType==TranType.FadeOut)
            {
                currentColor=new Color(color.R, color.G, color.B, (byte)screenAlpha);
                screenAlpha+=tranSpeed;
                if(screenAlpha>=maxTran)
                {
                    screenAlpha=maxTran;
                    isDone=true;
                }
            }
            if(tranType==TranType.FadeIn)
            {
                currentColor=new Color(color.R, color.G, color.B, (byte)screenAlpha);
                screenAlpha-=tranSpeed;
                if(screenAlpha<=0)
                {
                    screenAlpha=0;
                    isDone=true;
                }
            }
        }
        
        public void Draw(SpriteBatch batch)
        {
            // The captured screen, if any, is drawn first so the tinted pane blends over it.
            if(this.screen!=null)
                batch.Draw(screen, new Vector2(0,0), Color.White);
            batch.Draw(screenTex, new Vector2(0,0), currentColor);
        }
    }
}
