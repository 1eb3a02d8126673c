/*
 * Runs one playable level of a tile maze: it loads or generates the grid and its objects, then
 * each frame reads the gamepad, moves and collides the player, drives the camera, AI, traps and
 * pause book, and renders a shadow pass plus a lit pass. LoadContent builds all state once.
 * ReloadContent, LoadCheckpoint and the death timer in Update reset it in place, and loadChar must
 * have supplied the player model before Update, Draw or either reset runs. Update calls inputMove,
 * inputCamera and updateCamera, then updateMove and characterCollision, updateAI and
 * updateTileObjects. When the camera sector or either tracked tile changes, it rebuilds the
 * active-tile set that DrawMaster and BuildTileArray use for culling. The methods share instance
 * fields instead of passing data: lastspot, face and tilespot hold the player, camang and
 * cameraPosition the camera, and map the square grid of 10-unit tiles indexed [x][z]; free and the
 * ray-casting fields are scratch space that each call overwrites.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using SkinnedModelWin;


namespace Labyrinth
{
    /// <summary>
    /// Every piece of per-level state is a field, and many helpers hand results to each other only
    /// through those fields (the ray-casting scratch values, free, maptocheck). A value left in one
    /// of them is therefore only valid until the next call that writes it.
    /// </summary>
    class Level
    {
        
        //constants
        const float camheight = 5.5f;   //height of camera above character
        /// <summary>
        /// Not constant: resetFPS restores it to 6 and first-person mode in inputMove sets it to 1.
        /// updateCamera places the camera at this horizontal distance behind the player along
        /// camang, and creeps back out to it after a collision has pulled the camera closer.
        /// </summary>
        float camdistance = 6.0f; //distance camera stays unobstructed
        float minCamDistance = 1f;// distance camera never exceeds

        /// <summary>
        /// Added to the player's Y to form cameraLookAt in updateCamera. With the camera 5.5 above
        /// the feet and the focus 4 above them, the view looks slightly down at the player;
        /// first-person mode raises the focus to 5.
        /// </summary>
        float targetheight = 4f; // focal point height of camera
        const float camweight = 1f;    //multiplier of camera angle change

        /// <summary>
        /// World units per tile: tile (i, j) covers X from 10i to 10i+10 and Z from 10j to 10j+10.
        /// Many expressions in this class also use the literal 10 for the same quantity, so this
        /// value and that literal have to stay equal.
        /// </summary>
        const float tilesize = 10;     //size of Tiles
        const float padding = .5f;     //thickness of collision rect
        /// <summary>
        /// Small nudge used in several places: ray targets in shootRayTile are moved this far past
        /// a tile's border, and in first person updateCamera keeps easing the camera until the
        /// angle gap falls below it instead of below 0.05.
        /// </summary>
        const float strAdjust = .01f; // adjustment for direction shooting

        //for adventure mode
        int leveltoload;
        /// <summary>
        /// Path of a level file for LoadContent. When it is left empty in modes 7 and 8, the level
        /// is generated instead of read.
        /// </summary>
        string leveladdr = "";

        /// <summary>
        /// Seed actually used for the generated level; it is only shown to the player as "Seed N"
        /// in LoadContent and ReloadContent.
        /// </summary>
        int levelseed = 0;

        //shared game services
        ContentManager Content;
        /// <summary>
        /// The shared services below are stored as passed to the constructor; the ref parameters
        /// there only copy each reference once, so a caller that later assigns a new object to its
        /// own variable is not seen here.
        /// </summary>
        GraphicsDeviceManager graphics;
        SpriteBatch spritebatch;
        GameData gamedata;
        MessageBox mbox;
        SoundManager soundmanager;
        SpriteFont font;
        BloomPostprocess.BloomComponent bloom;
        Journal journal;
        Random rand;
        Awards awards;
        /// <summary>
        /// Gamepad state from the previous read. inputMove, updatePause and updateCollectibles
        /// compare against it to detect a button that went down this frame, and each writes the new
        /// state back when it finishes.
        /// </summary>
        GamePadState oldgpadstate;

        //camera
        Vector3 cameraPosition;
        /// <summary>
        /// Point the camera looks at; updateCamera sets it to the player's position raised by
        /// targetheight, and cutscenes may write it directly through worldpiece.cutsceneUpdate.
        /// </summary>
        Vector3 cameraLookAt;
        /// <summary>
        /// Tile index of the camera. Update compares it with the value from the start of the frame
        /// to decide whether the active-tile set must be rebuilt.
        /// </summary>
        Vector2 cameraTile;
        /// <summary>
        /// Camera yaw in radians, kept in 0 to 2π. updateCamera places the camera at lastspot minus
        /// (cos camang, −sin camang) times the distance, while the player moves along (cos face,
        /// −sin face), so camang equal to face puts the camera straight behind the player.
        /// </summary>
        double camang;
        /// <summary>
        /// Vertical offset from the right stick, added to camheight; inputCamera clamps it to ±3.5
        /// in third person and ±1.5 in first person, and every reset sets it back to 0.
        /// </summary>
        float camHeightAdjust;
        /// <summary>
        /// Angular velocity of the camera's easing toward face in updateCamera; it is zeroed once
        /// the gap is inside the dead zone.
        /// </summary>
        float camAngleSpeed;
        /// <summary>
        /// True only on frames where the right stick turned or tilted the camera; updateCamera then
        /// skips both easing and float handling.
        /// </summary>
        bool cameraAdjust;
        /// <summary>
        /// Set when the player turns the camera in third person. While true and the stick is
        /// released, updateCamera leaves the camera where it stands (only pulling it back to
        /// camdistance) until face and camang are within 0.1 rad.
        /// </summary>
        bool cameraFloat;
        /// <summary>
        /// Axis of the last push in camCollision, reused when a new axis shares a component with
        /// it.
        /// </summary>
        Vector2 lastCameraCollision;
        /// <summary>
        /// First-person mode: the right stick turns the player directly, movement follows the stick
        /// instead of face, the player model is hidden and camera collision is skipped.
        /// </summary>
        bool firstPerson;
        /// <summary>
        /// Unit X-Z direction the player moves in during first person, set from the left stick in
        /// inputMove; its Y component holds Z.
        /// </summary>
        Vector2 moveDirection;

        //level data
        int mapsize;
        /// <summary>
        /// Square grid of mapsize by mapsize tiles (mapsize is the field above), indexed map[x][z].
        /// Every loop and bounds check in this class assumes both dimensions equal mapsize.
        /// </summary>
        Tile[][] map;
        /// <summary>
        /// Active tiles collected by BuildTileArray in back-to-front order; starts at 40 entries
        /// and grows by 8 whenever full.
        /// </summary>
        Tile[] drawtiles;
        /// <summary>
        /// Copy of drawtiles regrouped by tile type so drawTiles can draw runs of the same type in
        /// one instanced call; entries past the used count are null and act as the end marker.
        /// </summary>
        Tile[] sortedTiles;
        int drawtilecount;
        /// <summary>
        /// Tile coordinates (not world units) of the exit; reaching this tile sets victory, and
        /// drawPause draws the exit marker there.
        /// </summary>
        Vector2 finish;
        World worldpiece;
        /// <summary>
        /// All fruit in the level, on the ground or on trees; picking marks an entry dead and
        /// dropping revives a dead entry, so the array holds free slots for dropped fruit.
        /// </summary>
        Fruit[] fruit;
        /// <summary>
        /// One object reused to draw every fruit: DrawMaster moves it to each live fruit's position
        /// before drawing it.
        /// </summary>
        Object fruitobject;
        /// <summary>
        /// Objects tied to maze tiles (hedges, traps, buttons, ravens, pits and others told apart
        /// by id). launchRavens and placeShadowPit can replace this array with a longer copy during
        /// play.
        /// </summary>
        Object[] tileobjects;
        /// <summary>
        /// Decorative and pickup objects (collectibles, weeds, dirt, plants, the wand and others
        /// told apart by id).
        /// </summary>
        Object[] objects;
        /// <summary>
        /// Set from the loader and then from objects.Length; nothing else in this class reads it.
        /// </summary>
        int numobjects;
        /// <summary>
        /// All creatures; updateAI runs them each frame and aid selects their kind of behaviour and
        /// attack in tryAttack.
        /// </summary>
        AI[] ai;
        /// <summary>
        /// Pool of flower objects, one per tile of id 0 or 14. UpdatePauseMap revives a dead one
        /// whenever a plain tile is first revealed.
        /// </summary>
        Object[] groundflowers;
        /// <summary>
        /// Tile of the last checkpoint, or Vector2.Zero for none; on death Update restarts the
        /// whole level when this is zero and calls LoadCheckpoint otherwise.
        /// </summary>
        Vector2 savetile;
        CheckpointData checkpointData;
        Model skydome;
        Model skyinner;
        /// <summary>
        /// Emissive colour for the sky domes; an X component below 0.15 marks the dark variant,
        /// which drawSky uses to decide which dome rotates and whether the inner dome is drawn.
        /// </summary>
        Vector3 emissive;
        /// <summary>
        /// Time spent at one health point on difficulty 0; after two minutes Update grants a point
        /// back, and eating fruit resets it.
        /// </summary>
        TimeSpan timeLowHealth;
        /// <summary>
        /// Running level clock that is reset to zero at victory, at death and when a trap fires, so
        /// it doubles as the timer for the fade-out, the death counter and the restart.
        /// </summary>
        TimeSpan timeinlevel;
        Texture2D black;
        Texture2D blackpixel;

        //pause menu
        bool pause;
        /// <summary>
        /// Accumulates frame time while paused; only updatePause writes it.
        /// </summary>
        TimeSpan pauseTime;
        /// <summary>
        /// Current pause page: 0 closing, 1 main menu, 2 collectibles grid, 3 page detail, 5
        /// controls, 6 and 7 journal pages, 8 the final journal page.
        /// </summary>
        int pauseMode;
        /// <summary>
        /// Highlighted entry on the main pause page, 0 to 7 in the order drawn by drawPause; it
        /// wraps at both ends.
        /// </summary>
        int pauseChoice;
        /// <summary>
        /// The book model shown while paused; its animations (actions 1 to 6) turn pages, and input
        /// is only read once the current animation is done.
        /// </summary>
        Object menubook;
        /// <summary>
        /// Refreshed every frame from worldpiece.checkCutScene; while set, Update lets the world
        /// drive the player and camera instead of the gamepad.
        /// </summary>
        bool cutscene;
        /// <summary>
        /// Set once the exit is reached; Draw then fades to black over four seconds and Update sets
        /// gamedata.complete.
        /// </summary>
        bool victory;
        /// <summary>
        /// True from level start until the fade-in in Draw finishes; while true and under six
        /// seconds the screen is covered by black.
        /// </summary>
        bool start;
        int onjournal;
        /// <summary>
        /// Column in the 4 by 5 collectibles grid, 0 to 3; the collectible index is jchoice + 4 ×
        /// jselected.
        /// </summary>
        int jchoice;
        /// <summary>
        /// Row in the collectibles grid, 0 to 4, so the grid addresses collectibles 0 to 19.
        /// </summary>
        int jselected;
        /// <summary>
        /// Pause-map sprites: entries 0 to 9 are chosen per tile id in drawPause, 10 is the player
        /// pointer and 11 the exit marker.
        /// </summary>
        Texture2D[] pauseMap;
        Texture2D controls;

        //gui
        bool drawgui;
        /// <summary>
        /// Skips drawing the player model; first-person mode sets it, and a button combination in
        /// inputMove toggles it.
        /// </summary>
        bool hideyou;
        /// <summary>
        /// Counts down from one second after the fruit count changes; drawGUI tints the fruit icon
        /// while it runs.
        /// </summary>
        TimeSpan fruittime;
        /// <summary>
        /// Counts down after health changes; drawGUI sets bloom sepia from it, so the screen tint
        /// fades over its remaining time.
        /// </summary>
        TimeSpan healthtime;
        Texture2D fruitimg;
        Texture2D healthimg0;
        Texture2D healthimg1;
        Texture2D healthimg2;
        Texture2D healthimg3;
        /// <summary>
        /// Total display time of the current text message, set by drawText(string, …).
        /// </summary>
        TimeSpan texttime;
        /// <summary>
        /// Time the current message has been shown; drawText(GameTime) fades in over its first two
        /// seconds and clears the message once it reaches texttime.
        /// </summary>
        TimeSpan textfade;
        string textmessage;
        Vector2 textposition;

        //main character
        Model you;
        /// <summary>
        /// Player's world position; Y comes from the tile or world height map in updateMove.
        /// </summary>
        Vector3 lastspot;
        /// <summary>
        /// Player's tile, always recomputed as (int)(lastspot / tilesize) after a move;
        /// interaction, collision filtering and tile activation all start from it.
        /// </summary>
        Vector2 tilespot;
        /// <summary>
        /// Player's yaw in radians, with forward being (cos face, −sin face) in X-Z; most code
        /// keeps it in 0 to 2π.
        /// </summary>
        float face;
        /// <summary>
        /// Start position and yaw from the level, kept so ReloadContent can put the player back.
        /// </summary>
        Vector3 startspot;
        float startface;
        /// <summary>
        /// Camera sector in sixteenths of a turn after Update has run; BuildTileArray picks its
        /// loop order from it and the pause map rotates the pointer by it.
        /// </summary>
        int camsector;
        /// <summary>
        /// Player state and animation code. startAnimation lists the clip for each code; 5 and 7
        /// mark eating while walking or running and are set without changing the clip.
        /// </summary>
        int action;
        /// <summary>
        /// Axis of the last push in characterCollision, reused when a new axis shares a component
        /// with it.
        /// </summary>
        Vector2 lastCollision;
        int numfruit;
        /// <summary>
        /// Hit points, at most 3 on difficulty 0 and 2 otherwise; 0 or below starts the death
        /// sequence in Update.
        /// </summary>
        int health;
        /// <summary>
        /// Latched while the player touches a hedge, so the hedge takes one point per contact;
        /// Update clears it on the first frame with no hedge contact.
        /// </summary>
        bool pain;
        /// <summary>
        /// Whether the player stood inside a spike trap last frame; a trap only kills a player who
        /// was not already inside it.
        /// </summary>
        bool intrap;
        /// <summary>
        /// Plays the player's skinned clips; created in loadChar, so loadChar must run before
        /// anything that starts an animation.
        /// </summary>
        AnimationPlayer animationPlayer;
        SkinningData skinningData;
        AnimationClip clip;

        //stats
        int activetiles;
        int drawntiles;
        int[] times;
        int timeindex;

        //ray casting
        float rtslope;
        /// <summary>
        /// Scratch values for rayRectCollision and rayTileCollision: the line's slope and
        /// intercept, the line's Z at a corner, and counts of corners above, below and near the
        /// line.
        /// </summary>
        float rtintercept;
        float rttest;
        int xgreaterthan;
        int xlessthan;
        int xclose;
        /// <summary>
        /// Loop direction and clamped start and end tiles used by shootRayCorner's tile walk.
        /// </summary>
        int xdir;
        int zdir;
        int ccx;
        int ccz;
        int ttx;
        int ttz;

        //reused buffers
        Vector2[] maptocheck;
        /// <summary>
        /// Buffer of candidate target positions for one AI, rebuilt for each AI in updateAI; it
        /// only grows.
        /// </summary>
        Vector3[] aitargets;
        /// <summary>
        /// Buffer of world matrices for instanced tile drawing in drawTiles; it only grows.
        /// </summary>
        Matrix[] instances;

        /// <summary>
        /// Only stores the services; nothing is loaded until LoadContent.
        /// </summary>
        public Level(ContentManager cont, ref GameData gd,ref GraphicsDeviceManager gs, ref SpriteBatch sb,ref SpriteFont fnt, Game gm,
            ref BloomPostprocess.BloomComponent blm, ref SoundManager sm, ref MessageBox mbx, ref Journal jrnl,Awards wards)
        {
            // The level gets its own ContentManager over the same service provider and root
            // directory, so its assets are cached by a manager belonging to this instance rather
            // than the caller's.
            Content = new ContentManager(cont.ServiceProvider, cont.RootDirectory);
            gamedata = gd;
            graphics = gs;
            spritebatch = sb;
            font = fnt;
            bloom = blm;
            soundmanager = sm;
            mbox = mbx;
            journal = jrnl;
            awards = wards;
        }

        /// <summary>
        /// Scratch holder whose fields (floata, inta, vector2a, vector3a, matrixb, doublea and
        /// others) many methods overwrite freely; the same instance is handed by ref to World and
        /// the level loader.
        /// </summary>
        private Free free;

        /// <summary>
        /// Running sum built by journal page turns while paused; updatePause opens the hidden last
        /// page when it equals 110 on a right turn from the second journal page.
        /// </summary>
        private int secretcode;
        
        //for loading from game content
        public void LoadContent(int ltl, string ladr)
        {
            // Builds a level in a fixed order: pause-map and GUI assets, the menubook, then map,
            // objects, AI and fruit from the generator or a level file, then per-tile rotation,
            // wall flags and matrices, the flower pool, collectible state, sky, player state,
            // camera and the first active-tile set. The camera and active-tile steps at the end
            // read map, mapsize, lastspot and worldpiece, so they must stay after the loading
            // branch.
            leveltoload = ltl;
            leveladdr = ladr;
            // Created before the World, which receives it by ref in the generation branch.
            free = new Free();
            drawtiles = new Tile[40];
            sortedTiles = new Tile[40];
            rand = new Random();
            


            savetile = Vector2.Zero;
            firstPerson = false;
            // The order here fixes the indices drawPause uses for each tile kind, the pointer (10)
            // and the exit (11).
            pauseMap = new Texture2D[12];
            pauseMap[0] = Content.Load<Texture2D>("2D/map/hedge_top");
            pauseMap[1] = Content.Load<Texture2D>("2D/map/hedge_endR");
            pauseMap[2] = Content.Load<Texture2D>("2D/map/hedge_pointTR");
            pauseMap[3] = Content.Load<Texture2D>("2D/map/hedge_LR");
            pauseMap[4] = Content.Load<Texture2D>("2D/map/hedge_peekLR");
            pauseMap[5] = Content.Load<Texture2D>("2D/map/hedge");
            pauseMap[6] = Content.Load<Texture2D>("2D/map/bridgeLR");
            pauseMap[7] = Content.Load<Texture2D>("2D/map/drybridgeLR");
            pauseMap[8] = Content.Load<Texture2D>("2D/map/hedge_wallR");
            pauseMap[9] = Content.Load<Texture2D>("2D/map/waterwayLR");
            pauseMap[10] = Content.Load<Texture2D>("2D/map/pointer");
            pauseMap[11] = Content.Load<Texture2D>("2D/map/exit");

            controls = Content.Load<Texture2D>("2D/control/controls");

            //setup variable startup - MENUBOOK IS SPECIAL AND NEEDS TO BE LOADED FIRST :]
            pause = cutscene = victory = false;
            onjournal = 0;
            // Start of the opening fade: Draw keeps the screen black for four seconds, fades in
            // over two and then clears this flag.
            start = true;
            black = Content.Load<Texture2D>("2D/black");
            blackpixel = Content.Load<Texture2D>("2D/map/blackpixel");
            pauseMode = 1;
            // The book needs its model and idle animation before any pause can start.
            menubook = new Object(Vector3.Zero, 0f, 22);
            menubook.model = Content.Load<Model>("models/menubook/menubook");
            menubook.startIdle();
            timeinlevel = new TimeSpan();
            timeLowHealth = new TimeSpan();
            bloom.Sepia =0f;
            // Seeding with the current state means buttons already held when the level opens do
            // not count as fresh presses on the first frame.
            oldgpadstate = GamePad.GetState(gamedata.activePlayerIndex);
            drawgui = false;
            hideyou = false;
            fruittime = new TimeSpan();
            healthtime = new TimeSpan();
            fruitimg = Content.Load<Texture2D>("2D\\fruit1");
            healthimg0 = Content.Load<Texture2D>("2D\\health0");
            healthimg1 = Content.Load<Texture2D>("2D\\health1");
            healthimg2 = Content.Load<Texture2D>("2D\\health2");
            healthimg3 = Content.Load<Texture2D>("2D\\health3");
            texttime = new TimeSpan();
            textfade = new TimeSpan();
            textmessage = "";
            textposition = new Vector2();

            //setup the level (stuff that changes per level)
            LevelLoader l = new LevelLoader();

            // A stored seed strictly between 12148800 and 12148811 loads a level file instead: the
            // offset becomes leveltoload, so 12148803 loads level3.lby, and the non-empty address
            // then skips generation below.
            if (gamedata.seed > 12148800 && gamedata.seed < 12148800 + 11)
            {
                leveltoload = gamedata.seed - 12148800;
                leveladdr = "Content\\Levels\\level" + leveltoload + ".lby";
            }

            // Generation path for modes 7 and 8 when no level address is set; every other case
            // reads a level file.
            if ((gamedata.mode == 7 || gamedata.mode == 8) && leveladdr == "")
            {
                //generation on the fly
                worldpiece = new World(ref Content, ref graphics, gamedata.difficulty, ref free,ref soundmanager);

                //loads tileobjects 
                ObjectLoader ol = null;
                // The world supplies the object loader, which is passed to the LevelLoader here
                // and to the generator's object getters below, so both build objects the same way.
                worldpiece.getOL(ref ol);
                //sends this data to the LevelLoader
                l.initStuff(ol, Content);

                
                worldpiece.LoadContent(); //first step -- loads the models used by the world piece
                // A stored seed of zero means "pick one at random". The seed actually used is kept
                // in levelseed so it can be shown to the player.
                levelseed = (gamedata.seed == 0 ? rand.Next() : gamedata.seed);
                LevelGenerator lg = new LevelGenerator(levelseed);
                // Cleared after use so the next generated level picks a random seed again unless a
                // seed is stored first.
                gamedata.seed = 0;

                
                // The generator builds the layout first; each get call below then reads one part
                // of that layout into this level's fields.
                lg.BuildLevel(gamedata.GetExplorationLevel(),gamedata.mode); //new code to generate level
                mapsize = lg.getMap(ref map,Content);
                lg.getTileObjects(ref tileobjects,ol);
                lg.getAI(ref ai);
                numobjects = lg.getArtObjects(ref objects,ol);
                lg.getFruit(ref fruit);
                
                // Grow receives the fruit and may change the objects array, so numobjects is taken
                // from objects.Length afterwards.
                l.Grow(ref objects, ref map, gamedata.GetExplorationLevel(),fruit);
                numobjects = objects.Length;
                // getStart fills lastspot by ref and returns the starting yaw, which becomes both
                // the current and the saved start facing.
                face = startface = lg.getStart(ref lastspot);
                
                startspot = lastspot;
                finish = lg.getEnd();

                l = null;
                lg = null;

            }
            else
            {
                //otherwise let's load the data from a Level file
                l.openLevel(leveltoload, leveladdr, Content, ref free,ref soundmanager);
                // For level files the loader also builds the World, unlike the generation path
                // where the World is created first.
                l.getWorld(ref worldpiece, ref graphics, gamedata.difficulty);

                mapsize = l.getMap(ref map);
                l.getTileObjects(ref tileobjects);
                l.getAI(ref ai);
                numobjects = l.getArtObjects(ref objects);
                l.getFruit(ref fruit);


                // Same growth step as the generated branch, but keyed by the campaign's
                // currentlevel instead of the exploration level.
                l.Grow(ref objects, ref map, gamedata.currentlevel,fruit);
                numobjects = objects.Length;
                face = startface = l.getStart(ref lastspot);
                
                startspot = lastspot;

                finish = l.getEnd();

                // Closed only after every getter above has copied its data out.
                l.closeLevel();
            }
            
            //rest of setup unique to particular level design
            l = null;
            // The world receives the final arrays after growth, so it sees the same objects that
            // are drawn and updated here.
            worldpiece.linkLevel(ref tileobjects, ref objects);
            

            //start looping animations for our first several objects starting idle and searching
            foreach (AI a in ai)
            {
                // Every creature starts idle; those in mode 1 also start looping action 2 at once.
                a.startIdle();
                if (a.mode == 1)
                    a.startAction(2,false);
            }
            
            //my own hack to random tile rotation
            Random rgen = new Random();
            // Counts tiles that get random rotation; the flower pool below is sized from it, and
            // since flowers only spawn on id 0 tiles the pool always has enough entries.
            int flowertiles = 0;
            // One pass per tile sets rotation, the neighbour wall mask and the world matrix;
            // drawing and the pause map read all three later.
            for (int i = 0; i < mapsize; i++)
            {
                for (int j = 0; j < mapsize; j++)
                {
                    // Tiles with id 0 or 14 get one of four quarter-turn rotations. Each one adds
                    // to flowertiles, which sizes the groundflowers pool.
                    if (map[i][j].id == 0 || map[i][j].id == 14)
                    {
                        map[i][j].rotation = rgen.Next(4) * (float)Math.PI / 2f;
                        flowertiles++;
                    }
                    else if (map[i][j].id >= 10 && map[i][j].id <= 14 && rgen.Next(2) == 1)
                    {
                        // Tiles 10 to 13 (14 is taken above) are turned half a turn on a coin toss
                        // and wrapped into 0 to 2π; for example 3π/2 + π = 5π/2 becomes π/2.
                        map[i][j].rotation += (float)Math.PI;
                        if (map[i][j].rotation > (float)(2 * Math.PI))
                            map[i][j].rotation -= (float)(2*Math.PI);
                    }

                    // aroundWalls collects one bit per wall neighbour: 8 for +X, 1 for +Z, 2 for
                    // −X and 4 for −Z; neighbours outside the map add nothing, so an edge tile
                    // with no inner walls stays 0.
                    if (ValidTile(i + 1, j) && map[i + 1][j].wall)
                        map[i][j].aroundWalls |= 8;
                    if (ValidTile(i, j+1) && map[i][j+1].wall)
                        map[i][j].aroundWalls |= 1;
                    if (ValidTile(i - 1, j) && map[i - 1][j].wall)
                        map[i][j].aroundWalls |= 2;
                    if (ValidTile(i, j-1) && map[i][j-1].wall)
                        map[i][j].aroundWalls |= 4;

                    // offset is the tile centre in world units: tile (2, 3) gets (25, 0, 35).
                    map[i][j].offset = Vector3.Zero;
                    map[i][j].offset.X = i * 10 + 5;
                    map[i][j].offset.Y = 0;
                    map[i][j].offset.Z = j * 10 + 5;
                    // World matrix is rotation about Y followed by translation to the tile centre;
                    // free.matrixb only holds the translation briefly. drawTiles copies this
                    // matrix into its instance buffer.
                    Matrix.CreateFromYawPitchRoll(map[i][j].rotation, 0, 0, out map[i][j].rotationMatrix);
                    Matrix.CreateTranslation(ref map[i][j].offset, out free.matrixb);
                    Matrix.Multiply(ref map[i][j].rotationMatrix, ref free.matrixb, out map[i][j].worldMatrix);

                    //for trial levels, make them all explored!
                    if(Guide.IsTrialMode)
                        map[i][j].onmap = true;
                }
            }

            // The pool only grows. Existing flowers are marked dead and new ones get id 29 and the
            // flower model, so a reload reuses the same objects.
            if (groundflowers == null || groundflowers.Length<flowertiles)
                groundflowers = new Object[flowertiles];
            for (int i = 0; i < groundflowers.Length; i++)
            {
                if (groundflowers[i] != null)
                    groundflowers[i].alive = false;
                else
                {
                    groundflowers[i] = new Object();
                    groundflowers[i].alive = false;
                    groundflowers[i].id = 29;
                    groundflowers[i].model = Content.Load<Model>("models/objects/groundflowers");
                }

            }

            
            //if this was a collectible, check if it should be dead
            foreach (Object o in objects)
            {
                // Collectibles (id 11) already found in gamedata are hidden. The identifier is a
                // 1-based page number, so "3" checks collectibles[2]; a non-numeric or
                // out-of-range identifier lands in the catch and leaves the page alive.
                if (o.id == 11)
                {
                    try
                    {
                        if (gamedata.collectibles[int.Parse(o.identifier) - 1])
                            o.alive = false;
                    }
                    catch (Exception e)
                    {
                        o.alive = true;
                    }
                }
            }

            // Loaded once; DrawMaster moves this single object to each fruit in turn.
            fruitobject = new Object();
            fruitobject.model = Content.Load<Model>("models//fruit");

            //rest of setup
            if (((gamedata.currentlevel > 6) && gamedata.mode < 4) || (gamedata.currentlevel >= 9 && gamedata.mode == 4))
            {
                //if it's one of the later levels, make it dark
                try
                {
                    // Dark sky when currentlevel is above 6 in modes below 4, or 9 and above in
                    // mode 4; Draw uses the same condition for its blurred shadow pass. The catch
                    // repeats the identical load once.
                    skydome = Content.Load<Model>("models//skydome_dark_back");
                }
                catch (Exception e)
                {
                    skydome = Content.Load<Model>("models//skydome_dark_back");
                }
                skyinner = Content.Load<Model>("models//skydome_dark_inner");
                // Emissive below 0.15 marks this as the dark sky in drawSky.
                emissive = new Vector3(.12f, .11f, .10f);
            }
            else
            {
                //addtional content files to fix rendering errors (modified .FBX in Maya)
                try
                {
                    skydome = Content.Load<Model>("models//skydome_day_back");
                }
                catch (Exception e){
                    skydome = Content.Load<Model>("models//skydome_day_back");
                }
                skyinner = Content.Load<Model>("models//skydome_day_inner");
                // Day emissive; 0.2 is above the 0.15 threshold drawSky tests.
                emissive = new Vector3(.2f, .2f, .2f);
            }


            //general misc. variables
            
            tilespot = new Vector2((int)(lastspot.X / tilesize), (int)(lastspot.Z / tilesize));
            // camsector here counts quarter turns of face. After the first Update it is recomputed
            // in sixteenths of a turn from camang.
            camsector = (int)(face / (float)(Math.PI / 2));
            action = 0;
            lastCollision = new Vector2(0, 0);
            numfruit = 0;
            // Starting health matches the maximum drawGUI shows: 2 on difficulty 1, 3 otherwise.
            if(gamedata.difficulty==1)
                health = 2;
            else
                health = 3;
            pain = intrap = false;
            checkpointData = new CheckpointData();
            // Checkpoint storage is sized from the array lengths at load time.
            checkpointData.Initialize(ai.Length, fruit.Length, tileobjects.Length, objects.Length);

            
            //setup camera Position
            camang = face;
            camHeightAdjust = 0;
            cameraAdjust = cameraFloat = false;
            // The camera starts 3 units along face, in front of the player. updateCamera then sees
            // it closer than camdistance and places it at that distance plus 0.03 behind the
            // player: with face 0 the camera ends at lastspot.X − 3.03, and later frames let it
            // drift out to 6.
            cameraPosition = lastspot;
            cameraPosition.X += 3 * (float)Math.Cos(face);
            cameraPosition.Z -= 3 * (float)Math.Sin(face);
            
            cameraLookAt = lastspot;
            cameraLookAt.Y += targetheight;
            // A fresh GameTime has zero elapsed time, so the easing step cannot turn camang; only
            // the position, collision and matrices are computed.
            updateCamera(new GameTime());
            cameraTile = new Vector2((int)(cameraPosition.X / tilesize), (int)(cameraPosition.Z / tilesize));
            lastCameraCollision = new Vector2();
            

            //load up the general world shaders strangely
            worldpiece.cameraViewNormal = Vector3.Normalize(cameraLookAt - cameraPosition);
            worldpiece.cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
            // Projection is built here with a 40° field of view and near plane 0.2, and
            // updateCamera reuses it without rebuilding; ReloadContent and LoadCheckpoint build it
            // again with near plane 1.
            worldpiece.cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40.0f), graphics.GraphicsDevice.Viewport.AspectRatio, 0.2f, 10000f);
            worldpiece.cameraViewProjection = worldpiece.cameraViewMatrix * worldpiece.cameraProjectionMatrix;
            worldpiece.cameraFrustum = new BoundingFrustum(worldpiece.cameraViewProjection);

            //do a different shader thing for the zencontest levels
            if (gamedata.mode == 4 && gamedata.currentlevel >= 9)
            {
                // Mode 4 levels from 9 on use their own cooler light colours and sun direction;
                // the direction is normalized before setOnceParameters passes these values on.
                worldpiece.suncolor = new Vector3(0.6f, 0.6f, .70f);
                worldpiece.ambient = new Vector3(0.7f, 0.7f, 0.8f);
                worldpiece.diffuse = new Vector3(0.55f, 0.58f, 0.6f);
                worldpiece.bbambient = new Vector3(0.25f, .3f, .3f);
                worldpiece.sundir = new Vector3(-.3f, -1f, .3f);
                worldpiece.sundir.Normalize();
            }
            // Called after any light overrides above so they are included.
            worldpiece.setOnceParameters();

            //if adventure level, show level name. If exploration level, show seed
            if((gamedata.mode==7 || gamedata.mode==8))
                drawText("Seed " + levelseed, 300, 100, 12);
            else if (leveltoload > 0)
                drawText("Level " + leveltoload, 300, 100, 6);

            // First active-tile set, computed from the start tile and the camera placed above.
            updateActiveTiles();
        }

        /// <summary>
        /// Restarts the level in place without reloading assets: flags, timers, tile and art
        /// objects, fruit, AI, the player, camera and checkpoint data go back to their start
        /// values. It is called from the pause menu's restart entry and after death when no
        /// checkpoint was saved, and it needs loadChar to have run because it restarts the Idle
        /// clip.
        /// </summary>
        public void ReloadContent()
        {
            pause = cutscene = victory = false;
            onjournal = 0;
            start = true;
            timeinlevel = new TimeSpan();
            bloom.Sepia = 0f;
            // Stops any sound still playing from the run being discarded.
            soundmanager.Stop();
            drawtiles = new Tile[40];
            sortedTiles = new Tile[40];
            // Clearing savetile means a death before the next checkpoint restarts the whole level
            // again.
            savetile = Vector2.Zero;
            firstPerson = false;
            drawgui = false;
            hideyou = false;
            fruittime = new TimeSpan();
            healthtime = new TimeSpan();
            texttime = new TimeSpan();
            textfade = new TimeSpan();
            timeLowHealth = new TimeSpan();
            textmessage = "";
            // The world resets its own state before the objects here are revived.
            worldpiece.reload();
            // Every tile object is revived and animated ones go back to idle.
            foreach (Object o in tileobjects)
            {
                if (o.animate)
                    o.startIdle();
                o.alive = true;
            }
            // Exploration is cleared except in trial mode, where LoadContent marks every tile
            // explored.
            if (!Guide.IsTrialMode)
            {
                for (int i = 0; i < mapsize; i++)
                {
                    for (int j = 0; j < mapsize; j++)
                    {
                        map[i][j].onmap = false;
                    }
                }
            }
            for (int i = 0; i < groundflowers.Length; i++)
            {
                if (groundflowers[i] != null)
                {
                    groundflowers[i].alive = false;
                }
            }
            // Only animated art objects are revived. Grown plants (ids 31 to 34) turn back into
            // dirt (id 30) at ground height with the dirt model, so fruit can be planted again.
            foreach (Object o in objects)
            {
                if (o.animate)
                {
                    o.startIdle();
                    o.alive = true;
                }
                if (o.id >= 31 && o.id <= 34)
                {
                    o.id = 30;
                    o.position.Y = 0;
                    o.action = 0;
                    o.model = Content.Load<Model>("models/objects/dirt");
                }
            }
            // Each fruit returns to its start position and is alive again.
            for (int i = 0; i < fruit.Length; i++)
            {
                fruit[i].position = fruit[i].start;
                fruit[i].alive = true;
            }
            foreach (AI a in ai)
            {
                a.resetAI();
                if (a.mode == 1)
                    a.startAction(2, false);
            }
            
            face = startface;
            lastspot = startspot;

            // Without restarting the clip the player would keep the animation from the moment of
            // death.
            clip = skinningData.AnimationClips["Idle"];
            animationPlayer.StartClip(clip, false);

            tilespot = new Vector2((int)(lastspot.X / tilesize), (int)(lastspot.Z / tilesize));
            // camsector is set from face in half turns here; the next Update compares it with
            // camang in sixteenths, and any mismatch triggers the active-tile rebuild.
            camsector = (int)(face / (float)Math.PI);
            action = 0;
            lastCollision = new Vector2(0, 0);
            numfruit = 0;
            if(gamedata.difficulty==1)
                health = 2;
            else
                health = 3;
            intrap = pain = false;

            // Initialize is called again with the current lengths, discarding checkpoint data from
            // the previous run.
            checkpointData.Initialize(ai.Length, fruit.Length, tileobjects.Length, objects.Length);

            // Leaves first-person settings so the restart begins in third person.
            resetFPS();
            
            //setup camera Position
            camang = face;
            camHeightAdjust = 0;
            cameraAdjust = cameraFloat = false;
            cameraPosition = lastspot;
            cameraPosition.X += 3 * (float)Math.Cos(face);
            cameraPosition.Z -= 3 * (float)Math.Sin(face);
            // Same camera placement as in LoadContent: the camera starts 3 units ahead and
            // updateCamera moves it behind the player.
            updateCamera(new GameTime());
            cameraLookAt = lastspot;
            cameraLookAt.Y += targetheight;
            cameraTile = new Vector2((int)(cameraPosition.X / tilesize), (int)(cameraPosition.Z / tilesize));
            lastCameraCollision = new Vector2();
          
            worldpiece.cameraViewNormal = Vector3.Normalize(cameraLookAt - cameraPosition);
            worldpiece.cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
            // Near plane 1 here, against 0.2 in LoadContent; updateCamera keeps whichever
            // projection was set last.
            worldpiece.cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40.0f), graphics.GraphicsDevice.Viewport.AspectRatio, 1f, 10000f);
            worldpiece.cameraViewProjection = worldpiece.cameraViewMatrix * worldpiece.cameraProjectionMatrix;
            worldpiece.cameraFrustum = new BoundingFrustum(worldpiece.cameraViewProjection);

            if ((gamedata.mode == 7 || gamedata.mode == 8))
            {
                drawText("Seed " + levelseed, 300, 100, 10);
            }
            else if (leveltoload > 0)
                drawText("Level " + leveltoload, 300, 100, 6);

            // Rebuilt from the restored start tile.
            updateActiveTiles();

        }

        /// <summary>
        /// Takes the shared player model. Its Tag must be SkinningData holding an "Idle" clip, and
        /// startAnimation later looks up every clip by name, so the model has to contain each name
        /// used there.
        /// </summary>
        public void loadChar(ref Model yourmodel)
        {
            //set up main character
            you = yourmodel;
            // The as-cast yields null for any other Tag type, and the following lines then fail.
            skinningData = you.Tag as SkinningData;
            animationPlayer = new AnimationPlayer(skinningData);
            clip = skinningData.AnimationClips["Idle"];
            animationPlayer.StartClip(clip, false);
        }

        
        /// <summary>
        /// Undoes the first-person settings from inputMove: camera 6 units back, focus 4 above the
        /// feet, player model shown again.
        /// </summary>
        private void resetFPS()
        {
            camdistance = 6.0f; //distance camera stays unobstructed
            minCamDistance = 1f;// distance camera never exceeds

            targetheight = 4f; // focal point height of camera
            hideyou = false;
        }
        
        //distance functions
        public float distance(Vector3 a, Vector3 b)
        {
            // Straight-line distance in 3D.
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        public float distance(Vector2 a, Vector2 b) //ignores y
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        /// <summary>
        /// Distance in the X-Z plane only; gameplay ranges use it so height does not matter. For
        /// (0, 5, 0) and (3, 0, 4) it returns 5.
        /// </summary>
        public float distanceIgnoreY(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Z - b.Z) * (a.Z - b.Z));
        }

        /// <summary>
        /// True when x and y differ by strictly less than d in either direction: range(4, 5, 1) is
        /// false and range(4, 4.9, 1) is true.
        /// </summary>
        public bool range(float x, float y, float d)
        {
            if (x - y < d && y - x < d)
                return true;

            return false;
        }

        /// <summary>
        /// True when x is strictly nearer to t than y is; ties return false. updateActiveTiles uses
        /// it to see which edge of a quadrant the view heading is nearer.
        /// </summary>
        public bool closer(float x, float y, float t)
        {

            if (abs(x - t) < abs(y - t))
                return true;

            return false;
        }

        //util vector functions
        private Vector2 getLeft(Vector2 c)
        {
            // Rotates one of the four unit directions a quarter turn: (0,1)→(−1,0), (−1,0)→(0,1),
            // (0,−1)→(1,0), (1,0)→(0,−1). Any other input, including diagonals, returns the zero
            // vector.
            Vector2 n = new Vector2(0, 0);

            if (c.X == 0 && c.Y == 1)
                n.X = -1;
            if (c.X == -1 && c.Y == 0)
                n.Y = 1;
            if (c.X == 0 && c.Y == -1)
                n.X = 1;
            if (c.X == 1 && c.Y == 0)
                n.Y = -1;

            return n;
        }

        /// <summary>
        /// Quarter turn the other way from getLeft: (0,1)→(1,0), (1,0)→(0,1), (0,−1)→(−1,0),
        /// (−1,0)→(0,−1). Other inputs give the zero vector.
        /// </summary>
        private Vector2 getRight(Vector2 c)
        {
            Vector2 n = new Vector2(0, 0);

            if (c.X == 0 && c.Y == 1)
                n.X = 1;
            if (c.X == 1 && c.Y == 0)
                n.Y = 1;
            if (c.X == 0 && c.Y == -1)
                n.X = -1;
            if (c.X == -1 && c.Y == 0)
                n.Y = -1;

            return n;
        }

        //other functions
        private float abs(float f)
        {
            return f >= 0 ? f : -f;
        }

        private float angleDiffAbs(float a1, float a2)
        {
            if (a1 < 0)
                a1 += MathHelper.Pi;

            if (a2 < 0)
                a2 += MathHelper.Pi;

            float t = a1 - a2;

            if (t < 0)
                t *= -1;

            if (t > Math.PI)
            {
                t = (float)(2 * Math.PI - t);
            }

            return t;
        }

        /// <summary>
        /// Signed difference a1 − a2 wrapped into −π to π after lifting negative inputs by 2π.
        /// Example: a1 = 0.1 and a2 = 6.2 give −6.1, which becomes 2π − 6.1 ≈ 0.18. Inputs are
        /// expected within one turn either side of zero.
        /// </summary>
        private float angleDiff(float a1, float a2)
        {
            if (a1 < 0)
                a1 += MathHelper.TwoPi;

            if (a2 < 0)
                a2 += MathHelper.TwoPi;

            float t = a1 - a2;

            if (t > Math.PI)
            {
                t= -(2 * (float)Math.PI - t);
            }
            else if (t < -Math.PI)
            {
                t = 2 * (float)Math.PI + t;
            }
            
            return t;
        }

        /// <summary>
        /// Returns −1, 0 or 1; shootRayCorner turns the 0 into 1 so its loops still step.
        /// </summary>
        private int sign(float a)
        {
            if (a < 0)
                return -1;
            if (a > 0)
                return 1;

            return 0;
        }

        private int sign(int a)
        {
            if (a < 0)
                return -1;
            if (a > 0)
                return 1;

            return 0;
        }

        /// <summary>
        /// Inclusive clamp; shootRayCorner uses it to keep ray endpoints' tiles inside the map.
        /// </summary>
        private int clamp(int value, int lowerlimit, int upperlimit)
        {
            if (value < lowerlimit)
                value = lowerlimit;
            else if (value > upperlimit)
                value = upperlimit;

            return value;
        }

        /// <summary>
        /// Inclusive clamp; inputMove uses it to cap the steering gap at ±1.6 rad before dividing
        /// by 8.
        /// </summary>
        private float clampFloat(float value, float lowerlimit, float upperlimit)
        {
            if (value < lowerlimit)
                value = lowerlimit;
            else if (value > upperlimit)
                value = upperlimit;

            return value;
        }

        /// <summary>
        /// True when the two tiles differ by at most one in both axes, which covers the same tile,
        /// edge neighbours and diagonals: (4,4) and (5,3) are adjacent, (4,4) and (6,4) are not.
        /// </summary>
        private bool adjacentTile(int ax, int ay, int bx, int by)
        {
            if (ax - bx < -1 || ax - bx > 1 || ay - by < -1 || ay - by > 1)
                return false;
            return true;
        }

        /// <summary>
        /// spot is inside of character boundaries
        /// </summary>
        /// <param name="spot"></param>
        /// <returns></returns>
        private bool inMap(Vector3 spot)
        {
            // True for points over the map footprint (0 to mapsize × 10 on X and Z) and below Y 5;
            // updateAI ignores targets that fail this test.
            if (spot.X >= 0 && spot.X < mapsize * 10 && spot.Z >= 0 && spot.Z < mapsize * 10 && spot.Y<5f)
                return true;
            return false;
        }

        /// <summary>
        /// x and y are tiles not world coords
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private bool ValidTile(int x, int y)
        {
            // Bounds check in tile units, not world units.
            if (x >= 0 && x < mapsize && y >= 0 && y < mapsize)
                return true;

            return false;
        }

        /// <summary>
        /// Unsigned gap between angle and the bearing from p1 to p2, in 0 to π. The bearing uses
        /// the same convention as face, so p1 at the origin and p2 at (10, 0, 0) give bearing 0,
        /// and with angle π/2 the result is π/2. Callers compare it with a half-width to test
        /// whether a point lies in a view cone.
        /// </summary>
        protected float angleDiff(Vector3 p1, Vector3 p2, float angle)
        {

            float dx = p1.X - p2.X;
            float dy = p1.Z - p2.Z;

            // Negated dx turns this into the bearing from p1 toward p2, matching forward = (cos,
            // −sin).
            float res = (float)Math.Atan2(dy, -dx);
            if (res < 0)
                res += MathHelper.TwoPi;

            // angle must be in 0 to 2π for this single wrap to bring the result into 0 to π.
            res = Math.Abs(res - angle);
            if (res > Math.PI)
                res = Math.Abs(res - MathHelper.TwoPi);

            return res;
        }

        
        /// <summary>
        /// Treats source→target as an unbounded line z = slope·x + intercept and asks whether it
        /// passes through the rectangle: it evaluates the line at the corners' X and counts corners
        /// above and below it. Corners within 1 unit of the line count as neither, and the answer
        /// is true only when at least one corner is above and one below. Callers limit the line to
        /// the segment by checking distance and direction first.
        /// </summary>
        private bool rayRectCollision(ref Vector2 source, ref Vector2 target, int tx, int ty, int width, int height)
        {
            // A vertical line has no slope, so it is replaced by a very steep one of mapsize².
            if (target.X == source.X)
                rtslope = mapsize * mapsize;
            else
                rtslope = (target.Y - source.Y) / (target.X - source.X);
            rtintercept = source.Y - (source.X * rtslope);
            xgreaterthan = xlessthan = xclose= 0;
            rttest = rtslope * tx + rtintercept;

            if (Math.Abs(rttest - ty) < 1f)
                xclose++;
            else if (rttest > ty)
                xgreaterthan++;
            else
                xlessthan++;


            rttest = rtslope * (tx + width) + rtintercept;
            if (Math.Abs(rttest - ty) < 1f)
                xclose++;
            else if (rttest > ty)
                xgreaterthan++;
            else
                xlessthan++;

            rttest = rtslope * (tx + width) + rtintercept;
            if (Math.Abs(rttest-(ty+height)) < 1f)
                xclose++;
            else if (rttest > ty+height)
                xgreaterthan++;
            else
                xlessthan++;

            rttest = rtslope * (tx)+rtintercept;
            if (Math.Abs(rttest - (ty + height)) < 1f)
                xclose++;
            else if (rttest > ty + height)
                xgreaterthan++;
            else
                xlessthan++;
            // Corners on both sides means the line cuts the rectangle; corners near the line alone
            // never block.
            if (xgreaterthan>0 && xlessthan > 0)
                return true;
            
            return false;
        }
        /// <summary>
        /// Same crossing test as rayRectCollision for the full square of tile (tx, ty) in world
        /// units, with the caller's closedistance as the tolerance instead of 1.
        /// </summary>
        private bool rayTileCollision(ref Vector2 source, ref Vector2 target, int tx, int ty, float closedistance)
        {
            if (target.X == source.X)
                rtslope = mapsize * mapsize;
            else
                rtslope = (target.Y - source.Y) / (target.X - source.X);
            rtintercept = source.Y - (source.X * rtslope);
            xgreaterthan = xlessthan = xclose = 0;
            
            float temp = rtslope * (tx * 10) + rtintercept;

            if (Math.Abs(temp - ty * 10) < closedistance)
                xclose++;
            else if (temp > ty * 10)
                xgreaterthan++;
            else
                xlessthan++;


            temp = rtslope * (tx * 10 + tilesize) + rtintercept;
            if (Math.Abs(temp - ty * 10) < closedistance)
                xclose++;
            else if (temp > ty * 10)
                xgreaterthan++;
            else
                xlessthan++;

            temp = rtslope * (tx * 10 + tilesize) + rtintercept;
            if (Math.Abs(temp - (ty * tilesize + tilesize)) < closedistance)
                xclose++;
            else if (temp > ty * tilesize + tilesize)
                xgreaterthan++;
            else
                xlessthan++;

            temp = rtslope * (tx * 10) + rtintercept;
            if (Math.Abs(temp - (ty * tilesize + tilesize)) < closedistance)
                xclose++;
            else if (temp > ty * tilesize + tilesize)
                xgreaterthan++;
            else
                xlessthan++;
            if (xgreaterthan > 0 && xlessthan > 0)
                return true;

            return false;
        }



        /// <summary>
        /// Returns true when nothing blocks a straight view from source to target; both are X-Z
        /// points with Y holding Z. With aiview it first tests hedge objects, then it walks every
        /// tile in the box between the two endpoint tiles and tests walls (and pits 12 and 13 for
        /// AI views) with rayTileCollision. The result is false as soon as one block is found.
        /// </summary>
        private bool shootRayCorner(Vector2 source, Vector2 target, bool aiview,float closedistance)
        {
            bool blocked = false; 
            if (aiview)
            {
                // Distance to the target; only hedges nearer than this can block.
                free.doublea = Math.Sqrt((source.X - target.X) * (source.X - target.X) + (source.Y - target.Y) * (source.Y - target.Y));

                for (int i = 0; i < tileobjects.Length && !blocked; i++)
                {
                    
                    free.doubleb=Math.Sqrt((source.X - tileobjects[i].position.X) * (source.X - tileobjects[i].position.X) 
                        + (source.Y - tileobjects[i].position.Z) * (source.Y - tileobjects[i].position.Z));
                    if (free.doubleb< free.doublea)
                    {
                        free.vector3a.X = source.X;
                        free.vector3a.Z = source.Y;
                        free.vector3a.Y = 0;
                        
                        
                        // Bearing from source to target in the face convention; objects more than
                        // 2.3 rad away from it are skipped as behind or beside the ray.
                        free.doublec = Math.Atan2(source.Y - target.Y, (target.X - source.X));
                        if (free.doublec < 0)
                            free.doublec += MathHelper.TwoPi;
                        if (Math.Abs(angleDiff(free.vector3a, tileobjects[i].position, (float)free.doublec))<2.3)
                        {
                            // Hedges (id 1) are thin 10 by 2 rectangles along X at angle 0 and 2
                            // by 10 along Z otherwise; id 3 uses the opposite orientation and only
                            // blocks when its action is not 1.
                            if (tileobjects[i].id == 1)
                            {
                                //check hedge collision
                                if (tileobjects[i].angle == 0f)
                                {
                                    blocked = rayRectCollision(ref source, ref target, (int)tileobjects[i].position.X -5, (int)tileobjects[i].position.Z -1, 10, 2);
                                }
                                else
                                {
                                    blocked = rayRectCollision(ref source, ref target, (int)tileobjects[i].position.X - 1, (int)tileobjects[i].position.Z - 5, 2, 10);
                                }

                            }
                            else if (tileobjects[i].id == 3 && tileobjects[i].action != 1)
                            {

                                //check hedge BB collision
                                if (tileobjects[i].angle == 0f)
                                {
                                    blocked = rayRectCollision(ref source, ref target, (int)tileobjects[i].position.X -1, (int)tileobjects[i].position.Z - 5, 2, 10);
                                }
                                else
                                {
                                    blocked = rayRectCollision(ref source, ref target, (int)tileobjects[i].position.X - 5, (int)tileobjects[i].position.Z - 1, 10, 2);
                                }
                            }
                        }
                    }

                }

                // A blocking hedge ends the test before the tile walk.
                if (blocked)
                    return false;
            }

            // Tile indices are clamped so a source or target outside the map still walks tiles
            // inside it.
            ccx = clamp((int)(source.X / tilesize), 0, mapsize - 1);
            ccz = clamp((int)(source.Y / tilesize), 0, mapsize - 1);

            ttx = clamp((int)(target.X / tilesize), 0, mapsize - 1);
            ttz = clamp((int)(target.Y / tilesize), 0, mapsize - 1);

            // A zero direction is forced to 1 so the loop still visits the single column or row.
            xdir = sign(ttx - ccx);
            if (xdir == 0)
                xdir = 1;
            zdir = sign(ttz - ccz);
            if (zdir == 0)
                zdir = 1;

            // Inclusive walk over the box of tiles, stopping at the first blocking tile.
            for (int i = ccx; !blocked && ((i <= ttx && xdir == 1) || (i >= ttx && xdir == -1)); i += xdir)
            {
                for (int j = ccz; !blocked && ((j <= ttz && zdir == 1) || (j >= ttz && zdir == -1)); j += zdir)
                {
                    // AI views also treat pit tiles (12 and 13) as opaque; the player's tile
                    // visibility checks do not.
                    if (map[i][j].wall ||
                        ((map[i][j].id == 12 || map[i][j].id == 13) && aiview != false) ) //AI cant see through pits
                    {
                        // The target's own tile is skipped, so a target inside a wall tile is not
                        // hidden by that tile.
                        if (i != ttx || j != ttz)
                        {
                            blocked = rayTileCollision(ref source, ref target, i, j, closedistance);
                        }
                    }
                }
            }

            // true means no wall, pit or hedge crossed the line.
            return !blocked;// = perfect ray
        }


        
        /// <summary>
        /// Returns true when tile (tx, ty) can be seen from source: it tries points on the tile's
        /// border, corners and edge midpoints pushed outward by strAdjust, and returns at the first
        /// unblocked ray. Each ray uses tolerance 2 and skips the hedge-object test.
        /// </summary>
        private bool shootRayTile(Vector2 source, int tx, int ty)
        {
            bool result = false;

            // A source outside the map counts as seeing every tile.
            if (source.X < 0 || source.X >= mapsize * 10 || source.Y < 0 || source.Y >= mapsize * 10)
                return true;

            // Bearing from the tile centre toward the source, in 0 to 2π after the wrap below.
            double angle = Math.Atan2(ty * 10 + 5 - source.Y, source.X - (tx * 10) - 5);
            if (angle < 0)
                angle += MathHelper.TwoPi;

            if ((angle >= 0 && angle <= 4.712389080510292))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 - strAdjust, ty * 10 - strAdjust), false, 2);
            
                if (result)
                    return true;
            }
            if ((angle >= 4.712389080510292 || angle <= Math.PI))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 + 10 + strAdjust, ty * 10 - strAdjust), false, 2);
                
                if (result)
                    return true;
            }
            if ((angle >= Math.PI || angle <= Math.PI / 2))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 + 10 + strAdjust, ty * 10 + 10 + strAdjust), false, 2);

                if (result)
                    return true;
            }
            if ((angle >= Math.PI/2 && angle <= MathHelper.TwoPi))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 - strAdjust, ty * 10 + tilesize + strAdjust), false, 2);

                if (result)
                    return true;
            }
            if ((angle > 4.712389080510292 || angle < Math.PI / 2))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 + tilesize + strAdjust, ty * 10 + 5), false, 2);

                if (result)
                    return true;
            }
            if ((angle >0 || angle < Math.PI))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 + 5, ty * 10 - strAdjust), false, 2);

                if (result)
                    return true;
            }
            if ((angle > Math.PI / 2 || angle < 4.712389080510292))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 - strAdjust, ty * 10 + 5), false, 2);

                if (result)
                    return true;
            }
            if ((angle > Math.PI || angle < Math.PI + Math.PI))
            {
                result = shootRayCorner(source, new Vector2(tx * 10 + 5, ty * 10 + tilesize + strAdjust), false, 2);
            }
           

            return result;
        }

        /// <summary>
        /// After updateActiveTiles, turns off active plain tiles (id 0) that no ray from the camera
        /// reaches; walls and all other tile ids keep their flag.
        /// </summary>
        private void rayCheckAllTiles()
        {
            Vector2 top = new Vector2(cameraPosition.X, cameraPosition.Z);

            // Visits every tile, so the cost grows with mapsize² times the rays per tile.
            for (int i = (mapsize-1); i >=0; i--)
            {
                for (int j = 0; j < mapsize; j++)
                {
                    if (map[i][j].active && map[i][j].id == 0 && !shootRayTile(top, i, j))
                    {
                        map[i][j].active = false;
                    }
                }
            }
        }

        /// <summary>
        /// Right stick input past a 0.2 dead zone: X turns camang and Y changes camHeightAdjust,
        /// each scaled by gamedata.cameraX or cameraY, whose sign the pause menu flips to invert an
        /// axis.
        /// </summary>
        private void inputCamera(GamePadState gpad)
        {
            cameraAdjust = false;
            if (Math.Abs(gpad.ThumbSticks.Right.X) > 0.2f)
            {
                if (firstPerson)
                {
                    // First person turns twice as fast (0.10 rad per frame at full tilt) and face
                    // follows camang below, so the stick turns the player.
                    camang += gpad.ThumbSticks.Right.X * .10f * gamedata.cameraX;
                    cameraAdjust = true;
                }
                else
                {
                    // Third person also sets cameraFloat so the camera stays where the player
                    // turned it.
                    camang += gpad.ThumbSticks.Right.X * .05f * gamedata.cameraX;
                    cameraAdjust = cameraFloat = true;
                }
            }

            if (Math.Abs(gpad.ThumbSticks.Right.Y) > 0.2f)
            {
                if (firstPerson)
                {

                    camHeightAdjust += gpad.ThumbSticks.Right.Y * .025f*gamedata.cameraY;
                        
                }
                else
                {
                    camHeightAdjust += gpad.ThumbSticks.Right.Y *.075f*gamedata.cameraY;
                }
                cameraAdjust = true;
                // Height changes in third person also leave the camera floating; in first person
                // they never do.
                cameraFloat = !firstPerson; //do not make free floating for first person
            }

            // Keeps camang within 0 to 2π after a frame's change.
            if (camang < 0)
                camang += MathHelper.TwoPi;
            if (camang > MathHelper.TwoPi)
                camang -= MathHelper.TwoPi;

            if (firstPerson)
            {
                // First-person clamp is tighter, ±1.5 instead of ±3.5.
                camHeightAdjust = MathHelper.Clamp(camHeightAdjust, -1.5f, 1.5f);
                face = (float)camang;
            }
            else
            {
                camHeightAdjust = MathHelper.Clamp(camHeightAdjust, -3.5f, 3.5f);
            }
            
        }

        /// <summary>
        /// Moves the camera one step and rebuilds the view matrices. In float mode it only pulls
        /// the camera back to camdistance and recomputes camang from where it stands; without stick
        /// input it eases camang toward face; with stick input it does neither. It then places the
        /// camera behind the player, resolves collision in third person, sets height and look-at,
        /// and rebuilds view, view-projection and frustum.
        /// </summary>
        private void updateCamera(GameTime gameTime)
        {
            Vector3 oldCamSpot = cameraPosition;
            bool adjustZoom = true;
            // Signed gap face − camang in −π to π; positive means face is ahead of the camera.
            float angledif = angleDiff(face, (float)camang);
            float distToActor = distanceIgnoreY(cameraPosition, lastspot);

            // Float mode: the player turned the camera and has since released the stick.
            if (cameraFloat && !cameraAdjust)
            {
                //get cam close to character -- only sets if we are close to old camang
                if (abs(angledif) < .1f) {
                    cameraFloat = false;
                }
                // Zoom placement below would override the floating position, so it is skipped.
                adjustZoom = false;
                
                // Pulls the camera straight toward the player when it is more than 1% beyond
                // camdistance: at distance 8 with camdistance 6 it moves 2 units along the
                // direction to the player.
                if (distToActor > camdistance*1.01)
                {
                    Vector2 n = new Vector2(lastspot.X-cameraPosition.X,lastspot.Z-cameraPosition.Z);
                    n.Normalize();
                    cameraPosition.X += n.X*(distToActor-camdistance);
                    cameraPosition.Z += n.Y*(distToActor-camdistance);
                }
                // camang is recomputed from the actual camera position, so the next frames measure
                // the gap from there.
                camang = Math.Atan2(cameraPosition.Z - lastspot.Z, lastspot.X - cameraPosition.X);
                
            }
            else if (!cameraAdjust)
            {
                // Damped spring: pull grows with the gap (0.2 for π/4), is scaled by elapsed
                // seconds, and 9% of the current speed is subtracted as damping. For a gap of π/4
                // and a 16 ms frame starting at rest, the speed and camang both rise by about
                // 0.0032.
                float pull = 0, accel = 0;
                float camAngleCatchUp = .09f;
                
                //easing into position
                if (abs(angledif) > .05f || (firstPerson && abs(angledif) > strAdjust))
                {
                    pull = .2f * angledif / (float)(Math.PI / 4);
                }
                else
                {
                    // Zeroing the speed inside the dead zone keeps the camera from drifting on
                    // leftover momentum.
                    camAngleSpeed = 0;
                }

                if (abs(pull) > 0)
                {
                    accel = pull * (gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
                    accel -= camAngleSpeed * camAngleCatchUp;

                    camAngleSpeed += accel;
                    camang += camAngleSpeed;

                    // The remainder can be negative; the wrap further down brings camang back into
                    // 0 to 2π.
                    camang %= MathHelper.TwoPi;
                }
            }

            //translate into position
            float tempcamdistance = camdistance;
            // Placement along camang; float mode skips it to keep the camera where it was left.
            if (adjustZoom)
            {
                // When a collision has pulled the camera closer than camdistance, it is kept at
                // its current distance plus 0.03: from 4 units it goes to 4.03, then 4.06, growing
                // back by 0.03 per frame instead of jumping out into the wall.
                if (camdistance - distToActor > .01f && camdistance > distToActor && !firstPerson)
                {
                    cameraPosition.X = lastspot.X - (float)Math.Cos(camang) * (distToActor + .03f);
                    cameraPosition.Z = lastspot.Z + (float)Math.Sin(camang) * (distToActor + .03f);
                }
                else
                {
                    cameraPosition.X = lastspot.X - (float)Math.Cos(camang) * camdistance;
                    cameraPosition.Z = lastspot.Z + (float)Math.Sin(camang) * camdistance;
                }
                cameraTile.X = (int)(cameraPosition.X / tilesize);
                cameraTile.Y = (int)(cameraPosition.Z / tilesize);
            }

            // First person skips collision because the camera sits almost inside the player.
            if (!firstPerson) cameraPosition = camCollision(cameraPosition.X, cameraPosition.Y, cameraPosition.Z, oldCamSpot);
            cameraTile.X = (int)(cameraPosition.X / tilesize);
            cameraTile.Y = (int)(cameraPosition.Z / tilesize);

            // Height is set after collision, from the player's Y plus camheight and the stick
            // offset: a player at Y 0 with no stick input gives camera Y 5.5.
            cameraPosition.Y = lastspot.Y;
            cameraPosition.Y += (camHeightAdjust + camheight + (camdistance-tempcamdistance) / 16);
            

            //where camera looks
            cameraLookAt = lastspot;
            cameraLookAt.Y += targetheight;

            // Wraps camang once more, since the easing remainder and float recomputation can leave
            // it outside 0 to 2π.
            if (camang < 0)
                camang += MathHelper.TwoPi;
            else if (camang > MathHelper.TwoPi)
                camang -= MathHelper.TwoPi;

            //generate matrix
            worldpiece.cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
            worldpiece.cameraViewNormal = Vector3.Normalize(cameraLookAt - cameraPosition);
            Matrix.Multiply(ref worldpiece.cameraViewMatrix, ref worldpiece.cameraProjectionMatrix, out worldpiece.cameraViewProjection);
            worldpiece.cameraFrustum = new BoundingFrustum(worldpiece.cameraViewProjection);
            
        }

        /// <summary>
        /// Pushes the camera out of walls (radius 0.4) and out of the player (radius 0.5 around the
        /// player) along the collision axis, repeating while collisions remain. After three pushes
        /// it gives up and returns the previous position old.
        /// </summary>
        private Vector3 camCollision(float x, float y, float z, Vector3 old)
        {
            bool collision = false;
            Vector2 axis;
            // Per-axis movement since last frame; each push moves that far along the axis.
            Vector2 difference = new Vector2(abs(x - old.X), abs(z - old.Z));
            Vector3 result = new Vector3(x, y, z);

            int counter = 0;
            do
            {
                collision = false;
                // Mode 0 selects the camera variants of the tile and world collision tests.
                axis = mapCollisionCircle(result.X, result.Y, result.Z, .4f, old.X, old.Z, 0);

                // Only when no wall is hit does the camera test against the player's circle.
                if (axis == Vector2.Zero)
                    CollisionObject.CircleCircleCollideNormal(lastspot.X, lastspot.Z, .5f, result.X, result.Z, .4f, ref axis);


                if (axis.Length() != 0)
                {
                    counter++;
                    collision = true;
                    // A unit-length axis comes only from the circle test, per the note on this
                    // line.
                    if (abs(axis.Length() - 1) < .01) //CircleCircleCollision ONLY
                    {
                        // If the camera did not move this frame there is no difference to scale
                        // by, so the push is half the camera's offset from the player on each
                        // axis.
                        if (difference == Vector2.Zero)
                        {
                            result.X += axis.X * abs(x - lastspot.X) / 2;
                            result.Z += axis.Y * abs(z - lastspot.Z) / 2;
                            lastCameraCollision = axis;
                        }
                        else
                        {
                            result.X += axis.X * difference.X;
                            result.Z += axis.Y * difference.Y;
                            lastCameraCollision = axis;
                        }
                    }
                    else if (axis.X == lastCameraCollision.X || axis.Y == lastCameraCollision.Y)
                    {
                        // When the new axis shares an X or Y component with the previous one, the
                        // previous push direction is repeated instead.
                        result.X += lastCameraCollision.X * difference.X;
                        result.Z += lastCameraCollision.Y * difference.Y;
                    }
                    else
                    {
                        result.X += axis.X * difference.X;
                        result.Z += axis.Y * difference.Y;
                        lastCameraCollision = axis;
                    }
                }
                
                // Three pushes without getting clear fall back to old, so the camera keeps last
                // frame's position.
                if (counter >= 3)
                {
                    result = old;
                    break;
                }

            } while (collision);

            return result;
        }

        /// <summary>
        /// Rebuilds map[].active: clears every flag, then starts fan sweeps from the player's tile
        /// in the direction the camera is looking and finally forces the player's eight neighbours
        /// on. DrawMaster and BuildTileArray only draw active tiles.
        /// </summary>
        private void updateActiveTiles()
        {

            // View heading from the camera toward the player, in the face convention: 0 looks
            // along +X and π/2 along −Z.
            float camAngleLastSpot;
            //get vector to camera
            camAngleLastSpot = (float)Math.Atan2(cameraPosition.Z - lastspot.Z, lastspot.X - cameraPosition.X);

            //set everything inactive
            for (int i = 0; i < mapsize; i++)
            {
                for (int j = 0; j < mapsize; j++)
                {
                    map[i][j].active = false;
                }
            }

            if (camAngleLastSpot < 0)
                camAngleLastSpot += MathHelper.TwoPi;

            //count the tiles to be rendered
            if (camAngleLastSpot < Math.PI / 2)
            {
                // Each quadrant runs two sweeps along the axis nearer the heading, one starting a
                // tile behind the player, and a third along the quadrant's other axis with hit
                // preset to 1 or 2, which limits how its branches may turn. For a heading of 0.3
                // in the first quadrant, the sweeps go along +X and the third one along −Z.
                if (closer(0f, (float)Math.PI / 2, camAngleLastSpot))
                {
                    
                    computeActiveTiles((int)tilespot.X - 1, (int)tilespot.Y, new Vector2(1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, -1), 0, 2);
                }
                else
                {
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y + 1, new Vector2(0, -1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, -1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(1, 0), 0, 1);
                }
            }
            else if (camAngleLastSpot >= Math.PI / 2 && camAngleLastSpot < Math.PI)
            {
                if (closer((float)Math.PI / 2, (float)Math.PI, camAngleLastSpot))
                {
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y + 1, new Vector2(0, -1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, -1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(-1, 0), 0, 2);
                }
                else
                {
                    computeActiveTiles((int)tilespot.X + 1, (int)tilespot.Y, new Vector2(-1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(-1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, -1), 0, 1);
                }
            }
            else if (camAngleLastSpot >= Math.PI && camAngleLastSpot < 3*Math.PI/2)
            {
                if (closer((float)Math.PI, (float)(3 * Math.PI / 2), camAngleLastSpot))
                {
                    computeActiveTiles((int)tilespot.X + 1, (int)tilespot.Y, new Vector2(-1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(-1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, 1), 0, 2);
                }
                else
                {
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y-1, new Vector2(0, 1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, 1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(-1, 0), 0, 1);
                }
            }
            else
            {
                if (closer((float)(3 * Math.PI / 2), (float)(2 * Math.PI), camAngleLastSpot))
                {
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y - 1, new Vector2(0, 1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, 1), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(1, 0), 0, 2);
                }
                else
                {
                    computeActiveTiles((int)tilespot.X - 1, (int)tilespot.Y, new Vector2(1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(1, 0), 0, 0);
                    computeActiveTiles((int)tilespot.X, (int)tilespot.Y, new Vector2(0, 1), 0, 1);
                }
            }

            //make sure that 8 tiles around character always render
            makeActive((int)tilespot.X + 1, (int)tilespot.Y);
            makeActive((int)tilespot.X + 1, (int)tilespot.Y + 1);
            makeActive((int)tilespot.X, (int)tilespot.Y + 1);
            makeActive((int)tilespot.X - 1, (int)tilespot.Y + 1);
            makeActive((int)tilespot.X - 1, (int)tilespot.Y);
            makeActive((int)tilespot.X - 1, (int)tilespot.Y - 1);
            makeActive((int)tilespot.X, (int)tilespot.Y - 1);
            makeActive((int)tilespot.X + 1, (int)tilespot.Y - 1);

        }
        
        /// <summary>
        /// Bounds-checked setter; tiles outside the map are ignored.
        /// </summary>
        private void makeActive(int locx, int locy)
        {
            if (locx < 0 || locx >= mapsize || locy < 0 || locy >= mapsize)
                return;

            map[locx][locy].active = true;
        }

        private void makeUnactive(int locx, int locy)
        {
            if (locx < 0 || locx >= mapsize || locy < 0 || locy >= mapsize)
                return;

            map[locx][locy].active = false;
        }
        
        /// <summary>
        /// Marks tiles in a fan: each call marks its tile and stops at walls (which stay marked),
        /// then recurses one tile forward and, while count is below 5, one tile diagonally
        /// forward-left and forward-right. At (5,5) facing (1,0) those are (6,5), (6,4) and (6,6).
        /// Straight steps with hit 0 leave count unchanged, so the centre line runs until a wall or
        /// the map edge.
        /// </summary>
        private void computeActiveTiles(int locx, int locy, Vector2 facing, int count, int hit)
        {
            if (locx < 0 || locx >= mapsize || locy < 0 || locy >= mapsize)
                return;

            // Walls are drawn but block everything behind them in this sweep.
            if (map[locx][locy].wall)
            {
                map[locx][locy].active = true;
                return;
            }

            map[locx][locy].active = true;

            Vector2 tryturn;
            // hit records recent turns: a left sets 1, or 3 if hit was already 1; a right sets 2,
            // or 4 if hit was already 2. Hit 3 blocks the right branch and hit 4 the left, so a
            // branch that just turned twice one way cannot turn back at its next step.
            if (hit != 4 && count < 5)
            {
                tryturn = getLeft(facing);
                if (locx + (int)tryturn.X >= 0 && locx + (int)tryturn.X < mapsize && locy + (int)tryturn.Y >= 0 && locy + (int)tryturn.Y < mapsize)
                    if (hit == 1)
                        computeActiveTiles(locx + (int)tryturn.X + (int)facing.X, locy + (int)tryturn.Y + (int)facing.Y, facing, count + 1, 3);
                    else
                        computeActiveTiles(locx + (int)tryturn.X + (int)facing.X, locy + (int)tryturn.Y + (int)facing.Y, facing, count + 1, 1);
            }

            if (hit != 3 && count < 5)
            {
                tryturn = getRight(facing);
                if (locx + (int)tryturn.X >= 0 && locx + (int)tryturn.X < mapsize && locy + (int)tryturn.Y >= 0 && locy + (int)tryturn.Y < mapsize)
                    if (hit == 2)
                        computeActiveTiles(locx + (int)tryturn.X + (int)facing.X, locy + (int)tryturn.Y + (int)facing.Y, facing, count + 1, 4);
                    else
                        computeActiveTiles(locx + (int)tryturn.X + (int)facing.X, locy + (int)tryturn.Y + (int)facing.Y, facing, count + 1, 2);
            }

            // Forward steps cost a count only once the branch has turned.
            if ((locx + (int)facing.X) >= 0 && (locx + (int)facing.X) < mapsize && (locy + (int)facing.Y) >= 0 && (locy + (int)facing.Y) < mapsize)
                if (hit == 0)
                    computeActiveTiles(locx + (int)facing.X, locy + (int)facing.Y, facing, count, hit);
                else
                    computeActiveTiles(locx + (int)facing.X, locy + (int)facing.Y, facing, count + 1, hit);
        }


        /// <summary>
        /// Saves the player, fruit, AI and both object arrays plus the world's own state.
        /// updateTileObjects calls it when the player first stands on a checkpoint object (id
        /// 1101); savetile then stops that object from saving again each frame.
        /// </summary>
        private void SaveCheckpoint()
        {
            savetile = tilespot;
            checkpointData.SaveAI(ai);
            checkpointData.SaveArtObjects(objects);
            checkpointData.SaveFruit(fruit);
            checkpointData.SavePlayer(numfruit, ref lastspot, face);
            checkpointData.SaveTileObjects(tileobjects);
            // The world saves its state along with this level's data.
            worldpiece.SaveCheckpoint();
            
        }

        /// <summary>
        /// Restores the saved state, then resets timers, flags, animation and camera the way
        /// ReloadContent does. Update calls it after death whenever savetile is not zero.
        /// </summary>
        private void LoadCheckpoint()
        {
            // tilespot is restored first but recomputed from the loaded position further down.
            tilespot = savetile;
            checkpointData.LoadAI(ai);
            checkpointData.LoadArtObjects(objects, Content);
            checkpointData.LoadFruit(fruit);
            checkpointData.LoadPlayer(out numfruit, ref lastspot, out face);
            checkpointData.LoadTileObjects(tileobjects);
            worldpiece.LoadCheckpoint();
            // Health is refilled: 3 on difficulty 0, otherwise 2.
            if (gamedata.difficulty == 0)
                health = 3;
            else
                health = 2;
            pause = cutscene = victory = false;
            onjournal = 0;
            start = true;
            bloom.Sepia = 0f;
            soundmanager.Stop();
            // savetile is cleared; if the checkpoint object on the restored tile is alive, the
            // next updateTileObjects pass sees the player there with a different savetile and
            // saves again.
            savetile = Vector2.Zero;
            drawgui = false;
            // Leaves first-person camera settings if the player died while in that view.
            firstPerson = false;
            resetFPS();
            fruittime = new TimeSpan();
            healthtime = new TimeSpan();
            texttime = new TimeSpan();
            textfade = new TimeSpan();
            timeLowHealth = new TimeSpan();
            textmessage = "";

            clip = skinningData.AnimationClips["Idle"];
            animationPlayer.StartClip(clip, false);

            // Recomputed from the loaded position so tile activation and collision start from the
            // right tile.
            tilespot = new Vector2((int)(lastspot.X / tilesize), (int)(lastspot.Z / tilesize));
            camsector = (int)(face / (float)Math.PI);
            action = 0;
            lastCollision = new Vector2(0, 0);
            intrap = pain = false;

            camang = face;
            camHeightAdjust = 0;
            cameraAdjust = cameraFloat = false;
            cameraPosition = lastspot;
            cameraPosition.X += 3 * (float)Math.Cos(face);
            cameraPosition.Z -= 3 * (float)Math.Sin(face);
            updateCamera(new GameTime());
            cameraLookAt = lastspot;
            cameraLookAt.Y += targetheight;
            cameraTile = new Vector2((int)(cameraPosition.X / tilesize), (int)(cameraPosition.Z / tilesize));
            lastCameraCollision = new Vector2();

            worldpiece.cameraViewNormal = Vector3.Normalize(cameraLookAt - cameraPosition);
            worldpiece.cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
            worldpiece.cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(40.0f), graphics.GraphicsDevice.Viewport.AspectRatio, 1f, 10000f);
            worldpiece.cameraViewProjection = worldpiece.cameraViewMatrix * worldpiece.cameraProjectionMatrix;
            worldpiece.cameraFrustum = new BoundingFrustum(worldpiece.cameraViewProjection);

            if (leveltoload > 0)
                drawText("Level " + leveltoload, 300, 100, 6);

            updateActiveTiles();
        }


        /// <summary>
        /// Tries to take one fruit or tree fruit for the X button. Returns 1 for fruit at Y 3 or
        /// below, 2 for fruit above Y 3 or a pickable tile object (id 5), and 0 when nothing is in
        /// reach; only the first match is taken and marked dead or advanced. inputMove raises
        /// numfruit for results 1 and 2.
        /// </summary>
        private int tryPickFruit()
        {
            float d;

            for (int i = 0; i < fruit.Length; i++)
            {
                if (fruit[i].alive)
                {
                    d = distanceIgnoreY(lastspot, fruit[i].position);
                    // Fruit within 1.5 units is taken whatever the facing.
                    if (d < 1.5f)
                    {
                        fruit[i].alive = false;
                        // Height decides the animation in inputMove: fruit above Y 3 is picked
                        // from a tree.
                        if (fruit[i].position.Y > 3f)
                            return 2;
                        else
                            return 1;
                        
                    }
                    else if (d < 3f)
                    {
                        //check front
                        d = (float)Math.Atan2(lastspot.Z - fruit[i].position.Z, fruit[i].position.X - lastspot.X);
                        // Fruit between 1.5 and 3 units must be within 0.7 rad of face; the
                        // bearing from player to fruit is wrapped into 0 to π against face.
                        if (d < 0)
                            d += MathHelper.TwoPi;
                        d = abs(d - face);
                        if (d > Math.PI)
                            d = abs(d - MathHelper.TwoPi);

                        if (d < .7)
                        {
                            fruit[i].alive = false;
                            if (fruit[i].position.Y > 3f)
                                return 2;
                            else
                                return 1;
                        }
                    }
                }
                
            }

            // Pickable objects (id 5) need action below 3 and the player within one tile.
            foreach(Object o in tileobjects)
            {
                if (o.id == 5 && o.alive && o.action < 3 && distanceIgnoreY(lastspot,o.position)<tilesize)
                {
                    // The player must stand within 3 units of the object's line: along X for
                    // angles 0 and π, along Z for π/2 and about 3π/2. Each take advances the
                    // object's action.
                    if ((o.angle == 0 || o.angle == (float)Math.PI) && Math.Abs(lastspot.X - o.position.X) < 3 || 
                        (o.angle == (float)Math.PI / 2 || range(o.angle, (float)(3 * Math.PI / 2), .1f))  && Math.Abs(lastspot.Z - o.position.Z) < 3)
                    {
                        d = (float)Math.Atan2(lastspot.Z - o.position.Z, o.position.X - lastspot.X);
                        if (d < 0)
                            d += MathHelper.TwoPi;
                        d = abs(d - face);
                        if (d > Math.PI)
                            d = abs(d - MathHelper.TwoPi);
                        // The facing cone here is wider, up to 3π/4 rad from the bearing.
                        if (d < (Math.PI*3/4))
                        {
                            o.advanceAction(false);
                            return 2;
                        }
                    }
                }
            }
            
            // 0 tells inputMove to look at other pickups instead.
            return 0;
        }

        /// <summary>
        /// Handles the A button in order: tile objects within the 3×3 tiles around the player, then
        /// art objects on the player's tile through worldpiece.tryInteract(identifier), then the
        /// world's own position test. It returns true as soon as one of them reacts.
        /// </summary>
        private bool tryInteract()
        {
            bool interact = false;
            float d, angleret;

                //the 3x3 square around the hero
                foreach (Object o in tileobjects)
                {
                    if (o.alive && adjacentTile((int)tilespot.X, (int)tilespot.Y, (int)o.tile.X, (int)o.tile.Y))
                    {
                        d = distanceIgnoreY(lastspot, o.position);
                        // Within 4 units and facing within 0.7 rad.
                        if (d < tilesize*.4)
                        {
                            angleret = (float)Math.Atan2(lastspot.Z - o.position.Z, o.position.X - lastspot.X);
                            if (angleret < 0)
                                angleret += MathHelper.TwoPi;
                            angleret = abs(angleret - face);
                            if (angleret > Math.PI)
                                angleret = abs(angleret - MathHelper.TwoPi);

                            // id 8 objects only react while at action 0; they start action 1 and
                            // also start their child.
                            if (angleret < .7 && o.id == 8 && o.action == 0)
                            {
                                o.startAction(1, false);
                                // child is an index into tileobjects and must be valid for every
                                // id 8 object.
                                if (tileobjects[o.child].action == 0)
                                    tileobjects[o.child].startAction(1, false);
                                // The child gets a fresh collision cylinder in place of its old
                                // collision shape.
                                tileobjects[o.child].clearCollision();
                                tileobjects[o.child].createCollisionCylinder(tileobjects[o.child].position.X-1, tileobjects[o.child].position.Z-1, 2);
                                interact = true;
                            }
                        }
                    }
                }

                if(!interact)
                {
                    //non array objects
                    foreach (Object o in objects)
                    {
                        // Art objects must share the player's tile, lie within 3 units and be
                        // within 0.7 rad of face.
                        if (o.alive && o.tile==tilespot)
                        {
                            d = distanceIgnoreY(lastspot, o.position);
                            if (d < tilesize*.3 )
                            {
                                angleret = (float)Math.Atan2(lastspot.Z - o.position.Z, o.position.X - lastspot.X);
                                if (angleret < 0)
                                    angleret += MathHelper.TwoPi;
                                angleret = abs(angleret - face);
                                if (angleret > Math.PI)
                                    angleret = abs(angleret - MathHelper.TwoPi);

                                if (angleret < .7 && worldpiece.tryInteract(o.identifier))
                                    interact = true;
                            }
                        }
                    }
                }


                // Last resort: the world decides from the player's position and facing.
                if(!interact)
                    interact = worldpiece.tryInteract(lastspot, face);

            return interact;
        }
        
        /// <summary>
        /// Sets action and starts the clip that belongs to it. Codes 0 to 2 (idle, walk, run) pass
        /// false as the second StartClip argument and the rest pass true; endAnimChecks watches the
        /// latter with isFinished. A code with no case, such as 5 or 7, changes action but keeps
        /// the current clip.
        /// </summary>
        private void startAnimation(int newaction)
        {
            action = newaction;

            // Codes 23 and 25 to 27 also play a whoosh sound at the player.
            switch (action)
            {
                case 0:
                    clip = skinningData.AnimationClips["Idle"];
                    animationPlayer.StartClip(clip, false);
                    break;
                case 1:
                    clip = skinningData.AnimationClips["Walk"];
                    animationPlayer.StartClip(clip, false);
                    break;
                case 2:
                    clip = skinningData.AnimationClips["Run"];
                    animationPlayer.StartClip(clip, false);
                    break;
                case 3:
                    clip = skinningData.AnimationClips["Stop"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 4:
                    clip = skinningData.AnimationClips["EatStand"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 6:
                    clip = skinningData.AnimationClips["EatWalk"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 8:
                    clip = skinningData.AnimationClips["EatRun"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 11:
                    clip = skinningData.AnimationClips["Pick"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 12:
                    clip = skinningData.AnimationClips["PickUp"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 13:
                    clip = skinningData.AnimationClips["Drop"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 14:
                    clip = skinningData.AnimationClips["Interact"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 17:
                    clip = skinningData.AnimationClips["Trapped"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 18:
                    clip = skinningData.AnimationClips["Die"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 19:
                    clip = skinningData.AnimationClips["Stab"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 20:
                    clip = skinningData.AnimationClips["RightHand"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 21:
                    clip = skinningData.AnimationClips["LeftHand"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 22:
                    clip = skinningData.AnimationClips["Finale"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 23:
                    clip = skinningData.AnimationClips["KMShadowBlast"];
                    animationPlayer.StartClip(clip, true);
                    soundmanager.playSoundEffect("fwoosh1",lastspot);
                    break;
                case 24:
                    clip = skinningData.AnimationClips["KMLaunchRavens"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 25:
                    clip = skinningData.AnimationClips["KMCatch"];
                    animationPlayer.StartClip(clip, true);
                    soundmanager.playSoundEffect("fwoosh1", lastspot);
                    break;
                case 26:
                    clip = skinningData.AnimationClips["KMShadowThrust"];
                    animationPlayer.StartClip(clip, true);
                    soundmanager.playSoundEffect("fwoosh2", lastspot);
                    break;
                case 27:
                    clip = skinningData.AnimationClips["KMShadowPunch"];
                    animationPlayer.StartClip(clip, true);
                    soundmanager.playSoundEffect("fwoosh1", lastspot);
                    break;
                case 28:
                    clip = skinningData.AnimationClips["Aftermath"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 29:
                    clip = skinningData.AnimationClips["KMDeathBlast"];
                    animationPlayer.StartClip(clip, true);
                    break;
                case 30:
                    clip = skinningData.AnimationClips["Promo"];
                    animationPlayer.StartClip(clip, true);
                    break;
            }
        }
        
        /// <summary>
        /// Spawns 4 raven projectiles (id 16) near the player, flying along face. Dead ravens are
        /// reused when one exists (fewer fly if fewer ravens follow it); otherwise 4 are appended
        /// to tileobjects.
        /// </summary>
        private void launchRavens()
        {
            // Index of the first dead raven (id 16), or −1 when none exist yet.
            int expoolloc = -1;

            // Finds the first dead raven. The pool is taken as up to 4 consecutive slots starting
            // there.
            for (int i = 0; i < tileobjects.Length && expoolloc == -1; i++)
            {
                if (tileobjects[i].id == 16 && !tileobjects[i].alive)
                    expoolloc = i;
            }

            if (expoolloc == -1)
            {
                // No dead raven: the array grows by 4 and the new ravens take their model from the
                // first id 6 object, so the level must contain one for this branch to work.
                Object[] temp = new Object[tileobjects.Length + 4];

                for (int i = 0; i < tileobjects.Length; i++)
                    temp[i] = tileobjects[i];

                // Spawns 1 unit from the player, 3 above its feet; the reuse branch below spawns 2
                // units out.
                Vector3 spawn = new Vector3();
                // camsector counts sixteenths of a turn, so camsector*(pi/4)/2 gives the camera sector
                // angle.
                spawn.X = lastspot.X + (float)Math.Cos(camsector * (float)(Math.PI * 2 / 8) / 2);
                spawn.Z = lastspot.Z - (float)Math.Sin(camsector * (float)(Math.PI * 2 / 8) / 2);
                spawn.Y = 3 + lastspot.Y;

                // The cry plays at the spawn point.
                soundmanager.playSoundEffect("cawing", spawn);
                
                Random r = new Random();

                //find a raven model to copy
                for (int i = 0; i < tileobjects.Length && expoolloc == -1; i++)
                {
                    // expoolloc is reused here to hold the index of the model source.
                    if (tileobjects[i].id == 6)
                        expoolloc = i;
                }

                for (int i = 0; i < tileobjects.Length; i++)
                    temp[i] = tileobjects[i];
                for (int i = 0; i < 4; i++ )
                {
                    // Each raven's angle is the player's face, and updateTileObjects moves ravens
                    // along their angle.
                    temp[tileobjects.Length + i] = new Object(spawn, face, 16);
                    temp[tileobjects.Length + i].position.X += 2f * (float)r.NextDouble();
                    temp[tileobjects.Length + i].position.Y += 2f * (float)r.NextDouble();
                    temp[tileobjects.Length + i].position.Z += 2f * (float)r.NextDouble();

                    // New ravens share the source object's model instance.
                    temp[tileobjects.Length + i].model = tileobjects[expoolloc].model;

                    temp[tileobjects.Length + i].startIdle();
                    temp[tileobjects.Length + i].startAction(2, true);
                    // A random update of up to one second is applied, so the four ravens start at
                    // different points of their animation.
                    GameTime g = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(r.NextDouble()));
                    temp[tileobjects.Length + i].Update(g);
                }

                // Replacing the field means any reference taken earlier to the old array no longer
                // sees the new ravens.
                tileobjects = null;
                tileobjects = temp;
            }
            else
            {
                
                Random r = new Random();

                Vector3 spawn = new Vector3();
                spawn.X = lastspot.X + 2 * (float)Math.Cos(camsector * (float)(Math.PI * 2 / 8) / 2);
                spawn.Z = lastspot.Z - 2 * (float)Math.Sin(camsector * (float)(Math.PI * 2 / 8) / 2);
                spawn.Y = 3 + lastspot.Y;

                soundmanager.playSoundEffect("cawing", spawn);

                
                // The pool stops at the array end or at the first slot that is not a raven, so
                // fewer than 4 may fly.
                for (int i = 0; i < 4 && i + expoolloc < tileobjects.Length && tileobjects[i + expoolloc].id == 16; i++)
                {
                    // Revived ravens are reset to the spawn point, the current face and a random
                    // offset of up to 2 units on each axis.
                    tileobjects[i + expoolloc].position = spawn;
                    tileobjects[i + expoolloc].angle = face;
                    tileobjects[i + expoolloc].alive = true;
                    tileobjects[i + expoolloc].position.X += 2f * (float)r.NextDouble();
                    tileobjects[i + expoolloc].position.Y += 2f * (float)r.NextDouble();
                    tileobjects[i + expoolloc].position.Z += 2f * (float)r.NextDouble();
                    tileobjects[i + expoolloc].startAction(2, true);
                    GameTime g = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(r.NextDouble()));
                    tileobjects[i + expoolloc].Update(g);
                }
            }
            

            
        }

        /// <summary>
        /// Places one shadow pit (id 15). A dead pit is reused if its animation is done or it is at
        /// action 0; otherwise the array grows by one. With clamp the pit is centred on the tile
        /// one tile ahead of the player: lastspot (23, 0, 47) and face 0 give X = 5 + 10 × (int)3.3
        /// = 35 and Z = 5 + 10 × (int)4.7 = 45. Without clamp it sits at the player.
        /// </summary>
        private void placeShadowPit(bool clamp)
        {
            int expoolloc = -1;
            int modelloc = -1;

            // The loop stops at the first dead pit; modelloc is the last pit seen up to that point
            // and supplies a model to share.
            for (int i = 0; i < tileobjects.Length && expoolloc == -1; i++)
            {
                if (tileobjects[i].id == 15)
                    modelloc = i;
                if (tileobjects[i].id == 15 && !tileobjects[i].alive)
                    expoolloc = i;
            }

            if (expoolloc == -1)
            {
                Object[] temp = new Object[tileobjects.Length + 1];

                for (int i = 0; i < tileobjects.Length; i++)
                    temp[i] = tileobjects[i];

                temp[tileobjects.Length] = new Object(lastspot, 0, 15);
                if (clamp)
                {
                    temp[tileobjects.Length].position.X = 5 + tilesize * (int)((lastspot.X + (tilesize * (float)Math.Cos(face))) / tilesize);
                    temp[tileobjects.Length].position.Z = 5 + tilesize * (int)((lastspot.Z - (tilesize * (float)Math.Sin(face))) / tilesize);
                }
                // Tile is derived from the final position, after any clamping.
                temp[tileobjects.Length].tile.X = (int)temp[tileobjects.Length].position.X / 10;
                temp[tileobjects.Length].tile.Y = (int)temp[tileobjects.Length].position.Z / 10;
                
                // The first pit ever placed loads its model and is set up through the world's
                // object loader.
                if (modelloc == -1)
                {
                    temp[tileobjects.Length].model = Content.Load<Model>("models/objects/shadowpit");
                    worldpiece.ol.loadObject(false, ref temp[tileobjects.Length]);
                }
                else
                {
                    temp[tileobjects.Length].model = tileobjects[modelloc].model;
                }

                temp[tileobjects.Length].startIdle();
                temp[tileobjects.Length].startAction(1, false);

                // The new pit is appended without any other reordering of tileobjects.
                tileobjects = temp; //makes this a no-rehash operation, but I need the pits to drop below the map.
            }
            else if (tileobjects[expoolloc].animDone() || tileobjects[expoolloc].action==0)
            {
                // A reused pit follows the same placement and clamping rules as a new one.
                tileobjects[expoolloc].position = lastspot;
                if (clamp)
                {
                    tileobjects[expoolloc].position.X = 5 + tilesize * (int)((lastspot.X + (tilesize * (float)Math.Cos(face))) / tilesize);
                    tileobjects[expoolloc].position.Z = 5 + tilesize * (int)((lastspot.Z - (tilesize * (float)Math.Sin(face))) / tilesize);
                }
                tileobjects[expoolloc].tile.X = (int)tileobjects[expoolloc].position.X / 10;
                tileobjects[expoolloc].tile.Y = (int)tileobjects[expoolloc].position.Z / 10;
                tileobjects[expoolloc].startAction(1, false);
                tileobjects[expoolloc].alive = true;
            }
        }

        private void turnTowards(double angledest)
        {
            float ad = angleDiff((float)angledest, face);

            if (angledest > face || angledest < face - Math.PI)
                ad = 4 * ad + strAdjust;
            else
                ad = -(4 * ad + strAdjust);
            
            if (Math.Abs(ad) < .015)
                face = (float)angledest;
            else
                face += ad; 
        }

        /// <summary>
        /// Snaps face to the bearing toward target when the raw difference is over 0.1 rad; the
        /// difference is not wrapped, so angles near 0 and near 2π count as far apart.
        /// </summary>
        public void pointAt(Vector3 target)
        {
            float angleret = (float)Math.Atan2(lastspot.Z - target.Z, target.X - lastspot.X);
            if (angleret < 0)
                angleret += MathHelper.TwoPi;
            if (abs(angleret - face) > .1f)
                face = angleret;
        }

        /// <summary>
        /// One frame of gamepad handling for the player. Most buttons act only when newly pressed
        /// (down now, up in oldgpadstate), and each is usually limited to certain values of action.
        /// The left stick then steers and chooses walk, run or stop. Update calls this only while
        /// the player is alive and the game is neither paused nor in a cutscene.
        /// </summary>
        private void inputMove(GamePadState gpad)
        {
            bool aniupdated = false;
            
            // Start pauses once it reads down in both this and the previous state.
            if (gpad.IsButtonDown(Buttons.Start) &&
                oldgpadstate.IsButtonDown(Buttons.Start))
            {
                StartPause();
            }
            // Back toggles the HUD; the block inside also needs RightShoulder and B newly pressed
            // with the left trigger above 0.8 in the previous state.
            if (gpad.IsButtonDown(Buttons.Back) &&
                 oldgpadstate.IsButtonUp(Buttons.Back))
            {
                //add inventory, goals, journal items here
                drawgui = !drawgui;

                //cheat code --> for inspect cam
                if (gpad.IsButtonDown(Buttons.Back) && oldgpadstate.IsButtonUp(Buttons.Back)
                        && gpad.IsButtonDown(Buttons.RightShoulder) && oldgpadstate.IsButtonUp(Buttons.RightShoulder)
                        && gpad.IsButtonDown(Buttons.B) && oldgpadstate.IsButtonUp(Buttons.B))
                {
                    if (oldgpadstate.Triggers.Left > .8f)
                        hideyou = !hideyou;
                }

            }
            //X picks fruit
            if (gpad.IsButtonDown(Buttons.X) &&
                oldgpadstate.IsButtonUp(Buttons.X))
            {
                //case 0:// not doing anything = Pick fruit
                //case 3:// just finished eating - now just standing still
                if (action == 0 || action == 3)
                {
                    // Only idle (0) or stopped (3) players pick things up.
                    int pick = tryPickFruit();
                    //Pick up fruit on ground
                    if (pick == 1)
                    {
                        numfruit++;
                        fruittime = new TimeSpan(0, 0, 1);
                        drawgui = true;
                        startAnimation(12);

                    }
                    //Pick fruit from tree
                    else if (pick == 2)
                    {
                        numfruit++;
                        drawgui = true;
                        fruittime = new TimeSpan(0, 0, 1);
                        startAnimation(11);
                    }
                    else
                    {
                        // Other pickups are scanned when no fruit was taken; every matching object
                        // in the loop is handled, not only the first.
                        for (int i = 0; i < objects.Length; i++)
                        {
                            // Journal pages use a 1-based identifier: page 5 sets collectibles[4],
                            // and an award fires once every page is found.
                            if (objects[i].id == 11 && objects[i].alive && distanceIgnoreY(lastspot, objects[i].position) < tilesize*.3)
                            {
                                objects[i].alive = false;
                                startAnimation(12);

                                int page = int.Parse(objects[i].identifier);
                                drawText("Found Collectible: Journal Page " + page, 300, 100, 5);
                                gamedata.collectibles[page-1] = true;
                                if (gamedata.collectiblesComplete())
                                    awards.ProcAward(32);
                            }
                            else if (leveltoload == 9 && objects[i].id == 14 && objects[i].alive && objects[i].child!=-2)
                            {
                                // The wand (id 14) in level 9 is taken from a point 15 units
                                // behind its holder: with the holder facing 0 at (100, 0, 50),
                                // that point is (85, 0, 50), and the player must be within 4 units
                                // of it.
                                Vector3 t = new Vector3();
                                t.X = -tilesize * 1.5f * (float)Math.Cos(ai[objects[i].child].face) + ai[objects[i].child].position.X;
                                t.Z = tilesize * 1.5f * (float)Math.Sin(ai[objects[i].child].face) + ai[objects[i].child].position.Z;

                                if (distanceIgnoreY(lastspot, t) < tilesize * .4f)
                                {
                                    // child −2 marks the wand as held by the player; DrawMaster
                                    // then draws it in the player's hand.
                                    objects[i].child = -2;
                                    startAnimation(12);
                                }
                            }
                            else if (objects[i].id == 28 && objects[i].alive && distanceIgnoreY(lastspot, objects[i].position)<tilesize*.3)
                            {
                                startAnimation(12);
                                objects[i].alive = false;
                            }
                            else if (objects[i].id == 32 && objects[i].alive && objects[i].action<2)
                            {
                                // Fruit vines (id 32) give fruit while their action is below 2,
                                // advancing one step per pick.
                                if (distanceIgnoreY(lastspot, objects[i].position) < tilesize * .3)
                                {
                                    numfruit++;
                                    drawgui = true;
                                    fruittime = new TimeSpan(0, 0, 1);
                                    startAnimation(11);
                                    objects[i].advanceAction(false);
                                }
                            }
                            else if (objects[i].id == 36 && objects[i].alive && distanceIgnoreY(lastspot, objects[i].position) < tilesize * .3)
                            {
                                // The book (id 36) disappears and shows its text for ten seconds.
                                objects[i].alive = false;
                                drawText("Book - Right-Right-Left-Right-Right", 100, 100, 10);
                            }
                        }
                    }
                    // Keeps the fruit array longer than numfruit so each carried fruit has a slot
                    // to be dropped into. With 3 slots and numfruit 4, the array grows to 5: slots
                    // 0 to 2 are copied and slots 3 and 4 are new.
                    if (numfruit > fruit.Length)
                    {
                        //handle edge case
                        if (numfruit == 1 && pick!=0)
                        {
                            fruit = new Fruit[2];
                            fruit[0] = new Fruit();
                            fruit[1] = new Fruit();
                        }
                        else
                        {

                            Fruit[] temp = new Fruit[numfruit + 1];
                            for (int i = 0; i < numfruit - 1; i++)
                            {
                                temp[i] = fruit[i];
                            }
                            temp[numfruit - 1] = new Fruit();
                            temp[numfruit] = new Fruit();
                            fruit = temp;
                        }
                    }
                }
            }
            //B drops fruit
            if (gpad.IsButtonDown(Buttons.B) &&
                oldgpadstate.IsButtonUp(Buttons.B) && numfruit > 0)
            {
                //case 0:// not doing anything = drop fruit
                //case 1:// walking, drop onto ground
                //case 3:// just finished eating - now just standing still
                if (action == 0 || action == 1 || action == 3)
                {
                    // Dropping works while idle, walking or stopped; the fruit lands 1 unit ahead
                    // along face.
                    numfruit--;
                    startAnimation(13);
                    fruittime = new TimeSpan(0, 0, 1);
                    drawgui = true;
                    // The first dead slot is reused; if none exists the array grows by one.
                    bool placed = false;

                    for (int i = 0; i < fruit.Length; i++)
                    {
                        if (!fruit[i].alive)
                        {
                            fruit[i].alive = true;
                            fruit[i].position = lastspot;
                            fruit[i].position.X += (float)Math.Cos(face);
                            fruit[i].position.Z -= (float)Math.Sin(face);
                            placed = true;
                            break;
                        }
                    }
                    if (!placed)
                    {
                        Fruit[] temp = new Fruit[fruit.Length + 1];
                        for (int i = 0; i < fruit.Length; i++)
                        {
                            temp[i] = fruit[i];
                        }
                        temp[fruit.Length] = new Fruit(lastspot, 0);
                        temp[fruit.Length].position.X += (float)Math.Cos(face);
                        temp[fruit.Length].position.Z -= (float)Math.Sin(face);
                        temp[fruit.Length].alive = true;
                        fruit = temp;
                    }
                }
            }
            //Y eats fruit
            if (gpad.IsButtonDown(Buttons.Y) &&
                oldgpadstate.IsButtonUp(Buttons.Y) && numfruit > 0 && health<(3-gamedata.difficulty)) 
            {

                
                // Eating needs a fruit and health below the maximum of 3 − difficulty.
                aniupdated = false;
                // Standing eats with its own clip; walking and running switch to 5 or 7 and keep
                // the clip, and endAnimChecks moves to the eating walk or run once the current
                // clip finishes.
                if (action == 0 || action == 3)
                {
                    startAnimation(4);
                    aniupdated = true;
                }
                else if (action == 1)
                {
                    action = 5;
                    // resetFinished makes endAnimChecks wait for the next completion of the
                    // current clip rather than an earlier one.
                    animationPlayer.resetFinished();
                    aniupdated = true;
                }
                else if (action == 2)
                {
                    action = 7;
                    animationPlayer.resetFinished();
                    aniupdated = true;
                }

                if (aniupdated)
                {
                    // Eating fills health to the maximum: 3 on difficulty 0, 2 on difficulty 1.
                    if (gamedata.difficulty == 0)
                        health = 3;
                    else if (gamedata.difficulty == 1)
                        health = 2;
                    numfruit--;
                    drawgui = true;
                    healthtime = new TimeSpan(0, 0, 1);
                    timeLowHealth = new TimeSpan();

                    gamedata.fruitEaten++;
                    // The award fires on exactly the thirtieth fruit eaten.
                    if(gamedata.fruitEaten==30)
                        awards.ProcAward(256);
                }
            }
            //interact (Button A) action = 14
            if (gpad.IsButtonDown(Buttons.A) && oldgpadstate.IsButtonUp(Buttons.A))
            {
                // Interaction is allowed while idle, stopped or eating standing.
                if (action == 0 || action == 3 || action == 4)
                {
                    // Inside the map tryInteract runs first; outside it only the world is asked.
                    if (tilespot.X >= 0 && tilespot.Y >= 0 && tilespot.X < mapsize && tilespot.Y < mapsize)
                    {
                        if (tryInteract())
                            startAnimation(14);
                        else if(worldpiece.tryInteract(lastspot,face))
                            startAnimation(14);
                        else
                        {
                            // With the wand in hand (child −2) and ai[0] of aid 3 within 4 units,
                            // A stabs: the creature starts action 14 and the wand's child goes
                            // back to 0.
                            if (ai != null && ai.Length>0 && ai[0]!=null && ai[0].aid == 3 && 
                                distanceIgnoreY(ai[0].position,lastspot)<tilesize*.4)
                            {
                                for (int i = 0; i < objects.Length; i++)
                                {
                                    if (objects[i].id == 14 && objects[i].child == -2)
                                    {
                                        startAnimation(19);
                                        ai[0].startAction(14, false);
                                        objects[i].child = 0;
                                        soundmanager.playSoundEffect("roar",ai[0].position);
                                    }
                                }
                            }
                        }
                    }
                    else if (worldpiece.tryInteract(lastspot, face))
                    {
                        startAnimation(14);
                    }
                    
                }
            }

            //press the right thumb stick (firstPerson camera)
            if (gpad.Buttons.RightStick == ButtonState.Pressed)
            {
                // Toggles on the press only, not while held.
                if (oldgpadstate.Buttons.RightStick == ButtonState.Released)
                {
                    firstPerson = !firstPerson;
                    if (!firstPerson)
                        resetFPS();
                    else
                    {
                        // First person pulls the camera to 1 unit, raises the focus to 5 and hides
                        // the player model.
                        camdistance = 1;
                        minCamDistance = .2f;
                        targetheight = 5f;
                        hideyou = true;
                    }
                }
            }
            
            //trigger left useSpell
            if (gpad.Triggers.Left > .8f && oldgpadstate.Triggers.Left < .3f && action!=21)
            {
                // Raven spell: left trigger newly past 0.8 (it was below 0.3) in level 10, or in
                // level 9 with X beyond 250 and Y below 100.
                if ((gamedata.currentlevel == 9 && lastspot.X > tilesize * 25 && lastspot.Y<tilesize*10) ||
                    gamedata.currentlevel == 10)
                {
                    launchRavens();
                    startAnimation(21);
                }
            }
            // Shadow pit, same area rule: on the ground (Y 0 or below) it is clamped to the tile
            // ahead, above the ground it is dropped at the player.
            if (action != 20 && gpad.Triggers.Right > .8f)
            {
                if (oldgpadstate.Triggers.Right < .3f)
                {
                    if ((gamedata.currentlevel == 9 && lastspot.X > tilesize * 25 && lastspot.Y < tilesize * 10) ||
                        gamedata.currentlevel == 10)
                    {
                        if (lastspot.Y > 0)
                        {
                            placeShadowPit(false);
                        }
                        else
                        {
                            placeShadowPit(true);
                        }
                        startAnimation(20);
                    }
                }
            }

            // Level 10 melee near Z 0 (Z below 10): the nearest living creature within 400 units
            // is found first. Within 9 units it is blasted (player 23, creature 17), within 12 it
            // is caught (player 25, creature 16), and beyond that nothing happens.
            if (action<4 && gamedata.currentlevel == 10 && lastspot.Z < tilesize && gpad.IsButtonDown(Buttons.LeftShoulder) &&
                    oldgpadstate.IsButtonUp(Buttons.LeftShoulder))
            {
                // free.inta holds the nearest index (−1 for none) and free.floata its distance.
                free.inta = -1;
                free.floata = 400;
                free.floatb = 0;
                for (int i = 0; i < ai.Length; i++)
                {
                    if (!ai[i].isDying() && ai[i].alive)
                    {
                        free.floatb = distanceIgnoreY(lastspot, ai[i].position);
                        if (free.floatb < free.floata)
                        {
                            free.floata = free.floatb;
                            free.inta = i;
                        }
                    }
                }

                if (free.inta >= 0)
                {
                    if (free.floata < tilesize*.9)
                    {
                        startAnimation(23);
                        ai[free.inta].startAction(17, false);
                        ai[free.inta].pointAt(lastspot);
                        face = worldpiece.pointAt(ai[free.inta].position, lastspot, face);
                    }
                    else if (free.floata < tilesize * 1.2)
                    {
                        startAnimation(25);
                        ai[free.inta].startAction(16, false);
                        ai[free.inta].pointAt(lastspot);
                        face = worldpiece.pointAt(ai[free.inta].position, lastspot, face);
                    }
                }
            }
            // The right shoulder uses the same search but reaches only 11 units and plays the
            // punch (player 27, creature 15).
            if (action < 4 && gamedata.currentlevel == 10 && lastspot.Z < tilesize && gpad.IsButtonDown(Buttons.RightShoulder) &&
                    oldgpadstate.IsButtonUp(Buttons.RightShoulder))
            {
                free.inta = -1;
                free.floata = 400;
                free.floatb = 0;
                for (int i = 0; i < ai.Length; i++)
                {
                    if (!ai[i].isDying() && ai[i].alive)
                    {
                        free.floatb = distanceIgnoreY(lastspot, ai[i].position);
                        if (free.floatb < free.floata)
                        {
                            free.floata = free.floatb;
                            free.inta = i;
                        }
                    }
                }

                if (free.inta >= 0 && free.floata < tilesize * 1.1)
                {
                    startAnimation(27);
                    ai[free.inta].startAction(15, false);
                    ai[free.inta].pointAt(lastspot);

                    face = worldpiece.pointAt(ai[free.inta].position, lastspot, face);
                }
            }
            

            //move forward
            //Case 0: // not doing anything on the ground
            //Case 3: // just finished eating - now just standing still
            //Case 4: // just finished eating - now just standing still
            if (gpad.ThumbSticks.Left.Length() > .1f)
            {
                // Stick angle from atan2, 0 pointing right and π/2 up, moved into 0 to 2π.
                double angle = Math.Atan2(gpad.ThumbSticks.Left.Y, gpad.ThumbSticks.Left.X); //-Pi and Pi
                if (angle < 0)
                {
                    angle += (Math.PI * 2.0);
                }
                // Turns the stick angle into a world heading: adding camang − π/2 makes stick-up
                // equal camang, so pushing up moves away from the camera.
                angle += camang - Math.PI / 2;

                if (firstPerson)
                {
                    // First person moves along the stick heading without turning the player.
                    moveDirection = new Vector2((float)Math.Cos(angle), -(float)Math.Sin(angle));
                }
                else
                {
                    // Third person turns face toward the heading by one eighth of the gap, capped
                    // at 0.2 rad per frame: a gap of 0.8 gives a 0.1 turn, a gap of 3 gives 0.2.
                    face = clampFloat(angleDiff((float)angle, face), -1.6f, 1.6f) / 8 + face;

                    if (face < 0)
                    {
                        face += MathHelper.TwoPi;
                    }
                    else if (face > MathHelper.TwoPi)
                    {
                        face -= MathHelper.TwoPi;
                    }
                }

                // Past 0.8 the player runs, between 0.1 and 0.8 it walks; both start their clip
                // only when the state changes.
                if (gpad.ThumbSticks.Left.Length() > .8f)
                {
                    if (action == 0 || action == 3 || action == 4)
                    {
                        startAnimation(2);
                        aniupdated = true;
                    }
                    //case 1: // move forward
                    //case 5: // move forward after eating
                    //case 6: // move forward after eating
                    else if (action == 1 || action == 5 || action == 6)
                    {
                        startAnimation(2);
                        aniupdated = true;
                    }
                }
                else
                {
                    //Case 0: // not doing anything on the ground
                    //Case 3: // just finished eating - now just standing still
                    //Case 4: // just finished eating - now just standing still
                    if (action == 0 || action == 3 || action == 4)
                    {
                        startAnimation(1);
                        aniupdated = true;
                    }
                    //case 2:// Run
                    //case 7:// Run after eating
                    //case 8:// Run after eating
                    else if (action == 2 || action == 7 || action == 8)
                    {
                        startAnimation(1);
                        aniupdated = true;
                    }
                }

            }
            else
            {
                //case 1: // move forward
                //case 5: // move forward after eating
                //case 6: // move forward after eating
                //case 2:// Run
                //case 7:// Run after eating
                //case 8:// Run after eating

                if (action == 1 || action == 2 || (action >= 5 && action <= 8))
                {
                    // Releasing the stick while walking, running or eating on the move plays the
                    // stop clip.
                    startAnimation(3);

                }
            }

            // Stored at the end, so every test above compared against the previous frame.
            oldgpadstate = gpad;
            
        }

        /// <summary>
        /// Moves finished one-shot states on: eating while standing and the stop clip go to idle,
        /// eating while walking or running go to their looping eat clips and then back to walk or
        /// run, and picks, drops, interactions and spells return to idle. Update calls it every
        /// unpaused frame right after updateMove.
        /// </summary>
        private void endAnimChecks()
        {
            //case 3:// just finished eating - now just standing still
            if (action == 3 && animationPlayer.isFinished())
            {
                startAnimation(0);
            }
            //case 5: // move forward after eating
            else if (action == 5 && animationPlayer.isFinished())
            {
                startAnimation(6);
            }
            //case 7:// Run after eating
            else if (action == 7 && animationPlayer.isFinished())
            {
                startAnimation(8);
            }
            //case 4: // just finished eating - now just standing still
            else if (action == 4 && animationPlayer.isFinished())
            {
                startAnimation(0);
            }
            //case 6: // move forward after eating
            else if (action == 6 || action==28)// Aftermath)
            {
                if (animationPlayer.isFinished())
                {
                    startAnimation(1);
                }
            }
            //case 8:// Run after eating
            else if (action == 8 && animationPlayer.isFinished())
            {
                startAnimation(2);
            }
            //case 11:// Pick 
            //case 12:// PickUp
            //case 13:// Drop 
            else if (action == 11 || action == 12 || action == 13)
            {
                if (animationPlayer.isFinished())
                {
                    startAnimation(0);
                }

            }
            //case 14:// Interact
            //case 19:// Stab
            //case 20:// Disalow Maze Traversal
            //case 21:// Enable Maze Traversal
            else if (action == 14 || action == 19 || action == 20 || action == 21 || (action >= 23 && action <= 27) || action == 29)
            {
                if (animationPlayer.isFinished())
                {
                    startAnimation(0);
                }
            }

            else if (action == 22 && animationPlayer.isFinished())
            {
                // The finale clip ends in a walk with the player turned a quarter turn.
                startAnimation(1);
                face += (float)(Math.PI / 2);

            }
        }
        
        /// <summary>
        /// Returns where the player wants to be this frame. Speed is per frame, not scaled by
        /// elapsed time: 0.1 when walking, 0.23 (0.25 in trial mode) when running on difficulty 0
        /// and 0.21 otherwise, and 0 in every other state. Y comes from the height map.
        /// characterCollision decides the final position.
        /// </summary>
        private Vector3 updateMove()
        {
            
            //where is the player hoping to be
            Vector3 newspot = new Vector3();
            float speed = 0f;
            switch(action)
            {
                case 1:// move forward
                case 5:// move forward after eating
                case 6:// move forward after eating
                    speed = .1f;
                    break;
                case 2:// Run
                case 7:// Run after eating
                case 8:// Run after eating
                    if (gamedata.difficulty == 0)
                    {
                        speed = .23f;
                        if (Guide.IsTrialMode)
                        speed = .25f;

                    }
                    else
                        speed = .21f;
                    break;
            }

            // First person moves along the stick direction; third person along face.
            if(firstPerson)
            {
                newspot.X = lastspot.X + moveDirection.X *speed;
                newspot.Z = lastspot.Z + moveDirection.Y * speed;
            }
            else
            {
                newspot.X = lastspot.X + (float)Math.Cos(face) * speed;
                newspot.Z = lastspot.Z - (float)Math.Sin(face) * speed;
            }
            newspot.Y = lastspot.Y;

            //here's where the height map stuff goes --- override NewSpot.Y
            
            int tileX = (int)Math.Floor(newspot.X)/10;
            int tileZ = (int)Math.Floor(newspot.Z)/10;
            if (newspot.X < 0)
                tileX = -1;
            if (newspot.Z < 0)
                tileZ = -1;

            // Inside the map and below Y 10 the tile's own height map gets coordinates local to
            // that tile: X 23.4 becomes local 3.4 on tile 2.
            if (tileX >= 0 && tileX < mapsize && tileZ >= 0 && tileZ < mapsize && lastspot.Y<tilesize)
                newspot.Y = map[tileX][tileZ].heightmap(newspot.X-tileX*tilesize,newspot.Z-tileZ*tilesize,tilesize);
            else        
                newspot.Y = worldpiece.heightmap(newspot.X, newspot.Y, newspot.Z);

            return newspot;

        }
        
        private Vector2 mapCollision(float x, float y, float z, float oldx, float oldz, int mode)
        {
            Vector2 result;
            int mapx, mapy;
            float modx, mody, oldmodx, oldmody;
            mapx = (int)(x / tilesize);
            mapy = (int)(z / tilesize);
            modx = x / tilesize - mapx;
            mody = z / tilesize - mapy;
            oldmodx = oldx / tilesize - mapx;
            oldmody = oldz / tilesize - mapy;

            if (x >= 0 && x < mapsize * tilesize && z >= 0 && z < mapsize * tilesize && (y < tilesize))
            {
                if (mode == 0)
                    result = map[mapx][mapy].collisionC(modx, mody, oldmodx, oldmody);
                else
                    result = map[mapx][mapy].collisionV(modx, mody, oldmodx, oldmody);
            }
            else
            {
                if (mode == 0)
                    result = worldpiece.camCollision(x, y, z, oldx, oldz);
                else
                    result = worldpiece.mapCollision(x, y, z, 0, oldmodx, oldmody);
            }

            return result;
        }
        
        
        /// <summary>
        /// 2D circle similar to face
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="oldx"></param>
        /// <param name="oldz"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        private Vector2 mapCollisionCircle(float x, float y, float z, float rad, float oldx, float oldz, int mode)
        {
            // Inside the map and below Y 10, tests a circle against the tile holding the point and
            // the three neighbours on the side of the tile the point is in, returning the first
            // non-zero push axis. Point (23, 0, 47) is at local (3, 7) of tile (2, 4), so tiles
            // (2,4), (2,5), (1,4) and (1,5) are tested. Elsewhere the world's own collision
            // answers. Mode 0 uses the camera test and any other mode the character test.
            if (x >= 0 && x < mapsize * tilesize && z >= 0 && z < mapsize * tilesize && y < tilesize)
            {
                int t1, t2;
                float moda, modb, oldmoda, oldmodb;
                Vector2 res = Vector2.Zero;

                t1 = (int)(x / tilesize);
                t2 = (int)(z / tilesize);

                moda = x - t1*10;
                modb = z - t2*10;
                
                // Allocated once and reused on every call.
                if (maptocheck == null)
                    maptocheck = new Vector2[4];

                maptocheck[0] = new Vector2(t1, t2);
                // The local position decides which neighbours are close enough to matter.
                if (modb < 5f)
                {
                    maptocheck[1] = new Vector2(t1, t2 - 1);
                    if (moda > 5f)
                    {
                        maptocheck[2] = new Vector2(t1 + 1, t2);
                        maptocheck[3] = new Vector2(t1 + 1, t2 - 1);
                    }
                    else
                    {
                        maptocheck[2] = new Vector2(t1 - 1, t2);
                        maptocheck[3] = new Vector2(t1 - 1, t2 - 1);
                    }
                }
                else
                {
                    maptocheck[1] = new Vector2(t1, t2 + 1);
                    if (moda > 5f)
                    {
                        maptocheck[2] = new Vector2(t1 + 1, t2);
                        maptocheck[3] = new Vector2(t1 + 1, t2 + 1);
                    }
                    else
                    {
                        maptocheck[2] = new Vector2(t1 - 1, t2);
                        maptocheck[3] = new Vector2(t1 - 1, t2 + 1);
                    }
                }
                // Stops at the first tile that pushes; later tiles are not consulted.
                for (int i = 0; i < 4 && res == Vector2.Zero; i++)
                {
                    // Neighbours outside the map are skipped; the loop still tries the remaining
                    // ones.
                    if (maptocheck[i].X >= 0 && maptocheck[i].X < mapsize && maptocheck[i].Y >= 0 && maptocheck[i].Y < mapsize)
                    {

                        // Each tile receives coordinates local to itself, for both the new and the
                        // old position.
                        moda = x - (int)maptocheck[i].X * 10;
                        modb = z - (int)maptocheck[i].Y * 10;
                        oldmoda = oldx - (int)maptocheck[i].X * 10;
                        oldmodb = oldz - (int)maptocheck[i].Y * 10;
                        if (mode == 0)
                            res = map[(int)maptocheck[i].X][(int)maptocheck[i].Y].collisionCCircle(moda, modb, rad, oldmoda, oldmodb);
                        else
                            res = map[(int)maptocheck[i].X][(int)maptocheck[i].Y].collisionVCircle(moda, modb, rad, oldmoda, oldmodb);
                    }
                }
                return res;
            }
            else
            {
                if (mode == 0)
                    return worldpiece.camCollision(x, y, z, oldx, oldz);
                else
                    return worldpiece.mapCollision(x, y, z, rad, oldx, oldz);
            }
        }

        /// <summary>
        /// Moves the player from oldspot toward newspot, pushing out of walls, tile objects, art
        /// objects and creatures one collision at a time. It repeats until a pass finds nothing;
        /// after more than five pushes it returns oldspot and the player does not move.
        /// </summary>
        private Vector3 characterCollision(Vector3 oldspot, Vector3 newspot)
        {
            // No movement means nothing to resolve.
            if (oldspot == newspot)
                return newspot;

            bool collision = false;
            Vector2 axis = Vector2.Zero;
            // Per-axis movement this frame; each push moves the result that far along the axis.
            Vector2 difference = new Vector2(abs(newspot.X - oldspot.X), abs(newspot.Z - oldspot.Z));
            Vector3 result = newspot;

            int counter = 0;
            do
            {
                collision = false;
                axis = Vector2.Zero;

                if (counter > 5)
                {
                    return oldspot;
                }


                // Walls first, with a 0.5 radius for the player.
                axis = mapCollisionCircle(result.X, result.Y, result.Z, .5f, oldspot.X, oldspot.Z, 1);
                // Objects are only tested below Y 9, so a player on raised ground ignores them.
                if (axis.LengthSquared() == 0 && newspot.Y < 9f)
                {
                    foreach (Object o in tileobjects)
                    {
                        if (o.alive && o.canCollide() && axis.LengthSquared()==0)
                        {
                            // Tile objects count when on a tile next to the player or when their
                            // tile lies outside the map.
                            if(adjacentTile((int)tilespot.X,(int)tilespot.Y,(int)o.tile.X,(int)o.tile.Y) ||o.tile.X<0 || o.tile.X>=mapsize || o.tile.Y<0 ||o.tile.Y>=mapsize)
                                axis = o.checkCollisionCircle(result.X, result.Z, .5f, oldspot.X, oldspot.Z);
                        }
                    }
                }
                
                if (axis.LengthSquared() == 0 && newspot.Y < 9f)
                {
                    foreach (Object o in objects)
                    {
                        if (o.alive && o.canCollide() && axis.LengthSquared() == 0 && adjacentTile((int)tilespot.X, (int)tilespot.Y, (int)o.tile.X, (int)o.tile.Y))
                        {
                            axis = o.checkCollisionCircle(result.X, result.Z, .5f, oldspot.X, oldspot.Z);
                        }
                    }
                }
                
                // Creatures are skipped when the player's Z is negative.
                if (axis.LengthSquared() == 0 && lastspot.Z >= 0)
                {
                    foreach (AI a in ai)
                    {
                        if (a.alive && !a.isDying() && axis.LengthSquared() == 0 )
                            if (adjacentTile((int)tilespot.X, (int)tilespot.Y, (int)(a.position.X / tilesize), (int)(a.position.Z / tilesize)))
                                axis = a.co.checkCollisionCircle(result.X, result.Z, .5f, oldspot.X, oldspot.Z);
                    }
                }

                if (axis.LengthSquared() != 0)
                {
                    collision = true;
                    counter++;
                    // A unit axis comes from a circle-circle test and is applied directly.
                    if (abs(axis.Length() - 1) < .01) //CircleCircleCollision ONLY
                    {
                        result.X += axis.X * difference.X;
                        result.Z += axis.Y * difference.Y;
                        lastCollision = axis;
                    }
                    else if (axis.X == lastCollision.X || axis.Y == lastCollision.Y) //hotfix
                    {
                        // Repeats the previous push from newspot instead of adding to result.
                        result.X = newspot.X + lastCollision.X * difference.X;
                        result.Z = newspot.Z + lastCollision.Y * difference.Y;
                    }
                    else
                    {
                        result.X += axis.X * difference.X;
                        result.Z += axis.Y * difference.Y;
                        lastCollision = axis;
                    }
                }

            } while (collision);
            

            // The resolved position; Update recomputes tilespot from it.
            return result;
        }

        /// <summary>
        /// Runs each live tile object by id for one frame: hedge damage, buttons and spike traps
        /// set off by fruit, trap kills, ravens flying and hurting creatures, pits expiring and
        /// checkpoints. It then steps each animated object's animation. It returns whether the
        /// player touches a hedge this frame, and Update clears pain when it does not.
        /// </summary>
        private bool updateTileObjects(GameTime gameTime, Vector3 oldspot)
        {
            bool isHit = false;
            bool intrapnow = false;
            foreach (Object o in tileobjects)
            {
                if (o.alive) //check the hit detection parts here 
                {
                    if (o.id == 1) //hedge in maze
                    {
                        // Hedge reach: at angle 0 the player must be within 1 unit on Z and 5 on
                        // X; at π/2 the other way round.
                        if ((o.angle == 0 && range(lastspot.Z, o.position.Z, 1) && range(lastspot.X, o.position.X, 5))
                            || (o.angle == (float)Math.PI / 2 && range(lastspot.Z, o.position.Z, 5) && range(lastspot.X, o.position.X, 1)))
                        {
                            isHit = true;
                            // pain limits damage to one point per contact.
                            if (!pain)
                            {
                                pain = true;
                                health -= 1;
                                healthtime = new TimeSpan(0, 0, 2);
                                drawgui = true;
                                soundmanager.playSoundEffect("gasp", oldspot);
                            }
                        }
                    }
                    else if (o.id == 2) //button
                    {
                        // Buttons (id 2) at action 0 are pressed by a live fruit within 3 units;
                        // the fruit is used up and the linked child, if any, advances too.
                        if (o.action == 0)
                        {
                            for (int i = 0; i < fruit.Length; i++)
                            {
                                //check the fruit for collision
                                if (fruit[i].alive && distanceIgnoreY(fruit[i].position, o.position) < tilesize * .3)
                                {
                                    o.advanceAction(false);
                                    if (o.child >= 0)
                                    {
                                        tileobjects[o.child].advanceAction(false);
                                    }
                                    fruit[i].alive = false;
                                    break;
                                }
                            }
                        }
                    }
                    else if (o.id == 4)
                    {
                        // Spike traps (id 4): at action 0 a fruit in the trap's strip (2 by 5
                        // units either side, by orientation) advances it and is used up.
                        if (o.action == 0)
                        {
                            for (int i = 0; i < fruit.Length; i++)
                            {
                                //check the fruit for collision
                                if (fruit[i].alive)
                                {
                                    if ((o.angle == 0 && range(fruit[i].position.Z, o.position.Z, tilesize * .2f) && range(fruit[i].position.X, o.position.X, tilesize / 2))
                                        || (o.angle == (float)Math.PI / 2 && range(fruit[i].position.Z, o.position.Z, tilesize / 2) && range(fruit[i].position.X, o.position.X, tilesize * .2f)))
                                    {
                                        o.advanceAction(false);
                                        fruit[i].alive = false;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (!intrap && o.action == 1 && o.animDone())
                        {
                            // Once action 1 has finished animating, a player who steps into the
                            // strip (0.5 by 6 or 6 by 1 units, by orientation) dies at once,
                            // unless they were already inside last frame.
                            if ((o.angle == (float)Math.PI / 2 && range(lastspot.Z, o.position.Z, tilesize * .05f) && range(lastspot.X, o.position.X, tilesize * .6f))
                                || (o.angle == 0 && range(lastspot.Z, o.position.Z, tilesize * .6f) && range(lastspot.X, o.position.X, tilesize * .1f)))
                            {
                                // The Trapped clip replaces Die, and the reset timer starts the
                                // death countdown in Update.
                                health = 0;
                                startAnimation(17);
                                timeinlevel = new TimeSpan(0);
                                o.startAction(2, false);
                            }
                        }
                        else if (o.action == 2 && o.animDone()) //clean death code
                        {
                            // After the kill animation the trap loops action 0 again.
                            o.startAction(0, true);
                        }

                        //remember whether the player stands in the trap
                        if ((o.angle == (float)Math.PI / 2 && range(lastspot.Z, o.position.Z, tilesize * .05f) && range(lastspot.X, o.position.X, tilesize * .6f))
                                || (o.angle == 0 && range(lastspot.Z, o.position.Z, tilesize * .6f) && range(lastspot.X, o.position.X, tilesize*.1f)))
                        {
                            // Same strip as the kill test; the result becomes intrap for the next
                            // frame.
                            intrapnow = true;
                        }
                    }
                    else if (o.id == 6)
                    {
                        // id 6 objects wake when the player comes within 15 units and turn toward
                        // them; after action 3 ends they loop action 0 again.
                        if (o.action == 0)
                        {
                            if (distanceIgnoreY(lastspot, o.position) < tilesize * 1.5f)
                            {
                                o.advanceAction();
                                o.angle = (float)Math.Atan2(o.position.Z - lastspot.Z, lastspot.X - o.position.X);
                            }
                        }
                        else if (o.action == 3)
                        {
                            if (o.animDone())
                            {
                                o.startAction(0, true);
                            }
                        }
                    }
                    else if(o.id == 7)
                    {
                        if (o.action == 1)
                        {
                            if (o.animDone())
                            {
                                // id 7: after action 1 ends, the player leaving the object's 10 by
                                // 10 square (inside last frame, outside now) starts action 2 and
                                // gives the object a solid square.
                                if (!CollisionObject.RectCircleCollide(o.position.X - 5, o.position.Z - 5, tilesize, tilesize, lastspot.X, lastspot.Z, .5f) &&
                                      CollisionObject.RectCircleCollide(o.position.X - 5, o.position.Z - 5, tilesize, tilesize, oldspot.X, oldspot.Z, .5f))
                                {
                                    //Player has left the building
                                    o.startAction(2, true);
                                    o.clearCollision();
                                    o.createCollisionRect(o.position.X - 5, o.position.Z - 5, tilesize, tilesize);
                                }
                            }
                        }
                        else if (o.action == 2)
                        {
                            if (o.animDone())
                            {
                                //Return to origial Placement
                                o.startAction(0, true);
                            }
                        }
                    }
                    else if (o.id == 8)
                    {
                        if (o.action == 1)
                        {
                            // id 8: when action 1 ends the object goes idle and starts action 1
                            // again as long as its child is still at action 0.
                            if (o.animDone())
                            {
                                o.startIdle();
                                
                                if (tileobjects[o.child].action == 0)
                                    o.startAction(1, false);
                            }
                            else if (rand.NextDouble() < .1f)
                            {
                                // About one frame in ten emits pollen while action 1 plays.
                                worldpiece.launchParticles(1, "models/objects/pollen", o.position, .2f);
                            }
                        }
                    }
                    else if (o.id == 12)
                    {
                        //delayed pit
                        if(o.action == 0 && distanceIgnoreY(lastspot,o.position) < tilesize*1.5f)
                            o.startAction(1, false);
                    }
                    else if (o.id == 15)
                    {
                        // Shadow pits (id 15) die when their animation ends; placeShadowPit can
                        // then reuse them.
                        if (o.animDone())
                        {
                            o.alive = false;
                        }
                    }
                    else if (o.id == 16)
                    {
                        // Ravens fly 0.4 units per frame along their angle, with forward (cos,
                        // −sin).
                        o.position.X += .4f * (float)Math.Cos(o.angle);
                        o.position.Z -= .4f * (float)Math.Sin(o.angle);

                        o.tile.X = (int)(o.position.X / tilesize);
                        o.tile.Y = (int)(o.position.Z / tilesize);

                        // Ravens more than 50 units from the player vanish into the pool.
                        if (distanceIgnoreY(o.position, lastspot) > tilesize * 5)
                        {
                            o.alive = false;
                        }
                        else
                        {
                            for (int i = 0; i < ai.Length; i++)
                            {
                                // Each raven hurts any creature within 4 units that is not already
                                // stunned (action 13), so a creature takes one point per stun.
                                if (ai[i].alive && !ai[i].isDying() && ai[i].action != 13 && distanceIgnoreY(ai[i].position, o.position) < tilesize * .4f)
                                {
                                    // A creature left with health is stunned, one at 0 dies
                                    // (action 4) and counts as a kill.
                                    ai[i].health -= 1;
                                    if (ai[i].health > 0)
                                        ai[i].startAction(13, false);
                                    else
                                    {
                                        ai[i].startAction(4, false);
                                        gamedata.kills++;
                                    }
                                }
                            }
                        }
                    }
                    else if (o.id == 1101)
                    {
                        // Checkpoints (id 1101): the first frame on the tile saves; later frames
                        // on the same tile sink the object 0.01 per frame until Y 13, where it
                        // dies.
                        if (tilespot == o.tile && savetile != o.tile)
                        {
                            SaveCheckpoint();
                        }
                        else if (tilespot == o.tile)
                        {
                            o.position.Y -= .01f;
                            if (o.position.Y <= 13)
                                o.alive = false;
                        }
                        
                    }//UNUSED CASES - shown for completeness
                    else if (o.id == 3)//hedge in all
                    {}
                    else if (o.id == 5) //pickme
                    {}
                    else if (o.id == 9) //waterway
                    { }
                    else if (o.id == 10)//chair
                    { }
                    else if (o.id == 11)//collectible
                    {}
                    else if (o.id == 13)//GlyphStone
                    { }
                    else if (o.id == 14)//Magic Wand
                    { }
                    
                    //idle animations run logic here
                    if (o.animate)
                    {
                        // Spike pits are pitched 3π/2 in their world transform; every other object
                        // only yaws.
                        if (o.id == 4) //spikepit
                        {
                            o.animationPlayer.Update(gameTime.ElapsedGameTime, true, (Matrix.CreateFromYawPitchRoll(o.angle, (float)(3 * Math.PI / 2), 0) * Matrix.CreateTranslation(o.position)));
                        }
                        else
                        {
                            o.animationPlayer.Update(gameTime.ElapsedGameTime, true, (Matrix.CreateFromYawPitchRoll(o.angle, 0, 0) * Matrix.CreateTranslation(o.position)));
                        }
                    }
                }
            }
            // Updated after the loop so every trap tested against last frame's value.
            intrap = intrapnow;

            return isHit;
        }
        
        /// <summary>
        /// Applies an attack at target by a creature of kind aid; pos is the attacker's position.
        /// Targets come from aitargets, which copies positions, so exact equality with a position
        /// means the attacker chose that entity.
        /// </summary>
        private void tryAttack(Vector3 target, int aid, ref Vector3 pos)
        {
            switch(aid)
            {
                case 0: //AI_Fruit
                    // Fruit creatures eat the fruit lying exactly at the target.
                    for (int i = 0; i < fruit.Length; i++)
                    {
                        if (fruit[i].alive && target == fruit[i].position)
                        {
                            fruit[i].alive = false;
                            break;
                        }
                    }
                    break;
                case 1: // Wild Fruit
                    // Wild fruit hurts every creature except kinds 0 and 1: 2 points to the chosen
                    // one, 1 point to others within 3 units. Shadows (aid 3) are never stunned by
                    // the splash.
                    foreach (AI a in ai)
                    {
                        //don't attack dead/dying AI
                        if (a.aid != 1 && a.aid != 0)
                        {
                            if (target == a.position)
                            {
                                a.health-=2; //wild fruit eats directly
                                if (a.health <= 0)
                                {
                                    a.startAction(12, false);
                                    a.pointAt(pos);
                                }
                            }
                            else if (distanceIgnoreY(target, a.position) < tilesize * .3)
                            {
                                a.health-=1;
                                if (a.health <= 0)
                                {
                                    a.startAction(12, false);
                                    a.pointAt(pos);
                                }
                                else //play a stun animation - cant attack a stunned enemy
                                {
                                    if (a.aid != 3)
                                        a.startAction(13, false);
                                }
                            }

                        }
                    }
                    // The player takes a point when within 3 units of the target, whoever was
                    // chosen.
                    if (distanceIgnoreY(lastspot, target) < tilesize * .3)
                    {
                        health -= 1;
                        drawgui = true;
                        healthtime = new TimeSpan(0, 0, 2);
                    }
                    break;
                case 2: //Mist
                    // Mist hurts the player only when the player was the target; otherwise it
                    // hurts the targeted creature unless it is mist or shadow.
                    if (lastspot == target)
                    {
                        health -= 1;
                        drawgui = true;
                        healthtime = new TimeSpan(0, 0, 2);
                        soundmanager.playSoundEffect("fwoosh2",pos);
                        soundmanager.playSoundEffect("gasp",lastspot);
                    }
                    else
                    {
                        foreach (AI a in ai)
                        {
                            if (a.aid != 3 && a.aid != 2 && target == a.position)
                            {
                                a.health -= 1;
                                if (a.health <= 0)
                                    a.startAction(4, false);
                            }
                        }
                    }
                    break;
                // Shadows kill the player outright within 4 units of the target.
                case 3: //Shadow
                    //two hit point attack vs hero and wild fruit
                    if (lastspot == target || distanceIgnoreY(target, lastspot) < tilesize * .4)
                    {
                        health = 0;
                        drawgui = true;
                        healthtime = new TimeSpan(0, 0, 2);
                        soundmanager.playSoundEffect("gasp", lastspot);
                    }
                    else
                    {
                        // Other creatures take 2 points when targeted, 1 within 4 units, and are
                        // stunned if they survive.
                        foreach (AI a in ai)
                        {
                            if (target == a.position)
                            {
                                a.health -= 2;
                                if (a.health <= 0)
                                {
                                    a.startAction(12, false);
                                    a.pointAt(pos);
                                }
                                else
                                    a.startAction(13, false);
                            }
                            else if (distanceIgnoreY(target, a.position) < tilesize * .4)
                            {
                                a.health -= 1;
                                if (a.health <= 0)
                                {
                                    a.startAction(12, false);
                                    a.pointAt(pos);
                                }
                                else
                                    a.startAction(13, false);
                            }
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Runs every creature for one frame. It updates the animation, applies mist clouds, spike
        /// traps and shadow pits, collects candidate targets by kind, and picks the nearest one in
        /// the view cone with a clear line of sight. Then come the chase, attack and wander rules,
        /// and finally a push on the player if a creature overlaps them.
        /// </summary>
        private void updateAI(GameTime gameTime)
        {
            //pass player and objects lists to ai, let it decide which object to choose from the two lists
            //(since they may be different depending on aistate)
            int numpossible = 0;
            // Starts empty and only grows, so its length can exceed the number of targets;
            // numpossible holds the real count.
            if (aitargets == null)
                aitargets = new Vector3[0];
            
            //update worldobjects first
            worldpiece.updateAI(ref ai, ref lastspot);

            foreach (AI a in ai)
            {
                numpossible = 0;

                // Dead creatures are not animated.
                if (a.alive)
                {
                    a.Update(gameTime);
                }
                
                // Dead or dying creatures and those at action 6 skip everything below.
                if (a.alive && !a.isDying() && a.action !=6) //not availible as a target
                {
                    //check for mist collision
                    if (a.aid == 1 || a.aid == 3)
                    {
                        // Wild fruit and shadows set off mist clouds (id 13) at action 0 when
                        // within 3 units.
                        for (int i = 0; i < tileobjects.Length; i++)
                        {
                            if (tileobjects[i].id == 13 && tileobjects[i].action == 0)
                            {
                                if (Vector2.Zero != tileobjects[i].checkCollisionCircle(a.position.X, a.position.Z, tilesize * .3f, 
                                            a.position.X, a.position.Z))
                                {
                                    tileobjects[i].startAction(1, false);

                                    // The cloud's angle flips by half a turn depending on which
                                    // side the creature is on.
                                    if (tileobjects[i].angle == 0 && a.position.X < tileobjects[i].position.X)
                                        tileobjects[i].angle = (float)Math.PI;
                                    else if (tileobjects[i].angle == (float)Math.PI / 2 && a.position.Z > tileobjects[i].position.Z)
                                        tileobjects[i].angle += (float)Math.PI;
                                }
                            }
                        }
                    }
                    
                    for (int i = 0; i < tileobjects.Length; i++)
                    {
                        // Spike traps at action 1 kill creatures of kind 0 to 2 inside a 6 by 2
                        // strip, and the trap plays its kill animation.
                        if (tileobjects[i].id == 4 && a.aid<3 && tileobjects[i].action == 1)
                        {
                            //hit check for spikepit
                            if ((tileobjects[i].angle == 0 && range(a.position.Z, tileobjects[i].position.Z, tilesize * .6f) && range(a.position.X, tileobjects[i].position.X, tilesize * .2f))
                                || (Math.Abs(tileobjects[i].angle - (float)Math.PI / 2) < .1f && range(a.position.Z, tileobjects[i].position.Z, tilesize * .2f) && range(a.position.X, tileobjects[i].position.X, tilesize * .6f)))
                            {
                                // Each kill raises gamedata.kills once.
                                tileobjects[i].startAction(2, false);
                                a.health = 0;
                                a.startAction(4, false);
                                gamedata.kills++;
                            }
                        }
                        else if (tileobjects[i].id == 15 && !tileobjects[i].animDone() &&
                            Math.Abs(tileobjects[i].position.X-a.position.X)<=tilesize/2 &&
                            Math.Abs(tileobjects[i].position.Z - a.position.Z) <= tilesize / 2)
                        {
                            // A pit kills any creature within half a tile on both axes while its
                            // animation runs; shadows use their own death action (12).
                            a.health = 0;
                            gamedata.kills++;
                            if(a.aid==3)
                                a.startAction(12, false);
                            else
                                a.startAction(4, false);
                        }
                    }


                    // Targets are only gathered in modes other than 2 and below action 13, so
                    // otherwise numpossible stays 0 and nothing is chosen.
                    if (!a.isDying() && a.alive && a.mode != 2 && a.action < 13)//fighting - do a hit
                    {
                        switch(a.aid)
                        {
                            // Fruit creatures target live fruit.
                            case 0: //Fruit AI
                                foreach (Fruit f in fruit)
                                {
                                    if (f.alive)
                                        numpossible++;
                                }
                                if (aitargets.Length < numpossible)
                                    aitargets = new Vector3[numpossible];
                                numpossible = 0;
                                foreach (Fruit f in fruit)
                                {
                                    if (f.alive)
                                        aitargets[numpossible++] = f.position;
                                }
                                break;
                            // Wild fruit targets fruit creatures in certain actions plus mist and
                            // shadows. The first pass may count more than the second pass fills,
                            // so the array can be larger than needed.
                            case 1: //Wildfruit AI
                                foreach (AI it in ai)
                                {
                                    if (it.aid == 0) 
                                    {
                                        if (it.action == 3 || it.action == 4 || it.action == 6 || it.action == 8|| it.action==12 || distanceIgnoreY(it.position, a.position)>tilesize*3)
                                            numpossible++;
                                    }
                                    else if (it.aid == 2 || it.aid == 3)
                                    {
                                        if (!it.isDying())
                                            numpossible++;
                                    }
                                }
                                
                                if (aitargets.Length < numpossible)
                                    aitargets = new Vector3[numpossible];
                                numpossible = 0;
                                foreach (AI it in ai)
                                {
                                    if (it.aid == 0)
                                    {
                                        if (it.action == 3 || it.action == 4 || it.action==12)
                                            aitargets[numpossible++] = it.position;
                                    }
                                    else if (it.aid == 2 || it.aid == 3)
                                    {
                                        if (!it.isDying())
                                            aitargets[numpossible++] = it.position;
                                    }
                                }
                                break;
                            // Mist targets live creatures other than mist and shadows, plus the
                            // player while health is above 0.
                            case 2: //Mist AI
                                foreach (AI it in ai)
                                {
                                    if (it.alive && !it.isDying() && it.aid != 2 && it.aid != 3)
                                        numpossible++;
                                }
                                if (health > 0)
                                    numpossible++;

                                if (aitargets.Length < numpossible)
                                    aitargets = new Vector3[numpossible];

                                //reset loc
                                numpossible = 0;

                                foreach (AI it in ai)
                                {
                                    if (it.alive && !it.isDying() && it.aid != 2 && it.aid != 3)
                                        aitargets[numpossible++] = it.position;
                                }
                                if (health > 0)
                                    aitargets[numpossible++] = lastspot;
                                break;
                            // Shadows target every live non-shadow creature and always the player,
                            // so the array is sized one larger than the creature count.
                            case 3: //Shadow AI
                                foreach (AI it in ai)
                                {
                                    if (it.alive && !it.isDying() && it.aid != 3)
                                        numpossible++;
                                }
                                if (aitargets.Length < numpossible+1)
                                    aitargets = new Vector3[numpossible+1];
                                numpossible = 0;
                                foreach (AI it in ai)
                                {
                                    if (it.alive && !it.isDying() && it.aid != 3)
                                        aitargets[numpossible++] = it.position;
                                }
                                aitargets[numpossible++] = lastspot;
                                break;
                        }
                    }

                    // index is the chosen target, −1 for none; mindis starts at mapsize² and
                    // shrinks to the nearest accepted distance.
                    int index = -1; //this is the object to attack
                    float mindis = mapsize*mapsize;
                    float angletemp = 0;
                    for (int i = 0; i < numpossible; i++)
                    {
                        float templen = distanceIgnoreY(a.position, aitargets[i]);

                        if (inMap(aitargets[i]) && templen < mindis)
                        {
                            angletemp = angleDiff(a.position, aitargets[i], a.face);
                            // Only targets within the creature's view half-angle are considered.
                            if (angletemp < a.viewangle )
                            {
                                free.vector2a.X = a.position.X;
                                free.vector2a.Y = a.position.Z;
                                free.floata = 0f;
                                // The line of sight starts ahead of the creature: 0.5 units for
                                // fruit creatures, 3 for wild fruit, at its position for the rest.
                                if (a.aid == 0)
                                {
                                    free.floata = .5f;
                                }
                                else if (a.aid == 1)
                                {
                                    free.floata = 3;
                                }

                                free.vector2a.X += free.floata * (float)Math.Cos(a.face);
                                free.vector2a.Y -= free.floata * (float)Math.Sin(a.face);

                                // getCloseDistance gives the corner tolerance for this creature's
                                // ray.
                                if (shootRayCorner(free.vector2a, new Vector2(aitargets[i].X, aitargets[i].Z), true, a.getCloseDistance()))
                                {
                                    index = i;
                                    mindis = templen;
                                }
                            }
                            
                        }
                    }
                    
                    if (a.chasing)
                    {
                        // Chasing with nothing in sight: the creature walks to lastseen, and once
                        // it is there (within 0.5) or has no lastseen it searches with action 6,
                        // then stops chasing and returns to its mode.
                        if (index == -1)
                        {
                            if ((a.lastseen == Vector3.Zero || distanceIgnoreY(a.position, a.lastseen) < .5f) && a.action != 3)
                            {
                                if (a.action == 1 || a.action == 2)
                                {
                                    a.startAction(6, false);
                                }
                                else if (a.action == 6 && a.isFinished())
                                {
                                    // After the search, mode 0 loops action 0 and mode 1 loops
                                    // action 2.
                                    a.chasing = false;
                                    a.lastseen = Vector3.Zero;
                                    if (a.mode == 0)
                                        a.startAction(0, true);
                                    else if (a.mode == 1)
                                        a.startAction(2, true);
                                }
                            }
                            else
                            {
                                a.pointAt(a.lastseen);

                                //we walk
                                Vector3 newspot = a.computeMove(gameTime, gamedata.difficulty);
                                a.move(newspot, mapCollisionCircle(newspot.X, newspot.Y, newspot.Z, a.getRadius() + .1f, a.position.X, a.position.Z, 1), mapsize);

                            }
                            

                        }
                        else
                        {
                            // Within 5 units the creature faces the target, attacks once through
                            // tryAttack and stops chasing; when the attack clip ends it goes to
                            // action 6.
                            if (distanceIgnoreY(a.position, aitargets[index]) < tilesize / 2)
                            {
                                if (a.action != 3)
                                {
                                    a.pointAt(aitargets[index]);
                                    a.startAction(3, false);
                                    tryAttack(aitargets[index], a.aid, ref a.position);
                                    a.lastseen = Vector3.Zero;
                                    a.chasing = false;
                                    
                                }
                                else if (a.action == 3 && a.isFinished())
                                {
                                    a.startAction(6, false);
                                }

                                //we walk
                                Vector3 newspot = a.computeMove(gameTime, gamedata.difficulty);
                                Vector2 movecol = Vector2.Zero;
                                // Collision uses a radius 0.2 larger than the creature's.
                                movecol = mapCollisionCircle(newspot.X, newspot.Y, newspot.Z, a.getRadius() + .2f, a.position.X, a.position.Z, 1);
                                a.move(newspot, movecol, mapsize);
                                
                            }
                            else
                            {
                                // Leaving the search state starts the chase action 5 with a sound
                                // by kind; the roar plays three quarters of the way from the
                                // creature to the player.
                                if (a.action == 6)
                                {
                                    a.startAction(5, false);
                                    if (a.aid == 1)
                                        soundmanager.playSoundEffect("adult", a.position);
                                    else if (a.aid == 3)
                                    {
                                        free.vector3a.X = (lastspot.X * 3 + a.position.X) / 4;
                                        free.vector3a.Y = (lastspot.Y * 3 + a.position.Y) / 4;
                                        free.vector3a.Z = (lastspot.Z * 3 + a.position.Z) / 4;
                                        soundmanager.playSoundEffect("roar", free.vector3a);
                                    }
                                    else if (distanceIgnoreY(aitargets[index], lastspot) < .5f)
                                    {
                                        free.vector3a.X = (lastspot.X * 5 + a.position.X) / 6;
                                        free.vector3a.Y = (lastspot.Y * 5 + a.position.Y) / 6;
                                        free.vector3a.Z = (lastspot.Z * 5 + a.position.Z) / 6;
                                        soundmanager.playSoundEffect("drama", free.vector3a);
                                    }
                                }
                                
                                angletemp = angleDiff(a.position, aitargets[index], a.face);
                                // Large gaps turn gradually and small ones snap straight to the
                                // target.
                                if (Math.Abs(angletemp) > .02)
                                    a.turnTowards(aitargets[index]);
                                else
                                     a.pointAt(aitargets[index]);

                                //we walk
                                Vector3 newspot = a.computeMove(gameTime, gamedata.difficulty);
                                Vector2 movecol = Vector2.Zero; //(1 = over edge)
                                movecol = mapCollisionCircle(newspot.X, newspot.Y, newspot.Z, a.getRadius()+.1f, a.position.X, a.position.Z, 1);
                                a.move(newspot, movecol, mapsize);
                                //set last known location the distance from us to the target
                                //plus the target - basically index behind us if we're too close
                                a.lastseen = new Vector3(a.position.X - aitargets[index].X, a.position.Y - aitargets[index].Y, a.position.Z - aitargets[index].Z);
                                a.lastseen.Normalize();
                                a.lastseen +=  aitargets[index];
                                
                            }
                        }
                    }
                    else
                    {
                        // Not chasing and a target is seen outside an attack: it starts chasing
                        // with a sound by kind and remembers the target's position.
                        if (index != -1 && a.action != 3)
                        {
                            a.chasing = true;
                            if (a.aid == 1)
                                soundmanager.playSoundEffect("adult",a.position);
                            else if (a.aid == 3)
                            {
                                // The roar is placed three quarters of the way toward the player:
                                // player at 0 and creature at 8 give 6.
                                free.vector3a.X = (lastspot.X*3 + a.position.X)/4;
                                free.vector3a.Y = (lastspot.Y * 3 + a.position.Y) / 4 ;
                                free.vector3a.Z = (lastspot.Z*3 + a.position.Z)/4;
                                soundmanager.playSoundEffect("roar",free.vector3a);
                            }
                            else if (distanceIgnoreY(aitargets[index],lastspot)<.5f)
                            {
                                free.vector3a.X = (lastspot.X * 5 + a.position.X) / 6;
                                free.vector3a.Y = (lastspot.Y * 5 + a.position.Y) / 6;
                                free.vector3a.Z = (lastspot.Z * 5 + a.position.Z) / 6;
                                soundmanager.playSoundEffect("drama", free.vector3a);
                            }

                            angletemp = angleDiff(a.position, aitargets[index], a.face);
                            if (angletemp > .02)
                                a.turnTowards(aitargets[index]);
                            else
                                a.pointAt(aitargets[index]);

                            a.startAction(5, false);
                            a.lastseen = aitargets[index]; //set this for yuk & mist
                        }
                        else if (index == -1 || a.action == 3) //evil genius wander 
                        {
                            //basically just move around
                            Vector3 newspot = a.computeMove(gameTime, gamedata.difficulty);
                            // Wandering creatures only run collision when computeMove actually
                            // moved them.
                            if (newspot != a.position)
                            {
                                Vector2 movecol = Vector2.Zero;
                                movecol = mapCollisionCircle(newspot.X, newspot.Y, newspot.Z, a.getRadius() + .2f, a.position.X, a.position.Z, 1);
                                a.move(newspot, movecol, mapsize);
                            }
                        }
                    }
                    
                    // A creature at the player's height within 5 units that overlaps the player
                    // pushes them by one eighth of the overlap axis, through the same collision as
                    // normal movement.
                    if (a.position.Y == lastspot.Y && lastspot.Z >= 0 && distanceIgnoreY(a.position, lastspot) < tilesize * .5f)
                    {
                        free.vector2a = a.co.checkCollisionCircle(lastspot.X, lastspot.Z, .5f, lastspot.X, lastspot.Z);
                        if (free.vector2a != Vector2.Zero)
                        {

                            free.vector3b = lastspot;
                            free.vector3b.X += free.vector2a.X / 8;
                            free.vector3b.Z += free.vector2a.Y / 8;

                            // tilespot follows the pushed position immediately.
                            lastspot = characterCollision(lastspot, free.vector3b);
                            tilespot.X = (int)(lastspot.X / tilesize);
                            tilespot.Y = (int)(lastspot.Z / tilesize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the pause book and places it 1.2 units in front of the camera along the view
        /// direction, turned to face the camera. Choice and page reset to the main menu.
        /// </summary>
        private void StartPause()
        {
            pause = true;
            menubook.startAction(1, false);
            pauseMode = 1;
            pauseTime = new TimeSpan();
            pauseChoice = 0;
            soundmanager.playSoundEffect("page_right", Vector3.Zero);

            menubook.position = cameraPosition;
            // Adding π to camang turns the book toward the camera.
            menubook.angle = (float)Math.PI + (float)camang;
            free.vector3a.X = (cameraLookAt.X - cameraPosition.X);
            free.vector3a.Y = (cameraLookAt.Y - cameraPosition.Y);
            free.vector3a.Z = (cameraLookAt.Z - cameraPosition.Z);
            free.vector3a.Normalize();
            menubook.position.X += free.vector3a.X * 1.2f;
            menubook.position.Y += free.vector3a.Y * 1.2f;
            menubook.position.Z += free.vector3a.Z * 1.2f;
        }

        
        /// <summary>
        /// Advances the book animation and reads input only once the current page animation is
        /// done, so presses during a page turn are ignored. oldgpadstate is updated only on those
        /// frames.
        /// </summary>
        private void updatePause(GameTime gameTime)
        {
            // Walk mode 0 silences footsteps while paused.
            soundmanager.setWalkMode(0);
            menubook.Update(gameTime);
            pauseTime += gameTime.ElapsedGameTime;

            if (menubook.animDone())
            {
                GamePadState gpad = GamePad.GetState(gamedata.activePlayerIndex);
                
                switch (pauseMode)
                {
                    // Closing: once the closing animation ends, the game resumes.
                    case 0: //closing
                        pause = false;
                        break;
                    case 1://main screen
                        // B, or Start newly pressed, starts the closing animation.
                        if (gpad.IsButtonDown(Buttons.B) ||
                         (gpad.IsButtonDown(Buttons.Start) && oldgpadstate.IsButtonUp(Buttons.Start)))
                        {
                            menubook.startAction(6, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 0;
                        }
                        else if (gpad.IsButtonDown(Buttons.DPadUp) && oldgpadstate.IsButtonUp(Buttons.DPadUp) ||
                            gpad.ThumbSticks.Left.Y >= .6f && oldgpadstate.ThumbSticks.Left.Y < .6f)
                        {
                            // Up and down wrap through the eight entries; the stick counts when it
                            // crosses ±0.6 this frame.
                            pauseChoice--;
                            if (pauseChoice < 0)
                                pauseChoice = 7;
                            soundmanager.playSoundEffect("Click", Vector3.Zero);
                        }
                        else if (gpad.IsButtonDown(Buttons.DPadDown) && oldgpadstate.IsButtonUp(Buttons.DPadDown) ||
                            gpad.ThumbSticks.Left.Y <= -.6f && oldgpadstate.ThumbSticks.Left.Y > -.6f)
                        {
                            pauseChoice++;
                            if (pauseChoice > 7)
                                pauseChoice = 0;

                            soundmanager.playSoundEffect("Click", Vector3.Zero);
                        }
                        else if (gpad.IsButtonDown(Buttons.A) && oldgpadstate.IsButtonUp(Buttons.A))
                        {
                            switch (pauseChoice)
                            {
                                case 0:
                                    menubook.startAction(6, false);
                                    soundmanager.playSoundEffect("page_left", Vector3.Zero);
                                    pauseMode = 0;
                                    break;
                                case 1:
                                    //restart level
                                    pause = false;
                                    // Clears pause first so gameplay resumes straight into the
                                    // restarted level.
                                    ReloadContent();
                                    break;
                                case 2: //up and down
                                    // Flipping the sign inverts the axis for inputCamera.
                                    gamedata.cameraY *= -1;
                                    break;
                                case 3: //left and right
                                    gamedata.cameraX *= -1;
                                    break;
                                case 4: //hint
                                    // Shows the world's hint for six seconds.
                                    drawText(worldpiece.getTip(), 100, 100, 6);
                                    break;
                                case 5:
                                    // Controls page: drawPause shows the controls image.
                                    pauseMode = 5;
                                    break;
                                case 6: // journal
                                    // The journal entry opens the collectibles grid (page 2).
                                    menubook.startAction(2, false);
                                    pauseMode = 2;
                                    soundmanager.playSoundEffect("page_right", Vector3.Zero);
                                    jchoice = 0;
                                    jselected = 0;
                                    break;
                                case 7: //main menu
                                    // Leaving a mode 4 level restores currentlevel from
                                    // currentAdventure; then mode becomes 1 and loaded is cleared
                                    // for the caller to act on.
                                    if (gamedata.mode == 4)
                                    {
                                        gamedata.currentlevel = gamedata.currentAdventure;
                                    }
                                    bloom.Sepia = 0f;
                                    gamedata.mode = 1;
                                    gamedata.loaded = false;
                                    pause = false;
                                    soundmanager.Stop();
                                    break;
                            }

                        }
                        //check right trigger to open journal
                        else if (gpad.Triggers.Right > .8 && oldgpadstate.Triggers.Right < .8)
                        {
                            // Right trigger opens journal page 6 and zeroes secretcode.
                            menubook.startAction(2,false);
                            soundmanager.playSoundEffect("page_right", Vector3.Zero);
                            jchoice = 0;
                            jselected = 0;
                            pauseMode = 6;
                            secretcode = 0;
                        }
                        break;
                    case 2: //collectibles
                        if (gpad.IsButtonDown(Buttons.B))
                        {
                            menubook.startAction(5, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 1;
                        }
                        // Grid navigation and opening a page happen in updateCollectibles.
                        updateCollectibles();
                        break;
                    case 3: //Page Detail Screen
                        if (gpad.IsButtonDown(Buttons.B))
                        {
                            menubook.startAction(4, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 2;
                        }
                        break;
                    // The controls page closes without a book animation.
                    case 5://controls
                        if (gpad.IsButtonDown(Buttons.B))
                        {
                            pauseMode = 1;
                        }
                        break;
                    case 6://journal screen
                        // From page 6, B or the left trigger returns to the menu and the right
                        // trigger turns to page 7.
                        if (gpad.IsButtonDown(Buttons.B) || (gpad.Triggers.Left > .8 && oldgpadstate.Triggers.Left < .8))
                        {
                            menubook.startAction(5, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 1;
                        }
                        else if (gpad.Triggers.Right > .8 && oldgpadstate.Triggers.Right < .8)
                        {
                            menubook.startAction(3, false);
                            soundmanager.playSoundEffect("page_right", Vector3.Zero);
                            pauseMode = 7;
                            // Each right turn adds 47 and each left turn from page 7 or 8 takes
                            // 31.
                            secretcode += 47;
                        }
                        break;
                    case 7://journal second page
                        if (gpad.IsButtonDown(Buttons.B))
                        {
                            menubook.startAction(5, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 1;
                        }
                        else if (gpad.Triggers.Left > .8 && oldgpadstate.Triggers.Left < .8)
                        {
                            menubook.startAction(4, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 6;
                            secretcode -= 31;
                        }
                        else if (gpad.Triggers.Right > .8 && oldgpadstate.Triggers.Right < .8)
                        {
                            menubook.startAction(3, false);
                            soundmanager.playSoundEffect("page_right", Vector3.Zero);
                            secretcode += 47;
                            // Only a right turn on page 7 checks the code. Opening with the right
                            // trigger (0), right (47, page 7), left (16, page 6), right (63, page
                            // 7), right (110) opens page 8 and grants the award.
                            if (secretcode == 110)
                            {
                                pauseMode = 8;
                                awards.ProcAward(32768);
                            }
                        }
                        break;
                    case 8://Last Journal Page (end of first play-through)
                        // On page 8 the left trigger turns back to page 6; B returns to the menu.
                        if (gpad.IsButtonDown(Buttons.B))
                        {
                            menubook.startAction(5, false);
                            soundmanager.playSoundEffect("page_left", Vector3.Zero);
                            pauseMode = 1;
                        }
                        else if (gpad.Triggers.Left > .8)
                        {
                            if (oldgpadstate.Triggers.Left < .8)
                            {
                                menubook.startAction(4, false);
                                soundmanager.playSoundEffect("page_left", Vector3.Zero);
                                pauseMode = 6;
                                secretcode -= 31;
                            }
                        }
                        break;

                }
                    oldgpadstate = gpad;
            }
        }

        /// <summary>
        /// Moves the cursor in the 4 by 5 collectibles grid with wrap-around, using the D-pad or
        /// the stick crossing ±0.4 this frame. A opens the detail page only for a page already
        /// found; collectibles needs at least 20 entries.
        /// </summary>
        private void updateCollectibles()
        {
            GamePadState gpad = GamePad.GetState(gamedata.activePlayerIndex);
            // B or Start clears onjournal; updatePause handles going back.
            if (gpad.IsButtonDown(Buttons.B) || gpad.IsButtonDown(Buttons.Start))
            {
                onjournal = 0;
            }
            else if (gpad.IsButtonDown(Buttons.DPadLeft) && !oldgpadstate.IsButtonDown(Buttons.DPadLeft) ||
                        gpad.ThumbSticks.Left.X < -.4 && oldgpadstate.ThumbSticks.Left.X > -.4)
            {
                jchoice--;
                if (jchoice < 0)
                    jchoice = 3;
            }
            else if (gpad.IsButtonDown(Buttons.DPadRight) && !oldgpadstate.IsButtonDown(Buttons.DPadRight) ||
                gpad.ThumbSticks.Left.X > .4 && oldgpadstate.ThumbSticks.Left.X < .4)
            {
                jchoice++;
                if (jchoice > 3)
                    jchoice = 0;
            }
            else if (gpad.IsButtonDown(Buttons.DPadUp) && !oldgpadstate.IsButtonDown(Buttons.DPadUp) ||
                gpad.ThumbSticks.Left.Y > .4 && oldgpadstate.ThumbSticks.Left.Y < .4)
            {
                jselected--;
                if (jselected < 0)
                    jselected = 4;
            }
            else if (gpad.IsButtonDown(Buttons.DPadDown) && !oldgpadstate.IsButtonDown(Buttons.DPadDown) ||
                gpad.ThumbSticks.Left.Y < -.4 && oldgpadstate.ThumbSticks.Left.Y > -.4)
            {
                jselected++;
                if (jselected > 4)
                    jselected = 0;
            }
            else if (gpad.IsButtonDown(Buttons.A) && gamedata.collectibles[jchoice + (jselected * 4)])
            {
                // Page detail (mode 3) reuses jchoice and jselected to pick what journal.Draw
                // shows.
                pauseMode = 3;
                menubook.startAction(3, false);
                soundmanager.playSoundEffect("page_right", Vector3.Zero);
            }

            oldgpadstate = gpad;
        }

        /// <summary>
        /// On about one frame in ten, each active wall tile has a 1 in 10 chance of emitting a
        /// particle at its top centre, so roughly 1% per wall per frame.
        /// </summary>
        private void maybeLaunchParticles(GameTime gameTime)
        {
            if (rand.Next(10)==0)
            {
                for (int i = 0; i < mapsize; i++)
                {
                    for (int j = 0; j < mapsize; j++)
                    {
                        if (map[i][j].active && map[i][j].wall && rand.Next(10)==0)
                        {
                            worldpiece.launchParticles(1, new Vector3(i * 10 + 5, tilesize, j * 10 + 5), 5f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// During the raven-launch clip (action 24), fires a volley each time the clip's time
        /// crosses one of nine marks. face is turned before each launch so volleys leave in
        /// different directions, then restored, so only the ravens keep the turned angle. The
        /// else-if chain allows at most one volley per frame.
        /// </summary>
        private void checkLaunchRavens()
        {
            double s, o;
            // A mark fires when it lies between last frame's clip time and this frame's.
            s = animationPlayer.CurrentTime.TotalSeconds;
            o = animationPlayer.OldTime.TotalSeconds;
            float oldface = face;
            if (s > .33 && o < .33)
            {
                launchRavens();
            }
            else if (s > .67 && o < .67)
            {
                // At 0.67 s the volley leaves a quarter turn clockwise of face.
                face -= (float)(Math.PI/2);
                launchRavens();
            }
            else if (s > 1.33 && o < 1.33)
            {
                face += (float)(Math.PI/2);
                launchRavens();
            }
            else if (s > 1.67 && o < 1.67)
            {
                face += (float)(Math.PI);
                launchRavens();
            }
            else if (s > 2 && o < 2)
            {
                face += (float)(Math.PI/2);
                launchRavens();
            }
            else if (s > 2.67 && o < 2.67)
            {
                face += (float)Math.PI;
                launchRavens();
            }
            else if (s > 3 && o < 3)
            {
                face += (float)(Math.PI/2);
                launchRavens();
            }
            else if (s > 3.67 && o < 3.67)
            {
                face -= (float)(Math.PI/2);
                launchRavens();
            }
            else if (s > 4 && o < 4)
            {
                launchRavens();
            }

            // The player's own facing is unchanged by the volleys.
            face = oldface;
        }

        /// <summary>
        /// Reveals tiles within 2 of the player on the pause map, except tiles within 2 of a live
        /// weed (id 28). Each newly revealed plain tile (id 0) revives one ground flower at a
        /// random spot in the middle of the tile, if the pool has a free flower.
        /// </summary>
        private void UpdatePauseMap()
        {
            bool nearweed;
            for (int i = (int)tilespot.X - 2; i <= (int)tilespot.X + 2; i++)
            {
                if (i >= 0 && i < mapsize)
                {
                    for (int j = (int)tilespot.Y - 2; j <= (int)tilespot.Y + 2; j++)
                    {
                        if (j >= 0 && j < mapsize)
                        {
                            // Tiles already on the map are skipped, so each tile spawns at most
                            // one flower.
                            if (!map[i][j].onmap)
                            {
                                nearweed = false;
                                for (int o = 0; o < objects.Length && !nearweed; o++)
                                {
                                    if (objects[o].id == 28 && objects[o].alive)
                                    {
                                        // A live weed hides its surrounding 5 by 5 tiles until it
                                        // is picked.
                                        if (Math.Abs(objects[o].tile.X - i) <= 2 && Math.Abs(objects[o].tile.Y - j) <= 2)
                                            nearweed = true;
                                    }
                                }
                                if (!nearweed)
                                {
                                    map[i][j].onmap = true;
                                    if (map[i][j].id == 0)
                                    {
                                        for (int k = 0; k < groundflowers.Length; k++)
                                        {
                                            if (!groundflowers[k].alive)
                                            {
                                                // Flowers start between 3 and 7 units into the tile
                                                // on each axis and at most 0.1 above the ground;
                                                // Update raises them to 0.9.
                                                groundflowers[k].setPosition(new Vector3(i * 10 + 3 + 4f * (float)rand.NextDouble(), (float)rand.NextDouble() / tilesize, j * 10 + 3 + 4f * (float)rand.NextDouble()));
                                                groundflowers[k].angle = MathHelper.TwoPi * (float)rand.NextDouble();
                                                groundflowers[k].alive = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                
                            }
                        }
                    }
                }    

            }
        }

        /// <summary>
        /// Advances the level by one frame. The pause, cutscene or play branch runs first, then the
        /// cutscene flag and music. Unless paused, it then moves and collides the player, animates,
        /// updates art objects, flowers, AI, tile objects, particles and the world. It then
        /// rebuilds tile visibility when needed, checks victory and death, and updates sound.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            GamePadState gpad = GamePad.GetState(gamedata.activePlayerIndex);
           
            // A lost controller or the system guide forces the pause book open and stops sound.
            if (!GamePad.GetState(gamedata.activePlayerIndex).IsConnected && !pause)
            {
                StartPause();
                drawText("Please reconect controller", 100, 100, 6);
                soundmanager.Stop();
            }

            if (Guide.IsVisible && !pause)
            {
                StartPause();
                soundmanager.Stop();
            }

            // Values from the start of the frame drive change detection below and the leave test
            // for id 7 objects.
            Vector2 oldtilespot = tilespot;
            Vector2 oldcameratile = cameraTile;
            Vector3 oldspot = lastspot;


            if (pause)
            {
                updatePause(gameTime);
            }
            else if (cutscene)
            {
                hideyou = false;
                timeinlevel += gameTime.ElapsedGameTime;

                int newaction = action;
                // The world drives the player, camera and action during a cutscene.
                worldpiece.cutsceneUpdate(ref lastspot, ref face, ref newaction, ref ai, gameTime, ref cameraPosition, ref cameraLookAt, ref camang);
                if (newaction != action)
                {
                    startAnimation(newaction);
                    // Action 29 drops a shadow pit under every living creature within 40 units,
                    // temporarily borrowing lastspot and face for placeShadowPit and restoring
                    // them afterwards.
                    if (newaction == 29)
                    {
                        Vector3 tlast = lastspot;
                        float tface = face;
                        for (int i = 0; i < ai.Length; i++)
                        {
                            if (ai[i].alive && !ai[i].isDying())
                            {
                                if (distanceIgnoreY(lastspot, ai[i].position) <= 4 * tilesize)
                                {
                                    face = ai[i].face;
                                    lastspot = ai[i].position;
                                    placeShadowPit(false);
                                }
                            }
                        }
                        lastspot = tlast;
                        face = tface;
                    }
                }

                // In cutscenes the raven spell has no area requirement.
                if (gpad.Triggers.Left > .8f)
                {
                    if (oldgpadstate.Triggers.Left < .3f && action != 21)
                    {
                        launchRavens();
                        startAnimation(21);
                    }
                }
                if (action != 20)
                {
                    if (gpad.Triggers.Right > .8f)
                    {
                        if (oldgpadstate.Triggers.Right < .3f)
                        {
                            if ((gamedata.currentlevel == 9 && lastspot.X > tilesize * 25 && lastspot.Y < tilesize * 10) ||
                                gamedata.currentlevel == 10)
                            {
                                placeShadowPit(true);
                                startAnimation(20);
                            }
                        }
                    }
                }
                // Matrices are rebuilt from whatever camera the cutscene set.
                worldpiece.cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
                worldpiece.cameraViewNormal = Vector3.Normalize(cameraLookAt - cameraPosition);
                worldpiece.cameraViewProjection = worldpiece.cameraViewMatrix * worldpiece.cameraProjectionMatrix;
                worldpiece.cameraFrustum = new BoundingFrustum(worldpiece.cameraViewProjection);
                cameraTile.X = (int)(cameraPosition.X / tilesize);
                cameraTile.Y = (int)(cameraPosition.Z / tilesize);
            }
            else
            {
                // The level clock runs during play and cutscenes but not while paused.
                timeinlevel += gameTime.ElapsedGameTime;

                //if you can move - move
                if (health > 0)
                {
                    inputMove(gpad);

                    //update camera location based on input
                    inputCamera(gpad);
                }

                //update camera based on whether it changed or updated character position
                updateCamera(gameTime);

                // On difficulty 0, two minutes at one health point gives one back.
                if (health == 1 && gamedata.difficulty == 0)
                {
                    timeLowHealth += gameTime.ElapsedGameTime;
                    if (timeLowHealth.TotalMinutes > 2)
                    {
                        //give player extra hp
                        timeLowHealth = new TimeSpan();
                        health++;
                    }
                }
            }

            // Read every frame, even while paused.
            cutscene = worldpiece.checkCutScene();
            

            //play music after long lull in play
            if (timeinlevel.TotalSeconds%60 < .01)
            {
                // True only on frames whose timeinlevel falls within 0.01 s after a whole minute,
                // including frames just after the clock is reset to zero; a song then has a chance
                // to start.
                if(gamedata.mode!=4)
                {
                    if (leveltoload < 7)
                        soundmanager.chancePlaySong(0, .5f);
                    else
                        soundmanager.chancePlaySong(1, .5f);
                }
                else
                {
                    soundmanager.pickSong();
                }
            }

            if(!pause)
            {
                // Order matters: updateMove uses the action set by inputMove, endAnimChecks may
                // change action afterwards, and collision then fixes the final position.
                Vector3 newspot = updateMove();

                endAnimChecks();

                lastspot = characterCollision(lastspot, newspot);
                tilespot.X = (int)(lastspot.X / tilesize);
                tilespot.Y = (int)(lastspot.Z / tilesize);

                TimeSpan animTime = gameTime.ElapsedGameTime;

                if (firstPerson && !cutscene)
                {
                    // First person plays the player's animation at half speed.
                    animTime = new TimeSpan(0, 0, 0, 0, (int)(animTime.TotalMilliseconds / 2));
                }

                // The model is squashed to 0.8 on one axis and turned by fixed pitch and roll,
                // then yawed by face and moved to lastspot.
                animationPlayer.Update(animTime, true, (Matrix.CreateScale(1,1,.8f) *Matrix.CreateFromYawPitchRoll(face, (float)(3 * Math.PI / 2), (float)Math.PI/2) * Matrix.CreateTranslation(lastspot.X, lastspot.Y, lastspot.Z)));

                // The launch clip fires raven volleys at marks in its timeline.
                if (action == 24)
                    checkLaunchRavens();

                // Footstep sounds follow the current action.
                soundmanager.setWalkMode(action);

                //now take care of other entities
                foreach(Object o in objects)
                {
                    if (o.animate)
                    {
                        o.Update(gameTime); //for nonzro angles, need to make sure zero angle displays properly
                                            //model angle starts at 1,0
                    }

                    //UPDATE LOGIC GOES HERE
                    if (o.id == 30)
                    {
                        // Dirt (id 30): a Y below zero means fruit was planted. It sinks 0.005 per
                        // frame and at −1.5, about 300 frames later, turns into one of four
                        // plants.
                        if (o.position.Y < 0)
                        {
                            o.position.Y -= 0.005f;
                            if (o.position.Y < -1.5f)
                            {
                                // rand.Next(4) + 31 gives ids 31 to 34 with equal chance.
                                o.id = rand.Next(4) + 31;
                                gamedata.grownPlants++;
                                // The award fires at exactly fifteen grown plants.
                                if (gamedata.grownPlants == 15)
                                    awards.ProcAward(2048);

                                switch (o.id)
                                {
                                    case 31:
                                        o.position.Y = -12;
                                        o.model = Content.Load<Model>("models/objects/spikey");
                                        break;
                                    case 32:
                                        o.position.Y = -12;
                                        o.model = Content.Load<Model>("models/objects/fruitvine");
                                        o.startIdle();
                                        break;
                                    case 33:
                                        o.position.Y = -15;
                                        o.model = Content.Load<Model>("models/objects/viewplant");
                                        // The view plant reveals an 11 by 11 block of tiles around
                                        // the player.
                                        for (int i = (int)tilespot.X - 5; i <= tilespot.X + 5; i++)
                                        {
                                            for (int j = (int)tilespot.Y - 5; j <= tilespot.Y + 5; j++)
                                            {
                                                if (ValidTile(i, j))
                                                {
                                                    map[i][j].onmap = true;
                                                }
                                            }
                                        }
                                        break;
                                    case 34:
                                        o.position.Y = -10;
                                        o.model = Content.Load<Model>("models/objects/100/skinny_tree");
                                        break;
                                }
                            }
                        }
                        else //fruit dropped on the dirt starts a plant
                        {
                            // Any live fruit within 3 units of the dirt is used up and nudges the
                            // dirt below zero, starting the growth.
                            for (int j = 0; j < fruit.Length; j++)
                            {
                                //check the fruit for collision
                                if (fruit[j].alive && distanceIgnoreY(fruit[j].position, o.position) < tilesize * .3)
                                {
                                    fruit[j].alive = false;
                                    o.position.Y -= 0.005f;
                                }
                            }
                        }
                    }
                    else if (o.id >= 31 && o.id <= 34 && o.position.Y < 0) //Grown plants spin
                    {
                        // Grown plants rise 0.02 per frame while spinning, until Y reaches 0: from
                        // −12 that takes 600 frames.
                        o.position.Y += 0.02f;
                        o.angle += .01f;
                    }
                }
                // Revived flowers rise to 0.9 at 0.005 per frame, turning slowly.
                for (int i = 0; i < groundflowers.Length; i++)
                {
                    if (groundflowers[i] != null && groundflowers[i].alive)
                    {
                        if (groundflowers[i].position.Y < .9f)
                        {
                            groundflowers[i].position.Y += .005f;
                            groundflowers[i].angle += .0025f;
                        }
                    }
                }
                
                updateAI(gameTime);
                // Pain clears on the first frame without hedge contact, so the next contact hurts
                // again.
                if (!updateTileObjects(gameTime,oldspot))
                    pain = false;

                maybeLaunchParticles(gameTime);
                worldpiece.updateParticles(gameTime, lastspot);
                worldpiece.Update(gameTime);

            }

            // camsector now tracks camang in sixteenths of a turn (0 to 15). BuildTileArray uses it
            // to choose the draw order.
            if ((int)(camang / (Math.PI / 8)) != camsector || cameraTile != oldcameratile || tilespot != oldtilespot)
            {
                // Tile visibility is rebuilt in this order: active set, camera ray test, then
                // pause-map reveal.
                camsector = (int)(camang / (Math.PI / 8));
                updateActiveTiles();
                rayCheckAllTiles(); //don't count shrubs
                UpdatePauseMap();
            }
                

            //handle in-story events
            if (!victory)
            {
                // The exit is reached by standing on the finish tile or when the world reports
                // victory.
                if ((tilespot.X == finish.X && tilespot.Y == finish.Y) || worldpiece.checkVictory())
                {
                    victory = true;
                    // Reset so Draw's four-second fade starts at zero.
                    timeinlevel = new TimeSpan();
                    if (gamedata.mode == 4)
                    {
                        drawText("Beat Challenge " + gamedata.currentlevel, 200, 300, 6);
                    }
                    else if (gamedata.mode == 7)
                    {
                        drawText("Received 1 XP", 200, 300, 6);
                    }
                    else if (gamedata.mode == 8)
                    {
                        drawText("Received 2 XP", 200, 300, 6);
                    }
                    
                }
            }


            // Seconds is the whole-second part, so this holds on every frame during the fifth
            // second and completion is set on each of them.
            if (victory && timeinlevel.Seconds == 4)
            {
                gamedata.complete = true;
                bloom.Sepia = 0f;
                startAnimation(0);
            }

            // Death: the Die clip starts unless the player is already trapped or dying, and the
            // clock restarts for the countdown.
            if (health <= 0)
            {
                if (action != 17 && action != 18)
                {
                    startAnimation(18);
                    timeinlevel = new TimeSpan();
                }
                if (timeinlevel.Seconds == 4)
                {
                    // drawText sets textmessage, so the death counter rises only on the first
                    // frame of the fifth second.
                    if (textmessage.Length < 2)
                    {
                        gamedata.died++;
                        drawText(gamedata.died+" Deaths", 300, 80, 4);
                        if (gamedata.died == 10)
                            awards.ProcAward(512);
                    }
                    
                }
                // After eight seconds the level restarts, from the checkpoint if one was saved.
                if (timeinlevel.Seconds >= 8)
                {
                    if (savetile == Vector2.Zero)
                    {
                        ReloadContent();
                    }
                    else
                    {
                        LoadCheckpoint();
                    }
                    timeinlevel = new TimeSpan();
                    startAnimation(0);
                }
            }

            //Update view
            soundmanager.Update(lastspot,ref gameTime);
        }

        /// <summary>
        /// Replaces any current message; it fades in over two seconds and stays until seconds have
        /// passed.
        /// </summary>
        public void drawText(string mesg, int x, int y, int seconds)
        {
            textmessage = mesg;
            textposition = new Vector2(x,y);
            texttime = new TimeSpan(0,0,seconds);
            textfade = new TimeSpan();
        }
        
        /// <summary>
        /// Fades and draws the current message. Alpha rises from 0 to 1 over the first two seconds,
        /// the message is cleared once shown for its full time, and in the final second alpha is
        /// the remaining time over 2 s. For a 6-second message at 5.5 s that gives (6000 − 5500) /
        /// 2000 = 0.25. A black copy 2 pixels down and right acts as a shadow.
        /// </summary>
        private void drawText(GameTime gameTime)
        {
            textfade += gameTime.ElapsedGameTime;
            float fade = 1f;
            if (textfade.Seconds < 2)
                fade = (textfade.Seconds * 1000 + textfade.Milliseconds) / 2000f;
            else if (texttime <= textfade)
            {
                //reset
                textmessage = "";
                fade = 0;
                return;
            }
            else if (texttime.Seconds - textfade.Seconds <= 1)
            {
                fade = (texttime.Seconds * 1000 + texttime.Milliseconds - (textfade.Seconds * 1000 + textfade.Milliseconds)) / 2000f;
            }
                

            // Nothing is drawn once the message is cleared or fully transparent.
            if (textmessage != "" && fade!=0)
            {
                free.vector2a.X = textposition.X+2;
                free.vector2a.Y = textposition.Y+2;
                spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
                spritebatch.DrawString(font, textmessage, free.vector2a, new Color(0, 0, 0, fade));
                if ((gamedata.mode < 4) && (gamedata.currentAdventure >= 9))
                {
                    // for the dark levels, we draw gold text with the shadow to increase visibility
                    spritebatch.DrawString(font, textmessage, textposition, new Color(.8f, .7f, 0.0f, fade));
                }
                else
                {
                    spritebatch.DrawString(font, textmessage, textposition, new Color(1f, 1f, 1f, fade));
                }
                spritebatch.End();
            }
            
        }

        /// <summary>
        /// Draws the fruit count and health icons. It counts down fruittime and healthtime, and
        /// healthtime also sets bloom sepia, so 2 s left gives full tint and the tint fades to 0.
        /// </summary>
        private void drawGUI(GameTime gametime)
        {
            
            spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            if (fruittime > TimeSpan.Zero)
            {
                fruittime -= gametime.ElapsedGameTime;
            }
            // The tint only changes while healthtime is still positive.
            if (healthtime > TimeSpan.Zero)
            {
                healthtime-=gametime.ElapsedGameTime;
                bloom.Sepia = (healthtime.Seconds * 1000 + healthtime.Milliseconds) / 2000f;
            }
            
            //show fruit with colored text
            float fadefruit = fruittime.Milliseconds / 1000.0f;
            // Only the millisecond part of each timer sets the icon tint, so the tint eases off
            // through each second.
            float fadehealth = healthtime.Milliseconds / 1000.0f;

            //fruit
            spritebatch.Draw(fruitimg, new Vector2(1028, 40), new Color(1, 1 - fadefruit * .2f, 1 - fadefruit));
            spritebatch.DrawString(font, numfruit.ToString(), new Vector2(1052, 66), Color.Black);
            // Health outside 0 to 3 draws no icon.
            switch (health)
            {
                case 0:
                    spritebatch.Draw(healthimg0, new Vector2(1100, 40), new Color(1, 1 - fadehealth * .8f, 1 - fadehealth));
                    break;
                case 1:
                    spritebatch.Draw(healthimg1, new Vector2(1100, 40), new Color(1, 1 - fadehealth * .8f, 1 - fadehealth));
                    break;
                case 2:
                    spritebatch.Draw(healthimg2, new Vector2(1100, 40), new Color(1,1-fadehealth*.8f, 1-fadehealth));
                    break;
                case 3:
                    spritebatch.Draw(healthimg3, new Vector2(1100, 40), new Color(1, 1 - fadehealth * .8f, 1 - fadehealth));
                    break;
            }

            if (health > 0)
            {
                if (gamedata.difficulty == 0)
                {
                    if (health == 1)
                    {
                        // At one health point the text pulses: (cos 4t + 1) / 2 runs from 0 to 1
                        // with a period of about 1.57 s.
                        free.floata = (float)Math.Cos(gametime.TotalGameTime.TotalSeconds * 4);
                        free.floata = (free.floata + 1) / 2;
                        spritebatch.DrawString(font, health.ToString() + "/3", new Vector2(1125, 80), new Color(free.floata, free.floata, free.floata));
                    }
                    else
                    {
                        spritebatch.DrawString(font, health.ToString() + "/3", new Vector2(1125 ,80), Color.White);
                    }
                }
                else
                {
                    if (health == 1)
                    {
                        free.floata = (float)Math.Cos(gametime.TotalGameTime.TotalSeconds * 4);
                        free.floata = (free.floata + 1) / 2;
                        spritebatch.DrawString(font, health.ToString() + "/2", new Vector2(1125,80), new Color(free.floata, free.floata, free.floata));
                    }
                    else
                    {
                        spritebatch.DrawString(font, health.ToString() + "/2", new Vector2(1125, 80), Color.White);
                    }
                }
            }
            
            spritebatch.End();
        }

        /// <summary>
        /// Draws the sky domes around the player with alpha blending, then restores opaque
        /// blending. The back dome (scale 12) turns about once every 40 minutes, 1 rad per 380 s,
        /// only on dark levels. The inner dome (scale 11) is drawn and turned only on day levels.
        /// Both are centred under the player at Y −40 and use the world's current view and
        /// projection.
        /// </summary>
        private void drawSky(GameTime gameTime)
        {
            GraphicsDevice myscreen = graphics.GraphicsDevice;
            myscreen.BlendState = BlendState.AlphaBlend;
            
            float skyangle = 0;
            // Dark levels are told apart by emissive below 0.15, as set in LoadContent.
            if (emissive.X < .15f)
            {
                skyangle = (float)gameTime.TotalGameTime.TotalSeconds / 380f % MathHelper.TwoPi;
            }
            
            foreach (ModelMesh mesh in skydome.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.AmbientLightColor = worldpiece.ambient;
                    effect.DiffuseColor = worldpiece.diffuse;
                    effect.EmissiveColor = emissive;
                    effect.PreferPerPixelLighting = true;
                    effect.World = Matrix.CreateFromYawPitchRoll(skyangle, 3f * MathHelper.PiOver2, 0.0f)
                                    * Matrix.CreateScale(12)
                                    * Matrix.CreateTranslation(lastspot.X, -40f, lastspot.Z);
                    effect.Projection = worldpiece.cameraProjectionMatrix;
                    effect.View = worldpiece.cameraViewMatrix;
                }
                mesh.Draw();

            }
            if (emissive.X >= .15f)//bright day
            {
                skyangle = (float)gameTime.TotalGameTime.TotalSeconds / 380f % MathHelper.TwoPi;
                foreach (ModelMesh mesh in skyinner.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.AmbientLightColor = worldpiece.ambient;
                        effect.DiffuseColor = worldpiece.diffuse;
                        effect.EmissiveColor = emissive;
                        effect.PreferPerPixelLighting = true;
                        effect.World = Matrix.CreateFromYawPitchRoll(skyangle, 3f * MathHelper.PiOver2, 0.0f)
                                        * Matrix.CreateScale(11)
                                        * Matrix.CreateTranslation(lastspot.X, -40f, lastspot.Z);
                        effect.Projection = worldpiece.cameraProjectionMatrix;
                        effect.View = worldpiece.cameraViewMatrix;
                    }
                    mesh.Draw();

                }
            }
            // Later drawing expects opaque blending.
            myscreen.BlendState = BlendState.Opaque;
        }

        

        

        /// <summary>
        /// Draws the pause book through the world and, once its page animation is done, the overlay
        /// for the current page: menu text and map, collectibles grid, page detail, controls or the
        /// final journal text.
        /// </summary>
        private void drawPause(GameTime gameTime)
        {
            graphics.GraphicsDevice.BlendState = BlendState.Opaque;
            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            worldpiece.drawSomeObject(ref menubook, ref gameTime);

            // fade stays 1, so the menu alpha below is always 2.
            float fade = 1f;


            if (menubook.animDone())
            {
                switch (pauseMode)
                {
                    case 4:
                    case 6:
                    case 7:
                        //journal
                        break;
                    case 1: //menubook
                        spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
                        spritebatch.DrawString(font, "Resume Game", new Vector2(270, 140), new Color(0f, 0f, 0f, fade * 2));
                        spritebatch.DrawString(font, "Restart Level", new Vector2(270, 208), new Color(0f, 0f, 0f, fade * 2));
                        spritebatch.DrawString(font, "Y-Axis: " + gamedata.getCameraY(), new Vector2(257, 276), new Color(0, 0, 0, fade * 2));
                        spritebatch.DrawString(font, "X-Axis: " + gamedata.getCameraX(), new Vector2(257, 344), new Color(0, 0, 0, fade * 2));
                        spritebatch.DrawString(font, "Hints", new Vector2(320, 412), new Color(0f, 0f, 0f, fade * 2));
                        spritebatch.DrawString(font, "Controls", new Vector2(284, 480), new Color(0f, 0f, 0f, fade * 2));
                        spritebatch.DrawString(font, "Journal", new Vector2(290, 548), new Color(0f, 0f, 0f, fade * 2));
                        spritebatch.DrawString(font, "Exit To Menu", new Vector2(270, 616), new Color(0f, 0f, 0f, fade * 2));

                        // The chosen entry is drawn again in white, 2 pixels up and left of the
                        // black text.
                        switch (pauseChoice)
                        {
                            case 0:
                                spritebatch.DrawString(font, "Resume Game", new Vector2(268, 138), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 1:
                                spritebatch.DrawString(font, "Restart Level", new Vector2(268, 206), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 2:
                                spritebatch.DrawString(font, "Y-Axis: " + gamedata.getCameraY(), new Vector2(257, 274), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 3:
                                spritebatch.DrawString(font, "X-Axis: " + gamedata.getCameraX(), new Vector2(257, 342), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 4:
                                spritebatch.DrawString(font, "Hints", new Vector2(318, 410), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 5:
                                spritebatch.DrawString(font, "Controls", new Vector2(282, 478), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 6:
                                spritebatch.DrawString(font, "Journal", new Vector2(288, 546), new Color(1f, 1f, 1f, fade * 2));
                                break;
                            case 7:
                                spritebatch.DrawString(font, "Exit To Menu", new Vector2(268, 614), new Color(1f, 1f, 1f, fade * 2));
                                break;

                        }

                        //code for map
                        if (gamedata.mode != 4 && gamedata.mode<7)
                        {
                            // The map is shown only in modes below 4 and in modes 5 and 6.
                            int mapimage = 0;
                            int hiddentiles = 0;
                            free.vector2b.X = 8;
                            free.vector2b.Y = 8;

                            // Each explored tile with an id other than 0 is drawn as a 16-pixel
                            // sprite at (592 + 16i, 100 + 16j), centred on its origin (8, 8) and
                            // rotated by the tile's rotation negated, so tile (3, 2) sits at (640,
                            // 132).
                            for (int i = 0; i < mapsize; i++)
                            {
                                for (int j = 0; j < mapsize; j++)
                                {
                                    // mapimage is the index into pauseMap for the tile's kind,
                                    // or -1 for none.
                                    if (map[i][j].onmap && map[i][j].id!=0)
                                    {
                                        switch (map[i][j].id)
                                        {
                                            case 1: //start
                                                mapimage = 0;
                                                break;
                                            case 2:
                                            case 3:
                                            case 4://hedge ---these are black
                                            case 5://hedge ---these are black
                                                mapimage = 1;
                                                break;
                                            case 6://waterway stuff
                                            case 7:
                                            case 8:
                                            case 9:
                                                mapimage = 2;
                                                break;
                                            case 10:
                                            case 11:
                                                mapimage = 3;
                                                break;
                                            case 12:
                                            case 13:
                                                mapimage = 4;
                                                break;
                                            case 14:
                                                mapimage = 5;
                                                break;
                                            case 25:
                                            case 26:
                                                mapimage = 6;
                                                break;
                                            case 27:
                                            case 28:
                                                mapimage = 7;
                                                break;
                                            case 30:
                                            case 31:
                                            case 32:
                                            case 33:
                                                mapimage = 8;
                                                break;
                                            case 34:
                                            case 35:
                                                mapimage = 9;
                                                break;
                                            default:
                                                mapimage = -1;
                                                break;
                                        }

                                        free.vector2a.X = 592 + i * 16;
                                        free.vector2a.Y = 100 + j * 16;
                                        if (mapimage != -1)
                                        {
                                            // Tiles whose id has no sprite (mapimage −1) are
                                            // counted as explored but not drawn.
                                            spritebatch.Draw(pauseMap[mapimage], free.vector2a, null, Color.White, MathHelper.TwoPi - map[i][j].rotation, free.vector2b, 1, SpriteEffects.None, 0);
                                        }
                                    }
                                    else if (!map[i][j].onmap)
                                    {
                                        // Only unexplored tiles are counted, of any id, including
                                        // plain ones.
                                        hiddentiles++;
                                    }
                                }
                            }
                            // The award is requested on every frame drawn while the whole map is
                            // explored.
                            if (hiddentiles == 0)
                                awards.ProcAward(128);
                            //map border
                            spritebatch.Draw(blackpixel, new Rectangle(580, 88, 16 * mapsize + 4, 4), new Color(1, 1, 1, .5f));
                            // The border is four half-transparent strips around the 16 × mapsize
                            // square.
                            spritebatch.Draw(blackpixel, new Rectangle(580, 88, 4, 16 * mapsize + 4), new Color(1, 1, 1, .5f));
                            spritebatch.Draw(blackpixel, new Rectangle(580, 92 + 16 * mapsize, 16 * mapsize + 4, 4), new Color(1, 1, 1, .5f));
                            spritebatch.Draw(blackpixel, new Rectangle(580 + 16 * mapsize, 88, 4, 16 * mapsize + 4), new Color(1, 1, 1, .5f));
                            //my position
                            if (tilespot.X >= 0 && tilespot.X < mapsize && tilespot.Y >= 0 && tilespot.Y < mapsize)
                            {
                                // The pointer sits on the player's tile and turns with camsector.
                                free.vector2a.X = tilespot.X * 16 + 592;
                                free.vector2a.Y = tilespot.Y * 16 + 100;
                                spritebatch.Draw(pauseMap[10], free.vector2a, null, Color.White, MathHelper.TwoPi - camsector * (float)(Math.PI * 2 / 8) / 2, free.vector2b, 1, SpriteEffects.None, 0);
                            }
                            //finish location
                            spritebatch.Draw(pauseMap[11], new Vector2(finish.X * 16 + 592, finish.Y * 16 + 100), null, Color.White, 0, free.vector2b, 1, SpriteEffects.None, 0);

                        }
                        spritebatch.End();
                        break;
                    case 2: //collectibles screen
                        spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                        // Page 6 and 7 journal content is not drawn in this method.
                        journal.Draw(jchoice, jselected, fade, ref gameTime, 6, ref spritebatch, false);
                        
                        spritebatch.End();
                        break;
                    case 3://page detail screen
                        spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                        journal.Draw(jchoice, jselected, fade, ref gameTime, 7, ref spritebatch, false);

                        spritebatch.End();

                        break;
                    case 5:
                        spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                        // The controls image is centred on x 640.
                        spritebatch.Draw(controls, new Vector2(640 - controls.Width / 2, 80), Color.White);
                        spritebatch.End();

                        break;
                    case 8:
                        spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                        journal.DrawLargeText("My name was Amelia. This will be the last I write. My father's workers scoured the mansion today. I was knocked unconscious and dreamt, dreams that were both real and not, evanescent and enduring. The Raven came down from his Tower and taught me. He taught me the frailty of humanty, the virulance, the waste. My name was Amelia, but I awoke as the Raven Queen. I awoke with a purpose.  The next part of our Journey.. begins now.", spritebatch);
                        spritebatch.End();

                        break;

                }
            }
        }

        /// <summary>
        /// Collects the active tiles that the world accepts into drawtiles, ordered back to front
        /// for the camera's quadrant (camsector 0 to 15 in blocks of 4). It then copies them into
        /// sortedTiles, grouped by simple tile type for batching.
        /// </summary>
        private void BuildTileArray()
        {
            // Each case fixes the loop direction of i and j so tiles come out in an order that
            // depends on the camera sector; only tiles that are active and accepted by
            // worldpiece.fitTile are kept.
            drawtilecount = 0;
            switch (camsector)
            {
                case 0:case 1:case 2:case 3:
                    for (int i = (mapsize - 1); i >= 0; i--)
                    {
                        for (int j = 0; j < mapsize; j++)
                        {
                            if (map[i][j].active && worldpiece.fitTile(i,j))
                            {
                                // Full array: grows by 8 and keeps the collected tiles.
                                if (drawtilecount == drawtiles.Length)
                                {
                                    Tile[] temp = new Tile[drawtiles.Length + 8];
                                    for (int k = 0; k < drawtiles.Length; k++)
                                        temp[k] = drawtiles[k];
                                    drawtiles = temp;
                                }
                                
                                drawtiles[drawtilecount++] = map[i][j];
                                
                            }
                        }
                    }
                    break;
                case 4: case 5: case 6: case 7:
                    for (int i = 0; i < mapsize; i++)
                    {
                        for (int j = 0; j < mapsize; j++)
                        {
                            if (map[i][j].active && worldpiece.fitTile(i, j))
                            {
                                
                                    if (drawtilecount == drawtiles.Length)
                                    {
                                        Tile[] temp = new Tile[drawtiles.Length + 8];
                                        for (int k = 0; k < drawtiles.Length; k++)
                                            temp[k] = drawtiles[k];
                                        drawtiles = temp;
                                    }
                                    drawtiles[drawtilecount++] = map[i][j];
                                
                            }
                        }
                    }
                    break;
                case 8: case 9: case 10: case 11:
                    for (int i = 0; i < mapsize; i++)
                    {
                        for (int j = (mapsize - 1); j >= 0; j--)
                        {
                            if (map[i][j].active && worldpiece.fitTile(i, j))
                            {
                                
                                    if (drawtilecount == drawtiles.Length)
                                    {
                                        Tile[] temp = new Tile[drawtiles.Length + 8];
                                        for (int k = 0; k < drawtiles.Length; k++)
                                            temp[k] = drawtiles[k];
                                        drawtiles = temp;
                                    }
                                    drawtiles[drawtilecount++] = map[i][j];
                                
                            }
                        }
                    }
                    break;
                case 12: case 13: case 14: case 15:
                    for (int i = (mapsize - 1); i >= 0; i--)
                    {
                        for (int j = (mapsize-1); j >= 0; j--)
                        {
                            if (map[i][j].active && worldpiece.fitTile(i,j))
                            {
                                
                                    if (drawtilecount == drawtiles.Length)
                                    {
                                        Tile[] temp = new Tile[drawtiles.Length + 8];
                                        for (int k = 0; k < drawtiles.Length; k++)
                                            temp[k] = drawtiles[k];
                                        drawtiles = temp;
                                    }
                                    drawtiles[drawtilecount++] = map[i][j];
                                
                            }
                        }
                    }
                    break;
                    
            }

           
            // sortedTiles grows to at least the count and is never shrunk.
            if (drawtilecount > sortedTiles.Length)
                sortedTiles = new Tile[drawtilecount];

            //copy over drawtile array
            for (int i = 0; i < drawtilecount; i++)
            {
                sortedTiles[i] = drawtiles[i];
            }
            // Nulls after the count mark the end for the loops below and in drawTiles.
            for (int i = drawtilecount; i < sortedTiles.Length; i++)
            {
                sortedTiles[i] = null;
            }

            //this section of code sorts the tiles so that the tiles
            //draw in batches
            int tmpid = -1;
            Tile tmptile = null;
            int inner = 0;
            // Each step takes the tile at inner and moves later tiles of the same SimpleTileType
            // up behind it, so tiles of one type end up next to each other.
            while (inner < sortedTiles.Length && sortedTiles[inner] != null)
            {
                tmpid = worldpiece.SimpleTileType(sortedTiles[inner].id);

                inner++;
                for (int i = inner+1; i < sortedTiles.Length && sortedTiles[i] != null; i++)
                {
                    if (tmpid == worldpiece.SimpleTileType(sortedTiles[i].id))
                    {
                        tmptile = sortedTiles[inner];
                        sortedTiles[inner] = sortedTiles[i];
                        sortedTiles[i] = tmptile;
                        inner++;
                    }
                }
            }
        }
        
        /// <summary>
        /// Draws tiles as runs of the same SimpleTileType: a run of one goes through drawTile,
        /// longer runs through drawInstancedTile with their world matrices. Mode 0 draws every
        /// type; other modes only type 0, which is skipped while the world draws its shadow map.
        /// </summary>
        private void drawTiles(ref GameTime gameTime, int drawmode)
        {
            // Resetting lastTileId makes the world treat the first tile drawn as a new type.
            worldpiece.lastTileId = -1;
            // Mode 0 is opaque with depth writes; mode 2 blends and reads depth without writing
            // it.
            if (drawmode == 0)
            {
                graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
            else if (drawmode == 2)
            {
                graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                graphics.GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
                
            }
            // Modes 0, 1 and 3 use the grouped list; other modes use the back-to-front list.
            Tile[] draw = null;
            if(drawmode==0 || drawmode==1 || drawmode == 3)
                draw = sortedTiles;
            else
                draw = drawtiles;

            int start = 0;
            int end = 0;
            int tiletype = -1;
            while (start < draw.Length && draw[start] != null)
            {
                tiletype = worldpiece.SimpleTileType(draw[start].id);
                end = start;

                // end runs to the first tile of a different type or to the null marker.
                while (end < draw.Length && draw[end] != null &&
                    worldpiece.SimpleTileType(draw[end].id) == tiletype)
                    end++;

                
                    if (end - start == 1) //this is just one tile
                    {
                        if (drawmode == 0 || tiletype == 0)
                        {
                            if (tiletype != 0 || !worldpiece.drawShadowMap)
                                worldpiece.drawTile(ref draw[start], gameTime, ref lastspot, drawmode);
                            
                        }
                        start++;
                    }
                    else
                    {
                        if (drawmode == 0 || tiletype == 0)
                        {
                            if (tiletype != 0 || !worldpiece.drawShadowMap)
                            {
                                // The instance buffer only grows; surplus entries past the count
                                // are ignored.
                                if (instances == null || instances.Length < (end - start))
                                        instances = new Matrix[end - start];
                                for (int i = start; i < end; i++)
                                {
                                    instances[i - start] = draw[i].worldMatrix;
                                }
                                worldpiece.drawInstancedTile(ref draw[start], gameTime, ref lastspot, instances, drawmode, end - start);
                            }
                            
                        }
                        start = end;
                    }
                
            }

            // Modes 2 and 4 put back opaque blending and default depth for later drawing.
            if(drawmode==4 || drawmode==2)
            {
                graphics.GraphicsDevice.BlendState = BlendState.Opaque;
                graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            }
        }

        /// <summary>
        /// Draws everything in the scene for one pass; Draw calls it twice per frame, once into the
        /// shadow target and once for the lit image. Objects are culled by active tile, a view cone
        /// around camang and nearness, then the world, tiles and particles are drawn.
        /// </summary>
        public void DrawMaster(GameTime gameTime)
        {
            if (!this.hideyou)
            {
                worldpiece.drawCharModel(ref you, ref animationPlayer);
            }
            //of drawn tiles, draw tileObjects
            for (int i = 0; i < tileobjects.Length; i++)
            {
                
                // Tile objects outside the map are always drawn; inside they need to be within 10
                // units of the camera or on an active tile within 1.8 rad of the view.
                if (tileobjects[i].alive)
                {
                    if (tileobjects[i].position.X >= 0 && tileobjects[i].position.X < mapsize * tilesize && 
                        tileobjects[i].position.Z >= 0 && tileobjects[i].position.Z < mapsize * tilesize )
                    {
                        // tile must be a valid map index for any object positioned inside the map.
                        if (distanceIgnoreY(cameraPosition, tileobjects[i].position) < tilesize ||
                            (map[(int)tileobjects[i].tile.X][(int)tileobjects[i].tile.Y].active &&
                            angleDiff(lastspot, tileobjects[i].position, (float)camang) < 1.8))
                        {

                            // Water objects (id 9) are drawn as a 15 by 15 patch offset a quarter
                            // tile back on X and Z.
                            if (tileobjects[i].id == 9) //watery
                            {
                                worldpiece.drawWater(ref gameTime, new Vector3(tileobjects[i].position.X - tilesize / 4, tileobjects[i].position.Y, tileobjects[i].position.Z - tilesize / 4), new Vector2(tilesize * 1.5f, tilesize * 1.5f), cameraPosition);
                            }
                            else
                            {
                                worldpiece.drawSomeObject(ref tileobjects[i], ref gameTime); //need a special case for water
                            }
                        }
                    }
                    else
                    {
                        worldpiece.drawSomeObject(ref tileobjects[i], ref gameTime);
                    }
                }
            }

            //draw fruit
            foreach (Fruit f in fruit)
            {
                if (f.alive) //only draw fruit in front of you
                {
                    // Fruit is drawn when within 1.5 rad of the view or 10 units of the player,
                    // and, inside the map, on an active tile.
                    if (angleDiff(lastspot, f.position, (float)camang) < 1.5 || distanceIgnoreY(lastspot, f.position) < tilesize)
                    {
                        if (f.position.X < 0 || f.position.X > 10 * mapsize || f.position.Z < 0 || f.position.Z > 10 * mapsize
                            || map[(int)(f.position.X / tilesize)][(int)(f.position.Z / tilesize)].active)
                        {
                            fruitobject.position.X = f.position.X;
                            fruitobject.position.Y = f.position.Y;
                            fruitobject.position.Z = f.position.Z;
                            worldpiece.drawSomeObject(ref fruitobject, ref gameTime);
                        }
                    }
                }
            }
            //add objects
            Matrix handoffset = Matrix.CreateFromYawPitchRoll(0f,0f,(float)(3*Math.PI/2))*Matrix.CreateTranslation(.2f, 0 , 0);
            // Hand and chest offsets place the wand relative to the bone it is drawn on.
            Matrix chestoffset = Matrix.CreateFromYawPitchRoll(0f, (float)(Math.PI / 2), 0) * Matrix.CreateTranslation(-.2f, 0, -2);

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].alive)
                {
                    // Ids 18, 19 and 14 are always drawn. Others need an active tile within 1.5
                    // rad of the view, or to lie within 22 units of the player.
                    if (objects[i].id == 18 || objects[i].id == 19 || 
                        objects[i].id == 14 || map[(int)objects[i].tile.X][(int)objects[i].tile.Y].active 
                        && angleDiff(lastspot, objects[i].position, (float)camang) < 1.5 ||
                        (distanceIgnoreY(lastspot, objects[i].position) < tilesize * 2.2f))
                    {
                        // Wand child codes: −1 draws it as a loose object, −2 in the player's
                        // right hand, and any other value is an index into ai for the creature
                        // holding it.
                        if (objects[i].id == 14 && objects[i].child != -1)
                        {
                            //handle cases where the wand is dropped or held by AI
                            if (objects[i].child == -2)
                            {
                                handoffset = Matrix.CreateFromYawPitchRoll(0f, (float)(Math.PI), (float)(Math.PI / 2)) * Matrix.CreateTranslation(.2f, .25f, -.1f);
                                worldpiece.drawHeldObject(ref objects[i], ref skinningData, ref animationPlayer, "Hand_R", handoffset);
                            }
                            else if (ai[objects[i].child].aid == 3)
                            {
                                // Shadows (aid 3) carry the wand at the chest; other holders in
                                // their hand, only while the player is below Y 10.
                                worldpiece.drawHeldObject(ref objects[i], ref ai[objects[i].child].skinningData, ref ai[objects[i].child].animationPlayer, "UpperChest", chestoffset);
                            }
                            else if (lastspot.Y < tilesize)
                            {
                                worldpiece.drawHeldObject(ref objects[i], ref ai[objects[i].child].skinningData, ref ai[objects[i].child].animationPlayer, "Hand_R.001", handoffset);
                            }
                        }
                        else
                        {
                            worldpiece.drawSomeObject(ref objects[i], ref gameTime);
                        }
                    }
                }
            }
            //groundFlowers go on floor no matter what
            for (int i = 0; i < groundflowers.Length; i++)
            {
                // Flowers appear only on active tiles.
                if (groundflowers[i].alive && map[(int)groundflowers[i].tile.X][(int)groundflowers[i].tile.Y].active)
                {
                    worldpiece.drawAlphaObject(ref groundflowers[i], ref gameTime,1f,true,true);
                }
            }


            //add creatures
            for (int i = 0; i < ai.Length; i++)
            {
                if (ai[i].alive)
                {
                    // Creatures with negative Z skip the tile test.
                    if (ai[i].position.Z < 0 || map[(int)(ai[i].position.X / tilesize)][(int)(ai[i].position.Z / tilesize)].active)
                    {
                        if (distanceIgnoreY(cameraPosition, ai[i].position) < tilesize
                            || angleDiff(cameraPosition, ai[i].position, (float)camang) < 1.5)
                        {
                            worldpiece.drawSkinnedModel(ref ai[i].model, ref ai[i].animationPlayer, ai[i].aid);
                        }
                    }
                }
            }

            //draw DecoWater
            worldpiece.Draw(ref gameTime, lastspot, (float)camang, cameraPosition);

            // Tiles are collected after objects so BuildTileArray reflects this frame's active set
            // and sector.
            BuildTileArray();
            // Mode 0 draws every tile type; the other two passes add type 0 tiles when not drawing
            // the shadow map.
            drawTiles(ref gameTime, 0); //for light calcuations

            if (!worldpiece.drawShadowMap )
            {
                drawTiles(ref gameTime, 1);
                drawTiles(ref gameTime, 2);
            }

            //draw particles - first do a first person particle or two that stays with you
            worldpiece.drawParticles(ref gameTime, face, ref lastspot, ref map);
            
        }

        /// <summary>
        /// Renders a frame: shadow pass into the world's render target, an optional blur on dark
        /// levels, then the lit scene inside the bloom pass with sky, sun position, DrawMaster and
        /// GUI. Fades for death, victory and level start come next, then the pause book, awards and
        /// text. Sepia is forced at one health point or less.
        /// </summary>
        public void Draw(GameTime gameTime)
        {

            
              graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            
            //calculate ViewMatrix
            worldpiece.CreateLightViewProjectionMatrix(new Vector3(lastspot.X, 0, lastspot.Z), (float)camang);


            // The light matrix is built around the player on the ground and the camera angle.
            worldpiece.PrepareDrawShadow();

            // Outside the map or above Y 9 the world activates tiles itself.
            if (lastspot.X < 0 || lastspot.X >= mapsize * tilesize || lastspot.Z < 0 || lastspot.Z >= mapsize * tilesize || lastspot.Y>tilesize-1)
            {
                worldpiece.activateMap(ref map);
            }

            graphics.GraphicsDevice.SetRenderTarget(worldpiece.shadowRenderTarget);
            graphics.GraphicsDevice.Clear(Color.White);

            // First pass: the scene goes into the cleared shadow target.
            DrawMaster(gameTime);

            worldpiece.shadowMap = worldpiece.shadowRenderTarget;

            // Dark levels blur the shadow map and weaken the shadows with the same condition used
            // for the sky in LoadContent.
            if ((gamedata.currentlevel > 6 && gamedata.mode < 4) || (gamedata.currentlevel >= 9 && gamedata.mode == 4))
            {
                bloom.DrawBlur(ref worldpiece.shadowRenderTarget);
                worldpiece.setShadowPower(.5f);
            }
            
            

            bloom.BeginDraw();

            graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            // Clears the lit pass to a dark green before the sky is drawn.
            graphics.GraphicsDevice.Clear(new Color(.2f,.4f,.1f));
            worldpiece.PrepareDrawWithShadow(ref lastspot);

            //sky dome color changes depending on the day/night cycle
            drawSky(gameTime);

            
            // Counters reset each frame before the lit pass.
            worldpiece.drawncount = 1;
            worldpiece.vertCount = 0;

            //calculate sun position for the "sun"
            Vector3 v = new Vector3(cameraPosition.X - worldpiece.sundir.X,
                cameraPosition.Y - worldpiece.sundir.Y, cameraPosition.Z - worldpiece.sundir.Z);
            // The point one unit opposite the sun direction from the camera is run through the
            // view-projection; the translation row of the product holds its clip-space position
            // before the perspective divide.
            Matrix m = Matrix.CreateTranslation(v);
            m *= worldpiece.cameraViewProjection;
            v = m.Translation;
            
            // A sun in front of the view sets the bloom light position; otherwise Y 5 pushes it
            // away.
            if (v.Z > -.5)
                bloom.lightPosition = new Vector2(v.X + .5f, 1.0f - v.Y * .375f);
            else
                bloom.lightPosition.Y = 5f;

            DrawMaster(gameTime);


            //the gui at the top of the screen
            if (drawgui)
                drawGUI(gameTime);

            double sec = timeinlevel.TotalMinutes * 60;
            spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            // Death overlay between 4 and 8 seconds: alpha rises from 0 to 1, so at 6 s it is 0.5.
            if (health <= 0 && sec < 8)
            {
                if (sec >= 8)
                {
                    spritebatch.Draw(black, new Vector2(0, 0), Color.Black);
                }
                else if (sec >= 4)
                {
                    float fadeout = ((timeinlevel.Seconds - 4) * 1000 + timeinlevel.Milliseconds) / 4000f;
                    spritebatch.Draw(black, new Vector2(0, 0), new Color(0, 0, 0, fadeout));
                }
            }
            else if(victory)
            {
                // Victory fade: alpha is seconds over 4, reaching full black when Update sets
                // complete.
                float fade = (timeinlevel.Seconds * 1000 + timeinlevel.Milliseconds) / 4000f;
                spritebatch.Draw(black, new Vector2(0, 0), new Color(0, 0, 0, fade));
            }
            else if (sec < 6 && start)
            {
                
                // Level start: black for four seconds, then alpha falls from 1 to 0 over two: 0.5
                // at 5 s.
                if (sec >= 4)
                {
                    float fadein = 1 - ((timeinlevel.Seconds - 4) * 1000 + timeinlevel.Milliseconds) / 2000f;
                    spritebatch.Draw(black, new Vector2(0, 0), new Color(0, 0, 0, fadein));
                }
                else
                    spritebatch.Draw(black, new Vector2(0, 0), Color.Black);

            }
            else if (sec < 7.1) //don't let this turn off the music
                start = false;
            
            // One sprite batch covers all three overlays.
            spritebatch.End();

            
            //pause screen
            if (pause)
            {
                // The book is drawn over the faded scene.
                drawPause(gameTime);
            }

            awards.DrawActiveAward(spritebatch,true,gameTime);
            
            //text display
            if (textmessage.Length > 1)
                drawText(gameTime);
            else
            {
                // When no message is showing the world may supply one; on levels up to 2 at
                // difficulty 0 tutorial hints follow.
                string temp;
                int time = 0;
                int textx = 0;
                int texty = 0;
                temp = worldpiece.getText(ref textx, ref texty, ref time, lastspot);
                if (temp != "")
                {
                    drawText(temp, textx, texty, time);
                }
                else if (gamedata.currentlevel <= 2 && gamedata.difficulty == 0)
                {
                    for (int i = 0; i < objects.Length && temp == ""; i++)
                    {
                        if (objects[i].id == 28 && objects[i].alive)
                        {
                            // Weed hint within one tile of a live weed, dirt hint when standing on
                            // a live dirt pile's tile.
                            if (Math.Abs(objects[i].tile.X - tilespot.X) <= 1 && Math.Abs(objects[i].tile.Y - tilespot.Y) <= 1)
                            {
                                temp = "Pick the Weeds to reveal your map.";
                            }
                        }
                        else if (objects[i].id == 30 && objects[i].alive && objects[i].tile == tilespot)
                        {
                            temp = "Plant fruit on dirt piles for a chance for a reward...";
                        }
                    }
                    if (temp != "")
                    {
                        drawText(temp, 200, 100, 5);
                    }
                }
            }
            
            // Overrides the sepia drawGUI set from healthtime, so one health point keeps full
            // sepia.
            if (health <= 1)
            {
                bloom.Sepia = 1f;
            }
            
        }
    }
}
