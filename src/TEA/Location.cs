/*
 * Describes one world location, built either from explicit values or by looking up its name in a
 * tab-separated database file. SaveGame stores each location's world_name, and LoadGame rebuilds
 * the location through that lookup.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Globalization;

namespace TEA
{
    public class Location
    {
        public Vector2 world_pos;
        public String world_name, start_map;
        public Vector2 start_pos;
        public String start_music, start_bgs;
        public bool hasEnemies;
        public int worldID;

        /// <summary>
        /// Sets only the given fields; hasEnemies and start_bgs keep their defaults of false and
        /// null.
        /// </summary>
        public Location(int ID, Vector2 pos, String name, Vector2 mapPos, String mapName, String music)
        {
            worldID = ID;
            world_pos = pos;
            world_name = name;
            start_pos = mapPos;
            start_map = mapName;
            start_music = music;
        }

        /// <summary>
        /// Scans Data/Database/Location.txt line by line until the first tab-separated column
        /// equals handle, then reads columns 0 to 9 of that row. The match is exact and
        /// case-sensitive, and the first matching row wins.
        /// </summary>
        public Location(String handle)
        {
            StreamReader reader = new StreamReader( "Data/Database/Location.txt" );
            String[] split = reader.ReadLine().Split ('\t');
            while ( split[0] != handle )
            {
                split = reader.ReadLine().Split('\t');
            }
            world_name = split[0];
            world_pos = new Vector2( float.Parse( split[1], CultureInfo.InvariantCulture ), float.Parse( split[2], CultureInfo.InvariantCulture ) );
            start_map = split[3];
            hasEnemies = bool.Parse( split[4] );
            start_pos = new Vector2( float.Parse( split[5], CultureInfo.InvariantCulture ), float.Parse( split[6], CultureInfo.InvariantCulture ) );
            start_music = split[7];
            start_bgs = split[8];
            worldID = int.Parse( split[9], CultureInfo.InvariantCulture );
            reader.Close();
        }

        public void Draw (SpriteBatch batch)
        {
        }

        public void Update (GameTime gametime)
        {


        }
    }
}
