/*
 * Reads one level's text file section by section and turns it into a tile map, tile-bound objects,
 * AI entries, art objects and fruit, then scatters extra decoration over empty tiles. openLevel
 * opens the stream and resets the shared state. getMap, getArtObjects and getFruit each consume
 * the next section of the same reader, so they must run in that file order. getArtObjects also
 * relies on the ai array, end and mapsize that getMap leaves behind. initStuff must supply the
 * object loader before getWorld, getArtObjects or Grow use it. Each tile object lives in
 * tileobjects, with its tile coordinates at the same index in tilekey, which findTileObject and
 * nearestObject read later.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
 
namespace Labyrinth
{
	/// <summary>
	/// Holds the state read so far from one opened level file; the get methods hand parts of it
	/// back to the caller.
	/// </summary>
	class LevelLoader
    {
        /// <summary>
        /// Opened by openLevel and only read forward; each section reader assumes the previous one
        /// stopped at the start of its own section.
        /// </summary>
        StreamReader sreader;
        /// <summary>
        /// leveltoload picks the World subclass. mapsize is the side length of the square map in
        /// tiles. numtileobjects counts the filled slots of tileobjects and tilekey. numai is the
        /// AI count read in getMap.
        /// </summary>
        int leveltoload, mapsize, numtileobjects, numai;
        /// <summary>
        /// World position of the player start: the centre of the tile whose id is 64 to 67. It
        /// stays the zero vector if the map has no such tile.
        /// </summary>
        Vector3 start;
        /// <summary>
        /// Facing angle in radians paired with start, one of 0, π/2, π or 3π/2.
        /// </summary>
        float face;
        /// <summary>
        /// Tile coordinates, not world units, of the ending tile (id 29), or (-1,-1) when none was
        /// read; getArtObjects uses it to place the exit.
        /// </summary>
        Vector2 end;

        /// <summary>
        /// One entry per AI record in the file, filled by getMap and shared by reference through
        /// getAI.
        /// </summary>
        AI[] ai;
        /// <summary>
        /// Objects that belong to a map tile, created by buildObjects; only the first
        /// numtileobjects slots are set, and the rest stay null.
        /// </summary>
        Object[] tileobjects;
        /// <summary>
        /// tilekey[i] holds the tile coordinates of tileobjects[i]; identifier and child records
        /// use this to find their object.
        /// </summary>
        Vector2[] tilekey;
        Fruit[] myfruit;

        /// <summary>
        /// content and soundmanager are passed on to the World built in getWorld and to every tile
        /// object.
        /// </summary>
        ContentManager content;
        ObjectLoader objectloader;
        SoundManager soundmanager;
        Free free;

        /// <summary>
        /// Prepares a fresh read: opens the level asset through TitleContainer, skips its first
        /// line, resets the tile-object arrays to 64 empty slots and marks end as unset. It must
        /// run before getMap, since every later section is read from sreader.
        /// </summary>
        public void openLevel(int ltl, string ladr, ContentManager cont, ref Free fre, ref SoundManager sm)
        {
            sreader = new StreamReader(TitleContainer.OpenStream(ladr));
            sreader.ReadLine(); //file not selector tag
            leveltoload = ltl;
            content = cont;
            soundmanager = sm;
            // The fixed size of 64 bounds how many tile objects one map can register.
            tileobjects = new Object[64];
            tilekey = new Vector2[64];

            numtileobjects = 0;
            free = fre;
            end = new Vector2(-1, -1); //this means no ending has been set

        }
        //lame way to do this
        public void initStuff(ObjectLoader ol, ContentManager cm)
        {
            // getWorld, getArtObjects and Grow use objectloader, so this must run before them; the
            // content given here replaces the manager passed to openLevel.
            objectloader = ol;
            content = cm;
        }

        public void closeLevel()
        {
            // Releases the stream; call it after the last section, read by getFruit, has been
            // consumed.
            sreader.Close();
        }

        /// <summary>
        /// Copies start into st and returns face; both keep their defaults unless getMap met a
        /// start tile.
        /// </summary>
        public float getStart(ref Vector3 st) { st = start; return face; }
        public Vector2 getEnd() { return end; }




        /// <summary>
        /// Builds the World for leveltoload: levels 1 to 10 get their own subclass, and any other
        /// number gets the base World. The object loader is handed over before LoadContent, so the
        /// world already has it while it loads.
        /// </summary>
        public void getWorld(ref World world, ref GraphicsDeviceManager gdm, int diff)
        {

            switch (leveltoload)
            {
                case 1: world = new WorldOne(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 2: world = new WorldTwo(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 3: world = new WorldThree(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 4: world = new WorldFour(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 5: world = new WorldFive(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 6: world = new WorldSix(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 7: world = new WorldSeven(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 8: world = new WorldEight(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 9: world = new WorldNine(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                case 10: world = new WorldTen(ref content, ref gdm, diff, ref free, ref soundmanager); break;
                default: world = new World(ref content, ref gdm, diff, ref free, ref soundmanager); break;
            }
            world.getOL(ref objectloader);
            world.LoadContent();

        }



        /// <summary>
        /// Turns one tile id into the object that sits on that tile, at ten world units per tile.
        /// For tile (3,2) with id 15, the gate is placed at (35,0,25) and its collision rectangle
        /// is created with (34, 20, 2, 10), a thin band through the tile centre. Ids with no case
        /// do nothing. Ids 64 to 67 only set the start and create no object.
        /// </summary>
        private void buildObjects(int id, int x, int y)//for those objects that start with the tile
        {
            // Only cases that fill tileobjects[numtileobjects] set this; the block at the end then
            // registers that slot.
            bool createnew = false;
            
            switch (id)
            {
                
                // Gate at angle 0 with a band 2 wide and 10 deep. Ids 16 and 18 below are the same
                // gate turned 3π/2, with the width and depth arguments swapped.
                case 15:
                case 17:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), 0, (int)ObjectType.GATE);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/gateObject");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 4, y * 10, 2, 10);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;
                
                case 16:
                case 18:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), (float)Math.PI / 2.0f * 3, (int)ObjectType.GATE);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/gateObject");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10 + 4, 10, 2);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                // Fruit locks 19 to 22 sit just inside the west, north, east and south tile edge,
                // in that order. Each is turned by a different quarter angle and gets a 1 by 1
                // collision rectangle at that edge.
                case 19:
                    
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 1, 0, y * 10 + 5), 0, (int)ObjectType.FRUIT_LOCK);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruitLock");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10 + 4.5f, 1, 1);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;
                
                case 20:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 1), (float)Math.PI/2.0f*3, (int)ObjectType.FRUIT_LOCK);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruitLock");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 4.5f, y * 10, 1, 1);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;
                
                case 21:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 10, 0, y * 10 + 5), (float)Math.PI, (int)ObjectType.FRUIT_LOCK);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruitLock");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 9, y * 10 + 4.5f, 1, 1);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;
                
                case 22:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 10), (float)Math.PI / 2.0f, (int)ObjectType.FRUIT_LOCK);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruitLock");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 4.5f, y * 10 + 9, 1, 1);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;
                
                // Same placement as the gates but with a collision band 3 units thick; id 24 is
                // the form turned π/2. The type is the number 13 rather than an ObjectType name.
                case 23:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), 0, 13);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/hedge_hole");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 3.5f, y * 10, 3, 10);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;
                
                case 24:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), (float)Math.PI / 2.0f, 13);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/hedge_hole");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10 + 3.5f, 10, 3);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                // No model is loaded for these ids here; findTileIndex maps the same ids to
                // bridge, dry bridge and waterway tile models.
                case 25:
                case 26:
                case 27:
                case 28:
                case 34:
                case 35:
                    //center s.t. everything can angle from it easily
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10, -1, y * 10), 0, 9);
                    createnew = true;
                    break;

                //this is the raven that signals the end of the level
                case 29:
                    // Stores tile coordinates, not world coordinates; getArtObjects converts them
                    // when it places the exit.
                    end = new Vector2(x, y);
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), 0, 6);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/raven");
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                // Thorns get a model but are not animated and get no idle start; id 51 is the same
                // object turned π/2.
                case 50:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5,0, y * 10 + 5), 0, 1);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/thornsLR");
                    createnew = true;
                    break;

                case 51:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), (float)Math.PI / 2.0f, 1);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/thornsLR");
                    createnew = true;
                    break;

                // Start markers 64 to 67 share the same centre position and differ only in facing:
                // π/2, 0, 3π/2 and π.
                case 64:
                    start = new Vector3(x * 10 + 5, 0, y * 10 + 5);
                    face = (float)Math.PI / 2.0f;
                    break;
                case 65:
                    start = new Vector3(x * 10 + 5, 0, y * 10 + 5);
                    face = 0;
                    break;
                case 66:
                    start = new Vector3(x * 10 + 5, 0, y * 10 + 5);
                    face = (float)Math.PI / 2.0f * 3;
                    break;
                case 67:
                    start = new Vector3(x * 10 + 5, 0, y * 10 + 5);
                    face = (float)Math.PI;
                    break;
                // Traps 68 and 69 differ only in angle, π/2 versus 0.
                case 68:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), (float)Math.PI / 2, 4);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/trap");
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    tileobjects[numtileobjects].SetSoundManager(ref soundmanager);
                    break;

                case 69:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), 0, 4);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/trap");
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    tileobjects[numtileobjects].SetSoundManager(ref soundmanager);
                    break;
               
                // Fruit trees 70 to 73 stand on the east, north, west and south tile edge. Each
                // gets a collision band 2 units thick that straddles that edge; for 71 and 72 the
                // band starts one unit before the tile.
                case 70:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10+10, 0, y * 10+5), (float)Math.PI, (int)ObjectType.FRUIT_TREE);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruittree");
                    tileobjects[numtileobjects].createCollisionRect(x * 10+9, y * 10, 2, 10);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                case 71:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10), (float)Math.PI / 2.0f * 3, (int)ObjectType.FRUIT_TREE);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruittree");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10 - 1, 10, 2);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                case 72:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10, 0, y * 10 + 5), 0, (int)ObjectType.FRUIT_TREE);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruittree");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 - 1, y * 10, 2, 10);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                case 73:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 10), (float)Math.PI / 2, (int)ObjectType.FRUIT_TREE);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/fruittree");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10 + 9, 10, 2);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                // The giant bud covers the whole tile with a 10 by 10 collision rectangle.
                case 74:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), 0, (int)ObjectType.GIANT_BUD);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/giant_bud");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10, 10, 10);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                // Wall blossoms 75 to 78 sit on the west, north, east and south edge. East and
                // south use 9.9 rather than 10, which keeps the object just inside the tile.
                case 75:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10, 0, y * 10 + 5),0 , (int)ObjectType.WALL_BLOSSOM);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/wall_blossom");
                    tileobjects[numtileobjects].createCollisionRect(x * 10, y * 10 + 4.5f, 2, 1);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                case 76:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10), (float)Math.PI / 2 * 3, (int)ObjectType.WALL_BLOSSOM);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/wall_blossom");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 4.5f, y * 10, 1, 2);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                case 77:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 9.9f, 0, y * 10 + 5), (float)Math.PI, (int)ObjectType.WALL_BLOSSOM);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/wall_blossom");
                    tileobjects[numtileobjects].createCollisionRect(x * 10+8, y * 10+4.5f, 2, 1);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                case 78:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 9.9f), (float)Math.PI / 2, (int)ObjectType.WALL_BLOSSOM);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/wall_blossom");
                    tileobjects[numtileobjects].createCollisionRect(x * 10 + 4.5f, y * 10 + 8, 1, 2);
                    tileobjects[numtileobjects].animate = true;
                    tileobjects[numtileobjects].startIdle();
                    createnew = true;
                    break;

                // Checkpoint with the numeric type 1101 and no collision rectangle.
                case 83:
                    tileobjects[numtileobjects] = new Object(new Vector3(x * 10 + 5, 0, y * 10 + 5), 0, 1101);
                    tileobjects[numtileobjects].model = content.Load<Model>("models/objects/1100/checkpoint");
                    createnew = true;
                    break;
            }
            // Records the tile at the same index as its object, then advances the count;
            // findTileObject depends on this pairing.
            if (createnew)
            {
                tilekey[numtileobjects] = new Vector2(x, y);
                tileobjects[numtileobjects].SetSoundManager(ref soundmanager);
                numtileobjects++;
            }
        }

        /// <summary>
        /// Linear search of the registered tile keys. It stops at the first match and returns its
        /// index, or -1 when no object was built on that tile.
        /// </summary>
        private int findTileObject(int x, int y)
        {
            int result = -1;
            for (int i = 0; i < numtileobjects && result==-1; i++)
            {
                if(tilekey[i].X == x && tilekey[i].Y == y)
                    result = i;
            }
            return result;
        }

        /// <summary>
        /// Maps a tile id to its slot in getMap's tilemodels array. Any id not listed, including 0,
        /// object ids and start markers, gets slot 0, the clear tile. For example, id 7 gives 3,
        /// the endTR model.
        /// </summary>
        private int findTileIndex(int id)
        {
            int i = 0;

            switch (id)
            {
                

                //hedge
                case 1: i = 1; break;

                 //hedge corners
                case 2: case 3: case 4:case 5: i = 2; break;
                case 6: case 7: case 8: case 9: i = 3; break;

                //hedge lanes
                case 10: case 11: i = 4; break;
                case 12: case 13: i = 5; break;
                
                //other hedge
                case 14: i = 6; break;

                //thorns is variable

                //bridges and drybed
                case 25: case 26: i = 7; break;
                case 27: case 28: i = 8; break;

                //checkpoint and taken care of by index
                //end...

                //waterway
                case 30:case 31:case 32:case 33: i=9; break;

                case 34:case 35: i=10; break;
            }

            return i;
        }

        //loads static and creates dynamic object models
        public int getMap(ref Tile[][] map)
        {
            //the files storing it all
            int i;
            // getMap reads the map section in order: the size, one tile id per line, identifier
            // and child records up to X, then the AI records. Afterwards it clears the tile ids
            // and returns the size.
            string line;
            Vector2 spot;
            // The slot order must match the numbers findTileIndex returns.
            Model[] tilemodels = new Model[11];
            tilemodels[0] = content.Load<Model>("models/tiles/clear");
            tilemodels[1] = content.Load<Model>("models/tiles/top");
            tilemodels[2] = content.Load<Model>("models/tiles/endR");
            tilemodels[3] = content.Load<Model>("models/tiles/endTR");
            tilemodels[4] = content.Load<Model>("models/tiles/hedgeLR");
            tilemodels[5] = content.Load<Model>("models/tiles/hedge_peekLR");
            tilemodels[6] = content.Load<Model>("models/tiles/hedge");
            tilemodels[7] = content.Load<Model>("models/tiles/bridgeLR");
            tilemodels[8] = content.Load<Model>("models/tiles/drybridgeLR");
            tilemodels[9] = content.Load<Model>("models/tiles/hedge_wallR");
            tilemodels[10] = content.Load<Model>("models/tiles/waterwayLR");

            //start rrreading stuff from files
            mapsize = int.Parse(sreader.ReadLine());
            // Tile ids are listed column by column. For mapsize 3 the lines are (0,0), (0,1),
            // (0,2), (1,0) and so on, so map is indexed [x][y].
            map = new Tile[mapsize][];
            for (int x = 0; x < mapsize; x++)
            {
                map[x] = new Tile[mapsize];
                for (int y = 0; y < mapsize; y++)
                {
                    i = int.Parse(sreader.ReadLine());
                    // buildObjects sees the raw id before the Tile is made, so tile objects are
                    // registered in the same x-major order.
                    buildObjects(i, x, y);
                    map[x][y] = new Tile(i,ref tilemodels[findTileIndex(i)]);
                }
            }
            
            line = sreader.ReadLine();//skip thornchain tag
            line = sreader.ReadLine(); //cuz of file structure
            //store time-based objects
            while (line != "X")
            {
                if (line == "I")//ID of an object
                {
                    spot = new Vector2(int.Parse(sreader.ReadLine()), int.Parse(sreader.ReadLine()));
                    tileobjects[findTileObject((int)spot.X, (int)spot.Y)].identifier = sreader.ReadLine();

                }
                else if (line =="C")//child of an object
                {
                    spot = new Vector2(int.Parse(sreader.ReadLine()), int.Parse(sreader.ReadLine()));
                    i = findTileObject((int)spot.X, (int)spot.Y);//parent

                    tileobjects[i].child = findTileObject(int.Parse(sreader.ReadLine()), int.Parse(sreader.ReadLine()));
                
                }
                line = sreader.ReadLine();
            }

            //time based objects
            numai = int.Parse(sreader.ReadLine());
            ai = new AI[numai];
            float ang = 0;
            for (int x = 0; x < numai; x++)
            {
                spot = new Vector2(int.Parse(sreader.ReadLine()), int.Parse(sreader.ReadLine()));
                int aid = int.Parse(sreader.ReadLine());
                int mks = int.Parse(sreader.ReadLine());
                ai[x] = new AI(aid, mks, spot);
                // The AI's tile id chooses its object type and angle, and the tile id is then set
                // to 0 so the map shows clear land there. The id is already held in i, so zeroing
                // it first is harmless.
                i = map[(int)spot.X][(int)spot.Y].id;

                map[(int)spot.X][(int)spot.Y].id = 0;

                //needs to load with the right angle, and then have its tile replaced with clear land
                switch (i)
                {
                    // Ids 52 to 63 map to gate, fruit lock and fruit tree, and 79 to 82 to
                    // continuous bud, each at π/2, 0, 3π/2 or π. For example, id 54 loads a gate
                    // at 3π/2. Unlisted ids keep the raw tile id in i, and ang keeps the previous
                    // AI's value (0 for the first).
                    case 52: i = (int)ObjectType.GATE; ang = (float)Math.PI / 2; break;
                    case 53: i = (int)ObjectType.GATE; ang = (float)Math.PI * 0; break;
                    case 54: i = (int)ObjectType.GATE; ang = (float)Math.PI / 2 * 3; break;
                    case 55: i = (int)ObjectType.GATE; ang = (float)Math.PI; break;
                    case 56: i = (int)ObjectType.FRUIT_LOCK; ang = (float)Math.PI / 2; break;
                    case 57: i = (int)ObjectType.FRUIT_LOCK; ang = (float)Math.PI * 0; break;
                    case 58: i = (int)ObjectType.FRUIT_LOCK; ang = (float)Math.PI / 2 * 3; break;
                    case 59: i = (int)ObjectType.FRUIT_LOCK; ang = (float)Math.PI; break;
                    case 60: i = (int)ObjectType.FRUIT_TREE; ang = (float)Math.PI / 2; break;
                    case 61: i = (int)ObjectType.FRUIT_TREE; ang = (float)Math.PI * 0; break;
                    case 62: i = (int)ObjectType.FRUIT_TREE; ang = (float)Math.PI / 2 * 3; break;
                    case 63: i = (int)ObjectType.FRUIT_TREE; ang = (float)Math.PI; break;

                    //angled objects
                    case 79: i = (int)ObjectType.CONTINUOUS_BUD; ang = (float)Math.PI / 2; break;
                    case 80: i = (int)ObjectType.CONTINUOUS_BUD; ang = (float)Math.PI * 0; break;
                    case 81: i = (int)ObjectType.CONTINUOUS_BUD; ang = (float)Math.PI / 2 * 3; break;
                    case 82: i = (int)ObjectType.CONTINUOUS_BUD; ang = (float)Math.PI; break;
                }

                ai[x].loadAI(i, ref content, ang);
            }

            sreader.ReadLine(); //cuz of file structure

            // Runs after the AI pass has read and zeroed the ids it needs; map.Length serves both
            // loops because the map is square.
            for(int z = 0; z < map.Length; z++) 
		        for(int q = 0; q < map.Length; q++) 
		        	map[z][q].clearID();

            //size is useful to building
            return mapsize;
        }

        /// <summary>
        /// Returns a trimmed array holding only the registered tile objects; its elements are the
        /// same instances as in tileobjects.
        /// </summary>
        public int getTileObjects(ref Object[] tos)
        {
            Object[] nto = new Object[numtileobjects];

            for (int i = 0; i < numtileobjects; i++)
                nto[i] = tileobjects[i];

            tos = nto;

            return numtileobjects;
        }

        /// <summary>
        /// Hands back the internal ai array itself, not a copy, so changes made by the caller are
        /// also seen by getArtObjects.
        /// </summary>
        public int getAI(ref AI[] aifill)
        {
            aifill = ai;
            return numai;
        }

        //unique per level stuff!
        private string getObjectName(int id)//gets the filename of the custom objects
        {
            // Ids outside 1 to 11 leave s empty.
            string s = "";

            switch (id)
            {
                case 1: s = "models/objects/thorns"; break;
                case 2: s = "models/objects/fruitLock"; break;
                case 3: s = "models/objects/gateObject"; break;
                case 4: s = "models/objects/trapLR"; break;
                case 5: s = "models/objects/fruittree"; break;
                case 6: s = "models/objects/raven"; break;
                case 7: s = "models/objects/giantbud"; break;
                case 8: s = "models/objects/pollenblossoms"; break;
                case 9: s = "models/objects/water"; break;
                case 10: s = "models/objects/buddingflowers"; break;
                case 11: s = "models/objects/page"; break;
            }

            return s;
        }
        /// <summary>
        /// Reads the art-object section and builds one array: the file objects, one AI starter per
        /// RANDOM AI, and the exit in the final slot. It needs getMap to have filled ai, end and
        /// mapsize.
        /// </summary>
        public int getArtObjects(ref Object[] artobjects)
        {
            int numstarters = 0; //need extra cuz we need an fventstarter for each ai
            foreach (AI a in ai)
            {
                if (a.aid == (int)AIDESC.RANDOM)
                    numstarters++;
            }

            int numobjects = int.Parse(sreader.ReadLine()); //number of artobjects
            // Layout is numobjects file objects, then one AI_STARTER per RANDOM ai, then the
            // ending in the very last slot. numstarters must match the number of RANDOM ai handled in
            // the loop below, or a slot stays null or the write overruns.
            artobjects = new Object[numobjects+numstarters+1]; //+1 is overhead de ending

            for (int x = 0; x < numobjects; x++)
            {
                artobjects[x] = new Object();
                // Each file object is five lines: id, x, z, angle and identifier. The floats are
                // parsed with the invariant culture, so a dot is the decimal separator whatever
                // the system locale.
                artobjects[x].id = int.Parse(sreader.ReadLine());
                artobjects[x].setPosition(new Vector3(float.Parse(sreader.ReadLine(), CultureInfo.InvariantCulture),0,float.Parse(sreader.ReadLine(), CultureInfo.InvariantCulture)));
                artobjects[x].angle = float.Parse(sreader.ReadLine(), CultureInfo.InvariantCulture);
                artobjects[x].identifier = sreader.ReadLine();

                // An angle of exactly 0, or within 0.1 of π, takes the plain load; any other angle
                // takes the rotated one. For example, 3.1 is 0.04 from π and loads plain, while
                // 1.5708 loads rotated.
                if (artobjects[x].angle == 0 || Math.Abs(artobjects[x].angle-(float)Math.PI) < 0.1f)
                    objectloader.loadObject(true,ref artobjects[x]);
                else
                    objectloader.loadObject(true,ref artobjects[x],true);

                artobjects[x].alive = true;
            }

            // Skips the line that closes the art-object section, so getFruit starts at its count.
            sreader.ReadLine();//for file structures sake



            //add in ai events as artobjects
            int next = numobjects;
            for (int x = 0; x < numai; x++)
            {
                if (ai[x].aid == (int)AIDESC.RANDOM)
                {
                    artobjects[next] = new Object(Vector3.Zero, 0, (int)ObjectType.AI_STARTER, false);
                    objectloader.loadObject(false, ref artobjects[next]);
                    artobjects[next].child = x;
                    next++;
                }
            }


            // The exit starts at the centre of the end tile and is then moved outside the map. If
            // Z is under 100 it goes past the far Z edge. Otherwise it goes past the near X edge
            // when it lies in the left half, and past the far X edge when it does not. With
            // mapsize 20 and end (3,15) it becomes (-10,0,155); with no end, (-1,-1) becomes
            // (-5,0,210).
            Vector3 exitposition = new Vector3(end.X*10+5, 0, end.Y*10+5);
            if (exitposition.Z < 100)
                exitposition.Z = mapsize*10+10;
            else if (exitposition.X < mapsize * 5)
                exitposition.X = -10;
            else
                exitposition.X = mapsize * 10 + 10;

            artobjects[artobjects.Length-1] = new Object(exitposition, 0, (int)ObjectType.ENDING);

            // end keeps -1 only when no id 29 tile was read, so the standalone ending type
            // replaces the plain one.
            if (end.X == -1)
                artobjects[artobjects.Length - 1].id = (int)ObjectType.ENDING_STANDALONE;
            objectloader.loadObject(false, ref artobjects[artobjects.Length - 1]);


            // Returns only the count read from the file, not the array length, which is larger by
            // the number of starters plus one.
            return numobjects;
        }


        /// <summary>
        /// Reads the fruit section: a count, then x, y and z per fruit, with y parsed as an
        /// integer. The same array is also kept in myfruit.
        /// </summary>
        public int getFruit(ref Fruit[] fruit)
        {
            Vector3 vect;
            int numfruit = int.Parse(sreader.ReadLine());
            fruit = new Fruit[numfruit];

            for (int x = 0; x < numfruit; x++)
            {
                vect = new Vector3(float.Parse(sreader.ReadLine(), CultureInfo.InvariantCulture), int.Parse(sreader.ReadLine()), float.Parse(sreader.ReadLine(), CultureInfo.InvariantCulture));
                fruit[x] = new Fruit(vect, 0);

            }


            myfruit = fruit;
           
            return numfruit;
        }

        /// <summary>
        /// True when (x, y) lies inside the square map; Grow checks it before each neighbour
        /// lookup.
        /// </summary>
        public bool validMapTile(int x, int y) { return (x >= 0 && y >= 0 && x < mapsize && y < mapsize); }

        #region growing stuff

        //returns the distance between two vectors
        private double distanceIgnoreY(ref Vector3 v1, ref Vector3 v2)
        {
            // Only X and Z count, so height is ignored: (0,5,0) to (3,0,4) gives 5.
            return Math.Sqrt((v1.X - v2.X) * (v1.X - v2.X) + (v1.Z - v2.Z) * (v1.Z - v2.Z));
        }

        //the nearest things that are worth growing around...because we don't want to block anything
        public double nearestObject(Vector3 source, ref Object[] artobjects, Fruit[] fruit)
        {
            // mapsize squared is the "nothing near" result; for mapsize 20 that is 400, well above
            // the 3 and 5 thresholds callers test. A point within 30 units of the start on both X
            // and Z returns 0 instead. That fails every caller's greater-than check and keeps
            // growth off the start area.
            double dist = mapsize * mapsize;
            double curdist = 0;

            //just dont set this next to the start, though
            if (Math.Abs(source.X - start.X) < 30 && Math.Abs(source.Z - start.Z) < 30)
                return 0;

            // Scans every non-null art object, every non-null slot of tileobjects and every fruit,
            // keeping the smallest XZ distance.
            for (int x = 0; x < artobjects.Length; x++)
            {
                if (artobjects[x] != null)
                {
                    curdist = distanceIgnoreY(ref source, ref artobjects[x].position);
                    if (curdist < dist)
                        dist = curdist;
                }
            }
            for (int x = 0; x < tileobjects.Length; x++)
            {
                if (tileobjects[x] != null)
                {
                    curdist = distanceIgnoreY(ref source, ref tileobjects[x].position);
                    if (curdist < dist)
                        dist = curdist;
                }
            }
            // Fruit entries are read without a null check, so every slot must be set.
            for (int x = 0; x < fruit.Length; x++)
            {
                curdist = distanceIgnoreY(ref source, ref fruit[x].position);
                if (curdist < dist)
                    dist = curdist;
            }

            return dist;

        }
        //this little guy literally adds grass
        public void Grow(ref Object[] artobjects, ref Tile[][] map, int curlevel, Fruit[] fruit)
        {
            // Grow adds up to 64 decorations around empty tiles, then a few randomly placed
            // falling objects, and appends them all to artobjects. A decoration against a wall
            // faces away from it. A wall at x-1 puts the object near x*10 facing 0; a wall at x+1
            // puts it near x*10+10 facing π.
            Random ran = new Random();
            float fx, z;
            // Tree and blossom chances grow with the level. For curlevel 10, r1 is 9/180 = 0.05,
            // r2 is 9/80 ≈ 0.11 and r3 is 10/128 ≈ 0.08. At level 1, r1 and r2 are 0, so no trees
            // grow.
            double r1 = (curlevel - 1) / 180d, r2 = (curlevel - 1) / 80d, r3 = curlevel / 128d;
            Object[] grown = new Object[64]; //doesnt need to be large...it just patches up holes

            int numwood = 0; //this is hte current numebr of added stuff
            int numwalls;
            // Both loop conditions stop once 64 objects exist, which also guarantees room for the
            // first neighbour block below; the later blocks check again.
            for (int x2 = 0; x2 < mapsize && numwood < grown.Length; x2++)
                for (int z2 = 0; z2 < mapsize && numwood < grown.Length; z2++)
                {
                    // Only tiles with id 0 grow anything.
                    if (map[x2][z2].id == 0) //if we're empty
                    {
                        numwalls = 0; //this little baddy counts the walls...since we want to keep aorund 2...

                        // Each wall neighbour tries one chain: fruit vine 1%, spikey fruit 0.8%,
                        // tall flower 0.5%, normal tree r1, pine r2. Every else-if draws a new
                        // number, so a later choice is tried only when all earlier draws failed.
                        // Flowers and trees also need nothing within 5 units.
                        if (validMapTile(x2 - 1, z2) && map[x2 - 1][z2].wall)
                        {
                            numwalls++;

                            if (ran.NextDouble() < .01)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+0.5f, 0, z2 * 10 + 5), 0, (int)ObjectType.FRUIT_VINE);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .008)
                            {
                                // Spikey fruit sits at height 0.5, one unit off centre along the
                                // wall.
                                grown[numwood] = new Object(new Vector3(x2 * 10, .5f, z2 * 10 + 4), 0, (int)ObjectType.FRUIT_SPIKEY);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .005 && nearestObject(new Vector3(x2*10, 0, z2*10+5), ref artobjects, fruit) > 5.0) 
                            {
                                //we need to check to ensure we're not placing these in important places though
                                grown[numwood] = new Object(new Vector3(x2*10, 0, z2*10+5), 0, (int)ObjectType.TALL_BUDDING_FLOWER);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r1 && nearestObject(new Vector3(x2 * 10, 0, z2 * 10 + 5), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10, 0, z2 * 10 + 5), 0, (int)ObjectType.TREE_NORMAL);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r2 && nearestObject(new Vector3(x2 * 10, 0, z2 * 10 + 5), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10, 0, z2 * 10 + 5), 0, (int)ObjectType.TREE_PINE);
                                numwood++;
                            }
 
                        }
                        // Same chain for a wall at x+1, with objects on the east edge turned π.
                        if (validMapTile(x2 + 1, z2) && map[x2 + 1][z2].wall && numwood < grown.Length)
                        {
                            numwalls++;

                            if (ran.NextDouble() < .01)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+9.5f, 0, z2 * 10 +5), (float)Math.PI, (int)ObjectType.FRUIT_VINE);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .008)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+10, .5f, z2 * 10 + 4), (float)Math.PI, (int)ObjectType.FRUIT_SPIKEY);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .005 && nearestObject(new Vector3(x2 * 10+10, 0, z2 * 10 + 5), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+10, 0, z2 * 10 + 5), (float)Math.PI, (int)ObjectType.TALL_BUDDING_FLOWER);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r1 && nearestObject(new Vector3(x2 * 10 + 10, 0, z2 * 10 + 5), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 +10, 0, z2 * 10 + 5), (float)Math.PI, (int)ObjectType.TREE_NORMAL);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r2 && nearestObject(new Vector3(x2 * 10 +10, 0, z2 * 10 + 5), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 + 10, 0, z2 * 10 + 5), (float)Math.PI, (int)ObjectType.TREE_PINE);
                                numwood++;
                            }
                        }
                        // Wall at z-1: objects on the north edge, turned 3π/2.
                        if (validMapTile(x2, z2 - 1) && map[x2][z2 - 1].wall && numwood < grown.Length)//ABSOLUTE MASS
                        {
                            numwalls++;

                            if (ran.NextDouble() < .01)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 +5, 0, z2 * 10 +.5f), (float)Math.PI / 2.0f * 3, (int)ObjectType.FRUIT_VINE);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .008)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+4, .5f, z2 * 10), (float)Math.PI / 2.0f * 3, (int)ObjectType.FRUIT_SPIKEY);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .005 && nearestObject(new Vector3(x2 * 10 + 5, 0, z2 * 10), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+5, 0, z2 * 10), (float)Math.PI / 2.0f * 3, (int)ObjectType.TALL_BUDDING_FLOWER);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r1 && nearestObject(new Vector3(x2 * 10 + 5, 0, z2 * 10), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+5, 0, z2 * 10), (float)Math.PI / 2.0f * 3, (int)ObjectType.TREE_NORMAL);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r2 && nearestObject(new Vector3(x2 * 10 + 5, 0, z2 * 10), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 + 5, 0, z2 * 10), (float)Math.PI / 2.0f * 3, (int)ObjectType.TREE_PINE);
                                numwood++;
                            }
                        }
                        // Wall at z+1: objects on the south edge, turned π/2.
                        if (validMapTile(x2, z2 + 1) && map[x2][z2 + 1].wall && numwood < grown.Length)
                        {
                            numwalls++;

                            if (ran.NextDouble() < .01)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 + 5, 0, z2 * 10+9.5f), (float)Math.PI / 2.0f, (int)ObjectType.FRUIT_VINE);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .008)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 + 4, .5f, z2 * 10+10), (float)Math.PI / 2.0f, (int)ObjectType.FRUIT_SPIKEY);
                                numwood++;
                            }
                            else if (ran.NextDouble() < .005 && nearestObject(new Vector3(x2 * 10 + 5, 0, z2 * 10+10), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10+5, 0, z2 * 10+10), (float)Math.PI / 2.0f, (int)ObjectType.TALL_BUDDING_FLOWER);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r1 && nearestObject(new Vector3(x2 * 10 + 5, 0, z2 * 10 + 10), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 +5, 0, z2 * 10 + 10), (float)Math.PI / 2.0f, (int)ObjectType.TREE_NORMAL);
                                numwood++;
                            }
                            else if (ran.NextDouble() < r2 && nearestObject(new Vector3(x2 * 10+5, 0, z2 * 10 + 10), ref artobjects, fruit) > 5.0)
                            {
                                grown[numwood] = new Object(new Vector3(x2 * 10 +5, 0, z2 * 10+10), (float)Math.PI / 2.0f, (int)ObjectType.TREE_PINE);
                                numwood++;
                            }

                        }

                        //other
                        if (ran.NextDouble() < r3 && numwood < grown.Length)
                        {
                            fx = x2 * 10 + 2 + 6 * (float)ran.NextDouble();
                            z = z2 * 10 + 2 + 6 * (float)ran.NextDouble();

                            if (nearestObject(new Vector3(fx, 0, z), ref artobjects, fruit) > 3.0)
                            {
                                grown[numwood] = new Object(new Vector3(fx, 0, z), ran.Next(4) * (float)Math.PI/2.0f, (int)ObjectType.POLLEN_BLOSSOM);
                                numwood++;
                            }
                        }

                        //flowers
                        if (numwalls >= 2 && ran.NextDouble() < 0.03 && numwood < grown.Length)
                        {
                            grown[numwood] = new Object(new Vector3(x2*10+5, 0, z2*10+5), ran.Next(4)*(float)Math.PI/2.0f, (int)ObjectType.GIANT_BUD);
                            numwood++;
                        }

                        // With exactly two walls, a 1% draw places a wall blossom only when the
                        // walls are opposite, forming a straight corridor. Walls on both X sides
                        // give angle π/2; walls on both Z sides give 0. Two walls meeting at a
                        // corner add nothing.
                        if (numwalls == 2 && ran.NextDouble() < 0.01 && numwood < grown.Length)
                        {
                            if (validMapTile(x2 - 1, z2) && map[x2 - 1][z2].wall && validMapTile(x2 + 1, z2) && map[x2 + 1][z2].wall)
                            {
                                grown[numwood] = new Object(new Vector3(x2*10+5,0, z2*10+5), (float)Math.PI/2.0f, (int)ObjectType.WALL_BLOSSOM);
                                numwood++;
                            }
                            else if (validMapTile(x2, z2 - 1) && map[x2][z2 - 1].wall && validMapTile(x2, z2 + 1) && map[x2][z2 + 1].wall)
                            {
                                grown[numwood] = new Object(new Vector3(x2*10+5,0, z2*10+5), 0, (int)ObjectType.WALL_BLOSSOM);
                                numwood++;
                            }
                        }
               



                    }
                }

            
            

            //randomness
            int numrand = 4 + (curlevel + 1) / 3;
            Object[] falling = new Object[numrand];
            int x1 = 0, z1 = 0;

            for (int g = 0; g < numrand; g++)
            {
                while (true)
                {
                    // Resamples until the tile is empty, or its centre lies within 5 units of an
                    // art, tile or grown object, or near the start, where nearestObject returns 0.
                    // grown holds nulls past numwood, which nearestObject skips.
                    x1 = (int)(ran.NextDouble() * mapsize);
                    z1 = (int)(ran.NextDouble() * mapsize);

                    if (map[x1][z1].id == 0 || nearestObject(new Vector3(x1 * 10 + 5, 0, z1 * 10 + 5), ref artobjects, fruit) <= 5.0 || nearestObject(new Vector3(x1 * 10 + 5, 0, z1 * 10 + 5), ref grown, fruit) <= 5.0)
                        break;
                }
                // Placed at a random point in the tile's inner 6 by 6 area, with a random angle
                // from 0 to 2π.
                falling[g] = new Object(new Vector3(x1 * 10+2+6*(float)ran.NextDouble(),0,z1*10+2+6*(float)ran.NextDouble()), (float)ran.NextDouble() * (float)Math.PI * 2, (int)ObjectType.RANDFALLING);
                objectloader.loadObject(false, ref falling[g]);
            }

            //we're going to load these just to keep memory low last minute...
            content.Load<Model>("models/objects/spikey");
            content.Load<Model>("models/objects/fruitvine");
            content.Load<Model>("models/objects/viewplant");
            content.Load<Model>("models/objects/100/normal_tree");

            //add all these things together
            Object[] newart = new Object[artobjects.Length+numwood+numrand];

            for (int x = 0; x < artobjects.Length; x++)
                newart[x] = artobjects[x];

            x1 = artobjects.Length;
            // Copies only the filled grown slots and loads each one with the same angle rule as
            // getArtObjects.
            for (int x = artobjects.Length; x < newart.Length-numrand; x++)
            {
                newart[x] = grown[x - artobjects.Length];
                if (newart[x].angle == 0 || Math.Abs(newart[x].angle - (float)Math.PI) < 0.1f) //because picks up increments
                    objectloader.loadObject(true, ref newart[x]);//b/c of dynamism
                else//rotating objects
                    objectloader.loadObject(true, ref newart[x], true);

                x1++; //counter for my end-of-loop snag
            }

            // x1 now equals artobjects.Length plus numwood, the first slot for falling objects.
            for (int x = 0; x < numrand; x++)
                newart[x1++] = falling[x];

            //cleanup
            artobjects = null;
            // The caller's reference is replaced by the larger array.
            artobjects = newart;
            
        }
        #endregion
    }
}
