/*
 * Shows a tutorial as a series of full-screen image panes, each with three lines of text in a
 * message box. Pane paths and text come from a file in four-line groups. The caller fills panes to
 * match panePaths before drawing. Update steps to the next pane on a key or button press after an
 * 800 ms delay and flags end after the last pane.
 */
#region Using Statements
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AdventureRpg
{
    public class Tutorial
    {
        public int timer;
        public bool end;
        
        public string name;
		public List<Texture2D> panes;
		public List<string> panePaths;
		public List<string> text_1;
		public List<string> text_2;
		public List<string> text_3;
		public int tutPlace;

		public Tutorial()
		{
            panes=new List<Texture2D>();
			text_1=new List<string>();
			text_2=new List<string>();
			text_3=new List<string>();
		}

		/// <summary>
		/// Each group is one pane path and three text lines. A short final group stores null text,
		/// which Draw replaces with empty strings.
		/// </summary>
		public Tutorial(string filename)
		{
			this.name=filename;
			panes=new List<Texture2D>();
			panePaths=new List<string>();
			text_1=new List<string>();
			text_2=new List<string>();
			text_3=new List<string>();
			
			// This 800 ms delay keeps the press that opened the tutorial from skipping the first
			// pane.
			timer=800;

			StreamReader reader=new StreamReader("Data/Tutorials/"+filename+".txt");

			while(!reader.EndOfStream)
			{
			    panePaths.Add(reader.ReadLine());
				text_1.Add(reader.ReadLine());
				text_2.Add(reader.ReadLine());
				text_3.Add(reader.ReadLine());
			}
			reader.Close();
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            KeyboardState kbState=Keyboard.GetState();
            GamePadState gmState=GamePad.GetState(pIndex);
            
            timer-=gametime.ElapsedGameTime.Milliseconds;
            if(timer<=0)
            	timer=0;
            
            if(timer==0)
            {
				if(kbState.IsKeyDown(Keys.Space)||gmState.IsButtonDown(Buttons.B))
				{
					tutPlace++;

					// For example, with three panes, the third press makes tutPlace 3, which is
					// above 2, so it wraps to 0 and ends.
					if(tutPlace>panePaths.Count-1)
					{
					    tutPlace=0;
						end=true;
					}
					// Restarting the delay stops one held key from skipping several panes.
					timer=800;
				}
            }
        }

        public void Draw(SpriteBatch batch, Font font, Window window)
        {
			// Indexes panes by tutPlace, so panes must hold a texture for every entry in
			// panePaths.
			batch.Draw(panes[tutPlace], new Rectangle(0,0,640,480), Color.White);

			batch.Draw(window.messageTex, new Rectangle(32,304,576,128), Color.White);
			
			font.Draw(batch, font.medium, text_1[tutPlace]??"", new Vector2(80,320));
			font.Draw(batch, font.medium, text_2[tutPlace]??"", new Vector2(80,352));
			font.Draw(batch, font.medium, text_3[tutPlace]??"", new Vector2(80,384));
        }
    }
}
