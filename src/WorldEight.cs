/*
 * Builds and runs one labyrinth level positioned by the offsets ox and oy. LoadContent sets the
 * lighting, the collision shapes for each height band, the scenery, the collidable objects and a
 * set of statues, and linkLevel then picks the arches and the checkpoint out of the level's shared
 * objects. The movement code asks heightmap for floor height, including a spiral ramp around local
 * point (30, 20), and asks mapCollision or camCollision for push-back vectors. Play runs through
 * the statues: tryInteract advances an idle statue and stores its index in spawnai, the next
 * updateAI spawns an enemy at an unused arch tagged with that index, and when that enemy dies its
 * statue is broken and the checkpoint's alive flag is set. hintstage orders the messages from
 * getText, and the checkpoint methods save and restore it together with spawnai and the statue
 * actions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Labyrinth
{
    /// <summary>
    /// LoadContent must run before the other overrides because they all read the arrays it builds.
    /// linkLevel must run before updateAI spawns an enemy, because that is where arches is filled.
    /// </summary>
    class WorldEight:World
    {
        /// <summary>
        /// Collidable objects grouped by floor: group 0 stands at height 5, group 1 at 15 and group
        /// 2 at 20 to 22. The collision methods choose a group from the exact y (5, 15, or 20 and
        /// above).
        /// </summary>
        private Object[][] objects;
        /// <summary>
        /// Scenery that none of the collision methods test. Entries 0, 69 and 70 are whole-level
        /// meshes drawn whenever the level is drawn at all, and entries 1 to 68 are culled by
        /// distance and view angle in Draw.
        /// </summary>
        private Object[] artobjects;
        /// <summary>
        /// Collision shapes in five height bands of 5 units each. The player looks up a band with y
        /// / 5 and the camera with (y - 2) / 5.
        /// </summary>
        private CollisionObject[][] blocks;
        /// <summary>
        /// Loaded the same way as the collidable objects, but it is only drawn; no collision method
        /// here tests it.
        /// </summary>
        private Object tree;
        /// <summary>
        /// Three statues on difficulty 0 and four otherwise. As the code uses action: 0 means the
        /// statue can be interacted with, 1 makes getText advance the hints, and 2 means its enemy
        /// has died, after which mapCollision ignores it.
        /// </summary>
        private Object[] statues;
        /// <summary>
        /// Up to four objects with id 805, filled by linkLevel. Each one spawns at most one enemy,
        /// because updateAI clears alive on the arch it uses.
        /// </summary>
        private Object[] arches;
        /// <summary>
        /// Last tile object with id 1101 found by linkLevel. It stays null if there is none, which
        /// updateAI checks before setting alive.
        /// </summary>
        private Object checkpoint;
        /// <summary>
        /// Three cylinders sharing the centre (ox + 30, oy + 20), with radii 10, 15 and 25.
        /// heightmap and the collision methods combine them to bound the ring-shaped ramp around
        /// that centre.
        /// </summary>
        private CollisionObject bigcyl, medcyl, smallcyl;
        /// <summary>
        /// -1 when no spawn is pending, otherwise the index of the statue whose enemy the next
        /// updateAI call must create.
        /// </summary>
        private int spawnai;
        /// <summary>
        /// Copies taken by SaveCheckpoint and put back by LoadCheckpoint. statueAction4 is only
        /// written and read when difficultly is 1.
        /// </summary>
        private int savedspawn;
        private int statueAction1, statueAction2, statueAction3, statueAction4;

        /// <summary>
        /// Passes every argument to World. No level state exists until LoadContent runs.
        /// </summary>
        public WorldEight(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm)
            : base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
        }

        /// <summary>
        /// Builds the whole level in a fixed order: lighting, collision bands, cylinders, scenery,
        /// collidable objects, the tree, then statues. Difficulty changes two object positions and
        /// the number of statues.
        /// </summary>
        public override void LoadContent()
        {
            hintstage = 0;
            // Every rectangle, cylinder, object position and heightmap ramp below is relative to
            // ox and oy, so changing these two values moves the level as a unit. The exceptions
            // are the absolute coordinate tests in getText and Draw.
            ox = 40;
            oy = -70;
            spawnai = -1;
            windDir = new Vector3(1, 0, 0);
            windStr = .1f;
            windSpeed = .2f;
            suncolor = new Vector3(.6f, .6f, .6f);
            ambient = new Vector3(.75f, .8f, .9f);
            diffuse = new Vector3(.55f, .58f, .6f);
            bbambient = new Vector3(.25f, .3f, .3f);
            // The raw vector (-.3, -1, .3) has length about 1.09, so Normalize brings it to unit
            // length before lighting uses it.
            sundir = new Vector3(-.3f, -1, .3f);
            sundir.Normalize();

            // Band index is (int)(y / 5). For example, a player at y = 5 is tested against
            // blocks[1] and one at y = 15 against blocks[3]. Rectangles take a corner, a width and
            // a depth in local units. A few bands also repeat the radius-5 cylinder at the ramp
            // centre.
            blocks = new CollisionObject[5][];
            blocks[0] = new CollisionObject[14];
            for (int j = 0; j < blocks[0].Length; j++)
                blocks[0][j] = new CollisionObject();
            blocks[0][0].makeRect(ox + 80, oy + 30, 14, 40, true);
            blocks[0][1].makeRect(ox + 90, oy + 30, 50, 10, true);
            blocks[0][2].makeRect(ox + 100, oy + 45, 10, 25, true);
            blocks[0][3].makeRect(ox + 120, oy + 45, 30, 5, true);
            blocks[0][4].makeRect(ox + 130, oy + 50, 10, 20, true);
            blocks[0][5].makeRect(ox + 145, oy + 20, 10, 20, true);
            blocks[0][6].makeRect(ox + 100, oy, 50, 20, true);
            blocks[0][7].makeRect(ox + 80, oy, 20, 10, true);
            blocks[0][8].makeRect(ox + 20, oy, 10, 10, true);
            blocks[0][9].makeRect(ox + 35, oy + 3, 40, 7, true);
            blocks[0][10].makeRect(ox + 70, oy + 10, 10, 2, true);
            blocks[0][11].makeRect(ox + 30, oy + 30, 50, 10, true);
            blocks[0][12].makeRect(ox + 100, oy + 60, 20, 10, true);
            blocks[0][13].makeRect(ox + 100, oy + 45, 30, 4, true);
            blocks[1] = new CollisionObject[20];
            for (int j = 0; j < blocks[1].Length; j++)
                blocks[1][j] = new CollisionObject();
            blocks[1][0].makeRect(ox + 20, oy - 10, 10, 20, true);
            blocks[1][1].makeRect(ox + 30, oy + 3, 5, 7);
            blocks[1][2].makeRect(ox + 20, oy, 10, 10);
            blocks[1][3].makeRect(ox + 30, oy + 10, 40, 10);
            blocks[1][4].makeRect(ox + 70, oy + 12, 10, 8);
            blocks[1][5].makeRect(ox + 80, oy, 10, 12, true);
            blocks[1][6].makeRect(ox + 72, oy, 6, 10, true);
            blocks[1][7].makeRect(ox + 30, oy - 10, 50, 10, true);
            blocks[1][8].makeRect(ox + 69, oy, 2, 2, true);
            blocks[1][9].makeCylinder(ox + 30, oy + 20, 5);
            blocks[1][10].makeRect(ox + 30, oy + 20, 50, 10);
            blocks[1][11].makeRect(ox + 25, oy + 40, 25, 1, true);
            blocks[1][12].makeRect(ox + 52.5f, oy + 40, 5, 1, true);
            blocks[1][13].makeRect(ox + 60, oy + 40, 25, 2, true);
            blocks[1][14].makeRect(ox + 70, oy + 30, 8, 6, true);
            blocks[1][15].makeRect(ox + 40, oy + 41, 8, 10, true);
            blocks[1][16].makeRect(ox + 62, oy + 41, 10, 10, true);
            blocks[1][17].makeRect(ox + 45, oy + 50, 20, 10, true);
            blocks[1][18].makeRect(ox + 100, oy + 40, 25, 10, true);
            blocks[1][19].makeRect(ox + 100, oy + 60, 25, 10, true);
            blocks[2] = new CollisionObject[10];
            for (int j = 0; j < blocks[2].Length; j++)
                blocks[2][j] = new CollisionObject();
            blocks[2][0].makeCylinder(ox + 30, oy + 20, 5);
            blocks[2][1].makeRect(ox + 70, oy + 2, 8, 8, true);
            blocks[2][2].makeRect(ox + 70, oy - 10, 10, 10, true);
            blocks[2][3].makeRect(ox + 80, oy, 10, 12, true);
            blocks[2][4].makeRect(ox + 70, oy + 20, 10, 10);
            blocks[2][5].makeRect(ox + 70, oy + 34, 8, 2, true);
            blocks[2][6].makeRect(ox + 90, oy + 40, 20, 10, true);
            blocks[2][7].makeRect(ox + 90, oy + 60, 20, 10, true);
            blocks[2][8].makeRect(ox + 80, oy + 30, 10, 10, true);
            blocks[2][9].makeRect(ox + 70, oy + 40, 10, 5, true);
            blocks[3] = new CollisionObject[15];
            for (int j = 0; j < blocks[3].Length; j++)
                blocks[3][j] = new CollisionObject();
            blocks[3][0].makeRect(ox + 30, oy - 10, 50, 10, true);
            blocks[3][1].makeRect(ox + 30, oy + 10, 50, 10);
            blocks[3][2].makeRect(ox + 70, oy + 2, 8, 8, true);
            blocks[3][3].makeCylinder(ox + 30, oy + 20, 5);
            blocks[3][4].makeRect(ox + 30, oy + 20, 50, 10);
            blocks[3][5].makeRect(ox + 70, oy + 34, 10, 6, true);
            blocks[3][6].makeRect(ox + 30, oy + 40, 50, 10, true);
            blocks[3][7].makeRect(ox + 18, oy + 25, 12, 6);
            blocks[3][8].makeRect(ox + 23, oy + 33, 7, 7);
            blocks[3][9].makeRect(ox + 10, oy + 30, 8, 7, true);
            blocks[3][10].makeRect(ox + 13, oy + 40, 12, 4, true);
            blocks[3][11].makeRect(ox + 13, oy + 40, 1, 14, true);
            blocks[3][12].makeRect(ox + 7, oy + 37, 3, 23, true);
            blocks[3][13].makeRect(ox + 80, oy + 40, 20, 10, true);
            blocks[3][14].makeRect(ox + 80, oy + 60, 20, 10, true);
            blocks[4] = new CollisionObject[10];
            for (int j = 0; j < blocks[4].Length; j++)
                blocks[4][j] = new CollisionObject();
            blocks[4][0].makeRect(ox + 13, oy + 41, 1, 14);
            blocks[4][1].makeRect(ox, oy + 40, 10, 20);
            blocks[4][2].makeRect(ox + 10, oy + 58, 10, 10);
            blocks[4][3].makeRect(ox + 17, oy + 48, 3, 18);
            blocks[4][4].makeRect(ox + 14, oy + 41, 36, 4);
            blocks[4][5].makeRect(ox + 19, oy + 65, 31, 10);
            blocks[4][6].makeRect(ox + 50, oy + 40, 20, 10);
            blocks[4][7].makeRect(ox + 50, oy + 60, 20, 10);
            blocks[4][8].makeRect(ox + 70, oy + 40, 10, 10, true);
            blocks[4][9].makeRect(ox + 70, oy + 60, 10, 10, true);
            // All three cylinders share the ramp centre. smallcyl (radius 10) and bigcyl (radius
            // 25) bound the spiral ramp in heightmap. medcyl (radius 15) is the inner wall that
            // mapCollision uses while the player is on the ramp.
            bigcyl = new CollisionObject();
            medcyl = new CollisionObject();
            smallcyl = new CollisionObject();
            smallcyl.makeCylinder(ox + 30, oy + 20, 10);
            medcyl.makeCylinder(ox + 30, oy + 20, 15);
            bigcyl.makeCylinder(ox + 30, oy + 20, 25);

            // Entry 0 is the main level mesh with its own bump map. Entries 69 and 70 are two more
            // whole-level meshes placed at the same origin. Entries 1 to 68 are id-based pieces
            // positioned one by one.
            artobjects = new Object[71];
            artobjects[0] = new Object(new Vector3(ox, 0, oy), 0, -1);
            artobjects[0].model = content.Load<Model>("models/objects/800/world_eight");
            artobjects[0].bumpmap = content.Load<Texture2D>("models/objects/800/cliffsbump");
            // Single 801 and 802 pieces at height 25, above the floors that the collision groups
            // cover.
            artobjects[1] = new Object(new Vector3(ox + 76, 25, oy + 8), 0, 801);
            artobjects[2] = new Object(new Vector3(ox + 72, 25, oy + 8), 0, 801);
            artobjects[3] = new Object(new Vector3(ox + 76, 25, oy + 4), 0, 801);
            artobjects[4] = new Object(new Vector3(ox + 72, 25, oy + 4), 0, 801);
            artobjects[5] = new Object(new Vector3(ox + 76, 25, oy + 37), 0, 801);
            artobjects[6] = new Object(new Vector3(ox + 34, 25, oy + 9), 0, 802);
            artobjects[7] = new Object(new Vector3(ox + 42, 25, oy + 8), 0, 802);
            artobjects[8] = new Object(new Vector3(ox + 50, 25, oy + 9), 0, 802);
            artobjects[9] = new Object(new Vector3(ox + 58, 25, oy + 8), 0, 802);
            artobjects[10] = new Object(new Vector3(ox + 66, 25, oy + 9), 0, 802);
            artobjects[11] = new Object(new Vector3(ox + 34, 25, oy + 33), 0, 802);
            artobjects[12] = new Object(new Vector3(ox + 42, 25, oy + 32), 0, 802);
            artobjects[13] = new Object(new Vector3(ox + 50, 25, oy + 33), 0, 802);
            artobjects[14] = new Object(new Vector3(ox + 58, 25, oy + 32), 0, 802);
            artobjects[15] = new Object(new Vector3(ox + 66, 25, oy + 33), 0, 802);
            // A wall of 24 pieces of id 806 along local z = 0: eight columns 5 units apart from x
            // 32.5 to 67.5, repeated at heights 5, 15 and 25, all rotated by three quarter turns.
            artobjects[16] = new Object(new Vector3(ox + 32.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[17] = new Object(new Vector3(ox + 37.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[18] = new Object(new Vector3(ox + 42.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[19] = new Object(new Vector3(ox + 47.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[20] = new Object(new Vector3(ox + 52.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[21] = new Object(new Vector3(ox + 57.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[22] = new Object(new Vector3(ox + 62.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[23] = new Object(new Vector3(ox + 67.5f, 5, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[24] = new Object(new Vector3(ox + 32.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[25] = new Object(new Vector3(ox + 37.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[26] = new Object(new Vector3(ox + 42.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[27] = new Object(new Vector3(ox + 47.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[28] = new Object(new Vector3(ox + 52.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[29] = new Object(new Vector3(ox + 57.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[30] = new Object(new Vector3(ox + 62.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[31] = new Object(new Vector3(ox + 67.5f, 15, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[32] = new Object(new Vector3(ox + 32.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[33] = new Object(new Vector3(ox + 37.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[34] = new Object(new Vector3(ox + 42.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[35] = new Object(new Vector3(ox + 47.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[36] = new Object(new Vector3(ox + 52.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[37] = new Object(new Vector3(ox + 57.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[38] = new Object(new Vector3(ox + 62.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            artobjects[39] = new Object(new Vector3(ox + 67.5f, 25, oy), MathHelper.PiOver2 * 3, 806);
            // The facing wall along local z = 40, rotated by a quarter turn. Its height-5 row has
            // nine pieces and uses a single piece at x 55 where the upper rows have pieces at 52.5
            // and 57.5. The two upper rows have ten pieces each, reaching x 77.5.
            artobjects[40] = new Object(new Vector3(ox + 32.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[41] = new Object(new Vector3(ox + 37.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[42] = new Object(new Vector3(ox + 42.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[43] = new Object(new Vector3(ox + 47.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[44] = new Object(new Vector3(ox + 55, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[45] = new Object(new Vector3(ox + 62.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[46] = new Object(new Vector3(ox + 67.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[47] = new Object(new Vector3(ox + 72.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[48] = new Object(new Vector3(ox + 77.5f, 5, oy + 40), MathHelper.PiOver2, 806);
            artobjects[49] = new Object(new Vector3(ox + 32.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[50] = new Object(new Vector3(ox + 37.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[51] = new Object(new Vector3(ox + 42.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[52] = new Object(new Vector3(ox + 47.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[53] = new Object(new Vector3(ox + 52.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[54] = new Object(new Vector3(ox + 57.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[55] = new Object(new Vector3(ox + 62.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[56] = new Object(new Vector3(ox + 67.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[57] = new Object(new Vector3(ox + 72.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[58] = new Object(new Vector3(ox + 77.5f, 15, oy + 40), MathHelper.PiOver2, 806);
            artobjects[59] = new Object(new Vector3(ox + 32.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[60] = new Object(new Vector3(ox + 37.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[61] = new Object(new Vector3(ox + 42.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[62] = new Object(new Vector3(ox + 47.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[63] = new Object(new Vector3(ox + 52.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[64] = new Object(new Vector3(ox + 57.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[65] = new Object(new Vector3(ox + 62.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[66] = new Object(new Vector3(ox + 67.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[67] = new Object(new Vector3(ox + 72.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[68] = new Object(new Vector3(ox + 77.5f, 25, oy + 40), MathHelper.PiOver2, 806);
            artobjects[69] = new Object(new Vector3(ox, 0, oy), 0, -1);
            artobjects[69].model = content.Load<Model>("models/objects/800/world_bricks");
            artobjects[69].bumpmap = content.Load<Texture2D>("models/objects/800/brickbump");
            artobjects[70] = new Object(new Vector3(ox, 0, oy), 0, -1);
            artobjects[70].model = content.Load<Model>("models/objects/800/world_pillar");
            artobjects[70].bumpmap = content.Load<Texture2D>("models/objects/800/smallpillarbump");
            // Starts at 1, so the main mesh at index 0, which already has its model set, never
            // goes through ol.loadObject. Entries 69 and 70 do.
            for (int j = 1; j < artobjects.Length; j++)
                ol.loadObject(false, ref artobjects[j]);

            // Group sizes are 29, 18 and 9. The y values match the floor heights that mapCollision
            // and camCollision map to indices 0, 1 and 2.
            objects = new Object[3][];
            objects[0] = new Object[29];
            objects[0][0] = new Object(new Vector3(ox + 37, 5, oy + 8), 0, 801);
            objects[0][1] = new Object(new Vector3(ox + 47, 5, oy + 8), 0, 801);
            objects[0][2] = new Object(new Vector3(ox + 57, 5, oy + 8), 0, 801);
            objects[0][3] = new Object(new Vector3(ox + 67, 5, oy + 8), 0, 801);
            // Only objects 4 and 5 depend on difficulty. Difficulty 0 places them near local z 39,
            // and other difficulties place them near z 32 and 33.
            if (difficultly == 0)
            {
                objects[0][4] = new Object(new Vector3(ox + 59, 5, oy + 39), 0, 801);
                objects[0][5] = new Object(new Vector3(ox + 51.25f, 5, oy + 39), 0, 801);
            }
            else
            {
                objects[0][4] = new Object(new Vector3(ox + 56, 5, oy + 32), 0, 801);
                objects[0][5] = new Object(new Vector3(ox + 51.25f, 5, oy + 33), 0, 801);
            }
            objects[0][6] = new Object(new Vector3(ox + 34, 5, oy + 34), 0, 802);
            objects[0][7] = new Object(new Vector3(ox + 35, 5, oy + 37), 0, 802);
            objects[0][8] = new Object(new Vector3(ox + 38, 5, oy + 31), 0, 802);
            objects[0][9] = new Object(new Vector3(ox + 40, 5, oy + 37), 0, 802);
            objects[0][10] = new Object(new Vector3(ox + 40, 5, oy + 39), 0, 802);
            objects[0][11] = new Object(new Vector3(ox + 42, 5, oy + 33), 0, 802);
            objects[0][12] = new Object(new Vector3(ox + 44, 5, oy + 37), 0, 802);
            objects[0][13] = new Object(new Vector3(ox + 46, 5, oy + 37), 0, 802);
            objects[0][14] = new Object(new Vector3(ox + 48, 5, oy + 31), 0, 802);
            objects[0][15] = new Object(new Vector3(ox + 48, 5, oy + 33), 0, 802);
            objects[0][16] = new Object(new Vector3(ox + 48, 5, oy + 37), 0, 802);
            objects[0][17] = new Object(new Vector3(ox + 48, 5, oy + 39), 0, 802);
            objects[0][18] = new Object(new Vector3(ox + 52, 5, oy + 31), 0, 802);
            objects[0][19] = new Object(new Vector3(ox + 54, 5, oy + 38), 0, 802);
            objects[0][20] = new Object(new Vector3(ox + 56, 5, oy + 36), 0, 802);
            objects[0][21] = new Object(new Vector3(ox + 56, 5, oy + 38), 0, 802);
            objects[0][22] = new Object(new Vector3(ox + 58, 5, oy + 36), 0, 802);
            objects[0][23] = new Object(new Vector3(ox + 59, 5, oy + 31), 0, 802);
            objects[0][24] = new Object(new Vector3(ox + 61, 5, oy + 32), 0, 802);
            objects[0][25] = new Object(new Vector3(ox + 63, 5, oy + 38), 0, 802);
            objects[0][26] = new Object(new Vector3(ox + 66, 5, oy + 38), 0, 802);
            objects[0][27] = new Object(new Vector3(ox + 67, 5, oy + 32), 0, 802);
            objects[0][28] = new Object(new Vector3(ox + 69, 5, oy + 35), 0, 802);
            objects[1] = new Object[18];
            objects[1][0] = new Object(new Vector3(ox + 46.25f, 15, oy + 32), 0, 801);
            objects[1][1] = new Object(new Vector3(ox + 46.25f, 15, oy + 38), 0, 801);
            objects[1][2] = new Object(new Vector3(ox + 63, 15, oy + 9), 0, 802);
            objects[1][3] = new Object(new Vector3(ox + 59, 15, oy + 3), 0, 802);
            objects[1][4] = new Object(new Vector3(ox + 55, 15, oy + 8), 0, 802);
            objects[1][5] = new Object(new Vector3(ox + 51, 15, oy + 4), 0, 802);
            objects[1][6] = new Object(new Vector3(ox + 47, 15, oy + 9), 0, 802);
            objects[1][7] = new Object(new Vector3(ox + 43, 15, oy + 3), 0, 802);
            objects[1][8] = new Object(new Vector3(ox + 39, 15, oy + 8), 0, 802);
            objects[1][9] = new Object(new Vector3(ox + 35, 15, oy + 4), 0, 802);
            objects[1][10] = new Object(new Vector3(ox + 31, 15, oy + 9), 0, 802);
            objects[1][11] = new Object(new Vector3(ox + 65, 15, oy + 32), 0, 802);
            objects[1][12] = new Object(new Vector3(ox + 65, 15, oy + 38), 0, 802);
            objects[1][13] = new Object(new Vector3(ox + 58, 15, oy + 32), 0, 802);
            objects[1][14] = new Object(new Vector3(ox + 58, 15, oy + 38), 0, 802);
            objects[1][15] = new Object(new Vector3(ox + 52, 15, oy + 32), 0, 802);
            objects[1][16] = new Object(new Vector3(ox + 52, 15, oy + 38), 0, 802);
            objects[1][17] = new Object(new Vector3(ox + 31, 15, oy + 38), 0, 802);
            objects[2] = new Object[9];
            objects[2][0] = new Object(new Vector3(ox + 57, 22, oy + 52), 0, 801);
            objects[2][1] = new Object(new Vector3(ox + 57, 22, oy + 58), 0, 801);
            objects[2][2] = new Object(new Vector3(ox + 62.5f, 22, oy + 52), 0, 801);
            objects[2][3] = new Object(new Vector3(ox + 62.5f, 22, oy + 58), 0, 801);
            objects[2][4] = new Object(new Vector3(ox + 23, 20, oy + 62), 0, 803);
            objects[2][5] = new Object(new Vector3(ox + 30, 20, oy + 49), 0, 803);
            objects[2][6] = new Object(new Vector3(ox + 38, 20, oy + 51), 0, 803);
            objects[2][7] = new Object(new Vector3(ox + 46.5f, 20, oy + 48), 0, 803);
            objects[2][8] = new Object(new Vector3(ox + 44, 20, oy + 63), 0, 803);

            // Every collidable object goes through ol.loadObject with true, where the scenery loop
            // passed false.
            for (int j = 0; j < objects.Length; j++)
            {
                for (int k = 0; k < objects[j].Length; k++)
                {
                    ol.loadObject(true, ref objects[j][k]);
                }
            }

            tree = new Object(new Vector3(ox + 25, 0, oy + 20), 0, 106);
            ol.loadObject(true, ref tree);

            // The array length sets how many statues every other loop visits. On difficulty 0
            // statue 1 stands at (47, 5, 35). Otherwise it stands at (59, 5, 40), and a fourth
            // statue on the height-15 floor is loaded here because it only exists in this branch.
            if (difficultly == 0)
            {
                statues = new Object[3];
                statues[1] = new Object(new Vector3(ox + 47, 5, oy + 35), MathHelper.Pi, 804);
            }
            else
            {
                statues = new Object[4];
                statues[1] = new Object(new Vector3(ox + 59, 5, oy + 40), MathHelper.PiOver2 * 3, 804);
                statues[3] = new Object(new Vector3(ox + 46, 15, oy + 35), 0, 804);
                ol.loadObject(true, ref statues[3]);
            }
            // Statues 0 and 2 have the same place on every difficulty. Statue 2 sits at 22.2, on
            // the flat top of the bridge that heightmap puts at 22.
            statues[0] = new Object(new Vector3(ox + 70, 5, oy + 6), MathHelper.PiOver2, 804);
            statues[2] = new Object(new Vector3(ox + 57, 22.2f, oy + 55), MathHelper.Pi, 804);
            ol.loadObject(true, ref statues[0]);
            ol.loadObject(true, ref statues[1]);
            ol.loadObject(true, ref statues[2]);
        }

        /// <summary>
        /// Stores the hint stage in the inherited savedtexttrack, keeps the pending spawn, and
        /// records each statue's current action. The fourth statue is included only when
        /// difficultly is 1.
        /// </summary>
        public override void SaveCheckpoint()
        {
            savedtexttrack = hintstage;
            savedspawn = spawnai;
            statueAction1 = statues[0].action;
            statueAction2 = statues[1].action;
            statueAction3 = statues[2].action;
            if (difficultly == 1)
                statueAction4 = statues[3].action;
        }

        /// <summary>
        /// Restores each statue by starting its saved action again with false, rather than by
        /// assigning the action field. That lets the statue's own animation state follow the
        /// restored action.
        /// </summary>
        public override void LoadCheckpoint()
        {
            hintstage = savedtexttrack;
            spawnai = savedspawn;
            statues[0].startAction(statueAction1, false);
            statues[1].startAction(statueAction2, false);
            statues[2].startAction(statueAction3, false);
            if (difficultly == 1)
                statues[3].startAction(statueAction4, false);
        }

        /// <summary>
        /// Copies references out of the shared arrays, so later changes such as arches[index].alive
        /// = false act on the level's own objects.
        /// </summary>
        public override void linkLevel(ref Object[] tileobjects, ref Object[] norobjects)
        {
            arches = new Object[4];
            int index = 0;
            for (int j = 0; j < norobjects.Length; j++)
            {
                // Arches are stored in the order they appear in norobjects, and arches has room
                // for four.
                if (norobjects[j].id == 805)
                    arches[index++] = norobjects[j];
            }
            for (int j = 0; j < tileobjects.Length; j++)
            {
                // No break here, so if several tiles have id 1101 the last one becomes the
                // checkpoint.
                if (tileobjects[j].id == 1101)
                {
                    checkpoint = tileobjects[j];
                }
            }
        }

        /// <summary>
        /// Returns floor height at (x, z) for a body at height y, working in local X and Z. The
        /// first matching rectangle in the chain of ramps sets Y. Where none matches, y is rounded
        /// and truncated down to a multiple of 5. For example, y = 13.6 rounds to 14, 14 / 5 = 2.8
        /// truncates to 2, giving 10, while y = 14.6 rounds to 15 and gives 15. The spiral ramp
        /// test afterwards can override any of these results.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            float X = x - ox;
            float Z = z - oy;
            float Y = y;
            // inRect takes a corner, a width and a depth. Each ramp is linear. The first, used
            // only at y <= 5, falls from 5 at Z = 2 to 0 at Z = 10. The second falls from 10 at Z
            // = 1 to 5 at Z = 10. The third falls from 15 at X = 69 to 10 at X = 79. The two near
            // X 70 to 78 rise from 5 to 10 and fall from 10 to 15 across X. The stair at X 10 to
            // 13 climbs from 15 to 20 over Z 40 to 55.
            if (y <= 5 && inRect(30, 2, 5, 8, X, Z))
                Y = 5 * (10 - Z) / 8;
            else if (inRect(78, 1, 2, 9, X, Z))
                Y = 5 + (5 * (10 - Z) / 9);
            else if (inRect(69, 0, 10, 2, X, Z))
                Y = 10 + (5 * (79 - X) / 10);
            else if (inRect(70, 36, 8, 4, X, Z))
                Y = 5 + (5 * (X - 70) / 8);
            else if (inRect(70, 30, 8, 4, X, Z))
                Y = 10 + (5 * (78 - X) / 8);
            else if (inRect(10, 40, 3, 15, X, Z))
                Y = 15 + (5 * (Z - 40) / 15);
            else if (inRect(50, 50, 20, 10, X, Z))
            {
                // The bridge over X 50 to 70 rises from 20 to 22 over its first 5 units, stays at
                // 22, and falls back to 20 over its last 5 units; X = 52.5 gives 21. The next
                // slope runs from 20 at X = 82 to 0 at X = 121, so X = 101.5 gives 10. It applies
                // only above ground or past X = 100.
                if (X <= 55)
                    Y = 20 + (2 * (X - 50) / 5);
                else if (X >= 65)
                    Y = 20 + (2 * (70 - X) / 5);
                else
                    Y = 22;
            }
            else if (inRect(82, 49, 39, 12, X, Z) && (y > 0 || X > 100))
                Y = 20 - (20 * (X - 82) / 39);
            else
                Y = 5 * (int)(Math.Round(Y) / 5);
        
            // The spiral ramp: the point must register against bigcyl but not against smallcyl
            // when checkCollision is given the same start and end point. It must also be on the X
            // <= 30 half and between heights 5 and 15, with heights above 11 allowed only at Z <
            // 20.
            if (X <= 30 && y >= 5 && ((y <= 15 && Z < 20) || y <= 11) && bigcyl.checkCollision(x, z, x, z) != Vector2.Zero 
                && smallcyl.checkCollision(x, z, x, z) == Vector2.Zero)
            {
                // The angle is measured around the ramp centre and then turned by a quarter turn
                // and mirrored. At X = 30 with Z > 20, atan2 gives -pi/2 and dang becomes 0, so Y
                // is 5. Level with the centre on the low-X side, atan2 gives pi, dang wraps to
                // pi/2, and Y is 10.
                float dang = (float)Math.Atan2(20 - Z, X - 30);
                dang = -(dang + MathHelper.PiOver2);
                if (dang < 0)
                    dang += MathHelper.TwoPi;
                // Only the half turn from 0 to pi sets the height, running linearly from 5 to 15.
                // At X = 30 with Z < 20, dang wraps to pi and Y is 15. 3.14159f stands in for pi
                // in the division.
                if (dang >= 0 && dang <= MathHelper.Pi)
                    Y = 5 + (10 * (dang / 3.14159f));
            }

            return Y;
        }

        /// <summary>
        /// Returns a push-back vector, or Vector2.Zero when nothing is hit. Checks stop at the
        /// first hit, in this order: the height band's shapes, the floor's object group, the
        /// statues, then the ramp cylinders. Shape and statue results are normalized.
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 v = Vector2.Zero;
            Vector3 pos = new Vector3(x, y, z);
            float X = x - ox;
            float Z = z - oy;
            // Truncates, so y = 14.9 still uses blocks[2]. The array has five bands, so only y
            // below 25 has a band.
            int index = (int)(y / 5);
            for (int j = 0; j < blocks[index].Length && v == Vector2.Zero; j++)
            {
                v = blocks[index][j].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (v != Vector2.Zero)
                    v.Normalize();
            }
            // Objects are grouped by exact floor, so a y between floors such as 7 or 12 skips
            // objects entirely.
            if (y == 5)
                index = 0;
            else if (y == 15)
                index = 1;
            else if (y >= 20)
                index = 2;
            else
                index = -1;
            if (index != -1 && v == Vector2.Zero)
            {
                for (int j = 0; j < objects[index].Length && v == Vector2.Zero; j++)
                    v = objects[index][j].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // A statue blocks only while its action is not 2 and while it is within 3 units of the
            // player's height, so statue 3 on the upper floor does not block players below it.
            for (int j = 0; j < statues.Length && v == Vector2.Zero; j++)
                if (statues[j].action != 2 && Math.Abs(y - statues[j].position.Y) < 3)
                {
                    v = statues[j].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (v != Vector2.Zero)
                        v.Normalize();
                }
            if (v == Vector2.Zero)
            {
                // free.vector3a is shared scratch storage from Free and is overwritten here and in
                // updateAI. Distances are horizontal only.
                free.vector3a = new Vector3(30 + ox, 0, 20 + oy);
                float distance = distanceIgnoreY(ref pos, ref free.vector3a);
                // At ground level outside radius 10 on the low-X half, the negated bigcyl result
                // reverses its push, so the radius-25 edge acts as a wall from the inside.
                if (y == 0 && distance >= 10 && X < 30)
                {
                    v = bigcyl.checkCollisionCircle(x, z, rad, oldx, oldz);
                    v = -v;
                }
                else if (y >= 5 && ((y <= 15 && Z < 28) || y <= 10))
                {
                    // On the ramp band, medcyl blocks inside radius 15 and the reversed bigcyl
                    // blocks beyond 20. That leaves the ring from 15 to 20 free to walk.
                    if (X < 30)
                    {
                        if (distance <= 15)
                            v = medcyl.checkCollisionCircle(x, z, rad, oldx, oldz);
                        else if (distance >= 20)
                        {
                            v = bigcyl.checkCollisionCircle(x, z, rad, oldx, oldz);
                            v = -v;
                        }
                    }
                }
            }
            return v;
        }

        /// <summary>
        /// Same order of checks as mapCollision, for a camera point treated as a 0.1-radius circle.
        /// Only shapes and objects whose hitCamera is set count, and statues are not tested.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            Vector2 v = Vector2.Zero;
            Vector3 pos = new Vector3(x, y, z);
            float X = x - ox;
            float Z = z - oy;
            // The 2-unit shift and the clamp keep the index inside the five bands. For example, y
            // = 2.5 gives band 0, and y = 27 gives (int)5, which is clamped to 4.
            int index = (int)((y - 2) / 5);
            index = clamp(index, 0, 4);
            for (int j = 0; j < blocks[index].Length && v == Vector2.Zero; j++)
            {
                if (blocks[index][j].hitCamera)
                {
                    v = blocks[index][j].checkCollisionCircle(x, z, .1f, oldx, oldz);
                    if (v != Vector2.Zero)
                        v.Normalize();
                }
            }
            if (y == 5)
                index = 0;
            else if (y == 15)
                index = 1;
            else if (y >= 20)
                index = 2;
            else
                index = -1;
            if (index != -1 && v == Vector2.Zero)
            {
                for (int j = 0; j < objects[index].Length && v == Vector2.Zero; j++)
                    if (objects[index][j].hitCamera)
                        v = objects[index][j].checkCollisionCircle(x, z, .1f, oldx, oldz);
            }
            if (v == Vector2.Zero)
            {
                free.vector3a = new Vector3(30 + ox, 0, 20 + oy);
                float distance = distanceIgnoreY(ref pos, ref free.vector3a);
                // The camera's cylinder rules use height ranges rather than mapCollision's exact
                // floors. Below 7 the reversed bigcyl keeps it inside the ring. From 8 to under
                // 15, smallcyl's point test applies within radius 10, and the reversed bigcyl
                // applies beyond 20.
                if (y <= 7 && distance >= 10 && X < 30)
                {
                    v = bigcyl.checkCollisionCircle(x, z, .1f, oldx, oldz);
                    v = -v;
                }
                else if (y >= 8 && y < 15 && X < 30)
                {
                    if (distance <= 10)
                        v = smallcyl.checkCollision(x, z, oldx, oldz);
                    else if (distance >= 20)
                    {
                        v = bigcyl.checkCollisionCircle(x, z, .1f, oldx, oldz);
                        v = -v;
                    }
                }
            }
            return v;
        }
    
        /// <summary>
        /// Sets active on the 18 tiles in rows 12 to 17, columns 0 to 2 of the map grid.
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            map[12][0].active = true;
            map[13][0].active = true;
            map[14][0].active = true;
            map[12][1].active = true;
            map[13][1].active = true;
            map[14][1].active = true;
            map[12][2].active = true;
            map[13][2].active = true;
            map[14][2].active = true;
            map[15][0].active = true;
            map[16][0].active = true;
            map[17][0].active = true;
            map[15][1].active = true;
            map[16][1].active = true;
            map[17][1].active = true;
            map[15][2].active = true;
            map[16][2].active = true;
            map[17][2].active = true;
        }

        /// <summary>
        /// Sets the first three statues to idle and restarts the hints. spawnai and the arches are
        /// not reset here.
        /// </summary>
        public override void reload()
        {
            statues[0].startIdle();
            statues[1].startIdle();
            statues[2].startIdle();
            hintstage = 0;
        }

        /// <summary>
        /// True when the horizontal distance is under 3.5 and angleDiff from the facing angle is
        /// under 0.7.
        /// </summary>
        private bool canInteract(Vector3 upos, float face, Vector3 opos)
        {
            bool result = false;
            float dist = distanceIgnoreY(ref upos, ref opos);
            if (dist < 3.5)
            {
                float ang = angleDiff(ref upos, ref opos, face);
                if (ang < .7f)
                    result = true;
            }
            return result;
        }

        /// <summary>
        /// Activates at most one statue per call, the first in array order that is still at action
        /// 0 and in reach. Its index goes into spawnai, and the next updateAI consumes it.
        /// </summary>
        public override bool tryInteract(Vector3 position, float face)
        {
            bool found = false;
            for (int j = 0; j < statues.Length && !found; j++)
            {
                if (statues[j].action == 0 && canInteract(position, face, statues[j].position))
                {
                    found = true;
                    statues[j].advanceAction(false);
                    spawnai = j;
                }
            }
            return found;
        }

        /// <summary>
        /// Lists the tips shown for each hintstage value.
        /// </summary>
        public override string getTip()
        {
            string s = "";
            // hintstage is the story step advanced by getText. Tips exist for steps 2 to 4, and other
            // steps give an empty string.
            switch (hintstage)
            {
                case 2: s = "Find the statues in the architecture."; break;
                case 3:
                case 4: s = "The statues spawn an enemy to kill at one of the arches."; break;
            }
            return s;
        }

        /// <summary>
        /// These tests use absolute world X and Z, not coordinates offset by ox and oy like
        /// heightmap. Each message fires once because hintstage advances, and steps must happen in order.
        /// </summary>
        public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            // Truncates the position to whole units before the rectangle tests.
            int posX = (int)position.X, posZ = (int)position.Z;
            // The first two messages depend on where the player stands. The later three depend on
            // statues 0, 1 and 2 in turn showing action 1, so the order of those messages is fixed
            // by statue index, not by which statue the player activates first. Each message sets
            // x, y and sec for the caller.
            if (hintstage == 0 && inRect(10, 150, 20, 20, posX, posZ))
            {
                x = 300; y = 100; sec = 8;
                hintstage++;
                return "Do not run. Stand your ground and watch.";
            }
            if (hintstage == 1 && inRect(30, 100, 10, 10, posX, posZ))
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "The plant remains dormant and safe until a fruit is dropped on it.";
            }
            if (hintstage == 2 && statues[0].action == 1)
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "Go hunt. Kill who you summoned.";
            }
            if (hintstage == 3 && statues[1].action == 1)
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "Good... Continue...";
            }
            if (hintstage == 4 && statues[2].action == 1)
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "Yes... almost done.";
            }
            return "";
        }

        /// <summary>
        /// Each call does only one of two jobs. If a spawn is pending it creates the enemy, and
        /// otherwise it checks tagged enemies for deaths, so a death is handled on a later call
        /// than its spawn.
        /// </summary>
        public override void updateAI(ref AI[] ai, ref Vector3 lastspot)
        {
            int index;
            if (spawnai != -1)
            {
                // Draws from the four arch slots until one with alive set is found, then clears
                // alive so that arch is not used again.
                index = rand.Next(4);
                while (!arches[index].alive)
                {
                    index = rand.Next(4);
                }
                arches[index].alive = false;
                // Grows the caller's array by one, copying the references, and hands the new array
                // back through ref.
                AI[] ai2 = new AI[ai.Length + 1];
                for (int j = 0; j < ai.Length; j++)
                {
                    ai2[j] = ai[j];
                }
                // The enemy's start cell is the arch position divided by 10 and truncated; an arch
                // at X 85, Z 47 gives cell (8, 4). Only the second constructor argument, 0 or 3,
                // depends on difficulty.
                if (difficultly == 0)
                    ai2[ai.Length] = new AI(1, 0, new Vector2((int)(arches[index].position.X / 10), (int)(arches[index].position.Z / 10)));
                else
                    ai2[ai.Length] = new AI(1, 3, new Vector2((int)(arches[index].position.X / 10), (int)(arches[index].position.Z / 10)));
                ai2[ai.Length].aid = 2;
                // Reuses the model of the first enemy in the array, so at least one enemy must
                // already exist.
                ai2[ai.Length].loadAI(2, ref ai2[0].model, 0);
                // The statue index is stored as text so that the death check can int.Parse it back
                // to the statue.
                ai2[ai.Length].identifier = spawnai + "";
                ai2[ai.Length].startAction(2, true);
                ai = ai2;
                spawnai = -1;
            }
            else
            {
                // An enemy with an empty identifier is not tied to any statue and is skipped.
                foreach (AI aa in ai)
                {
                    if (aa.identifier != "" && !aa.alive)
                    {
                        free.inta = int.Parse(aa.identifier);
                        // The action 2 check makes each statue break only once, even though its
                        // dead enemy stays in the array and is seen on every call.
                        if (statues[free.inta].action != 2)
                        {
                            statues[free.inta].startAction(2, false);
                            // The sound plays at the point seven eighths of the way from the
                            // statue to lastspot. A statue at the origin and a lastspot at (80, 0,
                            // 0) give (70, 0, 0).
                            free.vector3a.X = (7 * lastspot.X + statues[free.inta].position.X) / 8;
                            free.vector3a.Y = (7 * lastspot.Y + statues[free.inta].position.Y) / 8;
                            free.vector3a.Z = (7 * lastspot.Z + statues[free.inta].position.Z) / 8;
                            soundmanager.playSoundEffect("breakvase", free.vector3a);
                            if (checkpoint != null)
                                checkpoint.alive = true;
                        }
                    }
                    else if (hintstage == 0 && aa.identifier != "")
                    {
                        // At hintstage 0 a tagged enemy that is still alive is marked dead. The
                        // next call then treats it as killed and breaks its statue.
                        aa.alive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only the statues are updated each frame; other objects keep their loaded state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            for (int j = 0; j < statues.Length; j++)
                statues[j].Update(gameTime);
        }

        /// <summary>
        /// Draws nothing unless the player's absolute position is at negative Z or inside one of
        /// two rectangles. When drawn, the whole-level meshes are drawn every time, and the other
        /// pieces only when near the player or within lim of the facing direction.
        /// </summary>
        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            // A wide angle limit is compared with angleDiff for every culled object below.
            float lim = 2;
            if (position.Z < 0 || inRect(120, 0, 30, 30, position.X, position.Z) || inRect(150, 0, 20, 20, position.X, position.Z))
            {
                drawSomeObject(ref artobjects[0], ref gameTime);
                // These are entries 70 and 69, the two extra whole-level meshes.
                drawSomeObject(ref artobjects[artobjects.Length - 1], ref gameTime);
                drawSomeObject(ref artobjects[artobjects.Length - 2], ref gameTime);
                // Scenery gets a 12-unit draw radius, wider than the 10 used for objects, statues
                // and the tree.
                for (int j = 1; j < artobjects.Length - 2; j++)
                    if (distanceIgnoreY(ref position, ref artobjects[j].position) < 12 || angleDiff(ref position, ref artobjects[j].position, face) < lim)
                        drawSomeObject(ref artobjects[j], ref gameTime);
                for (int j = 0; j < objects.Length; j++)
                    for (int k = 0; k < objects[j].Length; k++)
                    {
                        if (distanceIgnoreY(ref position, ref objects[j][k].position) < 10 || angleDiff(ref position, ref objects[j][k].position, face) < lim)
                            drawSomeObject(ref objects[j][k], ref gameTime);
                    }
                for (int j = 0; j < statues.Length; j++)
                {
                    if (distanceIgnoreY(ref position, ref statues[j].position) < 10 || angleDiff(ref position, ref statues[j].position, face) < lim)
                        drawSomeObject(ref statues[j], ref gameTime);
                }
                if (distanceIgnoreY(ref position, ref tree.position) < 10 || angleDiff(ref position, ref tree.position, face) < lim)
                    drawSomeObject(ref tree, ref gameTime);
                // The water covers a 10 by 10 area starting at local (20, 15).
                drawWater(ref gameTime, new Vector3(ox + 20, 0, oy + 15), new Vector2(10, 10), camPos);
            }
        }
    }
}
