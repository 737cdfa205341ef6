/*
 * Keeps a view center that copies a target position on each update, then clamps it so a view
 * extending 320 by 240 around the center never reaches past the map's edges.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace AdventureRpg
{
    public class Camera
    {
        public Vector2 pos;

        public Camera()
        {
        }

        // Update the camera's position based on the map's size and the hero's position.
        public void Update(Vector2 inputPos, Map map)
        {
            pos=inputPos;
            // Each axis is clamped only when the map is at least one view wide. For example, width
            // 1000 and input X 900 give 680, while a 500-wide map leaves X as given.
            if(map.size.X>=640)
            {
                if(pos.X<320)
                    pos.X=320;
                if(pos.X>map.size.X-320)
                    pos.X=map.size.X-320;
            }
            if(map.size.Y>=480)
            {
                if(pos.Y<240)
                    pos.Y=240;
                if(pos.Y>map.size.Y-240)
                    pos.Y=map.size.Y-240;
            }
        }
    }
}
