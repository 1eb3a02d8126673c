/*
 * Runs a push-the-statues puzzle level laid out around a raised platform at the origin (ox, oy).
 * LoadContent builds the scenery, the collision shapes, the boat, the rock and three statues, and
 * linkLevel must find the boulder before Update or SaveCheckpoint use it. Each Update counts which
 * statues stand on four floor tiles, weighting statue i as i+1, and turns those counts into water
 * height, land height, wind and the boulder's offset. mapCollision reads that state to open or
 * close conditional walls, and it feeds player contact back into the statues, boat and rock.
 * heightmap, mapCollision and Update all overwrite the shared free scratch values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Labyrinth
{
    /// <summary>
    /// Overrides the World level hooks; every shape and object below sits at an offset from ox and
    /// oy, which LoadContent sets first.
    /// </summary>
    class WorldSeven : World
    {

        /// <summary>
        /// Entries 0 to 2 are level meshes, and Draw draws them whenever the level is drawn;
        /// entries from 3 on go through ol and are drawn only when near or in view.
        /// </summary>
        Object[] spires;
        Object land;
        /// <summary>
        /// Current water level. Update eases it toward a target set by tile 1, and it gates
        /// specialblocks 5 and 6 and the boat's moves and height.
        /// </summary>
        float waterheight;
        Object boat;
        Object rock;
        Object boulder;
        /// <summary>
        /// Boulder X taken at link time and truncated to int; Update puts the boulder at this plus
        /// 20 per unit of weight on tile 3.
        /// </summary>
        int boulderstart;
        Object[] statue;
        /// <summary>
        /// Walls along the four sides of the tile square; statueCollision tests a statue's next
        /// position against them so the statues stay on the tiles.
        /// </summary>
        CollisionObject[] statueblock;
        /// <summary>
        /// The 2x2 platform tiles. Update reads them as 0 land, 1 water, 2 wind and 3 boulder.
        /// </summary>
        CollisionObject[] tiles;
        /// <summary>
        /// Slide velocity per statue in the XZ plane, with Y holding the Z part. mapCollision sets
        /// it from a push and Update decays it.
        /// </summary>
        Vector2[] speed;
        CollisionObject[] blocks;
        /// <summary>
        /// Shapes that mapCollision tests only while a puzzle condition holds: the water height,
        /// the land height or the boat's dock position.
        /// </summary>
        CollisionObject[] specialblocks;
        
        /// <summary>
        /// The boat counts as docked only when its X and Z exactly equal one of these spots, which
        /// Update ensures by snapping.
        /// </summary>
        Vector3 boatspot1;
        Vector3 boatspot2;

        //save points
        float savedwater;
        /// <summary>
        /// Checkpoint copies; savedS1 to savedS3 follow statue indexes 0 to 2.
        /// </summary>
        Vector3 savedboat;
        Vector3 savedrock;
        Vector3 savedboulder;
        Vector3 savedland;
        Vector3 savedS1;
        Vector3 savedS2;
        Vector3 savedS3;
        Vector3 savedS4;

        public WorldSeven(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm) :
            base(ref cont, ref gdm, diff, ref fre, ref sm)
        {
        }

        /// <summary>
        /// Must run before the collision, update, draw and checkpoint methods, because it creates
        /// every object and shape they index.
        /// </summary>
        public override void LoadContent()
        {
            hintstage = 0;
            //maze spot
            ox = 50;
            oy = -160;

            // These wind values last only until the first Update, which recomputes windStr and
            // windSpeed from tile 2; windDir stays +X.
            windDir = new Vector3(1, 0, 0);
            windDir.Normalize();
            windStr = 0.3f;
            windSpeed = 1.2f;
            waterheight = 0f;
            
            suncolor = new Vector3(0.6f, 0.6f, 0.6f);
            ambient = new Vector3(0.75f, 0.80f, 0.90f);
            diffuse = new Vector3(0.55f, 0.58f, 0.6f);
            bbambient = new Vector3(0.25f, 0.3f, 0.3f);
            sundir = new Vector3(-0.3f, -1f, 0.3f);
            sundir.Normalize();

            //non typical stuff
            waterModel = content.Load<Model>("models/objects/water_dirty");
            waterBumpMap = content.Load<Texture2D>("2D/waterbump_dirty");
            watershift = 0.5f;
            // Shadow box for the far view; Draw switches to 50/65/100 while the player is in the
            // drawn area and back to these values elsewhere.
            shadowheight = 30;
            shadowdepth = 45;
            shadowwidth = 60;

            // The two docks lie on the same Z, 60 units apart in X.
            boatspot1 = new Vector3(ox + 32, 0, oy + 96);
            boatspot2 = new Vector3(ox + 92, 0, oy + 96);

            //collision blocks
            blocks = new CollisionObject[24];
            // mapCollision tests these in index order and keeps the first hit, so where shapes
            // overlap (13 and 14 share a corner) the lower index reports.
            for(int i=0; i<blocks.Length; i++)
                blocks[i] = new CollisionObject();
            blocks[0].makeRect(ox, oy + 130, 16, 20);
            blocks[1].makeRect(ox, oy + 150, 5, 10);
            blocks[2].makeRect(ox - 10, oy + 110, 10, 20);

            blocks[3].makeRect(ox, oy-0, 30, 110);
            blocks[4].makeRect(ox + 20, oy + 130, 90, 30);
            blocks[5].makeRect(ox + 40, oy + 85, 50, 45);
            blocks[6].makeRect(ox + 90, oy + 120, 20, 20);
            blocks[7].makeRect(ox + 35, oy + 91, 20, 19);
            blocks[8].makeRect(ox + 40, oy + 60, 60, 20);
            blocks[9].makeRect(ox + 40, oy + 30, 5, 40);
            blocks[10].makeRect(ox + 95, oy + 80, 125, 10);
            blocks[11].makeRect(ox + 100, oy + 90, 20, 20);
            blocks[12].makeRect(ox + 120, oy + 90, 30, 70);
            blocks[13].makeRect(ox + 160, oy + 100, 10, 60);
            blocks[14].makeRect(ox + 160, oy + 100, 40, 20);
            blocks[15].makeCylinder(ox + 200, oy + 110, 10);
            blocks[16].makeRect(ox + 218, oy + 90, 10, 40);

            blocks[17].makeRect(ox + 180, oy + 130, 40, 30);

            blocks[18].makeRect(ox + 48, oy + 20, 2, 40);
            blocks[19].makeRect(ox + 48, oy + 18, 24, 2);
            blocks[20].makeRect(ox + 70, oy + 20, 2, 28);
            blocks[21].makeRect(ox + 48, oy + 40, 7, 2);
            blocks[22].makeRect(ox + 65, oy + 40, 7, 2);
            blocks[23].makeCylinder(ox + 80, oy + 60, 7);
            //specialblocks

            specialblocks = new CollisionObject[7];
            for (int i = 0; i < specialblocks.Length; i++)
                specialblocks[i] = new CollisionObject();
            // Two circles around the platform centre, of radius 20 and 30. mapCollision tests them
            // only while the player is below height 20, and it reverses the outer circle's normal.
            specialblocks[0].makeCylinder(ox + 60, oy + 30, 20);
            specialblocks[1].makeCylinder(ox + 60, oy + 30, 30);

            // Block 2 sits by boatspot1 and block 4 by boatspot2; each blocks while the boat is
            // not docked there. Block 3 blocks while land is not 0, block 5 while water is above
            // -4, and block 6 while water is below 1.
            specialblocks[2].makeRect(ox + 30, oy + 93, 10, 6);
            specialblocks[3].makeRect(ox + 40, oy + 80, 5, 5);

            specialblocks[4].makeRect(ox + 90, oy + 90, 5, 5);
            specialblocks[5].makeRect(ox + 150, oy + 150, 30, 10);

            specialblocks[6].makeRect(ox + 30, oy + 15, 15, 15);

            //objects
            spires = new Object[150];
            spires[0] = new Object(new Vector3(ox, 0, oy), 0, -1);
            spires[0].model = content.Load<Model>("models/objects/700/world_seven");
            spires[0].bumpmap = content.Load<Texture2D>("models/objects/700/gravelbump");

            spires[1] = new Object(new Vector3(ox + 60, 20.10f, oy + 30), 0, -1);
            spires[1].model = content.Load<Model>("models/objects/700/floor");

            spires[2] = new Object(new Vector3(ox+49, -10, oy + 20), 0, -1);
            spires[2].model = content.Load<Model>("models/objects/700/ruins");
            spires[2].bumpmap = content.Load<Texture2D>("models/objects/600/libraryextbump");

            spires[3] = new Object(new Vector3(ox + 52, 19, oy + 38), 0, 106);
            spires[4] = new Object(new Vector3(ox + 65, 18, oy + 59), 0, 106);
            spires[5] = new Object(new Vector3(ox + 50, 17, oy + 58), 0, 106);
            spires[6] = new Object(new Vector3(ox + 53, 18, oy + 59), 0, 106);
            spires[7] = new Object(new Vector3(ox + 56, 17, oy + 58), 0, 106);
            spires[8] = new Object(new Vector3(ox + 59, 19, oy + 58), 0, 106);

            spires[9] = new Object(new Vector3(ox + 60, 0, oy + 70), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[10] = new Object(new Vector3(ox + 65, 0, oy + 140), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[11] = new Object(new Vector3(ox + 68, 0, oy + 110), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[12] = new Object(new Vector3(ox + 30, 0, oy + 140), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[13] = new Object(new Vector3(ox + 135, 0, oy + 140), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[14] = new Object(new Vector3(ox + 95, 0, oy + 145), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[15] = new Object(new Vector3(ox + 130, 0, oy + 100), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);

            spires[16] = new Object(new Vector3(ox + 200, 0, oy + 110), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[17] = new Object(new Vector3(ox + 140, 0, oy + 190), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);

            spires[18] = new Object(new Vector3(ox + 5, 0, oy + 87), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[19] = new Object(new Vector3(ox + 8, 0, oy + 70), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[20] = new Object(new Vector3(ox + 2, 0, oy + 30), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[21] = new Object(new Vector3(ox + 50, 0, oy + 150), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[22] = new Object(new Vector3(-10, 0, -10), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[23] = new Object(new Vector3(0, 0, -5), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);
            spires[24] = new Object(new Vector3(105 + ox, 0, oy + 95), (float)Math.PI * 2 * (float)rand.NextDouble(), 704);

            int x, y;
            // Scatters the remaining 125 at random offsets from -200 to 399 in X and -200 to 139
            // in Z, with id 704 or 705. A draw inside any of the three excluded rectangles is
            // retried through i--, so the loop ends only once every slot is filled.
            for (int i = 25; i < spires.Length; i++)
            {
                x = rand.Next(600) - 200;
                y = rand.Next(340) - 200;

                if (!inRect(-5, 95, 230, 65, x, y) && !inRect(20, -10, 80, 100, x, y)
                    && !inRect(30, 80, 70, 20, x, y))
                    spires[i] = new Object(new Vector3(x + ox, 0, y + oy), (float)Math.PI * 2 * (float)rand.NextDouble(), 704 + rand.Next(2));
                else
                    i--;
            }

            // Slots 0 to 2 keep their directly loaded models and skip ol; every later slot must
            // already be filled here, which the retry loop above ensures.
            for (int i = 3; i < spires.Length; i++)
                ol.loadObject(false, ref spires[i]);

            //land
            land = new Object(new Vector3(ox, -4, oy), 0, -1);
            land.model = content.Load<Model>("models/objects/700/land");


            //boat
            boat = new Object(new Vector3(5+ox, waterheight, 109+oy), 0, 703); ol.loadObject(true, ref boat);

            //rock
            rock = new Object(new Vector3(18 + ox, 0, 145 + oy), 0, 117); ol.loadObject(true, ref rock);

            // Statues at heights 19, 19.5 and 20 with yaws 0, π/2 and π. In Update's tile counts,
            // statue i weighs i+1.
            statue = new Object[3];
            statue[0] = new Object(new Vector3(ox + 55, 19, oy + 25), 0, 701);
            statue[1] = new Object(new Vector3(ox + 65, 19.5f, oy + 25), (float)Math.PI / 2, 701);
            statue[2] = new Object(new Vector3(ox + 55, 20, oy + 35), (float)Math.PI, 701);
            ol.loadObject(true, ref statue[0]);
            ol.loadObject(true, ref statue[1]);
            ol.loadObject(true, ref statue[2]);
            speed = new Vector2[3];
            speed[0] = speed[1] = speed[2] = Vector2.Zero;
            // Each wall is a thin rectangle along one side of the tile square.
            statueblock = new CollisionObject[4];
            statueblock[0] = new CollisionObject();
            statueblock[0].makeRect(48 + ox, 18 + oy, 3, 24);
            statueblock[1] = new CollisionObject();
            statueblock[1].makeRect(48 + ox, 18 + oy, 24, 3);
            statueblock[2] = new CollisionObject();
            statueblock[2].makeRect(69 + ox, 18 + oy, 3, 24);
            statueblock[3] = new CollisionObject();
            statueblock[3].makeRect(48 + ox, 39 + oy, 24, 3);

            // Four 10x10 tiles forming a 20x20 square at (50, 20) from the origin; Update tests
            // each statue's centre point against them.
            tiles = new CollisionObject[4];
            tiles[0] = new CollisionObject();
            tiles[0].makeRect(50 + ox, 20 + oy, 10, 10);
            tiles[1] = new CollisionObject();
            tiles[1].makeRect(60 + ox, 20 + oy, 10, 10);
            tiles[2] = new CollisionObject();
            tiles[2].makeRect(50 + ox, 30 + oy, 10, 10);
            tiles[3] = new CollisionObject();
            tiles[3].makeRect(60 + ox, 30 + oy, 10, 10);
        }

        /// <summary>
        /// Captures the state that Update and mapCollision change, so the boulder must already be
        /// linked. The values in speed[] are not part of the checkpoint.
        /// </summary>
        public override void SaveCheckpoint()
        {
            // The hint and text counter hintstage is saved with the puzzle state, so reloading also
            // rewinds the story messages.
            savedtexttrack = hintstage;
            savedwater = waterheight;
            savedboat = boat.position;
            savedrock = rock.position;
            savedboulder = boulder.position;
            savedland = land.position;
            savedS1 = statue[0].position;
            savedS2 = statue[1].position;
            savedS3 = statue[2].position;
            if (statue.Length > 3)
                savedS4 = statue[3].position;
        }
        /// <summary>
        /// Water and land jump straight to the saved values; Update then eases them toward whatever
        /// targets the restored statue positions give.
        /// </summary>
        public override void LoadCheckpoint()
        {
            hintstage = savedtexttrack;
            waterheight = savedwater;
            boat.position = savedboat;
            rock.position = savedrock;
            boulder.position = savedboulder;
            land.position = savedland;
            statue[0].position = savedS1;
            statue[1].position = savedS2;
            statue[2].position = savedS3;
            if (statue.Length > 3)
                statue[3].position = savedS4;
        }

        /// <summary>
        /// Takes the boulder from the linked objects by id 702. If several objects match, the last
        /// one wins; if none matches, boulder stays null and the next line throws. At difficulty 0
        /// the boulder is only marked not alive, and Update still moves it.
        /// </summary>
        public override void linkLevel(ref Object[] tileobjects, ref Object[] norobjects)
        {
            for (int i = 0; i < norobjects.Length; i++)
            {
                if (norobjects[i].id == 702)
                    boulder = norobjects[i];
            }
            boulderstart = (int)boulder.position.X;

            if (difficultly == 0)
                boulder.alive = false;
        }

        /// <summary>
        /// Returns the ground height at (x, z) for the caller's current y, testing areas in
        /// priority order: the platform top, the ramp ring within 30.5 of the centre, the slope
        /// rectangle at (150, 150), the flat -3 area at (150, 90), and otherwise y snapped to a
        /// multiple of 5.
        /// </summary>
        public override float heightmap(float x, float y, float z)
        {
            float ax = x - ox;
            float bz = z - oy;
            free.vector3a.X = x;
            free.vector3a.Y = y;
            free.vector3a.Z = z;
            free.vector3b.X = 60 + ox;
            free.vector3b.Y = 0;
            free.vector3b.Z = 30 + oy;
            float result = y;

            if (inRect(50, 20, 20, 30, ax, bz))
                result = 20;
            else if (distanceIgnoreY(ref free.vector3a, ref free.vector3b) <= 30.5)
            {
                // Example: at ax=60, bz=0, Atan2(30, 0) is π/2. The remap gives -3π/2, adding 2π
                // gives π/2, and the height is 5·π/2 ≈ 7.85. At ax=90, bz=30 the angle ends at π,
                // giving a height of 5π ≈ 15.7.
                float angle = (float)Math.Atan2(30 - bz, ax - 60);
                // The angle is remapped so the ramp rises from 0 to 20 over the open arc; height
                // is angle/4 capped at 20, so 20 is reached at angle 5, outside the arc below 3π/2.
                angle = (float)-(angle + Math.PI);
                if (angle < Math.PI / 2)
                    angle += (float)Math.PI * 2;

                // Only angles strictly between 0 and 3π/2 ramp. The line at bz=30 with ax<60
                // (angle 0), and roughly the quarter where ax<60 and bz>30, keep y.
                if (angle > 0 && angle < 4.712389f)
                {
                    result = 20 * (angle / 4);
                    if (result > 20)
                        result = 20;
                }
            }
            else if (inRect(150, 150, 30, 10, ax, bz))
                result = 3 * (bz - 150) / 10 - 3;
            else if (inRect(150, 90, 70, 70, ax, bz))
                result = -3;
            else
                result = 5 * (int)(Math.Round(result) / 5);

            return result;
        }

        /// <summary>
        /// Snaps a 2D normal to one axis by the octant of its angle, so a pushed statue slides
        /// along X or Z only. Example: (0.7, 0.71) has an angle of about 0.7925, just over π/4, so
        /// it becomes (0, 1). A zero vector is returned unchanged.
        /// </summary>
        void clampVector(ref Vector2 normal)
        {
            if (normal.LengthSquared() == 0)
                return;
            free.doublea = (float)Math.PI / 4;
            free.doubleb = Math.Atan2(normal.Y, normal.X);
            if (free.doubleb < 0)
                free.doubleb += (float)Math.PI * 2;

            // The ranges are (7π/4, 2π) with [0, π/4] for +X, (π/4, 3π/4] for +Y, (3π/4, 5π/4] for
            // -X, and the rest for -Y.
            if (free.doubleb > 7 * free.doublea || free.doubleb <= free.doublea)
            {
                normal.X = 1;
                normal.Y = 0;
            }
            else if (free.doubleb > free.doublea && free.doubleb <= free.doublea * 3)
            {
                normal.X = 0;
                normal.Y = 1;
            }
            else if (free.doubleb > 3 * free.doublea && free.doubleb <= free.doublea * 5)
            {
                normal.X = -1;
                normal.Y = 0;
            }
            else
            {
                normal.X = 0;
                normal.Y = -1;
            }

            normal.Normalize();
        }

        /// <summary>
        /// Returns the first non-zero normal from a fixed order of tests: ring circles, static
        /// blocks, boat, conditional blocks, rock and statues. The boat, rock and statues move only
        /// when their own test is reached and hits, so this order decides which object gets pushed
        /// when several are in reach.
        /// </summary>
        public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
        {
            Vector2 normal = Vector2.Zero;
            Vector3 player = new Vector3(x, y, z);
            float playerx = x - ox;
            float playerz = z - oy;
            free.vector3a.X = 60 + ox;
            free.vector3a.Y = 0;
            free.vector3a.Z = 30 + oy;

            // normal is still zero here. The ring circles apply only below platform height 20.
            if (normal == Vector2.Zero)
            {
                float distance = distanceIgnoreY(ref player, ref free.vector3a);
                float angle = (float)Math.Atan2(30 - playerz, playerx - 60);
                if (angle < 0)
                    angle += (float)Math.PI * 2;
                // Inside radius 15 the inner circle is skipped.
                if (distance > 15 && y < 20)
                    normal = specialblocks[0].checkCollisionCircle(x, z, rad, oldx, oldz);
                // Beyond radius 30, the outer circle is tested only at angles below π or above
                // 4.512389 rad.
                if (distance >= 30 && y < 20 && normal == Vector2.Zero)
                {
                    if (angle < Math.PI || angle > 4.512389f)
                    {
                        normal = specialblocks[1].checkCollisionCircle(x, z, rad, oldx, oldz);
                        normal = new Vector2(-normal.X, -normal.Y);
                    }
                }
            }
            // The test runs in the for iterator, so blocks[i] is checked before i++ and the
            // condition then stops at the first hit; when nothing hits, all 24 are tried.
            for (int i = 0; i < blocks.Length && normal == Vector2.Zero; normal = blocks[i].checkCollisionCircle(x, z, rad, oldx, oldz), i++) ;

            if (normal == Vector2.Zero)
            {
                // While the boat is idle away from both docks, contact whose normal has Y above
                // 0.2 moves it 0.1 in -Z per call. From its start at oy+109, about 30 such calls
                // bring it to oy+106, where Update starts it sailing if X is still below
                // boatspot1.X.
                normal = boat.checkCollisionCircle(x, z, rad, oldx, oldz);
                if (normal.Y > 0.2 && boat.action == 0 && !(boat.position.X == boatspot1.X && boat.position.Z == boatspot1.Z || boat.position.X == boatspot2.X && boat.position.Z == boatspot2.Z))
                    boat.shift(new Vector3(0, 0, -0.1f));
            }
            // Block 2 opens only while the boat is idle and exactly at boatspot1.
            if (normal == Vector2.Zero)
            {
                //if not in upper spot
                if (boat.action != 0 || boat.position.X != boatspot1.X || boat.position.Z != boatspot1.Z)
                    normal = specialblocks[2].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // Unlike block 2, block 4 ignores the boat's action: being exactly at boatspot2 is
            // enough to open it.
            if (normal == Vector2.Zero)
            {
                //if not in lower spot
                if (boat.position.X != boatspot2.X || boat.position.Z != boatspot2.Z)
                    normal = specialblocks[4].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // Update snaps land to its target once within 0.01, so this opens only at target 0.
            // That needs a weight of 2 on tile 0, which only statue 1 alone gives.
            if (normal == Vector2.Zero && land.position.Y != 0)
            {
                normal = specialblocks[3].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // The lowest water target is -4, for an empty tile 1, so this opens only after the
            // water has settled there.
            if (normal == Vector2.Zero && waterheight > -4)
            {
                normal = specialblocks[5].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            // Water targets run -4, -2, 0, 2, 4, 6, 8 for weights 0 to 6. A weight of at least 3
            // on tile 1 (statue 2, or statues 0 and 1) closes this once the water passes 1.
            if (normal == Vector2.Zero && waterheight >= 1)
            {
                normal = specialblocks[6].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
            if (normal == Vector2.Zero)
            {
                // Contact with normal Y above 0.2 moves the rock 0.2 in -Z per call while Z is
                // above oy+128; nothing here moves it back.
                normal = rock.checkCollisionCircle(x, z, rad, oldx, oldz);
                if (normal.Y > 0.2 && rock.position.Z > 128 + oy)
                    rock.shift(new Vector3(0, 0, -0.2f));
            }
            if (normal == Vector2.Zero) {
                // The first statue hit has its normal snapped by clampVector and its speed set to
                // a third of it; for example, (0, 1) gives (0, 0.333). The snapped normal is what
                // the caller gets back.
                for (int i = 0; i < statue.Length && normal == Vector2.Zero; i++)
                {
                    normal = statue[i].checkCollisionCircle(x, z, rad, oldx, oldz);
                    if (normal != Vector2.Zero)
                    {
                        clampVector(ref normal);
                        speed[i].X = normal.X / 3;
                        speed[i].Y = normal.Y / 3;
                    }
                }
            }
            return (normal);
        }

        //return true if blocked
        public bool statueCollision(int statueid, Vector2 normal)
        {
            // Tests the candidate point, current position minus normal/6, with radius 1 against
            // the walls and then the other statues. The statue moves only when nothing is hit. A
            // speed of (0, 0.333) gives a step of about -0.0556 in Z.
            Vector3 newPos = statue[statueid].position;

            newPos.X -= normal.X / 6;
            newPos.Z -= normal.Y / 6;

            Vector2 statueNormal = Vector2.Zero;

            for (int i = 0; i < statueblock.Length && statueNormal == Vector2.Zero; i++)
            {
                statueNormal = statueblock[i].checkCollisionCircle(newPos.X, newPos.Z, 1f, statue[statueid].position.X, statue[statueid].position.Z);
            }
            for (int i = 0; i < statue.Length && statueNormal == Vector2.Zero; i++)
            {
                if (i != statueid)
                    statueNormal = statue[i].checkCollisionCircle(newPos.X, newPos.Z, 1f, statue[statueid].position.X, statue[statueid].position.Z);
            }

            newPos.X += (newPos.X - statue[statueid].position.X) * statueNormal.X;
            newPos.Z += (newPos.Z - statue[statueid].position.Z) * statueNormal.Y;

            // shift receives the difference from the current position, matching its use as a
            // relative move elsewhere in this class.
            newPos = new Vector3(newPos.X - statue[statueid].position.X, 0, newPos.Z - statue[statueid].position.Z);

            if (statueNormal == Vector2.Zero)
                statue[statueid].shift(newPos);


            return statueNormal != Vector2.Zero;
        }

        /// <summary>
        /// In this level the camera is never blocked.
        /// </summary>
        public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
        {
            return Vector2.Zero;
        }

        /// <summary>
        /// Every row of map must hold at least three tiles.
        /// </summary>
        public override void activateMap(ref Tile[][] map)
        {
            for (int i = 0; i < map.Length; i++)
            {
                map[i][0].active = true;
                map[i][1].active = true;
                map[i][2].active = true;
            }
        }

        /// <summary>
        /// Resets wind, water, statues, rock and boat to their load-time values and rebuilds each
        /// one's 1x1 collision square around its new position. Land, boulder, hintstage and statue
        /// speeds are left as they are; the next Update recomputes land and boulder from the
        /// statues' new tiles.
        /// </summary>
        public override void reload()
        {
            windStr = 0.3f;
            windSpeed = 1.2f;
            waterheight = 0f;

            statue[0].position = new Vector3(ox + 55, 19, oy + 25);
            statue[0].clearCollision();
            statue[0].createCollisionRect(statue[0].position.X - .5f, statue[0].position.Z - .5f, 1, 1);

            statue[1].position = new Vector3(ox + 65, 19.5f, oy + 25);
            statue[1].clearCollision();
            statue[1].createCollisionRect(statue[1].position.X - .5f, statue[1].position.Z - .5f, 1, 1);

            statue[2].position = new Vector3(ox + 55, 20, oy + 35);
            statue[2].clearCollision();
            statue[2].createCollisionRect(statue[2].position.X - .5f, statue[2].position.Z - .5f, 1, 1);

            rock.position = new Vector3(18 + ox, 0, 145 + oy);
            rock.clearCollision();
            rock.createCollisionRect(rock.position.X - .5f, rock.position.Z - .5f, 1, 1);

            // Reads waterheight after the reset above, so the boat starts at height 0.
            boat.position = new Vector3(5 + ox, waterheight, 109 + oy);
            boat.clearCollision();
            boat.createCollisionRect(boat.position.X - .5f, boat.position.Z - .5f, 1, 1);
            boat.startIdle();
        }


        /// <summary>
        /// Stage 2 repeats without advancing; getText moves it to 3 once the player reaches the
        /// platform.
        /// </summary>
        public override string getTip()
        {
            string result = "";
            // Tips 3 to 6 cycle, advancing hintstage each time and wrapping from 6 back to 3; a hintstage below 2
            // gives an empty tip.
            switch (hintstage)
            {
                case 2:
                    result = "You can push objects around. Pay attention to statues height and the floor.";
                    break;
                case 3:
                    hintstage++;
                    result = "The statues effect the world. More and taller statues effect it more.";
                    break;
                case 4:
                    hintstage++;
                    result = "The tiles represent water, wind, land, and something else...";
                    break;
                case 5:
                    hintstage++;
                    result = "Move the boat by raising the water and blowing it in some way.";
                    break;
                case 6:
                    hintstage = 3;
                    result = "Match the land height to cross. Move the large block to get behind it.";
                    break;
            }
            return (result);
        }//end
        /// <summary>
        /// A fixed point 15 units above the platform top at (60, 20) from the origin.
        /// </summary>
        public override Vector3 getFunSpot()
        {
            return new Vector3(ox + 60, 35, oy + 20);
        }

        /// <summary>
        /// Each stage needs its own place to advance. Stages 2 and 3 share the platform rectangle,
        /// so standing there gives both messages on successive calls. Every returned message sets
        /// the same out values: 300, 100 and 6.
        /// </summary>
        public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
        {
            int posX = (int)position.X;
            int posZ = (int)position.Z;
            // This test uses absolute coordinates; the platform tests below subtract ox and oy.
            if (hintstage == 0 && inRect(30, 210, 10, 10, posX, posZ))
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "You are not alone.";
            }
            // This step only advances hintstage, with no message, once the player crosses to negative Z.
            if (hintstage == 1 && posZ < 0)
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "";
            }
            if (hintstage == 2 && inRect(50, 20, 20, 30, posX - ox, posZ - oy))
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "Even the elements may be manipulated.";
            }
            if (hintstage == 3 && inRect(50, 20, 20, 30, posX - ox, posZ - oy))
            {
                x = 300; y = 100; sec = 6;
                hintstage++;
                return "Land, Water, Wind, Stone...";
            }
            return "";
        }

        /// <summary>
        /// Tile counts come first because every later step reads them. The order is: move sliding
        /// statues, set the boat's height, drive the boat, ease water and land, set the wind, place
        /// the boulder, then run the boat's own Update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // statuecount[j] sums i+1 over the statues on tile j, so it runs from 0 to 6; a sum of
            // 3 means either statue 2 alone, or statues 0 and 1.
            int[] statuecount = new int[4];
            for (int i = 0; i < statuecount.Length; i++)
                statuecount[i] = 0;

            for (int i = 0; i < statue.Length; i++)
            {
                for (int j = 0; j < tiles.Length; j++)
                {
                    Vector2 normal = Vector2.Zero;
                    normal = tiles[j].checkCollision(statue[i].position.X, statue[i].position.Z, statue[i].position.X, statue[i].position.Z);
                    if (normal != Vector2.Zero)
                        statuecount[j] += i+1;
                }
            }

            // A moving statue steps by -speed/6. Each speed component then loses 0.003 and is
            // zeroed at 0.03 or below, so a speed of 0.333 stops after about 100 frames. A blocked
            // statue reverses at a tenth, 0.0333; friction leaves 0.0303, so it steps back once
            // and stops on the next frame.
            for (int i = 0; i < speed.Length; i++)
            {
                if (speed[i] != Vector2.Zero)
                {
                    if (statueCollision(i, speed[i]))
                    {
                        speed[i].X = -speed[i].X / 10;
                        speed[i].Y = -speed[i].Y / 10;
                    }
                    if (speed[i].X > 0)
                        speed[i].X -= 0.003f;
                    else if (speed[i].X < 0)
                        speed[i].X += 0.003f;

                    if (speed[i].Y > 0)
                        speed[i].Y -= 0.003f;
                    else if (speed[i].Y < 0)
                        speed[i].Y += 0.003f;

                    if (Math.Abs(speed[i].X) <= 0.03f)
                        speed[i].X = 0;
                    if (Math.Abs(speed[i].Y) <= 0.03f)
                        speed[i].Y = 0;
                }
             }


            // Docked at boatspot1 with land above water, the boat rides at land+1, and the else-if
            // below skips that case so the height holds. Docked at boatspot2 with land above
            // water, it stays between water+0.2 and land+1; everywhere else it floats at
            // water+0.2.
            if (boat.position.X == boatspot1.X && boat.position.Z == boatspot1.Z)
            {
                //make sure not under land
                if (land.position.Y > waterheight)
                    boat.position.Y = land.position.Y + 1;
            }

            //make sure not under land
            if (boat.position.X == boatspot2.X && boat.position.Z == boatspot2.Z && land.position.Y > waterheight)
                boat.position.Y = (float)Math.Min(Math.Max(boat.position.Y, waterheight + .2f), land.position.Y + 1);
            else if (boat.position.X != boatspot1.X || boat.position.Z != boatspot1.Z || land.position.Y <= waterheight)
                boat.position.Y = waterheight + .2f;

            // An idle boat starts sailing in three cases: pushed to Z ≤ oy+106 with X below
            // boatspot1.X; docked at boatspot1 with water above 1 and positive wind; or docked at
            // boatspot2 with water at least land+2 and negative wind. In the two dock cases X also
            // steps once, so the boat is no longer exactly docked.
            if (boat.action == 0)
            {
                if (boat.position.Z <= 106 + oy && boat.position.X < boatspot1.X)
                    boat.startAction(1, true);
                else if (boat.position.X == boatspot1.X && boat.position.Z == boatspot1.Z && (waterheight > 1 && windStr > 0))
                {
                    boat.startAction(1, true);
                    boat.position.X += windStr / 4;
                }
                else if (boat.position.X == boatspot2.X && boat.position.Z == boatspot2.Z && (waterheight >= land.position.Y + 2 && windStr < 0))
                {
                    boat.startAction(1, true);
                    boat.position.X += windStr / 4;
                }
            }
            else
            {
                // While sailing, X moves by windStr/4 per frame. With windStr 0.3, the 60-unit run
                // between the docks takes 800 frames.
                boat.position.X += windStr / 4;

                if (boat.position.Z != boatspot1.Z)
                {
                    boat.position.Z -= 0.02f;
                    if (Math.Abs(boat.position.Z - boatspot1.Z) < 0.1f)
                        boat.position.Z = boatspot1.Z;
                }

                // Snapping X exactly onto a dock when within one step lets the equality tests here
                // and in mapCollision match.
                if (Math.Abs(boat.position.X - boatspot1.X) < Math.Abs(windStr / 4))
                {
                    boat.position.X = boatspot1.X;
                    boat.startIdle();
                }
                else if (Math.Abs(boat.position.X - boatspot2.X) < Math.Abs(windStr / 4))
                {
                    boat.position.X = boatspot2.X;
                    boat.startIdle();
                }
            }

            // Water moves 1/120 of the gap per frame and snaps within 0.01. Example: statues 0 and
            // 2 on tile 1 give 1+3=4, so the target is (4-2)*2=4; from 0, the first frame adds
            // 4/120 ≈ 0.033.
            int count = (statuecount[1] - 2) * 2;
            if (waterheight == count || Math.Abs(count-waterheight) < 0.01f)
                waterheight = count;
            else
                waterheight += (count - waterheight) / 120;


            // Land follows the same rule from tile 0; an empty tile gives target -4.
            count = (statuecount[0]-2)*2;
            if (land.position.Y == count || Math.Abs(count - land.position.Y) < 0.01f)
                land.position.Y = count;
            else
                land.position.Y += (count - land.position.Y) / 120;

            // A weight of 0 on tile 2 gives windStr -0.2, 2 gives 0 and 3 gives 0.1. Its sign sets
            // which way a sailing boat moves.
            windStr = .1f * (statuecount[2] - 2);
            windSpeed = 0.5f * (statuecount[2] - 2) + 0.1f;

            // windSpeed passes 1.5 only at weights 5 or 6 (1.6 or 2.1). Each statue is then pushed
            // about 0.0167 in +X per frame unless blocked.
            if (windSpeed > 1.5f)
            {
                free.vector2a.X = -0.1f;
                free.vector2a.Y = 0;
                statueCollision(0, free.vector2a);
                statueCollision(1, free.vector2a);
                statueCollision(2, free.vector2a);
            }
            // Moves in 10-unit steps until X equals boulderstart + 20·weight, updating tile.X on
            // each step. A weight of 3 means six steps in one frame.
            while (boulder.position.X < boulderstart + 20*statuecount[3])
            {
                boulder.shift(new Vector3(10, 0, 0));
                boulder.tile.X++;
            }
            while (boulder.position.X > boulderstart + 20 * statuecount[3])
            {
                boulder.shift(new Vector3(-10, 0, 0));
                boulder.tile.X--;
            }

            boat.Update(gameTime);
        }


        /// <summary>
        /// Draws only while the player is at negative Z or inside one of three rectangles given in
        /// absolute coordinates; elsewhere it only restores the smaller shadow box.
        /// </summary>
        public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
        {
            // From spires[3] on, and for the boat, rock and statues, an object is drawn when it is
            // within 10 units ignoring height, or when its angleDiff from the facing is under 2.
            float minDiff = 2;

            if (position.Z < 0 || inRect(40, 0, 50, 20, position.X, position.Z)
                || inRect(140, 0, 50, 20, position.X, position.Z)
                || inRect(190, 0, 30, 20, position.X, position.Z))
            {
                shadowheight = 50;
                shadowdepth = 65;
                shadowwidth = 100;

                drawSomeObject(ref spires[0], ref gameTime);
                drawSomeObject(ref spires[1], ref gameTime);
                drawSomeObject(ref spires[2], ref gameTime);
                for (int i = 3; i < spires.Length; i++)
                {
                    if (distanceIgnoreY(ref position, ref spires[i].position) < 10 || angleDiff(ref position, ref spires[i].position, face) < minDiff)
                        drawSomeObject(ref spires[i], ref gameTime);
                }

                drawSomeObject(ref land, ref gameTime);
                if (distanceIgnoreY(ref position, ref boat.position) < 10 || angleDiff(ref position, ref boat.position, face) < minDiff)
                    drawSomeObject(ref boat, ref gameTime);
                if (distanceIgnoreY(ref position, ref rock.position) < 10 || angleDiff(ref position, ref rock.position, face) < minDiff)
                    drawSomeObject(ref rock, ref gameTime);
                for (int i = 0; i < statue.Length; i++)
                {
                    if (distanceIgnoreY(ref position, ref statue[i].position) < 10 || angleDiff(ref position, ref statue[i].position, face) < minDiff)
                        drawSomeObject(ref statue[i], ref gameTime);
                }
                // Uses the current waterheight, so the eased level shows directly.
                drawWater(ref gameTime, new Vector3(-200, waterheight, -340), new Vector2(600, 340), camPos);
            }
            else
            {
                shadowheight = 30;
                shadowdepth = 45;
                shadowwidth = 60;
            }

        }

    }//end class
}//end namespace
