/*
 * Builds and runs one level of the labyrinth, a World subclass. LoadContent places the collision
 * shapes, models and props, and rejection-samples random trees. linkLevel must run next: it pulls
 * water tiles, gates, urns, trees, vines and route switches out of the linked tile and object
 * arrays, then lowers the whole water network. After that, interactions toggle book and switch
 * actions; Update turns those actions into per-call changes in a set of shared floats (stairalpha,
 * waterheight, treeprogress and others); and heightmap, mapCollision and Draw read those floats to
 * shape walking, blocking and rendering. reload puts most of those floats back to their
 * LoadContent values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Labyrinth
{
    class WorldSix : World
    {
        /// <summary>
        /// Sixty scenery trees: one fixed at local (54, 46) and the rest randomly placed.
        /// mapCollision tests them only when y is exactly 0.
        /// </summary>
        private Object[] trees;
        /// <summary>
        /// 123 static props. Indices 0-15 are ground wall pieces, 16-63 are copies of those at
        /// heights 7, 20 and 27, and 92-96 ride the water in Update. The loop in LoadContent starts
        /// indices 115-122 in action 1, and mapCollision moves them to action 2.
        /// </summary>
        private Object[] objects;
        /// <summary>
        /// Fourteen wall pieces at ground height, placed in back-to-back pairs one unit apart. They
        /// block movement only when their Y equals the caller's y exactly.
        /// </summary>
        private Object[] hitobjects;
        /// <summary>
        /// Eight interactable objects of id 602. Their action values (1 or 2 once toggled) drive
        /// most of Update: the stair, water, bookcase, window, tree and sliding wall all follow
        /// them.
        /// </summary>
        private Object[] books;
        /// <summary>
        /// Mixed group. [0] is toggled by books[0] and by the water level, [1] is the spiral stair,
        /// [3]-[7] fade with windowalpha, and [2] and [8] are the same instances as objects[7] and
        /// objects[39].
        /// </summary>
        private Object[] fadeobjects;
        /// <summary>
        /// Drawn at the same spot as livingtree and cross-faded against it by treeprogress. The
        /// trunk collision is blocks[1][34].
        /// </summary>
        private Object deadtree;
        private Object livingtree;
        /// <summary>
        /// Growth from 0 to 1. Update adds 0.002 per call while books[1] and books[4] are both on
        /// and the sunblock rests at oy+17, so full growth takes 500 calls.
        /// </summary>
        private float treeprogress;
        /// <summary>
        /// Multiplies both tree fades in Draw. It falls to 0 while books[5] is on, and tryInteract
        /// needs it at exactly 0 before books[2] can be used.
        /// </summary>
        private float treealpha;
        /// <summary>
        /// Visibility of the spiral stair, from 0 to 1. heightmap uses the spiral only at exactly
        /// 1, while mapCollision treats any non-zero value as a stair that is present.
        /// </summary>
        private float stairalpha;
        /// <summary>
        /// Fades toward 0 while books[3] is on. While it is non-zero, specialblocks[1] blocks the
        /// ground-level gap.
        /// </summary>
        private float bookcasealpha;
        /// <summary>
        /// Driven by books[2]. It fades fadeobjects[3]-[7], keeps specialblocks[2] solid while
        /// non-zero, and at 0 lets mapCollision trigger objects 115-122.
        /// </summary>
        private float windowalpha;
        /// <summary>
        /// Three collision bands chosen by height: [0] for y below 0, [1] for y from 0 to 10, and
        /// [2] for y above 10.
        /// </summary>
        private CollisionObject[][] blocks;
        /// <summary>
        /// Six shapes whose collision depends on level state, tested one by one in mapCollision.
        /// </summary>
        private CollisionObject[] specialblocks;
        private Model land;
        private Object caves;
        private Object libraryint;
        private Object libraryext;
        /// <summary>
        /// Fourteen slots filled by linkLevel: [0]-[1] the trees that die, [2]-[3] urns, [4] and
        /// [11]-[13] gates, [5]-[6] dead-tree copies, and [7]-[10] vines.
        /// </summary>
        private Object[] specialObjects;
        /// <summary>
        /// Rises by 0.004 per Update call while channel wll14 is raised. At 1 the first tree is
        /// gone and a gate opens.
        /// </summary>
        private float dead1alpha;
        private float dead2alpha;
        /// <summary>
        /// Level of the drawn water plane. Update keeps it between -11 and 3 and holds it near 0.5
        /// when exactly one of books[1] and books[4] is on.
        /// </summary>
        private float waterheight;
        /// <summary>
        /// Water tiles (id 9), found by their identifier. Action 0 means raised and 1 means
        /// lowered; Update moves their Y toward -1 or -6 to match.
        /// </summary>
        private Object[] water;
        /// <summary>
        /// Route switches turn1-turn8, held in slots 0-7. Action 1 and action 2 select which branch
        /// turnwaters follows.
        /// </summary>
        private Object[] switches;
        /// <summary>
        /// Moves only on difficulty 1. Its Z must be exactly oy+17 for the tree to grow.
        /// </summary>
        private Object sunblock;

        /// <summary>
        /// Step in the hint sequence, from 0 up to 5. getText advances it once per message shown,
        /// and getTip picks its text from it.
        /// </summary>
        private int texttrack;

        /// <summary>
        /// All setup is left to the base class; loading happens in LoadContent.
        /// </summary>
        public WorldSix(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm)
            : base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
            
        }

        public override void LoadContent()
        {
            // Restarts the hint sequence.
            texttrack = 0;

            // Every coordinate below is local and offset by (ox, oy). heightmap and mapCollision
            // subtract these again to get local tx and ty.
            ox = 10;
            oy = -120;

            // Normalized so windStr alone sets the strength of the sway. drawScaledAlpha and the
            // particle bursts both read it.
            windDir = new Vector3(1.0f, 0, 1.0f);
            windDir.Normalize();
            windStr = 0.1f;
            windSpeed = 0.4f;

            // Values for the shadow volume, read by the base class.
            shadowheight = 65;
            shadowdepth = 80;
            shadowwidth = 90;

            sundir = new Vector3(-0.2f, -1.0f, 0.3f);
            sundir.Normalize();
            suncolor = new Vector3(1f, 0.9f, 0.9f);
            sunspec = new Vector3(1f, 0.8f, 0.8f);
            ambient = new Vector3(0.4f, 0.4f, 0.3f);

            // Water drawn by drawWater in Draw. The plane's height is waterheight.
            waterModel = content.Load<Model>("models/objects/water_dirty");
            waterBumpMap = content.Load<Texture2D>("2D/waterbump_dirty");
            watershift = 0.5f;

            // Below-ground band: three walls around the sunken path at local x 40-50, z 30-60, the
            // area heightmap slopes down to -7.
            blocks = new CollisionObject[3][];
            blocks[0] = new CollisionObject[3];
            for (int i = 0; i < blocks[0].Length; i++)
            {
                blocks[0][i] = new CollisionObject();
            }
            // Example: ox + 40 = 50 and oy + 30 = -90, so this wall starts at world (50, -90) and
            // is 2 wide and 20 deep.
            blocks[0][0].makeRect(ox + 40, oy + 30, 2, 20, true);
            blocks[0][1].makeRect(ox + 48, oy + 30, 2, 20, true);
            blocks[0][2].makeRect(ox + 40, oy + 50, 10, 10, true);

            // Ground band, used when y is from 0 to 10: outer cliffs, the bookcase maze and the
            // house walls.
            blocks[1] = new CollisionObject[35];
            for (int i = 0; i < blocks[1].Length; i++)
            {
                blocks[1][i] = new CollisionObject();
            }
            blocks[1][0].makeRect(ox-50, oy-50, 140, 10, true);
            blocks[1][1].makeRect(ox-50, oy-50, 10, 160, true);
            blocks[1][2].makeRect(ox-50, oy+98, 120, 22, true);
            blocks[1][3].makeRect(ox+76, oy+40, 6, 70, true);
            blocks[1][4].makeRect(ox+76, oy-50, 44, 80, true);
            //Bookcase
            blocks[1][5].makeRect(ox + 120, oy + 30, 20, 10, true);
            // Bookcase maze pieces up to index 18 surround the interior east of x 76.
            blocks[1][6].makeRect(ox + 80, oy + 40, 30, 10, true);
            blocks[1][7].makeRect(ox + 100, oy + 50, 10, 10, true);
            blocks[1][8].makeRect(ox + 90, oy + 60, 20, 10, true);
            blocks[1][9].makeRect(ox + 90, oy + 80, 20, 10, true);
            blocks[1][10].makeRect(ox + 90, oy + 90, 10, 20, true);
            blocks[1][11].makeRect(ox + 100, oy + 100, 20, 20, true);
            blocks[1][12].makeRect(ox + 50, oy + 120, 10, 60, true);
            blocks[1][13].makeRect(ox + 140, oy + 100, 10, 10, true);
            blocks[1][14].makeRect(ox + 150, oy + 110, 10, 10, true);
            blocks[1][15].makeRect(ox + 140, oy + 40, 10, 20, true);
            blocks[1][16].makeRect(ox + 130, oy + 60, 10, 10, true);
            blocks[1][17].makeRect(ox + 118, oy + 50, 12, 30, true);
            blocks[1][18].makeRect(ox + 70, oy + 100, 11, 10, true);
            //House
            blocks[1][19].makeRect(ox - 0.5f, oy - 1.5f, 16, 2, true);
            // The gap from x 16 to 24 between this wall and index 19 is the doorway; mapCollision
            // blocks it with fadeobjects[0] while that object's action is 2.
            blocks[1][20].makeRect(ox + 16 + 8, oy - 1.5f, 16, 2, true);
            blocks[1][21].makeRect(ox, oy, 2, 10, true);
            blocks[1][22].makeRect(ox - 10, oy + 9.5f, 10, 1, true);
            blocks[1][23].makeRect(ox - 10, oy + 10, 1, 20, true);
            blocks[1][24].makeRect(ox - 10, oy + 29.5f, 10, 1, true);
            blocks[1][25].makeRect(ox, oy + 30, 1, 30, true);
            blocks[1][26].makeRect(ox, oy + 59.5f, 40, 1, true);
            blocks[1][27].makeRect(ox + 39, oy, 1, 10, true);
            blocks[1][28].makeRect(ox + 40, oy + 9.5f, 10, 1, true);
            blocks[1][29].makeRect(ox + 49, oy + 10, 1, 30, true);
            blocks[1][30].makeRect(ox + 39, oy + 30, 1, 30, true);
            blocks[1][31].makeRect(ox + 40, oy + 39.5f, 10, 1, true);
            blocks[1][32].makeRect(ox + 39, oy + 29.5f, 3, 1, true);
            blocks[1][33].makeRect(ox + 48, oy + 29.5f, 2, 1, true);
            // Trunk of the tree at local (10, 19), where deadtree and livingtree stand.
            blocks[1][34].makeCylinder(ox + 10, oy + 19, 2, true);

            // Upper band, used when y is above 10: library floor edges, the gallery and the rock
            // ridge.
            blocks[2] = new CollisionObject[25];
            for (int i = 0; i < blocks[2].Length; i++)
            {
                blocks[2][i] = new CollisionObject();
            }
            blocks[2][0].makeRect(ox - 0.5f, oy - 0.5f, 40, 1, true);
            blocks[2][1].makeRect(ox, oy, 1, 10, true);
            blocks[2][2].makeRect(ox - 10, oy, 10, 10, true);
            blocks[2][3].makeRect(ox - 10, oy + 9.5f, 1, 10, true);
            blocks[2][4].makeRect(ox - 10, oy + 10, 1, 20, true);
            blocks[2][5].makeRect(ox - 10, oy + 29.5f, 10, 1, true);
            blocks[2][6].makeRect(ox, oy + 30, 1, 30, true);
            blocks[2][7].makeRect(ox + 39, oy, 1, 10, true);
            blocks[2][8].makeRect(ox + 40, oy + 9.5f, 10, 1, true);
            blocks[2][9].makeRect(ox + 49, oy + 10, 1, 30, true);
            blocks[2][10].makeRect(ox + 48, oy + 29.5f, 2, 10, true);
            blocks[2][11].makeRect(ox + 39, oy + 30, 3, 30, true);
            blocks[2][12].makeRect(ox + 39, oy + 36, 8, 10, true);
            // Two thin pieces at x 15-18.5 and 22.5-26 leave the gap between them at the stair top
            // open.
            blocks[2][13].makeRect(ox + 15, oy + 39.5f, 3.5f, .5f, true);
            blocks[2][14].makeRect(ox + 22.5f, oy + 39.5f, 3.5f, .5f, true);
            blocks[2][15].makeRect(ox, oy+60, 20, 1, true);
            blocks[2][16].makeRect(ox + 30, oy+60, 10, 1, true);
            blocks[2][17].makeRect(ox + 10, oy+60, 10, 30, true);
            blocks[2][18].makeRect(ox + 20, oy + 89, 60, 10, true);
            blocks[2][19].makeRect(ox + 80, oy + 87, 50, 10, true);
            blocks[2][20].makeRect(ox + 30, oy + 60, 110, 20, true);

            // These four are the only ones in this band created without the final true argument;
            // camCollision skips any block whose hitCamera is not set.
            blocks[2][21].makeRect(ox - 5, oy + 15, 50, 10);

            blocks[2][22].makeRect(ox + 5, oy, 30, 30);
            blocks[2][23].makeRect(ox + 5, oy + 30, 12, 10);
            blocks[2][24].makeRect(ox + 22, oy + 30, 12, 10);

            // Shapes switched on and off by mapCollision from level state. The indices are fixed,
            // and mapCollision refers to them by number.
            specialblocks = new CollisionObject[6];
            specialblocks[0] = new CollisionObject();
            specialblocks[1] = new CollisionObject();
            specialblocks[2] = new CollisionObject();
            specialblocks[3] = new CollisionObject();
            specialblocks[4] = new CollisionObject();
            specialblocks[5] = new CollisionObject();
            // Ring of radius 4 around the stair centre, local (20, 37), the same spot as
            // fadeobjects[1]. mapCollision reverses its push.
            specialblocks[0].makeCylinder(20 + ox, 37 + oy, 4);
            // Fills the ground gap between blocks[1][32] and [33] while the bookcase shows or the
            // water is at or above 0.
            specialblocks[1].makeRect(42 + ox, 29.5f + oy, 6, 1, true);
            // Window across local x 10-30 at z 60, solid while windowalpha is non-zero.
            specialblocks[2].makeRect(10 + ox, 60 + oy, 20, 2, true);
            // Covers the stairwell opening at y 20 until stairalpha reaches exactly 1.
            specialblocks[3].makeRect(ox + 17, oy + 34, 6, 6);
            // Blocks at y 20 unless fadeobjects[8] has slid to its oy+37 limit.
            specialblocks[4].makeRect(ox + 40, oy + 29.5f, 2, 1);
            // Tested only above y 30 and near the stair.
            specialblocks[5].makeRect(ox + 20, oy + 36.5f, 4, 1);

            // Terrain model, drawn in Draw as a billboard model outside the shadow pass.
            land = content.Load<Model>("models/tiles/world_six");

            // The caves and both library models share the origin (ox, 0, oy). They use id -1 and
            // get their model and bump map set directly instead of going through ol.loadObject.
            caves = new Object(new Vector3(ox, 0, oy), 0, -1);
            caves.model = content.Load<Model>("models/objects/600/caves");
            caves.bumpmap = content.Load<Texture2D>("models/objects/200/cliffbump");

            libraryint = new Object(new Vector3(ox, 0, oy), 0, -1);
            libraryint.model = content.Load<Model>("models/objects/600/libraryint");
            libraryint.bumpmap = content.Load<Texture2D>("models/objects/600/libraryintbump");

            libraryext = new Object(new Vector3(ox, 0, oy), 0, -1);
            libraryext.model = content.Load<Model>("models/objects/600/libraryext");
            libraryext.bumpmap = content.Load<Texture2D>("models/objects/600/libraryextbump");

            // Both trees are at the trunk position and face PI; Draw scales them and cross-fades
            // them by treeprogress.
            deadtree = new Object(new Vector3(10 + ox, 0, 19 + oy), (float)Math.PI, 131);
            ol.loadObject(true, ref deadtree);

            // Id 108 is the grown form shown as treeprogress rises.
            livingtree = new Object(new Vector3(10 + ox, 0, 19 + oy), (float)Math.PI, 108);
            ol.loadObject(true, ref livingtree);

            // Initial state: the tree ungrown and fully shown, and the water at 0.
            treeprogress = 0.0f;
            treealpha = 1;
            waterheight = 0.0f;

            // Books sit at fixed heights. tryInteract compares the caller's y exactly with these,
            // so the book at Y -10 cannot be used until Update lifts it to 0.
            books = new Object[8];
            // Toggles the stair and fadeobjects[0].
            books[0] = new Object(new Vector3(20 + ox, 0, 32 + oy), (float)Math.PI / 2, 602);
            //towards well
            books[1] = new Object(new Vector3(35 + ox, 0, 50 + oy), (float)Math.PI * 5 / 4, 602);
            //house
            books[2] = new Object(new Vector3(10 + ox, -10, 19 + oy), (float)Math.PI*-1/4, 602);
            //tree
            books[3] = new Object(new Vector3(37 + ox, 20, 50 + oy), (float)Math.PI*3/4, 602);
            //library 1
            books[4] = new Object(new Vector3(2.5f + ox, 20, 1 + oy), 0, 602);
            //library 2
            books[5] = new Object(new Vector3(45 + ox, -7, 47 + oy), (float)Math.PI * 1 / 2, 602);
            //sun
            books[6] = new Object(new Vector3(45 + ox, 20, 35 + oy), (float)Math.PI * 1 / 2, 602);
            //light
            books[7] = new Object(new Vector3(2.5f + ox, -10, 1.5f + oy), -1, 602);
            

            // Books are loaded with the first argument true, the same as the other pieces that
            // collide.
            for (int i = 0; i < books.Length; i++)
            {
                ol.loadObject(true, ref books[i]);
            }
            
            // The indices in this array are fixed: Update, mapCollision, reload and fadeobjects
            // refer to 7, 39, 92-96 and 115-122 by number.
            objects = new Object[123];
            // Sixteen ground wall pieces of id 601 along the library's east and west sides. Their
            // Y values are copied upward by the loop below.
            objects[0] = new Object(new Vector3(39.5f + ox, 0, 5 + oy), (float)Math.PI, 601);
            objects[1] = new Object(new Vector3(49.5f + ox, 0, 15 + oy), (float)Math.PI, 601);
            objects[2] = new Object(new Vector3(49.5f + ox, 0, 25 + oy), (float)Math.PI, 601);
            objects[3] = new Object(new Vector3(39.5f + ox, 0, 35 + oy), (float)Math.PI, 601);
            objects[4] = new Object(new Vector3(39.5f + ox, 0, 45 + oy), (float)Math.PI, 601);
            objects[5] = new Object(new Vector3(39.5f + ox, 0, 55 + oy), (float)Math.PI, 601);
            objects[6] = new Object(new Vector3(44.5f + ox, 0, 10 + oy), (float)Math.PI * 3 / 2, 601);
            objects[7] = new Object(new Vector3(44.5f + ox, 0, 30 + oy), (float)Math.PI * 1 / 2, 601);
            objects[8] = new Object(new Vector3(0.5f + ox, 0, 5 + oy), 0, 601);
            objects[9] = new Object(new Vector3(-9.5f + ox, 0, 15 + oy), 0, 601);
            objects[10] = new Object(new Vector3(-9.5f + ox, 0, 25 + oy), 0, 601);
            objects[11] = new Object(new Vector3(0.5f + ox, 0, 35 + oy), 0, 601);
            objects[12] = new Object(new Vector3(0.5f + ox, 0, 45 + oy), 0, 601);
            objects[13] = new Object(new Vector3(0.5f + ox, 0, 55 + oy), 0, 601);
            objects[14] = new Object(new Vector3(-4.5f + ox, 0, 10 + oy), (float)Math.PI * 3 / 2, 601);
            objects[15] = new Object(new Vector3(-4.5f + ox, 0, 30 + oy), (float)Math.PI * 1 / 2, 601);

            // Example: objects[7] at (44.5, 0, 30) gives objects[23] at Y 7, objects[39] at Y 20
            // and objects[55] at Y 27, all with the same angle and id.
            for (int i = 0; i < 16; i++)
            {
                objects[16 + i] = new Object(new Vector3(objects[i].position.X, 7, objects[i].position.Z), objects[i].angle, objects[i].id);
                objects[32 + i] = new Object(new Vector3(objects[i].position.X, 20, objects[i].position.Z), objects[i].angle, objects[i].id);
                objects[48 + i] = new Object(new Vector3(objects[i].position.X, 27, objects[i].position.Z), objects[i].angle, objects[i].id);
            }

            // Id 605 pieces on the gallery level at Y 20, spaced 5 units apart.
            objects[64] = new Object(new Vector3(35 + ox, 20, 2.5f + oy), (float)Math.PI / 2, 605);
            objects[65] = new Object(new Vector3(35 + ox, 20, 7.5f + oy), (float)Math.PI / 2, 605);
            objects[66] = new Object(new Vector3(35 + ox, 20, 12.5f + oy), (float)Math.PI / 2, 605);
            objects[67] = new Object(new Vector3(37.5f + ox, 20, 15 + oy), 0, 605);
            objects[68] = new Object(new Vector3(42.5f + ox, 20, 15 + oy), 0, 605);
            objects[69] = new Object(new Vector3(45 + ox, 20, 17.5f + oy), (float)Math.PI / 2, 605);
            objects[70] = new Object(new Vector3(45 + ox, 20, 22.5f + oy), (float)Math.PI / 2, 605);
            objects[71] = new Object(new Vector3(37.5f + ox, 20, 25 + oy), 0, 605);
            objects[72] = new Object(new Vector3(42.5f + ox, 20, 25 + oy), 0, 605);
            objects[73] = new Object(new Vector3(35 + ox, 20, 27.5f + oy), (float)Math.PI / 2, 605);
            objects[74] = new Object(new Vector3(35 + ox, 20, 32.5f + oy), (float)Math.PI / 2, 605);
            objects[75] = new Object(new Vector3(35 + ox, 20, 37.5f + oy), (float)Math.PI / 2, 605);
            objects[76] = new Object(new Vector3(5 + ox, 20, 2.5f + oy), (float)Math.PI / 2, 605);
            objects[77] = new Object(new Vector3(5 + ox, 20, 7.5f + oy), (float)Math.PI / 2, 605);
            objects[78] = new Object(new Vector3(5 + ox, 20, 12.5f + oy), (float)Math.PI / 2, 605);
            objects[79] = new Object(new Vector3(2.5f + ox, 20, 15 + oy), 0, 605);
            objects[80] = new Object(new Vector3(-2.5f + ox, 20, 15 + oy), 0, 605);
            objects[81] = new Object(new Vector3(-5 + ox, 20, 17.5f + oy), (float)Math.PI / 2, 605);
            objects[82] = new Object(new Vector3(-5 + ox, 20, 22.5f + oy), (float)Math.PI / 2, 605);
            objects[83] = new Object(new Vector3(-2.5f + ox, 20, 25 + oy), 0, 605);
            objects[84] = new Object(new Vector3(2.5f + ox, 20, 25 + oy), 0, 605);
            objects[85] = new Object(new Vector3(5 + ox, 20, 27.5f + oy), (float)Math.PI / 2, 605);
            objects[86] = new Object(new Vector3(5 + ox, 20, 32.5f + oy), (float)Math.PI / 2, 605);
            objects[87] = new Object(new Vector3(5 + ox, 20, 37.5f + oy), (float)Math.PI / 2, 605);
            objects[88] = new Object(new Vector3(7.5f + ox, 20, 40 + oy), 0, 605);
            objects[89] = new Object(new Vector3(12.5f + ox, 20, 40 + oy), 0, 605);
            objects[90] = new Object(new Vector3(27.5f + ox, 20, 40 + oy), 0, 605);
            objects[91] = new Object(new Vector3(32.5f + ox, 20, 40 + oy), 0, 605);

            // Id 608 pieces with random yaw. Update lifts 92-96 to max(0, waterheight) and spins
            // them while they float; 97-101 stay at their set heights.
            objects[92] = new Object(new Vector3(2.2f + ox, 0, 8.5f + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[93] = new Object(new Vector3(-6 + ox, 0, 27.7f + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[94] = new Object(new Vector3(38 + ox, 0, 11.6f + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[95] = new Object(new Vector3(45.2f + ox, 0, 27.8f + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[96] = new Object(new Vector3(2.6f + ox, 0, 48 + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[97] = new Object(new Vector3(2.5f + ox, 20, 57 + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[98] = new Object(new Vector3(45.2f + ox, 20, 27.8f + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[99] = new Object(new Vector3(45.2f + ox, 20, 12 + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[100] = new Object(new Vector3(-6 + ox, 20, 27.5f + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);
            objects[101] = new Object(new Vector3(2.5f + ox, 20, 57 + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, 608);

            // Id 607 pieces on the north edge at Y 20. Draw renders every 607 with drawAlphaObject
            // at full fade.
            objects[102] = new Object(new Vector3(12 + ox, 20, 0 + oy), (float)Math.PI * 3 / 2, 607); 
            objects[103] = new Object(new Vector3(16 + ox, 20, 0 + oy), (float)Math.PI * 3 / 2, 607);
            objects[104] = new Object(new Vector3(20 + ox, 20, 0 + oy), (float)Math.PI * 3 / 2, 607);
            objects[105] = new Object(new Vector3(24 + ox, 20, 0 + oy), (float)Math.PI * 3 / 2, 607);
            objects[106] = new Object(new Vector3(28 + ox, 20, 0 + oy), (float)Math.PI * 3 / 2, 607);

            //sun tree
            objects[107] = new Object(new Vector3(5 + ox, 0, 59.5f + oy), (float)Math.PI / 2, 601);
            // Two rows of 601 wall pieces along local z 59.5, at Y 0 and 7.
            objects[108] = new Object(new Vector3(15 + ox, 0, 59.5f + oy), (float)Math.PI / 2, 601);
            objects[109] = new Object(new Vector3(25 + ox, 0, 59.5f + oy), (float)Math.PI / 2, 601);
            objects[110] = new Object(new Vector3(35 + ox, 0, 59.5f + oy), (float)Math.PI / 2, 601);
            objects[111] = new Object(new Vector3(5 + ox, 7, 59.5f + oy), (float)Math.PI / 2, 601);
            objects[112] = new Object(new Vector3(15 + ox, 7, 59.5f + oy), (float)Math.PI / 2, 601);
            objects[113] = new Object(new Vector3(25 + ox, 7, 59.5f + oy), (float)Math.PI / 2, 601);
            objects[114] = new Object(new Vector3(35 + ox, 7, 59.5f + oy), (float)Math.PI / 2, 601);

            // Id 501 pieces at Y 20. The loop below starts them in action 1, and mapCollision
            // switches nearby ones to action 2 once the window is gone.
            objects[115] = new Object(new Vector3(25 + ox, 20, 65 + oy), 0, 501);
            objects[116] = new Object(new Vector3(25 + ox, 20, 75 + oy), 0, 501);
            objects[117] = new Object(new Vector3(25 + ox, 20, 85 + oy), (float)Math.PI / 2, 501);
            objects[118] = new Object(new Vector3(35 + ox, 20, 85 + oy), (float)Math.PI / 2, 501);
            objects[119] = new Object(new Vector3(45 + ox, 20, 85 + oy), (float)Math.PI / 2, 501);
            objects[120] = new Object(new Vector3(55 + ox, 20, 85 + oy), (float)Math.PI / 2, 501);
            objects[121] = new Object(new Vector3(65 + ox, 20, 85 + oy), (float)Math.PI / 2, 501);
            objects[122] = new Object(new Vector3(75 + ox, 20, 85 + oy), (float)Math.PI / 2, 501);

            // The third argument is false for pieces facing 0 or PI and true for any other angle.
            // The exact float comparison works because the angles were stored from these same
            // expressions.
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].angle == 0 || objects[i].angle == (float)Math.PI)
                    ol.loadObject(false, ref objects[i], false);
                else
                    ol.loadObject(false, ref objects[i], true);
            }

            // Starts indices 115-122; reload repeats this.
            for (int i = 0; i < 8; i++)
            {
                objects[115 + i].startAction(1, false);
            }

            // Fourteen ground pieces of id 601 in back-to-back pairs. Each pair is one unit apart
            // and faces opposite ways.
            hitobjects = new Object[14];
            // Example pair: [0] at z 45.5 facing PI/2 and [1] at z 46.5 facing 3PI/2.
            hitobjects[0] = new Object(new Vector3(ox + 6, 0, oy + 45.5f), (float)Math.PI / 2, 601);
            hitobjects[1] = new Object(new Vector3(ox + 6, 0, oy + 46.5f), (float)Math.PI / 2 * 3, 601);
            hitobjects[2] = new Object(new Vector3(ox + 24, 0, oy + 45.5f), (float)Math.PI / 2, 601);
            hitobjects[3] = new Object(new Vector3(ox + 24, 0, oy + 46.5f), (float)Math.PI / 2 * 3, 601);
            hitobjects[4] = new Object(new Vector3(ox + 34, 0, oy + 45.5f), (float)Math.PI / 2, 601);
            hitobjects[5] = new Object(new Vector3(ox + 34, 0, oy + 46.5f), (float)Math.PI / 2 * 3, 601);

            hitobjects[6] = new Object(new Vector3(ox - 4, 0, oy + 19.5f), (float)Math.PI / 2, 601);
            hitobjects[7] = new Object(new Vector3(ox - 4, 0, oy + 20.5f), (float)Math.PI / 2 * 3, 601);
            hitobjects[8] = new Object(new Vector3(ox + 44, 0, oy + 19.5f), (float)Math.PI / 2, 601);
            hitobjects[9] = new Object(new Vector3(ox + 44, 0, oy + 20.5f), (float)Math.PI / 2 * 3, 601);
            
            // PI/2 * 0 is 0 and PI/2 * 2 equals PI exactly in float, so these four take the false
            // branch when loaded.
            hitobjects[10] = new Object(new Vector3(ox + 10.5f, 0, oy + 35), (float)Math.PI / 2 * 0, 601);
            hitobjects[11] = new Object(new Vector3(ox + 09.5f, 0, oy + 35), (float)Math.PI / 2 * 2, 601);
            hitobjects[12] = new Object(new Vector3(ox + 30.5f, 0, oy + 35), (float)Math.PI / 2 * 0, 601);
            hitobjects[13] = new Object(new Vector3(ox + 29.5f, 0, oy + 35), (float)Math.PI / 2 * 2, 601);

            // Same angle rule as for objects, but with the first argument true.
            for (int i = 0; i < hitobjects.Length; i++)
            {
                if (hitobjects[i].angle == 0 || hitobjects[i].angle == (float)Math.PI)
                    ol.loadObject(true, ref hitobjects[i], false);
                else
                    ol.loadObject(true, ref hitobjects[i], true);
            }

            // Slots 0 and 1 are loaded here and slots 2-8 by the loop below, which is why that
            // loop starts at 2.
            fadeobjects = new Object[9];
            // Id 306 sits in the house doorway at local (20, 0). While its action is 2,
            // mapCollision treats it as solid.
            fadeobjects[0] = new Object(new Vector3(ox + 20, 0, oy), (float)Math.PI / 2, 306);
            // Spiral stair at the ring's centre. Draw sets its Y and angle from stairalpha every
            // frame.
            fadeobjects[1] = new Object(new Vector3(ox + 20, 0, oy + 37), 0, 606);
            ol.loadObject(true, ref fadeobjects[0], true);
            ol.loadObject(true, ref fadeobjects[1]);
            // Started in action 1; Update moves it to action 2 when the water rises above -3.
            fadeobjects[0].startAction(1, false);
            // Shares the instance with objects[7], so Update lowering fadeobjects[2] also moves
            // the wall drawn in the objects loop.
            fadeobjects[2] = objects[7];
            fadeobjects[3] = new Object(new Vector3(12 + ox, 20, 60 + oy), (float)Math.PI / 2, 607);
            fadeobjects[4] = new Object(new Vector3(16 + ox, 20, 60 + oy), (float)Math.PI / 2, 607);
            fadeobjects[5] = new Object(new Vector3(20 + ox, 20, 60 + oy), (float)Math.PI / 2, 607);
            fadeobjects[6] = new Object(new Vector3(24 + ox, 20, 60 + oy), (float)Math.PI / 2, 607);
            fadeobjects[7] = new Object(new Vector3(28 + ox, 20, 60 + oy), (float)Math.PI / 2, 607);
            // objects[39] is the copy of objects[7] at Y 20. Update slides its Z between oy+30 and
            // oy+37.
            fadeobjects[8] = objects[39];

            // Loads slots 2-8, including the two shared with objects.
            for (int i = 2; i < fadeobjects.Length; i++)
            {
                ol.loadObject(false, ref fadeobjects[i]);
            }
            // The stair starts hidden, and the bookcase and window start fully shown.
            stairalpha = 0;
            bookcasealpha = 1.0f;
            windowalpha = 1.0f;

            // Starts at Z oy+17, the upper limit used in Update, which is also the Z needed for
            // the tree to grow.
            sunblock = new Object(new Vector3(ox + 16, 40, oy + 17), 0, -1);
            sunblock.model = content.Load<Model>("models/objects/600/block");

            // Index 0 is fixed; the loop fills the rest at random.
            trees = new Object[60];
            trees[0] = new Object(new Vector3(54 + ox, 0, 46 + oy), 0, 104);
            ol.loadObject(true, ref trees[0]);
            int treex;
            int treez;
            int treeid;
            // i advances only when a sample is kept, so the loop retries until all 59 remaining
            // slots are filled.
            for (int i = 1; i < trees.Length; )
            {
                // Local x falls in -35..74 and local z in -35..94.
                treex = rand.Next(110) - 35;
                treez = rand.Next(130) - 35;
                // Tree ids fall in 104..109.
                treeid = 100 + rand.Next(6) + 4;
                // Samples that inRect reports inside the block from local (-25, -12) with size 100
                // by 90 are drawn again.
                if (!inRect(-25, -12, 100, 90, treex, treez))
                {
                    trees[i] = new Object(new Vector3(treex + ox, 0, treez + oy), (float)rand.NextDouble() * 2 * (float)Math.PI, treeid);
                    i++;
                    // i was already advanced, so the new tree is at i - 1.
                    ol.loadObject(true, ref trees[i - 1]);
                }
            }
        }

        /// <summary>
        /// Must run after LoadContent, because it uses ol and ends with turnwaters, which reads
        /// switches. Later Update, Draw and the interactions all depend on the arrays it fills.
        /// </summary>
        public override void linkLevel(ref Object[] tileobjects, ref Object[] norobjects)
        {
            // First pass counts the id 9 tiles so the water array is sized exactly.
            int temp = 0;
            for (int i = 0; i < tileobjects.Length; i++)
            {
                if (tileobjects[i].id == 9)
                    temp++;
            }
            // With no id 9 tiles the array is empty, and the water loops do nothing.
            water = new Object[temp];

            temp = 0;
            // Slots with no matching identifier stay null.
            specialObjects = new Object[14];
            for (int i = 0; i < tileobjects.Length; i++)
            {
                if (tileobjects[i].id == 9)
                {
                    water[temp++] = tileobjects[i];
                    // Starts each water tile as lowered.
                    water[temp - 1].action = 1;
                }
                else if (tileobjects[i].identifier == "gate1")
                    specialObjects[4] = tileobjects[i];
                else if (tileobjects[i].identifier == "gate2")
                    specialObjects[11] = tileobjects[i];
                else if (tileobjects[i].identifier == "gate3")
                    specialObjects[12] = tileobjects[i];
                else if (tileobjects[i].identifier == "gate4")
                    specialObjects[13] = tileobjects[i];
            }

            temp = 0;
            // Filled by name, so turnN lands in slot N-1 whatever order the objects come in.
            switches = new Object[8];
            for (int i = 0; i < norobjects.Length; i++)
            {
                if (norobjects[i].identifier == "tree1")
                {
                    specialObjects[0] = norobjects[i];
                    // A dead-tree copy (id 131) at the linked tree's position. Draw fades it in by
                    // dead1alpha as the original shrinks.
                    specialObjects[5] = new Object(norobjects[i].position, norobjects[i].angle, 131);
                    ol.loadObject(false, ref specialObjects[5]);
                }
                else if (norobjects[i].identifier == "tree2")
                {
                    specialObjects[1] = norobjects[i];
                    specialObjects[6] = new Object(norobjects[i].position, norobjects[i].angle, 131);
                    ol.loadObject(false, ref specialObjects[6]);
                }
                else if (norobjects[i].identifier == "urn1")
                    specialObjects[2] = norobjects[i];
                else if (norobjects[i].identifier == "urn2")
                    specialObjects[3] = norobjects[i];
                else if (norobjects[i].identifier == "vine0")
                    specialObjects[7] = norobjects[i];
                else if (norobjects[i].identifier == "vine1")
                    specialObjects[8] = norobjects[i];
                else if (norobjects[i].identifier == "vine2")
                    specialObjects[9] = norobjects[i];
                else if (norobjects[i].identifier == "vine3")
                    specialObjects[10] = norobjects[i];
                
                // A separate chain from the one above, so every object is also checked against the
                // switch names.
                if (norobjects[i].identifier == "turn1")
                    switches[0] = norobjects[i];
                else if (norobjects[i].identifier == "turn2")
                    switches[1] = norobjects[i];
                else if (norobjects[i].identifier == "turn3")
                    switches[2] = norobjects[i];
                else if (norobjects[i].identifier == "turn4")
                    switches[3] = norobjects[i];
                else if (norobjects[i].identifier == "turn5")
                    switches[4] = norobjects[i];
                else if (norobjects[i].identifier == "turn6")
                    switches[5] = norobjects[i];
                else if (norobjects[i].identifier == "turn7")
                    switches[6] = norobjects[i];
                else if (norobjects[i].identifier == "turn8")
                    switches[7] = norobjects[i];   
            }

            // Sized for the two tree objects removed below.
            Object[] temparray = new Object[norobjects.Length - 2];
            temp = 0;
            for (int i = 0; i < norobjects.Length; i++)
            {
                // Drops every object whose identifier contains "tree"; those are now drawn from
                // specialObjects.
                if (!norobjects[i].identifier.Contains("tree"))
                    temparray[temp++] = norobjects[i];
            }
            // Assigned through ref, so the caller's array loses the trees.
            norobjects = temparray;

            // Neither tree has started dying yet.
            dead1alpha = dead2alpha = 0;

            // Lowering w1 cascades through turnwaters to both branches and all channels below
            // them, so the network starts fully drained.
            turnwaters("w1", false);
        }

        /// <summary>
        /// Gives the floor height for the position, using the current y to choose among stacked
        /// floors. Its cases are tried in order: spiral stair, rock ramp, tower ramp, sunken path,
        /// then flat ground.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            // Local coordinates; z from the caller becomes ty.
            float tx = x - ox;
            float ty = z - oy;
            float height = y;
            // Start of the current 7-unit stair turn. Example: y 15.3 gives 7 * 2 = 14.
            int tz = 7 * (int)(y / 7);
            
            // The spiral applies only when the stair is fully shown and the position is within 3.2
            // of the stair centre (20, 37).
            if ( stairalpha == 1.0f && distanceIgnoreY(tx, ty, 20, 37) < 3.2f)
            {
                // Angle around the centre, shifted by a quarter turn and wrapped into 0..2PI.
                // Example: tx 20, ty 34 gives atan2(3, 0) = PI/2, plus PI/2 = PI, which scales to
                // 3.5.
                height = (float)Math.Atan2(37 - ty, tx - 20) + MathHelper.PiOver2;
                if (height < 0)
                    height += 2 * ((float)Math.PI);
                // One full turn climbs 7 units, so this gives the height within the current turn,
                // between 0 and 7.
                height = height / (2 * ((float)Math.PI)) * 7;
                // On the ground, the upper part of the first turn (above 4) is kept at 0, so
                // standing there does not lift the position onto the flight.
                if (y < 0.1f && height > 4)
                {
                    height = 0;
                }
                else if (height < 1)
                {
                    // Near the seam (raw value under 1), a y just below a turn's top means the
                    // next turn has been reached. Example: y 6.5 and raw 0.3 give 7.3, whereas tz
                    // alone would give 0.3.
                    if (y > 6 && y < 7)
                        height += 7;
                    else if (y > 13 && y < 14)
                        height += 14;
                    else if (y >= 20 && y < 21)
                        height += 21;
                    else
                        height += tz;
                }
                else if (height > 6)
                {
                    // Just past the seam from above, a y just over a turn's start means stepping
                    // back down. Example: y 7.5 and raw 6.5 stay 6.5 rather than 13.5.
                    if (y > 7 && y < 8)
                        height += 0;
                    else if (y > 14 && y < 15)
                        height += 7;
                    else if (y >= 21 && y < 22)
                        height += 14;
                    else
                        height += tz;
                }
                else
                    height += tz;

                // The stair tops out at 21.
                height = Math.Min(height, 21f);
            }
            //Rock
            else if (y >= 10 && inRect(80, 80, 50, 10, tx, ty))
                height = 20 - 10 * (tx - 80) / 50;
            //Tower
            else if (inRect(130, 90, 10, 20, tx, ty))
                height = 10 - 10 * (ty - 90) / 20;
            //Path
            else if ((y < 0 && inRect(40, 30, 10, 10, tx, ty)) || (y <= 0 && inRect(41, 30, 8, 10, tx, ty)))
                height = -7 * ((ty - 30) / 10);
            else if (y < 0 && inRect(40, 40, 10, 10, tx, ty))
                height = -7;
            else
                height = 5 * (int)(Math.Round(height) / 5);

            return height;
        }

        /// <summary>
        /// Returns the first non-zero push vector. Every check after the first is guarded by temp
        /// being zero, so earlier shapes win. Several tests compare y exactly, so they apply only
        /// on the level's flat floors.
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 temp = Vector2.Zero;
            Vector3 temppos = new Vector3(x, y, z);
            float tx = x - ox;
            float ty = z - oy;
            float tdist, tang;
            tdist = tang = 0;

            int index = 0;

            // Picks the band for y: above 10 uses [2], 0 to 10 uses [1], and below 0 uses [0].
            if (y > 10)
                index = 2;
            else if (y >= 0)
                index = 1;
            for (int i = 0; i < blocks[index].Length && temp == Vector2.Zero; i++)
                temp = blocks[index][i].checkCollisionCircle(x, z, rad, oldx, oldz);
            
            // Exact height match, so these walls block only on their own floor.
            for (int i = 0; i < hitobjects.Length && temp == Vector2.Zero; i++)
                if (hitobjects[i].position.Y == y)
                    temp = hitobjects[i].checkCollisionCircle(x, z, rad, oldx, oldz);

            // Trees block only at exactly ground level.
            if (y == 0 && temp == Vector2.Zero)
                for (int i = 0; i < trees.Length && temp == Vector2.Zero; i++)
                    temp = trees[i].checkCollisionCircle(x, z, rad, oldx, oldz);
            
            // Books block only at their exact height, so a book lifted or lowered in Update stops
            // blocking until it matches again.
            for (int i = 0; i < books.Length && temp == Vector2.Zero; i++)
                if (books[i].position.Y == y)
                    temp = books[i].checkCollisionCircle(x, z, rad, oldx, oldz);
            
            // The stair body blocks as soon as it starts fading in.
            if (stairalpha != 0 && temp == Vector2.Zero)
                temp = fadeobjects[1].checkCollisionCircle(x, z, rad, oldx, oldz);

            // Horizontal distance from the stair centre, used for the ring test below.
            tdist = distanceIgnoreY(ref temppos, ref fadeobjects[1].position);
            
            // Inside radius 4 of the stair while it shows.
            if (temp == Vector2.Zero && tdist < 4 && stairalpha != 0)
            {
                // Same angle measure as heightmap, without the quarter-turn shift.
                tang = (float)Math.Atan2(37 - ty, tx - 20);
                if (tang < 0)
                    tang += 2 * ((float)Math.PI);

                // Between radius 3 and 4, the ring is tested unless the angle lies between 4 and
                // 5.3 and y is neither between 4 and 16 nor above 22.
                if (tdist > 3)
                {
                    if ((!(tang > 4 && tang < 5.3) && (y > 1 || y < 19))
                        || (y > 4 && y < 16) || (y > 22)
                        )
                    {
                        temp = specialblocks[0].checkCollisionCircle(x, z, rad, oldx, oldz);
                        // The ring's push is reversed.
                        temp = new Vector2(-temp.X, -temp.Y);
                    }
                }
                // Above y 30 near the stair, specialblocks[5] also blocks.
                if (y > 30 && temp == Vector2.Zero)
                    temp = specialblocks[5].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            
            // The stairwell opening at y 20 stays closed until the stair is fully shown.
            if (temp == Vector2.Zero && y == 20 && stairalpha != 1)
            {
                temp = specialblocks[3].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            
            // At or below ground, the gap beside the bookcase stays shut while the bookcase is
            // partly visible or the water is at or above 0.
            if (y <= 0)
            {
                if (bookcasealpha != 0 || waterheight >= 0)
                    if (temp == Vector2.Zero)
                        temp = specialblocks[1].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            
            // The gallery gap blocks until objects[39] has slid fully to oy+37.
            if (y == 20 && fadeobjects[8].position.Z != oy + 37 && temp == Vector2.Zero)
            {
                temp = specialblocks[4].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // The window stays solid until it has fully faded.
            if (windowalpha != 0 && temp == Vector2.Zero)
            {
                temp = specialblocks[2].checkCollisionCircle(x, z, rad, oldx, oldz);
                
            }
            // The doorway piece blocks only in action 2.
            if (fadeobjects[0].action == 2 && temp == Vector2.Zero)
            {
                temp = fadeobjects[0].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // Also has a side effect: with the window gone, being at y 20 within 30 of any of
            // objects 115-122 still in action 1 moves it to action 2. This runs whatever temp
            // holds.
            if (windowalpha == 0 && y == 20)
            {
                for (int i = 0; i < 8; i++)
                    if (objects[115 + i].action == 1 && distanceIgnoreY(ref temppos, ref objects[115 + i].position) < 30)
                        objects[115 + i].startAction(2, false);
            }

            return temp;
        }

        /// <summary>
        /// Uses the same height bands as mapCollision, but tests only blocks whose hitCamera is
        /// set, with no radius.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            Vector2 temp = Vector2.Zero;
            int index = 0;

            if (y > 10)
                index = 2;
            else if (y >= 0)
                index = 1;

            for (int i = 0; i < blocks[index].Length && temp == Vector2.Zero; i++)
            {
                // Blocks without hitCamera let the camera pass through.
                if (blocks[index][i].hitCamera)
                    temp = blocks[index][i].checkCollision(x, z, oldx, oldz);
            }
            return temp;
        }


        /// <summary>
        /// Marks the tiles that start active: two groups with first index 7-11 and 12-16 and second
        /// index 0-2.
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            //left starting path
            map[7][0].active = true;
            // First group: five tiles in row 0, then three in each of rows 1 and 2.
            map[8][0].active = true;
            map[9][0].active = true;
            map[10][0].active = true;
            map[11][0].active = true;
            map[8][1].active = true;
            map[9][1].active = true;
            map[10][1].active = true;
            map[8][2].active = true;
            map[9][2].active = true;
            map[10][2].active = true;

            // Second group, with the same shape shifted five along the first index.
            map[12][0].active = true;
            map[13][0].active = true;
            map[14][0].active = true;
            map[15][0].active = true;
            map[16][0].active = true;
            map[13][1].active = true;
            map[14][1].active = true;
            map[15][1].active = true;
            map[13][2].active = true;
            map[14][2].active = true;
            map[15][2].active = true;
        }

        /// <summary>
        /// True when opos is within 3.5 horizontally and angleDiff from the facing is under 0.7.
        /// </summary>
        private bool canInteract(Vector3 upos, float face, Vector3 opos)
        {
            float dist = distanceIgnoreY(ref upos, ref opos);
            float tempangle;

            if (dist < 3.5)
            {
                tempangle = angleDiff(ref upos, ref opos, face);
                if (tempangle < 0.7f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tries the books in a fixed order, and the first one the position can use is toggled.
        /// Heights are compared exactly: ground books need y 0, gallery books need y 20, and the
        /// sunken one needs y at or below -5. The tree book also needs treealpha at 0 and its own Y
        /// at 0. Returns false when no book matched.
        /// </summary>
        public override Boolean tryInteract(Vector3 position, float face)
        {
            bool good = true;

            if (position.Y == 0 && canInteract(position, face, books[0].position))
            {
                // (action % 2) + 1 toggles between 1 and 2 and turns an action of 0 into 1.
                // Example: 0 gives 1, 1 gives 2, 2 gives 1.
                books[0].startAction((books[0].action % 2) + 1, false);
                fadeobjects[0].startAction((fadeobjects[0].action % 2) + 1, false);
            }
            else if (position.Y == 0 && canInteract(position, face, books[1].position))
            {
                books[1].startAction((books[1].action % 2) + 1, false);
                // On difficulty 1 this book also flips the sunblock between actions 0 and 1.
                if (difficultly == 1)
                    sunblock.action = (sunblock.action + 1) % 2;
            }
            else if (position.Y == 0 && books[2].position.Y == 0 && treealpha == 0 && canInteract(position, face, books[2].position))
                books[2].startAction((books[2].action % 2) + 1, false);
            else if (position.Y == 20 && canInteract(position, face, books[3].position))
                books[3].startAction((books[3].action % 2) + 1, false);
            else if (position.Y == 20 && canInteract(position, face, books[4].position))
                books[4].startAction((books[4].action % 2) + 1, false);
            else if (position.Y <= -5 && canInteract(position, face, books[5].position))
                books[5].startAction((books[5].action % 2) + 1, false);
            else if (position.Y == 20 && canInteract(position, face, books[6].position))
            {
                books[6].startAction((books[6].action % 2) + 1, false);
                // This book flips the sunblock on any difficulty, but Update moves the sunblock
                // only on difficulty 1.
                sunblock.action = (sunblock.action + 1) % 2;
            }
            else if (position.Y == 0 && books[7].position.Y == 0 && canInteract(position, face, books[7].position))
                books[7].startAction((books[7].action % 2) + 1, false);
            
            else
                good = false;

            // True when a book was toggled.
            return good;
        }

        /// <summary>
        /// True only when the first water tile with this identifier has action 0. False if it is
        /// lowered or no tile has that identifier.
        /// </summary>
        private bool waterup(string id)
        {
            bool raised = false;
            foreach (Object o in water)
            {
                if (o.identifier == id)
                {
                    // Only the first match counts.
                    if (o.action != 0)
                        break;
                    raised = true;
                    break;
                }
            }
            return raised;
        }

        /// <summary>
        /// Sets the first tile with this identifier to raised (0) or lowered (1); Update then moves
        /// it at 0.02 per call. Does nothing if no tile matches.
        /// </summary>
        private void turnwater(string id, Boolean raise)
        {
            foreach (Object o in water)
            {
                if (o.identifier == id)
                {
                    if (raise) o.action = 0;
                    else o.action = 1;
                    break;
                }
            }
            return;
        }

        /// <summary>
        /// Sets one channel and cascades down the channel tree below it. Lowering drains every
        /// branch below. Raising follows the switches: each junction raises the branch its switch
        /// selects, and each end segment also needs its own switch at action 1.
        /// </summary>
        private void turnwaters(string id, Boolean raise)
        {
            turnwater(id, raise);
            // Identifiers without a case, such as the end segments, stop after their own
            // turnwater.
            switch (id)
            {
                case "w1":
                    // Lowering the trunk drains both branches, whatever the switches say.
                    if (!raise)
                    {

                        turnwaters("wl1", false);
                        turnwaters("wr1", false);
                    }
                    else
                    {
                        // Example: switches[1] at action 1 raises wl1; then switches[2] at 1
                        // raises wll1 and wll2-wll13, and wll14 rises too if switches[4] is at 1.
                        if (switches[1].action == 1)
                            turnwaters("wl1", true);
                        else
                            turnwaters("wr1", true);
                    }
                    break;
                case "wl1":
                    // Passes raise along to whichever sub-branch switches[2] selects; the other
                    // sub-branch is left as it is.
                    if (switches[2].action == 1)
                        turnwaters("wll1", raise);
                    else
                        turnwaters("wlr1", raise);
                    break;
                case "wr1":
                    if (switches[3].action == 1)
                        turnwaters("wrl1", raise);
                    else
                        turnwaters("wrr1", raise);
                    break;
                case "wrl1":
                    turnwater("wrl2", raise);
                    turnwater("wrl3", raise); 
                    // The end segment rises only when both raise is set and switches[7] is at 1;
                    // every other case lowers it.
                    if (switches[7].action == 1 && raise)
                    {
                        turnwater("wrl4", true);
                    }
                    else
                    turnwater("wrl4", false);
                    break;
                case "wrr1":
                    turnwater("wrr2", raise);
                    turnwater("wrr3", raise);
                    turnwater("wrr4", raise);
                    turnwater("wrr5", raise);
                    turnwater("wrr6", raise);
                    turnwater("wrr7", raise);
                    // End segment wrr8 follows switches[6]. It has no case of its own, so the else
                    // call behaves like turnwater.
                    if (switches[6].action == 1 && raise)
                    {
                        turnwater("wrr8", true);
                    }
                    else
                    turnwaters("wrr8", false);
                    // The wll branch ends at wll14, which follows switches[4].
                    break;
                case "wll1":
                    turnwater("wll2", raise);
                    turnwater("wll3", raise);
                    turnwater("wll4", raise);
                    turnwater("wll5", raise);
                    turnwater("wll6", raise);
                    turnwater("wll7", raise);
                    turnwater("wll8", raise);
                    turnwater("wll9", raise);
                    turnwater("wll10", raise);
                    turnwater("wll11", raise);
                   turnwater("wll12", raise);
                   turnwater("wll13", raise);
                   if (switches[4].action == 1 && raise)
                   {
                       turnwater("wll14", true);
                   }
                   else
                   turnwater("wll14", false);
                   break;
                case "wlr1":
                   turnwater("wlr2", raise);
                   turnwater("wlr3", raise);
                   turnwater("wlr4", raise);
                   turnwater("wlr5", raise);
                   if (switches[5].action == 1 && raise)
                   {
                       turnwater("wlr6", true);
                   }
                   else
                   turnwater("wlr6", false);
                   break;
            }
        }

        /// <summary>
        /// Flips one switch between actions 1 and 2 and reroutes the water. Every switch past turn1
        /// acts only while the channel feeding it is raised, so switches downstream of dry channels
        /// do nothing.
        /// </summary>
        private void switchWaterRoute(string id)
        {
            int index = -1;
            // Finds the switch's slot by identifier.
            for (int i = 0; i < switches.Length; i++)
            {
                if (switches[i].identifier == id)
                {
                    index = i;
                    break;
                }
            }
            // turn1 drains or fills the trunk w1. Any action other than 1 counts as off, so the
            // first use sets action 1 and raises the water.
            if (id == "turn1")
            {
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwaters("w1", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwaters("w1", true);
                    // The first time this route fills, vine 0 starts its action; later fills leave
                    // it as it is.
                    if (specialObjects[7].action == 0)
                        specialObjects[7].startAction(1, false);
                }
            }
            else if (id == "turn2" && waterup("w1"))
            {
                // At a junction, setting action 2 raises the right branch and drains the left;
                // action 1 does the reverse. The order matters, because raising looks up the
                // sub-switches.
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwaters("wr1", true);
                    turnwaters("wl1", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwaters("wr1", false);
                    turnwaters("wl1", true);
                    // Filling the left branch also starts vine 1 the first time.
                    if (specialObjects[8].action == 0)
                        specialObjects[8].startAction(1, false);
                }
            }
            else if (id == "turn3" && waterup("wl1"))
            {
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwaters("wlr1", true);
                    turnwaters("wll1", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwaters("wlr1", false);
                    turnwaters("wll1", true);
                }
            }
            else if (id == "turn4" && waterup("wr1"))
            {
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwaters("wrr1", true);
                    turnwaters("wrl1", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwaters("wrr1", false);
                    turnwaters("wrl1", true);
                }
            }
            else if (id == "turn5" && waterup("wll1"))
            {
                // End switches such as this one change only their own segment, wll14, which feeds
                // the first tree's decay in Update.
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwater("wll14", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwater("wll14", true);
                }
            }
            else if (id == "turn6" && waterup("wlr1"))
            {
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwater("wlr6", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwater("wlr6", true);
                    if (specialObjects[9].action == 0)
                        specialObjects[9].startAction(1, false);
                }
            }
            else if (id == "turn8" && waterup("wrl1"))
            {
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwater("wrl4", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwater("wrl4", true);
                    if (specialObjects[10].action == 0)
                        specialObjects[10].startAction(1, false);
                }
            }
            else if (id == "turn7" && waterup("wrr1"))
            {
                if (switches[index].action == 1)
                {
                    switches[index].startAction(2, false);
                    turnwater("wrr8", false);
                }
                else
                {
                    switches[index].startAction(1, false);
                    turnwater("wrr8", true);
                }
            }
        }

        

        /// <summary>
        /// Handles interactions by object identifier. Any identifier containing "turn" returns true
        /// even if switchWaterRoute did nothing. Urns respond once, and only while their action is
        /// 0.
        /// </summary>
        public override Boolean tryInteract(String identifier)
        {
            bool good = false;
            // Every switch identifier contains "turn", so the switches are handled here.
            if (identifier.Contains("turn"))
            {
                switchWaterRoute(identifier);
                good = true;
            }
            else if (identifier == "urn1" && specialObjects[2].action == 0)
            {
                specialObjects[2].startAction(1, false);
                good = true;
            }
            else if (identifier == "urn2" && specialObjects[3].action == 0)
            {
                specialObjects[3].startAction(1, false);
                good = true;
            }

            // The first gate also opens once both urns are done and both trees are fully dead;
            // Update opens each gate separately as well.
            if (specialObjects[2].action == 1 && specialObjects[3].action == 1 && dead1alpha == 1 && dead2alpha == 1)
            {
                specialObjects[4].startAction(1, false);
            }

            return good;
        }

        /// <summary>
        /// Restores the hint step, tree, water, books, the 115-122 props, the doorway, stair,
        /// bookcase and window fades, the tree-death values and the water tiles to their starting
        /// values.
        /// </summary>
        public override void reload()
        {
            texttrack = 0;

            treeprogress = waterheight =  0.0f;
            treealpha = 1;

            for (int i = 0; i < books.Length; i++)
            {
                books[i].startIdle();
            }
            // Restarts the same props LoadContent started.
            for (int i = 0; i < 8; i++)
            {
                objects[115 + i].startAction(1, false);
            }

            fadeobjects[0].startAction(1, false);
            stairalpha = 0;
            bookcasealpha = 1.0f;
            windowalpha = 1.0f;

            dead1alpha = dead2alpha = 0;

            // Every water tile goes back to lowered.
            foreach (Object o in water)
            {
                o.action = 1;
            }
        }

        /// <summary>
        /// Hint for the current step of the sequence; steps past 5 give an empty string.
        /// </summary>
        public override String getTip() 
        {
            string text = "";
            switch (texttrack)
            {
                case 0:
                    text = "Knowledge must come first.";
                    break;
                case 1:
                    text = "Knowledge changes reality. Give the tree water, then hide it.";
                    break;
                // Steps 2 through 5 share the same hint.
                case 2:
                    text = "Divert the water to the urns and trees. Destroy them to open gates.";
                    break;
                case 3:
                    text =  "Divert the water to the urns and trees. Destroy them to open gates.";
                    break;
                case 4:
                    text =  "Divert the water to the urns and trees. Destroy them to open gates.";
                    break;
                case 5:
                    text =  "Divert the water to the urns and trees. Destroy them to open gates.";
                    break;
            }
            return text;
        }

        /// <summary>
        /// Gives the next story message once its area is reached, or "" otherwise. On a hit it sets
        /// the screen position x, y and the display seconds, and advances texttrack so the message
        /// does not repeat. Step 1 checks local coordinates; steps 0, 2 and 4 check world
        /// coordinates.
        /// </summary>
        public override String getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            int posx = (int)position.X;
            int posy = (int)position.Z;

            // Positions are truncated to int before the rect tests.
            if (texttrack == 0
                && inRect(30, 160, 10, 10, posx, posy))
            {
                x = 300; y = 100; sec = 6;
                texttrack++;
                return "Water can both create and destroy.";
            }
            // Step 1 fires inside the local 40 by 40 library area, with wording that depends on
            // difficulty.
            if (texttrack == 1
                && inRect(0, 10, 40, 40, posx - ox, posy - oy))
            {
                x = 300; y = 100; sec = 6;
                texttrack++;
                if (difficultly == 0)
                    return "This tree needs water to grow.";
                else
                    return "You will learn, reality is a malleable thing...";
            }
            if (texttrack == 2
                && inRect(140, 0, 10, 20, posx, posy))
            {
                x = 300; y = 100; sec = 6;
                texttrack++;
                if (difficultly == 0)
                    return "Destroy two Urns and two Trees.";
                else
                    return "Sometimes, to progress you must destroy...";
            }
            // Step 3 has no area test, so it fires on the first call after step 2.
            if (texttrack == 3)
            {
                x = 300; y = 100; sec = 6;
                texttrack++;
                if (difficultly == 0)
                    return "Water can carry decay to certain plants...";
                else
                    return "Water does not always contain life.";
            }
            // Step 4 shows for 10 seconds rather than 6.
            if (texttrack == 4
                && inRect(170, 180, 10, 80, posx, posy))
            {
                x = 300; y = 100; sec = 10;
                texttrack++;
                return "Destroy.";
            }
            return "";
        }

        /// <summary>
        /// Advances the level by one step per call. Book actions move the shared fade and height
        /// values by fixed amounts and clamp them, and then the water, floating props, dying trees
        /// and gates follow. The step sizes are per call, so a change takes a fixed number of
        /// calls.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The doorway piece is updated here, since it is not in the books loop below.
            fadeobjects[0].Update(gameTime);
            
            // The stair fades in over 200 calls while books[0] is on and books[4] is not, and
            // fades out otherwise.
            if (books[0].action == 1 && books[4].action != 1)
            {
                stairalpha += 0.005f;
                if (stairalpha > 1)
                    stairalpha = 1;
            }
            else
            {
                stairalpha -= 0.005f;
                if (stairalpha < 0)
                    stairalpha = 0;
            }

            // With exactly one of books[1] and books[4] on, the water settles near 0.5. Example:
            // from 3, each call adds 0.02 and removes 0.04 until it drops below 0.55, then it is
            // clamped to 0.5. From below, it rises until it passes 0.5 and is clamped.
            if (books[1].action == 1 || books[4].action == 1)
            {
                waterheight += 0.02f;
                // With both books on, the water rises to 3.
                if (books[1].action == 1 && books[4].action == 1)
                {
                    if (waterheight > 3)
                        waterheight = 3;
                    // The tree grows only with the sunblock at exactly oy+17. On difficulty 0 the
                    // sunblock never moves, so it is always there.
                    if (sunblock.position.Z == oy + 17)
                        treeprogress += 0.002f;
                }
                else if (waterheight >= 0.55f)
                {
                    waterheight -= 0.04f;
                }
                else if (waterheight > 0.5f)
                {
                    waterheight = 0.5f;
                }
            }
            else
            {
                // With neither book on, the water drains 0.02 per call down to -11.
                waterheight -= 0.02f;
                if (waterheight < -11)
                    waterheight = -11;
            }

            // Water above -3 puts the doorway piece into action 2, which is solid in mapCollision.
            // Below -3 it returns to action 1, unless books[0] is holding it.
            if (waterheight > -3 && fadeobjects[0].action != 2)
                fadeobjects[0].startAction(2, false);
            else if (waterheight < -3 && fadeobjects[0].action == 2 && books[0].action != 1)
                fadeobjects[0].startAction(1, false);

            // Props 92-96 float on the water. Their yaw steps by Y/50 per call, so at water 3 they
            // turn 0.06 per call.
            for (int i = 0; i < 5; i++)
            {
                // They never go below ground level.
                objects[92 + i].position.Y = Math.Max(0, waterheight);
                if (objects[92 + i].position.Y > 0)
                    objects[92 + i].angle += objects[92 + i].position.Y / 50;
            }

            // The bookcase fades over 100 calls while books[3] is on, and objects[7] sinks 0.008
            // per call alongside. Example: after 100 calls it has sunk 0.8, and then it is snapped
            // to -8.
            if (books[3].action == 1)
            {
                bookcasealpha -= 0.01f;
                fadeobjects[2].position.Y -= 0.04f / 5;
                if (bookcasealpha < 0)
                {
                    bookcasealpha = 0;
                    // Snapped below the floor once fully faded, which puts it out of sight.
                    fadeobjects[2].position.Y = -8;
                }
            }
            else
            {
                bookcasealpha += 0.01f;
                fadeobjects[2].position.Y += 0.04f / 5;
                if (bookcasealpha > 1)
                {
                    bookcasealpha = 1;
                    fadeobjects[2].position.Y = 0;
                }
            }

            // On difficulty 1 only, the sunblock slides 0.05 per call between oy+7 and oy+17, and
            // books[7] rises or sinks with books[1].
            if (difficultly == 1)
            {
                if (sunblock.action == 1)
                {
                    // Action 1 moves the sunblock away from oy+17, which halts the tree's growth.
                    sunblock.position.Z -= 0.05f;
                    if (sunblock.position.Z < 7 + oy)
                        sunblock.position.Z = 7 + oy;
                }
                else
                {
                    sunblock.position.Z += 0.05f;
                    if (sunblock.position.Z > 17 + oy)
                        sunblock.position.Z = 17 + oy;
                }

                // books[7] starts at -10. The first call with books[1] off clamps it to -7, and
                // with books[1] on it climbs to 0, where tryInteract can reach it.
                if (books[1].action == 1)
                {
                    books[7].position.Y += 0.1f;
                    if (books[7].position.Y > 0)
                        books[7].position.Y = 0;
                }
                else
                {
                    books[7].position.Y -= 0.1f;
                    if (books[7].position.Y < -7)
                        books[7].position.Y = -7;
                }
            }
            
            // The tree fades out over 100 calls while books[5] is on.
            if (books[5].action == 1)
            {
                treealpha -= 0.01f;
                if (treealpha < 0)
                    treealpha = 0;
            }
            else
            {
                treealpha += 0.01f;
                if (treealpha > 1)
                    treealpha = 1;
            }

            // A fully grown tree brings books[2] up from -10 to ground level, so tryInteract can
            // reach it.
            if (treeprogress > 1)
            {
                treeprogress = 1;
                books[2].position.Y = 0;
            }
            
            // The window fades over 100 calls while books[2] is on.
            if (books[2].action == 1)
            {
                windowalpha -= 0.01f;
                if (windowalpha < 0)
                    windowalpha = 0;
            }
            else
            {
                windowalpha += 0.01f;
                if (windowalpha > 1)
                    windowalpha = 1;
            }

            // books[7] slides objects[39] along Z between oy+30, where it starts, and oy+37, where
            // mapCollision stops using specialblocks[4].
            if (books[7].action == 1)
            {
                fadeobjects[8].position.Z += 0.02f;
                if (fadeobjects[8].position.Z > oy + 37)
                    fadeobjects[8].position.Z = oy + 37;
            }
            else
            {
                fadeobjects[8].position.Z -= 0.02f;
                if (fadeobjects[8].position.Z < oy + 30)
                    fadeobjects[8].position.Z = oy + 30;
            }

            // Books run their own actions and animations.
            foreach (Object o in books)
            {
                o.Update(gameTime);
            }

            // Raised tiles climb toward -1 and lowered ones sink toward -6, at 0.02 per call, so a
            // tile can end up to one step past its limit.
            foreach (Object o in water)
            {
                if (o.action == 0 && o.position.Y < -1)
                    o.position.Y += 0.02f;
                else if (o.action == 1 && o.position.Y > -6)
                    o.position.Y -= 0.02f;
            }

            // Only props with animate set advance. Their world transform is yaw followed by
            // translation.
            foreach (Object o in objects)
            {
                if (o.animate)
                    o.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(o.angle, 0, 0) * Matrix.CreateTranslation(o.position));
            }

            // While wll14 holds water, the first tree sinks 0.04 per call as dead1alpha climbs.
            // After 250 calls it has dropped 10 units and is snapped to -30; until then, particles
            // launch from 10 units above it on each call.
            if (waterup("wll14"))
            {
                if (dead1alpha < 1)
                {
                    dead1alpha += 0.004f;
                    specialObjects[0].position.Y -= 0.04f;
                    if (dead1alpha > 1)
                    {
                        dead1alpha = 1;
                        // Snapped far below once gone, so it no longer shows.
                        specialObjects[0].position.Y = -30;
                    }
                    else
                        partman.launchParticles(5, new Vector3(specialObjects[0].position.X, specialObjects[0].position.Y + 10, specialObjects[0].position.Z), 4.0f, windDir);
                }
            }

            if (waterup("wrr8"))
            {
                if (dead2alpha < 1)
                {
                    dead2alpha += 0.004f;
                    specialObjects[1].position.Y -= 0.04f;
                    if (dead2alpha > 1)
                    {
                        dead2alpha = 1;
                        specialObjects[1].position.Y = -30;
                    }
                    else
                        partman.launchParticles(5, new Vector3(specialObjects[1].position.X, specialObjects[1].position.Y + 10, specialObjects[1].position.Z), 4.0f, windDir);
                }

            }
            
            // Opens at most one gate per call, in this order. Gates whose conditions hold together
            // open on successive calls.
            if (specialObjects[2].action == 1 && specialObjects[4].action != 1)
            {
                specialObjects[4].startAction(1, false);
            }
            else if (specialObjects[3].action == 1 && specialObjects[11].action != 1)
            {
                specialObjects[11].startAction(1, false);
            }
            else if (dead1alpha == 1 && specialObjects[12].action != 1)
            {
                specialObjects[12].startAction(1, false);
            }
            else if (dead2alpha == 1 && specialObjects[13].action != 1)
            {
                specialObjects[13].startAction(1, false);
            }
            
            
        }

        /// <summary>
        /// Draws one model with the alpha effect, a uniform horizontal scale, a separate vertical
        /// scale, and a wind sway roll. A fade of exactly 0 skips drawing. It uses the shared
        /// scratch matrices in free, so any value held there is overwritten.
        /// </summary>
        private void drawScaledAlpha(ref Object obj, GameTime gameTime, float fade, float scalexz, float scaley)
        {
            if (fade == 0)
                return;

            // Roll is a small sine of game time, giving a sway of at most windStr/64.
            Matrix.CreateFromYawPitchRoll(obj.angle, 0, windStr * (float)Math.Sin(windSpeed * gameTime.TotalGameTime.TotalSeconds) / 64, out free.matrixa);
            Matrix.CreateTranslation(ref obj.position, out free.matrixb);
            Matrix.Multiply(ref free.matrixa, ref free.matrixb, out free.matrixc);
            // Scale goes first, so the model is resized about its own origin before it is rotated
            // and placed.
            Matrix.CreateScale(scalexz, scaley, scalexz, out free.matrixa);
            Matrix.Multiply(ref free.matrixa, ref free.matrixc, out free.matrixc);//world

            AWorld.SetValue(free.matrixc);
            AWindDir.SetValue(windDir);
            AWindAmount.SetValue(windStr * (float)Math.Sin(windSpeed * gameTime.TotalGameTime.TotalSeconds) / 8);
            AFeelWind.SetValue(true);
            AFade.SetValue(fade);
            Aalphaclamp.SetValue(true);
            // The shadow pass keeps its own blend state; the normal pass blends here and returns
            // to Opaque afterward.
            if (!drawShadowMap)
                graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            // baseVertex grows by each part's vertex count.
            baseVertex = 0;
            foreach (ModelMesh mesh in obj.model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    graphics.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    graphics.GraphicsDevice.Indices = part.IndexBuffer;
                    // Each part keeps the texture from its own effect, and the alpha effect is
                    // drawn with it.
                    ATexture.SetValue(part.Effect.Parameters["Texture"].GetValueTexture2D());
                    alphaEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, baseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    baseVertex += part.NumVertices;
                }
            }
            if (!drawShadowMap)
                graphics.GraphicsDevice.BlendState = BlendState.Opaque;
            // Culling is reset after drawing.
            graphics.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draws the level. The two dying trees and their dead copies are drawn for any position.
        /// Everything else is drawn only when position.Z is below 0 or the position is in one of
        /// two strips, and the props in that group are culled by distance and facing. The stair,
        /// doorway, windows and growing tree take their look from the fade values Update set.
        /// </summary>
        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            float dist;
            // Largest angleDiff that still counts as in view.
            float angle = 2;


            // The linked trees shrink to nothing in both scales as their death value goes from 0
            // to 1.
            drawScaledAlpha(ref specialObjects[0], gameTime, 1, 1 - dead1alpha, 1 - dead1alpha);
            drawScaledAlpha(ref specialObjects[1], gameTime, 1, 1 - dead2alpha, 1 - dead2alpha);

            // The dead copies fade in at the same rate as the originals shrink.
            drawAlphaObject(ref specialObjects[5], ref gameTime, dead1alpha, false, true);
            drawAlphaObject(ref specialObjects[6], ref gameTime, dead2alpha, false, true);

            if (position.Z < 0 || inRect(90, 0, 10, 40, position.X, position.Z) || inRect(110, 0, 50, 20, position.X, position.Z))
            {
                // The terrain is left out of the shadow map.
                if (!drawShadowMap) drawBillboardModel(ref land, ref gameTime);
                drawSomeObject(ref libraryext, ref gameTime);
                drawSomeObject(ref libraryint, ref gameTime);
                drawSomeObject(ref caves, ref gameTime);
                
                if (difficultly == 1)
                    drawSomeObject(ref sunblock, ref gameTime);

                for (int i = 0; i < trees.Length; i++)
                {
                    dist = distanceIgnoreY(ref position, ref trees[i].position);
                    // In the shadow pass trees within 18 are drawn; otherwise trees within 12 or
                    // in view are drawn.
                    if ((drawShadowMap && dist < 18) || (dist < 12 || angleDiff(ref position, ref trees[i].position, face) < angle))
                        drawSomeObject(ref trees[i], ref gameTime);
                }

                for (int i = 0; i < objects.Length; i++)
                {
                    dist = distanceIgnoreY(ref position, ref objects[i].position);
                    // Id 607 pieces are drawn whatever the distance or facing.
                    if (objects[i].id == 607)
                        drawAlphaObject(ref objects[i], ref gameTime, 1.0f, true, false);
                    else if (dist < 10 || angleDiff(ref position, ref objects[i].position, face) < angle)
                        drawSomeObject(ref objects[i], ref gameTime);
                }

                for (int i = 0; i < hitobjects.Length; i++)
                {
                    dist = distanceIgnoreY(ref position, ref hitobjects[i].position);
                    if (dist < 10 || angleDiff(ref position, ref hitobjects[i].position, face) < angle)
                        drawSomeObject(ref hitobjects[i], ref gameTime);
                }

                for (int i = 0; i < books.Length; i++)
                {
                    dist = distanceIgnoreY(ref position, ref books[i].position);
                    if (dist < 10 || angleDiff(ref position, ref books[i].position, face) < angle)
                        drawSomeObject(ref books[i], ref gameTime);
                }

                // A 60 by 60 plane at local (-10, 0) whose height is waterheight.
                drawWater(ref gameTime, new Vector3(ox - 10, waterheight, oy), new Vector2(60, 60), camPos);

                // The stair rises from Y -25 to 0 as stairalpha goes from 0 to 1, and turns from
                // PI/2 through three quarter turns to 2PI. Example: at 0.5 it sits at -12.5 with
                // angle 5PI/4.
                fadeobjects[1].position.Y = stairalpha * 25 - 25;
                fadeobjects[1].angle = stairalpha * ((float)Math.PI / 2 * 3) + (float)Math.PI / 2;
                drawSomeObject(ref fadeobjects[1], ref gameTime);
                drawSomeObject(ref fadeobjects[0], ref gameTime);
                drawSomeObject(ref fadeobjects[2], ref gameTime);
                drawAlphaObject(ref fadeobjects[3], ref gameTime, windowalpha, false, false);
                drawAlphaObject(ref fadeobjects[4], ref gameTime, windowalpha, false, false);
                drawAlphaObject(ref fadeobjects[5], ref gameTime, windowalpha, false, false);
                drawAlphaObject(ref fadeobjects[6], ref gameTime, windowalpha, false, false);
                drawAlphaObject(ref fadeobjects[7], ref gameTime, windowalpha, false, false);

                // Example: treeprogress 0.5 with treealpha 1 draws both trees at fade 0.5,
                // horizontal scale 0.75 and vertical scale 1.5. At 1 only the living tree remains,
                // at double height.
                drawScaledAlpha(ref deadtree, gameTime, (1 - treeprogress) * treealpha, 0.5f + treeprogress / 2, 1 + treeprogress);
                drawScaledAlpha(ref livingtree, gameTime, treeprogress * treealpha, 0.5f + treeprogress / 2, 1 + treeprogress);
            }
        }
    }
}
