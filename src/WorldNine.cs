/*
 * Builds and runs one level. LoadContent places the terrain, collision rectangles, props and
 * randomly scattered trees. It also places three switches with a 3 by 3 grid of tombstones, and
 * the plate, bridge, door, fence, dead tree and trunk obstacles that the plate and switches open.
 * Each frame the core asks it for the height at a position, player and camera collisions,
 * interactions, story text, AI scripting and drawing. Three counters carry the progress: hintstage
 * drives text and tips, aitrack steps the scripted AI, and cuttrack steps the closing cutscene.
 * getText, updateAI and cutsceneUpdate each read and advance the others' counters, so they form
 * one chain, and linkLevel must have found the sword before getText or updateAI run.
 */
namespace Labyrinth;

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

internal class WorldNine : World
{
    // objects
    private Object world_nine;

    private Object world_nine_path;
    private Object world_nine_land;
    private Object[] objects;
    private Object[] artobjects;
    /// <summary>
    /// Two collision layers picked by height in mapCollision: layer 0 at ground level and layer 1
    /// for the heights reached on the two ramps in heightmap; camCollision scans both.
    /// </summary>
    private CollisionObject[][] blocks;
    /// <summary>
    /// Blocks a spot only while the bridge is still below height 0; Update raises the bridge once
    /// the plate is fully pressed.
    /// </summary>
    private CollisionObject bridgeblock;
    private Object[] trees;
    /// <summary>
    /// Indexed [switch][slot]: row j holds the three tombstones for switch j at X = ox + 176 + 8j
    /// and Z = oy - 8 + 8·slot, so switch 1, slot 2 sits at (ox + 184, oy + 8).
    /// </summary>
    private Object[][] tombstones;
    /// <summary>
    /// Two shared models that changeSwitch swaps onto tombstone objects: the tall one marks a
    /// switch's current slot, the short one the slot it left.
    /// </summary>
    private Model tombstone;
    private Model talltombstone;

    private Object bridge;
    private Object plate;
    private Object door;
    private Object deadtree;
    private Object treetrunk;
    private Object fence;
    private Object treebridge;

    /// <summary>
    /// Each switch rests in slot 0, 1 or 2, and changeSwitch reads the current slot back from the
    /// switch's action value.
    /// </summary>
    private Object[] switches;
    /// <summary>
    /// Taken by linkLevel from the objects it is given; getText reads its child field, and updateAI
    /// sets that field and clears alive.
    /// </summary>
    private Object sword;

    // story
    private int aitrack;
    /// <summary>
    /// 0 before cutsceneUpdate first runs, 1 while the camera swings round, moved to 2 by updateAI,
    /// then 3 to 5 in cutsceneUpdate; checkVictory reports completion at 5.
    /// </summary>
    private int cuttrack;
    /// <summary>
    /// Set once, when cutsceneUpdate starts the cutscene, from the camera angle and player facing
    /// at that moment.
    /// </summary>
    private double camstart;
    private float facestart;
    /// <summary>
    /// One flag per hiding spot, so each of the four aitrack 2 detours in getText fires only once
    /// until reload clears the flags.
    /// </summary>
    private bool[] spots;

    // checkpointing
    private int savedcut;

    /// <summary>
    /// savedcut and savedai hold cuttrack and aitrack from the last SaveCheckpoint; the hint stage
    /// goes into the inherited savedtexttrack.
    /// </summary>
    private int savedai;

    // *** public ***

    // constructor
    public WorldNine(ref ContentManager cont, ref GraphicsDeviceManager gdm, int diff, ref Free fre, ref SoundManager sm) : base(ref cont, ref gdm, diff, ref fre, ref sm)
    {

    }

    // load all the content specific to the level: 3d models, textures, sounds, etc
    public override void LoadContent()
    {
        // The story counters start at zero so the first getText and updateAI calls begin the
        // script at its opening stage.
        hintstage = 0;
        aitrack = 0;
        cuttrack = 0;

        // Each placement below adds ox and oy to its coordinates, and heightmap subtracts them
        // again, so these two values move the objects, collision shapes and height areas together.
        ox = -70;
        oy = -200;
        // Normalized to unit length; strength and speed are set separately.
        windDir = new Vector3(0.8F, 0.0F, 0.2F);
        windDir.Normalize();
        windStr = 0.1F;
        windSpeed = 0.2F;
        spots = new bool[4];
        int i;
        for (i = 0; i < spots.Length; i++)
        {
            spots[i] = false;
        }
        waterModel = content.Load<Model>("models/objects/water_dirty");
        waterBumpMap = content.Load<Texture2D>("2D/waterbump_dirty");
        watershift = 0.5F;

        suncolor = new Vector3(0.50F, 0.50F, 0.50F);
        ambient = new Vector3(0.70F, 0.70F, 0.80F);
        diffuse = new Vector3(0.60F, 0.58F, 0.50F);
        bbambient = new Vector3(0.25F, 0.30F, 0.30F);
        sundir = new Vector3(-0.30F, -1.0F, 0.30F);
        sundir.Normalize();

        // create collision boxes
        bridgeblock = new CollisionObject();
        bridgeblock.makeRect(ox - 10, oy - 20, 10, 10);
        // Layer 0 holds 34 rects and layer 1 holds 4. mapCollision tests only the layer chosen
        // from the height, so each rect blocks walkers only at its layer's heights.
        blocks = new CollisionObject[2][];
        blocks[0] = new CollisionObject[34];
        int j;
        for (j = 0; j < blocks[0].Length; j++)
        {
            blocks[0][j] = new CollisionObject();
        }
        blocks[0][0].makeRect(ox + 90, oy + 135, 10, 75);
        blocks[0][1].makeRect(ox + 120, oy + 180, 10, 20);
        blocks[0][2].makeRect(ox + 105, oy + 140, 50, 40);
        blocks[0][3].makeRect(ox + 155, oy + 80, 10, 10);
        blocks[0][4].makeRect(ox + 215, oy + 3, 45, 82, true);
        blocks[0][5].makeRect(ox - 20, oy, 85, 100);
        blocks[0][6].makeRect(ox, oy - 25, 155, 20);
        blocks[0][7].makeRect(ox + 150, oy - 35, 60, 10);
        blocks[0][8].makeRect(ox + 150, oy + 25, 50, 10);
        blocks[0][9].makeRect(ox + 215, oy - 25, 65, 21.5F, true);
        blocks[0][10].makeRect(ox + 75, oy + 5, 80, 75);
        blocks[0][11].makeRect(ox + 215, oy + 5, 55, 90, true);
        blocks[0][12].makeRect(ox + 280, oy - 5, 20, 100, true);
        blocks[0][13].makeRect(ox + 230, oy + 100, 20, 40);
        blocks[0][14].makeRect(ox + 240, oy + 130, 30, 70);
        blocks[0][15].makeRect(ox + 300, oy + 100, 10, 30, true);
        blocks[0][16].makeRect(ox + 280, oy + 130, 30, 70, true);
        blocks[0][17].makeRect(ox + 60, oy + 85, 55, 5);
        blocks[0][18].makeRect(ox + 125, oy + 85, 20, 50);
        blocks[0][19].makeRect(ox + 90, oy + 108, 45, 27);
        blocks[0][20].makeRect(ox, oy - 90, 40, 85);
        blocks[0][21].makeRect(ox - 20, oy - 100, 10, 95);
        blocks[0][22].makeRect(ox - 10, oy - 110, 50, 10);
        blocks[0][23].makeRect(ox + 30, oy - 100, 10, 30);
        blocks[0][24].makeRect(ox + 60, oy + 60, 5, 10);
        blocks[0][25].makeRect(ox + 70, oy + 60, 10, 10);
        blocks[0][26].makeRect(ox + 70, oy + 60, 10, 10);
        blocks[0][27].makeRect(ox + 195, oy + 25, 10, 25);
        blocks[0][28].makeRect(ox + 200, oy + 45, 40, 10);
        blocks[0][29].makeRect(ox + 215, oy + 35, 5, 5);
        blocks[0][30].makeRect(ox + 220, oy + 40, 5, 5);
        blocks[0][31].makeRect(ox - 20, oy - 10, 5, 10);
        blocks[0][32].makeRect(ox + 213, oy - 8, 5, 6.5F);
        blocks[0][33].makeRect(ox + 213, oy + 1.5F, 5, 6.5F);
        blocks[1] = new CollisionObject[4];
        int k;
        for (k = 0; k < blocks[1].Length; k++)
        {
            blocks[1][k] = new CollisionObject();
        }
        // Layer 1 is consulted only when the height passed to mapCollision is at least 2, which
        // the two ramps in heightmap reach.
        blocks[1][0].makeRect(ox + 58, oy + 131, 40, 2);
        blocks[1][1].makeRect(ox + 40, oy + 121, 48, 8);
        blocks[1][2].makeRect(ox + 40, oy + 109, 50, 10);
        blocks[1][3].makeRect(ox + 90, oy + 119, 10, 20);

        // create world objects
        objects = new Object[53];
        // Fifty-three solid props. mapCollision tests them only below height 9, and skips those
        // with id 402 once the height is above 0.
        objects[0] = new Object(new Vector3(89 + ox, 0, 106 + oy), 0, 401);
        objects[1] = new Object(new Vector3(89 + ox, 0, 116 + oy), 0, 401);
        objects[2] = new Object(new Vector3(89 + ox, 0, 126 + oy), 0, 401);
        objects[3] = new Object(new Vector3(83 + ox, 0, 130 + oy), MathHelper.PiOver2, 401);
        objects[4] = new Object(new Vector3(75 + ox, 0, 132 + oy), MathHelper.PiOver2, 401);
        objects[5] = new Object(new Vector3(65 + ox, 0, 132 + oy), MathHelper.PiOver2, 401);
        objects[6] = new Object(new Vector3(55 + ox, 0, 132 + oy), MathHelper.PiOver2, 401);
        objects[7] = new Object(new Vector3(45 + ox, 0, 132 + oy), MathHelper.PiOver2, 401);
        objects[8] = new Object(new Vector3(35 + ox, 0, 132 + oy), MathHelper.PiOver2, 401);
        objects[9] = new Object(new Vector3(25 + ox, 0, 132 + oy), MathHelper.PiOver2, 401);
        objects[10] = new Object(new Vector3(19 + ox, 0, 128 + oy), 0, 401);
        objects[11] = new Object(new Vector3(19 + ox, 0, 118 + oy), 0, 401);
        objects[12] = new Object(new Vector3(19 + ox, 0, 108 + oy), 0, 401);
        objects[13] = new Object(new Vector3(21 + ox, 0, 102 + oy), MathHelper.PiOver2, 401);
        objects[14] = new Object(new Vector3(31 + ox, 0, 102 + oy), MathHelper.PiOver2, 401);
        objects[15] = new Object(new Vector3(41 + ox, 0, 102 + oy), MathHelper.PiOver2, 401);
        objects[16] = new Object(new Vector3(53 + ox, 0, 100 + oy), MathHelper.PiOver2, 401);
        objects[17] = new Object(new Vector3(63 + ox, 0, 100 + oy), MathHelper.PiOver2, 401);
        objects[18] = new Object(new Vector3(73 + ox, 0, 100 + oy), MathHelper.PiOver2, 401);
        objects[19] = new Object(new Vector3(79 + ox, 0, 104 + oy), 0, 401);
        objects[20] = new Object(new Vector3(69 + ox, 0, 114 + oy), 0, 401);
        objects[21] = new Object(new Vector3(55 + ox, 0, 114 + oy), 0, 401);
        objects[22] = new Object(new Vector3(51 + ox, 0, 126 + oy), 0, 401);
        objects[23] = new Object(new Vector3(47 + ox, 0, 104 + oy), 0, 401);
        objects[24] = new Object(new Vector3(47 + ox, 0, 114 + oy), 0, 401);
        objects[25] = new Object(new Vector3(63 + ox, 0, 110 + oy), MathHelper.PiOver2, 401);
        objects[26] = new Object(new Vector3(83 + ox, 0, 120 + oy), MathHelper.PiOver2, 401);
        objects[27] = new Object(new Vector3(73 + ox, 0, 120 + oy), MathHelper.PiOver2, 401);
        objects[28] = new Object(new Vector3(63 + ox, 0, 120 + oy), MathHelper.PiOver2, 323);
        objects[29] = new Object(new Vector3(49 + ox, 0, 120 + oy), MathHelper.Pi, 402);
        objects[30] = new Object(new Vector3(69 + ox, 0, 130 + oy), MathHelper.Pi, 402);
        objects[31] = new Object(new Vector3(38 + ox, 0, 110 + oy), 0, 319);
        objects[32] = new Object(new Vector3(23 + ox, 0, 106 + oy), MathHelper.PiOver2, 904);
        objects[33] = new Object(new Vector3(25 + ox, 0, 109 + oy), MathHelper.PiOver2, 904);
        objects[34] = new Object(new Vector3(23 + ox, 0, 125 + oy), MathHelper.PiOver2, 904);
        objects[35] = new Object(new Vector3(25 + ox, 0, 128 + oy), MathHelper.PiOver2, 904);
        objects[36] = new Object(new Vector3(45 + ox, 0, 124 + oy), MathHelper.PiOver2, 904);
        objects[37] = new Object(new Vector3(47 + ox, 0, 128 + oy), MathHelper.PiOver2, 904);
        objects[38] = new Object(new Vector3(207 + ox, 0, 0 + oy), 0, 907);
        objects[39] = new Object(new Vector3(207 + ox, 0, 0 + oy), 3 * MathHelper.PiOver2, 906);
        objects[40] = new Object(new Vector3(275 + ox, 0, 105 + oy), 0, 906);
        objects[41] = new Object(new Vector3(254 + ox, 0, 106 + oy), 0, 904);
        objects[42] = new Object(new Vector3(260 + ox, 0, 106 + oy), 0, 904);
        objects[43] = new Object(new Vector3(254 + ox, 0, 116 + oy), 0, 904);
        objects[44] = new Object(new Vector3(260 + ox, 0, 115 + oy), 0, 904);
        objects[45] = new Object(new Vector3(288 + ox, 0, 104 + oy), 0, 904);
        objects[46] = new Object(new Vector3(295 + ox, 0, 104 + oy), 0, 904);
        objects[47] = new Object(new Vector3(288 + ox, 0, 111 + oy), 0, 904);
        objects[48] = new Object(new Vector3(295 + ox, 0, 112 + oy), 0, 904);
        objects[49] = new Object(new Vector3(260 + ox, 0, 124 + oy), 0, 904);
        objects[50] = new Object(new Vector3(270 + ox, 0, 120 + oy), 0, 904);
        objects[51] = new Object(new Vector3(280 + ox, 0, 120 + oy), 0, 904);
        objects[52] = new Object(new Vector3(290 + ox, 0, 121 + oy), 0, 904);
        // The angles used are 0, π/2, π and 3π/2; only objects at 0 or π are loaded without the
        // third argument, and the rest pass true.
        for (i = 0; i < objects.Length; i++)
        {
            if (objects[i].angle == 0 || objects[i].angle == MathHelper.Pi)
            {
                ol.loadObject(true, ref objects[i]);
            }
            else
            {
                ol.loadObject(true, ref objects[i], true);
            }
        }

        // Decoration only: each piece is loaded with false as the first argument and is never
        // tested in mapCollision.
        artobjects = new Object[33];
        artobjects[0] = new Object(new Vector3(91 + ox, 10, 128 + oy), 0, 401);
        artobjects[1] = new Object(new Vector3(91 + ox, 10, 118 + oy), 0, 401);
        artobjects[2] = new Object(new Vector3(89 + ox, 10, 114 + oy), 0, 401);
        artobjects[3] = new Object(new Vector3(55 + ox, 10, 114 + oy), 0, 401);
        artobjects[4] = new Object(new Vector3(47 + ox, 10, 114 + oy), 0, 401);
        artobjects[5] = new Object(new Vector3(47 + ox, 10, 104 + oy), 0, 401);
        artobjects[6] = new Object(new Vector3(79 + ox, 10, 104 + oy), 0, 401);
        artobjects[7] = new Object(new Vector3(85 + ox, 10, 102 + oy), MathHelper.PiOver2, 401);
        artobjects[8] = new Object(new Vector3(75 + ox, 10, 132 + oy), MathHelper.PiOver2, 401);
        artobjects[9] = new Object(new Vector3(85 + ox, 10, 132 + oy), MathHelper.PiOver2, 401);
        artobjects[10] = new Object(new Vector3(89 + ox, 10, 114 + oy), 0, 323);
        artobjects[11] = new Object(new Vector3(51 + ox, 10, 126 + oy), 0, 323);
        artobjects[12] = new Object(new Vector3(69 + ox, 10, 110 + oy), MathHelper.PiOver2, 402);
        artobjects[13] = new Object(new Vector3(73 + ox, 10, 100 + oy), MathHelper.PiOver2, 323);
        artobjects[14] = new Object(new Vector3(60 + ox, 10, 132 + oy), MathHelper.PiOver2, 321);
        artobjects[15] = new Object(new Vector3(58 + ox, 10, 100 + oy), MathHelper.PiOver2, 324);
        artobjects[16] = new Object(new Vector3(51 + ox, 20, 118 + oy), MathHelper.PiOver2, 323);
        artobjects[17] = new Object(new Vector3(55 + ox, 20, 110 + oy), MathHelper.PiOver2, 321);
        artobjects[18] = new Object(new Vector3(155 + ox, 0, 20 + oy), 0, 209);
        artobjects[19] = new Object(new Vector3(155 + ox, 0, 10 + oy), 0, 209);
        artobjects[20] = new Object(new Vector3(155 + ox, 0, -10 + oy), 0, 209);
        artobjects[21] = new Object(new Vector3(155 + ox, 0, -20 + oy), 0, 209);
        artobjects[22] = new Object(new Vector3(160 + ox, 0, 25 + oy), MathHelper.PiOver2, 209);
        artobjects[23] = new Object(new Vector3(170 + ox, 0, 25 + oy), MathHelper.PiOver2, 209);
        artobjects[24] = new Object(new Vector3(180 + ox, 0, 25 + oy), MathHelper.PiOver2, 209);
        artobjects[25] = new Object(new Vector3(190 + ox, 0, 25 + oy), MathHelper.PiOver2, 209);
        artobjects[26] = new Object(new Vector3(200 + ox, 0, 25 + oy), MathHelper.PiOver2, 209);
        artobjects[27] = new Object(new Vector3(160 + ox, 0, -25 + oy), MathHelper.PiOver2, 209);
        artobjects[28] = new Object(new Vector3(170 + ox, 0, -25 + oy), MathHelper.PiOver2, 209);
        artobjects[29] = new Object(new Vector3(180 + ox, 0, -25 + oy), MathHelper.PiOver2, 209);
        artobjects[30] = new Object(new Vector3(190 + ox, 0, -25 + oy), MathHelper.PiOver2, 209);
        artobjects[31] = new Object(new Vector3(200 + ox, 0, -25 + oy), MathHelper.PiOver2, 209);
        artobjects[32] = new Object(new Vector3(210 + ox, 0, -25 + oy), MathHelper.PiOver2, 209);
        for (i = 0; i < artobjects.Length; i++)
        {
            ol.loadObject(false, ref artobjects[i]);
        }

        // Exclusion shapes for the random trees, 20 rects and one cylinder; a candidate point
        // inside any of them is rejected.
        CollisionObject[] pl = new CollisionObject[21];
        int l;
        for (l = 0; l < pl.Length; l++)
        {
            pl[l] = new CollisionObject();
        }
        pl[0].makeRect(ox - 100, oy + 60, 110, 140);
        pl[1].makeRect(ox + 8, oy + 100, 85, 35);
        pl[2].makeRect(ox - 100, oy - 100, 130, 100);
        pl[3].makeRect(ox - 100, oy - 20, 70, 50);
        pl[4].makeRect(ox + 20, oy - 100, 20, 85);
        pl[5].makeRect(ox + 50, oy - 100, 110, 60);
        pl[6].makeCylinder(ox + 140, oy - 20, 15);
        pl[7].makeRect(ox + 65, oy - 5, 90, 10);
        pl[8].makeRect(ox + 155, oy - 25, 60, 50);
        pl[9].makeRect(ox + 65, oy - 5, 10, 90);
        pl[10].makeRect(ox + 65, oy + 80, 70, 5);
        pl[11].makeRect(ox + 145, oy + 80, 10, 60);
        pl[12].makeRect(ox + 98, oy + 133, 57, 9);
        pl[13].makeRect(ox + 98, oy + 133, 9, 49);
        pl[14].makeRect(ox + 98, oy + 178, 24, 24);
        pl[15].makeRect(ox + 170, oy + 170, 130, 30);
        pl[16].makeRect(ox + 200, oy + 60, 100, 100);
        pl[17].makeRect(ox + 215, oy - 100, 100, 140);
        pl[18].makeRect(ox + 230, oy + 30, 100, 40);
        pl[19].makeRect(ox - 15, oy - 5, 10, 80);
        pl[20].makeRect(ox + 65, oy + 89, 65, 12);
        // Rejection sampling: x is drawn from ox - 40 to ox + 289 and z from oy - 60 to oy + 199.
        // A point is kept only if no shape reports a hit, and the loop repeats until 300 trees are
        // placed.
        trees = new Object[300];
        int m = 0;
        bool inp = false;
        while (m < trees.Length)
        {
            float x = rand.Next(330) - 40 + ox;
            float z = rand.Next(260) - 60 + oy;
            inp = false;
            for (int n = 0; n < pl.Length && !inp; n++)
            {
                // Start and end are the same point, so a nonzero vector means the point lies
                // inside the shape; the loop stops at the first shape that reports one.
                inp = (new Vector2(0, 0) != pl[n].checkCollision(x, z, x, z));
            }
            if (!inp)
            {
                // Each tree sinks a random 0 to 1 below ground, gets a random full-circle rotation
                // and an id from 896 to 903.
                trees[m] = new Object(new Vector3(x, -(float)rand.NextDouble(), z), (float)rand.NextDouble() * (2 * MathHelper.Pi), 896 + rand.Next(8));
                // Ids 896 to 900 become 910, so only 901, 902, 903 and 910 remain; a draw of 3
                // gives 899, which becomes 910.
                if (trees[m].id <= 900)
                {
                    trees[m].id = 910;
                }
                ol.loadObject(false, ref trees[m]);
                m++;
            }
        }
        // Nine tombstones in a 3 by 3 grid, each loaded with the third argument true; changeSwitch
        // later swaps their models.
        tombstones = new Object[3][];
        for (int j1 = 0; j1 < 3; j1++)
        {
            tombstones[j1] = new Object[3];
            for (int x = 0; x < 3; x++)
            {
                tombstones[j1][x] = new Object(new Vector3(ox + 176 + j1 * 8, 0, oy - 8 + x * 8), MathHelper.PiOver2, 904);
                ol.loadObject(true, ref tombstones[j1][x], true);
            }
        }
        // Both models must be loaded before startSwitches runs, because changeSwitch assigns them
        // to tombstone objects.
        tombstone = content.Load<Model>("models/objects/900/tombstone");
        talltombstone = content.Load<Model>("models/objects/900/tall_tombstone");
        // The three terrain pieces share the ox/oy origin and id -1. Each gets its model and bump
        // map assigned directly rather than through loadObject.
        world_nine = new Object(new Vector3(ox, 0, oy), 0, -1);
        world_nine.model = content.Load<Model>("models/objects/900/world_nine");
        world_nine.bumpmap = content.Load<Texture2D>("models/objects/900/cliffbump");
        world_nine_path = new Object(new Vector3(ox, 0, oy), 0, -1);
        world_nine_path.model = content.Load<Model>("models/objects/900/world_nine_path");
        world_nine_path.bumpmap = content.Load<Texture2D>("models/objects/900/pathbump");
        world_nine_land = new Object(new Vector3(ox, 0, oy), 0, -1);
        world_nine_land.model = content.Load<Model>("models/objects/900/world_nine_land");
        world_nine_land.bumpmap = content.Load<Texture2D>("models/objects/900/landbump");
        // Starts 20 below ground; Update lifts it once the plate is fully down, and reload puts it
        // back at -20.
        bridge = new Object(new Vector3(ox - 5, -20, oy - 50), 0, 201);
        ol.loadObject(false, ref bridge);
        // heightmap lowers this plate while the player stands on its area, down to -0.5.
        plate = new Object(new Vector3(ox - 12.5F, 0, oy - 2.5F), MathHelper.Pi, 208);
        ol.loadObject(false, ref plate);
        // Blocks movement while its action is 0; tryInteract starts action 1 on it.
        treebridge = new Object(new Vector3(ox + 67, 0, oy + 72), 0, 909);
        ol.loadObject(true, ref treebridge);
        door = new Object(new Vector3(ox + 200, 0, oy), MathHelper.Pi, 306);
        ol.loadObject(true, ref door);
        // Given a random rotation; changeSwitch shows or removes it depending on the switch
        // layout.
        deadtree = new Object(new Vector3(ox + 200, 0, oy - 16), (float)rand.NextDouble() * (2 * MathHelper.Pi), 910);
        ol.loadObject(true, ref deadtree);
        treetrunk = new Object(new Vector3(ox + 200, 0, oy + 16), 0, 903);
        ol.loadObject(true, ref treetrunk);
        // On difficulty 1 the trunk starts gone, and changeSwitch restores it only on difficulty
        // 0, so on difficulty 1 it stays gone.
        if (difficultly == 1)
        {
            treetrunk.alive = false;
        }
        // Continues the z = oy + 25 row of decorative fence pieces, which stops at x = ox + 200.
        // Unlike them it collides, and changeSwitch can remove it on difficulties other than 0.
        fence = new Object(new Vector3(210 + ox, 0, 25 + oy), MathHelper.PiOver2, 209);
        ol.loadObject(true, ref fence);

        // Switch 0 is placed at angle 0 and the other two at π; on difficulty 1 switch 2 moves to
        // (ox + 210, oy + 40).
        switches = new Object[3];
        switches[0] = new Object(new Vector3(ox + 28, 0, oy + 117), 0, 908);
        switches[1] = new Object(new Vector3(ox + 25, 0, oy - 95), MathHelper.Pi, 908);
        switches[2] = new Object(new Vector3(ox + 165, 0, oy - 0), MathHelper.Pi, 908);
        if (difficultly == 1)
        {
            switches[2].position = new Vector3(210 + ox, 0, 40 + oy);
        }
        // Switch 0 is loaded without the third argument, switches 1 and 2 with true.
        ol.loadObject(true, ref switches[0]);
        ol.loadObject(true, ref switches[1], true);
        ol.loadObject(true, ref switches[2], true);

        // Must come after the switches and tombstone models exist, since changeSwitch uses both.
        startSwitches();
    }

    /// <summary>
    /// Sets the switches to the slots the level starts with on this difficulty.
    /// </summary>
    private void startSwitches()
    {
        // Difficulty 0 asks for slots 0, 1, 2 on switches 0, 1, 2, one of the layouts changeSwitch
        // checks for. Any other difficulty asks for 1, 0, 2, which matches none of them.
        if (difficultly == 0)
        {
            changeSwitch(0, 0);
            changeSwitch(1, 1);
            changeSwitch(2, 2);
        }
        else
        {
            changeSwitch(0, 1);
            changeSwitch(1, 0);
            changeSwitch(2, 2);
        }
    }

    /// <summary>
    /// Stores only the three story counters; switch slots, spots, plate and bridge aren't captured
    /// here.
    /// </summary>
    public override void SaveCheckpoint()
    {
        savedtexttrack = hintstage;
        savedcut = cuttrack;
        savedai = aitrack;
    }

    /// <summary>
    /// Restores the counters from the last SaveCheckpoint; savedcut and savedai are 0 if
    /// SaveCheckpoint never ran.
    /// </summary>
    public override void LoadCheckpoint()
    {
        hintstage = savedtexttrack;
        cuttrack = savedcut;
        aitrack = savedai;
    }

    /**
	 * Add the sword
	 */

    public override void linkLevel(ref Object[] tileobjects, ref Object[] norobjects)
    {
        // Builds a copy one slot longer than tileobjects so an object can be appended, then hands
        // the larger array back through the ref parameter.
        Object[] o1 = new Object[tileobjects.Length + 1];
        for (int i = 0; i < tileobjects.Length; i++)
        {
            o1[i] = tileobjects[i];
        }
        // Keeps the last object with id 14 as the sword; when several match, later ones replace
        // earlier ones.
        for (int i = 0; i < norobjects.Length; i++)
        {
            if (norobjects[i].id == 14)
            {
                sword = norobjects[i];
            }
        }
        // The appended object starts at the origin with id 15 and is marked not alive right after
        // loading.
        o1[tileobjects.Length] = new Object(Vector3.Zero, 0, 15);
        ol.loadObject(false, ref o1[tileobjects.Length]);
        o1[tileobjects.Length].alive = false;
        tileobjects = o1;
    }

    /// <summary>
    /// Returns the height for a point. The plate area sinks under the walker, two ramps rise
    /// linearly, and elsewhere the given height is snapped to a multiple of 5.
    /// </summary>
    public override float heightmap(float x, float y, float z)
    {
        // x1 and z1 are relative to ox/oy, so the areas below follow the same layout as the placed
        // objects.
        float x1 = x - ox;
        float z1 = z - oy;
        float height = y;
        if (inRect(-15, -5, 5, 5, x1, z1))
        {
            // Each call made while standing here lowers the plate by 0.005, so from 0 it reaches
            // the -0.5 limit after 100 calls; it only goes back up in reload.
            plate.position.Y -= 0.005F;
            if (plate.position.Y < -0.5F)
            {
                plate.position.Y = -0.5F;
            }
            // The standing height is 0.5 above the plate position, so it falls from 0.5 to 0 as
            // the plate sinks.
            height = plate.position.Y + 0.5F;
        }
        else if (inRect(38, 119, 20, 2, x1, z1))
        {
            // Ramp from height 0 at x1 = 38 to height 10 at x1 = 58; at x1 = 48 it gives -10 · (38
            // - 48) / 20 = 5.
            height = -10.0F * (38 - x1) / 20;
        }
        else if (inRect(58, 129, 20, 2, x1, z1))
        {
            // Same slope starting at x1 = 58: height 0 there and 10 at x1 = 78.
            height = -10.0F * (58 - x1) / 20;
        }
        else
        {
            // Integer division truncates toward zero, so 7.6 rounds to 8 and becomes 5, -3 becomes
            // 0, and -7 becomes -5.
            height = 5 * (((int)Math.Round(height)) / 5);
        }
        return height;
    }

    // checkCollision HELPER FUNCTION * called by main core
    // the main controller for collision checking
    public override Vector2 mapCollision(float x, float y, float z, float rad, float oldx, float oldz)
    {
        // Checks run in a fixed order and stop at the first nonzero push-back vector, which is
        // returned; only the block and prop results are normalized.
        Vector2 toreturn = Vector2.Zero;
        // Chooses the layer: y = 0 gives 0.8, layer 0; y = 5 gives 1.3, layer 1. Any y above -18
        // and below 2 selects layer 0, and 2 up to below 12 selects layer 1.
        int cl = (int)((y + 8) / 10);
        for (int i = 0; i < blocks[cl].Length && toreturn == Vector2.Zero; i++)
        {
            toreturn = blocks[cl][i].checkCollisionCircle(x, z, rad, oldx, oldz);
            if (toreturn != Vector2.Zero)
            {
                toreturn.Normalize();
            }
        }
        // Props are ignored at height 9 and above.
        if (toreturn == Vector2.Zero && y < 9)
        {
            for (int i = 0; i < objects.Length && toreturn == Vector2.Zero; i++)
            {
                // Objects with id 402 are skipped once the height is above 0, so they block only
                // at ground level or below.
                if (objects[i].id != 402 || !(y > 0))
                {
                    toreturn = objects[i].checkCollisionCircle(x, z, rad, oldx, oldz);
                }
                if (toreturn != Vector2.Zero)
                {
                    toreturn.Normalize();
                }
            }
        }
        if (toreturn == Vector2.Zero)
        {
            // Switches, tombstones and the removable obstacles below are checked at every height.
            for (int i = 0; i < 3 && toreturn == Vector2.Zero; i++)
            {
                toreturn = switches[i].checkCollisionCircle(x, z, rad, oldx, oldz);
            }
        }
        if (toreturn == Vector2.Zero)
        {
            for (int i = 0; i < 3 && toreturn == Vector2.Zero; i++)
            {
                for (int j = 0; j < 3 && toreturn == Vector2.Zero; j++)
                {
                    toreturn = tombstones[i][j].checkCollisionCircle(x, z, rad, oldx, oldz);
                }
            }
        }
        if (toreturn == Vector2.Zero && deadtree.alive)
        {
            toreturn = deadtree.checkCollisionCircle(x, z, rad, oldx, oldz);
        }
        if (toreturn == Vector2.Zero && treetrunk.alive)
        {
            toreturn = treetrunk.checkCollisionCircle(x, z, rad, oldx, oldz);
        }
        // Collides only while its action is 0; once tryInteract starts action 1 it no longer
        // blocks.
        if (toreturn == Vector2.Zero && treebridge.action == 0)
        {
            toreturn = treebridge.checkCollisionCircle(x, z, rad, oldx, oldz);
        }
        // Blocks this spot until Update has raised the bridge to height 0.
        if (toreturn == Vector2.Zero && bridge.position.Y < 0.0F)
        {
            toreturn = bridgeblock.checkCollisionCircle(x, z, rad, oldx, oldz);
        }
        if (toreturn == Vector2.Zero && door.alive)
        {
            toreturn = door.checkCollisionCircle(x, z, rad, oldx, oldz);
        }
        if (toreturn == Vector2.Zero && fence.alive)
        {
            toreturn = fence.checkCollisionCircle(x, z, rad, oldx, oldz);
        }
        return toreturn;
    }

    // check the collision * called by main core
    // the main controller for camera collision checking
    public override Vector2 camCollision(float x, float y, float z, float oldx, float oldz)
    {
        // Tests a 0.1 radius circle against every rect flagged hitCamera on both layers, ignoring
        // height and all props. The first hit is returned, and no later rect is tested after it.
        Vector2 toreturn = Vector2.Zero;
        for (int i = 0; i < blocks.Length; i++)
        {
            for (int j = 0; j < blocks[i].Length && toreturn == Vector2.Zero; j++)
            {
                if (blocks[i][j].hitCamera)
                {
                    toreturn = blocks[i][j].checkCollisionCircle(x, z, 0.1F, oldx, oldz);
                }
            }
        }
        return toreturn;
    }

    // active the levels spawn-point segments * called by the main core
    // calculated via proximity to referenced segments
    public override void activateMap(ref Tile[][] map)
    {
        // Activates the first tile of every row, plus tiles 1 and 2 of rows 2–4 and 18–21, so map
        // needs at least 22 rows of at least 3 tiles.
        for (int i = 0; i < map.Length; i++)
        {
            map[i][0].active = true;
        }
        map[2][1].active = true;
        map[3][1].active = true;
        map[4][1].active = true;
        map[2][2].active = true;
        map[3][2].active = true;
        map[4][2].active = true;
        map[18][1].active = true;
        map[19][1].active = true;
        map[20][1].active = true;
        map[21][1].active = true;
        map[18][2].active = true;
        map[19][2].active = true;
        map[20][2].active = true;
        map[21][2].active = true;
    }

    /**
	 * When player dies reset objects and story
	 */

    public override void reload()
    {
        // The bridge goes back below ground and the plate back up, so the plate has to be pressed
        // again to raise the bridge.
        bridge.position.Y = -20;
        plate.position.Y = 0;
        // changeSwitch never puts the fence back, so it stands again here.
        fence.alive = true;
        // Resets to the slots LoadContent used for this difficulty.
        startSwitches();
        treebridge.startIdle();
        // Story counters and hiding-spot flags restart at zero, replaying the script from its
        // opening stage.
        hintstage = aitrack = cuttrack = 0;
        for (int i = 0; i < spots.Length; i++)
        {
            spots[i] = false;
        }
    }

    /// <summary>
    /// True when opos is under 3.5 units away by distanceIgnoreY and angleDiff from face is below
    /// 0.7; the angle is computed only once the distance test passes.
    /// </summary>
    private bool canInteract(Vector3 upos, float face, Vector3 opos)
    {
        float dist;
        float ang;
        dist = distanceIgnoreY(ref upos, ref opos);
        if (dist < 3.5)
        {
            ang = angleDiff(ref upos, ref opos, face);
            if (ang < 0.7f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Slots 0, 1 and 2 match action groups {0, 3, 5}, {1, 6} and {2, 4}. The action started
    /// depends on the slot left: 1→0 uses 3, 2→0 uses 5, 0→1 uses 1, 2→1 uses 6, 0→2 uses 2, 1→2
    /// uses 4. Asking for the current slot starts nothing. The new slot's tombstone turns tall and
    /// the one left turns short.
    /// </summary>
    private void changeSwitch(int id, int slot)
    {
        tombstones[id][slot].model = talltombstone;
        switch (slot)
        {
            case 0:
                if (switches[id].action == 1 || switches[id].action == 6)
                {
                    switches[id].startAction(3);
                    tombstones[id][1].model = tombstone;
                }
                else if (switches[id].action == 2 || switches[id].action == 4)
                {
                    switches[id].startAction(5);
                    tombstones[id][2].model = tombstone;
                }
                break;
            case 1:
                if (switches[id].action == 0 || switches[id].action == 3 || switches[id].action == 5)
                {
                    switches[id].startAction(1);
                    tombstones[id][0].model = tombstone;
                }
                else if (switches[id].action == 2 || switches[id].action == 4)
                {
                    switches[id].startAction(6);
                    tombstones[id][2].model = tombstone;
                }
                break;
            case 2:
                if (switches[id].action == 0 || switches[id].action == 3 || switches[id].action == 5)
                {
                    switches[id].startAction(2);
                    tombstones[id][0].model = tombstone;
                }
                else if (switches[id].action == 1 || switches[id].action == 6)
                {
                    switches[id].startAction(4);
                    tombstones[id][1].model = tombstone;
                }
                break;
        }
        // The dead tree and door are restored on every call, and the trunk too on difficulty 0,
        // before the layout checks below remove at most one obstacle; the fence is never restored
        // here.
        deadtree.alive = true;
        if (difficultly == 0)
        {
            treetrunk.alive = true;
        }
        door.alive = true;
        // All three switches in slot 0 removes the dead tree.
        if (switches[0].action == 0 || switches[0].action == 3 || switches[0].action == 5)
        {
            if (switches[1].action == 0 || switches[1].action == 3 || switches[1].action == 5)
            {
                if (switches[2].action == 0 || switches[2].action == 3 || switches[2].action == 5)
                {
                    deadtree.alive = false;
                    return;
                }
            }
        }
        // All three in slot 1 removes the door.
        if (switches[0].action == 1 || switches[0].action == 6)
        {
            if (switches[1].action == 1 || switches[1].action == 6)
            {
                if (switches[2].action == 1 || switches[2].action == 6)
                {
                    door.alive = false;
                    return;
                }
            }
        }
        // All three in slot 2 removes the trunk on difficulty 0 and the fence on any other
        // difficulty.
        if (switches[0].action == 2 || switches[0].action == 4)
        {
            if (switches[1].action == 2 || switches[1].action == 4)
            {
                if (switches[2].action == 2 || switches[2].action == 4)
                {
                    if (difficultly == 0)
                    {
                        treetrunk.alive = false;
                        return;
                    }
                    fence.alive = false;
                    return;
                }
            }
        }
        // Switches 0, 1, 2 in slots 0, 1, 2 has the same effect as all three in slot 2.
        if (switches[0].action == 0 || switches[0].action == 3 || switches[0].action == 5)
        {
            if (switches[1].action == 1 || switches[1].action == 6)
            {
                if (switches[2].action == 2 || switches[2].action == 4)
                {
                    if (difficultly == 0)
                    {
                        treetrunk.alive = false;
                        return;
                    }
                    else
                    {
                        fence.alive = false;
                        return;
                    }
                }
            }
        }
        // Switches 2, 1, 0 in slots 0, 1, 2 removes the dead tree, like all three in slot 0.
        if (switches[2].action == 0 || switches[2].action == 3 || switches[2].action == 5)
        {
            if (switches[1].action == 1 || switches[1].action == 6)
            {
                if (switches[0].action == 2 || switches[0].action == 4)
                {
                    deadtree.alive = false;
                }
            }
        }
    }

    public override bool tryInteract(Vector3 position, float face)
    {
        // Only one switch is considered: the first within 5 units, checked in order 0, 1, 2. The
        // player must then face one of three points 5 units from it, and that point picks the
        // slot. The tree bridge is tried only when no slot was picked.
        bool handled = false;
        if (distanceIgnoreY(ref switches[0].position, ref position) <= 5)
        {
            // For switch 0 the slot points are +Z for slot 0, -X for slot 1 and -Z for slot 2.
            if (canInteract(position, face, new Vector3(switches[0].position.X, 0, switches[0].position.Z + 5)))
            {
                changeSwitch(0, 0);
                handled = true;
            }
            else if (canInteract(position, face, new Vector3(switches[0].position.X - 5, 0, switches[0].position.Z)))
            {
                changeSwitch(0, 1);
                handled = true;
            }
            else if (canInteract(position, face, new Vector3(switches[0].position.X, 0, switches[0].position.Z - 5)))
            {
                changeSwitch(0, 2);
                handled = true;
            }
        }
        else if (distanceIgnoreY(ref switches[1].position, ref position) <= 5)
        {
            // Switch 1 uses +Z, +X and -Z for slots 0, 1 and 2.
            if (canInteract(position, face, new Vector3(switches[1].position.X, 0, switches[1].position.Z + 5)))
            {
                changeSwitch(1, 0);
                handled = true;
            }
            else if (canInteract(position, face, new Vector3(switches[1].position.X + 5, 0, switches[1].position.Z)))
            {
                changeSwitch(1, 1);
                handled = true;
            }
            else if (canInteract(position, face, new Vector3(switches[1].position.X, 0, switches[1].position.Z - 5)))
            {
                changeSwitch(1, 2);
                handled = true;
            }
        }
        else if (distanceIgnoreY(ref switches[2].position, ref position) <= 5)
        {
            // Switch 2 uses -Z, +X and +Z for slots 0, 1 and 2.
            if (canInteract(position, face, new Vector3(switches[2].position.X, 0, switches[2].position.Z - 5)))
            {
                changeSwitch(2, 0);
                handled = true;
            }
            else if (canInteract(position, face, new Vector3(switches[2].position.X + 5, 0, switches[2].position.Z)))
            {
                changeSwitch(2, 1);
                handled = true;
            }
            else if (canInteract(position, face, new Vector3(switches[2].position.X, 0, switches[2].position.Z + 5)))
            {
                changeSwitch(2, 2);
                handled = true;
            }
        }
        // Standing near a switch while facing none of its points also falls through to this test.
        if (!handled && canInteract(position, face, treebridge.position))
        {
            treebridge.startAction(1);
            handled = true;
        }
        return handled;
    }

    // level specific hint text
    public override string getTip()
    {
        // Stages 0–3, 4–6 and 10–16 each share one tip, and every other stage, including 7–9 and
        // 17 upward, uses the default.
        string text = "";
        switch (hintstage)
        {
            case 0:
            case 1:
            case 2:
            case 3:
                text = "Continue exploring for now...";
                break;

            case 4:
            case 5:
            case 6:
                text = "Press 'P' to pick up the sword. Press 'I' while standing just behind the monster to use it.";
                break;
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
                text = "Interact with the 3 stone monuments to shift tombstones. Line up the tombstones.";
                break;
            default:
                text = "You are on your own, and alone.";
                break;
        }
        return text;
    }

    // story, texts that pop up as you finish plot
    public override string getText(ref int x, ref int y, ref int sec, Vector3 position)
    {
        // At most one story branch fires per call. It writes the screen position and seconds to x,
        // y and sec and returns its text; otherwise the text stays empty. A second, separate chain
        // then moves aitrack.
        int ix = (int)position.X; // shorthands
        int iz = (int)position.Z;
        string text = "";
        // Areas are tested against the position truncated to integers, and each triggered stage
        // bumps hintstage so its text fires once.
        if (hintstage == 0 && (inRect(40, 180, 10, 10, ix, iz) || inRect(60, 180, 10, 10, ix, iz)))
        {
            x = 300;
            y = 100;
            sec = 5;
            hintstage++;
            soundmanager.playSong(1, 0.5F);
            text = "One final step...";
        }
        else if (hintstage == 1 && inRect(90, 120, 10, 20, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "You are being hunted...";
        }
        else if (hintstage == 2 && (inRect(90, 190, 10, 10, ix, iz) || inRect(110, 100, 20, 10, ix, iz)))
        {
            x = 300;
            y = 100;
            sec = 5;
            hintstage++;
            text = "No human power can stop it...";
        }
        else if (hintstage == 3 && inRect(80, 60, 30, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 5;
            hintstage++;
            text = "Pick up the fallen's sword. Learn, learn...";
        }
        else if (hintstage < 6 && sword.child != -2 && inRect(70, 30, 10, 10, ix, iz))
        {
            // Repeats on every call near the sword while its child isn't -2 and the stage is below
            // 6, without moving hintstage.
            x = 300;
            y = 100;
            sec = 5;
            text = "Press (X) to pick up the sword.";
        }
        else if (hintstage == 4 && sword.child == -2 && inRect(10, 90, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 5;
            hintstage++;
            text = "Use the sword. One chance, one chance...";
        }
        else if (hintstage == 5 && sword.child == -2 && inRect(10, 100, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 6;
            text = "Get right behind the beast and press (A).";
        }
        else if (hintstage == 5 && sword.child == 0)
        {
            // updateAI sets sword.child to 0 when ai[0] reaches action 14, which jumps the story
            // from stage 5 straight to 10.
            x = 300;
            y = 100;
            sec = 6;
            hintstage = 10;
            text = "Run past! Quickly!";
        }
        else if (hintstage == 10 && inRect(100 + this.ox, 180 + oy, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 6;
            hintstage++;
            text = "What has human strength gained you?";
        }
        else if (hintstage == 11 && inRect(100 + this.ox, 130 + oy, 40, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "So selfish. So arrogant.";
        }
        else if (hintstage == 12 && inRect(140 + this.ox, 80 + oy, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "How often have you seen it yourself?";
        }
        else if (hintstage == 13 && inRect(60 + this.ox, 80 + oy, 20, 20, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "Weak, weak humans. Fragile.";
        }
        else if (hintstage == 14 && inRect(this.ox + 60, this.oy - 5, 20, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "But not you...";
        }
        else if (hintstage == 15 && inRect(this.ox + 150, this.oy - 5, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "But not you.";
        }
        else if (hintstage == 16 && inRect(this.ox + 220, this.oy - 5, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 8;
            hintstage++;
            text = "You can hear me clearly, can't you?";
        }
        else if (hintstage <= 17 && inRect(this.ox + 270, this.oy + 10, 10, 50, ix, iz))
        {
            // The next three stages are set directly using <= and < tests, so reaching these areas
            // early skips any stages before them.
            x = 300;
            y = 100;
            sec = 5;
            hintstage = 18;
            text = "So few can...";
        }
        else if (hintstage <= 18 && inRect(this.ox + 260, this.oy + 80, 30, 60, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 7;
            hintstage = 19;
            text = "Your journey is almost over young one...";
        }
        else if (hintstage < 20 && inRect(200, 0, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 6;
            // Together with aitrack 20, this makes updateAI bring ai[0] back for the chase.
            hintstage = 20;
            aitrack = 20;
            text = "Now it's angry...";
        }
        else if (hintstage == 20 && inRect(250, 30, 10, 10, ix, iz))
        {
            x = 300;
            y = 100;
            sec = 5;
            hintstage++;
            soundmanager.forcePlaySong(4);
            text = "Nowhere to run. You are trapped...";
        }
        else if (hintstage == 21)
        {
            // Stages 21 to 23 need no area and advance on consecutive calls.
            x = 300;
            y = 120;
            sec = 3;
            hintstage++;
            text = "Everyone has abandoned you...";
        }
        else if (hintstage == 22)
        {
            x = 300;
            y = 140;
            sec = 3;
            hintstage++;
            text = "Everyone but me...";
        }
        else if (hintstage == 23)
        {
            x = 300;
            y = 100;
            sec = 3;
            hintstage++;
            text = "Take my powers as your own. Raise your Left hand...";
        }
        else if (hintstage == 24)
        {
            // Stages 24 and 26 hold here, repeating their prompt; updateAI advances them when
            // ai[0] is first hurt at aitrack 25 and when it is dying at aitrack 26.
            x = 300;
            y = 100;
            sec = 2;
            text = "Press Left Trigger.";
        }
        else if (hintstage == 25)
        {
            x = 300;
            y = 100;
            sec = 4;
            hintstage++;
            text = "Good. Now finish it. Raise your Right hand...";
        }
        else if (hintstage == 26)
        {
            x = 300;
            y = 100;
            sec = 2;
            text = "Press Right Trigger.";
        }
        else if (hintstage == 27)
        {
            x = 300;
            y = 100;
            sec = 10;
            hintstage++;
            text = "You are ready.";
        }
        else if (hintstage == 28)
        {
            // Moving to 29 lets cutsceneUpdate go from cuttrack 3 to 4.
            x = 300;
            y = 100;
            sec = 7;
            hintstage++;
            text = "Time to wake up.";
        }
        // story specific to ai
        if (aitrack == 0 && inRect(70, 120, 10, 20, ix, iz))
        {
            // Moves aitrack from 0 to 1, which makes updateAI start ai[0] moving.
            aitrack = 1;
        }
        else if (aitrack == 2)
        {
            // While aitrack is 2, each of the four spots triggers one detour (aitrack 3 to 6) that
            // updateAI plays out before returning to 2; the last area moves on to 7.
            if (!spots[0] && inRect(130, 195, 10, 15, ix, iz))
            {
                aitrack = 3;
                spots[0] = true;
            }
            else if (!spots[1] && inRect(140, 120, 20, 10, ix, iz))
            {
                aitrack = 4;
                spots[1] = true;
            }
            else if (!spots[2] && inRect(40, 250, 10, 10, ix, iz))
            {
                aitrack = 5;
                spots[2] = true;
            }
            else if (!spots[3] && inRect(100, 210, 10, 10, ix, iz))
            {
                aitrack = 6;
                spots[3] = true;
            }
            else if (aitrack < 7 && inRect(120, 60, 30, 10, ix, iz))
            {
                aitrack = 7;
            }
        }
        else if (inRect(10, 100, 10, 10, ix, iz))
        {
            // Any aitrack other than 2, except 0 inside the first area, is set to 9 when the
            // player stands here.
            aitrack = 9;
        }
        // Entering this area before aitrack reaches 20 forces the chase setup; at 21, an ix of 250
        // or more moves on to 22.
        if (aitrack < 20 && inRect(190, 4, 30, 20, ix, iz))
        {
            aitrack = 20;
        }
        else if (aitrack == 21 && ix >= 250)
        {
            aitrack = 22;
        }
        return text;
    }

    //ai Update * called by main core
    /**
	 * Logic about scripted cheap ai
	 */

    public override void updateAI(ref AI[] ai, ref Vector3 lastspot)
    {
        // Scripts ai[0] from aitrack. Each detour stage places it, starts action 2, and once it
        // reaches a target area marks it not alive and returns to aitrack 2. ix and iz are its
        // truncated position.
        int ix = (int)ai[0].position.X;
        int iz = (int)ai[0].position.Z;
        if (aitrack == 1 && ai[0].viewangle != 1.4f)
        {
            ai[0].viewangle = 1.2f;
            ai[1].viewangle = 1.2f;
        }
        // Checked before the aitrack chain on every call: action 14 forces aitrack 11 and sets
        // sword.child to 0, which getText uses to move from stage 5 to 10.
        if (ai[0].action == 14)
        {
            aitrack = 11;
            sword.child = 0;
        }
        // Starts action 2 when ai[0] is at action 0, and marks it not alive once it reaches the
        // area given by (100, 100, 10, 10), passing control to getText's spot checks.
        if (aitrack == 1)
        {
            if (ai[0].action == 0)
            {
                ai[0].startAction(2, true);
            }
            else if (inRect(100, 100, 10, 10, (int)ai[0].position.X, (int)ai[0].position.Z))
            {
                ai[0].alive = false;
                ai[0].startIdle();
                aitrack = 2;
            }
        }
        else if (aitrack == 3)
        {
            // Respawns only when not alive, so each detour spawns once; aitrack 4 to 6 repeat this
            // shape with other start points and targets.
            if (!ai[0].alive)
            {
                ai[0].alive = true;
                ai[0].position = new Vector3(155, 0, 225);
                ai[0].face = MathHelper.PiOver2;
                ai[0].startAction(2, true);
            }
            else if (inRect(150, 190, 10, 10, (int)ai[0].position.X, (int)ai[0].position.Z))
            {
                ai[0].alive = false;
                ai[0].startIdle();
                aitrack = 2;
            }
        }
        else if (aitrack == 4)
        {
            if (!ai[0].alive)
            {
                ai[0].alive = true;
                ai[0].position = new Vector3(175, 0, 145);
                ai[0].face = MathHelper.PiOver2;
                ai[0].startAction(2, true);
            }
            else if (inRect(170, 100, 10, 10, (int)ai[0].position.X, (int)ai[0].position.Z))
            {
                ai[0].alive = false;
                ai[0].startIdle();
                aitrack = 2;
            }
        }
        else if (aitrack == 5)
        {
            if (!ai[0].alive)
            {
                ai[0].alive = true;
                ai[0].position = new Vector3(35, 0, 235);
                ai[0].face = 0.0F;
                ai[0].startAction(2, true);
            }
            else if (inRect(52, 230, 6, 10, (int)ai[0].position.X, (int)ai[0].position.Z))
            {
                ai[0].alive = false;
                ai[0].startIdle();
                aitrack = 2;
            }
        }
        else if (aitrack == 6)
        {
            if (!ai[0].alive)
            {
                ai[0].alive = true;
                ai[0].position = new Vector3(100, 0, 257);
                ai[0].face = MathHelper.PiOver4;
                ai[0].startAction(2, true);
            }
            else if (inRect(112, 240, 10, 10, (int)ai[0].position.X, (int)ai[0].position.Z))
            {
                ai[0].alive = false;
                ai[0].startIdle();
                aitrack = 2;
            }
        }
        else if (aitrack == 7)
        {
            // In mode 2, ai[0] is placed at (76, 0, 83) in mode 1. Reaching the area given by (70,
            // 20, 10, 30) marks it not alive and sets aitrack 8, for which this chain has no
            // branch.
            if (ai[0].mode == 2)
            {
                ai[0].position = new Vector3(76, 0, 83);
                ai[0].face = MathHelper.PiOver2;
                ai[0].mode = 1;
                ai[0].alive = true;
            }
            else if (inRect(70, 20, 10, 30, ix, iz))
            {
                // fall
                ai[0].alive = false;
                ai[0].startIdle();
                aitrack = 8;
            }
        }
        else if (aitrack == 9)
        {
            // Respawns at (25, 0, 68) facing π with chasing cleared. It then steers toward (15, 0,
            // 55), and in the area given by (10, 50, 10, 6) stops at action 0 and moves to aitrack
            // 10.
            if (!ai[0].alive)
            {
                ai[0].alive = true;
                ai[0].startAction(2, true);
                ai[0].position = new Vector3(25, 0, 68);
                ai[0].face = MathHelper.Pi;
                ai[0].mode = 0;
                ai[0].chasing = false;
            }
            else if (inRect(10, 58, 13, 12, ix, iz))
            {
                ai[0].turnTowards(new Vector3(15, 0, 55));
            }
            else if (inRect(10, 50, 10, 6, ix, iz))
            {
                aitrack = 10;
                ai[0].mode = 0;
                ai[0].startAction(0, true);
            }
        }
        else if (aitrack == 10)
        {
            // While ai[0] stays at action 0 it keeps turning toward (35, 0, 5).
            if (ai[0].action == 0)
            {
                ai[0].turnTowards(new Vector3(35, 0, 5));
            }
        }
        else if (aitrack == 11)
        {
            // At action 0 the sword is marked not alive and ai[0] turns toward (15, 0, 10).
            if (ai[0].action == 0)
            {
                sword.alive = false;
                ai[0].mode = 0;
                ai[0].turnTowards(new Vector3(15, 0, 10));
            }
        }
        else if (aitrack == 20)
        {
            // Runs once, moving straight to 21 and placing ai[0] at (175, 0, 145) in mode 1 with
            // patrol 3 and a wider 1.8 view angle.
            aitrack = 21;
            ai[0].alive = true;
            ai[0].mode = 1;
            ai[0].patrol = 3;
            ai[0].startAction(2, true);
            ai[0].position = new Vector3(175, 0, 145);
            ai[0].face = MathHelper.PiOver2;
            ai[0].viewangle = 1.8f;
        }
        else if (aitrack == 22)
        {
            // Runs once at aitrack 22. If ai[0] is chasing inside either area it carries on.
            // Otherwise it moves to (255, 0, 255), takes lastspot as last seen, stops chasing and
            // song 1 plays. Either way aitrack becomes 23.
            if (ai[0].chasing && (inRect(180, 70, 200, 10, ai[0].position.X, ai[0].position.Z) || inRect(250, 100, 10, 200, ai[0].position.X, ai[0].position.Z)))
            {
                // keep chasing
            }
            else
            {
                ai[0].position = new Vector3(255, 0, 255);
                ai[0].face = MathHelper.PiOver4;
                ai[0].lastseen = lastspot;
                ai[0].chasing = false;
                ai[0].action = 0;
                soundmanager.playSong(1);
            }
            aitrack = 23;
        }
        else if (aitrack == 23 && inRect(230, 80, 30, 10, ix, iz))
        {
            aitrack = 24;
            ai[0].startIdle();
        }
        else if (inRect(250, 20, 10, 22, ix, iz))
        {
            // Reached only when no earlier branch matched, so at aitrack 25 or 26 standing in this
            // area sets mode 1 and skips the health and dying checks for that call.
            ai[0].mode = 1;
        }
        else if (aitrack == 25 && ai[0].health < ai[0].MaxHealth())
        {
            // cutsceneUpdate sets aitrack to 25; the first damage to ai[0] then moves hint stage
            // 24 to 25, and at aitrack 26 its dying moves 26 to 27.
            hintstage++;
            aitrack++;
        }
        else if (aitrack == 26 && ai[0].isDying())
        {
            hintstage++;
            aitrack++;
        }
        // Once ai[0] finishes action 12 during the camera swing, the cutscene goes on to its
        // second step.
        if (ai[0].action == 12 && ai[0].isFinished() && cuttrack == 1)
        {
            cuttrack++;
        }
    }

    //update * called by main core
    /**
	 * Update all the level objects specific to this level (eg. logic objects etc.)
	 */

    public override void Update(GameTime gameTime)
    {
        // Only the switches, tree bridge and door are updated here. The bridge rises 0.05 per call
        // while the plate is at its lowest, so from -20 it takes 400 calls to reach 0.
        switches[0].Update(gameTime);
        switches[1].Update(gameTime);
        switches[2].Update(gameTime);
        treebridge.Update(gameTime);
        door.Update(gameTime);

        if (plate.position.Y <= -0.5F && bridge.position.Y < 0.0F)
        {
            bridge.position.Y += 0.05F;
        }
    }

    //cutscene update * called by the main core
    /**
	 * Update script for level specific cutscenes
	 */

    public override void cutsceneUpdate(ref Vector3 lastspot, ref float face, ref int newaction, ref AI[] ai, GameTime gameTime, ref Vector3 cameraPos, ref Vector3 cameraLookat, ref double camang)
    {
        // The first call records the start angles, places ai[0] at (225, 0, 85) in mode 2, sets
        // aitrack to 25 and passes 3 back in newaction.
        if (cuttrack == 0)
        {
            camstart = camang;
            facestart = face;
            cuttrack = 1;
            ai[0].startAction(2, true);
            ai[0].position = new Vector3(225, 0, 85);
            ai[0].face = 0;
            ai[0].mode = 2;
            ai[0].chasing = false;
            ai[0].lastseen = lastspot;
            aitrack = 25;
            newaction = 3;
        }
        float dist = 0.0F;
        if (cuttrack < 2)
        {
            if (inRect(250, 70, 10, 20, ai[0].position.X, ai[0].position.Z))
            {
                ai[0].turnTowards(lastspot);
            }
            // While cuttrack is below 2, each call turns camang 0.006 toward 3π/2 and keeps the
            // camera on a circle around lastspot; the 0.01 tolerance is wider than one step, so
            // the turn settles.
            if (Math.Abs(camang - (3 * MathHelper.PiOver2)) > 0.01)
            {
                // Below π/2 or above 3π/2 the shorter way to 3π/2 is down, wrapping at 0. The face
                // check below works the same way.
                if (camang < MathHelper.PiOver2 || camang > 3 * MathHelper.PiOver2)
                {
                    camang -= 0.006f;
                    if (camang < 0)
                    {
                        camang += 2 * MathHelper.Pi;
                    }
                }
                else
                {
                    camang += 0.006f;
                }
                // The distance shrinks 0.005 per call down to a floor of 4; at distance 10 the
                // camera is placed 9.995 from lastspot along camang.
                dist = Math.Max(distanceIgnoreY(ref lastspot, ref cameraPos) - 0.005F, 4);
                cameraPos.X = lastspot.X + dist * (float)Math.Cos(camang);
                cameraPos.Z = lastspot.Z + dist * (float)Math.Sin(camang);
            }
            // face turns toward 3π/2 by the same rule and rate, wrapping at both 0 and 2π.
            if (Math.Abs(face - (3 * MathHelper.PiOver2)) > 0.01)
            {
                if (face < MathHelper.PiOver2 || face > 3 * MathHelper.PiOver2)
                {
                    face -= 0.006f;
                    if (face < 0)
                    {
                        face += 2 * MathHelper.Pi;
                    }
                }
                else
                {
                    face += 0.006f;
                    if (face > 2 * MathHelper.Pi)
                    {
                        face -= 2 * MathHelper.Pi;
                    }
                }
            }
        }
        else
        {
            if (cuttrack == 2)
            {
                // Step 2 runs once: camera 3 above and 6 along +Z from lastspot, look-at height
                // 4.5, with camang recomputed from the new position.
                cameraPos = new Vector3(lastspot.X, lastspot.Y + 3, lastspot.Z + 6);
                cameraLookat.Y = 4.5F;
                camang = Math.Atan2(cameraPos.Z - cameraLookat.Z, cameraLookat.X - cameraPos.X);
                cuttrack++;
            }
            else if (cuttrack == 3)
            {
                // The camera drifts 0.006 toward -Z per call until getText reaches stage 29.
                cameraPos.Z -= 0.006F;
                if (hintstage == 29)
                {
                    cuttrack++;
                }
            }
            else if (cuttrack == 4)
            {
                // Final placement; cuttrack 5 makes checkVictory true.
                cameraPos = new Vector3(lastspot.X - 2, 10, lastspot.Z - 9);
                cuttrack++;
            }
        }
    }

    // called by the main core: check to see if the level is right for a cutscene
    public override bool checkCutScene()
    {
        // The cutscene begins once getText reaches stage 21, which the area at (250, 30) triggers
        // during stage 20.
        return (hintstage >= 21);
    }

    // check to see if the player completed the story
    public override bool checkVictory()
    {
        return (cuttrack >= 5);
    }

    // draw * called by the main core
    /**
	 * draw the level objects reasonably 
	 */

    public override void Draw(ref GameTime gameTime, Vector3 position, float face, Vector3 camPos)
    {
        // Draws nothing unless the player's Z is below 0 or the player is inside one of two areas.
        // Single obstacles draw within 10 units by distanceIgnoreY or when angleDiff to them is
        // below vangle.
        float dist;
        float vangle = 1.4f;
        if (position.Z < 0 || inRect(20, 0, 20, 20, position.X, position.Z) || inRect(190, 0, 30, 20, position.X, position.Z))
        {
            drawSomeObject(ref world_nine, ref gameTime);
            drawSomeObject(ref world_nine_land, ref gameTime);
            drawSomeObject(ref world_nine_path, ref gameTime);
            drawSomeObject(ref bridge, ref gameTime);
            if (distanceIgnoreY(ref position, ref plate.position) < 10F || angleDiff(ref position, ref plate.position, face) < vangle)
            {
                drawSomeObject(ref plate, ref gameTime);
            }
            if (distanceIgnoreY(ref position, ref treebridge.position) < 10F || angleDiff(ref position, ref treebridge.position, face) < vangle)
            {
                drawSomeObject(ref treebridge, ref gameTime);
            }
            if (deadtree.alive)
            {
                if (distanceIgnoreY(ref position, ref deadtree.position) < 10F || angleDiff(ref position, ref deadtree.position, face) < vangle)
                {
                    drawSomeObject(ref deadtree, ref gameTime);
                }
            }
            if (treetrunk.alive)
            {
                if (distanceIgnoreY(ref position, ref treetrunk.position) < 10F || angleDiff(ref position, ref treetrunk.position, face) < vangle)
                {
                    drawSomeObject(ref treetrunk, ref gameTime);
                }
            }
            if (fence.alive)
            {
                if (distanceIgnoreY(ref position, ref fence.position) < 10F || angleDiff(ref position, ref fence.position, face) < vangle)
                {
                    drawSomeObject(ref fence, ref gameTime);
                }
            }
            if (door.alive)
            {
                if (distanceIgnoreY(ref position, ref door.position) < 10F || angleDiff(ref position, ref door.position, face) < vangle)
                {
                    drawSomeObject(ref door, ref gameTime);
                }
            }
            ContainmentType inter = ContainmentType.Intersects;
            for (int i = 0; i < artobjects.Length; i++)
            {
                // && binds before ||, so a piece draws when shadow mapping is on and its first
                // mesh's sphere intersects the frustum, or when it is within 15 units, or within
                // the view angle.
                if (drawShadowMap && inter == cameraFrustum.Contains(artobjects[i].model.Meshes[0].BoundingSphere) || (distanceIgnoreY(ref position, ref artobjects[i].position) < 15 || angleDiff(ref position, ref artobjects[i].position, face) < vangle))
                {
                    {
                        drawSomeObject(ref artobjects[i], ref gameTime);
                    }
                }
            }
            for (int i = 0; i < objects.Length; i++)
            {
                if (drawShadowMap && inter == cameraFrustum.Contains(objects[i].model.Meshes[0].BoundingSphere) || (distanceIgnoreY(ref position, ref objects[i].position) < 15 || angleDiff(ref position, ref objects[i].position, face) < vangle))
                {
                    drawSomeObject(ref objects[i], ref gameTime);
                }
            }
            for (int i = 0; i < trees.Length; i++)
            {
                dist = distanceIgnoreY(ref position, ref trees[i].position);
                if (drawShadowMap && inter == cameraFrustum.Contains(trees[i].model.Meshes[0].BoundingSphere) || (dist < 15 || angleDiff(ref position, ref trees[i].position, face) < vangle))
                {
                    drawSomeObject(ref trees[i], ref gameTime);
                }
            }
            for (int i = 0; i < switches.Length; i++)
            {
                if (drawShadowMap && inter == cameraFrustum.Contains(switches[i].model.Meshes[0].BoundingSphere) || (distanceIgnoreY(ref position, ref switches[i].position) < 10 || angleDiff(ref position, ref switches[i].position, face) < vangle))
                {
                    drawSomeObject(ref switches[i], ref gameTime);
                }
            }
            // Tombstones use only the distance and angle tests.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (distanceIgnoreY(ref position, ref tombstones[i][j].position) < 10F || angleDiff(ref position, ref tombstones[i][j].position, face) < vangle)
                    {
                        drawSomeObject(ref tombstones[i][j], ref gameTime);
                    }
            // Two water patches, one just below ground level and one at -58.
            drawWater(ref gameTime, new Vector3(this.ox, -1, oy + 55), new Vector2(220, 15), camPos);
            drawWater(ref gameTime, new Vector3(ox - 20, -58, oy - 100), new Vector2(30, 100), camPos);
        }
    }
}
