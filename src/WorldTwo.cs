/*
 * Builds and runs one world of the game on XNA. LoadContent places collision shapes for three
 * height levels, scenery objects and four moving parts (log, pillar, plate and rope bridge), all
 * shifted by ox and oy. On each call, mapCollision resolves the player against those shapes and
 * also records whether the player stands on the plate and how the bridge is swinging. Update then
 * sinks the plate and starts the pillar, while a strong enough bridge swing starts the log's
 * action. heightmap gives floor heights, getText and getTip drive tutorial messages, Draw renders
 * only in some player areas, and checkpoints save hint progress, the log and pillar actions and
 * the plate height.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Labyrinth
{
    /// <summary>
    /// Overrides the World hooks for this world; every member relies on LoadContent having run
    /// first, since all fields are created there rather than in the constructor.
    /// </summary>
    class WorldTwo : World
    {
        /// <summary>
        /// Objects drawn on every Draw that passes the area test; entries 0 and 1 get their models
        /// straight from content, the rest go through ol.loadObject.
        /// </summary>
        Object[] alwaysobjects;
        /// <summary>
        /// Scenery with 194 entries, drawn only when near or in view; indices 109 to 184 are copies
        /// of 33 to 108 placed at height -20.
        /// </summary>
        Object[] artobjects;

        /// <summary>
        /// The four moving parts: log and pillar change through their action number, plate through
        /// position.Y and bridge through angle.
        /// </summary>
        Object log, pillar, plate, bridge;
        /// <summary>
        /// Copies of log.action and pillar.action taken by SaveCheckpoint and restored by
        /// LoadCheckpoint.
        /// </summary>
        int logaction, pillaraction;
        /// <summary>
        /// plate.position.Y as it was at the last SaveCheckpoint.
        /// </summary>
        float plateheight;

        /// <summary>
        /// Collision rectangles for three height levels; mapCollision and camCollision pick the row
        /// as (int)(y / 10) + 2, so row 0 serves y = -20, row 1 y = -10 and row 2 y = 0.
        /// </summary>
        CollisionObject[][] blocks;
        /// <summary>
        /// Shapes that only apply in some states: entry 0 while the log is at action 0, entries 1
        /// to 4 chosen by pillar action, entry 5 only at difficultly 0.
        /// </summary>
        CollisionObject[] specialblocks;

        /// <summary>
        /// Bridge swing state kept by mapCollision: swingdir records the side the player last went
        /// more than 1.5 past the centre line on (1 for smaller z, -1 for larger), and swings
        /// counts returns to the centre after such an excursion.
        /// </summary>
        int swings, swingdir;
        /// <summary>
        /// Set by mapCollision when the player is at y below -10 and over the plate; Update reads
        /// it to sink the plate.
        /// </summary>
        bool onplate;

        /// <summary>
        /// Only forwards to World; none of this class's fields exist until LoadContent runs.
        /// </summary>
        public WorldTwo(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm):
            base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
        }

        /// <summary>
        /// Builds every field of the world. Order matters: artobjects 33 to 108 must all be set
        /// before the copy loop, and log, pillar, plate and bridge must exist before mapCollision,
        /// Update or Draw run.
        /// </summary>
        public override void LoadContent()
        {
            // hintstage tracks how far the tutorial messages have advanced. It is saved and restored with
            // checkpoints.
            hintstage = 0;

            // Layout coordinates below are shifted by (ox, oy) into world X and Z; heightmap
            // subtracts them again before testing its regions.
            ox = 110;
            oy = -160;

            windDir = new Vector3(1, 0, 0.4f);
            // Normalised so direction and strength stay separate: (1, 0, 0.4) has length about
            // 1.08, and windStr alone sets the strength.
            windDir.Normalize();
            windStr = 0.08f;
            windSpeed = 1f;

            swings = 0;
            onplate = false;
            swingdir = 0;

            shadowheight = 25;
            shadowdepth = 50;
            shadowwidth = 100;

            // One row per height level, indexed the same way as in mapCollision.
            blocks = new CollisionObject[3][];

            //Ground level

            blocks[0] = new CollisionObject[13];
            // Each slot is filled before makeRect is called on it, since a new array holds only
            // nulls.
            for (int i=0; i<blocks[0].Length; i++) { blocks[0][i] = new CollisionObject(); }

            blocks[0][0].makeRect(40 + ox, 10 + oy, 65, 10, true);
            blocks[0][1].makeRect(40 + ox, 29 + oy, 50, 2, true);
            blocks[0][2].makeRect(105 + ox, 20 + oy, 15, 12);
            blocks[0][3].makeRect(108 + ox, 30 + oy, 10,10, true);
            blocks[0][4].makeRect(100 + ox, 38 + oy, 10, 22, true);
            blocks[0][5].makeRect(90 + ox, 60 + oy, 10, 30);
            blocks[0][6].makeRect(40 + ox, 50 + oy, 40, 40);
            blocks[0][7].makeRect(30 + ox, 30 + oy, 10, 20);
            blocks[0][8].makeRect(50 + ox, 38 + oy, 40, 4, true);
            blocks[0][9].makeRect(70 + ox, 110 + oy, 10, 80);
            blocks[0][10].makeRect(90 + ox, 110 + oy, 10, 80);
            blocks[0][11].makeRect(90 + ox, 40 + oy, 10, 2);
            blocks[0][12].makeRect(85 + ox, 30 + oy, 5, 10);

            //Second floor

            blocks[1] = new CollisionObject[6];
            for (int i = 0; i < blocks[1].Length; i++) { blocks[1][i] = new CollisionObject(); }

            blocks[1][0].makeRect(20 + ox, 10 + oy, 12, 20);
            blocks[1][1].makeRect(30 + ox, 28 + oy, 60, 4);
            blocks[1][2].makeRect(40 + ox, 10 + oy, 20, 10);
            blocks[1][3].makeRect(50 + ox, 38 + oy, 40, 4);
            blocks[1][4].makeRect(70 + ox, 110 + oy, 10, 80);
            blocks[1][5].makeRect(90 + ox, 110 + oy, 10, 80);

            //Third floor

            blocks[2] = new CollisionObject[22];
            for (int i = 0; i < blocks[2].Length; i++) { blocks[2][i] = new CollisionObject(); }

            blocks[2][0].makeRect(-20 + ox, 150 + oy, 8, 10);
            blocks[2][1].makeRect(-12 + ox, 0 + oy, 12, 150);
            blocks[2][2].makeRect(10 + ox, 70 + oy, 70, 90);
            blocks[2][3].makeRect(90 + ox, 70 + oy, 70, 90);
            blocks[2][4].makeRect(0 + ox, -10 + oy, 150, 10, true);
            blocks[2][5].makeRect(10 + ox, 10 + oy, 10, 50);
            blocks[2][6].makeRect(40 + ox, 10 + oy, 10, 60);
            blocks[2][7].makeRect(30 + ox, 50 + oy, 10, 10);
            blocks[2][8].makeRect(30 + ox, 10 + oy, 2, 11);
            blocks[2][9].makeRect(30 + ox, 21 + oy, 10, 19);
            blocks[2][10].makeRect(60 + ox, 10 + oy, 8, 50);
            blocks[2][11].makeRect(60 + ox, 60 + oy, 50, 3);
            blocks[2][12].makeRect(60 + ox, 67 + oy, 50, 5);
            blocks[2][13].makeRect(60 + ox, 10 + oy, 50, 20);
            blocks[2][14].makeRect(120 + ox, 8 + oy, 20, 22);
            blocks[2][15].makeRect(120 + ox, 40 + oy, 30, 20);
            blocks[2][16].makeRect(90 + ox, 40 + oy, 20, 20);
            blocks[2][17].makeRect(70 + ox, 110 + oy, 10, 80);
            blocks[2][18].makeRect(90 + ox, 110 + oy, 40, 80);

            blocks[2][19].makeRect(150 + ox, 0 + oy, 10, 40);
            blocks[2][20].makeRect(60 + ox, 39 + oy, 30, 4);
            blocks[2][21].makeRect(120 + ox, 60 + oy, 10, 10);

            specialblocks = new CollisionObject[6];
            for (int i = 0; i < specialblocks.Length; i++) { specialblocks[i] = new CollisionObject(); }

            // Built around layout point (85, 76), next to where the log stands at (85, 77);
            // mapCollision and camCollision test it only while log.action is 0.
            specialblocks[0].makeCylinder(85 + ox, 76 + oy, 9);
            // Entries 1 to 4 follow the pillar: mapCollision uses 2 and 4 for action 0, 1 and 4
            // for action 1, and 1 and 3 for action 2.
            specialblocks[1].makeRect(110 + ox, 10 + oy, 10, 20);
            specialblocks[2].makeRect(90 + ox, 30 + oy, 20, 10);
            specialblocks[3].makeRect(110 + ox, 40 + oy, 10, 20);
            specialblocks[4].makeRect(120 + ox, 30 + oy, 20, 10);
            // Tested only when difficultly is 0.
            specialblocks[5].makeRect(120 + ox, 0 + oy, 10, 10);

            // 194 slots: 0 to 108 are set here, 109 to 184 by the copy loop and 185 to 193 after
            // it.
            artobjects = new Object[194];

            artobjects[0] = new Object(new Vector3(ox + 5, 0, oy + 15), (float)Math.PI / 2, 205);
            artobjects[1] = new Object(new Vector3(ox + 5, 0, oy + 25), (float)Math.PI / 2, 205);
            artobjects[2] = new Object(new Vector3(ox + 5, 0, oy + 35), (float)Math.PI / 2, 205);
            artobjects[3] = new Object(new Vector3(ox + 5, 0, oy + 45), (float)Math.PI / 2, 205);
            artobjects[4] = new Object(new Vector3(ox + 5, 0, oy + 55), (float)Math.PI / 2, 205);
            artobjects[5] = new Object(new Vector3(ox + 15, 0, oy + 65), 0, 205);
            artobjects[6] = new Object(new Vector3(ox + 25, 0, oy + 15), (float)Math.PI / 2, 205);
            artobjects[7] = new Object(new Vector3(ox + 25, 0, oy + 25), (float)Math.PI / 2, 205);
            artobjects[8] = new Object(new Vector3(ox + 25, 0, oy + 35), (float)Math.PI / 2, 205);
            artobjects[9] = new Object(new Vector3(ox + 25, 0, oy + 55), (float)Math.PI / 2, 205);
            artobjects[10] = new Object(new Vector3(ox + 55, 0, oy + 15), (float)Math.PI / 2, 205);
            artobjects[11] = new Object(new Vector3(ox + 55, 0, oy + 25), (float)Math.PI / 2, 205);
            artobjects[12] = new Object(new Vector3(ox + 55, 0, oy + 35), (float)Math.PI / 2, 205);
            artobjects[13] = new Object(new Vector3(ox + 55, 0, oy + 45), (float)Math.PI / 2, 205);
            artobjects[14] = new Object(new Vector3(ox + 55, 0, oy + 55), (float)Math.PI / 2, 205);
            artobjects[15] = new Object(new Vector3(ox + 35, 0, oy + 45), 0, 206);
            artobjects[16] = new Object(new Vector3(ox + 35, 0, oy + 65), 0, 206);
            // Height depends on difficulty: -6.5 at difficultly 0, -26.5 at difficultly 1.
            artobjects[17] = new Object(new Vector3(ox + 35, -6.5f-difficultly*20f, oy + 15), 3 * (float)Math.PI / 2f, 210);
            artobjects[18] = new Object(new Vector3(ox + 145, -20, oy + 35), 0, 202);
            artobjects[19] = new Object(new Vector3(ox + 145, 0, oy + 25), (float)Math.PI / 2, 205);
            artobjects[20] = new Object(new Vector3(ox + 145, 0, oy + 15), (float)Math.PI / 2, 205);
            artobjects[21] = new Object(new Vector3(ox - 50, -30, oy + 70), 3 * (float)Math.PI / 2, 129);
            artobjects[22] = new Object(new Vector3(ox - 110, -30, oy + 68), 3 * (float)Math.PI / 2, 129);
            artobjects[23] = new Object(new Vector3(ox - 55, -22, oy + 50), 3 * (float)Math.PI / 2, 129);
            artobjects[24] = new Object(new Vector3(ox - 115, -22, oy + 48), 3 * (float)Math.PI / 2, 129);
            artobjects[25] = new Object(new Vector3(ox - 60, -18, oy + 30), 3 * (float)Math.PI / 2, 129);
            artobjects[26] = new Object(new Vector3(ox - 120, -18, oy + 28), 3 * (float)Math.PI / 2, 129);
            artobjects[27] = new Object(new Vector3(ox - 65, -10, oy + 10), 3 * (float)Math.PI / 2, 129);
            artobjects[28] = new Object(new Vector3(ox - 125, -10, oy + 8), 3 * (float)Math.PI / 2, 129);
            artobjects[29] = new Object(new Vector3(ox + 0, 17, oy - 15), 3 * (float)Math.PI / 2, 129);
            artobjects[30] = new Object(new Vector3(ox + 60, 17, oy - 15), 3 * (float)Math.PI / 2, 129);
            artobjects[31] = new Object(new Vector3(ox + 120, 17, oy - 15), 3 * (float)Math.PI / 2, 129);
            artobjects[32] = new Object(new Vector3(ox - 60, 17, oy - 20), 3 * (float)Math.PI / 2, 129);

            artobjects[33] = new Object(new Vector3(ox + 15, -8, oy + 76), 0, 108);
            artobjects[34] = new Object(new Vector3(ox + 15, -8, oy + 85), (float)Math.PI, 108);
            artobjects[35] = new Object(new Vector3(ox + 15, -8, oy + 53), 0, 108);
            artobjects[36] = new Object(new Vector3(ox + 15, -8, oy + 16), 0, 108);
            artobjects[37] = new Object(new Vector3(ox + 15, -8, oy + 30), (float)Math.PI, 108);
            artobjects[38] = new Object(new Vector3(ox + 35, -8, oy + 55), 0, 108);
            artobjects[39] = new Object(new Vector3(ox + 66, -8, oy + 15), 0, 108);
            artobjects[40] = new Object(new Vector3(ox + 83, -8, oy + 15), (float)Math.PI, 108);
            artobjects[41] = new Object(new Vector3(ox + 97, -8, oy + 15), 0, 108);
            artobjects[42] = new Object(new Vector3(ox + 30, -8, oy + 80), 0, 108);
            artobjects[43] = new Object(new Vector3(ox + 78, -8, oy + 55), 0, 108);
            artobjects[44] = new Object(new Vector3(ox + 26, -8, oy + 76), 0, 108);
            artobjects[45] = new Object(new Vector3(ox + 34, -8, oy + 76), 0, 108);
            artobjects[46] = new Object(new Vector3(ox + 45, -8, oy + 74), 0, 108);
            artobjects[47] = new Object(new Vector3(ox + 46, -8, oy + 80), 0, 108);
            artobjects[48] = new Object(new Vector3(ox + 45, -8, oy + 55), 0, 108);
            artobjects[49] = new Object(new Vector3(ox + 36, -8, oy + 55), 0, 108);
            artobjects[50] = new Object(new Vector3(ox + 37, -8, oy + 35), 0, 108);
            artobjects[51] = new Object(new Vector3(ox + 40, -8, oy + 79), 0, 108);
            artobjects[52] = new Object(new Vector3(ox + 78, -8, oy + 78), 0, 108);
            artobjects[53] = new Object(new Vector3(ox + 102, -8, oy + 45), 0, 108);
            artobjects[54] = new Object(new Vector3(ox + 105, -8, oy + 77), 0, 108);
            artobjects[55] = new Object(new Vector3(ox + 46, -8, oy + 14), 0, 108);
            artobjects[56] = new Object(new Vector3(ox + 45, -8, oy + 75), 0, 108);

            // Both branches fill the same indices, 57 to 63 and 69 to 74, so which slots are
            // filled does not depend on difficulty; only positions change, e.g. index 57 sits at
            // layout X 161 instead of 126.
            if (difficultly == 1)
            {
                artobjects[57] = new Object(new Vector3(ox + 161, -8, oy + 0), 0, 108);
                artobjects[58] = new Object(new Vector3(ox + 162, -8, oy + 8), (float)Math.PI, 108);
                artobjects[69] = new Object(new Vector3(ox + 171, -8, oy + 4), 0, 108);
                artobjects[62] = new Object(new Vector3(ox + 163, -7, oy + 40), (float)Math.PI, 108);
                artobjects[63] = new Object(new Vector3(ox + 161, -8, oy + 48), 0, 108);
                artobjects[74] = new Object(new Vector3(ox + 135, -7, oy + 14), (float)Math.PI, 108);
                artobjects[59] = new Object(new Vector3(ox + 158, -7, oy + 16), 0, 108);
                artobjects[60] = new Object(new Vector3(ox + 156, -8, oy + 24), (float)Math.PI, 108);
                artobjects[61] = new Object(new Vector3(ox + 157, -8, oy + 32), 0, 108);
                artobjects[70] = new Object(new Vector3(ox + 127, -8, oy + 13), (float)Math.PI, 108);
                artobjects[71] = new Object(new Vector3(ox + 168, -7, oy + 20), 0, 108);
                artobjects[72] = new Object(new Vector3(ox + 166, -8, oy + 28), (float)Math.PI, 108);
                artobjects[73] = new Object(new Vector3(ox + 167, -8, oy + 36), 0, 108);
            }
            else
            {
                artobjects[57] = new Object(new Vector3(ox + 126, -8, oy + 0), 0, 108);
                artobjects[58] = new Object(new Vector3(ox + 127, -8, oy + 8), (float)Math.PI, 108);
                artobjects[69] = new Object(new Vector3(ox + 136, -8, oy + 4), 0, 108);
                artobjects[62] = new Object(new Vector3(ox + 128, -7, oy + 40), (float)Math.PI, 108);
                artobjects[63] = new Object(new Vector3(ox + 126, -8, oy + 48), 0, 108);
                artobjects[74] = new Object(new Vector3(ox + 138, -7, oy + 44), (float)Math.PI, 108);
                artobjects[59] = new Object(new Vector3(ox + 128, -7, oy + 16), 0, 108);
                artobjects[60] = new Object(new Vector3(ox + 126, -8, oy + 24), (float)Math.PI, 108);
                artobjects[61] = new Object(new Vector3(ox + 127, -8, oy + 32), 0, 108);
                artobjects[70] = new Object(new Vector3(ox + 137, -8, oy + 12), (float)Math.PI, 108);
                artobjects[71] = new Object(new Vector3(ox + 138, -7, oy + 20), 0, 108);
                artobjects[72] = new Object(new Vector3(ox + 136, -8, oy + 28), (float)Math.PI, 108);
                artobjects[73] = new Object(new Vector3(ox + 137, -8, oy + 36), 0, 108);
            }
            artobjects[64] = new Object(new Vector3(ox + 127, -8, oy + 56), (float)Math.PI, 108);
            artobjects[65] = new Object(new Vector3(ox + 128, -8, oy + 64), 0, 108);
            artobjects[66] = new Object(new Vector3(ox + 126, -8, oy + 72), (float)Math.PI, 108);
            artobjects[67] = new Object(new Vector3(ox + 127, -7, oy + 80), 0, 108);
            artobjects[68] = new Object(new Vector3(ox + 128, -8, oy + 88), (float)Math.PI, 108);

            artobjects[75] = new Object(new Vector3(ox + 136, -8, oy + 52), 0, 108);
            artobjects[76] = new Object(new Vector3(ox + 137, -8, oy + 60), (float)Math.PI, 108);
            artobjects[77] = new Object(new Vector3(ox + 138, -8, oy + 68), 0, 108);
            artobjects[78] = new Object(new Vector3(ox + 136, -8, oy + 76), (float)Math.PI, 108);
            artobjects[79] = new Object(new Vector3(ox + 137, -7, oy + 84), 0, 108);
            artobjects[80] = new Object(new Vector3(ox + 138, -8, oy + 92), (float)Math.PI, 108);

            artobjects[81] = new Object(new Vector3(ox - 6, -8, oy + 0), 0, 108);
            artobjects[82] = new Object(new Vector3(ox - 7, -8, oy + 8), (float)Math.PI, 108);
            artobjects[83] = new Object(new Vector3(ox - 8, -7, oy + 16), 0, 108);
            artobjects[84] = new Object(new Vector3(ox - 6, -8, oy + 24), (float)Math.PI, 108);
            artobjects[85] = new Object(new Vector3(ox - 7, -8, oy + 32), 0, 108);
            artobjects[86] = new Object(new Vector3(ox - 8, -7, oy + 40), (float)Math.PI, 108);
            artobjects[87] = new Object(new Vector3(ox - 6, -8, oy + 48), 0, 108);
            artobjects[88] = new Object(new Vector3(ox - 7, -8, oy + 56), (float)Math.PI, 108);
            artobjects[89] = new Object(new Vector3(ox - 8, -8, oy + 64), 0, 108);
            artobjects[90] = new Object(new Vector3(ox - 6, -8, oy + 72), (float)Math.PI, 108);
            artobjects[91] = new Object(new Vector3(ox - 7, -7, oy + 80), 0, 108);
            artobjects[92] = new Object(new Vector3(ox - 8, -8, oy + 88), (float)Math.PI, 108);

            artobjects[93] = new Object(new Vector3(ox - 16, -8, oy + 4), 0, 108);
            artobjects[94] = new Object(new Vector3(ox - 17, -8, oy + 12), (float)Math.PI, 108);
            artobjects[95] = new Object(new Vector3(ox - 18, -7, oy + 20), 0, 108);
            artobjects[96] = new Object(new Vector3(ox - 16, -8, oy + 28), (float)Math.PI, 108);
            artobjects[97] = new Object(new Vector3(ox - 17, -8, oy + 36), 0, 108);
            artobjects[98] = new Object(new Vector3(ox - 18, -7, oy + 44), (float)Math.PI, 108);
            artobjects[99] = new Object(new Vector3(ox - 16, -8, oy + 52), 0, 108);
            artobjects[100] = new Object(new Vector3(ox - 17, -8, oy + 60), (float)Math.PI, 108);
            artobjects[101] = new Object(new Vector3(ox - 18, -8, oy + 68), 0, 108);
            artobjects[102] = new Object(new Vector3(ox - 16, -8, oy + 76), (float)Math.PI, 108);
            artobjects[103] = new Object(new Vector3(ox - 17, -7, oy + 84), 0, 108);
            artobjects[104] = new Object(new Vector3(ox - 18, -8, oy + 92), (float)Math.PI, 108);

            artobjects[105] = new Object(new Vector3(ox + 92, -20, oy + 41), 0, 108);
            artobjects[106] = new Object(new Vector3(ox + 98, -20, oy + 41), 0, 108);
            artobjects[107] = new Object(new Vector3(ox + 107, -20, oy + 42), 0, 108);
            artobjects[108] = new Object(new Vector3(ox + 95, -20, oy + 43), 0, 108);

            // Seeded from the clock, so the angle jitter differs between loads.
            Random ran = new Random();
            // Covers 33 to 108: each gets a turn in [-0.125, 0.125) radians, since (NextDouble() -
            // 0.5) / 4 spans that range, then a copy at i + 76 with the same X, Z, already turned
            // angle and id but at height -20; i = 108 writes 184, the last copy slot.
            for (int i = 33; i < 109; i++)
            {
                artobjects[i].angle += (float)(ran.NextDouble() - 0.5) / 4;
                artobjects[i + 76] = new Object(new Vector3(artobjects[i].position.X, -20, artobjects[i].position.Z), artobjects[i].angle, artobjects[i].id);
            }

            artobjects[185] = new Object(new Vector3(ox - 20, -20, oy), 0, 130);
            artobjects[186] = new Object(new Vector3(ox - 20, -20, oy + 20), 0, 130);
            artobjects[187] = new Object(new Vector3(ox - 20, -20, oy + 40), 0, 130);
            artobjects[188] = new Object(new Vector3(ox - 20, -20, oy + 60), 0, 130);
            artobjects[189] = new Object(new Vector3(ox + 150, -20, oy), 0, 130);
            artobjects[190] = new Object(new Vector3(ox + 150, -20, oy + 20), (float)Math.PI, 130);
            artobjects[191] = new Object(new Vector3(ox + 150, -20, oy + 70), (float)Math.PI, 130);
            artobjects[192] = new Object(new Vector3(ox + 150, -20, oy + 80), (float)Math.PI, 130);
            artobjects[193] = new Object(new Vector3(ox + 10, -20, oy + 22), 0, 130);

            // Runs after all 194 slots are set, including the copies, which carry the same ids as
            // their sources.
            for (int i = 0; i < artobjects.Length; i++)
            {
                ol.loadObject(false, ref artobjects[i]);
            }

            alwaysobjects = new Object[8];
            alwaysobjects[0] = new Object(new Vector3(ox, 0, oy), 0, 0);
            // Entries 0 and 1 take their models straight from content, so the ol loop below starts
            // at 2.
            alwaysobjects[0].model = content.Load<Model>("models/tiles/world_two");

            alwaysobjects[1] = new Object(new Vector3(ox, 0, oy), 0, 0);
            alwaysobjects[1].model = content.Load<Model>("models/objects/200/world_lip");
            alwaysobjects[1].bumpmap = content.Load<Texture2D>("models/objects/200/cliffbump");

            alwaysobjects[2] = new Object(new Vector3(5 + ox, 0, 110 + oy), 0, 201);
            alwaysobjects[3] = new Object(new Vector3(5 + ox, -20, 65 + oy), 0, 202);
            alwaysobjects[4] = new Object(new Vector3(25 + ox, -20, 65 + oy), 0, 202);
            alwaysobjects[5] = new Object(new Vector3(25 + ox, -20, 45 + oy), 0, 202);
            alwaysobjects[6] = new Object(new Vector3(55 + ox, -20, 65 + oy), 0, 202);
            alwaysobjects[7] = new Object(new Vector3(115 + ox, -20, 65 + oy), 0, 202);

            for (int i = 2; i < 8; i++)
            {
                ol.loadObject(false, ref alwaysobjects[i]);
            }

            // log and pillar start in their idle animation; later changes go through startAction
            // with action 1 or 2.
            log = new Object(new Vector3(85 + ox, -20, 77 + oy), 3 * (float)Math.PI / 2, 204);
            ol.loadObject(false, ref log);
            log.startIdle();

            pillar = new Object(new Vector3(115 + ox, -20, 35 + oy), 0, 203);
            ol.loadObject(false, ref pillar);
            pillar.startIdle();

            // The plate starts at y = -20, the value reload restores; Update lowers it from there.
            plate = new Object(new Vector3(105 + ox, -20, 35 + oy), 0, 208);
            ol.loadObject(false, ref plate);

            // The bridge is drawn by drawBridge, which tilts it by bridge.angle rather than
            // through drawSomeObject.
            bridge = new Object(new Vector3(85 + ox, 0, 65 + oy), 0, 207);
            ol.loadObject(false, ref bridge);
        }

        /// <summary>
        /// Stores what LoadCheckpoint restores. Bridge swing state and onplate are not saved;
        /// mapCollision recomputes them on its next call.
        /// </summary>
        public override void SaveCheckpoint()
        {
            savedtexttrack = hintstage;
            logaction = log.action;
            pillaraction = pillar.action;
            plateheight = plate.position.Y;
        }

        /// <summary>
        /// Restores what SaveCheckpoint stored; called before any save, it would apply the field
        /// defaults of action 0 for both parts and plate height 0.
        /// </summary>
        public override void LoadCheckpoint()
        {
            hintstage = savedtexttrack;
            log.startAction(logaction, false);
            pillar.startAction(pillaraction, false);
            plate.position.Y = plateheight;
        }

        /// <summary>
        /// Returns the floor height under world point (x, z), using y, the current height, to
        /// choose between overlapping levels. Regions are tested in order and the first match wins,
        /// so the ramps and bridge must stay ahead of the general snapping in the final branch.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            // Region tests use layout coordinates, except the plate test, which adds ox and oy
            // back and uses world x and z.
            float lx = x - ox;
            float lz = z - oy;
            float ret = y;

            if (inRect(31,10,9,10,lx,lz))
            {
                // Ramp along z: lz = 10 gives -5, lz = 20 gives -10.
                ret = -lz / 2;
            }
            else if (y <= -10 && inRect(40,20,20,10,lx,lz))
            {
                // Slope falling with lx, reached only when already at -10 or lower: lx = 40 gives
                // -10, lx = 60 gives -20.
                ret = -10 - (lx-40)/2;
            }
            else if (y <= -10 && inRect(50, 30, 20, 10, lx, lz) || inRect(70, 30, 20, 10, lx, lz))
            {
                // Rising slope: lx = 50 gives -20, lx = 70 gives -10, lx = 90 gives 0.
                ret = (lx - 50) / 2 - 20;
            }
            else if (y >= -10 && inRect(60,60, 50, 10, lx, lz))
            {
                // Rope bridge sag on the upper level: -4 at lx = 85, rising to 0 at lx = 60 and lx
                // = 110; bridge.angle does not enter into it.
                ret = -4 * (1 - Math.Abs(lx - 85) / 25);
            }
            else if (y < -10 && inRect(102+ox, 32+oy, 6, 5, x, z))
            {
                // Follows the sinking plate at 2 above its y: -18 at the start and -19.5 once
                // Update has lowered it to -21.5.
                ret = 2 + plate.position.Y;
            }
            else if (inRect(80, 78, 10, 72, lx, lz))
            {
                // Slope along the log: lz = 78 gives -20, lz = 150 gives 0; it does not check
                // log.action.
                ret = -20 + 20 * (lz - 78) / 72;
            }
            else if (distance2D(35, 10, lx, lz) < 6)
            {
                // Dip around layout point (35, 10): -5 at the centre, back to 0 at distance 6.
                ret = 5 * distance2D(35, 10, lx, lz) / 6 - 5;
            }
            else
            {
                // Elsewhere y is snapped to a step of 5 after shifting by 20, and the int cast
                // truncates: y = -7 gives 13, 13 / 5 = 2.6 truncates to 2, so 10, then -10; y =
                // -20 stays -20.
                ret += 20;
                ret = 5 * (int)(Math.Round(ret) / 5);
                ret -= 20;
            }

            return ret;
        }

        /// <summary>
        /// Resolves a player circle of radius rad at (x, z) against this level's shapes and returns
        /// a push vector, zero when clear. It also updates onplate and the bridge swing on every
        /// call, and Update reads onplate, which only this method sets.
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 col = Vector2.Zero;

            // Row by height: y = -20 gives 0, -10 gives 1, 0 gives 2, and y = -15 gives
            // (int)(-1.5) = -1, so 1, because the cast truncates toward zero. With no clamp here,
            // only y above -30 and below 10 indexes a row.
            int ycol = (int)(y / 10) + 2;

            // Stops at the first block that reports a hit; that push is normalised to unit length,
            // while pushes from specialblocks below are returned as given.
            for (int i = 0; i < blocks[ycol].Length && col == Vector2.Zero; i++)
            {
                col = blocks[ycol][i].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (col != Vector2.Zero)
                {
                    col.Normalize();
                }
            }

            // Special shapes are only tested when no fixed block hit. The log and pillar tests
            // compare y exactly, so they apply only at exactly -20 and exactly 0.
            if (col == Vector2.Zero)
            {
                if (log.action == 0 && y == -20 && col == Vector2.Zero)
                {
                    col = specialblocks[0].checkCollisionCircle(x, z, rad, oldx, oldz);
                }
                // The pillar's action picks which pair of shapes blocks the upper level; the pair
                // changes when Update starts action 1 or 2.
                if (pillar.action == 0 && y == 0 && col == Vector2.Zero)
                {
                    col = specialblocks[2].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (col == Vector2.Zero)
                    {
                        col = specialblocks[4].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                }
                else if (pillar.action == 1 && y == 0 && col == Vector2.Zero)
                {
                    col = specialblocks[1].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (col == Vector2.Zero)
                    {
                        col = specialblocks[4].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                }
                else if (pillar.action == 2 && y == 0 && col == Vector2.Zero)
                {
                    col = specialblocks[1].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (col == Vector2.Zero)
                    {
                        col = specialblocks[3].checkCollisionCircle(x, z, rad, oldx, oldz);
                    }
                }
                // Separate from the pillar branch; runs whenever nothing has hit yet and
                // difficultly is 0.
                if (col == Vector2.Zero && difficultly == 0)
                {
                    col = specialblocks[5].checkCollisionCircle(x, z, rad, oldx, oldz);
                }
            }

            // Uses world coordinates, the same rectangle heightmap uses for the plate height.
            if (y < -10 && inRect(102 + ox, 32 + oy, 6, 5, x, z))
            {
                onplate = true;
            }
            else
            {
                onplate = false;
            }

            // Swing tracking applies only on the upper level inside the bridge rectangle.
            if (y >= -10 && inRect(60 + ox, 60 + oy, 50, 10, x, z))
            {
                // dif is the offset from the bridge's centre line at layout z = 65.
                float dif = z - (65 + oy);
                // Going more than 1.5 past the centre arms swingdir for that side; coming back
                // within 0.1 on the same side (dif * swingdir < 0) counts one swing and disarms
                // it, so each excursion counts once.
                if (Math.Abs(dif) > 1.5f)
                {
                    if (dif < 0)
                    {
                        swingdir = 1;
                    }
                    else
                    {
                        swingdir = -1;
                    }
                }
                else if (Math.Abs(dif) < 0.1f && dif * swingdir < 0)
                {
                    swings++;
                    swingdir = 0;
                }

                // The angle grows with the swing count: dif = 1.8 gives 0.225 with no swings and
                // 0.45 after one; swings is capped at 5 only after this line has used it.
                bridge.angle = dif * (swings + 1) / 8;
                if (swings > 5)
                {
                    swings = 5;
                }
                // Only a positive angle above 0.4 drops the log, and only while log.action is
                // still 0.
                if (bridge.angle > .4f && log.action == 0)
                {
                    log.startAction(1, false);
                    soundmanager.playSoundEffect("treebreak", new Vector3(log.position.X, 0, log.position.Z - 5));
                }
                // Clamped to 0.7 either way after the log test, so that test sees the unclamped
                // value.
                if (bridge.angle > .7f)
                {
                    bridge.angle = .7f;
                }
                if (bridge.angle < -.7f)
                {
                    bridge.angle = -.7f;
                }

                // The creak plays on the call where the previous position was outside the bridge
                // rectangle, so once per entry.
                if (!inRect(60 + ox, 60 + oy, 50, 10, oldx, oldz))
                {
                    soundmanager.playSoundEffect("boardcreek", bridge.position);
                }
            }
            else
            {
                // Leaving the bridge resets count and direction; bridge.angle keeps its last
                // value.
                swings = swingdir = 0;
            }

            return col;
        }

        /// <summary>
        /// Point version of mapCollision for the camera: no radius, only blocks whose hitCamera is
        /// set, only the log and difficulty-0 special shapes, and no side effects.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            Vector2 col = Vector2.Zero;

            int ycol = (int)(y / 10) + 2;
            // Clamped so any camera height maps to a valid row.
            ycol = clamp(ycol, 0, 2);

            for (int i = 0; i < blocks[ycol].Length && col == Vector2.Zero; i++)
            {
                if (blocks[ycol][i].hitCamera)
                {
                    col = blocks[ycol][i].checkCollision(x, z, oldx, oldz);
                    if (col != Vector2.Zero)
                    {
                        col.Normalize();
                    }
                }
            }

            if (col == Vector2.Zero)
            {
                if (log.action == 0 && y == -20 && col == Vector2.Zero)
                {
                    col = specialblocks[0].checkCollision(x, z, oldx, oldz);
                }
                if (col == Vector2.Zero && difficultly == 0)
                {
                    col = specialblocks[5].checkCollision(x, z, oldx, oldz);
                }
            }

            return col;
        }

        /// <summary>
        /// Sets active on the first entry of every row and on ten fixed entries; map needs at least
        /// 21 rows, with rows 11, 12, 19 and 20 holding at least three entries and rows 10 and 18
        /// at least two.
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            for (int i = 0; i < map.Length; i++)
            {
                map[i][0].active = true;
            }

            map[10][1].active = true;
            map[11][1].active = true;
            map[12][1].active = true;
            map[11][2].active = true;
            map[12][2].active = true;

            map[18][1].active = true;
            map[19][1].active = true;
            map[20][1].active = true;
            map[19][2].active = true;
            map[20][2].active = true;
        }

        /// <summary>
        /// No position-based interaction exists in this world, so this overload always returns
        /// false.
        /// </summary>
        public override bool tryInteract(Vector3 position, float face)
        {
            return false;
        }

        /// <summary>
        /// Likewise no named interaction; always false.
        /// </summary>
        public override bool tryInteract(string identifier)
        {
            return false;
        }

        /// <summary>
        /// Puts the moving parts back to their initial state. The tutorial step hintstage is left as it is.
        /// </summary>
        public override void reload()
        {
            pillar.startIdle();
            log.startIdle();
            // -20 is the plate's starting height from LoadContent; bridge.angle is not reset here.
            plate.position.Y = -20;
            swings = 0;
            onplate = false;
            swingdir = 0;
        }

        /// <summary>
        /// Picks a tip by progress, tested in order: tutorial not finished (hintstage below 5),
        /// pillar still at action 0, log still at action 0, then the final tip.
        /// </summary>
        public override string getTip()
        {
            if (hintstage < 5)
            {
                return "You don't always want to head directly at the tower.";
            }
            if (pillar.action == 0)
            {
                return "Find the small ramp that slopes down from the hill.";
            }
            if (log.action == 0)
            {
                return "Running side to side on the rope bridge makes it swing harder.";
            }
            return "Follow the log to the Labyrinth. Find the exit.";
        }

        public override Vector3 getFunSpot()
        {
            // A fixed world point at layout (75, 45), height 15.
            return new Vector3(ox + 75, 15, oy + 45);
        }

        /// <summary>
        /// Returns the next tutorial line and sets its screen position and sec. An empty string
        /// means no message this call. Each message advances hintstage, so each one is shown only once.
        /// </summary>
        public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            // Positions are truncated to ints and compared in world coordinates, not shifted by ox
            // and oy as heightmap does.
            int px = (int)position.X;
            int pz = (int)position.Z;

            if (hintstage == 0 && inRect(120, 140, 10, 40, px, pz))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "Press (X) to pick fruit from the vine.";
            }
            else if (hintstage == 1)
            {
                // Stage 1 needs no position test, so it follows on the very next call after stage
                // 0 fires.
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "Pick 3 fruit for the vine to fully wither.";
            }
            else if (hintstage == 2 && inRect(20, 30, 10, 10, px, pz))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "If you get lost, you can drop fruit as markers with (B)";
            }
            else if (hintstage == 3)
            {
                // Stage 3 likewise follows on the call after stage 2.
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "But be warned, you might need it later on...";
            }
            else if (hintstage == 4 && position.Z < -30)
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                // hintstage advances at every difficulty, but only difficultly 0 gets this line;
                // otherwise the call falls through to the empty string, which ends the sequence at
                // stage 5.
                if (difficultly == 0)
                    return "Knocked down, the tree could be a bridge...";
            }

            return "";
        }

        /// <summary>
        /// Art objects with animate set, plus log and pillar, get their animation advanced with a
        /// world matrix of yaw by angle followed by translation to position.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (Object ob in artobjects)
            {
                if (ob.animate)
                {
                    ob.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(ob.angle, 0, 0) * Matrix.CreateTranslation(ob.position));
                }
            }
            log.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(log.angle, 0, 0) * Matrix.CreateTranslation(log.position));
            pillar.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(pillar.angle, 0, 0) * Matrix.CreateTranslation(pillar.position));

            // The plate drops 0.01 per call, not per elapsed time: from -20 it gets past -21.5
            // after about 150 calls, and then the pillar gets action 1 at difficultly 0 or action
            // 2 otherwise, but only if it is still at action 0.
            if (onplate)
            {
                if (plate.position.Y > -21.5f)
                {
                    plate.position.Y -= .01f;
                }
                else if (pillar.action == 0)
                {
                    if(difficultly == 0)
                        pillar.startAction(1, false);
                    else
                        pillar.startAction(2, false);
                }
            }
        }

        /// <summary>
        /// Draws the bridge with its own world matrix so it can tilt: pitch by bridge.angle, then
        /// translation to bridge.position, built in free's matrixa, matrixb and matrixc and set on
        /// NWorld.
        /// </summary>
        void drawBridge()
        {
            Matrix.CreateFromYawPitchRoll(0, bridge.angle, 0, out free.matrixa);
            Matrix.CreateTranslation(ref bridge.position, out free.matrixb);
            Matrix.Multiply(ref free.matrixa, ref free.matrixb, out free.matrixc);

            NWorld.SetValue(free.matrixc);

            foreach (ModelMesh mesh in bridge.model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    graphics.GraphicsDevice.SetVertexBuffer(meshPart.VertexBuffer);
                    graphics.GraphicsDevice.Indices = meshPart.IndexBuffer;

                    // The texture is bound only in the normal pass; the shadow map pass skips it.
                    if(!drawShadowMap)
                        NTexture.SetValue(meshPart.Effect.Parameters["Texture"].GetValueTexture2D());
                    
                    normalEffect.CurrentTechnique.Passes[0].Apply();
                    graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.NumVertices,
                                                   meshPart.StartIndex, meshPart.PrimitiveCount);
                }
            }
        }

        /// <summary>
        /// Draws nothing unless the player is in one of the two world rectangles, at z below 0, or
        /// above y = 9. When it draws, the fixed objects, pillar, log and bridge always go out,
        /// while the plate and art objects are culled by distance or by angleDiff against face.
        /// </summary>
        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            float anglebuffer = 1.5f;
            if (inRect(100, 0, 30, 20, position.X, position.Z) || position.Z < 0 || position.Y > 9 || inRect(180, 0, 20, 20, position.X, position.Z))
            {
                for (int i = 1; i < alwaysobjects.Length; i++)
                {
                    drawSomeObject(ref alwaysobjects[i], ref gameTime);
                }
                drawBillboardModel(ref alwaysobjects[0].model, ref gameTime);

                drawSomeObject(ref pillar, ref gameTime);
                drawSomeObject(ref log, ref gameTime);
                drawBridge();
                // The plate shows within 10 units, or when angleDiff against face is under
                // anglebuffer.
                if (distanceIgnoreY(ref position, ref plate.position) < 10 || angleDiff(ref position, ref plate.position, face) < anglebuffer)
                {
                    drawSomeObject(ref plate, ref gameTime);
                }

                for (int i = 0; i < artobjects.Length; i++)
                {
                    float dist = distanceIgnoreY(ref position, ref artobjects[i].position);
                    // In the shadow pass objects up to 25 away are drawn; in any pass, those
                    // within 15 or with angleDiff under anglebuffer are drawn.
                    if (((drawShadowMap && dist < 25) || (distanceIgnoreY(ref position, ref artobjects[i].position) < 15 || angleDiff(ref position, ref artobjects[i].position, face) < anglebuffer)))
                    {
                        drawSomeObject(ref artobjects[i], ref gameTime);
                    }
                }

                // Water is drawn after all solid objects.
                drawWater(ref gameTime, new Vector3(-10, -40, -80), new Vector2(310, 80), camPos);
            }
        }
    }
}
