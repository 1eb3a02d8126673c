/*
 * Builds and runs one puzzle world. LoadContent lays out collision rectangles, platforms,
 * interactive objects and scattered trees around ox and oy, and linkLevel then picks water
 * channels, gates, route switches and pedestals out of the object arrays it is given. During play,
 * heightmap and mapCollision read platform states to answer movement queries. The two tryInteract
 * overloads turn presses into platform toggles, colour choices, water route changes and pedestal
 * updates, and Update animates water, switches and flowers. Four route switches steer water to
 * four flower nodes, and matching each touchable pedestal's flower to its end counterpart opens
 * the maze gate.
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
    /// <summary>
    /// LoadContent must run before linkLevel, because linkLevel's checkFlowers(2, true) reads
    /// trees[activeflower * 4].model. Update, Draw and both tryInteract overloads use arrays that
    /// only those two methods fill.
    /// </summary>
    class WorldFive : World
    {
        //World objects
        Object[] platforms, trees, objects;
        /// <summary>
        /// One array of rectangles per height band, chosen in mapCollision by (int)(y / 10): index
        /// 0 for y below 10, 1 for 10 up to 20, and 2 for 20 up to 30.
        /// </summary>
        CollisionObject[][] blocks;
        /// <summary>
        /// Rectangles that block only while a related platform or the lift is in a given state. For
        /// example, specialBlocks[0] covers local x 10 to 20 and z 60 to 70, centred on
        /// platforms[0] at local (15, 65).
        /// </summary>
        CollisionObject[] specialBlocks;
        Model world;

        //World Specific Variables
        int activeflower;
        /// <summary>
        /// water holds every tile with id 9 taken from tileobjects. switches holds turn1 to turn4
        /// at indices 0 to 3, and turnwaters reads switches[1] to switches[3] to choose a branch at
        /// each fork.
        /// </summary>
        Object[] water, switches;
        /// <summary>
        /// Each of these is set in linkLevel when an object with the matching id or identifier is
        /// found. Update and tryInteract use them directly, so linkLevel must find every one.
        /// </summary>
        Object mazewheel, mazeswitch, worldgate, mazegate;
        /// <summary>
        /// cylinders 0 to 3 are the touchable pedestals cyl1 to cyl4, and 4 to 7 are their end
        /// counterparts endcyl1 to endcyl4. cylflowers holds a flower at the same index, so
        /// pedestal i matches when cylflowers[i].id equals cylflowers[i + 4].id.
        /// </summary>
        Object[] cylinders, cylflowers;

        /// <summary>
        /// mapflowers[node - 1] holds sixteen flowers scattered within 4 units of cylinders[node -
        /// 1]. checkFlowers shows or hides one node's set at a time.
        /// </summary>
        Object[][] mapflowers; //Each map node has more than one flower

        /// <summary>
        /// Tints written to watercolorShift when the selector objects 15, 16 or 17 is touched, in
        /// that order.
        /// </summary>
        Vector3 orangeWater = new Vector3(1, 0.8f, 0.2f), purpleWater = new Vector3(1, 0.4f, 1), whiteWater = new Vector3(1, 1, 1);


        /// <summary>
        /// Nothing is set up here. The fields stay unset until LoadContent and linkLevel run.
        /// </summary>
        public WorldFive(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm)
            : base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
        }

        public override void LoadContent()
        {
            // hintstage indexes the hint progression used by getText and getTip, and 0 is the start.
            hintstage = 0;
            // Local coordinates in this class are offsets from these two values: x adds ox and z
            // adds oy. For example, blocks[0][0] starts at world (30, -100).
            ox = 30;
            oy = -100;

            // Normalising (1, 0, 1) gives a length of 1, with X and Z about 0.707 each.
            windDir = new Vector3(1, 0, 1);
            windDir.Normalize();
            windStr = 0.06f;
            windSpeed = 0.8f;

            //Initialize varaibles
            activeflower = 0;

            // Band 0 has 28 rectangles. Every slot is created and filled before use, and
            // mapCollision walks the whole array, so the array size must match the makeRect calls.
            blocks = new CollisionObject[3][];
            blocks[0] = new CollisionObject[28];
            for (int i = 0; i < blocks[0].Length; i++)
            {
                blocks[0][i] = new CollisionObject();
            }

            blocks[0][0].makeRect(ox, oy, 20, 25);
            blocks[0][1].makeRect(ox + 20, oy - 10, 15, 10);
            blocks[0][2].makeRect(ox + 35, oy - 10, 25, 5);
            blocks[0][3].makeRect(ox + 60, oy - 10, 5, 15);
            blocks[0][4].makeRect(ox + 40, oy, 100, 11);
            blocks[0][5].makeRect(ox, oy + 25, 10, 15);
            blocks[0][6].makeRect(ox, oy + 40, 6, 13);
            blocks[0][7].makeRect(ox - 10, oy + 50, 10, 10);
            blocks[0][8].makeRect(ox, oy + 60, 10, 15);
            blocks[0][9].makeRect(ox + 14, oy + 40, 3, 20);
            blocks[0][10].makeRect(ox - 10, oy + 70, 10, 30);
            blocks[0][11].makeRect(ox + 10, oy + 80, 10, 17);
            blocks[0][12].makeRect(ox + 19, oy + 60, 12, 30);
            blocks[0][13].makeRect(ox + 30, oy + 25, 10, 55);
            blocks[0][14].makeRect(ox + 25, oy + 47, 10, 6);
            blocks[0][15].makeRect(ox + 40, oy + 20, 10, 20);

            blocks[0][16].makeRect(ox + 40, oy + 40, 20, 30);
            blocks[0][17].makeRect(ox + 80, oy + 70, 10, 10);
            blocks[0][18].makeRect(ox + 80, oy + 90, 10, 10);
            blocks[0][19].makeRect(ox + 69, oy + 40, 31, 30);
            blocks[0][20].makeRect(ox + 89, oy + 30, 13, 10);
            blocks[0][21].makeRect(ox + 109, oy + 30, 21, 70);

            blocks[0][22].makeRect(ox + 139, oy + 20, 10, 10);
            blocks[0][23].makeRect(ox + 110, oy + 10, 30, 10);
            blocks[0][24].makeRect(ox + 60.5f, oy + 10, 50, 10);
            blocks[0][25].makeRect(ox + 15, oy + 30, 15, 10);
            blocks[0][26].makeRect(ox + 40, oy + 20, 20, 2);
            blocks[0][27].makeRect(ox + 72.5f, oy + 20, 7.5f, 11);
            // Band 1 is tested for y from 10 up to 20. Some of its rectangles repeat band 0 areas,
            // such as the strip starting at ox + 40, oy.
            blocks[1] = new CollisionObject[8];
            for (int i = 0; i < blocks[1].Length; i++)
            {
                blocks[1][i] = new CollisionObject();
            }

            blocks[1][0].makeRect(ox + 40, oy, 70, 11);
            blocks[1][1].makeRect(ox + 40, oy + 19, 61, 51);
            blocks[1][2].makeRect(ox + 110, oy + 10, 12, 10);
            blocks[1][3].makeRect(ox + 119, oy + 20, 10, 40);
            blocks[1][4].makeRect(ox + 100, oy + 58, 20, 2);
            blocks[1][5].makeRect(ox + 109, oy + 30, 2, 20);
            blocks[1][6].makeRect(ox + 100, oy + 70, 10, 10);
            blocks[1][7].makeRect(ox + 50, oy + 40, 11, 30);

            // Band 2 is tested for y of 20 and up, and it holds only four rectangles.
            blocks[2] = new CollisionObject[4];
            for (int i = 0; i < blocks[2].Length; i++)
            {
                blocks[2][i] = new CollisionObject();
            }
            blocks[2][0].makeRect(ox + 90, oy + 30, 11, 40);
            blocks[2][1].makeRect(ox + 109, oy + 30, 10, 40);
            blocks[2][2].makeRect(ox + 100, oy + 70, 10, 10);
            blocks[2][3].makeRect(ox + 40, oy + 19, 61, 51);

            // Fifteen toggled rectangles. Indices 0 to 8 and 11 follow one platform each, 9 and 12
            // follow platforms[20] on different bands, and 10, 13 and 14 follow the height of
            // platforms[15].
            specialBlocks = new CollisionObject[15];
            for (int i = 0; i < specialBlocks.Length; i++)
            {
                specialBlocks[i] = new CollisionObject();
            }

            specialBlocks[0].makeRect(ox + 10, oy + 60, 10, 10);
            specialBlocks[1].makeRect(ox + 6, oy + 50, 10, 10);
            specialBlocks[2].makeRect(ox + 6, oy + 40, 10, 10);
            specialBlocks[3].makeRect(ox + 17, oy + 50, 10, 10);
            specialBlocks[4].makeRect(ox + 17, oy + 40, 10, 10);
            specialBlocks[5].makeRect(ox + 60, oy + 40, 10, 30);
            specialBlocks[6].makeRect(ox + 80, oy + 30, 10, 10);
            specialBlocks[7].makeRect(ox + 40, oy + 10, 20, 10);
            specialBlocks[8].makeRect(ox + 60, oy + 10, 10, 10);

            specialBlocks[9].makeRect(ox + 100, oy + 30, 10, 10);
            specialBlocks[10].makeRect(ox + 100, oy + 60, 10, 10);
            specialBlocks[11].makeRect(ox + 80, oy + 80, 10, 10);
            specialBlocks[12].makeRect(ox + 100, oy + 40, 10, 10);
            specialBlocks[13].makeRect(ox + 100, oy + 69.5f, 10, 10);
            specialBlocks[14].makeRect(ox + 100, oy + 50, 10, 10);


            // Draw passes this model to drawBillboardModel itself, and only when the viewer is
            // inside the level's draw area.
            world = content.Load<Model>("models/tiles/world_five");



            // The list of platforms started with RISE below is repeated in reload, so both places
            // must change together.
            platforms = new Object[21];
            platforms[0] = new Object(new Vector3((ox + 15), 0, oy + 65), 0, 501);
            platforms[1] = new Object(new Vector3((ox + 10), 0, oy + 55), 0, 501);
            platforms[2] = new Object(new Vector3((ox + 10), 0, oy + 45), 0, 501);
            platforms[3] = new Object(new Vector3((ox + 21), 0, oy + 55), 0, 501);
            // On difficulty 0, platforms[4] sits 55 units below ground and its switch objects[3]
            // is placed 50 below. tryInteract tests objects[3] only on difficulty 1.
            if (difficultly == 0)
                platforms[4] = new Object(new Vector3((ox + 21), -55f, oy + 45), 0, 501);
            else
                platforms[4] = new Object(new Vector3((ox + 21), 0, oy + 45), 0, 501);

            platforms[5] = new Object(new Vector3((ox + 65), 10, oy + 15), MathHelper.PiOver2, 501);

            platforms[6] = new Object(new Vector3((ox + 105), 10, oy + 15), MathHelper.PiOver2, 501);
            platforms[7] = new Object(new Vector3((ox + 84), 0, oy + 35), 0, 501);
            platforms[8] = new Object(new Vector3((ox + 105), 10, oy + 25), 0, 501);
            platforms[9] = new Object(new Vector3((ox + 114), 10, oy + 26), MathHelper.PiOver2, 501);
            platforms[10] = new Object(new Vector3((ox + 115), 10, oy + 35), 0, 501);
            platforms[11] = new Object(new Vector3((ox + 115), 10, oy + 45), 0, 501);
            platforms[12] = new Object(new Vector3((ox + 115), 10, oy + 55), 0, 501);
            platforms[13] = new Object(new Vector3((ox + 106), 10, oy + 54), MathHelper.PiOver2, 501);
            platforms[14] = new Object(new Vector3((ox + 105), 20, oy + 55), 0, 501);
            platforms[15] = new Object(new Vector3((ox + 105), 20, oy + 65), 0, 501);

            platforms[16] = new Object(new Vector3((ox + 85), 0, oy + 85), MathHelper.PiOver2, 501);
            platforms[17] = new Object(new Vector3((ox + 65), 0, oy + 55), 0, 504);
            platforms[18] = new Object(new Vector3((ox + 85), 10, oy + 15), MathHelper.PiOver2, 504);
            platforms[19] = new Object(new Vector3((ox + 50), 0, oy + 15), MathHelper.Pi * 1.5f, 503);
            platforms[20] = new Object(new Vector3((ox + 105), 0, oy + 40), MathHelper.Pi, 503);

            for (int i = 0; i < platforms.Length; i++)
                ol.loadObject(false, ref platforms[i]);

            // Platforms 6, 8 to 15 and 18 are not started here and keep the action they were
            // created with.
            platforms[0].startAction(Object.RISE, false);
            platforms[1].startAction(Object.RISE, false);
            platforms[2].startAction(Object.RISE, false);
            platforms[3].startAction(Object.RISE, false);
            platforms[4].startAction(Object.RISE, false);

            platforms[5].startAction(Object.RISE, false);

            platforms[7].startAction(Object.RISE, false);

            platforms[16].startAction(Object.RISE, false);
            platforms[17].startAction(Object.RISE, false);

            platforms[19].startAction(Object.RISE, false);
            platforms[20].startAction(Object.RISE, false);

            // Difficulty 0 needs one more slot for objects[18]. The loops below and in Update,
            // Draw and mapCollision walk objects.Length, so the size and the conditional
            // assignment must agree.
            if (difficultly == 0)
                objects = new Object[19];
            else
                objects = new Object[18];


            // Objects 0 to 6 are toggles, and each tryInteract branch for them flips one or more
            // platforms.
            objects[0] = new Object(new Vector3(ox + 18, 0, oy + 73), MathHelper.PiOver2, 509);
            objects[1] = new Object(new Vector3(ox + 2, 0, oy + 56), MathHelper.Pi, 509);
            objects[2] = new Object(new Vector3(ox + 26, 0, oy + 57), 0, 509);
            if (difficultly == 0)
                objects[3] = new Object(new Vector3(ox + 18, -50, oy + 43), 0, 509);
            else
                objects[3] = new Object(new Vector3(ox + 26, 0, oy + 43), 0, 509);
            objects[4] = new Object(new Vector3(ox + 55, 0, oy - 2), 0, 509);
            objects[5] = new Object(new Vector3(ox + 130, 0, oy + 25), 0, 509);
            objects[6] = new Object(new Vector3(ox + 82, 15, oy + 12), MathHelper.Pi, 509);

            // Objects 7 to 10 each start their partner at index + 4 (11 to 14) once their own rise
            // animation is done, as Update shows.
            objects[7] = new Object(new Vector3(ox + 1, -1, oy + 85), MathHelper.Pi, 506);
            objects[8] = new Object(new Vector3(ox + 45, -1, oy + 71), MathHelper.PiOver2, 506);
            objects[9] = new Object(new Vector3(ox + 74, -1, oy + 25), 0, 506);
            objects[10] = new Object(new Vector3(ox + 90, -1, oy + 97), MathHelper.Pi, 506);

            objects[11] = new Object(new Vector3(ox - 3, 1, oy + 85), MathHelper.PiOver2 + MathHelper.Pi, 505);
            objects[12] = new Object(new Vector3(ox + 45, 1, oy + 68), MathHelper.Pi, 505);
            objects[13] = new Object(new Vector3(ox + 77, 1, oy + 25), MathHelper.PiOver2, 505);
            objects[14] = new Object(new Vector3(ox + 86, 1, oy + 97), MathHelper.PiOver2, 505);

            //top
            objects[15] = new Object(new Vector3(ox + 91, -1, oy + 73), MathHelper.Pi, 508);
            // Together with objects[15], these are the colour selectors. Trees 0 to 11 stand
            // beside them in groups of four at z 72, 75 and 78.
            objects[16] = new Object(new Vector3(ox + 91, -1, oy + 76), MathHelper.Pi, 508);
            objects[17] = new Object(new Vector3(ox + 91, -1, oy + 79), MathHelper.Pi, 508);

            // No code here indexes objects[18] directly, so it only takes part in the loops over
            // all objects.
            if (difficultly == 0)
                objects[18] = new Object(new Vector3(ox + 85, 0, oy + 100), MathHelper.PiOver2, 520);


            // Objects at angle 0 or Pi take the two-argument call, and all others pass an extra
            // true. The comparisons are exact, so an angle such as PiOver2 + Pi takes the second
            // branch.
            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].angle == MathHelper.Pi || objects[i].angle == 0)
                    ol.loadObject(true, ref objects[i]);
                else
                    ol.loadObject(true, ref objects[i], true);
            }

            // The generator is unseeded, so tree placement and rotation differ on each run.
            var rand = new Random();

            trees = new Object[100];
            int v = 0;

            // The first twelve trees form three groups of four with ids 514, 515 and 516.
            // tryInteract and checkFlowers borrow their models through trees[0], trees[4] and
            // trees[8], so those indices must keep those ids.
            trees[0] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 72 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 514);
            trees[1] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 72 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 514);
            trees[2] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 72 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 514);
            trees[3] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 72 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 514);
            trees[4] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 75 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 515);
            trees[5] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 75 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 515);
            trees[6] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 75 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 515);
            trees[7] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 75 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 515);
            trees[8] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 78 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 516);
            trees[9] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 78 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 516);
            trees[10] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 78 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 516);
            trees[11] = new Object(new Vector3(ox + 90 + (float)rand.NextDouble() * 2, -1, oy + 78 + (float)rand.NextDouble() * 2), (float)rand.NextDouble() * MathHelper.TwoPi, 516);
            // Three trees at set positions with id 518 and random rotation.
            trees[12] = new Object(new Vector3(ox + 105, -1, oy + 95), (float)rand.NextDouble() * MathHelper.TwoPi, 518);
            trees[13] = new Object(new Vector3(ox + 98, -1, oy + 85), (float)rand.NextDouble() * MathHelper.TwoPi, 518);
            trees[14] = new Object(new Vector3(ox + 108, -1, oy + 90), (float)rand.NextDouble() * MathHelper.TwoPi, 518);
            v = 15;


            // Rejection sampling fills slots 15 to 99. i runs from -50 to 169 and j from -70 to
            // 99, and a point inside any excluded area is drawn again. If the excluded areas
            // covered the whole range, the loop would not end.
            while (v < 100)
            {
                var i = rand.Next(220) - 50;
                var j = rand.Next(170) - 70;

                if (!inRect(0, 40, 40, 40, i, j) && !inRect(40, 10, 70, 10, i, j) && !inRect(60, 40, 10, 30, i, j) && !inRect(80, 30, 10, 10, i, j) && !inRect(100, 10, 20, 60, i, j) && !inRect(80, 70, 13, 30, i, j) && !inRect(30, 60, 10, 15, i, j)
                 && !inRect(60, 20, 80, 20, i, j) && !inRect(50, 5, 50, 20, i, j) && !inRect(0, 0, 30, 40, i, j) && !inRect(20, 70, 80, 30, i, j) && !inRect(30, -5, 30, 5, i, j))
                {
                    // rand.Next(2) returns 0 or 1, so each accepted tree gets id 517 or 518.
                    trees[v] = new Object(new Vector3(ox + i, -1, oy + j), (float)rand.NextDouble() * MathHelper.TwoPi, 517 + rand.Next(2));
                    v++;
                }
            }

            // Every slot is filled by now, because the loop above only ends when v reaches 100.
            for (int i = 0; i < trees.Length; i++)
            {
                ol.loadObject(true, ref trees[i]);
            }

        }

        /// <summary>
        /// Wires the level up from the objects it is given. The water, switch and cylinder arrays
        /// must be filled before turnwaters and switchWaterRoute run, because both read them.
        /// </summary>
        public override void linkLevel(ref Object[] tileobjects, ref Object[] norobjects)
        {
            //Setup The various objects.
            int i = 0;

            // Twenty-one slots for water tiles. The counter i only advances here and is reset
            // before the next loop.
            water = new Object[21];
            for (int j = 0; j < tileobjects.Length; j++)
            {
                // Each water tile is stored. Tiles with an identifier start at Y -5 with action 1,
                // and turnwaters below then decides which of them rise. Other tiles are matched
                // only by the gate identifiers.
                if (tileobjects[j].id == 9) //water id
                {
                    water[i++] = tileobjects[j];
                    if (tileobjects[j].identifier != "")
                    {
                        tileobjects[j].action = 1;
                        tileobjects[j].position.Y = -5;
                    }
                }
                else if (tileobjects[j].identifier == "worldgate")
                {
                    worldgate = tileobjects[j];
                }
                else if (tileobjects[j].identifier == "mazegate")
                {
                    mazegate = tileobjects[j];
                }
            }

            i = 0;
            switches = new Object[4];
            for (int j = 0; j < norobjects.Length; j++)
            {
                // The wheel is lifted 2 units here, and reload does not touch it again.
                if (norobjects[j].id == 505)//Water Maze Thingy
                {
                    mazewheel = norobjects[j];
                    mazewheel.position.Y += 2;
                }
                else if (norobjects[j].id == 506)//Water Thingy Flag
                {
                    mazeswitch = norobjects[j];
                }

                // turnN goes to switches[N - 1], which are the indices turnwaters and
                // switchWaterRoute rely on.
                switch (norobjects[j].identifier)
                {
                    case "turn1":
                        switches[0] = norobjects[j];
                        break;
                    case "turn2":
                        switches[1] = norobjects[j];
                        break;
                    case "turn3":
                        switches[2] = norobjects[j];
                        break;
                    case "turn4":
                        switches[3] = norobjects[j];
                        break;
                }
            }

            i = 0;
            cylinders = new Object[8];
            cylflowers = new Object[8];
            // Each pedestal gets a flower at its own position with id -1, and the real ids are
            // assigned after the water setup.
            for (int j = 0; j < norobjects.Length; j++)
            {
                switch (norobjects[j].identifier)
                {
                    case "cyl1":
                        cylinders[0] = norobjects[j];
                        cylflowers[0] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "cyl2":
                        cylinders[1] = norobjects[j];
                        cylflowers[1] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "cyl3":
                        cylinders[2] = norobjects[j];
                        cylflowers[2] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "cyl4":
                        cylinders[3] = norobjects[j];
                        cylflowers[3] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "endcyl1":
                        cylinders[4] = norobjects[j];
                        cylflowers[4] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "endcyl2":
                        cylinders[5] = norobjects[j];
                        cylflowers[5] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "endcyl3":
                        cylinders[6] = norobjects[j];
                        cylflowers[6] = new Object(norobjects[j].position, 0, -1);
                        break;
                    case "endcyl4":
                        cylinders[7] = norobjects[j];
                        cylflowers[7] = new Object(norobjects[j].position, 0, -1);
                        // On difficulty 0, the fourth end pedestal and its flower are hidden, and
                        // interactCylinder then opens the gate without the fourth match.
                        if (difficultly == 0)
                        {
                            cylinders[7].alive = false;
                            cylflowers[7].alive = false;
                        }
                        break;
                }
            }

            //Setup water routes
            turnwaters("wr1", true);
            // This must follow the turnwaters call above, which picks branches from the current
            // switches. turn2 acts only if wr1 now reads as up. mapflowers is still null at this
            // point, so turnwater's checkFlowers calls do nothing and the explicit calls below set
            // every node.
            switchWaterRoute("turn2");



            // The four touchable pedestals all start at 514, and the end pedestals at 516, 515,
            // 514 and 516. This means pedestal index 2 already matches index 6 at the start.
            cylflowers[0].id = cylflowers[1].id = cylflowers[2].id = cylflowers[3].id = 514;
            cylflowers[4].id = 516;
            cylflowers[5].id = 515;
            cylflowers[6].id = 514;
            cylflowers[7].id = 516;

            // The four end flowers are set to Y 3 and stay there, because Update only moves
            // cylflowers 0 to 3, between heights 0 and 2.
            for (int j = 0; j < 8; j++)
            {
                ol.loadObject(false, ref cylflowers[j]);
                if (j >3)
                {
                    cylflowers[j].position.Y = 3;
                }
            }

            //Load map flowers here

            mapflowers = new Object[4][];
            // cylinders[0] to cylinders[3] are read here, so all four touchable pedestals must
            // have been found. For example, a pedestal at X 50 gets flowers with X between 46 and
            // 54.
            var rand = new Random();
            for (int j = 0; j < 4; j++)
            {
                mapflowers[j] = new Object[16];
                for (int k = 0; k < mapflowers[j].Length; k++)
                {
                    mapflowers[j][k] = new Object(new Vector3(cylinders[j].position.X + (float)rand.NextDouble() * 8 - 4, 0.1f, cylinders[j].position.Z + (float)rand.NextDouble() * 8 - 4), (float)rand.NextDouble() * MathHelper.TwoPi, 514);
                    ol.loadObject(false, ref mapflowers[j][k]);
                }
            }

            // Node 2 starts with flowers in the current colour, and the other three nodes start
            // hidden.
            checkFlowers(1, false);
            checkFlowers(2, true);
            checkFlowers(3, false);
            checkFlowers(4, false);

            if (difficultly == 0)
                cylflowers[7].alive = false;

        }

        /// <summary>
        /// Returns the ground height at a world point, working in local coordinates. platforms[20]
        /// selects its ramp: FALL gives heights 0 to 10 over 20 units of z, RISE gives 10 to 20,
        /// and any other action falls through. On the lift square the height is
        /// platforms[15].position.Y, which mapCollision lowers while the player stands there.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            float lx = x - ox, lz = z - oy, ly = y;

            // Each ramp is linear in one axis. Here lz 60 gives 5, lz 65 gives 2.5 and lz 70 gives
            // 0. The next ramps rise from 0 to 10 along x, from 10 to 15, and fall from 15 to 10.
            if (inRect(60, 60, 10, 10, lx, lz))
                ly = 5 - 5f * (lz - 60) / 10f;
            else if (inRect(60, 40, 10, 10, lx, lz))
                ly = 5f * (lz - 40) / 10f;
            else if (inRect(40, 10, 20, 10, lx, lz))
                ly = 10f * (lx - 40) / 20f;
            else if (inRect(70, 10, 10, 10, lx, lz))
                ly = 10 + 5f * (lx - 70) / 10f;
            else if (inRect(90, 10, 10, 10, lx, lz))
                ly = 15 - 5f * (lx - 90) / 10f;

            else if (platforms[20].action == Object.FALL && inRect(100, 30, 10, 20, lx, lz))
                ly = 10f * (lz - 30) / 20f;
            else if (platforms[20].action == Object.RISE && inRect(100, 30, 10, 20, lx, lz))
                ly = 10 + 10f * (lz - 30) / 20f;

            else if (inRect(100, 60, 10, 10, lx, lz))
                ly = platforms[15].position.Y;

            else
                ly = 5 * (int)(Math.Round(ly) / 5);

            // Outside every special area, y is rounded, divided by 5 and cast to int, which
            // truncates toward zero. For example, 12.4 rounds to 12, 12 / 5 is 2.4, the cast gives
            // 2, and the result is 10. An input of -3 gives -0.6, which casts to 0.
            return ly;
        }

        /// <summary>
        /// Returns the push from the first circle check that reports a collision. Each later check
        /// runs only while Col is still zero, so earlier checks take priority. The method also
        /// changes state, because standing on the lift square sinks platforms[15].
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 Col = Vector2.Zero;
            Vector3 Loc = new Vector3(x, y, z);
            float lx = x - ox, lz = z - oy;
            // Example: y 15 gives level 1, so the eight rectangles in blocks[1] are tested. A y of
            // 30 or more would index past the three bands.
            int level = (int)(y / 10);

            //first check objects
            //water cylinders (top either y = 0 or y = 20)
            if (y == 0)
                for (int i = 0; i < objects.Length && Col == Vector2.Zero; i++)
                {
                    // Objects block only at exactly y 0. The circle test is skipped for objects
                    // whose squared distance is more than 1.5 times their safe distance squared.
                    if (Vector3.DistanceSquared(Loc, objects[i].position) <= objects[i].getSafeDistanceSqrd() * 1.5f)
                    Col = objects[i].checkCollisionCircle(x, z, rad, oldx, oldz);
                }

            if (Col == Vector2.Zero)
            {
                // The lift square acts as a wall when the lift is away from the player's level:
                // below 19 while the player is at 20, or above 1 while the player is at 0.
                if (platforms[15].position.Y < 19 && y == 20 || platforms[15].position.Y > 1 && y == 0)
                    Col = specialBlocks[10].checkCollisionCircle(x, z, rad, oldx, oldz);
                else if (inRect(100, 60, 10, 10, lx, lz) && ((y == 20 && lz > 62) || y < 20)) //y==0
                {
                    // Standing on the lift square sinks it by 0.03 per call, clamped at 0. From 20
                    // this takes about 667 calls, and reload puts it back at 20.
                    platforms[15].position.Y -= .03f; //prevent shorting the top
                    if (platforms[15].position.Y < 0)
                        platforms[15].position.Y = 0;
                }

                // The squares beyond and before the lift, at local z 69.5 and 50, block while the
                // lift is off the ground and below 20, respectively.
                if (Col == Vector2.Zero && platforms[15].position.Y > 1)
                    Col = specialBlocks[13].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (Col == Vector2.Zero && platforms[15].position.Y < 20)
                    Col = specialBlocks[14].checkCollisionCircle(x, z, rad, oldx, oldz);
            }


            //then check out main blocks
            for (int i = 0; i < blocks[level].Length && Col == Vector2.Zero; i++)
                Col = blocks[level][i].checkCollisionCircle(x, z, rad, oldx, oldz);


            //finally check platforms
            if (Col == Vector2.Zero)
            {
                // Each of platforms 0 to 4 blocks its own square while its action is RISE.
                if (platforms[0].action == Object.RISE)
                    Col = specialBlocks[0].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (Col == Vector2.Zero && platforms[1].action == Object.RISE)
                    Col = specialBlocks[1].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (Col == Vector2.Zero && platforms[2].action == Object.RISE)
                    Col = specialBlocks[2].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (Col == Vector2.Zero && platforms[3].action == Object.RISE)
                    Col = specialBlocks[3].checkCollisionCircle(x, z, rad, oldx, oldz);
                if (Col == Vector2.Zero && platforms[4].action == Object.RISE)
                    Col = specialBlocks[4].checkCollisionCircle(x, z, rad, oldx, oldz);

                if (Col == Vector2.Zero && platforms[17].action == Object.RISE)
                    Col = specialBlocks[5].checkCollisionCircle(x, z, rad, oldx, oldz);

                if (Col == Vector2.Zero && platforms[7].action == Object.RISE)
                    Col = specialBlocks[6].checkCollisionCircle(x, z, rad, oldx, oldz);
                // specialBlocks[8] blocks only above band 0, and only while platforms[5] is not
                // falling.
                if (Col == Vector2.Zero && level > 0 && platforms[5].action != Object.FALL) //only thing on lvl 2
                    Col = specialBlocks[8].checkCollisionCircle(x, z, rad, oldx, oldz);
                // platforms[19]'s square blocks only after its rise animation has finished, not
                // while it is still moving.
                if (Col == Vector2.Zero && platforms[19].action == Object.RISE && platforms[19].animDone())
                    Col = specialBlocks[7].checkCollisionCircle(x, z, rad, oldx, oldz);

                if (Col == Vector2.Zero && platforms[16].action != Object.FALL)
                    Col = specialBlocks[11].checkCollisionCircle(x, z, rad, oldx, oldz);

                // World z -50 is local 50, because oy is -100. Which of specialBlocks[9] and
                // specialBlocks[12] blocks depends on the band and on whether platforms[20] is
                // rising or falling.
                if (Col == Vector2.Zero && z <= -50)
                {
                    if ((level == 0 && platforms[20].action == Object.RISE) || (level == 1 && platforms[20].action == Object.FALL))
                        Col = specialBlocks[9].checkCollisionCircle(x, z, rad, oldx, oldz);
                }

                if (Col == Vector2.Zero && z >= -50)
                {
                    if ((level == 1 && platforms[20].action == Object.RISE) || (level == 2 && platforms[20].action == Object.FALL))
                        Col = specialBlocks[12].checkCollisionCircle(x, z, rad, oldx, oldz);
                }

            }

            return Col;
        }

        /// <summary>
        /// The camera is never blocked in this world.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            return Vector2.Zero;
        }

        /// <summary>
        /// Marks map entries active: all twenty map[j][0] entries plus the listed ones. map must
        /// have at least 20 outer arrays and reach map[11][1].
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            for (int j = 0; j < 20; j++)
                map[j][0].active = true;

            //main island
            map[6][1].active = true;
            map[6][2].active = true;
            map[6][3].active = true;

            //bridge
            map[7][1].active = true;
            map[7][2].active = true;
            map[7][3].active = true;
            map[7][4].active = true;

            //stinger section
            map[8][1].active = true;
            map[8][2].active = true;
            map[8][3].active = true;

            //upper
            map[11][1].active = true;
        }

        /// <summary>
        /// True when the object is within 4.5 units horizontally and angleDiff from the facing is
        /// under 0.7.
        /// </summary>
        private bool canInteract(Vector3 upos, float face, Vector3 opos)
        {
            if (distanceIgnoreY(ref upos, ref opos) < 4.5f)
            {
                if (angleDiff(ref upos, ref opos, face) < 0.7f)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Tests the objects in a set order and acts only on the first one in reach, so the earlier
        /// branch wins when two are close. Returns false only when no branch matched.
        /// </summary>
        public override bool tryInteract(Vector3 position, float face)
        {
            bool moved = true; //Default to true

            if (canInteract(position, face, objects[0].position))
            {
                // action % 2 + 1 toggles between 1 and 2 and sends 0 to 1. For example, an action
                // of 2 gives 0 + 1 = 1.
                objects[0].startAction(objects[0].action % 2 + 1, false);
                platforms[1].startAction(platforms[1].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[1].position))
            {
                objects[1].startAction(objects[1].action % 2 + 1, false);
                platforms[3].startAction(platforms[3].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[2].position))
            {
                // This switch drives more than one platform, and which ones depends on difficulty:
                // platforms 2 and 1 on difficulty 0, or platforms 2, 0 and 4 otherwise.
                objects[2].startAction(objects[2].action % 2 + 1, false);
                platforms[2].startAction(platforms[2].action % 2 + 1, false);
                if (difficultly == 0)
                    platforms[1].startAction(platforms[1].action % 2 + 1, false);
                else
                {
                    platforms[0].startAction(platforms[0].action % 2 + 1, false);
                    platforms[4].startAction(platforms[4].action % 2 + 1, false);
                }
            }
            else if (difficultly == 1 && canInteract(position, face, objects[3].position))
            {
                // objects[3] is reachable only on difficulty 1, and it toggles platforms 0 and 1
                // together.
                objects[3].startAction(objects[3].action % 2 + 1, false);
                platforms[0].startAction(platforms[0].action % 2 + 1, false);
                platforms[1].startAction(platforms[1].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[4].position))
            {
                objects[4].startAction(objects[4].action % 2 + 1, false);
                platforms[5].startAction(platforms[5].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[5].position))
            {
                objects[5].startAction(objects[5].action % 2 + 1, false);
                platforms[20].startAction(platforms[20].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[6].position))
            {
                objects[6].startAction(objects[6].action % 2 + 1, false);
                platforms[19].startAction(platforms[19].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[7].position) && objects[7].action != Object.RISE)
            {
                // Objects 7 to 10 act only while their action is not RISE, and nothing here resets
                // them, so each works once until reload.
                objects[7].startAction(Object.RISE, false);
                platforms[0].startAction(platforms[0].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[8].position) && objects[8].action != Object.RISE)
            {
                objects[8].startAction(Object.RISE, false);
                platforms[17].startAction(platforms[17].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[9].position) && objects[9].action != Object.RISE)
            {
                objects[9].startAction(Object.RISE, false);
                platforms[7].startAction(platforms[7].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[10].position) && objects[10].action != Object.RISE)
            {
                objects[10].startAction(Object.RISE, false);
                platforms[16].startAction(platforms[16].action % 2 + 1, false);
            }
            else if (canInteract(position, face, objects[15].position))
            {
                // Colour selectors can be used repeatedly. Each sets the tint and the colour
                // index, and it swaps flower models only when the colour actually changes.
                objects[15].startAction(Object.RISE, false);
                watercolorShift = orangeWater;

                if (activeflower != 0)
                {
                    // Every map flower, shown or hidden, takes trees[0]'s model. Flower ids stay
                    // as they are until checkFlowers next raises the node.
                    for (int i = 0; i < mapflowers.Length; i++)
                    {
                        for (int j = 0; j < mapflowers[i].Length; j++)
                        {
                            mapflowers[i][j].model = trees[0].model;
                        }
                    }
                }
                activeflower = 0;
            }
            else if (canInteract(position, face, objects[16].position))
            {
                objects[16].startAction(Object.RISE, false);
                watercolorShift = purpleWater;

                if (activeflower != 1)
                {
                    for (int i = 0; i < mapflowers.Length; i++)
                    {
                        for (int j = 0; j < mapflowers[i].Length; j++)
                        {
                            mapflowers[i][j].model = trees[4].model;
                        }
                    }
                }
                activeflower = 1;
            }
            else if (canInteract(position, face, objects[17].position))
            {
                objects[17].startAction(Object.RISE, false);
                watercolorShift = whiteWater;

                if (activeflower != 2)
                {
                    for (int i = 0; i < mapflowers.Length; i++)
                    {
                        for (int j = 0; j < mapflowers[i].Length; j++)
                        {
                            mapflowers[i][j].model = trees[8].model;
                        }
                    }
                }
                activeflower = 2;
            }
            else
                moved = false; //no match

            return moved;
        }

        /// <summary>
        /// Finds the first channel with this identifier and reports it up when its action is IDLE.
        /// An identifier with no match reports false.
        /// </summary>
        private bool waterup(string id)
        {
            bool up = false;
            foreach (Object obj in water)
                if (obj.identifier == id)
                {
                    if (obj.action == Object.IDLE)
                        up = true;
                    break;
                }
            return up;
        }

        /// <summary>
        /// Sets the first matching channel's action directly, 0 to raise and 1 to lower, and leaves
        /// the height change to Update. The four end channels also show or hide their node's
        /// flowers.
        /// </summary>
        private void turnwater(string id, bool raise)
        {
            foreach (Object obj in water)
                if (obj.identifier == id)
                {
                    if (raise)
                        obj.action = 0;
                    else
                        obj.action = 1;
                    break;
                }

            // Example: lowering wrlr4 hides node 2, which is the flowers around cylinders[1].
            if (id == "wrll3")
                checkFlowers(1, raise);
            else if (id == "wrlr4")
                checkFlowers(2, raise);
            else if (id == "wrrl1")
                checkFlowers(3, raise);
            else if (id == "wrrr2")
                checkFlowers(4, raise);
        }

        /// <summary>
        /// node runs from 1 to 4 and indexes mapflowers[node - 1]. Nothing happens before linkLevel
        /// builds mapflowers. Raising sets each flower to the current colour: with activeflower 1,
        /// each gets id 515 and trees[4].model, and is shown.
        /// </summary>
        private void checkFlowers(int node, bool flowerup)
        {
            if (mapflowers != null)
            {
                if (flowerup)
                {
                    for (int j = 0; j < mapflowers[node - 1].Length; j++)
                    {
                        mapflowers[node - 1][j].id = 514 + activeflower;
                        mapflowers[node - 1][j].model = trees[activeflower * 4].model;
                        mapflowers[node - 1][j].alive = true;
                    }
                }
                else
                {
                    for (int j = 0; j < mapflowers[node - 1].Length; j++)
                    {
                        mapflowers[node - 1][j].alive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Applies raise to id and then to every channel downstream of it, following switches[1] to
        /// switches[3] at each fork. Example: with switches[1] in RISE and switches[2] not, "wr1"
        /// also turns wrl1, wrlr1, wrlr2, wrlr3 and wrlr4.
        /// </summary>
        private void turnwaters(string id, bool raise)
        {
            turnwater(id, raise);
            switch (id)
            {
                case "wl1":
                    turnwater("wl2", raise);
                    break;
                case "wr1":
                    if (switches[1].action == Object.RISE)
                        turnwaters("wrl1", raise);
                    else
                        turnwaters("wrr1", raise);

                    break;
                case "wrl1":
                    if (switches[2].action == Object.RISE)
                        turnwaters("wrll1", raise);
                    else
                        turnwaters("wrlr1", raise);
                    break;
                case "wrr1":
                    turnwater("wrr2", raise);
                    turnwater("wrr3", raise);
                    turnwater("wrr4", raise);

                    if (switches[3].action == Object.RISE)
                        turnwaters("wrrl1", raise);
                    else
                        turnwaters("wrrr1", raise);
                    break;

                case "wrll1":
                    turnwater("wrll2", raise);
                    turnwater("wrll3", raise);
                    break;
                case "wrlr1":
                    turnwater("wrlr2", raise);
                    turnwater("wrlr3", raise);
                    turnwater("wrlr4", raise);
                    break;
                case "wrrl1":
                    turnwater("wrrl2", raise);
                    break;
                case "wrrr1":
                    turnwater("wrrr2", raise);
                    break;
            }
        }

        /// <summary>
        /// index stays -1 if no switch has this identifier, and the indexing below then throws.
        /// turn2 to turn4 only act when the channel feeding their fork is up, so a switch on a dry
        /// branch does nothing.
        /// </summary>
        private void switchWaterRoute(string id)
        {
            int index = -1;
            for (int k = 0; k < switches.Length; k++)
            {
                if (switches[k].identifier == id)
                {
                    index = k;
                    break;
                }
            }

            // turn1 chooses between the wr1 route and the wl1 route, raising one and lowering the
            // other. The wr1 route then follows switches[1] to switches[3] as they stand.
            if (id == "turn1")
            {
                if (switches[index].action == Object.RISE)
                {
                    switches[index].startAction(Object.FALL, false);
                    turnwaters("wr1", true);
                    turnwaters("wl1", false);
                }
                else
                {
                    switches[index].startAction(Object.RISE, false);
                    turnwaters("wr1", false);
                    turnwaters("wl1", true);
                }
            }
            else if (id == "turn2" && waterup("wr1"))
            {
                // turn2 to turn4 mirror turn1. Each flips its own switch and swaps the two
                // branches just below its fork, and deeper forks follow their own switches.
                if (switches[index].action == Object.RISE)
                {
                    switches[index].startAction(Object.FALL, false);
                    turnwaters("wrr1", true);
                    turnwaters("wrl1", false);
                }
                else
                {
                    switches[index].startAction(Object.RISE, false);
                    turnwaters("wrr1", false);
                    turnwaters("wrl1", true);
                }
            }
            else if (id == "turn3" && waterup("wrl1"))
            {
                if (switches[index].action == Object.RISE)
                {
                    switches[index].startAction(Object.FALL, false);
                    turnwaters("wrlr1", true);
                    turnwaters("wrll1", false);
                }
                else
                {
                    switches[index].startAction(Object.RISE, false);
                    turnwaters("wrlr1", false);
                    turnwaters("wrll1", true);
                }
            }
            else if (id == "turn4" && waterup("wrr1"))
            {
                if (switches[index].action == Object.RISE)
                {
                    switches[index].startAction(Object.FALL, false);
                    turnwaters("wrrr1", true);
                    turnwaters("wrrl1", false);
                }
                else
                {
                    switches[index].startAction(Object.RISE, false);
                    turnwaters("wrrr1", false);
                    turnwaters("wrrl1", true);
                }
            }

        }

        /// <summary>
        /// Indexes cylinders by identifier, so an id with no match leaves index at -1 and throws. A
        /// risen pedestal only drops back to IDLE when its flower differs from its end counterpart,
        /// which is index + 4. A lowered pedestal rises only if the channel ending at it is up, and
        /// it copies the current colour.
        /// </summary>
        private void interactCylinder(string id)
        {
            int index = -1;
            for (int k = 0; k < cylinders.Length; k++)
            {
                if (cylinders[k].identifier == id)
                {
                    index = k;
                    break;
                }
            }

            if (cylinders[index].action == Object.RISE)
            {
                if ((id == "cyl1" && cylflowers[0].id !=cylflowers[4].id) || (id=="cyl2" && cylflowers[1].id != cylflowers[5].id) ||
                    (id == "cyl3" && cylflowers[2].id != cylflowers[6].id) || (id == "cyl4" && cylflowers[3].id != cylflowers[7].id))
                    cylinders[index].action = Object.IDLE;
            }
            else if ((id == "cyl1" && waterup("wrll3")) || (id == "cyl2" && waterup("wrlr4")) ||
                    (id == "cyl3" && waterup("wrrl2")) || (id == "cyl4" && waterup("wrrr2")))
            {
                // Example: with activeflower 2, cyl4's flower becomes 516 and matches
                // cylflowers[7]'s starting 516. The gate check after this runs on every touch, and
                // it starts the gate only from IDLE so it is not restarted.
                cylinders[index].action = Object.RISE;
                cylflowers[index].id = 514 + activeflower;
                ol.loadObject(false, ref cylflowers[index]);
            }

            //Open the maze gate when all pedestals match
            if (cylflowers[0].id == cylflowers[4].id && cylflowers[1].id == cylflowers[5].id && cylflowers[2].id == cylflowers[6].id)
                if (cylflowers[3].id == cylflowers[7].id || difficultly == 0)
                    if (mazegate.action == Object.IDLE)
                        mazegate.startAction(Object.RISE, false);
        }

        /// <summary>
        /// Handles touches on named objects: wheelend, any identifier containing turn, and any
        /// containing cyl but not end. Every other identifier returns false, including endcyl ones.
        /// </summary>
        public override bool tryInteract(string identifier)
        {
            bool interacted = false;

            if (identifier == "wheelend")
            {
                // The wheel switch starts only from IDLE. With water at wl2 it rises and opens the
                // world gate. Without water it plays FALL, and Update calls startIdle on it after
                // that finishes.
                if (waterup("wl2"))
                {
                    if (mazeswitch.action == Object.IDLE)
                    {
                        mazeswitch.startAction(Object.RISE, false);
                        worldgate.startAction(Object.RISE, false);
                    }
                }
                else if (mazeswitch.action == Object.IDLE)
                    mazeswitch.startAction(Object.FALL, false);
                interacted = true;
            }
            else if (identifier.Contains("turn"))
            {
                switchWaterRoute(identifier);
                interacted = true;
            }
            else if ((identifier.Contains("cyl") && !identifier.Contains("end")))
            {
                interactCylinder(identifier);
                interacted = true;
            }

            return interacted;
        }

        /// <summary>
        /// Returns platforms, switch objects, water and pedestals to their starting state without
        /// loading content. activeflower, the gates, the wheel and its switch are not changed here.
        /// </summary>
        public override void reload()
        {
            hintstage = 0;
            // Every platform is first started with IDLE and true. Then the same RISE list as
            // LoadContent is applied.
            foreach (Object obj in platforms)
                obj.startAction(Object.IDLE, true);

            platforms[0].startAction(Object.RISE, false);
            platforms[1].startAction(Object.RISE, false);
            platforms[2].startAction(Object.RISE, false);
            platforms[3].startAction(Object.RISE, false);
            platforms[4].startAction(Object.RISE, false);

            platforms[5].startAction(Object.RISE, false);

            platforms[7].startAction(Object.RISE, false);

            platforms[16].startAction(Object.RISE, false);
            platforms[17].startAction(Object.RISE, false);

            platforms[19].startAction(Object.RISE, false);
            platforms[20].startAction(Object.RISE, false);

            // The lift goes back to the top.
            platforms[15].position.Y = 20;

            // Only objects 0 to 14 are reset, so the colour selectors and objects[18] keep their
            // state.
            for (int i = 0; i < 15; i++)
                if (objects[i].animate)
                    objects[i].startIdle();

            // The water and pedestal setup must be done in the same order as in linkLevel, from
            // the switches and channels as linkLevel found them.
            foreach (Object obj in switches)
                obj.startIdle();
            foreach (Object obj in water)
                if (obj.identifier != "")
                    obj.action = 1;
            // mapflowers exists by now, so turnwater also runs checkFlowers for the end channels.
            // The explicit checkFlowers calls below then override every node.
            turnwaters("wr1", true);
            switchWaterRoute("turn2");

            cylflowers[0].id = cylflowers[1].id = cylflowers[2].id = cylflowers[3].id = 514;
            cylflowers[4].id = 516;
            cylflowers[5].id = 515;
            cylflowers[6].id = 514;
            cylflowers[7].id = 516;

            for (int j = 0; j < 8; j++)
            {
                ol.loadObject(false, ref cylflowers[j]);
                if (j > 3)
                {
                    cylflowers[j].position.Y = 3;
                }
            }

            checkFlowers(1, false);
            checkFlowers(2, true);
            checkFlowers(3, false);
            checkFlowers(4, false);

            if (difficultly == 0)
                cylflowers[7].alive = false;
        }

        public override string getTip()
        {
            // hintstage values 0 to 5 leave the stage unchanged here, so getText alone moves the
            // stage forward through them.
            string tip = "Explore...";

            // hintstage advances through hints 0 to 5 in getText. From 6 on, each call shows the next
            // water tip and cycles through 6 to 9.
            switch (hintstage)
            {
                case 0: case 1:							//if on random tiles, explore advice
                    tip = "Some exploration is the first order.";
                    break;
                case 2:								//water route
                    tip = "The wheel needs water, and to have its brake released.";
                    break;
                case 3:
                    tip = "Manipulate the platforms to reach the island on the right.";
                    break;
                case 4: case 5:
                    tip = "Each stone pedastal near the exit has a counterpart. Watch the flowers.";
                    break;
                case 6:										//water info
                    tip = "Match the pedestals flowers with those near the exit.";
                    hintstage++;
                    break;
                case 7:										//water info
                    tip = "The colored water causes that type of flower to grow.";
                    hintstage++;
                    break;
                case 8:										//water info
                    hintstage++;
                    tip = "Divert the water to the pedestals to grow flowers there.";
                    break;
                case 9:										//water info
                    tip = "Touch the pedestals to copy the growing flower.";
                    hintstage = 6;
                    break;
            }
            return tip;
        }

        /// <summary>
        /// The position is truncated to int and not offset by ox and oy, so these areas are tested
        /// in world coordinates; for example, X 75.6 becomes 75. When a hint fires, the method
        /// writes x, y and sec and returns the text, and otherwise it returns an empty string.
        /// </summary>
        public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            int lx = (int)position.X, lz = (int)position.Z;

            // Each hint fires once, advancing hintstage so the next one can trigger. Hints at stages 4 and 5
            // only appear on difficulty 0. Without that, hintstage stops at 4.
            if (hintstage == 0 && inRect(70, 100, 10, 10, lx, lz))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "Sometimes, one thing must be done before another.";
            }
            else if (hintstage == 1 && inRect(70, 0, 10, 40, lx, lz))
            {
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "To solve a puzzle, you need to have found all the pieces.";
            }
            else if (hintstage == 2 && lz < 0)
                hintstage++;
            else if (hintstage == 3 && inRect(120, -30, 20, 30, lx, lz))
            {
                // Stage 2 above advances without text as soon as lz is negative, and stage 3 then
                // waits for this area.
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "The glowing water brings out the matching colored flowers.";
            }
            else if (hintstage == 4 && difficultly == 0 && inRect(10, 80, 10, 10, lx, lz))
            {
                x = 300;
                y = 100;
                sec = 8;
                hintstage++;
                return "See what happens when you touch it.";
            }
            else if (hintstage == 5 && difficultly == 0)
            {
                // Stage 5 has no area test, so it fires on the first call after stage 4.
                x = 300;
                y = 100;
                sec = 6;
                hintstage++;
                return "Be sure it has water.";
            }

            return "";
        }

        /// <summary>
        /// Every rate below is a constant step per call and is not scaled by elapsed time.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
          
            // When the switch animation ends, RISE starts the wheel if it is IDLE, and FALL calls
            // startIdle so wheelend can be tried again.
            if (mazeswitch.animDone())
            {
                if (mazeswitch.action == Object.RISE)
                {
                    if (mazewheel.action == Object.IDLE)
                        mazewheel.startAction(Object.RISE, true);
                }
                else if (mazeswitch.action == Object.FALL)
                    mazeswitch.startIdle();
            }

            // Water moves 0.02 per call: IDLE channels rise toward -1 and RISE channels sink
            // toward -6. A channel at -5 needs 200 calls to reach -1.
            foreach (Object obj in water)
            {
                if (obj.action == Object.IDLE && obj.position.Y < -1)
                {
                    obj.position.Y += .02f;
                }
                else if (obj.action == Object.RISE && obj.position.Y > -6)
                {
                    obj.position.Y -= .02f;
                }
            }

            // The animation matrices are built from the current angle and position on each call,
            // so position changes made elsewhere show up right away.
            foreach (Object obj in objects)
            {
                if (obj.animate)
                {
                    obj.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(obj.angle, 0, 0) * Matrix.CreateTranslation(obj.position));
                }
            }

            foreach (Object obj in platforms)
            {
                if (obj.animate)
                {
                    obj.animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(obj.angle, 0, 0) * Matrix.CreateTranslation(obj.position));
                }
            }

            // When one of objects 7 to 10 finishes rising, its partner at index + 4 starts rising
            // once.
            for (int i = 7; i <= 10; i++)
            {
                if (objects[i].action == Object.RISE && objects[i].animDone() && objects[i + 4].action != Object.RISE)
                    objects[i + 4].startAction(Object.RISE, true);
            }

            // While a selector animates, watershift follows its percentDone; once finished, the
            // selector gets startIdle. watershift then drops by 0.008 per call down to 0, so a
            // value of 1 takes 125 calls to clear.
            for (int i = 15; i <= 17; i++)
            {
                if (objects[i].action == Object.RISE)
                {
                    if (objects[i].animDone()) //lock the animation to a constant state
                        objects[i].startIdle();
                    else
                        watershift = objects[i].percentDone();
                }
            }
            if (watershift > 0)
            {
                watershift -= 0.008f;
                if (watershift < 0)
                    watershift = 0;
            }

            // Touchable pedestal flowers move 0.01 per call between 0 and 2, sinking while the
            // pedestal is IDLE and rising otherwise. A matched pair spins by 0.02 per call, with
            // both flowers turning together.
            for (int i = 0; i < 4; i++)
            {
                if (cylinders[i].action == Object.IDLE)
                {
                    cylflowers[i].position.Y -= .01f; //Sink Animation
                    if (cylflowers[i].position.Y < 0)
                        cylflowers[i].position.Y = 0;
                }
                else
                {
                    cylflowers[i].position.Y += .01f; //Rise Animation
                    if (cylflowers[i].position.Y > 2)
                        cylflowers[i].position.Y = 2;
                    if(cylflowers[i].id==cylflowers[i+4].id)
                    {
                        cylflowers[i].angle += .02f;
                        cylflowers[i+4].angle += .02f;
                    }
                }
            }

        }

        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            // Pedestal and map flowers are drawn anywhere in the world when within 10 units or
            // within angle 2 of the facing, and hidden ones are skipped.
            for (int i = 0; i < cylflowers.Length; i++)
            {
                if (cylflowers[i].alive && (distanceIgnoreY(ref position, ref cylflowers[i].position) < 10 ||
                    angleDiff(ref position, ref cylflowers[i].position, face) < 2))
                    drawSomeObject(ref cylflowers[i], ref gameTime);
            }

            for (int i = 0; i < mapflowers.Length; i++)
            {
                for (int j = 0; j < mapflowers[i].Length; j++)
                {
                    if (distanceIgnoreY(ref position, ref mapflowers[i][j].position) < 10 ||
                    angleDiff(ref position, ref mapflowers[i][j].position, face) < 2)
                        if (mapflowers[i][j].alive)
                            drawSomeObject(ref mapflowers[i][j], ref gameTime);
                }
            }

            // The world model, objects, platforms, trees and water are drawn only when position.Z
            // is negative or the point lies in the world-coordinate area at (60, 0) of size 20 by
            // 40.
            if (position.Z < 0 || inRect(60, 0, 20, 40, position.X, position.Z))
            {
                //This one is just too wide for the grid to load it helpfully, so it is drawn here.
                drawBillboardModel(ref world, ref gameTime);

                for (int i = 0; i < objects.Length; i++)
                {
                    var dist = distanceIgnoreY(ref position, ref objects[i].position);
                    if (dist < 10 || angleDiff(ref position, ref objects[i].position, face) < 2)
                        drawSomeObject(ref objects[i], ref gameTime);
                }

                for (int i = 0; i < platforms.Length; i++)
                {
                    var dist = distanceIgnoreY(ref position, ref platforms[i].position);
                    // During a shadow map pass, platforms within 15 units and trees within 20 are
                    // drawn whatever the facing.
                    if ((drawShadowMap && dist < 15) || (dist < 10 || angleDiff(ref position, ref platforms[i].position, face) < 2))
                        drawSomeObject(ref platforms[i], ref gameTime);
                }

                for (int i = 0; i < trees.Length; i++)
                {
                    var dist = distanceIgnoreY(ref position, ref trees[i].position);
                    if ((drawShadowMap && dist < 20) || (dist < 10 || angleDiff(ref position, ref trees[i].position, face) < 2))
                        drawSomeObject(ref trees[i], ref gameTime);
                }

                // The water plane covers a constant world rectangle.
                drawWater(ref gameTime, new Vector3(-140, -1.1f, -240), new Vector2(400, 240), camPos);
            }

        }
    }
}
