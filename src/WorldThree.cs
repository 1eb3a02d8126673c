/*
 * Builds one labyrinth world and runs it: LoadContent places every model and collision shape
 * relative to the offset ox, oy, and the remaining overrides answer the engine's per-frame queries
 * for floor height, player and camera collision, interaction, hint text, animation and drawing.
 * Collision shapes are grouped into three height bands in blocks, and both collision methods pick
 * a band from the height they are given. The lantern, window and door form a small puzzle whose
 * action values are shared by tryInteract, mapCollision, getTip and the checkpoint methods.
 * hintstage is shared by getText, getTip and the checkpoints. LoadContent must run before any
 * other override, because each one dereferences the arrays and objects it creates.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Labyrinth
{
    class WorldThree : World
    {
        /// <summary>
        /// Vine model at the world origin; Draw renders it every frame, outside the region test
        /// that gates every other model.
        /// </summary>
        private Object mapvines;
        /// <summary>
        /// Whole-world models sharing one position: index 0 is the world tile, drawn only as a
        /// billboard model outside the shadow pass, and indices 1 to 4 are drawn normally.
        /// </summary>
        private Object[] alwaysobjects;
        /// <summary>
        /// Decorative animated models inside the building; they are never collision-tested, only
        /// animated in Update and drawn in Draw.
        /// </summary>
        private Object[] artobjects;
        /// <summary>
        /// Placed scenery that takes part in collision, but only at ground height (y == 0) in
        /// mapCollision and camCollision.
        /// </summary>
        private Object[] objects;
        /// <summary>
        /// Randomly scattered scenery filling the area around the building; it is drawn but never
        /// collision-tested.
        /// </summary>
        private Object[] external;
        /// <summary>
        /// The three puzzle objects; their action values drive collision, interaction and the hint
        /// text.
        /// </summary>
        private Object window, lantern, pushdoor;
        /// <summary>
        /// Action values of the window and the door, captured by SaveCheckpoint and replayed by
        /// LoadCheckpoint.
        /// </summary>
        private int windowaction, dooraction;
        /// <summary>
        /// Collision shapes per height band: index 0 is tested at ground height, and 1 and 2 at
        /// higher floors, as chosen by mapCollision and camCollision.
        /// </summary>
        private CollisionObject[][] blocks;

        /// <summary>
        /// Only forwards the shared engine objects and the difficulty to the base class; no content
        /// is loaded until LoadContent.
        /// </summary>
        public WorldThree(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm)
            : base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
        }

        public override void LoadContent()
        {
            // Resets the tutorial progress, so reloading the content also restarts the hint
            // sequence from its first message.
            hintstage = 0;
            // Every local coordinate below is shifted by this offset; heightmap subtracts it again
            // to work in local space.
            ox = 90;
            oy = -180;
            windDir = new Vector3(1f, 0f, 0f);
            windStr = 0.1f;
            windSpeed = 1f;
            shadowheight = 65;
            shadowdepth = 75;
            shadowwidth = 120;
            mapvines = new Object(new Vector3(ox, 0, oy), 0f, 0);
            mapvines.model = content.Load<Model>("models/objects/300/map_vines");
            mapvines.bumpmap = content.Load<Texture2D>("models/objects/300/barkbump");
            // Three bands of collision shapes; the counts 21, 22 and 22 must match the index
            // ranges filled below, or a makeRect call will throw or a slot will stay an empty
            // shape.
            blocks = new CollisionObject[3][];
            blocks[0] = new CollisionObject[21];
            for (int ii = 0; ii < blocks[0].Length; ++ii)
            {
                blocks[0][ii] = new CollisionObject();
            }
            // Each makeRect takes an x and z corner plus two extents in local units shifted by the
            // offset; for example the first left wall starts at absolute (89, -180).
            blocks[0][0].makeRect(-1 + ox, 0 + oy, 2f, 30f);                  // left
            blocks[0][1].makeRect(-1 + ox, 40 + oy, 2f, 40f);                 // left
            blocks[0][2].makeRect(69 + ox, 20 + oy, 2f, 60f, true);         // right
            blocks[0][3].makeRect(0 + ox, 19 + oy, 70f, 2f, true);         // back
            blocks[0][4].makeRect(0 + ox, 79 + oy, 28f, 2f, true);         // front
            blocks[0][5].makeRect(42 + ox, 79 + oy, 28f, 2f, true);         // front
            blocks[0][6].makeRect(10 + ox, 60 + oy, 17f, 20f, true);        // knife wall
            blocks[0][7].makeRect(43 + ox, 60 + oy, 17f, 20f, true);        // knife wall

            blocks[0][8].makeRect(-30 + ox, 40 + oy, 30f, 10f);             // right wing
            blocks[0][9].makeRect(-40 + ox, 50 + oy, 20f, 20f);             // corner up
            blocks[0][10].makeRect(-40 + ox, 70 + oy, 12f, 70f);            // spike right alley
            blocks[0][11].makeRect(-50 + ox, 140 + oy, 27f, 10f);           // bottom right corner
            blocks[0][12].makeCylinder(-15 + ox, 105 + oy, 6f);             // column next to entrance
            blocks[0][13].makeRect(0 + ox, 160 + oy, 10f, 10f);             // bottom center
            blocks[0][14].makeRect(110 + ox, 120 + oy, 10f, 10f);           // corner bottom left
            blocks[0][15].makeRect(-22 + ox, 70 + oy, 2f, 10f);             // spike inner right alley
            blocks[0][16].makeRect(60 + ox, 50 + oy, 1f, 10f);              // spike back left
            blocks[0][17].makeRect(10 + ox, 80 + oy, 10f, 1.5f);            // spike inner front

            blocks[0][18].makeRect(50 + ox, 80 + oy, 10f, 1.5f);            // spike inner front
            blocks[0][19].makeRect(ox - 1, oy + 38, 5f, 3f);              // window
            blocks[0][20].makeRect(ox - 1, oy + 29, 5f, 3f);              // window

            // The second band repeats the outer walls of the first but with the knife walls and
            // the side wings moved to where they stand one floor up.
            blocks[1] = new CollisionObject[22];
            for (int ii = 0; ii < blocks[1].Length; ++ii)
            {
                blocks[1][ii] = new CollisionObject();
            }
            blocks[1][0].makeRect(-1 + ox, 0 + oy, 2f, 30f);                  // left
            blocks[1][1].makeRect(-1 + ox, 40 + oy, 2f, 40f);                 // left
            blocks[1][2].makeRect(69 + ox, 20 + oy, 2f, 60f);                 // right
            blocks[1][3].makeRect(0 + ox, 19 + oy, 70f, 2f);                  // back
            blocks[1][4].makeRect(0 + ox, 79 + oy, 30f, 2f);                  // front
            blocks[1][5].makeRect(9 + ox, 60 + oy, 10f, 10f);               // knife wall
            blocks[1][6].makeRect(51 + ox, 60 + oy, 10f, 10f);              // knife wall
            blocks[1][7].makeRect(-10 + ox, 20 + oy, 10f, 10f);               // right wing
            blocks[1][8].makeRect(-40 + ox, 30 + oy, 30f, 10f);             // right wing
            blocks[1][9].makeCylinder(-40 + ox, 30 + oy, 3f);                 // column next to entrance
            blocks[1][10].makeRect(-21 + ox, 50 + oy, 2f, 20f);             // middle knife walls
            blocks[1][11].makeRect(-31 + ox, 48 + oy, 31f, 5f);             // middle knife walls
            blocks[1][12].makeRect(-31 + ox, 50 + oy, 2f, 90f);             // middle knife walls
            blocks[1][13].makeRect(-41 + ox, 40 + oy, 2f, 110f);            // middle right wall
            blocks[1][14].makeRect(-40 + ox, 150 + oy, 40f, 30f);           // bottom left
            blocks[1][15].makeRect(10 + ox, 150 + oy, 10f, 30f);            // bottom center
            blocks[1][16].makeRect(90 + ox, 110 + oy, 40f, 10f);            // right bottom
            blocks[1][17].makeRect(90 + ox, 130 + oy, 40f, 10f);            // right bottom
            blocks[1][18].makeRect(ox + 97, oy + 50, 10f, 50f);             // middle right wall
            blocks[1][19].makeRect(ox + 80, oy + 60, 12f, 40f);             // knife corner
            blocks[1][20].makeRect(ox + 80, oy + 110, 12f, 40f);            // knife corner
            blocks[1][21].makeRect(ox + 80, oy + 128, 12f, 40f);            // knife corner


            // The third band holds the top-floor layout, including the large walk area and the
            // boxes the cat jumps on.
            blocks[2] = new CollisionObject[22];
            for (int ii = 0; ii < blocks[2].Length; ++ii)
            {
                blocks[2][ii] = new CollisionObject();
            }
            blocks[2][0].makeRect(-40 + ox, 0 + oy, 60f, 12f);                  // left center
            blocks[2][1].makeRect(-30 + ox, 20 + oy, 40f, 13f);                 // left behind
            blocks[2][2].makeRect(17 + ox, 10 + oy, 30f, 13f);                  // center
            blocks[2][3].makeRect(40 + ox, 20 + oy, 10f, 30f);                  // right
            blocks[2][4].makeRect(10 + ox, 30 + oy, 20f, 13f);                  // below right
            blocks[2][5].makeRect(0 + ox, 40 + oy, 10f, 14f);                  // right knife corner
            blocks[2][6].makeRect(18 + ox, 50 + oy, 38f, 10f);                  // right knife corner
            blocks[2][7].makeRect(-20 + ox, 30 + oy, 20f, 50f);                 // far left wall
            blocks[2][8].makeRect(0 + ox, 80 + oy, 80f, 40f);               // large center walk area
            blocks[2][9].makeRect(32 + ox, 60 + oy, 8f, 20f);               // pillars
            blocks[2][10].makeRect(0 + ox, 70 + oy, 18f, 1f);              // boxes for cat jumping
            blocks[2][11].makeRect(52 + ox, 70 + oy, 18f, 1f);              // boxes for cat jumping
            blocks[2][12].makeRect(50 + ox, 40 + oy, 50f, 13f);             // right of spiral stairs
            blocks[2][13].makeRect(70 + ox, 59 + oy, 20f, 30f);             // right of stairs
            blocks[2][14].makeRect(97 + ox, 50 + oy, 10f, 40f);             // far right wall
            blocks[2][15].makeRect(-49 + ox, 10 + oy, 10f, 30f);            // far left far wall
            blocks[2][16].makeRect(-40 + ox, 38 + oy, 12f, 42f);            // left entrance
            blocks[2][17].makeRect(-30 + ox, 110 + oy, 21f, 31f);           // left of exit
            blocks[2][18].makeRect(-30 + ox, 150 + oy, 30f, 20f);           // exit
            blocks[2][19].makeRect(10 + ox, 130 + oy, 10f, 40f);            // left of blossoms
            blocks[2][20].makeRect(ox - 10, 110 + oy, 120f, 12f);           // bottom back
            blocks[2][21].makeRect(ox, 128 + oy, 110f, 12f);                // right center

            // Art objects are loaded with a false first argument to loadObject, unlike the
            // collidable objects further down which pass true.
            artobjects = new Object[16];
            artobjects[0] = new Object(new Vector3(15 + ox, 0f, 82 + oy), MathHelper.PiOver2 * 3f, 328);
            artobjects[1] = new Object(new Vector3(55 + ox, 0f, 82 + oy), MathHelper.PiOver2 * 3f, 328);
            artobjects[2] = new Object(new Vector3(35 + ox, 18f, 81 + oy), MathHelper.PiOver2 * 3f, 329); // monster
            artobjects[3] = new Object(new Vector3(35 + ox, 4f, 20 + oy), MathHelper.PiOver2 * 3f, 330);
            artobjects[4] = new Object(new Vector3(0 + ox, 15f, oy + 15), 0f, 307);
            artobjects[5] = new Object(new Vector3(0 + ox, 15f, oy + 55), 0f, 307);
            artobjects[6] = new Object(new Vector3(70 + ox, 15f, oy + 55), 0f, 307);
            artobjects[7] = new Object(new Vector3(70 + ox, 5f, oy + 15), 0f, 308);
            artobjects[8] = new Object(new Vector3(70 + ox, 5f, oy + 35), 0f, 308);
            artobjects[9] = new Object(new Vector3(66 + ox, 10f, oy + 35), 0f, 305);
            artobjects[10] = new Object(new Vector3(66 + ox, 10f, oy + 15), 0f, 305);
            artobjects[11] = new Object(new Vector3(35 + ox, 49f, oy + 72), 0f, 322);
            artobjects[12] = new Object(new Vector3(33 + ox, 49f, oy + 18.8f), 0f, 325);
            artobjects[13] = new Object(new Vector3(35 + ox, 57f, oy + 72), 0f, 327);
            artobjects[14] = new Object(new Vector3(ox + 3, 2f, oy + 35), 0f, 304);
            artobjects[15] = new Object(new Vector3(ox + 7, -1f, oy + 35), 0f, 304);

            // The loop bound 16 is written out and must stay equal to the array length set above.
            for (int a = 0; a < 16; ++a) ol.loadObject(false, ref artobjects[a]);
            // Only these two art objects are started on their idle animation here.
            artobjects[9].startIdle();
            artobjects[10].startIdle();

            alwaysobjects = new Object[5];
            alwaysobjects[0] = new Object(new Vector3(ox, 0, oy), 0f, 0);
            alwaysobjects[0].model = content.Load<Model>("models/tiles/world_three");
            alwaysobjects[1] = new Object(new Vector3(ox, 0, oy), 0f, 0);
            alwaysobjects[1].model = content.Load<Model>("models/objects/300/world_vines");
            alwaysobjects[1].bumpmap = content.Load<Texture2D>("models/objects/300/barkbump");
            alwaysobjects[2] = new Object(new Vector3(ox, 0, oy), 0f, 0);
            alwaysobjects[2].model = content.Load<Model>("models/objects/300/cathedral_decor");
            alwaysobjects[2].bumpmap = content.Load<Texture2D>("models/objects/300/cathedral_decorbump");
            alwaysobjects[3] = new Object(new Vector3(ox, 0, oy), 0f, 0);
            alwaysobjects[3].model = content.Load<Model>("models/objects/300/cathedral_floor");
            alwaysobjects[3].bumpmap = content.Load<Texture2D>("models/objects/300/cathedral_floorbump");
            alwaysobjects[4] = new Object(new Vector3(ox, 0, oy), 0f, 0);
            alwaysobjects[4].model = content.Load<Model>("models/objects/300/cathedral_frame");
            alwaysobjects[4].bumpmap = content.Load<Texture2D>("models/objects/300/cathedral_framebump");

            // A fresh unseeded Random is used, so the outer scenery gets a different layout on
            // each load.
            Random r = new Random();
            int tt = 0;
            int xx, yy;
            xx = yy = 0;

            external = new Object[200];
            for (int ii = 0; ii < external.Length; ++ii)
            {
                // r.Next(6) gives 0 to 5, so each scattered model id falls between 310 and 315.
                tt = 310 + r.Next(6);
                do
                {
                    // Candidates lie on a 10-unit grid: r.Next(43) gives 0 to 42, so xx runs from
                    // -180 to 240; r.Next(28) gives 0 to 27, so yy runs from -90 to 180.
                    xx = 10 * r.Next(43) - 180;
                    yy = 10 * r.Next(28) - 90;
                } while (inRect(-70, -30, 200, 230, xx, yy) || inRect(-100, 100, 350, 100, xx, yy));
                // The rotation is a random quarter turn, 0, 90, 180 or 270 degrees.
                external[ii] = new Object(new Vector3(xx + ox, 0f, yy + oy), MathHelper.PiOver2 * r.Next(4), tt);
                ol.loadObject(false, ref external[ii]);
            }

            // Collidable scenery; every slot from 0 to 40 is filled below, and both collision
            // methods walk the whole array without a null check.
            objects = new Object[41];
            objects[0] = new Object(new Vector3(-20 + ox, 0f, 30 + oy), 0f, 310);
            ol.loadObject(true, ref objects[0]);
            objects[1] = new Object(new Vector3(55 + ox, 0f, 155 + oy), MathHelper.PiOver2, 310);
            ol.loadObject(true, ref objects[1], true);
            objects[2] = new Object(new Vector3(0 + ox, 0f, 0 + oy), 0f, 319);
            ol.loadObject(true, ref objects[2]);
            objects[3] = new Object(new Vector3(70 + ox, 0f, 0 + oy), 0f, 319);
            ol.loadObject(true, ref objects[3]);
            objects[4] = new Object(new Vector3(-1 + ox, 0f, 81 + oy), 0f, 319);
            ol.loadObject(true, ref objects[4]);
            objects[5] = new Object(new Vector3(71 + ox, 0f, 81 + oy), 0f, 319);
            ol.loadObject(true, ref objects[5]);
            objects[6] = new Object(new Vector3(85 + ox, 0f, 45 + oy), 0f, 311);
            ol.loadObject(true, ref objects[6]);
            objects[7] = new Object(new Vector3(105 + ox, 0f, 155 + oy), MathHelper.PiOver2 * 3f, 311);
            ol.loadObject(true, ref objects[7], true);
            objects[8] = new Object(new Vector3(-5 + ox, 0f, 130 + oy), 0f, 312);
            ol.loadObject(true, ref objects[8]);
            objects[9] = new Object(new Vector3(60 + ox, 0f, 155 + oy), (float)Math.PI, 313);
            ol.loadObject(true, ref objects[9]);
            objects[10] = new Object(new Vector3(30 + ox, 0f, 125 + oy), 0f, 314);
            ol.loadObject(true, ref objects[10]);
            objects[11] = new Object(new Vector3(70 + ox, 0f, 175 + oy), 0f, 314);
            ol.loadObject(true, ref objects[11]);
            objects[12] = new Object(new Vector3(5 + ox, 0f, 125 + oy), MathHelper.PiOver2 * 3f, 314);
            ol.loadObject(true, ref objects[12], true);
            objects[13] = new Object(new Vector3(75 + ox, 0f, 115 + oy), MathHelper.PiOver2 * 3f, 314);
            ol.loadObject(true, ref objects[13], true);
            objects[14] = new Object(new Vector3(-5 + ox, 0f, 125 + oy), 0f, 315);
            ol.loadObject(true, ref objects[14]);
            objects[15] = new Object(new Vector3(65 + ox, 0f, 105 + oy), (float)Math.PI, 315);
            ol.loadObject(true, ref objects[15]);
            objects[16] = new Object(new Vector3(85 + ox, 0f, 21 + oy), MathHelper.PiOver2, 313);
            ol.loadObject(true, ref objects[16], true);
            objects[17] = new Object(new Vector3(15 + ox, 0f, (float)(82.5 + oy)), MathHelper.PiOver2 * 3f, 320);
            ol.loadObject(true, ref objects[17], true);
            objects[18] = new Object(new Vector3(55 + ox, 0f, (float)(82.5 + oy)), MathHelper.PiOver2 * 3f, 320);
            ol.loadObject(true, ref objects[18], true);
            objects[19] = new Object(new Vector3(-7 + ox, 0f, 85 + oy), (float)Math.PI, 310);
            ol.loadObject(true, ref objects[19]);
            objects[20] = new Object(new Vector3(85 + ox, 0f, 125 + oy), (float)Math.PI, 315);
            ol.loadObject(true, ref objects[20]);
            objects[21] = new Object(new Vector3(83 + ox, 0f, 93 + oy), MathHelper.PiOver2 * 3f, 310);
            ol.loadObject(true, ref objects[21]);
            objects[22] = new Object(new Vector3(20 + ox, 0f, 175 + oy), (float)Math.PI, 331);
            ol.loadObject(true, ref objects[22]);
            objects[23] = new Object(new Vector3(-10 + ox, 0f, 175 + oy), (float)Math.PI, 331);
            ol.loadObject(true, ref objects[23]);
            objects[24] = new Object(new Vector3(-63 + ox, 0f, 160 + oy), MathHelper.PiOver2 * 3f, 313);
            ol.loadObject(true, ref objects[24], true);
            objects[25] = new Object(new Vector3(70 + ox, 0f, 155 + oy), 0f, 331);
            ol.loadObject(true, ref objects[25]);
            objects[26] = new Object(new Vector3(105 + ox, 0f, 80 + oy), 0f, 312);
            ol.loadObject(true, ref objects[26]);
            objects[27] = new Object(new Vector3(130 + ox, 0f, 105 + oy), (float)Math.PI, 313);
            ol.loadObject(true, ref objects[27]);
            objects[28] = new Object(new Vector3(160 + ox, 0f, 115 + oy), (float)Math.PI, 331);
            ol.loadObject(true, ref objects[28]);
            objects[29] = new Object(new Vector3(125 + ox, 0f, 150 + oy), MathHelper.PiOver2, 313);
            ol.loadObject(true, ref objects[29], true);
            // Only two objects change with difficulty: on the easier setting (0) they stand 5
            // units further out along z, and the second one also sits 10 units further along x.
            if (difficultly == 0)
            {
                objects[30] = new Object(new Vector3(145 + ox, 0f, 170 + oy), MathHelper.PiOver2, 331);
                ol.loadObject(true, ref objects[30], true);
                objects[31] = new Object(new Vector3(115 + ox, 0f, 175 + oy), MathHelper.PiOver2, 311);
                ol.loadObject(true, ref objects[31], true);
            }
            else
            {
                // harder
                objects[30] = new Object(new Vector3(145 + ox, 0f, 165 + oy), MathHelper.PiOver2, 331);
                ol.loadObject(true, ref objects[30], true);
                objects[31] = new Object(new Vector3(105 + ox, 0f, 165 + oy), MathHelper.PiOver2, 311);
                ol.loadObject(true, ref objects[31], true);
            }
            objects[32] = new Object(new Vector3(125 + ox, 0f, 145 + oy), 0f, 315);
            ol.loadObject(true, ref objects[32]);
            objects[33] = new Object(new Vector3(180 + ox, 0f, 145 + oy), 0f, 314);
            ol.loadObject(true, ref objects[33]);
            objects[34] = new Object(new Vector3(166 + ox, 0f, 133 + oy), MathHelper.PiOver2 * 3f, 310);
            ol.loadObject(true, ref objects[34]);
            objects[35] = new Object(new Vector3(175 + ox, 0f, 140 + oy), 0f, 312);
            ol.loadObject(true, ref objects[35]);
            objects[36] = new Object(new Vector3(78 + ox, 0f, 88 + oy), 0f, 310);
            ol.loadObject(true, ref objects[36]);
            objects[37] = new Object(new Vector3(13 + ox, 0f, 28 + oy), (float)(Math.PI / 2 + 0.1), 304);
            ol.loadObject(true, ref objects[37], true);
            objects[38] = new Object(new Vector3(58 + ox, 0f, 32 + oy), (float)(Math.PI / 2), 304);
            ol.loadObject(true, ref objects[38], true);
            objects[39] = new Object(new Vector3(14 + ox, 0f, 45 + oy), (float)(Math.PI / 2), 304);
            ol.loadObject(true, ref objects[39], true);
            objects[40] = new Object(new Vector3(57 + ox, 0f, 40 + oy), (float)(Math.PI / 2 - 0.1), 304);
            ol.loadObject(true, ref objects[40], true);


            // The door is collision-tested on its own in mapCollision rather than through the
            // objects array.
            pushdoor = new Object(new Vector3(65 + ox, 0f, 50 + oy), MathHelper.PiOver2, 306);
            ol.loadObject(true, ref pushdoor, true);
            // The window and lantern share one spot on the left wall; the window collision blocks
            // at indices 19 and 20 of the first band flank it.
            window = new Object(new Vector3(0 + ox, 5f, 35 + oy), 0f, 309);
            ol.loadObject(true, ref window);
            lantern = new Object(new Vector3(2 + ox, 5f, 35 + oy), 0f, 305);
            ol.loadObject(false, ref lantern);
            if (difficultly == 1)
            {
                // harder
                lantern.position.Y = 10f;
            }
        }

        /// <summary>
        /// Captures the hint stage and the current window and door actions; the lantern is not
        /// saved because Update returns it to idle after each use.
        /// </summary>
        public override void SaveCheckpoint()
        {
            savedtexttrack = hintstage;
            windowaction = window.action;
            dooraction = pushdoor.action;
        }

        /// <summary>
        /// Restores the hint stage and replays the saved window and door actions through
        /// startAction with false, so the puzzle returns to the state it had when SaveCheckpoint
        /// ran.
        /// </summary>
        public override void LoadCheckpoint()
        {
            hintstage = savedtexttrack;
            window.startAction(windowaction, false);
            pushdoor.startAction(dooraction, false);
        }

        /// <summary>
        /// Returns the floor height at a point given its current height y; x and z are turned into
        /// local coordinates, and the first matching area in order decides. The order matters where
        /// areas overlap; for example a point with locX 9 and locY 75 meets the flat area at (0,
        /// 70) before the ramp at (8, 70), so it gets 10.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            float retHeight = y;
            float locX = x - ox;
            float locY = z - oy;
            // The y <= 10 check means this ramp into the right knife corner applies only from the
            // lower floor. Its height equals locY - 60, so locY 60 gives 0 and locY 70 gives 10.
            if (y <= 10 && inRect(60, 60, 10, 10, locX, locY))
            {
                retHeight = locY - 60;
            }
            else if (inRect(61, 70, 10, 9, locX, locY))
            {
                retHeight = 10;
            }
            else if (inRect(51, 70, 10, 10, locX, locY))
            {
                // A slope going down along x: locX 51 gives 20 and locX 61 gives 10; the clamp
                // keeps the value at or below 20.
                retHeight = 20 - (locX - 51);
                if (retHeight > 20)
                {
                    retHeight = 20;
                }
            }
            else if (y <= 10 && inRect(0, 60, 10, 10, locX, locY))
            {
                retHeight = locY - 60;
            }
            else if (inRect(0, 70, 10, 10, locX, locY))
            {
                retHeight = 10;
            }
            else if (inRect(8, 70, 11, 10, locX, locY))
            {
                // A slope going up along x, mirroring the one on the other side: locX 8 gives 10
                // and locX 18 gives 20, clamped to 20.
                retHeight = 10 + (locX - 8);
                if (retHeight > 20)
                {
                    retHeight = 20;
                }
            }
            else if (inRect(-2, 28, 10, 12, locX, locY))                       // spiral staircase bottom
            {
                // locX -2 gives 10 and locX 8 gives 0, so the bottom of the spiral stairs slopes
                // down along x.
                retHeight = 10 - (locX + 2);
            }
            else if ((retHeight != 10 || locX > 29) && inRect(-30, 49, 10, 40, locX, locY))   // far left ramp
            {
                // locY 50 gives 20 and locY 90 gives 0; locY 49 would give 20.5, which the clamp
                // cuts to 20.
                retHeight = 20 - 20 * (locY - 50) / 40.0f;
                if (retHeight > 20)
                {
                    retHeight = 20;
                }
            }
            else if (inRect(90, 59, 10, 41, locX, locY))                       // right ramp
            {
                // locY 60 gives 2 * (10 - 0) = 20, locY 80 gives 2 * (10 - 5) = 10, and locY 100
                // gives 0; the clamp handles locY 59.
                retHeight = 2 * (10 - ((locY - 60) / 4.0f));
                if (retHeight > 20)
                {
                    retHeight = 20;
                }
            }
            else if ((y > 5 || locX > 110) && inRect(90, 120, 40, 10, locX, locY))          // 2nd floor to right of spin
            {
                retHeight = 20 - ((locX - 90) / 2.0f);
            }
            else if ((y >= 9 && inRect(-30, 140, 10, 10, locX, locY)))                         // exit
            {
                // 40 + locX gives 10 at locX -30 and 20 at locX -20; it needs y of at least 9, so
                // only a player who is already raised can climb it.
                retHeight = 40 + locX;
            }
            else if ((y > 1 || locY > 178) && inRect(0, 150, 10, 31, locX, locY))              // bottom center
            {
                // locY 150 gives 20 and locY 181 gives 0; the y > 1 or locY > 178 guard lets a
                // grounded player enter only from the low end.
                retHeight = 20 - 20 * (locY - 150) / 31.0f;
            }
            else
            {
                // Everywhere else the height snaps to a floor level: Math.Round gives a whole
                // number, dividing by 10 and casting to int truncates, and multiplying restores
                // the scale. For example y 17.6 rounds to 18, gives 1.8, truncates to 1 and
                // returns 10, while 19.6 rounds to 20 and returns 20.
                retHeight = 10 * (int)(Math.Round(retHeight) / 10);
            }
            return retHeight;
        }

        /// <summary>
        /// Tests a circle of radius rad at (x, z) in order: ground objects, then the shapes of the
        /// height band, then the window, then the door. It stops at the first non-zero push vector,
        /// which it returns; zero means no hit.
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 retVec = Vector2.Zero;
            Vector3 v = new Vector3(x, y, z);
            // The band is the ceiling of y / 10: y 0 gives 0, while 5 and 10 give 1, and 15 and 20
            // give 2.
            int level = (int)Math.Ceiling(y / 10);
            if (y == 0)
            {
                for (int ii = 0; ii < objects.Length && retVec == Vector2.Zero; ++ii)
                {
                    // A cheap distance-squared check against 1.5 times the safe distance skips
                    // objects that are too far away to touch before the full circle test runs.
                    if (Vector3.DistanceSquared(v, objects[ii].position) <= objects[ii].getSafeDistanceSqrd() * 1.5f)
                    {
                        retVec = objects[ii].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                }
            }
            // The loop body is empty: the iteration step tests block ii and then increments, and
            // the condition stops as soon as any block returns a non-zero vector.
            for (int ii = 0; ii < blocks[level].Length && retVec == Vector2.Zero; retVec = blocks[level][ii].checkCollisionCircle(x, z, rad, oldx, oldz), ++ii) ;
            // The window blocks only while its action is 0 and the player is within 5 units of it,
            // ignoring height.
            if (retVec == Vector2.Zero && (window.action == 0 && distanceIgnoreY(ref v, ref window.position) <= 5))
            {
                retVec = window.checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // The door still blocks while it is closed, and also while its opening animation is
            // still playing.
            if (retVec == Vector2.Zero && (pushdoor.action == 0 || !pushdoor.animDone()))
            {
                if (Vector3.DistanceSquared(v, pushdoor.position) <= pushdoor.getSafeDistanceSqrd() * 1.5f)
                {
                    retVec = pushdoor.checkCollisionCircle(x, z, rad, oldx, oldz);
                    // On the easier setting, bumping into the closed door is enough to start its
                    // opening action, with no interact press needed.
                    if (retVec != Vector2.Zero && difficultly == 0 && pushdoor.action == 0)
                    {
                        pushdoor.startAction(1, false);
                    }
                }
            }
            return retVec;
        }

        /// <summary>
        /// Works like mapCollision for the camera, but it uses point tests instead of circle tests
        /// and checks only objects and blocks flagged hitCamera; the window and the door are not
        /// tested.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            Vector2 retVec = Vector2.Zero;
            Vector3 v = new Vector3(x, y, z);
            // Here the band is truncated rather than rounded up, so y 15 picks band 1 where
            // mapCollision would pick 2; anything at 30 or above falls back to the ground band.
            int level = (int)(y / 10);
            if (level > 2)
            {
                level = 0;
            }
            if (y == 0)
            {
                for (int ii = 0; ii < objects.Length && retVec == Vector2.Zero; ++ii)
                {
                    if (objects[ii].hitCamera)
                    {
                        if (Vector3.DistanceSquared(v, objects[ii].position) <= objects[ii].getSafeDistanceSqrd() * 1.5f)
                        {
                            retVec = objects[ii].checkCollision(x, z, oldx, oldz);
                        }
                    }
                }
            }
            for (int ii = 0; ii < blocks[level].Length && retVec == Vector2.Zero; ++ii)
            {
                if (blocks[level][ii].hitCamera)
                {
                    retVec = blocks[level][ii].checkCollision(x, z, oldx, oldz);
                }
            }
            return retVec;
        }

        /// <summary>
        /// Marks the tiles this world uses as active: all of column 0 in every row, then fixed
        /// groups of tiles in columns 1 to 4. The caller's map must have at least 27 rows and 5
        /// columns, or these indexes throw.
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            for (int ii = 0; ii < map.Length; ++ii)
            {
                map[ii][0].active = true;
            }
            map[3][1].active = true;
            map[4][1].active = true;
            map[5][1].active = true;
            map[3][2].active = true;
            map[4][2].active = true;
            map[5][2].active = true;
            map[8][1].active = true;
            map[9][1].active = true;
            map[10][1].active = true;
            map[11][1].active = true;
            map[8][2].active = true;
            map[9][2].active = true;
            map[10][2].active = true;
            map[11][2].active = true;
            map[12][1].active = true;
            map[13][1].active = true;
            map[14][1].active = true;
            map[12][2].active = true;
            map[13][2].active = true;
            map[14][2].active = true;
            map[12][3].active = true;
            map[13][3].active = true;
            map[14][3].active = true;
            map[12][4].active = true;
            map[13][4].active = true;
            map[14][4].active = true;
            map[18][1].active = true;
            map[19][1].active = true;
            map[20][1].active = true;
            map[21][1].active = true;
            map[18][2].active = true;
            map[19][2].active = true;
            map[20][2].active = true;
            map[21][2].active = true;
            map[23][1].active = true;
            map[24][1].active = true;
            map[25][1].active = true;
            map[26][1].active = true;
            map[24][2].active = true;
            map[25][2].active = true;
            map[26][2].active = true;
        }

        /// <summary>
        /// Checks the lantern first; the door is only considered when the player is 5 or more units
        /// from the lantern. It returns true only if an action was started.
        /// </summary>
        public override bool tryInteract(Vector3 position, float face)
        {
            bool retVal = false;
            float a;
            float dist = distanceIgnoreY(ref position, ref lantern.position);
            // On hard the lantern hangs higher but is used the same way; away from it the check
            // drops to the door branch.
            if (dist < 5)
            {
                // A facing error under 1 rad is accepted, and only an idle lantern (action 0)
                // reacts; being close but facing away starts nothing and does not fall through to
                // the door.
                a = angleDiff(ref position, ref lantern.position, face);
                if (a < 1 && lantern.action == 0)
                {
                    // Pulling the lantern also opens the window if it is still closed; once the
                    // window has moved, later pulls only animate the lantern.
                    lantern.advanceAction();
                    if (window.action == 0)
                    {
                        window.advanceAction();
                    }
                    retVal = true;
                }
            }
            else if (pushdoor.action == 0)
            {
                dist = distanceIgnoreY(ref position, ref pushdoor.position);
                a = angleDiff(ref position, ref pushdoor.position, face);
                // The door opens if the player faces roughly toward it (under 0.7 rad) and stands
                // within 5 units.
                if (a < 0.7 && dist < 5)
                {
                    pushdoor.advanceAction();
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// This world reacts to no named interactions.
        /// </summary>
        public override bool tryInteract(string identifier)
        {
            return false;
        }

        /// <summary>
        /// Puts the three puzzle objects back on their idle animations.
        /// </summary>
        public override void reload()
        {
            window.startIdle();
            lantern.startIdle();
            pushdoor.startIdle();
        }

        public override string getTip()
        {
            // Hint text depends on the tutorial stage hintstage; stage 3 shows the next step from the
            // window and door states, in the order they must be solved.
            if (hintstage == 3)
            {
                if (window.action == 0)
                {
                    // The hints in this stage follow the puzzle order: lantern and window first,
                    // then the door, then the blossoms.
                    return "Notice the lantern hanging down?";
                }
                else if (pushdoor.action == 0)
                {
                    return "Push the door...";
                }
                else
                {
                    return "The blossoms hide fruit, and escape.";
                }
            }
            else if (hintstage == 4)
            {
                return "Find the right sequence of blossoms to get through.";
            }
            return "Keep exploring...";
        }

        /// <summary>
        /// Returns a fixed point in local space shifted by the offset, 15 units above the ground.
        /// </summary>
        public override Vector3 getFunSpot()
        {
            return new Vector3(ox + 75, 15f, oy + 45);
        }

        /// <summary>
        /// Returns the one-time message for the trigger area the player has reached and sets its
        /// screen position and duration through the ref parameters. An empty string means no
        /// message, and then x, y and sec are left unchanged.
        /// </summary>
        public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            int xx = (int)position.X;
            int yy = (int)position.Z;
            // The tutorial messages fire once each in order; each one advances hintstage, so passing a
            // trigger area again does not repeat it. Coordinates here are absolute world
            // positions, not offset by ox/oy.
            if (hintstage == 0 && inRect(60, 160, 10, 10, xx, yy))
            {
                x = 300;
                y = 100;
                sec = 6;
                ++hintstage;
                return "Sometimes you can press (A) and interact with an object or plant.";
            }
            else if (hintstage == 1 && inRect(100, 0, 30, 40, xx, yy))
            {
                x = 200;
                y = 100;
                sec = 6;
                ++hintstage;
                return "You can interact with strange things sometimes...";
            }
            else if (hintstage == 2 && yy < 0)
            {
                x = 200;
                y = 100;
                sec = 9;
                hintstage++;
                return "There are 4 blossoms reachable from here...";
            }
            else if (hintstage == 3 && inRect(170, 90, 10, 10, xx, yy))
            {
                // Reaching this area moves from stage 3 to stage 4 without showing a message,
                // which switches getTip to the blossom hint.
                ++hintstage;
            }
            return "";
        }

        /// <summary>
        /// Advances the animations each frame; every object is posed by a yaw rotation followed by
        /// a translation to its position.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (Object x in artobjects)
            {
                // Art objects that are not animating are skipped and keep their last pose.
                if (x.animate)
                {
                    x.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(x.angle, 0f, 0f) * Matrix.CreateTranslation(x.position));
                }
            }
            window.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(window.angle, 0f, 0f) * Matrix.CreateTranslation(window.position));
            // Once the lantern's pulled animation ends it goes back to idle, which lets
            // tryInteract accept another pull because the idle action is 0.
            if (lantern.animDone())
            {
                lantern.startIdle();
            }
            lantern.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(lantern.angle, 0f, 0f) * Matrix.CreateTranslation(lantern.position));
            pushdoor.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(pushdoor.angle, 0f, 0f) * Matrix.CreateTranslation(pushdoor.position));
        }

        /// <summary>
        /// Draws the vines every time, and everything else only when the player stands in one of
        /// the listed areas or at negative z. Each object is drawn if it is near the player or lies
        /// within offAngle (2 rad) of the facing direction.
        /// </summary>
        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            float offAngle = 2;
            drawSomeObject(ref mapvines, ref gameTime);
            // These areas use absolute coordinates, not the ox, oy offset.
            if (inRect(100, 0, 40, 40, position.X, position.Z) || position.Z < 0 || inRect(80, 0, 30, 20, position.X, position.Z)
                || inRect(180, 0, 20, 20, position.X, position.Z) || inRect(30, 0, 20, 20, position.X, position.Z) || inRect(240, 0, 20, 20, position.X, position.Z))
            {
                // The loop starts at 1 because index 0 is drawn below as a billboard model.
                for (int ii = 1; ii < alwaysobjects.Length; ++ii)
                {
                    drawSomeObject(ref alwaysobjects[ii], ref gameTime);
                }
                if (!drawShadowMap)
                {
                    drawBillboardModel(ref alwaysobjects[0].model, ref gameTime);
                }
                float distance;
                for (int ii = 0; ii < objects.Length; ++ii)
                {
                    distance = distanceIgnoreY(ref position, ref objects[ii].position);
                    // Placed objects use a 50-unit near range, while the other groups use 10.
                    if (distance < 50 || angleDiff(ref position, ref objects[ii].position, face) < offAngle)
                    {
                        drawSomeObject(ref objects[ii], ref gameTime);
                    }
                }
                for (int ii = 0; ii < artobjects.Length; ++ii)
                {
                    distance = distanceIgnoreY(ref position, ref artobjects[ii].position);
                    if (angleDiff(ref position, ref artobjects[ii].position, face) < offAngle || distance < 10)
                    {
                        // During the shadow pass, art objects with ids 307, 308 and 309 are left
                        // out, so they cast no shadow.
                        if (!drawShadowMap || (artobjects[ii].id != 307 && artobjects[ii].id != 308 && artobjects[ii].id != 309))
                        {
                            drawSomeObject(ref artobjects[ii], ref gameTime);
                        }
                    }
                }
                for (int ii = 0; ii < external.Length; ++ii)
                {
                    if (distanceIgnoreY(ref position, ref external[ii].position) < 10 || angleDiff(ref position, ref external[ii].position, face) < offAngle)
                    {
                        drawSomeObject(ref external[ii], ref gameTime);
                    }
                }
                if (distanceIgnoreY(ref position, ref window.position) < 10 || angleDiff(ref position, ref window.position, face) < offAngle)
                {
                    // The window is left out of the shadow pass, so it casts no shadow.
                    if (!drawShadowMap)
                    {
                        drawSomeObject(ref window, ref gameTime);
                    }
                }
                if (distanceIgnoreY(ref position, ref lantern.position) < 10 || angleDiff(ref position, ref lantern.position, face) < offAngle)
                {
                    drawSomeObject(ref lantern, ref gameTime);
                }
                if (distanceIgnoreY(ref position, ref pushdoor.position) < 10 || angleDiff(ref position, ref pushdoor.position, face) < offAngle)
                {
                    drawSomeObject(ref pushdoor, ref gameTime);
                }
            }
        }
    }
}
