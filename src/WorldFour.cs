/*
 * Builds and runs one multi-tier area on top of the World base class. LoadContent places the
 * terrain model, decorative objects on three height tiers, stairs, rectangle colliders and two
 * gate-and-plate pairs, all offset by ox and oy. heightmap turns a position into a floor height by
 * following ramp rectangles, or snaps to a tier elsewhere, and as a side effect sets oneasy and
 * onhard. Update reads those flags to sink a plate and open its gate. mapCollision and
 * camCollision choose which collider arrays to test from the y tier. The checkpoint, reload and
 * hint methods keep hintstage, gate actions and plate heights in step.
 */
using System;
using Microsoft.Xna.Framework;

namespace Labyrinth
{
    /// <summary>
    /// Fills in the World hooks for this area: content setup, floor height, collision, tile
    /// activation, hints, per-frame gate logic and drawing. Every array here is built in
    /// LoadContent, so no other method may run before it.
    /// </summary>
    class WorldFour : World
    {
        /// <summary>
        /// Ground-tier props. mapCollision tests them only when y is exactly 0, camCollision when
        /// its tier index is 0, and Draw visits every entry.
        /// </summary>
        Object[] objects;
        /// <summary>
        /// Props placed at y 10. mapCollision tests them only when the player's y is exactly 10.
        /// </summary>
        Object[] airobjects;
        /// <summary>
        /// Props mostly at y 20, some at 10 or 6. mapCollision tests all of them only when y is
        /// exactly 20, whatever each entry's own height.
        /// </summary>
        Object[] highobjects;
        /// <summary>
        /// Stair props grouped by tier: stairs[0] sits at y 0, stairs[1] at y 10 and stairs[2] at y
        /// 20. mapCollision indexes it with (int)(y / 10) only when y is a whole tier below 30.
        /// </summary>
        Object[][] stairs;
        /// <summary>
        /// Four rectangle sets indexed by (int)(y / 10). mapCollision reaches them through its else
        /// branch, which covers a y between tiers, a y of 30 or above, or a hit already found
        /// earlier in the call.
        /// </summary>
        CollisionObject[][] stairwalls;
        /// <summary>
        /// Tier colliders: blocks[0] for y 0, blocks[1] for y 10 and blocks[2] for y 20. Each one
        /// is tested without a distance prefilter, after the stairs of the same tier.
        /// </summary>
        CollisionObject[][] blocks;

        /// <summary>
        /// Terrain model placed at the origin offset. Draw renders it on every call, before any
        /// region test.
        /// </summary>
        Object world;
        /// <summary>
        /// The gate linked into the tile objects by linkLevel. Update opens it once easyplate
        /// bottoms out.
        /// </summary>
        Object easygate;
        /// <summary>
        /// Opened by Update once hardplate bottoms out. Checkpoints save and restore it only on
        /// difficultly 1, and Draw shows it only then.
        /// </summary>
        Object hardgate;
        Object easyplate;
        Object hardplate;
        /// <summary>
        /// True while the player stands on the easy plate. heightmap sets and clears it,
        /// mapCollision recomputes it from position, and Update reads it to sink the plate.
        /// </summary>
        bool oneasy;
        /// <summary>
        /// Set by heightmap's hard-plate branch and cleared by its final else branch. Update only
        /// looks at it when oneasy is false.
        /// </summary>
        bool onhard;

        /// <summary>
        /// Saved gate actions and plate heights written by SaveCheckpoint and read back by
        /// LoadCheckpoint. The hard pair is saved and restored only on difficultly 1.
        /// </summary>
        int egateaction;
        int hgateaction;
        float eplateheight;
        float hplateheight;
      
        /// <summary>
        /// Passes every dependency straight to World. All content and collision setup waits for
        /// LoadContent.
        /// </summary>
        public WorldFour(ref Microsoft.Xna.Framework.Content.ContentManager cont, ref Microsoft.Xna.Framework.GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm)
            : base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
        }
        public override void LoadContent()
        {
            // hintstage is the hint-progress counter read by getTip and getText. It starts at the first
            // hint stage.
            hintstage = 0;
            // Origin of the area. Every local coordinate below adds ox to x and oy to z. heightmap
            // and mapCollision subtract them again to get local rx and rz, while getText and Draw
            // test absolute world positions.
            ox = 30;
            oy = -90;
            // Wind settings on the base class, reset on every load: direction +x, strength .05 and
            // speed .5.
            windDir = new Vector3(1, 0, 0);
            windStr = .05f;
            windSpeed = .5f;
            // Clears both plate flags so Update sinks nothing until heightmap or mapCollision
            // reports the player on a plate.
            oneasy = onhard = false;
            // i is reused as a write cursor, first for blocks[1] and later for objects.
            int i = 0;

            // Colliders for the ground tier. Each makeRect call sets a rectangle built from the
            // ox, oy offsets, which checkCollisionCircle later tests against the player's circle.
            blocks = new CollisionObject[3][];
            blocks[0] = new CollisionObject[12];
            // Array slots start out null, so every slot needs an instance before makeRect can be
            // called on it.
            for (int c = 0; c < blocks[0].Length; c++)
            {
                blocks[0][c] = new CollisionObject();
            }

            blocks[0][0].makeRect(ox - 10, oy, 9, 60);
            blocks[0][1].makeRect(ox, oy - 10, 20, 11);
            blocks[0][2].makeRect(ox, oy + 61, 11, 11);
            blocks[0][3].makeRect(ox + 10, oy + 70, 10, 20);
            blocks[0][4].makeRect(ox + 30, oy + 80, 10, 10);
            blocks[0][5].makeRect(ox + 40, oy + 70, 10, 10);
            blocks[0][6].makeRect(ox + 50, oy + 59, 60, 31);
            blocks[0][7].makeRect(ox + 120, oy + 70, 20, 20);
            blocks[0][8].makeRect(ox + 120, oy + 60, 10, 10);
            blocks[0][9].makeRect(ox + 150, oy + 60, 30, 30);
            blocks[0][10].makeRect(ox + 190, oy + 50, 10, 40);
            blocks[0][11].makeRect(ox + 6, oy - 10, 20, 13);

            // Tier-1 colliders. They are filled through the i++ cursor, so the order of the calls
            // sets which slot each rectangle takes.
            blocks[1] = new CollisionObject[50];
            for (int c = 0; c < blocks[1].Length; c++)
            {
                blocks[1][c] = new CollisionObject();
            }
            blocks[1][i++].makeRect(ox, oy, 3, 51);
            blocks[1][i++].makeRect(ox, oy + 51, 7, 4);
            blocks[1][i++].makeRect(ox + 5, oy + 46, 50, 10);
            blocks[1][i++].makeRect(ox + 5, oy + 4, 6, 38);
            blocks[1][i++].makeRect(ox + 13, oy + 14, 10, 7);
            blocks[1][i++].makeRect(ox + 10, oy + 20, 3, 4);
            blocks[1][i++].makeRect(ox + 15, oy + 23, 10, 2);
            blocks[1][i++].makeRect(ox + 25, oy + 12, 9, 11);
            blocks[1][i++].makeRect(ox + 17, oy + 36, 27, 8);
            blocks[1][i++].makeRect(ox + 14, oy + 46, 5, 30);
            blocks[1][i++].makeRect(ox + 36, oy + 12, 8, 22);
            blocks[1][i++].makeRect(ox + 70, oy + 28, 4, 4);
            blocks[1][i++].makeRect(ox + 74, oy + 32, 10, 10);
            blocks[1][i++].makeRect(ox + 76, oy + 26, 10, 2);
            blocks[1][i++].makeRect(ox + 84, oy + 30, 2, 2);
            blocks[1][i++].makeRect(ox + 85, oy + 2, 10, 2);
            blocks[1][i++].makeRect(ox + 83, oy + 2, 2, 6);
            blocks[1][i++].makeRect(ox + 87, oy + 10, 10, 4);
            blocks[1][i++].makeRect(ox + 90, oy + 6, 10, 6);
            blocks[1][i++].makeRect(ox + 87, oy + 16, 10, 12);
            blocks[1][i++].makeRect(ox + 10, oy + 16, 10, 5);
            blocks[1][i++].makeRect(ox + 99, oy + 14, 12, 10);
            blocks[1][i++].makeRect(ox + 97, oy + 26, 10, 12);
            blocks[1][i++].makeRect(ox + 109, oy + 21, 6, 13);
            blocks[1][i++].makeRect(ox + 107, oy + 36, 4, 4);
            blocks[1][i++].makeRect(ox + 115, oy, 20, 4);
            blocks[1][i++].makeRect(ox + 110, oy + 4, 5, 2);
            blocks[1][i++].makeRect(ox + 119, oy + 106, 18, 7);
            blocks[1][i++].makeRect(ox + 115, oy + 6, 2, 10);
            blocks[1][i++].makeRect(ox + 115, oy + 16, 4, 5);
            blocks[1][i++].makeRect(ox + 121, oy + 15, 10, 6);
            blocks[1][i++].makeRect(ox + 125, oy + 121, 10, 8);
            blocks[1][i++].makeRect(ox + 115, oy + 31, 4, 2);
            blocks[1][i++].makeRect(ox + 119, oy + 33, 10, 11);
            blocks[1][i++].makeRect(ox + 131, oy + 31, 5, 20);
            blocks[1][i++].makeRect(ox + 129, oy + 49, 2, 2);
            blocks[1][i++].makeRect(ox + 13, oy + 6, 10, 6);
            blocks[1][i++].makeRect(ox + 80, oy + 56, 10, 3);
            blocks[1][i++].makeRect(ox + 80, oy + 50, 5, 4);
            blocks[1][i++].makeRect(ox + 86, oy + 6, 11, 8);
            blocks[1][i++].makeRect(ox + 7, oy + 41, 8, 3);
            blocks[1][i++].makeRect(ox + 52, oy + 40, 10, 10);
            blocks[1][i++].makeRect(ox + 46, oy + 14, 7, 30);
            blocks[1][i++].makeRect(ox + 100, oy + 40, 5, 10);
            blocks[1][i++].makeRect(ox + 99, oy + 36, 26, 8);
            blocks[1][i++].makeRect(ox + 119, oy + 6, 20, 7);
            blocks[1][i++].makeRect(ox + 127, oy + 20, 10, 9);
            blocks[1][i++].makeRect(ox + 133, oy + 29, 4, 4);
            blocks[1][i++].makeRect(ox + 110, oy + 46, 19, 4);

            // Tier-2 colliders. mapCollision uses them when the player's y is exactly 20 and no
            // stair was hit.
            blocks[2] = new CollisionObject[14];
            for (int c = 0; c < blocks[2].Length; c++)
            {
                blocks[2][c] = new CollisionObject();
            }

            blocks[2][0].makeRect(ox + 58, oy + 10, 20, 2);
            blocks[2][1].makeRect(ox + 78, oy + 12, 2, 2);
            blocks[2][2].makeRect(ox + 58, oy + 14, 15, 2);
            blocks[2][3].makeRect(ox + 58, oy + 10, 14, 2);
            blocks[2][4].makeRect(ox + 78, oy + 14, 2, 2);
            blocks[2][5].makeRect(ox + 80, oy + 24, 5, 20);
            blocks[2][6].makeRect(ox + 87, oy + 24, 4, 20);
            blocks[2][7].makeRect(ox + 103, oy + 16, 20, 2);
            blocks[2][8].makeRect(ox + 103, oy + 20, 22, 2);
            blocks[2][9].makeRect(ox + 127, oy + 48, 2, 4);
            blocks[2][10].makeRect(ox + 100, oy + 30, 25, 14);
            blocks[2][11].makeRect(ox + 100, oy + 20, 27, 8);
            blocks[2][12].makeRect(ox + 100, oy + 44, 5, 4);
            blocks[2][13].makeRect(ox + 127, oy + 28, 22, 20);

            // The terrain object sits at (ox, 0, oy) with angle 0. Its model and bump texture are
            // set directly below instead of through ol.loadObject.
            world = new Object(new Vector3(ox, 0, oy), 0, -1);
            world.model = content.Load<Microsoft.Xna.Framework.Graphics.Model>("models/objects/400/world_four");
            world.bumpmap = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("models/objects/700/gravelbump");

            // The cursor starts at 23 because slots 0 to 3 and the loop's slots 4 to 22 are
            // written by explicit index first.
            i = 23;
            objects = new Object[145];
            // Four unrotated bushes in a column at local x 6, spaced 10 apart in z from 9 to 39.
            objects[0] = new Object(new Vector3(ox + 6, 0, oy + 9), 0, Free.A_BUSH);
            objects[1] = new Object(new Vector3(ox + 6, 0, oy + 19), 0, Free.A_BUSH);
            objects[2] = new Object(new Vector3(ox + 6, 0, oy + 29), 0, Free.A_BUSH);
            objects[3] = new Object(new Vector3(ox + 6, 0, oy + 39), 0, Free.A_BUSH);
            // Nineteen bushes along local z 3, each turned by PI/2. For c = 0 the bush goes to x
            // ox+10 in slot 4, and for c = 18 to ox+190 in slot 22.
            for (int c = 0; c < 19; c++)
            {
                objects[4 + c] = new Object(new Vector3(ox + 10 + c * 10, 0, oy + 3), (float)(Math.PI / 2), Free.A_BUSH);
            }
            // From here on each new object takes the next slot through objects[i++], so inserting
            // or removing a line moves every later object to a different index.
            objects[i++] = new Object(new Vector3(ox + 10, 0, oy + 45), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 18, 0, oy + 13), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 30, 0, oy + 11), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 40, 0, oy + 11), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 49, 0, oy + 13), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 39, 0, oy + 35), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 50, 0, oy + 45), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 51, 0, oy + 19), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 61, 0, oy + 19), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 71, 0, oy + 19), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 60, 0, oy + 27), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 72, 0, oy + 27), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 80, 0, oy + 29), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 90, 0, oy + 5), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 120, 0, oy + 5), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 130, 0, oy + 5), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 162, 0, oy + 5), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 92, 0, oy + 15), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 102, 0, oy + 15), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 112, 0, oy + 15), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 126, 0, oy + 14), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 156, 0, oy + 11), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 130, 0, oy + 22), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 10, 0, oy + 45), (float)(Math.PI / 2), Free.A_BUSH);
            objects[23] = new Object(new Vector3(ox + 10, 0, oy - 45), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 154, 0, oy + 21), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 164, 0, oy + 21), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 174, 0, oy + 21), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 184, 0, oy + 21), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 130, 0, oy + 30), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 154, 0, oy + 31), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 164, 0, oy + 31), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 174, 0, oy + 31), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 92, 0, oy + 35), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 102, 0, oy + 35), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 92, 0, oy + 55), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 102, 0, oy + 55), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 128, 0, oy + 61), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 156, 0, oy + 61), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 166, 0, oy + 61), (float)(Math.PI / 2), Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 176, 0, oy + 61), (float)(Math.PI / 2), Free.A_BUSH);
            // Bushes with angle 0. The loading loop below sends these through the two-argument
            // loadObject overload.
            objects[i++] = new Object(new Vector3(ox + 12, 0, oy + 11), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 16, 0, oy + 29), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 16, 0, oy + 39), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 24, 0, oy + 16), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 35, 0, oy + 17), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 77, 0, oy + 21), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 86, 0, oy + 41), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 86, 0, oy + 51), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 118, 0, oy + 11), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 108, 0, oy + 57), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 122, 0, oy + 57), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 132, 0, oy + 16), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 134, 0, oy + 16), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 150, 0, oy + 15), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 162, 0, oy + 11), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 134, 0, oy + 37), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 134, 0, oy + 47), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 134, 0, oy + 57), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 150, 0, oy + 37), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 150, 0, oy + 47), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 150, 0, oy + 57), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 180, 0, oy + 35), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 180, 0, oy + 45), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 180, 0, oy + 55), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 190, 0, oy + 25), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 190, 0, oy + 35), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 190, 0, oy + 45), 0, Free.A_BUSH);
            objects[i++] = new Object(new Vector3(ox + 190, 0, oy + 55), 0, Free.A_BUSH);
            // A column of HAY at local x 4, stepping down 6 in z from 48 to 18. The next entry
            // depends on difficultly.
            objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 48), 0, Free.HAY);
            objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 42), 0, Free.HAY);
            objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 36), 0, Free.HAY);
            objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 30), 0, Free.HAY);
            objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 24), 0, Free.HAY);
            objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 18), 0, Free.HAY);
            // On difficultly 0 a seventh HAY goes at local z 12 in line with the column. On 1 the
            // HAY moves to local x -4 and a ROCK_SMALL is placed at (4, 9). Any other value adds
            // neither, and every later slot shifts by the entries written here.
            if (difficultly == 0)
                objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 12), 0, Free.HAY);
            else if (difficultly == 1)
            {
                objects[i++] = new Object(new Vector3(ox - 4, 0, oy + 12), 0, Free.HAY);
                objects[i++] = new Object(new Vector3(ox + 4, 0, oy + 9), 0, Free.ROCK_SMALL);
            }
            // Rows of SEED spaced 3 apart in x, at local z 21 and 31, followed by columns at local
            // x 53 and 7.
            objects[i++] = new Object(new Vector3(ox + 136, 0, oy + 21), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 139, 0, oy + 21), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 142, 0, oy + 21), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 145, 0, oy + 21), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 148, 0, oy + 21), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 136, 0, oy + 31), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 139, 0, oy + 31), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 142, 0, oy + 31), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 145, 0, oy + 31), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 148, 0, oy + 31), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 53, 0, oy + 48), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 53, 0, oy + 51), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 53, 0, oy + 54), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 53, 0, oy + 57), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 53, 0, oy + 60), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 7, 0, oy + 51), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 7, 0, oy + 54), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 7, 0, oy + 57), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 7, 0, oy + 60), 0, Free.SEED);
            objects[i++] = new Object(new Vector3(ox + 117, 0, oy + 32.5f), 0, Free.SEED);
            // Wall-layer, thorn-bush and berry-bush props on the ground tier. The ones turned by
            // PI/2 go through the three-argument load below.
            objects[i++] = new Object(new Vector3(ox + 30, 0, oy + 45), (float)(Math.PI / 2), Free.A_WALLLAYER);
            objects[i++] = new Object(new Vector3(ox + 45, 0, oy + 29), 0, Free.A_WALLLAYER);
            objects[i++] = new Object(new Vector3(ox + 86, 0, oy + 21), 0, Free.A_WALLLAYER);
            objects[i++] = new Object(new Vector3(ox + 70, 0, oy + 45), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            objects[i++] = new Object(new Vector3(ox + 20, 0, oy + 22), (float)(Math.PI / 2), Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 60, 0, oy + 34), (float)(Math.PI / 2), Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 79, 0, oy + 31), (float)(Math.PI / 2), Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 104, 0, oy + 25), (float)(Math.PI / 2), Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 124, 0, oy + 32), (float)(Math.PI / 2), Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 35, 0, oy + 28), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 56, 0, oy + 51), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 64, 0, oy + 51), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 98, 0, oy + 21), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 116, 0, oy + 26.1f), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 118, 0, oy + 26), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 122, 0, oy + 26.1f), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 124, 0, oy + 26), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 108, 0, oy + 31), 0, Free.BERRY_BUSH);
            objects[i++] = new Object(new Vector3(ox + 54, 0, oy + 35), 0, Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 66, 0, oy + 35), 0, Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 120, 0, oy + 22), 0, Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 101, 0, oy + 45), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 120, 0, oy + 45), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 120, 0, oy + 47), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 130, 0, oy + 40), 0, Free.BERRY_BUSH_SMALL);
            objects[i++] = new Object(new Vector3(ox + 69, 0, oy + 13), (float)(Math.PI / 2), Free.PATCH_SMALL);
            // One extra SEED that exists only on difficultly 0.
            if (difficultly == 0)
                objects[i++] = new Object(new Vector3(ox + 7, 0, oy + 48), 0, Free.SEED);

            // Loads every ground prop. Only an exact angle of 0 or (float)PI takes the
            // two-argument overload. PI/2 and PI*1.5 fail both float comparisons and pass true as
            // the third argument.
            for (int c = 0; c < objects.Length; c++)
            {
                if (objects[c].angle == 0 || objects[c].angle == (float)(Math.PI))
                    ol.loadObject(true, ref objects[c]);
                else
                    ol.loadObject(true, ref objects[c], true);
            }

            // Props for the y-10 tier. The x and z values use the same ox, oy offsets, and y is
            // fixed at 10.
            airobjects = new Object[33];
            airobjects[0] = new Object(new Vector3(ox + 6, 10, oy + 9), 0, Free.A_BUSH);
            airobjects[1] = new Object(new Vector3(ox + 6, 10, oy + 19), 0, Free.A_BUSH);
            airobjects[2] = new Object(new Vector3(ox + 6, 10, oy + 29), 0, Free.A_BUSH);
            airobjects[3] = new Object(new Vector3(ox + 6, 10, oy + 39), 0, Free.A_BUSH);
            airobjects[4] = new Object(new Vector3(ox + 10, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH);
            airobjects[5] = new Object(new Vector3(ox + 20, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH);
            airobjects[6] = new Object(new Vector3(ox + 40, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH);
            airobjects[7] = new Object(new Vector3(ox + 80, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            airobjects[8] = new Object(new Vector3(ox + 110, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            airobjects[9] = new Object(new Vector3(ox + 140, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            airobjects[10] = new Object(new Vector3(ox + 170, 10, oy + 3), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            airobjects[11] = new Object(new Vector3(ox + 165, 10, oy + 31), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            airobjects[12] = new Object(new Vector3(ox + 165, 10, oy + 61), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            airobjects[13] = new Object(new Vector3(ox + 134, 10, oy + 26), 0, Free.A_BUSH_THORN);
            airobjects[14] = new Object(new Vector3(ox + 150, 10, oy + 46), 0, Free.A_BUSH_THORN);
            airobjects[15] = new Object(new Vector3(ox + 180, 10, oy + 46), 0, Free.A_BUSH_THORN);
            airobjects[16] = new Object(new Vector3(ox + 72, 10, oy + 23), 0, Free.BERRY_BUSH);
            airobjects[17] = new Object(new Vector3(ox + 86, 10, oy + 31), 0, Free.BERRY_BUSH);
            airobjects[18] = new Object(new Vector3(ox + 98, 10, oy + 41), 0, Free.BERRY_BUSH);
            airobjects[19] = new Object(new Vector3(ox + 110, 10, oy + 29), (float)(Math.PI / 2), Free.BERRY_BUSH);
            airobjects[20] = new Object(new Vector3(ox + 120, 10, oy + 29), (float)(Math.PI / 2), Free.BERRY_BUSH);
            airobjects[21] = new Object(new Vector3(ox + 16, 10, oy + 35), 0, Free.BERRY_BUSH_SMALL);
            airobjects[22] = new Object(new Vector3(ox + 35, 10, oy + 27), 0, Free.BERRY_BUSH_SMALL);
            airobjects[23] = new Object(new Vector3(ox + 64, 10, oy + 27), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            airobjects[24] = new Object(new Vector3(ox + 126, 10, oy + 22), 0, Free.BERRY_BUSH_SMALL);
            airobjects[25] = new Object(new Vector3(ox + 108, 10, oy + 15), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            airobjects[26] = new Object(new Vector3(ox + 96, 10, oy + 55), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            airobjects[27] = new Object(new Vector3(ox + 98, 10, oy + 35), (float)(Math.PI / 2), Free.BERRY_BUSH_SMALL);
            airobjects[28] = new Object(new Vector3(ox + 35, 10, oy + 11), (float)(Math.PI / 2), Free.PATCH_SMALL);
            airobjects[29] = new Object(new Vector3(ox + 55, 10, oy + 19), (float)(Math.PI / 2), Free.PATCH_SMALL);
            airobjects[30] = new Object(new Vector3(ox + 60, 10, oy + 41), 0, Free.PATCH_MEDIUM);
            airobjects[31] = new Object(new Vector3(ox + 168, 10, oy + 15), 0, Free.PATCH_MEDIUM);
            airobjects[32] = new Object(new Vector3(ox + 166, 10, oy + 45), 0, Free.PATCH_MILLET);

            // Same loading rule as for objects: angles other than exactly 0 or (float)PI pass the
            // extra true.
            for (int c = 0; c < airobjects.Length; c++)
            {
                if (airobjects[c].angle == 0 || airobjects[c].angle == (float)(Math.PI))
                    ol.loadObject(true, ref airobjects[c]);
                else
                    ol.loadObject(true, ref airobjects[c], true);
            }


            // Props drawn and tested with the y-20 tier. Several sit at y 10 or 6, and some lie at
            // negative local z.
            highobjects = new Object[17];
            highobjects[0] = new Object(new Vector3(ox + 30,    20, oy + 3), (float)(Math.PI / 2), Free.A_WALLLAYER);
            highobjects[1] = new Object(new Vector3(ox + 155,   20, oy - 71), (float)(Math.PI / 2), Free.A_WALLLAYER);
            highobjects[2] = new Object(new Vector3(ox + 155,   10, oy - 71), (float)(Math.PI / 2), Free.A_WALLLAYER);
            highobjects[3] = new Object(new Vector3(ox + 135,   20, oy - 15), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            highobjects[4] = new Object(new Vector3(ox + 165,   20, oy - 15), (float)(Math.PI / 2), Free.A_BUSH_THORN);
            highobjects[5] = new Object(new Vector3(ox + 30,    6, oy + 3), (float)(Math.PI / 2), Free.CARROT);
            highobjects[6] = new Object(new Vector3(ox + 98,    20, oy + 41), 0, Free.BERRY_BUSH);
            highobjects[7] = new Object(new Vector3(ox + 126,   20, oy + 23), 0, Free.BERRY_BUSH);
            highobjects[8] = new Object(new Vector3(ox + 130,   20, oy + 17), (float)(Math.PI / 2), Free.BERRY_BUSH);
            highobjects[9] = new Object(new Vector3(ox + 165,   20, oy + 31), (float)(Math.PI / 2), Free.PATCH_SMALL);
            highobjects[10] = new Object(new Vector3(ox + 165,  20, oy + 61), (float)(Math.PI / 2), Free.PATCH_SMALL);
            highobjects[11] = new Object(new Vector3(ox + 150,  20, oy + 46), 0, Free.PATCH_SMALL);
            highobjects[12] = new Object(new Vector3(ox + 180,  20, oy + 46), 0, Free.PATCH_SMALL);
            highobjects[13] = new Object(new Vector3(ox + 138,  10, oy - 43), 0, Free.PATCH_MEDIUM);
            highobjects[14] = new Object(new Vector3(ox + 160,  10, oy - 60), 0, Free.PATCH_MEDIUM);
            highobjects[15] = new Object(new Vector3(ox + 134,  10, oy + 62), 0, Free.PATCH_MILLET);
            highobjects[16] = new Object(new Vector3(ox + 166,  10, oy + 36), 0, Free.PATCH_MILLET);

            // Loads highobjects with the same angle rule as the other prop arrays.
            for (int c = 0; c < highobjects.Length; c++)
            {
                if (highobjects[c].angle == 0 || highobjects[c].angle == (float)(Math.PI))
                    ol.loadObject(true, ref highobjects[c]);
                else
                    ol.loadObject(true, ref highobjects[c], true);
            }

            // Stair props per tier. Their angles mix 0, PI/2, PI and PI*1.5, so both load
            // overloads are used in the loop below.
            stairs = new Object[3][];
            stairs[0] = new Object[7];
            stairs[0][0] = new Object(new Vector3(ox + 14, 0, oy + 30), (float)(Math.PI*1.5), Free.STAIRS);
            stairs[0][1] = new Object(new Vector3(ox + 20, 0, oy + 5), 0, Free.STAIRS);
            stairs[0][2] = new Object(new Vector3(ox + 76, 0, oy + 55), (float)(Math.PI), Free.STAIRS);
            stairs[0][3] = new Object(new Vector3(ox + 104, 0, oy + 5), 0, Free.STAIRS);
            stairs[0][4] = new Object(new Vector3(ox + 118, 0, oy + 35), 0, Free.STAIRS);
            stairs[0][5] = new Object(new Vector3(ox + 144, 0, oy + 5), 0, Free.STAIRS);
            stairs[0][6] = new Object(new Vector3(ox + 106, 0, oy + 13), 0, Free.STAIRS);

            stairs[1] = new Object[7];
            stairs[1][0] = new Object(new Vector3(ox + 54, 10, oy + 3), 0, Free.STAIRS);
            stairs[1][1] = new Object(new Vector3(ox + 54, 10, oy + 13), (float)(Math.PI), Free.STAIRS);
            stairs[1][2] = new Object(new Vector3(ox + 75, 10, oy + 21), (float)(Math.PI * 1.5), Free.STAIRS);
            stairs[1][3] = new Object(new Vector3(ox + 86, 10, oy + 17), (float)(Math.PI / 2), Free.STAIRS);
            stairs[1][4] = new Object(new Vector3(ox + 86, 10, oy + 45), (float)(Math.PI * 1.5), Free.STAIRS);
            stairs[1][5] = new Object(new Vector3(ox + 96, 10, oy + 29), (float)(Math.PI), Free.STAIRS);
            stairs[1][6] = new Object(new Vector3(ox + 114, 10, oy + 45), 0, Free.STAIRS);

            stairs[2] = new Object[2];
            stairs[2][0] = new Object(new Vector3(ox + 126, 20, oy + 39), (float)(Math.PI / 2), Free.STAIRS);
            stairs[2][1] = new Object(new Vector3(ox + 116, 20, oy + 47), (float)(Math.PI), Free.STAIRS);

            // Loads each stair by the same exact-angle test, across every tier and every slot.
            for (int c = 0; c < stairs.Length; c++)
            {
                for (int c2 = 0; c2 < stairs[c].Length; c2++)
                {
                    if (stairs[c][c2].angle == 0 || stairs[c][c2].angle == (float)(Math.PI))
                        ol.loadObject(true, ref stairs[c][c2]);
                    else
                        ol.loadObject(true, ref stairs[c][c2], true);
                }
            }


            // Wall rectangles used when mapCollision falls into its else branch with (int)(y / 10)
            // equal to 0. A y of 7, for example, gives 0.
            stairwalls = new CollisionObject[4][];
            stairwalls[0] = new CollisionObject[11];
            for (int c = 0; c < stairwalls[0].Length; c++)
            {
                stairwalls[0][c] = new CollisionObject();
            }

            stairwalls[0][1].makeRect(ox + 4, oy, 3, 11);
            stairwalls[0][2].makeRect(ox + 10, oy + 21, 3, 18);
            stairwalls[0][3].makeRect(ox + 13, oy + 6, 16, 4);
            stairwalls[0][4].makeRect(ox + 67, oy + 56, 18, 4);
            stairwalls[0][5].makeRect(ox + 67, oy + 50, 18, 4);
            stairwalls[0][6].makeRect(ox + 109, oy + 32, 20, 2);
            stairwalls[0][7].makeRect(ox + 109, oy + 36, 18, 2);
            stairwalls[0][8].makeRect(ox + 97, oy + 6, 16, 2);
            stairwalls[0][9].makeRect(ox + 99, oy + 10, 18, 2);
            stairwalls[0][10].makeRect(ox + 137, oy + 6, 18, 2);
            
            // Walls for heights from 10 up to just under 20, for example y 14.2 gives index 1.
            // Several of them flank the ramps that heightmap defines between tiers 1 and 2.
            stairwalls[1] = new CollisionObject[14];
            for (int c = 0; c < stairwalls[1].Length; c++)
            {
                stairwalls[1][c] = new CollisionObject();
            }
            stairwalls[1][0].makeRect(ox + 45, oy, 20, 2);
            stairwalls[1][1].makeRect(ox + 45, oy + 4, 20, 4);
            stairwalls[1][2].makeRect(ox + 44, oy + 10, 20, 2);
            stairwalls[1][3].makeRect(ox + 44, oy + 14, 20, 4);
            stairwalls[1][4].makeRect(ox + 70, oy + 14, 4, 20);
            stairwalls[1][5].makeRect(ox + 76, oy + 12, 4, 18);
            stairwalls[1][6].makeRect(ox + 80, oy + 6, 5, 20);
            stairwalls[1][7].makeRect(ox + 87, oy + 6, 5, 20);
            stairwalls[1][8].makeRect(ox + 80, oy + 36, 5, 18);
            stairwalls[1][9].makeRect(ox + 87, oy + 36, 5, 20);
            stairwalls[1][10].makeRect(ox + 84, oy + 27, 20, 1);
            stairwalls[1][11].makeRect(ox + 84, oy + 30, 20, 2);
            stairwalls[1][12].makeRect(ox + 105, oy + 40, 20, 4);
            stairwalls[1][13].makeRect(ox + 105, oy + 46, 22, 4);
            
            // Walls for heights between 20 and 30. Index 2 is reached when y is 20.x, or when y is
            // exactly 20 and an earlier test already hit.
            stairwalls[2] = new CollisionObject[3];
            for (int c = 0; c < stairwalls[2].Length; c++)
            {
                stairwalls[2][c] = new CollisionObject();
            }
            stairwalls[2][0].makeRect(ox + 107, oy + 30, 18, 16);
            stairwalls[2][1].makeRect(ox + 127, oy + 28, 22, 20);
            stairwalls[2][2].makeRect(ox + 105, oy + 48, 20, 10);

            // Walls for (int)(y / 10) equal to 3, which covers y from 30 up to just under 40.
            stairwalls[3] = new CollisionObject[3];
            stairwalls[3][0] = new CollisionObject();
            stairwalls[3][1] = new CollisionObject();
            stairwalls[3][2] = new CollisionObject();
            stairwalls[3][0].makeRect(ox + 110, oy + 30, 15, 16);
            stairwalls[3][1].makeRect(ox + 127, oy + 30, 15, 20);
            stairwalls[3][2].makeRect(ox + 110, oy + 48, 18, 16);

            //easy doors
            easygate = new Object(new Vector3(ox + 139, 0, oy + 26), (float)(Math.PI), 3);
            // Both gates are loaded with true and false as the flags. startIdle puts each into its
            // idle action before the first Update, and that action is what Update compares against
            // GATE_NOTHING before opening.
            ol.loadObject(true, ref easygate,false);
            easygate.startIdle();

            hardgate = new Object(new Vector3(ox + 145, 0, oy + 26), (float)(Math.PI), 3);
            ol.loadObject(true, ref hardgate,false);
            hardgate.startIdle();

            // The plates use false as the first loadObject argument, unlike every other prop here.
            // heightmap tests the 4 by 4 spots at local (140, 34) and (140, 12), which fall around
            // these plates.
            easyplate = new Object(new Vector3(ox + 142, 0, oy + 36), (float)(Math.PI / 2), 208);
            ol.loadObject(false, ref easyplate, false);

            hardplate = new Object(new Vector3(ox + 142, 0, oy + 15), (float)(Math.PI * 1.5), 208);
            ol.loadObject(false, ref hardplate, false);
        }

        /// <summary>
        /// Copies hintstage into the base field savedtexttrack, then records the easy gate's
        /// current action and the easy plate's height.
        /// </summary>
        public override void SaveCheckpoint()
        {
            savedtexttrack = hintstage;
            
            egateaction = easygate.action;
            eplateheight = easyplate.position.Y;
            // The hard pair is recorded only on difficultly 1, matching Draw, which shows those
            // objects only then.
            if (difficultly == 1)
            {
                hgateaction = hardgate.action;
                hplateheight = hardplate.position.Y;
            }   
        }
        /// <summary>
        /// Restores the hint stage and restarts each gate's saved action with false as the second
        /// argument. oneasy and onhard are not restored; the next heightmap or mapCollision call
        /// sets them again.
        /// </summary>
        public override void LoadCheckpoint()
        {
            hintstage = savedtexttrack;


            easygate.startAction(egateaction, false);
            easyplate.position.Y = eplateheight;
            if (difficultly == 1)
            {
                hardgate.startAction(hgateaction, false);
                hardplate.position.Y = hplateheight;
            }      
        }
        /// <summary>
        /// Grows the caller's tile-object array by one slot holding easygate. A new array is
        /// allocated, every existing element is copied in order, and the ref parameter is pointed
        /// at it, so the caller's variable changes. Only easygate is appended; for 5 incoming
        /// entries the result has 6, with the gate last.
        /// </summary>
        public override void linkLevel(ref Object[] tileobjects, ref Object[] objects)
        {
            Object[] newtile = new Object[tileobjects.Length + 1];
            for (int c = 0; c < tileobjects.Length; c++)
            {
                newtile[c] = tileobjects[c];
            }
            newtile[newtile.Length - 1] = easygate;
            tileobjects = newtile;
        }
        /// <summary>
        /// Returns the floor height for a point. Branches are tried in order and the first match
        /// wins. Ramps are guarded by the tier the current y lies in, the plate spots by position
        /// only, and anything else snaps y to a tier. Its side effect on oneasy and onhard is what
        /// Update uses.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            // rx and rz are local to the area's origin, and ret starts as the incoming y.
            float rx = x - ox, rz = z - oy, ret = y;
            // Ground-to-tier-1 ramp rising along z. At rz 6.5 the height is 10 * 6.5 / 13 = 5, and
            // at rz 13 it reaches 10.
            if (y <= 10 && inRect(3, 0, 2, 13, rx, rz))
            {
                ret = 10 * rz / 13;
            }
            else if (y <= 10 && inRect(13, 23, 2, 18, rx, rz))
            {
                // Descending ramps. Height starts at 10 at the near edge and drops over 18 units;
                // at rz 32 it is 10 - 10 * 9 / 18 = 5.
                ret = 10 - 10 * (rz - 23) / 18;
            }
            else if (y <= 10 && inRect(13, 4, 18, 2, rx, rz))
            {
                ret = 10 - 10 * (rx - 13) / 18;
            }
            else if (y <= 10 && inRect(65, 54, 18, 2, rx, rz))
            {
                // Rising along x from 0 at rx 65 to 10 at rx 83; at rx 74 the height is 5.
                ret = 10 * (rx - 65) / 18;
            }
            else if (y <= 10 && inRect(111, 34, 18, 2, rx, rz))
            {
                ret = 10 - 10 * (rx - 111) / 18;
            }
            else if (y <= 10 && inRect(97, 4, 18, 2, rx, rz))
            {
                ret = 10 - 10 * (rx - 97) / 18;
            }
            else if (y <= 10 && inRect(99, 12, 18, 2, rx, rz))
            {
                ret = 10 - 10 * (rx - 99f) / 18;
            }
            else if (y <= 10 && inRect(137, 4, 18, 2, rx, rz))
            {
                ret = 10 - 10 * (rx - 137f) / 18;
            }

            else if (y >= 10 && y <= 20 && inRect(44, 12, 18, 2, rx, rz))
            {
                // Ramps between tiers 1 and 2, only while y is within 10 to 20. At rx 53 this one
                // gives 10 + 10 * 9 / 18 = 15.
                ret = 10 + 10 * (rx - 44) / 18;
            }
            else if (y >= 10 && y <= 20 && inRect(74, 14, 2, 18, rx, rz))
            {
                ret = 20 - 10 * (rz - 14) / 18;
            }
            else if (y >= 10 && y <= 20 && inRect(85, 6, 2, 18, rx, rz))
            {
                ret = 10 + 10 * ((rz - 6) / 18);
            }
            else if (y >= 10 && y <= 20 && inRect(85, 38, 2, 18, rx, rz))
            {
                ret = 20 - 10 * (rz - 38) / 18;
            }
            else if (((rx < 95 && y >= 10 && y <= 18) || (rx >= 95 && y >= 10 && y <= 20)) && inRect(85, 28, 18, 2, rx, rz))
            {
                // The allowed y range is split at rx 95. Before that point the ramp's height is at
                // most 10 + 10 * 10 / 18, about 15.6, and y must be 18 or less; from rx 95 onward
                // y may be up to 20.
                ret = 10 + 10 * (rx - 85) / 18;
            }
            else if (y >= 10 && y <= 20 && inRect(107, 44, 18, 2, rx, rz))
            {
                ret = 20 - 10 * (rx - 107) / 18;
            }
            else if (y >= 20 && y <= 30 && inRect(105, 46, 18, 2, rx, rz))
            {
                // Ramps between tiers 2 and 3, used only while y is from 20 to 30. At rz 37 the
                // second one gives 20 + 10 * 9 / 18 = 25.
                ret = 20 + 10 * (rx - 105) / 18;
            }
            else if (y >= 20 && y <= 30 && inRect(125, 28, 2, 18, rx, rz))
            {
                ret = 20 + 10 * (rz - 28) / 18;
            }
            else if (inRect(140, 34, 4, 4, rx, rz))
            {
                // On the easy plate spot the floor is the plate's own y plus 1, so the player
                // rides down as Update lowers the plate, and the flag starts its sinking.
                ret = easyplate.position.Y + 1;
                oneasy = true;
            }
            else if (inRect(140, 12, 4, 4, rx, rz))
            {
                // Same for the hard plate. This branch runs only when the easy spot does not
                // match, since the easy test comes first.
                ret = hardplate.position.Y + 1;
                onhard = true;
            }
            else
            {                
                // Off every ramp and plate, y snaps to a tier. Math.Round works in double, the
                // division by 10 is done in double, and the int cast truncates. For y 14.6 that is
                // round 15, 1.5, 1, giving 10; for y 9.6 it is 10, 1, giving 10; for y 9.4 it is
                // 9, 0.9, 0, giving 0. Both plate flags are cleared, whereas a ramp branch leaves
                // them unchanged.
                ret = 10 * (int)(Math.Round(ret) / 10);
                onhard = oneasy = false;
            }
           

            return ret;
        }
        /// <summary>
        /// The camera gets no terrain adjustment here; its height is returned unchanged.
        /// </summary>
        public override float cameraheightmap(float x, float y, float z)
        {
            return y;
        }
        /// <summary>
        /// Returns a push-back vector for the player's circle, or Vector2.Zero when nothing is hit.
        /// Every loop stops at the first non-zero result, so the order of the sets decides which
        /// collider wins.
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 ret = Vector2.Zero;
            Vector3 player = new Vector3(x, y, z);
            // The radius passed in is halved before any checkCollisionCircle call.
            rad = rad / 2;
            // The int cast truncates toward zero, so y 14.2 gives tier 1 and y 20 gives 2.
            int height = (int)(y / 10);
            // Props are tested only on an exact tier height. While on a ramp, y is fractional and
            // no prop branch runs.
            if (y == 0)
            {
                for (int c = 0; c < objects.Length && ret == Vector2.Zero; c++)
                {
                    // Cheap prefilter before the shape test. Both sides are squared distances, so
                    // the 1.5 factor widens the allowed radius by its square root, about 1.22.
                    if (Vector3.DistanceSquared(player, objects[c].position) <= objects[c].getSafeDistanceSqrd() * 1.5f)
                    {
                        ret = objects[c].checkCollisionCircle(x, z, rad, oldx, oldz);
                        if (ret != Vector2.Zero)
                            ret.Normalize();
                    }
                }
            }
            else if (y == 10)
            {
                for (int c = 0; c < airobjects.Length && ret == Vector2.Zero; c++)
                {
                    if (Vector3.DistanceSquared(player, airobjects[c].position) <= airobjects[c].getSafeDistanceSqrd() * 1.5f)
                    {
                        ret = airobjects[c].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                }
            }
            else if (y == 20)
            {
                for (int c = 0; c < highobjects.Length && ret == Vector2.Zero; c++)
                {
                    if (Vector3.DistanceSquared(player, highobjects[c].position) <= highobjects[c].getSafeDistanceSqrd() * 1.5f)
                    {
                        ret = highobjects[c].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                }
            }


            // On an exact tier below 30 with no prop hit yet, the tier's stairs and then its
            // blocks are tested. A y of 20 uses stairs[2] and blocks[2].
            if (height * 10 == y && ret == Vector2.Zero && height < 3)
            {
                // Stairs use the same 1.5 squared-distance prefilter. A hit is normalized inside
                // the loop, and the non-zero result then ends the loop.
                for (int c = 0; c < stairs[height].Length && ret == Vector2.Zero; c++)
                {
                    if (Vector3.DistanceSquared(player, stairs[height][c].position) <= stairs[height][c].getSafeDistanceSqrd() * 1.5f)
                    {
                        ret = stairs[height][c].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                    if (ret != Vector2.Zero)
                        ret.Normalize();
                }
                // Blocks have no prefilter, so every rectangle of the tier is tested until one
                // hits.
                for (int c = 0; c < blocks[height].Length && ret == Vector2.Zero; c++)
                {
                    ret = blocks[height][c].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (ret != Vector2.Zero)
                        ret.Normalize();
                }

            }
            else
            {
                // Reached for a fractional y, a y of 30 or more, or an earlier hit. With a hit the
                // loop condition fails at once; otherwise y 14.2 tests stairwalls[1] and y 30
                // tests stairwalls[3].
                for (int c = 0; c < stairwalls[height].Length && ret == Vector2.Zero; c++)
                {
                    ret = stairwalls[height][c].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (ret != Vector2.Zero)
                        ret.Normalize();
                }
            }
            // This recomputes the easy-plate flag from position alone, after the height check;
            // onhard is left as the height check set it.
            float rx = x - ox, rz = z - oy;

            if(inRect(140, 34, 4, 4, rx, rz))
            {
                oneasy = true;
            }
            else
            {
                oneasy = false;
            }
            
            
            // The returned vector has unit length when it came from the ground props, stairs,
            // blocks or stair walls.
            return ret;
        }
        /// <summary>
        /// Camera version of the prop test, using a fixed .1 radius. It checks only the prop
        /// arrays, not stairs, blocks or stair walls.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            Vector2 ret = Vector2.Zero;
            Vector3 player = new Vector3(x, y, z);

            // The 5-unit shift centres each tier band on the camera. y 12 gives (int)0.7 = 0, y 17
            // gives 1, and y 26 gives 2. Truncation also maps any y from -5 to 15 to tier 0.
            int height = (int)((y - 5) / 10);
            if (height == 0)
            {
                for (int c = 0; c < objects.Length && ret == Vector2.Zero; c++)
                {
                    if (Vector3.DistanceSquared(player, objects[c].position) <= objects[c].getSafeDistanceSqrd() * 1.5f)
                    {
                        // Ground-prop hits are normalized. The air and high branches return the
                        // vector as checkCollisionCircle gives it.
                        ret = objects[c].checkCollisionCircle(x, z, .1f, oldx, oldz);
                        if (ret != Vector2.Zero)
                            ret.Normalize();
                    }
                }
            }
            else if (height == 1)
            {
                for (int c = 0; c < airobjects.Length && ret == Vector2.Zero; c++)
                {
                    if (Vector3.DistanceSquared(player, airobjects[c].position) <= airobjects[c].getSafeDistanceSqrd() * 1.5f)
                    {
                        ret = airobjects[c].checkCollisionCircle(x, z, .1f, oldx, oldz);
                    }
                }
            }
            else if (height == 2)
            {
                for (int c = 0; c < highobjects.Length && ret == Vector2.Zero; c++)
                {
                    if (Vector3.DistanceSquared(player, highobjects[c].position) <= highobjects[c].getSafeDistanceSqrd() * 1.5f)
                    {
                        ret = highobjects[c].checkCollisionCircle(x, z, .1f, oldx, oldz);
                    }
                }
            }
            // Vector2.Zero means the camera touched nothing in its tier.
            return ret;
        }
        /// <summary>
        /// Marks fixed tiles of the caller's map as active: first indices 4 to 6, 13 to 18 and 20
        /// to 22, each with second indices 0 to 2. The map must be at least 23 by 3 or these writes
        /// throw.
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            map[4][0].active = true;
            map[5][0].active = true;
            map[6][0].active = true;
            map[4][1].active = true;
            map[5][1].active = true;
            map[6][1].active = true;
            map[4][2].active = true;
            map[5][2].active = true;
            map[6][2].active = true;

            // The block for first indices 13 to 15 also sets [16][2], which the next block sets
            // again.
            map[13][0].active = true;
            map[14][0].active = true;
            map[15][0].active = true;
            map[13][1].active = true;
            map[14][1].active = true;
            map[15][1].active = true;
            map[13][2].active = true;
            map[14][2].active = true;
            map[15][2].active = true;
            map[16][2].active = true;

            map[16][0].active = true;
            map[17][0].active = true;
            map[18][0].active = true;
            map[16][1].active = true;
            map[17][1].active = true;
            map[18][1].active = true;
            map[16][2].active = true;
            map[17][2].active = true;
            map[18][2].active = true;

            map[20][0].active = true;
            map[21][0].active = true;
            map[22][0].active = true;
            map[20][1].active = true;
            map[21][1].active = true;
            map[22][1].active = true;
            map[20][2].active = true;
            map[21][2].active = true;
            map[22][2].active = true;
        }
        /// <summary>
        /// Neither interaction overload does anything in this area; both always report false.
        /// </summary>
        public override bool tryInteract(Vector3 position, float face)
        {
            return false;
        }
        public override bool tryInteract(string identifier)
        {
            return false;
        }
        /// <summary>
        /// Resets the hint stage to 0, raises both plates to y 1 and returns both gates to idle.
        /// The plate flags are left for heightmap to recompute.
        /// </summary>
        public override void reload()
        {
            hintstage = 0;
            easyplate.position.Y = 1;
            hardplate.position.Y = 1;
            easygate.startIdle();
            hardgate.startIdle();
        }
        /// <summary>
        /// Stages 6, 7 and 8 advance hintstage each time they are read, so repeated calls walk through
        /// those three tips once and then fall back to "Explore...". Stages 3 and 5, and any stage
        /// above 9, get the default text.
        /// </summary>
        public override string getTip()
        {
            // Each stage that has no branch below, together with stage 9, falls through to the
            // default text.
            if (hintstage == 0)
            {
                return "Explore some more...";
            }
            if (hintstage == 1 || hintstage == 2)
            {
                return "Use fruit to lead the infant to the adult.";
            }
            if (hintstage == 4)
            {
                return "There are multiple paths through the ruins.";
            }
            if (hintstage == 6)
            {
                // Incrementing before returning means the next call shows the following tip, so
                // stage 9 is reached after three reads.
                hintstage++;
                return "The adult can break some walls, and protects the child.";
            }
            if (hintstage == 7)
            {
                hintstage++;
                return "A certain pair of gates block an entrance to the ruins.";
            }
            if (hintstage == 8)
            {
                hintstage++;
                return "There is more than one path through the ruins.";
            }

            return "Explore...";
        }
        /// <summary>
        /// The checks here use absolute world x and z, unlike heightmap, which subtracts ox and oy.
        /// Each zone fires once because it moves hintstage on. x, y and sec are screen position and
        /// duration for the caller.
        /// </summary>
        public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            // The hint zones use the player's x and z truncated to integers.
            int px = (int)position.X, py = (int)position.Z;
            // Zones are tested in order and the first match returns, so each one only fires at the
            // stage it expects.
            if (hintstage == 0 && inRect(90, 210, 10, 10, px, py))
            {
                // x, y and sec are written only when a zone matches. A call that returns the empty
                // string at the end leaves them as they were.
                x = 300;
                y = 100;
                sec = 6;
                hintstage = 1;
                return "There are other creatures here.";
            }

            if (hintstage == 1 && inRect(110, 280, 10, 10, px, py))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage = 2;
                return "Try dropping a piece of fruit.";
            }
            if (hintstage == 2 && inRect(80, 60, 10, 10, px, py))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage = 3;
                return "The adult won't move for you...";
            }
            // This zone matches at any stage up to 3 and adds one per call, with empty text. A
            // player who stays inside climbs one stage per call until hintstage is 4, which skips
            // whichever earlier messages were still pending.
            if (hintstage <= 3 && inRect(50, 0, 10, 10, px, py))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "";
            }
            // The stage-4 zone, reached after the zone above has pushed hintstage to 4.
            if (hintstage == 4 && inRect(100, 90, 10, 10, px, py))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage = 5;
                return "Try dropping a piece of fruit, and back up.";
            }
            // Last zone that getText handles. It sets stage 6, from which getTip walks through
            // stages 6 to 8.
            if (hintstage == 5 && inRect(180, 120, 10, 60, px, py))
            {
                // This message is placed 20 units further along x than the others.
                x = 320;
                y = 100;
                sec = 6;
                hintstage = 6;
                return "Many creatures won't walk over thorns.";
            }
            
            // Empty text when no zone matches at the current stage.
            return "";
        }
        /// <summary>
        /// Sinks whichever plate the player is on by a fixed step per call, independent of elapsed
        /// time. Once a plate reaches -1 its gate is opened a single time. Nothing here raises a
        /// plate again; only reload and LoadCheckpoint set the heights back.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The easy plate takes priority. The hard plate only moves on calls where oneasy is
            // false.
            if (oneasy)
            {
                // Starting from y 1, as reload sets it, the plate needs 2 / .01 = 200 calls to
                // reach -1.
                easyplate.position.Y -= .01f;
                if (easyplate.position.Y < -1)
                {
                    easyplate.position.Y = -1;
                    // The action check makes startAction run once rather than on every call after
                    // the plate bottoms out.
                    if (easygate.action == Free.GATE_NOTHING)
                    {
                        easygate.startAction(Free.GATE_OPEN);
                    }
                }
            }
            else if (onhard)
            {
                // A smaller step, so from y 1 the hard plate needs 2 / .008 = 250 calls.
                hardplate.position.Y -= .008f;
                if (hardplate.position.Y < -1)
                {
                    hardplate.position.Y = -1;
                    if (hardgate.action == Free.GATE_NOTHING)
                    {
                        hardgate.startAction(Free.GATE_OPEN);
                    }
                }
            }


            // Both gate animations advance every call, with the world transform built from yaw and
            // then position, even when the hard gate is never drawn.
            easygate.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(easygate.angle, 0, 0) * Matrix.CreateTranslation(easygate.position));
            hardgate.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(hardgate.angle, 0, 0) * Matrix.CreateTranslation(hardgate.position));
        }
        /// <summary>
        /// Always draws the terrain. The rest is drawn only while the player's absolute x, z lies
        /// in one of several rectangles or has negative z.
        /// </summary>
        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            // Bound passed to angleDiff. An object whose angleDiff from the facing is under this
            // value is drawn at any distance.
            float occlude = 2f;
            drawSomeObject(ref world, ref gameTime);
            // Outside all these regions, and with z at 0 or more, only the terrain is drawn.
            if (inRect(100, 0, 30, 20, position.X, position.Z) || position.Z < 0 || inRect(50, 0, 20, 20, position.X, position.Z) || inRect(130, 0, 20, 20, position.X, position.Z) || inRect(170, 0, 20, 40, position.X, position.Z) || inRect(20, 0, 30, 20, position.X, position.Z))
            {
                float dist;

                for (int c = 0; c < objects.Length; c++)
                {
                    dist = distanceIgnoreY(ref position, ref objects[c].position);
                    // An object is drawn within 25 units while drawShadowMap is set, within 15
                    // units always, or whenever it lies within the occlude bound of the facing
                    // direction.
                    if ((drawShadowMap && dist < 25) || (dist < 15 || angleDiff(ref position, ref objects[c].position, face) < occlude))
                        drawSomeObject(ref objects[c], ref gameTime);
                }

                for (int c = 0; c < airobjects.Length; c++)
                {
                    dist = distanceIgnoreY(ref position, ref airobjects[c].position);
                    if ((drawShadowMap && dist < 25) || (dist < 15 || angleDiff(ref position, ref airobjects[c].position, face) < occlude))
                        drawSomeObject(ref airobjects[c], ref gameTime);
                }

                for (int c = 0; c < highobjects.Length; c++)
                {
                    dist = distanceIgnoreY(ref position, ref highobjects[c].position);
                    if ((drawShadowMap && dist < 25) || (dist < 15 || angleDiff(ref position, ref highobjects[c].position, face) < occlude))
                        drawSomeObject(ref highobjects[c], ref gameTime);
                }

                
                for (int c = 0; c < stairs.Length; c++)
                {
                    for (int c2 = 0; c2 < stairs[c].Length; c2++)
                    {
                        dist = distanceIgnoreY(ref position, ref stairs[c][c2].position);
                        if ((drawShadowMap && dist < 25) || (dist < 15 || angleDiff(ref position, ref stairs[c][c2].position, face) < occlude))
                            drawSomeObject(ref stairs[c][c2], ref gameTime);
                    }

                }

                
                // Plates and gates use a tighter 10-unit distance, and the shadow-map case does
                // not widen it.
                if (distanceIgnoreY(ref position, ref easyplate.position) < 10 || angleDiff(ref position, ref easyplate.position, face) < occlude)
                    drawSomeObject(ref easyplate, ref gameTime);
                
                if (distanceIgnoreY(ref position, ref easygate.position) < 10 || angleDiff(ref position, ref easygate.position, face) < occlude)
                    drawSomeObject(ref easygate, ref gameTime);

                // The hard plate and gate are drawn only on difficultly 1. heightmap still tests
                // the hard plate spot at every difficulty.
                if (difficultly == 1)
                {
                    if (distanceIgnoreY(ref position, ref hardplate.position) < 10 || angleDiff(ref position, ref hardplate.position, face) < occlude)
                        drawSomeObject(ref hardplate, ref gameTime);

                    if (distanceIgnoreY(ref position, ref hardgate.position) < 10 || angleDiff(ref position, ref hardgate.position, face) < occlude)
                        drawSomeObject(ref hardgate, ref gameTime);
                }
            }
        }
    }
}
