/*
 * Generates a square grid maze level and hands out its tiles, placed objects, fruit, start point
 * and end point. BuildLevel sizes the grid from the difficulty, fills it with walls and runs
 * BuildSimpleMaze. That method carves open tiles, breadth-first in mapMazeRand (mode 7) or by
 * recursive runs in runMaze (mode 8), and appends each opened tile to a linked free list. The Grab
 * methods then remove tiles from that list to choose the end and to place objects, decorations and
 * scenery, and each tile can be handed out only once. The get methods read the finished level and
 * must be called after BuildLevel; world positions are tile coordinates times 10.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Labyrinth
{
    class LevelGenerator
    {
        /// <summary>
        /// These constants tune runMaze only; mapMazeRand declares a local straightchance that
        /// hides the constant on the next line.
        /// </summary>
        private const double endChance = 0.01f;
        /// <summary>
        /// Starting chance for runMaze to keep going straight. Each straight step already taken
        /// lowers it by straightoffset until it reaches straightMinChance. Example: after 5
        /// straights it is 0.9 - 5*0.04 = 0.7, and after 13 it would be 0.38, so it is raised to
        /// 0.4.
        /// </summary>
        private const float straightchance = 0.9F;
        private const float straightoffset = 0.04F;
        private const float straightMinChance = 0.4f;
        /// <summary>
        /// When runMaze does not take its single-continuation path, this is the chance that it
        /// tries all three headings instead of two.
        /// </summary>
        private const double intersectionChance = 0.15f;
        /// <summary>
        /// Side length of the square grid, set by BuildLevel; every map index must stay in
        /// 0..mapsize-1.
        /// </summary>
        private int mapsize;
        private System.Random rand;
        /// <summary>
        /// Indexed as map[x][y]. Tile (x,y) covers world X from x*10 to x*10+10 and world Z from
        /// y*10 to y*10+10, and every position computed in this class relies on that.
        /// </summary>
        private MapTile[][] map;
        /// <summary>
        /// A slot whose id is &lt;= 0 counts as empty. AddObject fills slots in order and nothing
        /// here clears one, so objects stay in the order they were added, with any empty slots at
        /// the end.
        /// </summary>
        private ObjectStruct[] objects;
        /// <summary>
        /// Exit marker and scenery, stored with the same slot rules as objects and read by
        /// getArtObjects.
        /// </summary>
        private ObjectStruct[] artobjects;
        /// <summary>
        /// World positions of fruit, filled near the end of BuildSimpleMaze by getRandomLocation.
        /// </summary>
        private Vector3[] fruit;
        /// <summary>
        /// Tile coordinates, not world positions. BuildSimpleMaze picks start before carving and
        /// takes end from the free list after carving.
        /// </summary>
        private INT2 start, end;
        /// <summary>
        /// depth is the step count from start recorded when the tile is carved. mark is read only
        /// through isMarked by mapMazeRand. runMaze sets critical to whether some branch below this
        /// tile returned true.
        /// </summary>
        private struct MapTile
        {
            public int id;
            public bool wall;
            public int depth;
            public bool critical;
            public bool mark;
            public void Set(bool wll, int dpth)
            {
                wall = wll;
                depth = dpth;
            }
            /// <summary>
            /// Returns its argument so runMaze can store a branch result and pass it on in one
            /// expression.
            /// </summary>
            public bool SetCritical(bool iscritical)
            {
                critical = iscritical;
                return critical;
            }
        }
        /// <summary>
        /// One placed object: id selects the kind, position is in world units and angle in radians.
        /// child holds the index in objects of the object it is linked to, or 0 or -1 when it is
        /// not linked.
        /// </summary>
        private struct ObjectStruct
        {
            public int id;
            public Vector3 position;
            public float angle;
            public int child;
            public ObjectStruct(int idd, Vector3 pos, float ang, int ch)
            {
                id = idd;
                position = pos;
                angle = ang;
                child = ch;
            }
        }
        /// <summary>
        /// Integer tile coordinate, also used as a unit heading such as (1,0) or (0,-1).
        /// </summary>
        private struct INT2
        {
            public int X, Y;
            public INT2(int x, int y)
            {
                X = x;
                Y = y;
            }
            /// <summary>
            /// Euclidean distance; the squares are summed as ints before the square root, so points
            /// (0,0) and (3,4) are 5 apart.
            /// </summary>
            public static double Distance(ref INT2 a, ref INT2 b)
            {
                return System.Math.Sqrt(((a.X - b.X) * (a.X - b.X)) + ((a.Y - b.Y) * (a.Y - b.Y)));
            }
            /// <summary>
            /// Turns a unit heading a quarter: (1,0) to (0,-1), (-1,0) to (0,1), (0,1) to (1,0),
            /// and any other value, including (0,-1), to (-1,0). GetRight gives the opposite result
            /// for every input, so left and right are always half a turn apart.
            /// </summary>
            public static INT2 GetLeft(INT2 originalDir)
            {
                if (originalDir.X == 1)
                    return new INT2(0, -1);
                if (originalDir.X == -1)
                    return new INT2(0, 1);
                if (originalDir.Y == 1)
                    return new INT2(1, 0);
                return new INT2(-1, 0);
            }
            public static INT2 GetRight(INT2 originalDir)
            {
                if (originalDir.X == 1)
                    return new INT2(0, 1);
                if (originalDir.X == -1)
                    return new INT2(0, -1);
                if (originalDir.Y == 1)
                    return new INT2(-1, 0);
                return new INT2(1, 0);
            }
            /// <summary>
            /// Returns spot moved one tile along GetLeft(originalDir), and RightOffset matches
            /// GetRight, so the spot and heading runMaze passes on always agree. Example: spot
            /// (5,5) with heading (0,1) gives (6,5).
            /// </summary>
            public static INT2 LeftOffset(INT2 spot, INT2 originalDir)
            {
                if (originalDir.X == 1)
                    return new INT2(spot.X, spot.Y - 1);
                if (originalDir.X == -1)
                    return new INT2(spot.X, spot.Y + 1);
                if (originalDir.Y == 1)
                    return new INT2(spot.X + 1, spot.Y);

                return new INT2(spot.X - 1, spot.Y);
            }
            public static INT2 RightOffset(INT2 spot, INT2 originalDir)
            {
                if (originalDir.X == 1)
                    return new INT2(spot.X, spot.Y + 1);
                if (originalDir.X == -1)
                    return new INT2(spot.X, spot.Y - 1);
                if (originalDir.Y == 1)
                    return new INT2(spot.X - 1, spot.Y);

                return new INT2(spot.X + 1, spot.Y);
            }
        }
        /// <summary>
        /// Queue entry for mapMazeRand: a tile and its depth from start, chained through next.
        /// </summary>
        private class MazeNode
        {
            public INT2 spot;
            public MazeNode next;
            public int depth;
            public MazeNode(INT2 spot, int dpth)
            {
                this.spot = spot;
                next = null;
                depth = dpth;
            }
            public MazeNode(int x, int y, int dpth)
            {
                next = null;
                spot = new INT2(x, y);
                depth = dpth;
            }
        }
        /// <summary>
        /// Node of the free-tile list. vec holds tile coordinates as floats, so every lookup casts
        /// them back to int.
        /// </summary>
        private class Vec2Node
        {
            public Vec2Node next;
            public Vector2 vec;
            public Vec2Node()
            {
                vec = Vector2.Zero;
                next = null;
            }
            public Vec2Node(ref Vector2 v)
            {
                vec = v;
                next = null;
            }
            public bool isEqual(INT2 v)
            {
                return v.X == (int)vec.X && v.Y == (int)vec.Y;
            }
        }
        /// <summary>
        /// Singly linked list of open tiles that have no use yet. freeroot is the head, freetail
        /// the last node and numfree the count. Every removal must keep all three in step, because
        /// GrabClearTile picks an index below numfree and GrabLessWallNearTile sizes an array from
        /// it.
        /// </summary>
        private Vec2Node freeroot, freetail;
        private int numfree;
        /// <summary>
        /// Number of tiles carved by the last maze pass; BuildSimpleMaze uses it to cap how many
        /// objects it places.
        /// </summary>
        private int spaces;
        #region Constructors
        /// <summary>
        /// With no seed the levels vary from run to run; the seeded overload and SetRandomSeed
        /// repeat a level for the same seed and the same sequence of calls.
        /// </summary>
        public LevelGenerator()
        {
            rand = new System.Random();
        }
        public LevelGenerator(int seed)
        {
            rand = new System.Random(seed);
        }
        #endregion
        
        #region Map Building Functions-EXTERNAL
        public void SetRandomSeed(int seed)
        {
            rand = new System.Random(seed);
        }
        /// <summary>
        /// Positions outside the grid count as not walls, so computeTileID and the wall checks in
        /// GrabLessWallNearTile treat the outside as open.
        /// </summary>
        private bool isWall(int x, int y)
        {
            if (x < 0 || x >= mapsize || y < 0 || y >= mapsize)
                return false;
            return map[x][y].wall;
        }
        private bool isWallF(float x, float y)
        {
            return isWall((int)x, (int)y);
        }
        /// <summary>
        /// Builds a tile code from the tile and its four neighbours. Open tiles get 0, and a wall
        /// gets one of 16 codes depending on which of x-1, x+1, y-1 and y+1 are walls. Example: a
        /// wall with walls at x-1 and x+1 but open tiles at y-1 and y+1 gets 11, which
        /// findTileIndex maps to index 4.
        /// </summary>
        private int computeTileID(int x, int y)
        {
            int id = 0;
            if (isWall(x, y))
                if (isWall(x - 1, y))
                    if (isWall(x + 1, y))
                        if (isWall(x, y - 1))
                            if (isWall(x, y + 1))
                                id = 1;
                            else
                                id = 32;
                        else
                            if (isWall(x, y + 1))
                                id = 30;
                            else
                                id = 11;
                    else
                        if (isWall(x, y - 1))
                            if (isWall(x, y + 1))
                                id = 31;
                            else
                                id = 7;
                        else
                            if (isWall(x, y + 1))
                                id = 6;
                            else
                                id = 3;
                else
                    if (isWall(x + 1, y))
                        if (isWall(x, y - 1))
                            if (isWall(x, y + 1))
                                id = 33;
                            else
                                id = 8;
                        else
                            if (isWall(x, y + 1))
                                id = 9;
                            else
                                id = 5;
                    else
                        if (isWall(x, y - 1))
                            if (isWall(x, y + 1))
                                id = 10;
                            else
                                id = 4;
                        else
                            if (isWall(x, y + 1))
                                id = 2;
                            else
                                id = 14;
            return id;
        }
        /// <summary>
        /// Maps a tile code to an index into the model array built in getMap; several codes share
        /// an index, such as 2 to 5, which all give 2. Any code without a case, including 0 for
        /// open tiles, gives index 0.
        /// </summary>
        private int findTileIndex(int id)
        {
            int retIndex = 0;
            switch (id)
            {
                case 1:
                    retIndex = 1;
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                    retIndex = 2;
                    break;
                case 6:
                case 7:
                case 8:
                case 9:
                    retIndex = 3;
                    break;
                case 10:
                case 11:
                    retIndex = 4;
                    break;
                case 12:
                case 13:
                    retIndex = 5;
                    break;
                case 14:
                    retIndex = 6;
                    break;
                case 25:
                case 26:
                    retIndex = 7;
                    break;
                case 27:
                case 28:
                    retIndex = 8;
                    break;
                case 30:
                case 31:
                case 32:
                case 33:
                    retIndex = 9;
                    break;
                case 34:
                case 35:
                    retIndex = 10;
                    break;
            }
            return retIndex;
        }
        /// <summary>
        /// True when no object, art object or fruit lies on tile (x,y). Each world position is
        /// turned back into tile coordinates by dividing by 10 and truncating, and all three arrays
        /// must already be filled by BuildLevel.
        /// </summary>
        private bool isTileClear(int x, int y)
        {
            for (int i = 0; i < objects.Length; i++)
                if ((int)(objects[i].position.X / 10) == x && (int)(objects[i].position.Z / 10) == y)
                    return false;
            for (int i = 0; i < artobjects.Length; i++)
                if ((int)(artobjects[i].position.X / 10) == x && (int)(artobjects[i].position.Z / 10) == y)
                    return false;
            for (int i = 0; i < fruit.Length; i++)
                if ((int)(fruit[i].X / 10) == x && (int)(fruit[i].Z / 10) == y)
                    return false;
            return true;
        }
        /// <summary>
        /// Loads the 11 tile models, then replaces rmap with a mapsize by mapsize grid. Each tile's
        /// code comes from computeTileID and its model from findTileIndex. Returns mapsize.
        /// </summary>
        public int getMap(ref Tile[][] rmap, ContentManager content)
        {
            Model[] res = new Model[11];
            res[0] = content.Load<Model>("models/tiles/clear");
            res[1] = content.Load<Model>("models/tiles/top");
            res[2] = content.Load<Model>("models/tiles/endR");
            res[3] = content.Load<Model>("models/tiles/endTR");
            res[4] = content.Load<Model>("models/tiles/hedgeLR");
            res[5] = content.Load<Model>("models/tiles/hedge_peekLR");
            res[6] = content.Load<Model>("models/tiles/hedge");
            res[7] = content.Load<Model>("models/tiles/bridgeLR");
            res[8] = content.Load<Model>("models/tiles/drybridgeLR");
            res[9] = content.Load<Model>("models/tiles/hedge_wallR");
            res[10] = content.Load<Model>("models/tiles/waterwayLR");

            int id = 0;
            int modelindex = -1;
            rmap = new Tile[mapsize][];
            for (int x = 0; x < mapsize; x++)
            {
                rmap[x] = new Tile[mapsize];
                for (int y = 0; y < mapsize; y++)
                {
                    id = computeTileID(x, y);
                    modelindex = findTileIndex(id);
                    // Only open tiles can turn into one of codes 25 to 28. The tile must lie in a
                    // straight corridor, pass a 2% roll and have no object or fruit on it, and
                    // then one roll in four picks model 8, the rest model 7. Walls at x-1 and x+1
                    // give 25 or 27, and walls on the y sides give 26 or 28.
                    if (id == 0)
                        if (isWall(x - 1, y) && isWall(x + 1, y))
                        {
                            if (!isWall(x, y + 1) && !isWall(x, y - 1) && rand.NextDouble() < 0.02 && isTileClear(x, y))
                                if (rand.Next(4) == 0)
                                {
                                    modelindex = 8;
                                    id = 27;
                                }
                                else
                                {
                                    modelindex = 7;
                                    id = 25;
                                }
                        }
                        else
                            if (!isWall(x - 1, y) && !isWall(x + 1, y) && isWall(x, y + 1) && isWall(x, y - 1))
                                if (rand.NextDouble() < 0.02 && isTileClear(x, y))
                                    if (rand.Next(4) == 0)
                                    {
                                        modelindex = 8;
                                        id = 28;
                                    }
                                    else
                                    {
                                        modelindex = 7;
                                        id = 26;
                                    }
                    rmap[x][y] = new Tile(id, ref res[modelindex]);
                }
            }
            return (mapsize);
        }
        /// <summary>
        /// Counts the objects with id &gt; 0 and builds that many Object instances from the leading
        /// slots, which hold the active objects because of how AddObject fills them. Each one is
        /// passed to ol.loadObject: angles of 0 or within 0.1 of pi pass false as the last
        /// argument, and any other angle passes true.
        /// </summary>
        public void getTileObjects(ref Object[] tileobjects, ObjectLoader ol)
        {
            int numactive = 0;
            for (int i = 0; i < objects.Length; i++)
                if (objects[i].id > 0)
                    numactive++;
            tileobjects = new Object[numactive];
            for (int i = 0; i < tileobjects.Length; i++)
            {
                tileobjects[i] = new Object(objects[i].position, objects[i].angle, objects[i].id, false);
                tileobjects[i].child = objects[i].child;
                if (objects[i].angle == 0 || (System.Math.Abs(objects[i].angle - (float)System.Math.PI) < .1f))
                    ol.loadObject(true, ref tileobjects[i], false);
                else
                    ol.loadObject(true, ref tileobjects[i], true);
            }
        }

        /// <summary>
        /// No AI is generated; callers always receive an empty array.
        /// </summary>
        public void getAI(ref AI[] ai)
        {
            ai = new AI[0];
        }
        /// <summary>
        /// Works like getTileObjects but skips empty slots while copying, using numactive again as
        /// the write index. Returns the number of art objects created.
        /// </summary>
        public int getArtObjects(ref Object[] ARTobjects, ObjectLoader ol)
        {
            int numactive = 0;
            for (int i = 0; i < artobjects.Length; i++)
                if (artobjects[i].id > 0)
                    numactive++;
            ARTobjects = new Object[numactive];
            numactive = 0;
            for (int i = 0; i < artobjects.Length; i++)
            {
                if (artobjects[i].id > 0)
                {
                    ARTobjects[numactive] = new Object(artobjects[i].position, artobjects[i].angle, artobjects[i].id, false);
                    ARTobjects[numactive].child = artobjects[i].child;
                    if (artobjects[i].angle == 0 || (System.Math.Abs(artobjects[i].angle - (float)System.Math.PI) < .1f))
                        ol.loadObject(true, ref ARTobjects[numactive], false);
                    else
                        ol.loadObject(true, ref ARTobjects[numactive], true);
                    numactive++;
                }
            }
            return numactive;
        }
        /// <summary>
        /// Wraps each fruit position with a new random rotation in [0, 2pi), so every call gives
        /// different rotations.
        /// </summary>
        public void getFruit(ref Fruit[] fruitarr)
        {
            fruitarr = new Fruit[fruit.Length];
            for (int i = 0; i < fruit.Length; i++)
                fruitarr[i] = new Fruit(fruit[i], (float)rand.NextDouble() * MathHelper.TwoPi);
        }
        /// <summary>
        /// Puts the player at the centre of the start tile in world units, so start (4,7) gives
        /// (45, 0, 75). It returns a facing angle for the first open neighbour, checked in the
        /// order x+1, y-1, x-1. If none of those is open it returns 3pi/2 without checking y+1.
        /// </summary>
        public float getStart(ref Vector3 lastspot)
        {
            lastspot = new Vector3(start.X * 10 + 5, 0, start.Y * 10 + 5);
            if (!map[start.X + 1][start.Y].wall)
                return 0;
            if (!map[start.X][start.Y - 1].wall)
                return MathHelper.PiOver2;
            if (!map[start.X - 1][start.Y].wall)
                return MathHelper.Pi;
            else
                return 3 * MathHelper.PiOver2;
        }
        /// <summary>
        /// Returns tile coordinates, unlike getStart, which gives a world position.
        /// </summary>
        public Vector2 getEnd()
        {
            return new Vector2(end.X, end.Y);
        }

        /// <summary>
        /// Picks the grid size, resets the free list, fills every tile with wall and runs
        /// BuildSimpleMaze with diff = difficulty/10. mapsize is 18 plus 0 to 3*difficulty-1, so
        /// difficulty 4 gives 18 to 29. Difficulty 0 gives exactly 18 because Random.Next(0)
        /// returns 0, and a negative difficulty makes Random.Next throw.
        /// </summary>
        public void BuildLevel(int difficulty, int mode)
        {
            mapsize = 18 + rand.Next(difficulty * 3);
            freeroot = freetail = null;
            numfree = 0;
            //init the map
            map = new MapTile[mapsize][];
            for (int x = 0; x < mapsize; x++)
            {
                map[x] = new MapTile[mapsize];
                for (int y = 0; y < mapsize; y++)
                {
                    map[x][y] = new MapTile();
                    map[x][y].mark = false;
                    map[x][y].wall = true;
                }
            }
            BuildSimpleMaze((float)difficulty / 10f, mode);
        }
        /// <summary>
        /// True when the tile has walls on one axis and open tiles on the other, making it a
        /// straight corridor one tile wide. The tile's own wall flag is not checked, so callers
        /// pass tiles from the free list. Tiles on the border return false, which also keeps the
        /// neighbour reads inside the grid.
        /// </summary>
        public bool isHall(int x, int y)
        {
            if (x <= 0 || y <= 0 || x >= mapsize - 1 || y >= mapsize - 1)
                return false;
            if (map[x - 1][y].wall && map[x + 1][y].wall && !map[x][y - 1].wall && !map[x][y + 1].wall)
                return true;
            if (!map[x - 1][y].wall && !map[x + 1][y].wall && map[x][y - 1].wall && map[x][y + 1].wall)
                return true;
            return false;
        }
        /// <summary>
        /// Picks start and end in 3..mapsize-4 on each axis and redraws end until it is at least
        /// mapsize/2 from start, using integer division. BuildSimpleMaze sets both points itself,
        /// so calling this afterwards replaces them.
        /// </summary>
        public void SetEndpoints()
        {
            start.X = rand.Next(mapsize - 6) + 3;
            start.Y = rand.Next(mapsize - 6) + 3;
            do
            {
                end.X = rand.Next(mapsize - 6) + 3;
                end.Y = rand.Next(mapsize - 6) + 3;
            } while (INT2.Distance(ref start, ref end) < mapsize / 2);
        }
        #endregion

        #region Map Building Functions - INTERNAL

        /// <summary>
        /// Stores ob in the first slot whose id is &lt;= 0. If there is no such slot, the array
        /// grows by four and ob goes at the old length, leaving three empty slots for later calls.
        /// Example: a full array of 4 becomes 8, with ob at index 4.
        /// </summary>
        private void AddObject(ObjectStruct ob)
        {
            int i;
            for (i = 0; i < objects.Length; i++)
                if (objects[i].id <= 0)
                {
                    objects[i] = ob;
                    break;
                }
            if (i >= objects.Length)
            {
                ObjectStruct[] objectsTemp = new ObjectStruct[objects.Length + 4];
                for (int j = 0; j < objects.Length; j++)
                    objectsTemp[j] = objects[j];
                objectsTemp[objects.Length] = ob;
                objects = objectsTemp;
            }
        }
        /// <summary>
        /// Uses the same slot reuse and growth as AddObject, for artobjects.
        /// </summary>
        private void AddArtObject(ObjectStruct ob)
        {
            int i;
            for (i = 0; i < artobjects.Length; i++)
                if (artobjects[i].id <= 0)
                {
                    artobjects[i] = ob;
                    break;
                }
            if (i >= artobjects.Length)
            {
                ObjectStruct[] objectsTemp = new ObjectStruct[artobjects.Length + 4];
                for (int j = 0; j < artobjects.Length; j++)
                    objectsTemp[j] = artobjects[j];
                objectsTemp[artobjects.Length] = ob;
                artobjects = objectsTemp;
            }
        }
        private void AddFreeTile(Vector2 vec)
        {
            if (freeroot == null)
            {
                freetail = freeroot = new Vec2Node(ref vec);
                numfree = 1;
            }
            else
            {
                freetail.next = new Vec2Node(ref vec);
                freetail = freetail.next;
                numfree++;
            }
        }
        /// <summary>
        /// Removes and returns a random free tile, or Vector2.Zero when the list is empty. Index a
        /// is drawn from 0..numfree-1 and the walk moves a nodes from the head. prevNode follows
        /// one node behind so the chosen node can be unlinked, and freetail moves back when the
        /// last node is taken.
        /// </summary>
        private Vector2 GrabClearTile()
        {
            Vector2 ret = Vector2.Zero;
            if (freeroot == null)
                ret = Vector2.Zero;
            else
                if (freeroot == freetail)
                {
                    ret = freeroot.vec;
                    numfree = 0;
                    freeroot = freetail = null;
                }
                else
                {
                    int a = rand.Next(numfree);
                    Vec2Node currNode = freeroot, prevNode = null;
                    for (; a > 0; a--)
                    {
                        if (currNode.next != null)
                        {
                            prevNode = currNode;
                            currNode = currNode.next;
                        }
                    }
                    ret = currNode.vec;
                    if (freetail == currNode)
                        freetail = prevNode;
                    if (freeroot == currNode)
                        freeroot = currNode.next;
                    else
                        prevNode.next = currNode.next;
                    numfree--;
                }
            return ret;
        }
        /// <summary>
        /// Removes and returns a corridor tile chosen at random from the free list, as judged by
        /// isHall, giving each such tile the same chance. Returns Vector2.Zero when there is none.
        /// It counts the halls first, then walks to the chosen one.
        /// </summary>
        private Vector2 GrabClearHall()
        {

            int hallcounter = 0;
            Vector2 ret = Vector2.Zero;
            Vec2Node vecNode = freeroot;
            while (vecNode != null)
            {
                if (isHall((int)vecNode.vec.X, (int)vecNode.vec.Y))
                    hallcounter++;
                vecNode = vecNode.next;
            }
            if (hallcounter <= 0)
                return ret;

            int i = rand.Next(hallcounter);

            vecNode = freeroot;
            Vec2Node prevVecNode = null;

            // The walk passes over non-hall nodes and stops on hall number i counted from the
            // root, so with i == 0 it stops on the first hall.
            while (i > 0 || !isHall((int)vecNode.vec.X, (int)vecNode.vec.Y))
            {
                if (isHall((int)vecNode.vec.X, (int)vecNode.vec.Y))
                    i--;
                prevVecNode = vecNode;
                vecNode = vecNode.next;
            }
            ret = vecNode.vec;

            // A one-node list is emptied; otherwise the chosen node is unlinked as the head, as
            // the tail (moving freetail back), or from the middle.
            if (freetail == freeroot)
                freeroot = freetail = null;
            else
                if (vecNode == freeroot)
                {
                    freeroot = freeroot.next;
                }
                else
                    if (freetail == vecNode)
                    {
                        freetail = prevVecNode;
                        prevVecNode.next = null;
                    }
                    else
                    {
                        prevVecNode.next = vecNode.next;
                        vecNode.next = null;
                    }
            numfree--;
            return ret;
        }
        /// <summary>
        /// Picks and removes the free tile whose straight-line distance to (x,y) is closest to
        /// dist. Only tiles with depth &lt;= depth qualify, and when adjacentWall is set they also
        /// need a wall on at least one side. Returns Vector2.Zero if nothing qualifies, and ties go
        /// to the earlier node. Example: from (5,5) with dist 3, tile (5,8) scores |3-3| = 0 and
        /// beats (6,6), which scores |1.41-3| = 1.59.
        /// </summary>
        private Vector2 GrabLessWallNearTile(int x, int y, int dist, int depth, bool adjacentWall)
        {
            if (freeroot == null)
                return Vector2.Zero;
            // numfree equals the list length, so every qualifying node fits in this array.
            Vec2Node[] tempArr = new Vec2Node[numfree];
            Vec2Node currNode = freeroot;
            int numNodes = 0;
            while (currNode != null)
            {
                if (map[(int)currNode.vec.X][(int)currNode.vec.Y].depth <= depth)
                    if (adjacentWall)
                    {
                        if (isWallF((currNode.vec.X - 1), (currNode.vec.Y)) || isWallF((currNode.vec.X + 1), (currNode.vec.Y)) ||
                            isWallF((currNode.vec.X), (currNode.vec.Y - 1)) || isWallF((currNode.vec.X), (currNode.vec.Y + 1)))
                            tempArr[numNodes++] = currNode;
                    }
                    else
                        tempArr[numNodes++] = currNode;
                currNode = currNode.next;
            }
            if (numNodes == 0)
                return Vector2.Zero;

            int bestindex = 0;
            float bestDistance = System.Math.Abs(Vector2.Distance(tempArr[0].vec, new Vector2(x, y)) - dist);
            float currDist = 0f;
            for (int i = 1; i < numNodes; i++)
                if (adjacentWall)
                {
                    if (isWallF((tempArr[i].vec.X - 1), (tempArr[i].vec.Y)) || isWallF((tempArr[i].vec.X + 1), (tempArr[i].vec.Y)) ||
                        isWallF((tempArr[i].vec.X), (tempArr[i].vec.Y - 1)) || isWallF((tempArr[i].vec.X), (tempArr[i].vec.Y + 1)))
                    {
                        currDist = System.Math.Abs(Vector2.Distance(tempArr[i].vec, new Vector2(x, y)) - dist);
                        if (currDist < bestDistance)
                        {
                            bestDistance = currDist;
                            bestindex = i;
                        }
                    }
                }
                else
                {
                    currDist = System.Math.Abs(Vector2.Distance(tempArr[i].vec, new Vector2(x, y)) - dist);
                    if (currDist < bestDistance)
                    {
                        bestDistance = currDist;
                        bestindex = i;
                    }
                }

            // Unlinks the first node with the chosen coordinates; each tile enters the list at
            // most once, so this is the node that was picked.
            currNode = freeroot;
            Vec2Node prevNode = null;
            while (currNode != null)
            {
                if (currNode.vec == tempArr[bestindex].vec)
                {
                    if (freeroot == freetail)
                        freeroot = freetail = null;
                    else if (prevNode == null)
                        freeroot = freeroot.next;
                    else if (freetail == currNode)
                    {
                        freetail = prevNode;
                        prevNode.next = null;
                    }
                    else
                        prevNode.next = currNode.next;
                    numfree--;
                    currNode = null;
                }
                else
                {
                    prevNode = currNode;
                    currNode = currNode.next;
                }
            }



            return tempArr[bestindex].vec;
        }
        /// <summary>
        /// Searches square rings of growing radius around (x,y) for an open tile no deeper than
        /// (x,y) that has a wall on one side, and attaches a blossom to that wall. It places nothing
        /// if no such tile exists.
        /// </summary>
        private void putBlossomOnNearestWall(int x, int y, int child)
        {
            bool placed = false;
            int radius = 1;
            // The radius grows until a blossom is placed or the radius reaches mapsize. Within a
            // ring, tiles are visited by increasing i and then j, and the first tile that
            // qualifies is used.
            while (!placed && radius < mapsize)
            {
                for (int i = x - radius; i <= x + radius; i++)
                {
                    for (int j = y - radius; j <= y + radius; j++)
                    {
                        if (i == x - radius || i == x + radius || j == y - radius || j == y + radius)
                        {//only grab the perimeter of the squares
                            // The tile must be open and no deeper than (x,y). The blossom goes
                            // against the first wall found, checked in the order x-1, y+1, x+1,
                            // y-1, with angles 0, pi/2, pi and 3pi/2, and sits on the tile edge
                            // shared with that wall.
                            if (i >= 0 && i < mapsize && j >= 0 && j < mapsize && !map[i][j].wall && map[i][j].depth <= map[x][y].depth)
                                if (i - 1 >= 0 && map[i - 1][j].wall)
                                {
                                    AddObject(new ObjectStruct(8, new Vector3(i * 10, 0, j * 10 + 2), 0, child));
                                    placed = true;
                                }
                                else
                                    if (j + 1 < mapsize && map[i][j + 1].wall)
                                    {
                                        AddObject(new ObjectStruct(8, new Vector3(i * 10 + 8, 0, j * 10 + 10), (float)System.Math.PI / 2, child));
                                        placed = true;
                                    }
                                    else
                                        if (i + 1 < mapsize && map[i + 1][j].wall)
                                        {
                                            AddObject(new ObjectStruct(8, new Vector3(i * 10 + 10, 0, j * 10 + 2), (float)System.Math.PI, child));
                                            placed = true;
                                        }
                                        else
                                            if (j - 1 >= 0 && map[i][j - 1].wall)
                                            {
                                                AddObject(new ObjectStruct(8, new Vector3(i * 10 + 2, 0, j * 10), 3f / 2f * (float)System.Math.PI, child));
                                                placed = true;
                                            }
                            if (placed)
                                return;
                        }
                    }
                }
                radius++;
            }
        }
        /// <summary>
        /// Returns a random world position inside an open tile away from the border, 1 to 9 units
        /// from the tile's low corner on X and Z. It keeps drawing tiles until it finds an open
        /// one, so it needs at least one open tile in 1..mapsize-2.
        /// </summary>
        private Vector3 getRandomLocation()
        {
            int x = 0, y = 0;
            bool done = false;
            Vector3 ret = Vector3.Zero;
            while (!done)
            {
                x = rand.Next(mapsize - 2) + 1;
                y = rand.Next(mapsize - 2) + 1;
                if (!map[x][y].wall)
                {
                    ret.X = (float)rand.NextDouble() * 8 + 1 + (x * 10);
                    ret.Z = (float)rand.NextDouble() * 8 + 1 + (y * 10);
                    done = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Positions outside the grid count as marked, so mapMazeRand never queues them.
        /// </summary>
        private bool isMarked(int x, int y)
        {
            if (x < 0 || x >= mapsize || y < 0 || y >= mapsize)
                return true;
            return map[x][y].mark;
        }
        /// <summary>
        /// Carves the maze breadth-first from start. root walks a queue that grows at tail, so
        /// tiles open in order of depth. Each wall tile taken off the queue is opened at its depth
        /// and marked, and each unmarked neighbour is queued one step deeper if a roll passes.
        /// </summary>
        private void mapMazeRand(float diff)
        {
            spaces = 0;
            MazeNode root = new MazeNode(start, 0), tail = root;
            // Drawn once per level, between 0.40 and 0.48; each neighbour gets its own roll
            // against it.
            double straightchance = 0.4 + (.08 * rand.NextDouble());
            int dircount = 0;
            // root moves along the queue instead of removing nodes, and the loop ends when it runs
            // past the tail.
            for (; root != null; root = root.next)
            {
                // A tile queued by two neighbours before it was processed is skipped the second
                // time because it is already open. Border tiles are never opened.
                if (root.spot.X > 0 && root.spot.Y > 0 && root.spot.X < (mapsize - 1) && root.spot.Y < (mapsize - 1) && map[root.spot.X][root.spot.Y].wall)
                {
                    map[root.spot.X][root.spot.Y].Set(false, root.depth);
                    map[root.spot.X][root.spot.Y].mark = true;
                    spaces++;
                    dircount = 0;
                    if (!isMarked(root.spot.X, root.spot.Y + 1) && rand.NextDouble() < straightchance)
                    {//go up
                        tail.next = new MazeNode(root.spot.X, root.spot.Y + 1, root.depth + 1);
                        tail = tail.next;
                        dircount++;
                    }
                    if (!isMarked(root.spot.X, root.spot.Y - 1) && rand.NextDouble() < straightchance)
                    {//go down
                        tail.next = new MazeNode(root.spot.X, root.spot.Y - 1, root.depth + 1);
                        tail = tail.next;
                        dircount++;
                    }
                    if (!isMarked(root.spot.X + 1, root.spot.Y) && rand.NextDouble() < straightchance)
                    {//go right
                        tail.next = new MazeNode(root.spot.X + 1, root.spot.Y, root.depth + 1);
                        tail = tail.next;
                        dircount++;
                    }
                    if (!isMarked(root.spot.X - 1, root.spot.Y) && rand.NextDouble() < straightchance)
                    {//go left
                        tail.next = new MazeNode(root.spot.X - 1, root.spot.Y, root.depth + 1);
                        tail = tail.next;
                        dircount++;
                    }
                    // A tile that queued no neighbour is a dead end. At depth 0, or otherwise with
                    // chance 1/depth, it is closed, unmarked and put back at the tail to try again
                    // later; at depth 4 that happens one time in four. Only tiles that stay open
                    // reach AddFreeTile.
                    if (dircount == 0)
                        if (root.depth == 0 || rand.Next(root.depth) == 0)
                        {
                            tail.next = new MazeNode(root.spot, root.depth);
                            map[root.spot.X][root.spot.Y].wall = true;
                            map[root.spot.X][root.spot.Y].mark = false;
                            tail = tail.next;
                            continue;
                        }
                    AddFreeTile(new Vector2(root.spot.X, root.spot.Y));
                }
            }
        }
        private void mapMazeSystematic(float diff)
        {
            // Sets the first heading toward the map centre along the axis with the larger offset.
            // A tie is broken at random. If start is exactly at the centre on one axis, that
            // component is already 0; at the centre on both axes the heading is -Y.
            INT2 dir = new INT2(System.Math.Sign(mapsize / 2 - start.X), System.Math.Sign(mapsize / 2 - start.Y));
            if (dir.X != 0 && dir.Y != 0)
            {
                if (System.Math.Abs(mapsize / 2 - start.X) > System.Math.Abs(mapsize / 2 - start.Y))
                    dir.X = 0;
                else
                    if (System.Math.Abs(mapsize / 2 - start.X) < System.Math.Abs(mapsize / 2 - start.Y))
                        dir.Y = 0;
                    else
                        if (rand.Next(2) == 0)
                            dir.X = 0;
                        else
                            dir.Y = 0;
            }
            else if (dir.X == 0 && dir.Y == 0)
                dir.Y = -1;

            // spaces is reset here because runMaze only adds to it.
            spaces = 0;
            runMaze(start, dir, 0, 0);

        }
        /// <summary>
        /// Puts art object 12 and object 6 at the centre of end. nsew adds 1 for a wall at x+1, 2
        /// at y-1, 4 at x-1 and 8 at y+1, and the sum moves the art object half a tile and sets its
        /// angle. Example: walls at y-1 and x-1 give 6, so it moves 5 units toward lower X and
        /// keeps angle 0. Sums of 0 and 15 leave it centred.
        /// </summary>
        private void placeExit()
        {
            int nsew = 0;
            ObjectStruct endart = new ObjectStruct(12, new Vector3((end.X * 10) + 5f, 0, (end.Y * 10) + 5), 0, -1);
            if (map[end.X + 1][end.Y].wall)//east has wall
                nsew = 1;
            if (map[end.X][end.Y - 1].wall)//north
                nsew += 2;
            if (map[end.X - 1][end.Y].wall)//west
                nsew += 4;
            if (map[end.X][end.Y + 1].wall)//south
                nsew += 8;

            if (nsew == 14 || nsew == 6 || nsew == 12 || nsew == 4)//offset x
                endart.position.X -= 5;
            else if (nsew == 13 || nsew == 8)//offset z
            {
                endart.position.Z += 5;
                endart.angle = 3 * MathHelper.PiOver2;
            }
            else if (nsew == 11 || nsew == 3 || nsew == 9 || nsew == 5 || nsew == 1)//offset x & angle
            {
                endart.position.X += 5;
                endart.angle = MathHelper.Pi;
            }
            else if (nsew == 7 || nsew == 10 || nsew == 2)//offset z && angle
            {
                endart.position.Z -= 5;
                endart.angle = 3 * MathHelper.PiOver2;
            }
            AddArtObject(endart);
            AddObject(new ObjectStruct(6, new Vector3((end.X * 10) + 5f, 0f, (end.Y * 10) + 5f), 0f, -1));
        }
        /// <summary>
        /// Removes the first free-list node equal to start, if there is one, keeping numfree
        /// correct, and freetail too when that node is the last one.
        /// </summary>
        private void removeStartNode()
        {
            Vec2Node currnode = freeroot, prevnode = null;
            while (currnode != null && !currnode.isEqual(start))
            {
                prevnode = currnode;
                currnode = currnode.next;
            }
            if (currnode != null)
            {
                if (freeroot == freetail && prevnode == null)
                    freeroot = freetail = null;
                else if (prevnode == null)
                    freeroot = freeroot.next;
                else
                    if (currnode.next == null)
                    {
                        prevnode.next = null;
                        freetail = prevnode;
                    }
                    else
                        prevnode.next = currnode.next;
                numfree--;
            }
        }
        /// <summary>
        /// Clears both object arrays, picks start in 2..mapsize-3, carves with mapMazeRand (mode 7)
        /// or mapMazeSystematic (mode 8), and then places everything else by drawing from the free
        /// list, so the end and the placed pieces each get a tile no other draw receives. Always
        /// returns true.
        /// </summary>
        private bool BuildSimpleMaze(float diff, int mode)
        {
            objects = new ObjectStruct[0];
            artobjects = new ObjectStruct[0];
            start.X = rand.Next(mapsize - 4) + 2;
            start.Y = rand.Next(mapsize - 4) + 2;

            if (mode == 7)
                mapMazeRand(diff);
            else if (mode == 8)
                mapMazeSystematic(diff);


            // Keeps the start tile from being drawn as the end or given an object.
            removeStartNode();

            Vector2 gtemp;
            // Allows any depth and requires no wall, so end becomes the free tile whose distance
            // from start is closest to mapsize. No carved tile can have a depth above
            // mapsize*mapsize, the number of tiles in the grid.
            gtemp = GrabLessWallNearTile(start.X, start.Y, mapsize, mapsize * mapsize, false);
            end.X = (int)gtemp.X;
            end.Y = (int)gtemp.Y;

            int depth = 0;
            // At most spaces/2 dispensers, otherwise a random count from 0 to 1+(int)(diff*4);
            // diff 0.5 draws from 0..3.
            int numDispenser = System.Math.Min(spaces / 2, rand.Next(2 + (int)(diff * 4)));
            int n;
            for (n = 0; n < numDispenser; n++)
            {
                // A corridor with walls at x-1 and x+1 gets angle pi/2 or 3pi/2 at random, and a
                // corridor with walls on the y sides gets 0 or pi.
                gtemp = GrabClearHall();
                // Vector2.Zero means the free list had no usable tile. Tile (0,0) is a border tile
                // and is never opened, so it cannot be mistaken for a real result. Setting the
                // loop bound to n stops the loop and records how many were placed.
                if (gtemp != Vector2.Zero)
                    if (map[(int)gtemp.X - 1][(int)gtemp.Y].wall && map[(int)gtemp.X + 1][(int)gtemp.Y].wall &&
                        !map[(int)gtemp.X][(int)gtemp.Y - 1].wall && !map[(int)gtemp.X][(int)gtemp.Y + 1].wall)
                        AddObject(new ObjectStruct(3, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.PiOver2 + MathHelper.Pi * rand.Next(2), 0));
                    else
                        AddObject(new ObjectStruct(3, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.Pi * rand.Next(2), 0));
                else
                    numDispenser = n;
            }
            // Finds the first dispenser. The loop below assumes the dispensers were stored in
            // consecutive slots from this index, since dispenser is incremented once per placed
            // dispenser.
            int dispenser = -1;
            for (int i = 0; i < objects.Length && dispenser == -1; i++)
                if (objects[i].id == 3)
                    dispenser = i;
            // Each dispenser gets one id 2 object whose child is the dispenser's index. It goes on
            // a wall-side free tile no deeper than the dispenser, as close to one tile away as
            // possible. It sits 1 unit from the first wall found, checked in the order x-1, y+1,
            // x+1, y-1, with angles 0, pi/2, pi and 3pi/2.
            for (n = 0; n < numDispenser; n++)
            {
                gtemp = GrabLessWallNearTile((int)(objects[dispenser].position.X / 10), (int)(objects[dispenser].position.Z / 10), 1, map[(int)(objects[dispenser].position.X / 10)][(int)(objects[dispenser].position.Z / 10)].depth, true);
                // The fallback below compares the dispenser's neighbours against this depth.
                depth = map[(int)(objects[dispenser].position.X / 10)][(int)(objects[dispenser].position.Z / 10)].depth;
                if (gtemp != Vector2.Zero)
                {
                    if (map[(int)gtemp.X - 1][(int)gtemp.Y].wall)
                        AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 1, 0, (gtemp.Y * 10) + 5), 0f, dispenser));
                    else
                        if (map[(int)gtemp.X][(int)gtemp.Y + 1].wall)
                            AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 9), MathHelper.PiOver2, dispenser));
                        else
                            if (map[(int)gtemp.X + 1][(int)gtemp.Y].wall)
                                AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 9, 0, (gtemp.Y * 10) + 5), MathHelper.Pi, dispenser));
                            else
                                if (map[(int)gtemp.X][(int)gtemp.Y - 1].wall)
                                    AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 1), 3 * MathHelper.PiOver2, dispenser));
                }
                else
                {
                    // When no tile qualifies, the id 2 object goes on the dispenser's own tile,
                    // offset 1 unit toward the first open neighbour with a smaller depth, checked
                    // in the order x-1, y+1, x+1. If none of these matches, it is offset toward
                    // y-1 without a check.
                    gtemp = new Vector2((int)(objects[dispenser].position.X / 10), (int)(objects[dispenser].position.Z / 10));
                    if (!map[(int)gtemp.X - 1][(int)gtemp.Y].wall && map[(int)gtemp.X - 1][(int)gtemp.Y].depth < depth)
                        AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 4, 0, (gtemp.Y * 10) + 5), MathHelper.Pi, dispenser));
                    else if (!map[(int)gtemp.X][(int)gtemp.Y + 1].wall && map[(int)gtemp.X][(int)gtemp.Y + 1].depth < depth)
                        AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 6), 3f / 2f * (float)System.Math.PI, dispenser));
                    else if (!map[(int)gtemp.X + 1][(int)gtemp.Y].wall && map[(int)gtemp.X + 1][(int)gtemp.Y].depth < depth)
                        AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 6, 0, (gtemp.Y * 10) + 5), 0, dispenser));
                    else AddObject(new ObjectStruct(2, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 4), (float)(System.Math.PI / 2), dispenser));

                }
                dispenser++;
            }

            // Number of id 1 objects: 0 up to (int)(diff*spaces/6)-1, capped at spaces. When the
            // bound is below 1 the count is 0. Example: diff 0.5 with 120 spaces draws from 0..9.
            int numCoverable = System.Math.Min(spaces, rand.Next((int)(diff * spaces / 6f)));
            // Uses the hall placement and angle rule of the dispensers. Running out of halls ends
            // the loop with numCoverable set to the number actually placed, which the fruit count
            // uses later.
            for (n = 0; n < numCoverable; n++)
            {
                gtemp = GrabClearHall();
                if (gtemp != Vector2.Zero)
                    if (map[(int)gtemp.X - 1][(int)gtemp.Y].wall && map[(int)gtemp.X + 1][(int)gtemp.Y].wall &&
                        !map[(int)gtemp.X][(int)gtemp.Y - 1].wall && !map[(int)gtemp.X][(int)gtemp.Y + 1].wall)
                        AddObject(new ObjectStruct(1, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.PiOver2 + MathHelper.Pi * rand.Next(2), 0));
                    else
                        AddObject(new ObjectStruct(1, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.Pi * rand.Next(2), 0));
                else
                    numCoverable = n;
            }

            //Create the trees

            int numTree = System.Math.Min(spaces, rand.Next(2 + (int)(diff * 4)));
            // Uses the same count formula as the dispensers, capped at spaces. Each tree goes on
            // any random free tile with a random quarter-turn angle.
            for (n = 0; n < numTree; n++)
            {
                gtemp = GrabClearTile();
                if (gtemp != Vector2.Zero)
                    AddObject(new ObjectStruct(7, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.PiOver2 * rand.Next(4), 0));
                else
                    numTree = n;
            }

            // Finds the first tree (id 7). The trees fill consecutive slots from this index, so
            // each blossom (id 8) below is linked to the next tree in turn and is placed against a
            // wall 1 to 3*diff tiles away from it.
            int tree = -1;
            for (int i = 0; i < objects.Length && tree == -1; i++)
                if (objects[i].id == 7)
                    tree = i;

            for (n = 0; n < numTree; n++)
            {
                // The target distance is rand.Next((int)(3*diff))+1. Example: diff 0.5 gives
                // rand.Next(1)+1 = 1, and diff 1.0 gives 1 to 3. The candidate tile needs a wall
                // on one side and a depth no greater than the tree's.
                gtemp = GrabLessWallNearTile((int)(objects[tree].position.X / 10), (int)(objects[tree].position.Z / 10), rand.Next((int)(3 * diff)) + 1, map[(int)(objects[tree].position.X / 10)][(int)(objects[tree].position.Z / 10)].depth, true);

                // If no tile qualifies, putBlossomOnNearestWall searches outward from the tree
                // instead and may place nothing.
                if (gtemp != Vector2.Zero)
                {
                    // The blossom sits centred on the tile edge it shares with the first wall
                    // found, checked in the order x-1, y+1, x+1, y-1.
                    if (map[(int)gtemp.X - 1][(int)gtemp.Y].wall)//treat like a wall to draw against
                        AddObject(new ObjectStruct(8, new Vector3((gtemp.X * 10), 0, (gtemp.Y * 10 + 5)), 0f, tree));
                    else
                        if (map[(int)gtemp.X][(int)gtemp.Y + 1].wall)//treat like a wall to draw against
                            AddObject(new ObjectStruct(8, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 10), (float)System.Math.PI / 2, tree));
                        else
                            if (map[(int)gtemp.X + 1][(int)gtemp.Y].wall)//treat like a wall to draw against
                                AddObject(new ObjectStruct(8, new Vector3((gtemp.X * 10) + 10, 0, (gtemp.Y * 10) + 5), (float)System.Math.PI, tree));
                            else
                                if (map[(int)gtemp.X][(int)gtemp.Y - 1].wall)//treat like a wall to draw against
                                    AddObject(new ObjectStruct(8, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10)), 3 * MathHelper.PiOver2, tree));
                }
                else
                    putBlossomOnNearestWall((int)(objects[tree].position.X / 10), (int)(objects[tree].position.Z / 10), tree);
                tree++;
            }

            // Fruit count is 1, plus one per dispenser placed, plus half the id 1 objects, plus 0
            // to (int)((1-diff)*8)-1. Example: 2 dispensers, 5 id 1 objects and diff 0.5 give
            // 1+2+2+rand.Next(4), which is 5 to 8.
            int numFruit = 1 + numDispenser + numCoverable / 2 + rand.Next((int)((1 - diff) * 8));
            // numFruit/4 is integer division done before the scaling, so fewer than 4 fruit means
            // no water. Example: 9 fruit give 9/4 = 2, so 0 or 1 water.
            int numWater = (int)(rand.NextDouble() * (numFruit / 4));
            // Each water object replaces three fruit, but at least one fruit remains. A water
            // object that cannot be placed anywhere gives its three fruit back.
            numFruit = System.Math.Max(1, numFruit - numWater * 3);
            for (n = 0; n < numWater; n++)
            {
                // Water goes centred on a hall, angled by the first wall side found in the order
                // x-1, y+1, x+1, y-1. If no hall is left, it goes on any free tile with a random
                // quarter turn.
                gtemp = GrabClearHall();
                if (gtemp != Vector2.Zero)
                {
                    if (map[(int)gtemp.X - 1][(int)gtemp.Y].wall)
                        AddObject(new ObjectStruct(5, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), 0, -1));
                    else
                        if (map[(int)gtemp.X][(int)gtemp.Y + 1].wall)
                            AddObject(new ObjectStruct(5, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.PiOver2, -1));
                        else
                            if (map[(int)gtemp.X + 1][(int)gtemp.Y].wall)
                                AddObject(new ObjectStruct(5, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), MathHelper.Pi, -1));
                            else
                                if (map[(int)gtemp.X][(int)gtemp.Y - 1].wall)
                                    AddObject(new ObjectStruct(5, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), 3 * MathHelper.PiOver2, -1));
                }
                else
                {
                    gtemp = GrabClearTile();
                    if (gtemp != Vector2.Zero)
                        AddObject(new ObjectStruct(5, new Vector3((gtemp.X * 10) + 5, 0, (gtemp.Y * 10) + 5), rand.Next(4) * MathHelper.PiOver2, -1));
                    else
                        numFruit += 3;
                }
            }
            // Fruit positions do not come from the free list, so fruit can share a tile with an
            // object; the isTileClear check in getMap does look at fruit.
            fruit = new Vector3[numFruit];
            for (int i = 0; i < numFruit; i++)
                fruit[i] = getRandomLocation();

            // The exit uses end's tile directly; end was already removed from the free list when
            // it was chosen.
            placeExit();

            // One more free tile may get art object 36, with chance 1 in 100-(int)(diff*10), so
            // diff 0.5 gives 1 in 95. The tile is used up whether or not the roll passes.
            gtemp = GrabClearTile();
            if (gtemp != Vector2.Zero)
            {
                if (rand.Next(100 - (int)(diff * 10)) == 0)
                    AddArtObject(new ObjectStruct(36, new Vector3((gtemp.X * 10) + 2 + rand.Next(6), 0, (gtemp.Y * 10) + 2 + rand.Next(6)),
                        (float)rand.NextDouble() * MathHelper.TwoPi, -1));
            }


            // This loop takes every remaining free tile, so the free list is empty afterwards.
            // Each tile gets a scenery art object with chance 1 in 10, at a whole-unit offset of 1
            // to 8 inside the tile and with a random quarter-turn angle.
            int sceneryID = 0;
            gtemp = GrabClearTile();
            Vector3 temppos = new Vector3();
            for (; gtemp != Vector2.Zero; gtemp = GrabClearTile())
            {
                if (rand.Next(10) == 0)
                {
                    // The first draw is from 1 to 9 with 2, 5 and 6 skipped, which leaves 1, 3, 4,
                    // 7, 8 or 9. The switch then picks an id within that group, and 4 has no case,
                    // so it stays 4.
                    do
                    {
                        sceneryID = 1 + rand.Next(9);
                    } while (sceneryID == 2 || sceneryID == 5 || sceneryID == 6);
                    switch (sceneryID)
                    {
                        // Gives 102 to 118 except 111 and 114.
                        case 1:
                            do
                            {
                                sceneryID = 2 + rand.Next(17);
                            } while (sceneryID == 11 || sceneryID == 14);
                            sceneryID += 100;
                            break;
                        // Gives 316 to 326.
                        case 3:
                            sceneryID = 16 + rand.Next(11);
                            sceneryID += 300;
                            break;
                        case 7:
                            sceneryID = 701;
                            break;
                        // Gives 801, 802 or 804.
                        case 8:
                            do
                            {
                                sceneryID = 1 + rand.Next(4);
                            } while (sceneryID == 3);
                            sceneryID += 800;
                            break;
                        // Gives 901 to 905, 909 or 910.
                        case 9:
                            do
                            {
                                sceneryID = 1 + rand.Next(10);
                            } while (sceneryID >= 6 && sceneryID <= 8);
                            sceneryID += 900;
                            break;
                    }
                    temppos.X = rand.Next(8) + 1 + (gtemp.X * 10);
                    temppos.Z = rand.Next(8) + 1 + (gtemp.Y * 10);
                    AddArtObject(new ObjectStruct(sceneryID, temppos,
                        rand.Next(4) * MathHelper.PiOver2, -1));
                }
            }
            return (true);

        }
        /// <summary>
        /// Opens spot and extends the corridor depth-first. dir is the heading, distance is the
        /// depth stored on the tile, and straights counts steps in a row that went straight, which
        /// lowers the chance of going straight again. Returns true only when this branch opens the
        /// tile equal to the current end.
        /// </summary>
        private bool runMaze(INT2 spot, INT2 dir, int distance, int straights)
        {
            // An open tile or a border tile ends the branch, so corridors never reopen tiles or
            // reach the edge. Reading a border tile here stays inside the grid because a branch
            // only steps one tile from an opened interior tile.
            if (!map[spot.X][spot.Y].wall)
                return false;
            if (spot.X == 0 || spot.Y == 0 || spot.X == mapsize - 1 || spot.Y == mapsize - 1)
                return false;

            // The depth stored here is the path length from start along this branch;
            // GrabLessWallNearTile and the dispenser fallback compare against it.
            map[spot.X][spot.Y].Set(false, distance);
            AddFreeTile(new Vector2(spot.X, spot.Y));//list of "free tiles" (Open spaces)
            spaces++;

            // Reaching end stops this branch at once, without carving past it.
            if (spot.X == end.X && spot.Y == end.Y)
                return true;
            // About 1 in 100 tiles past the start ends its branch here, even after the tile has
            // been opened and added to the free list.
            if (rand.NextDouble() < endChance && distance > 0)//small chance to quit when placing down tiles
                return false;

            // The first roll below uses p = max(0.9 - 0.04*straights, 0.4). Failing it leads to a
            // split. With chance 0.15 the split tries left, straight and right in that order.
            // Otherwise, with chance 0.8 - 0.02*straights, it tries a turn (left or right at even
            // odds) and then straight; in the remaining case it tries left then right. Each ||
            // stops at the first branch that returns true, so later siblings of a branch that
            // reached end are never carved.
            bool reachesEnd = false;
            // Passing the first roll gives a single continuation: straight if a second roll
            // against p also passes, otherwise a turn to the left or right at even odds. A turn
            // restarts straights at 1.
            if (rand.NextDouble() < System.Math.Max(straightchance - straights * straightoffset, straightMinChance))//continue in the same direction
            {
                if (rand.NextDouble() < System.Math.Max(straightchance - straights * straightoffset, straightMinChance))
                    reachesEnd = map[spot.X][spot.Y].SetCritical(
                        runMaze(new INT2(spot.X + dir.X, spot.Y + dir.Y), dir, distance + 1, straights + 1));
                else
                    if (rand.NextDouble() < 0.5)
                        reachesEnd = map[spot.X][spot.Y].SetCritical(
                            runMaze(INT2.LeftOffset(spot, dir), INT2.GetLeft(dir), distance + 1, 1));
                    else
                        reachesEnd = map[spot.X][spot.Y].SetCritical(
                            runMaze(INT2.RightOffset(spot, dir), INT2.GetRight(dir), distance + 1, 1));
            }
            else//set a new direction
                if (rand.NextDouble() < intersectionChance)
                    reachesEnd = (map[spot.X][spot.Y].SetCritical(
                        runMaze(INT2.LeftOffset(spot, dir), INT2.GetLeft(dir), distance + 1, 1) ||
                        runMaze(new INT2(spot.X + dir.X, spot.Y + dir.Y), dir, distance + 1, straights + 1) ||
                        runMaze(INT2.RightOffset(spot, dir), INT2.GetRight(dir), distance + 1, 1)));
                else
                    if (rand.NextDouble() < straightchance - straights * straightoffset / 2 - .1f)
                        if (rand.NextDouble() < 0.5)
                            reachesEnd = (map[spot.X][spot.Y].SetCritical(
                                runMaze(INT2.LeftOffset(spot, dir), INT2.GetLeft(dir), distance + 1, 1)) ||
                                map[spot.X][spot.Y].SetCritical(
                                runMaze(new INT2(spot.X + dir.X, spot.Y + dir.Y), dir, distance + 1, straights + 1)));
                        else
                            reachesEnd = (map[spot.X][spot.Y].SetCritical(
                                runMaze(INT2.RightOffset(spot, dir), INT2.GetRight(dir), distance + 1, 1)) ||
                                map[spot.X][spot.Y].SetCritical(
                                runMaze(new INT2(spot.X + dir.X, spot.Y + dir.Y), dir, distance + 1, straights + 1)));
                    else
                        reachesEnd = (map[spot.X][spot.Y].SetCritical(
                        runMaze(INT2.LeftOffset(spot, dir), INT2.GetLeft(dir), distance + 1, 1) ||
                        runMaze(INT2.RightOffset(spot, dir), INT2.GetRight(dir), distance + 1, 1)));

            // False when every branch tried here stopped by chance, hit an open or border tile, or
            // did the same further on; true when any of them reached end.
            return reachesEnd;
        }
        #endregion
    }
}
