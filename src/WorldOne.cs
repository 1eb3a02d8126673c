/*
 * Builds and runs one labyrinth area laid out around the origin (ox, oy). LoadContent fills every
 * array the other members use, so it must run first. linkLevel then appends the three built gates
 * to the caller's tile object array and adopts the tile object identified as "gate" as a fourth
 * gate. Each mapCollision call resolves movement and, as a side effect, changes gate actions when
 * the player stands near one of four spots, which heightmap raises slightly. getText and getTip
 * walk a tutorial on the shared hintstage counter, and reload resets that counter and the gates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Labyrinth
{
    class WorldOne : World
    {

        //Models
        Model worldland;
        Object worldstones;
        Object worldbrush;
        Object background;

        /// <summary>
        /// artobjects 0 to 3 sit on the four spots, 4 to 6 stand in a row by the gates, and
        /// artobjects[7] is the only one that mapCollision tests.
        /// </summary>
        Object[] artobjects;
        Object[] objects;
        /// <summary>
        /// Slots 0 to 2 are built in LoadContent. Slot 3 stays null until linkLevel assigns a tile
        /// object to it.
        /// </summary>
        Object[] gates;
        /// <summary>
        /// Collision rectangles. mapCollision tests all of them, and camCollision tests only those
        /// with hitCamera set.
        /// </summary>
        CollisionObject[] blocks;
        /// <summary>
        /// Trigger spots. spot1, spot2, spot3 and spot4 drive gates[0], gates[1], gates[2] and
        /// gates[3] in mapCollision, each gets a 0.2 pad in heightmap, and each carries one of
        /// artobjects 0 to 3.
        /// </summary>
        Vector3 spot1; Vector3 spot2; Vector3 spot3; Vector3 spot4;

        /// <summary>
        /// Keeps no state of its own until LoadContent runs; every argument goes to the World base.
        /// </summary>
        public WorldOne(ref ContentManager cont, ref GraphicsDeviceManager gdm,int diff,ref Free fre, ref SoundManager sm)
            : base(ref cont, ref gdm, diff,ref fre,ref sm)
        {

        }
        public override void LoadContent()
        {
            // hintstage is the tutorial progress counter shared by getText and getTip. Resetting it here
            // replays the hint sequence from the first message.
            hintstage = 0;
            // Positions in LoadContent, heightmap and mapCollision are offsets from ox and oy. The
            // inRect rectangles in getText and Draw are written as literals instead.
            this.ox = 60;
            this.oy = -120;

            this.windDir = new Vector3(1, 0, 0);
            this.windStr = 0.1f;
            this.windSpeed = 1f;

            worldland = content.Load<Model>("models/tiles/world_one");

            // The stones and brush get their models assigned directly instead of going through
            // ol.loadObject.
            worldstones = new Object(new Vector3(ox, 0, oy), 0, -1);
            worldstones.model = content.Load<Model>("models/objects/100/world_stones");
            worldstones.bumpmap = content.Load<Texture2D>("models/objects/100/stonebump");
            worldbrush = new Object(new Vector3(ox, 0, oy), 0, -1);
            worldbrush.model = content.Load<Model>("models/objects/100/world_brush");

            background = new Object(new Vector3(ox + 60, -1, oy - 20), 0, 111);
            ol.loadObject(false,ref background);

            // The size 11 must match the makeRect calls below, because both collision methods walk
            // blocks.Length. Blocks 0 to 7 pass an extra true argument, and 8 to 10 use the
            // four-argument form.
            blocks = new CollisionObject[11];
            for (int q = 0; q < 11; q++) {
                blocks[q] = new CollisionObject();
            }
            blocks[0].makeRect(ox , oy , 10, 22, true);
            blocks[1].makeRect(ox , 50+oy, 11, 70, true);
            blocks[2].makeRect(ox+20 , 10+oy, 10, 20, true);
            blocks[3].makeRect(ox+12 , 30+oy, 18, 10, true);
            blocks[4].makeRect(ox + 120, 10 + oy, 20, 10, true);
            blocks[5].makeRect(ox + 130, 20 + oy, 10, 30, true);
            blocks[6].makeRect(ox + 120, 40 + oy, 10, 41, true);
            blocks[7].makeRect(ox + 130, 70 + oy, 10, 50, true);
            blocks[8].makeRect(ox , oy + 1, 120, 10);
            blocks[9].makeRect(ox + 60, 10 + oy, 20, 8);
            blocks[10].makeRect(ox-10 , oy, 11, 60);

            // A difficultly of 0 selects the first spot layout, and any other value selects the
            // second. spot1 is the same in both, so only spots 2 to 4 move between modes.
            if (difficultly == 0)
            {
                spot1 = new Vector3(ox + 75, 2, oy + 45);
                spot2 = new Vector3(ox+85, .75f, oy + 105);
                spot3 = new Vector3(ox + 105, 0.5f, oy + 50);
                spot4 = new Vector3(ox+15 , -0.5f, oy+ -15);
            }
            else
            {
                spot1 = new Vector3(ox + 75, 2, oy + 45);
                spot2 = new Vector3(ox+72, .75f, oy + 68);
                spot3 = new Vector3(ox +95, 0.5f, oy + 85);
                spot4 = new Vector3(ox+15, 0.5f, oy + 15);
            }

            // Markers 0 to 3 are built from the spot vectors, so they follow the difficulty
            // layout. artobjects[7] shares spot1's x and z and is the only one loaded with true as
            // its first argument.
            artobjects = new Object[8];
            artobjects[0] = new Object(spot4, (float)Math.PI * 1.5f, 124);
            ol.loadObject(false, ref artobjects[0]);
            artobjects[1] = new Object(spot1, (float)Math.PI * 1.5f, 121);
            ol.loadObject(false, ref artobjects[1]);
            artobjects[2] = new Object(spot2, (float)Math.PI * 1.5f, 122);
            ol.loadObject(false, ref artobjects[2]);
            artobjects[3] = new Object(spot3, (float)Math.PI * 1.5f, 123);
            ol.loadObject(false, ref artobjects[3]);
            artobjects[4] = new Object(new Vector3(ox+130.5f, 0, oy+95), (float)Math.PI, 125);
            ol.loadObject(false, ref artobjects[4]);
            artobjects[5] = new Object(new Vector3(ox + 130.5f, 0, oy + 105), (float)Math.PI, 126);
            ol.loadObject(false, ref artobjects[5]);
            artobjects[6] = new Object(new Vector3(ox+130.5f, 0, oy + 115), (float)Math.PI, 127);
            ol.loadObject(false, ref artobjects[6]);
            artobjects[7] = new Object(new Vector3(ox + 75, 1.0f, oy + 45), 0, 120);
            ol.loadObject(true, ref artobjects[7]);


            // The 65 slots are filled in three runs, each loaded by its own loop. The loop bounds
            // 37, 49 and 65 must match the indices assigned, or a null slot reaches loadObject and
            // later the collision and draw loops.
            objects = new Object[65];
            objects[0] = new Object(new Vector3(ox + 25, 0, oy + 115), 0, 103);
            objects[1] = new Object(new Vector3(ox + 25, 0, oy + 105), 0, 103);
            objects[2] = new Object(new Vector3(ox + 25, 0, oy + 95), 0, 103);
            objects[3] = new Object(new Vector3(ox + 25, 0, oy + 85), 0, 103);
            objects[4] = new Object(new Vector3(ox + 15, 0, oy + 85), 0, 103);
            objects[5] = new Object(new Vector3(ox + 45, 0, oy + 115), 0, 103);
            objects[6] = new Object(new Vector3(ox + 45, 0, oy + 105), 0, 103);
            objects[7] = new Object(new Vector3(ox + 45, 0, oy + 95), 0, 103);
            objects[8] = new Object(new Vector3(ox + 45, 0, oy + 85), 0, 103);


            objects[9] = new Object(new Vector3(ox + 20, 0, oy + 70), 0, 104);
            objects[10] = new Object(new Vector3(ox + 42, 0, oy + 20), 1, 104);
            objects[11] = new Object(new Vector3(ox + 110, 0, oy + 30), 2, 104);

            objects[12] = new Object(new Vector3(ox + 91, -1, oy + 17), 1.5f, 105);
            objects[13] = new Object(new Vector3(ox + 34, 0, oy + 60), 2, 105);
            objects[14] = new Object(new Vector3(ox + 90, 0, oy + 78), (float)Math.PI * .25f, 105);

            objects[15] = new Object(new Vector3(ox + 11, 0, oy + 44), 0, 107);
            objects[16] = new Object(new Vector3(ox + 110, 0, oy + 20), .5f, 107);

            objects[17] = new Object(new Vector3(ox + 50, 0, oy + 64), 0, 108);
            objects[18] = new Object(new Vector3(ox + 57, 0, oy + 30), 1, 108);
            objects[19] = new Object(new Vector3(ox + 67, 0, oy + 65), 2, 108);
            objects[20] = new Object(new Vector3(ox + 95, 0, oy + 30), 2, 108);
            objects[21] = new Object(new Vector3(ox + 35, 0, oy + 76), 4, 108);
            objects[22] = new Object(new Vector3(ox + 38, 0, oy + 81), 5, 108);
            objects[23] = new Object(new Vector3(ox + 101, 0, oy + 79), 6, 108);

            objects[24] = new Object(new Vector3(ox + 42, 0, oy + 26), 0, 106);
            objects[25] = new Object(new Vector3(ox + 44, 0, oy + 40), 0, 109);
            objects[26] = new Object(new Vector3(ox + 46, 0, oy + 52), 0, 106);
            objects[27] = new Object(new Vector3(ox + 58, 0, oy + 38), 0, 109);
            objects[28] = new Object(new Vector3(ox + 116, 0, oy + 85), 0, 106);
            objects[29] = new Object(new Vector3(ox + 70, 0, oy + 30), 0, 109);
            objects[30] = new Object(new Vector3(ox + 90, 0, oy + 60), 0, 106);
            objects[31] = new Object(new Vector3(ox + 101, 0, oy + 65), 0, 109);
            objects[32] = new Object(new Vector3(ox + 102, 0, oy + 68), 0, 106);
            objects[33] = new Object(new Vector3(ox + 103, 0, oy + 72), 3, 109);
            objects[34] = new Object(new Vector3(ox + 92, 0, oy + 72), 0, 106);
            objects[35] = new Object(new Vector3(ox + 92, 0, oy + 74), 0, 109);
            objects[36] = new Object(new Vector3(ox + 97, 0, oy + 80), 0, 106);

            for (int q = 0; q < 37; q++)
            {
                ol.loadObject(true, ref objects[q]);
            }
            objects[37] = new Object(new Vector3(ox + 55, 0, oy + 70), (float)Math.PI * .5f, 114);
            objects[38] = new Object(new Vector3(ox + 65, 0, oy + 70), (float)Math.PI * .5f, 114);
            objects[39] = new Object(new Vector3(ox + 75, 0, oy + 70), (float)Math.PI * .5f, 114);
            objects[40] = new Object(new Vector3(ox + 55, 0, oy + 80), (float)Math.PI * .5f, 114);
            objects[41] = new Object(new Vector3(ox + 75, 0, oy + 100), (float)Math.PI * .5f, 114);

            objects[42] = new Object(new Vector3(ox + 95, 0, oy + 100), (float)Math.PI * .5f, 114);
            objects[43] = new Object(new Vector3(ox + 65, 0, oy + 110), (float)Math.PI * .5f, 114);
            objects[44] = new Object(new Vector3(ox + 75, 0, oy + 110), (float)Math.PI * .5f, 114);
            objects[45] = new Object(new Vector3(ox + 85, 0, oy + 110), (float)Math.PI * .5f, 114);
            objects[46] = new Object(new Vector3(ox + 95, 0, oy + 110), (float)Math.PI * .5f, 114);
            objects[47] = new Object(new Vector3(ox + 105, 0, oy + 110), (float)Math.PI * .5f, 114);
            objects[48] = new Object(new Vector3(ox + 115, 0, oy + 100), (float)Math.PI * .5f, 114);
            // This group, like the gates, passes an extra true argument to loadObject; the other
            // object groups do not.
            for (int q = 37; q < 49; q++)
            {
                ol.loadObject(true, ref objects[q], true);
            }

            objects[49] = new Object(new Vector3(ox + 60, 0, oy + 85), 0, 114);
            objects[50] = new Object(new Vector3(ox + 60, 0, oy + 95), 0, 114);
            objects[51] = new Object(new Vector3(ox + 60, 0, oy + 105), 0, 114);

            objects[52] = new Object(new Vector3(ox + 70, 0, oy + 75), 0, 114);
            objects[53] = new Object(new Vector3(ox + 70, 0, oy + 85), 0, 114);
            objects[54] = new Object(new Vector3(ox + 70, 0, oy + 95), 0, 114);
            objects[55] = new Object(new Vector3(ox + 80, 0, oy + 75), 0, 114);
            objects[56] = new Object(new Vector3(ox + 80, 0, oy + 85), 0, 114);
            objects[57] = new Object(new Vector3(ox + 80, 0, oy + 95), 0, 114);

            objects[58] = new Object(new Vector3(ox + 90, 0, oy + 75), 0, 114);
            objects[59] = new Object(new Vector3(ox + 90, 0, oy + 85), 0, 114);
            objects[60] = new Object(new Vector3(ox + 90, 0, oy + 95), 0, 114);
            objects[61] = new Object(new Vector3(ox + 100, 0, oy + 95), 0, 114);
            objects[62] = new Object(new Vector3(ox + 110, 0, oy + 105), 0, 114);
            objects[63] = new Object(new Vector3(ox + 120, 0, oy + 115), 0, 114);
            objects[64] = new Object(new Vector3(ox + 120, 0, oy + 105), 0, 114);
            for (int q = 49; q < 65; q++)
            {
                ol.loadObject(true, ref objects[q]);
            }


            // The three gates stand at x = ox + 125 and z = oy + 100, 110 and 120, and each starts
            // idle. The fourth slot is left for linkLevel.
            gates = new Object[4];
            gates[0] = new Object(new Vector3(125+ox, 0, 100+oy), (float)Math.PI * .5f, 3);
            ol.loadObject(true, ref gates[0],true);
            gates[0].startIdle();
            gates[1] = new Object(new Vector3(125 + ox, 0, 110 + oy), (float)Math.PI * .5f, 3);
            ol.loadObject(true, ref gates[1], true);
            gates[1].startIdle();
            gates[2] = new Object(new Vector3(125 + ox, 0, 120 + oy), (float)Math.PI * .5f, 3);
            ol.loadObject(true, ref gates[2], true);
            gates[2].startIdle();

        }


        public override void linkLevel(ref Object[] tileobjects, ref Object[] objects)
        {
            int q;
            // If several tile objects are identified as "gate", the last one wins. If none is,
            // gates[3] keeps its previous value.
            for (q = 0; q < tileobjects.Length; q++)
            {
                if (tileobjects[q].identifier == "gate")
                {
                    gates[3] = tileobjects[q];
                }
            }
            // Copies the tile objects into an array three longer and puts gates 0 to 2 at the end:
            // 40 tile objects give 43, with the gates at 40, 41 and 42. Because tileobjects is
            // passed by ref, the caller ends up holding the new array.
            int sz = tileobjects.Length;
            Object[] temp = new Object[sz + 3];
            for (int ii = 0; ii < sz; ii++)
                temp[ii] = tileobjects[ii];
            temp[sz] = gates[0];
            temp[sz + 1] = gates[1];
            temp[sz + 2] = gates[2];
            tileobjects = null;
            tileobjects = temp;

        }
        public override float heightmap(float x, float y, float z)
        {

            // The tests run in else-if order and the first match sets the height. Within 10 units
            // of (ox + 75, oy + 45) the ground rises linearly to 2 at the centre: at distance 5 it
            // is 2 * 5 / 10 = 1.
            float elevation = 0;

            float dist = Vector2.Distance(new Vector2(x, z), new Vector2(ox+75, oy+45));
            if (dist < 10)
            {
                elevation = 2 * (10 - dist) / 10f;
            }
            else if (z < oy + 20 && x > ox + 25)
            {
                elevation = -(oy + 20 - z) / 5f;
            }
            else if (distance2D(x, z, spot1.X, spot1.Z) < 3)
            {
                elevation = .2f;
            }
            else if (distance2D(x, z, spot2.X, spot2.Z) < 3)
            {
                elevation = .2f;
            }
            else if (distance2D(x, z, spot3.X, spot3.Z) < 3)
            {
                elevation = .2f;
            }
            else if (distance2D(x, z, spot4.X, spot4.Z) < 3)
            {
                elevation = .2f;
            }

       
            return elevation;
        }		      
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {

            // A zero vector means no hit, and every loop stops at the first non-zero result. An
            // object is tested only when its squared distance is within 1.5 times its safe squared
            // distance.
            Vector2 result = Vector2.Zero;
            Vector3 src = new Vector3(x, y, z);
            for (int q = 0; q < objects.Length && result == Vector2.Zero; q++)
            {
                if (Vector3.DistanceSquared(src, objects[q].position) <= objects[q].getSafeDistanceSqrd() * 1.5f)
                {
                    result = objects[q].checkCollisionCircle(x, z, rad, oldx, oldz);
                }
            }
            // The test runs in the iterator clause, so blocks[q] is checked before q moves on and
            // the condition then sees that result. Scanning ends after the first block that
            // reports a hit, or after the last block.
            for (int q = 0; q < blocks.Length && result == Vector2.Zero; result = blocks[q].checkCollisionCircle(x, z, rad, oldx, oldz), q++)
            {
            }
            // artobjects[7] is tested only when no object or block has reported a hit.
            if (result.LengthSquared() == 0)
            {
                result = artobjects[7].checkCollisionCircle(x, z, rad, oldx, oldz);
            }

            // Only the first spot within 3 units horizontally, in this else-if order, acts on a
            // call. A gate is put into action 1 only from action 0 or 2, so standing on a spot
            // over many calls does not restart it. This branch reads gates[3] without a null test,
            // so it relies on linkLevel having set it.
            if (distanceIgnoreY(ref src,ref spot4) <= 3)
            {
                if (gates[3].action == 0|| gates[3].action==2)
                {
                    gates[3].startAction(1,false);
                    // The gate sound plays only in this branch, at gates[0]'s position.
                    soundmanager.playSoundEffect("gate", gates[0].position);
                  

                }
            }else         if (distanceIgnoreY(ref src, ref spot1) <= 3)
            {
                if (gates[0].action == 0 || gates[0].action == 2)
                {
                    gates[0].startAction(1,false);
                }
                if (gates[1].action == 1)
                {
                    gates[1].startAction(2, false);
                }
                if (gates[2].action == 1)
                {
                    gates[2].startAction(2, false);
                }
                if (gates[3] != null && gates[3].action == 1)
                {
                    gates[3].startAction(2, false);
                }
            }
            else if (distanceIgnoreY(ref src, ref spot2) <= 3)
            {
                if (gates[1].action == 0 || gates[1].action == 2)
                {
                    gates[1].startAction(1, false);
                }
                // && binds tighter than ||, so this block runs when gates[3] exists and is in
                // action 1, or when gates[2] is in action 1.
                if (gates[3] != null && gates[3].action == 1||gates[2].action==1)
                {
                    if (gates[0].action == 1)
                    {
                        gates[0].startAction(2, false);
                    }
                    if (gates[2].action == 1)
                    {
                        gates[2].startAction(2, false);
                    }
                    if (gates[3] != null && gates[3].action == 1)
                    {
                        gates[3].startAction(2, false);
                    }
                }
            }
            else if (distanceIgnoreY(ref src, ref spot3) <= 3)
            {
                if (gates[2].action == 0 || gates[2].action == 2)
                {
                    gates[2].startAction(1, false);
                }
                // Other gates change only while gates[3] is in action 1, and gates[3] is then
                // moved to action 2 without a test of its own.
                if (gates[3] != null&& gates[3].action == 1)
                {
                    if (gates[0].action == 1)
                    {
                        gates[0].startAction(2, false);
                    }
                    if (gates[1].action == 1)
                    {
                        gates[1].startAction(2, false);
                    }
                   
                    gates[3].startAction(2, false);
                }
            }
           
            return result;

        }
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {

            // Uses the same first-hit pattern as mapCollision, with checkCollision and no radius.
            // It tests only objects and blocks with hitCamera set, skips artobjects and leaves the
            // gates alone.
            Vector2 result = Vector2.Zero;
            Vector3 src = new Vector3(x, y, z);
            for (int q = 0; q < objects.Length && result == Vector2.Zero; q++)
            {

                if (objects[q].hitCamera && Vector3.DistanceSquared(src, objects[q].position) <= objects[q].getSafeDistanceSqrd() * 1.5f)
                {
                    result = objects[q].checkCollision(x, z, oldx, oldz);
                }
            }
            for (int q = 0; q < blocks.Length && result == Vector2.Zero; q++)
            {
                if (blocks[q].hitCamera)
                {
                    result = blocks[q].checkCollision(x, z, oldx, oldz);
                }
            }
            return result;
        }


       /// <summary>
       /// Marks fixed tiles active, in rows 7 to 11 and 17 to 19, so map must have at least 20 rows
       /// and 4 columns in rows 8 to 10.
       /// </summary>
       public override void activateMap(ref Tile[][] map) {
        map[7][0].active=true;
map[8][0].active=true;
map[8][1].active=true;
map[8][2].active=true;
map[8][3].active=true;
map[9][0].active=true;
map[9][1].active=true;
map[9][2].active=true;
map[9][3].active=true;
map[10][0].active=true;
map[10][1].active=true;
map[10][2].active=true;
map[10][3].active=true;
map[11][0].active=true;
map[11][0].active=true;
map[17][0].active=true;
map[17][1].active=true;
map[17][2].active=true;
map[18][0].active=true;
map[18][1].active=true;
map[18][2].active=true;
map[19][0].active=true;
map[19][1].active=true;
map[19][2].active=true;

       }
       //objects
       public override bool tryInteract(Vector3 position, float face)
       {
           // Both overloads report no interaction in this area.
           return false;
       }
       public override bool tryInteract(string identifier)
       {
           return false;
       }
       
       /// <summary>
       /// Resets the tutorial counter and returns every gate to idle. gates[3] is tested for null
       /// because linkLevel may not have set it.
       /// </summary>
       public override void reload(){

           hintstage = 0;

        gates[0].startIdle();
        gates[1].startIdle();
        gates[2].startIdle();
        if (gates[3] != null)
        {
            gates[3].startIdle();
            
        } 
       }

        //Text
        public override string getTip()
        {
            // The tip depends on the same hintstage counter as getText, so tips advance as the on-screen
            // hints are shown.
            if (hintstage < 7)
            {
                // Stages 0 to 6 give this tip, 7 and 8 the gate tip, 9 to 14 the fruit tip, and 15
                // onward the last one.
                return "Try to pick out landmarks to know where you've been.";
            }
            else if (hintstage < 9)
            {
                return "The symbols by the gates are in a certain order, and each has a match.";
            }
            else if (hintstage < 15)
            {
                return "Eat fruit to heal yourself to full health.";
            }
            else 
            {
                return "Navigate by the Tower. Find the exit.";
            }
        }
       /// <summary>
       /// Each hit sets the screen position (x, y) and display seconds, then advances hintstage, so every
       /// hint appears once in order. Branches with no inRect test fire on the next call after the
       /// one before them, which chains those hints. The empty string means no text this frame.
       /// </summary>
       public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
       {
           // The position is cut down to integers before the literal inRect rectangles are tested.
           int px =(int)position.X, pz = (int)position.Z;
           if (hintstage == 0 && inRect(70, 280, 10, 10, px, pz))
           {
               x = 300; y = 100; sec = 6;
               hintstage++;
               return "Example Studio...";
           }
            else if (hintstage <= 1 &&  inRect(90, 260, 10, 10, px, pz))
           {
               x = 300; y = 100; sec = 5;
               hintstage = 2;
               return "Presents...";
           }
           else if (hintstage <= 2 &&  inRect(70, 220, 10, 10, px, pz))
           {
               x = 400; y = 200; sec = 6;
               hintstage = 3;
               return "LABYRINTH";
           }
           else if (hintstage <= 3) { 
               x = 320; y = 100; sec = 7;  
               hintstage = 4;
               return "Find the Exit. Use the Tower as a landmark."; 
           }
           else if (hintstage <= 4)
           {
               x = 320; y = 100; sec = 7;
               hintstage = 5;
               return "Click the Right Stick to swap view modes.";
           }
           else if (hintstage <= 5 && inRect(180, 180, 10, 10, px, pz))
           {
               x = 300; y = 100; sec = 6;
               hintstage = 6;
               return "Press (X) to pick up things, like fruit.";
           }
           else if (hintstage <= 6) {
               x = 300; y = 100;  sec = 6;
               hintstage = 7;
               return "Press (Back) to hide/show your Fruit Count and Health.";
           }
           else if (hintstage <= 7)
           {
               x = 300; y = 100;  sec = 12;
               hintstage = 8;
               return "Press (Start) to view your Map and get Tips.";
           }
           else if (hintstage <= 8 && inRect(70, 10, 40, 20, px, pz))
           {
               x = 300; y = 100; sec = 8;
               hintstage = 9;
               return "Drop a piece of Fruit with (B)";
           }
           else if (hintstage <= 9)
           {
               x = 300; y = 100; sec = 6;
               hintstage = 10;
               return "Every gate has some way it can be opened.";
           }
           else if (hintstage <= 10)
           {
               x = 300; y = 100; sec = 6;
               hintstage = 11;
               return "Try dropping a piece of fruit on the flower.";
           }
           else if (hintstage <= 11 &&  position.Z < 0)
           {
               x = 300; y = 100; sec = 6;
               hintstage++;
               // Guide.IsTrialMode picks between two wordings, and the trial-mode line names the
               // stones directly.
               if (Guide.IsTrialMode)
               return "Stand on the stones to open the matching gate.";

               return "Sometimes just standing somewhere can affect your surroundings.";
           }
           else if (hintstage == 12 && position.Z < 0 && px > ox + 100)
           {
               // This branch and the ones after it test hintstage with == (13 alone uses <=), so
               // each needs the exact previous stage.
               x = 300; y = 100; sec = 8;
               hintstage++;
               if (Guide.IsTrialMode)
                   return "The order of the stones by the gates is important.";
               return "Notice the stones on the wall near the gates.";
           }
           else if (hintstage <= 13 && inRect(170, 10, 20, 20, px, pz))
           {
               x = 300; y = 100; sec = 5;
               hintstage = 14;
               return "Beware thorns. Sometimes you must cross them.";
           }
           else if (hintstage == 14 &&  inRect(170, 60, 70, 10, px, pz))
           {
               x = 300; y = 100; sec = 8;
               hintstage++;
               return "Eat fruit with (Y) to restore you to full health.";
           }
           else if (hintstage == 15 && inRect(210, 10, 70, 50, px, pz))
           {
               x = 300; y = 100; sec = 10;
               hintstage++;

               // The wording follows difficultly: 0 gives the three-hit message, and any other
               // value gives the two-hit one.
               if (difficultly == 0)
               {
                   return "Watch your health. 3 hits will mean your death.";
               }
               return "Watch your health. 2 hits will mean your death.";
           }
           else if (hintstage == 16 && inRect(220, 80, 40, 40, px, pz))
           {
               x = 300; y = 100; sec = 6;
               hintstage++;
               return "Remember, to eat a piece of fruit press (Y).";
           }

           // An empty string tells the caller there is no hint on this call.
           return  "";
       }
        
        //Drawing
       public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            // Objects within π/2 of the facing direction, as measured by angleDiff, are drawn at
            // any distance.
            float angle = ((float)Math.PI / 2f);
            // When position.Z is positive and the player is outside all three literal rectangles,
            // nothing in this area is drawn.
            if (position.Z > 0 &&
                !inRect(70, 0, 40, 30, (int)position.X, (int)position.Z) &&
                    !inRect(80, 20, 10, 40, (int)position.X, (int)position.Z) &&
                    !inRect(170, 0, 20, 70, (int)position.X, (int)position.Z))
            {
                return;
            }
            // The ground layers and background are drawn on every call that is not culled. The
            // gates are not drawn here; linkLevel places them in the tile object array.
            drawAlphaObject(ref worldbrush,ref gameTime, 1, true, false);
            drawBillboardModel(ref worldland, ref gameTime);
            drawSomeObject(ref worldstones, ref gameTime);
            drawSomeObject(ref background, ref gameTime);
            for (int q = 0; q < objects.Length; q++)
            {               
                // An object is drawn when it is within 20 units horizontally or within the view
                // angle. Anything behind the player and farther than 20 units is skipped.
                if (distanceIgnoreY(ref position, ref objects[q].position) < 20 || angleDiff(ref position, ref objects[q].position, face) < angle)
                {
                    drawSomeObject(ref objects[q],ref gameTime);
                }

            }
            for (int q = 0; q < artobjects.Length; q++)
            {
                if (distanceIgnoreY(ref position, ref artobjects[q].position) < 20 || angleDiff(ref position, ref artobjects[q].position, face) < angle)
                {
                    drawSomeObject(ref artobjects[q], ref gameTime);
                }
            }

            // The water is drawn last, at (ox - 10, -1, oy - 20) with size (150, 40), and it also
            // takes the camera position.
            drawWater(ref gameTime, new Vector3(ox - 10, -1, oy - 20), new Vector2(150, 40), camPos);
           
        }
    }
}
