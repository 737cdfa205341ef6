/*
 * Persists and restores game state in a storage container under a "SavedGames" folder. Each slot
 * is one line-oriented ".tea" text file, and lists are joined by '#'. SaveGame writes fields in a
 * fixed order and LoadGame reads them back in exactly that order, so any added or moved field must
 * change in both. LoadSaveFiles reads only the leading lines of each slot to build the
 * slot-selection summaries. Per-map NPC scene positions live in a "MapData/Current" folder that
 * SaveMapNpcData and LoadMapNpcData update during play, and PermSave/PermLoad copy that folder to
 * or from a per-slot "Maps_<slot>" folder when a game is saved or loaded.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using DorroTia;
using TEA;
using System.Globalization;
using Microsoft.Xna.Framework.Storage;

namespace AdventureRpg
{
    /// <summary>
    /// Holds the slot summaries and, after a load, the saved NPC scene positions of the current
    /// map.
    /// </summary>
    public class System
    {
        /// <summary>
        /// Slot summaries filled by LoadSaveFiles, indexed by slot number 0 to 6.
        /// </summary>
        public List<SaveFile> saveFiles;
        /// <summary>
        /// Raw '#'-split scene positions from the last LoadGame, kept as strings and not applied to
        /// any NPC here.
        /// </summary>
        public String[] npcSceneData;

        public System()
        {
            saveFiles = new List<SaveFile>( );

            
        }

        /// <summary>
        /// Rebuilds the seven slot summaries by reading the leading lines of each
        /// data_&lt;i&gt;.tea file. A slot whose file is missing keeps a default SaveFile with a
        /// null name and zeros. A slot whose file fails to read or parse is reset to zeros and an
        /// empty name. Every method here assigns the opened container through ref, so the caller's
        /// variable ends up referring to the container opened last.
        /// </summary>
        public void LoadSaveFiles( ref StorageContainer container, StorageDeviceManager deviceManager )
        {
            saveFiles.Clear( );
            for ( int i = 0; i < 7; i++ )
            {
                // The entry is added before the container is opened so that saveFiles[i] exists
                // for both the read and the catch block.
                saveFiles.Add( new SaveFile( ) );

                // The container is reopened for every slot, not once for the whole loop.
                using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
                {
                    try
                    {
                        string dir = Path.Combine( container.Path, "SavedGames/" );
                        Directory.CreateDirectory( dir );

                        if ( File.Exists( dir + "data_" + i + ".tea" ) )
                        {
                            using StreamReader reader = new StreamReader( dir + "data_" + i + ".tea" );
                            saveFiles[i].secondsPlayed = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                            saveFiles[i].minutesPlayed = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                            saveFiles[i].hoursPlayed = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                            // These two lines hold gold and guild rank, which the summary does not
                            // show.
                            reader.ReadLine( );
                            reader.ReadLine( );
                            saveFiles[i].playerName = reader.ReadLine( );
                            saveFiles[i].level = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                            reader.Close( );

                            container.Dispose( );
                        }
                    }
                    catch
                    {
                        saveFiles[i].hoursPlayed = 0;
                        saveFiles[i].minutesPlayed = 0;
                        saveFiles[i].secondsPlayed = 0;
                        saveFiles[i].playerName = "";
                        saveFiles[i].level = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the slot's full state to data_&lt;slot&gt;.tea, one value per line in the order
        /// LoadGame expects. It then snapshots the current per-map NPC data into the slot's folder.
        /// The StreamWriter overwrites any earlier file for that slot.
        /// </summary>
        public void SaveGame( int slot, Map map, Player player, List<Item> items, List<Weapon> weapons, List<Magick> magicks, List<Quest> quests, List<Location> locations, Menu menu, ref StorageContainer container, StorageDeviceManager deviceManager, Sound sound, int[] eventHandles )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string dir = Path.Combine( container.Path, "SavedGames/" );
                Directory.CreateDirectory( dir );
                using StreamWriter writer = new StreamWriter( dir + "data_" + slot + ".tea" );
                writer.WriteLine( menu.secondsPlayed );
                writer.WriteLine( menu.minutesPlayed );
                writer.WriteLine( menu.hoursPlayed );            
                writer.WriteLine( menu.gold );
                writer.WriteLine( menu.guildRank ); 
                writer.WriteLine( player.name );
                // The level is written for the slot summary only; LoadGame skips it and rebuilds
                // the level from xp.
                writer.WriteLine( player.level );
                writer.WriteLine( player.xp );
                writer.WriteLine( player.maxItems );
                writer.WriteLine( player.maxMagicks );
                writer.WriteLine( player.power );

                // Each list below becomes one line of '#'-separated values with the trailing '#'
                // removed. For example, counts 3, 0 and 5 give "3#0#5", and an empty list gives an
                // empty line.
                String line = "";
                // Counts are written by position only, so the items list passed to LoadGame must
                // be in the same order for each count to land on the right item.
                foreach ( Item item in items )
                {
                    line += item.count + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
                
                line = "";
                foreach ( Magick magick in magicks )
                {
                    line = line + magick.name + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
               
                line = "";
                foreach ( Quest quest in quests )
                {
                    line = line + quest.name + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
                
                line = "";
                // Done flags form a second line parallel to the quest names, and LoadGame matches
                // the two by index.
                foreach ( Quest quest in quests )
                {
                    line = line + quest.isDone + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );

                line = "";
                foreach ( Location location in locations )
                {
                    line = line + location.world_name + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
                
                line = "";
                foreach ( Weapon weapon in weapons )
                {
                    line = line + weapon.name + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
                
                line = "";
                foreach ( Item item in player.items )
                {
                    line = line + item.name + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
               
                line = "";
                foreach ( Magick magick in player.magicks )
                {
                    line = line + magick.name + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
                
                // Only the first two equipped weapons are saved.
                writer.WriteLine( player.weapons[0].name );
                writer.WriteLine( player.weapons[1].name );
                
                writer.WriteLine( map.name );
                writer.WriteLine( map.hasEncounters );
                // Scene positions of the current map's NPCs, in map.npcs order.
                line = "";
                foreach ( Npc npc in map.npcs )
                {
                    line = line + npc.scenePlace + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );

                writer.WriteLine( sound.bgm.Name );
                // If reading the background sound name throws, an empty line is written instead so
                // every following line keeps its position.
                try
                {
                    writer.WriteLine( sound.bgs.Name );
                }
                catch
                {
                    writer.WriteLine( "" );
                }
                writer.WriteLine( player.pos.X );
                writer.WriteLine( player.pos.Y );
                // The screen rectangle is written as X, Y, Width, Height, which is the argument
                // order of the Rectangle constructor used on load.
                writer.WriteLine( Main.screenSize.X );
                writer.WriteLine( Main.screenSize.Y );
                writer.WriteLine( Main.screenSize.Width );
                writer.WriteLine( Main.screenSize.Height );

                line = "";
                foreach ( int handle in eventHandles )
                {
                    line += handle + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );

                writer.WriteLine( Main.currentDifficulty );


                writer.Close( );

                container.Dispose( );
            }

            // This runs after the using block, so the container used for the data file is disposed
            // before the map data is copied.
            PermSaveMapNpcData( slot, ref container, deviceManager );
        }

        /// <summary>
        /// Restores a slot written by SaveGame, reading every line in the same order; a missing
        /// file or a malformed number throws out of the method. Lists passed by ref are replaced
        /// with new ones, while items and map are updated in place. It ends by replacing the
        /// Current map data folder with the slot's copy.
        /// </summary>
        public void LoadGame( int slot, Map map, ref Player player, List<Item> items, ref List<Weapon> weapons, ref List<Magick> magicks, ref List<Quest> quests, ref List<Location> locations, Menu menu, ref StorageContainer container, StorageDeviceManager deviceManager, Sound sound, ref int[] eventHandles )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string dir = Path.Combine( container.Path, "SavedGames/" );
                Directory.CreateDirectory( dir );
                using StreamReader reader = new StreamReader( dir + "data_" + slot + ".tea" );
                menu.secondsPlayed = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                menu.minutesPlayed = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                menu.hoursPlayed = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                menu.gold = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                menu.guildRank = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                // A new Player replaces the caller's through ref, so any earlier reference to the
                // old player does not see the loaded values.
                player = new Player( );
                player.name = reader.ReadLine( );
                // The saved level is skipped; it is rebuilt below from xp.
                reader.ReadLine( );
                player.xp = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                player.maxItems = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                player.maxMagicks = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                player.power = int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );

                String[] split = reader.ReadLine( ).Split( '#' );
                // Counts are applied by index into the existing items list, so that list must hold
                // at least as many items as were saved.
                for ( int i = 0; i < split.Length; ++i )
                {
                    items[i].count = int.Parse( split[i], CultureInfo.InvariantCulture );
                }
                magicks = new List<Magick>( );
                split = reader.ReadLine( ).Split( '#' );
                for ( int i = 0; i < split.Length; ++i )
                {
                    // Empty tokens are skipped, so an empty saved line yields an empty list.
                    if ( split[i] != "" && split[i] != null )
                    {
                        magicks.Add( new Magick( split[i] ) );
                    }
                }
                // LevelUp is called until xp no longer exceeds neededXp. This runs after magicks
                // is rebuilt, and LevelUp receives that list by ref.
                while ( player.xp > player.neededXp )
                    player.LevelUp( map, ref magicks );
               
                quests = new List<Quest>( );
                split = reader.ReadLine( ).Split( '#' );
                for ( int i = 0; i < split.Length; ++i )
                {
                    if ( split[i] != "" && split[i] != null )
                    {
                        quests.Add( new Quest( split[i] ) );
                    }
                }
                // Done flags are applied by index to the quests just built, which relies on the
                // names line and the flags line having the same number of entries.
                split = reader.ReadLine( ).Split( '#' );
                for ( int i = 0; i < split.Length; ++i )
                {
                    if ( split[i] != "" && split[i] != null )
                    {
                        quests[i].isDone = bool.Parse( split[i] );
                    }
                }

                locations = new List<Location>( );
                split = reader.ReadLine( ).Split( '#' );
                for ( int i = 0; i < split.Length; ++i )
                {
                    if ( split[i] != "" && split[i] != null )
                    {
                        locations.Add( new Location( split[i] ) );
                    }
                }
                weapons = new List<Weapon>( );
                split = reader.ReadLine( ).Split( '#' );
                // Unlike the lists above, every token is passed to the Weapon constructor with no
                // empty check.
                for ( int i = 0; i < split.Length; ++i )
                {
                    weapons.Add( new Weapon( split[i] ) );
                }
                player.items = new List<Item>( );
                split = reader.ReadLine( ).Split( '#' );
                // The player's items are the objects from the shared items list whose names match,
                // so they carry the counts set above. A name listed twice adds the same object
                // twice, and a name with no match adds nothing.
                for ( int i = 0; i < split.Length; ++i )
                {
                    foreach ( Item item in items )
                    {
                        if ( item.name == split[i] )
                        {
                            player.items.Add( item );
                        }
                    }
                }
                player.magicks = new List<Magick>( );
                split = reader.ReadLine( ).Split( '#' );
                // Names are matched against the magicks list rebuilt above, so the player's spells
                // are the same objects as in that list.
                for ( int i = 0; i < split.Length; ++i )
                {
                    foreach ( Magick magick in magicks )
                    {
                        if ( magick.name == split[i] )
                        {
                            player.magicks.Add( magick );
                        }
                    }
                }
                player.weapons[0] = new Weapon( reader.ReadLine( ) );
                player.weapons[1] = new Weapon( reader.ReadLine( ) );
                // Each buffed stat is the base max times the sum of 1, the first weapon's change
                // and half the second weapon's change; the division applies only to the second
                // weapon's term. Current hp, mp and sp are then set to full.
                player.buffedHp = ( int )( player.maxHp * ( 1f + player.weapons[0].changeHp + player.weapons[1].changeHp / 2 ) );
                player.hp = player.buffedHp;
                player.buffedMp = ( int )( player.maxMp * ( 1f + player.weapons[0].changeMp + player.weapons[1].changeMp / 2 ) );
                player.mp = player.buffedMp;
                player.buffedSp = ( int )( player.maxSp * ( 1f + player.weapons[0].changeSp + player.weapons[1].changeSp / 2 ) );
                player.sp = player.buffedSp;
                map.name = reader.ReadLine( );
                map.hasEncounters = bool.Parse( reader.ReadLine( ) );
                // Kept in the field for later use; NPC scene places on the map are not set here.
                npcSceneData = reader.ReadLine().Split('#');
                sound.PlayMusic( reader.ReadLine( ) );
                // ReadLine consumes the background sound line before PlayBGSound runs, so a
                // failure there still leaves later lines aligned.
                try
                {
                    sound.PlayBGSound( reader.ReadLine( ) );
                }
                catch
                {
                }
                player.pos.X = float.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                player.pos.Y = float.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture );
                Main.screenSize = new Rectangle( int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture ), int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture ), int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture ), int.Parse( reader.ReadLine( ), CultureInfo.InvariantCulture ) );

                // Event handles are rebuilt with exactly as many entries as were saved.
                split = reader.ReadLine( ).Split( '#' );
                eventHandles = new int[split.Length];
                for ( int i = 0; i < split.Length; ++i )
                {
                    eventHandles[i] = int.Parse( split[i], CultureInfo.InvariantCulture );
                }

                // Difficulty is stored as the enum's name. A value matching none of the three
                // names leaves the current difficulty and multiplier unchanged.
                String difficulty = reader.ReadLine();
                if ( difficulty == "Easy" )
                {
                    Main.currentDifficulty = Main.Difficulty.Easy;
                    Main.difficulty = 0.75f;
                }
                if ( difficulty == "Normal" )
                {
                    Main.currentDifficulty = Main.Difficulty.Normal;
                    Main.difficulty = 1.0f;
                }
                if ( difficulty == "Hard" )
                {
                    Main.currentDifficulty = Main.Difficulty.Hard;
                    Main.difficulty = 1.25f;
                }

                reader.Close( );
                
                container.Dispose( );
            }
            PermLoadMapNpcData( slot, ref container, deviceManager );
        }

        /// <summary>
        /// Writes the current map's NPC scene positions to MapData/Current/&lt;map name&gt;.tea as
        /// one '#'-joined line, replacing any earlier data for that map.
        /// </summary>
        public void SaveMapNpcData( Map map, ref StorageContainer container, StorageDeviceManager deviceManager )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string dir = Path.Combine( container.Path, "SavedGames/MapData/Current/" );
                Directory.CreateDirectory( dir );
                using StreamWriter writer = new StreamWriter( dir + map.name + ".tea" );
                String line = "";
                foreach ( Npc npc in map.npcs )
                {
                    line = line + npc.scenePlace + "#";
                }
                if ( line.Length > 0 )
                    line = line.Substring( 0, line.Length - 1 );
                writer.WriteLine( line );
                writer.Close();
                container.Dispose();
            }
        }

        /// <summary>
        /// Reads MapData/Current/&lt;map name&gt;.tea and assigns scene positions to map.npcs by
        /// position. Entries that fail to parse keep their current value because each exception is
        /// swallowed, and so do NPCs beyond the saved count. A missing file throws from the
        /// StreamReader.
        /// </summary>
        public void LoadMapNpcData( Map map, ref StorageContainer container, StorageDeviceManager deviceManager )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string dir = Path.Combine( container.Path, "SavedGames/MapData/Current/" );
                Directory.CreateDirectory( dir );
                using StreamReader reader = new StreamReader( dir + map.name + ".tea" );
                String[] split = reader.ReadLine().Split('#');
                int count = 0;
                foreach (Npc npc in map.npcs)
                {
                    try
                    {
                        npc.scenePlace = int.Parse(split[count], CultureInfo.InvariantCulture);
                    }
                    catch { }
                    // The counter advances even when parsing fails, so later NPCs still line up
                    // with their tokens.
                    ++count;
                }
                reader.Close();
                container.Dispose();
            }
        }

        /// <summary>
        /// Deletes the whole Current map data folder, removing all in-progress per-map NPC data.
        /// </summary>
        public void ClearNpcData( StorageDeviceManager deviceManager, ref StorageContainer container )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string dir = Path.Combine( container.Path, "SavedGames/MapData/Current/" );
                if ( Directory.Exists( dir ) )
                {
                    Directory.Delete( dir, true );
                }
                container.Dispose( );
            }
        }

        /// <summary>
        /// Replaces the slot's Maps_&lt;slot&gt; folder with a copy of every file in Current. The
        /// slot folder is deleted first, so maps absent from Current do not survive from an older
        /// save.
        /// </summary>
        public void PermSaveMapNpcData( int slot, ref StorageContainer container, StorageDeviceManager deviceManager )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string slotDir = Path.Combine( container.Path, "SavedGames/MapData/Maps_" + slot + "/" );
                string currentDir = Path.Combine( container.Path, "SavedGames/MapData/Current/" );
                if ( Directory.Exists( slotDir ) )
                {
                    Directory.Delete( slotDir, true );
                }
                Directory.CreateDirectory( slotDir );
                String[] listOfFiles = Directory.GetFiles( currentDir );
                foreach ( String file in listOfFiles )
                {
                    // The file name is taken as the text after the last '/' and is appended to the
                    // slot folder path.
                    File.Copy( file, slotDir + file.Substring( file.LastIndexOf( '/' ) + 1 ) );
                }
                container.Dispose( );
            }
        }

        /// <summary>
        /// Works as the reverse of PermSaveMapNpcData: Current is wiped and refilled from
        /// Maps_&lt;slot&gt;, so in-progress NPC data is replaced whenever a slot is loaded.
        /// </summary>
        public void PermLoadMapNpcData( int slot, ref StorageContainer container, StorageDeviceManager deviceManager )
        {
            using ( container = deviceManager.Device.OpenContainer( Main.storagePath ) )
            {
                string slotDir = Path.Combine( container.Path, "SavedGames/MapData/Maps_" + slot + "/" );
                string currentDir = Path.Combine( container.Path, "SavedGames/MapData/Current/" );
                if ( Directory.Exists( currentDir ) )
                {
                    Directory.Delete( currentDir, true );
                }
                Directory.CreateDirectory( currentDir );
                String[] listOfFiles = Directory.GetFiles( slotDir );
                foreach ( String file in listOfFiles )
                {
                    File.Copy( file, currentDir + file.Substring( file.LastIndexOf( '/' ) + 1 ) );
                }
                container.Dispose( );
            }
        }

    }

    /// <summary>
    /// Summary of one save slot, filled by LoadSaveFiles.
    /// </summary>
    public class SaveFile
    {
        public string playerName;
        public int level;
        public int hoursPlayed;
        public int minutesPlayed;
        public int secondsPlayed;

        public SaveFile( )
        {
        }

        public void Draw( SpriteBatch batch )
        {
        }
    }
}
