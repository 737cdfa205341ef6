/*
 * Declares a battle type with an empty constructor; it holds no state and defines no behavior.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
#endregion

namespace AdventureRpg
{
    public class Battle
    {
        public Battle()
        {
        }
    }
}
