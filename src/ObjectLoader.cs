/*
 * Turns a placed object's numeric id into the assets and collision it needs. A switch on the id
 * picks a model asset name and an optional bump texture name, sets three flags (camera blocking,
 * sound, idle start) and, when collision is requested, adds collision shapes built around the
 * object's X/Z position. Models are then looked up in a small cache keyed by id, held in two
 * parallel arrays; a missing model is loaded through the ContentManager, with the grass clump
 * model as fallback when loading fails. The sound manager, camera flag and idle start are applied
 * last, in that order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModelWin;

namespace Labyrinth
{
    /// <summary>
    /// Owns the id-keyed model cache; reset empties it between uses, and each loadObject call fills
    /// in one object.
    /// </summary>
    internal class ObjectLoader
    {
        /// <summary>
        /// Every model and bump texture in this class is loaded through this manager; the class
        /// never unloads anything itself.
        /// </summary>
        ContentManager content;
        /// <summary>
        /// Handed to each object whose id case sets needsSound, so all of them receive this same
        /// reference.
        /// </summary>
        SoundManager soundmanager;

        // An array of changing models
        Model[] models;
        /// <summary>
        /// Parallel to models: slot z holds the object id whose model sits in models[z], or -1 when
        /// the slot is free. Lookups compare ids here, not asset names, so two ids naming the same
        /// asset each take their own slot.
        /// </summary>
        int[] modids;

        /// <summary>
        /// Takes the sound manager by ref but only copies the reference into the field, so
        /// reassigning the caller's variable afterwards does not reach this loader. Both cache
        /// arrays start with ten slots and grow in steps of five during loading.
        /// </summary>
        public ObjectLoader(ContentManager cont, ref SoundManager sm)
        {
            content = cont;
            soundmanager = sm;
            models = new Model[10];
            modids = new int[10];
            // New int arrays hold 0 in every slot, so each slot is marked free with -1. Without
            // this no slot would read as free, and the very first load would already grow the
            // arrays.
            for (int i = 0; i < 10; i++)
            {
                modids[i] = -1;
            }
        }

        /// <summary>
        /// Drops the whole cache by allocating fresh ten-slot arrays with every id at -1, so the
        /// next load of any id goes back to the content manager. Objects that already hold a model
        /// keep it; only this loader's references are released.
        /// </summary>
        public void reset()
        {
            models = new Model[10];
            modids = new int[10];
            for (int i = 0; i < 10; i++)
            {
                modids[i] = -1;
            }
        }

        /// <summary>
        /// Loads without rotation, so every shape that has two orientations keeps the unrotated
        /// layout.
        /// </summary>
        public void loadObject(bool collision, ref Object obj)
        {
            loadObject(collision, ref obj, false);
        }

        /// <summary>
        /// Fills obj in place from its id. The switch records names and flags and may add shapes to
        /// obj; then the bump texture, the cached or newly loaded model, the sound manager, the
        /// camera flag and the idle start are applied. collision gates the camera flag and every
        /// shape except the tower's. Rectangles are passed as a corner offset from the position
        /// plus two sizes; reading the sizes as X then Z extents, each offset is minus half its
        /// size, which centres the box. An id of -1, or one with no case, adds no shapes and sets
        /// no flags.
        /// </summary>
        public void loadObject(bool collision, ref Object obj, bool rotate)
        {
            // The id chooses everything below; -1 marks a blank object that gets neither a model
            // nor shapes.
            int id = obj.id;

            // Stays empty for -1 and for ids with no case; a non-blank id still reaches the model
            // load step with that empty name.
            String modelname = "";       // The name of model
            // An empty value means no bump texture. The bump step checks for the empty string
            // before touching obj.bumpmap, so cases without one leave obj's bumpmap as it was.
            String nbn = "";       // The description of bump texture, if used
            // Only takes effect when collision is true, and then only ever sets obj.hitCamera; a
            // false value never clears it.
            bool cameraHit = false; // Does the camera hit it
            // Triggers obj.startIdle as the very last step, after the model and sound manager are
            // already in place.
            bool infoLoad = false; // Does it need info from the model to be loaded
            // Triggers SetSoundManager with this loader's shared sound manager.
            bool needsSound = false;
            int i;
            // Receives the first free cache slot during the id search; stays -1 when every slot is
            // taken, which forces the arrays to grow.
            int newindex = -1;

            // Only used when the cache has no free slot; they receive the old contents plus five
            // new slots.
            Model[] newModels;
            int[] newIds;

            // Load the object
            switch (id)
            {
                // Blank id: no name, no shapes, no flags. The cache search below is also skipped
                // for it, so obj gets no model.
                case -1: // Blank
                    break;
                // Sets no shape even when collision is requested; only the idle start is
                // requested.
                case 2:	// fruitlock.x
                    modelname = "models/objects/fruitLock";
                    infoLoad = true;
                    break;
                case 3:	// gatepost.x + gateblock.x
                    modelname = "models/objects/gateObject";
                    // Gate: a 10 by 1 wall box whose long side follows rotate, plus sound and idle
                    // start regardless of collision.
                    if (collision)
                    {
                        // Worked example at X=20, Z=30: rotated, the box starts at (15, 29.5) with
                        // size 10 by 1, covering X 15 to 25 and Z 29.5 to 30.5; unrotated, it
                        // starts at (19.5, 25) with size 1 by 10. Most wall-like cases below
                        // repeat this half-size offset pattern with other sizes.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .5f, 10, 1);
                        else
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 5, 1, 10);
                    }
                    needsSound = true;
                    infoLoad = true;
                    break;
                // No shape, but sound and idle start; nothing in this case depends on the
                // collision flag.
                case 6:	// Raven
                    modelname = "models/objects/raven";
                    needsSound = true;
                    infoLoad = true;
                    break;
                case 7:	// Giant bud
                    modelname = "models/objects/giant_bud";
                    infoLoad = true;
                    // A single cylinder centred exactly on the object's X/Z, with 5 as its last
                    // argument.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5);
                    break;
                case 8:	// Wall blossom
                    modelname = "models/objects/wall_blossom";
                    infoLoad = true;
                    break;
                case 11:	// story/pickup_page.x
                    modelname = "models/objects/page";
                    break;
                // Sets both a bump texture and camera blocking; the camera flag only takes hold
                // later if collision was requested.
                case 12:	// winscene-exit.x
                    modelname = "models/objects/exit";
                    nbn = "models/objects/exitbump";
                    // A 10 by 1.5 box, offsets .75 and 5, swapped between X and Z by rotate.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .75f, 10, 1.5f);
                        else
                            obj.createCollisionRect(obj.position.X - .75f, obj.position.Z - 5, 1.5f, 10);
                    }
                    cameraHit = true;
                    break;
                // Hedge hole: the same centred wall box as the gate but 3 deep, plus sound and
                // idle start.
                case 13: // Hedge hole
                    modelname = "models/objects/hedge_hole";
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 1.5f, 10, 3);
                        else
                            obj.createCollisionRect(obj.position.X - 1.5f, obj.position.Z - 5, 3, 10);
                    }
                    needsSound = true;
                    infoLoad = true;
                    break;
                // Has a bump texture but no shape, so a sword loaded with collision on still adds
                // nothing to obj's collision set.
                case 14: // Sword
                    modelname = "models/objects/sword";
                    nbn = "models/objects/swordbump";
                    break;
                case 15: // Shadowpit
                    modelname = "models/objects/shadowpit";
                    needsSound = true;
                    infoLoad = true;
                    break;
                case 17: // Mini Hedge Maze (Papyrus)
                    modelname = "models/ameliaflat";
                    break;
                // This cylinder is created without checking collision, so the tower gets it on
                // every call; cameraHit stays false for this id.
                case 18: // Tower
                    modelname = "models/objects/tower";
                    nbn = "models/objects/towerbump";
                    obj.createCollisionCylinder(obj.position.X, obj.position.Z, 10);
                    break;
                case 19: // Waypoint
                    modelname = "models/objects/waypoint";
                    nbn = "models/objects/waypointbump";
                    // A 1 by 1 box centred on the position; rotate is not consulted since the
                    // square looks the same both ways.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - .5f, 1f, 1f);
                    break;
                case 20: // VinesTop
                    modelname = "models/objects/vinetop";
                    break;
                case 21:	// wallvines
                    modelname = "models/objects/wallvines";
                    break;
                case 23: // wall_tree - Bottom
                    modelname = "models/objects/wall_tree";
                    break;
                case 24: // Flower bush
                    modelname = "models/objects/flowerbush";
                    // Cylinder with 3 as its last argument, centred on the position.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 3);
                    break;
                case 25: // Low stonewall
                    modelname = "models/objects/low_stonewall";
                    nbn = "models/objects/low_stonewallbump";
                    // Low and tall stone walls share the same 10 by 2 centred box; only their
                    // model and bump names differ.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 1, 10, 2);
                        else
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 5, 2, 10);
                    }
                    break;
                case 26: // Tall stonewall
                    modelname = "models/objects/tall_stonewall";
                    nbn = "models/objects/tall_stonewallbump";
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 1, 10, 2);
                        else
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 5, 2, 10);
                    }
                    break;
                case 27: // vinearch
                    modelname = "models/objects/vinearch";
                    break;
                case 28: // Weed
                    modelname = "models/objects/weed";
                    break;
                case 29: // Ground flowers
                    modelname = "models/objects/groundflowers";
                    break;
                // Dirt, spikey, fruit vine and view plant all use a centred cylinder with .25 as
                // its last argument; only the fruit vine also requests the idle start.
                case 30: // Dirt
                    modelname = "models/objects/dirt";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .25f);
                    break;
                case 31: // Spikey
                    modelname = "models/objects/spikey";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .25f);
                    break;
                case 32: // Fruit vine
                    modelname = "models/objects/fruitvine";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .25f);
                    infoLoad = true;
                    break;
                case 33: // View plant
                    modelname = "models/objects/viewplant";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .25f);
                    break;
                // Uses the same asset as id 106 but a larger cylinder, 1 instead of .5. Because
                // the cache is keyed by id, the two ids fill separate slots even though they load
                // the same asset name.
                case 34:
                    modelname = "models/objects/100/skinny_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 36:
                    modelname = "models/objects/1100/spcbook";
                    break;
                case 103: // Tree and hedge
                    modelname = "models/objects/100/tree_hedge";
                    // Cylinder with 5 as its last argument, the same value as the giant bud.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5);
                    break;
                case 104: // Wide tree
                    modelname = "models/objects/100/wide_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 105: // Leaning Tree
                    modelname = "models/objects/100/leaning_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 106: // Skinny tree
                    modelname = "models/objects/100/skinny_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .5f);
                    break;
                case 107: // Drooping tree
                    modelname = "models/objects/100/drooping_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 108: // Normal tree
                    modelname = "models/objects/100/normal_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 109: // Skinny tree (remake)
                    modelname = "models/objects/100/skinny_tree2";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .5f);
                    break;
                case 110: // Grass
                    modelname = "models/objects/100/grass_clump";
                    break;
                // Blocks the camera but adds no shape, so with collision on obj gets hitCamera set
                // while its collision set stays unchanged.
                case 111: // Forest
                    modelname = "models/objects/100/forest";
                    cameraHit = true;
                    break;
                case 114: // Flower Wall
                    modelname = "models/objects/100/flower_wall";
                    // A 10 by 3 centred box swapped by rotate, plus camera blocking.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 1.5f, 10, 3);
                        else
                            obj.createCollisionRect(obj.position.X - 1.5f, obj.position.Z - 5, 3, 10);
                    }
                    cameraHit = true;
                    break;
                case 115: // Bush
                    modelname = "models/objects/100/bush";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 117: // Stone
                    modelname = "models/objects/100/stone";
                    nbn = "models/objects/100/stonebump";
                    // A 2 by 2 box centred on the position; rotate is not consulted.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1, 2, 2);
                    break;
                case 118: // Stepping stone
                    modelname = "models/objects/100/stepping_stone";
                    break;
                case 119: // Vine wall
                    modelname = "models/objects/100/vine_wall";
                    // A thin 10 by .5 box, offsets .25 and 5, plus camera blocking.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .25f, 10, .5f);
                        else
                            obj.createCollisionRect(obj.position.X - .25f, obj.position.Z - 5, .5f, 10);
                    }
                    cameraHit = true;
                    break;
                case 120: // Trellis
                    modelname = "models/objects/100/trellis";
                    nbn = "models/objects/100/trellisbump";
                    // Eight thin posts placed symmetrically, ignoring rotate. The offsets are
                    // (plus or minus 4.05, plus or minus 1.9) and (plus or minus 2.05, plus or
                    // minus 4.05), so at position (0, 0) posts stand at (4.05, 1.9), (2.05, 4.05)
                    // and their mirror images across both axes.
                    if (collision)
                    {
                        obj.createCollisionCylinder(obj.position.X + 4.05f, obj.position.Z + 1.9f, .3f);
                        obj.createCollisionCylinder(obj.position.X + 2.05f, obj.position.Z + 4.05f, .3f);
                        obj.createCollisionCylinder(obj.position.X + 4.05f, obj.position.Z - 1.9f, .3f);
                        obj.createCollisionCylinder(obj.position.X + 2.05f, obj.position.Z - 4.05f, .3f);
                        obj.createCollisionCylinder(obj.position.X - 4.05f, obj.position.Z + 1.9f, .3f);
                        obj.createCollisionCylinder(obj.position.X - 2.05f, obj.position.Z + 4.05f, .3f);
                        obj.createCollisionCylinder(obj.position.X - 4.05f, obj.position.Z - 1.9f, .3f);
                        obj.createCollisionCylinder(obj.position.X - 2.05f, obj.position.Z - 4.05f, .3f);
                    }
                    break;
                // The eight symbol ids share one bump asset name. The bump step loads it by name
                // for each object, and ContentManager returns its already loaded instance when the
                // same name is requested again.
                case 121: // Symbol 1
                    modelname = "models/objects/100/symbol1";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 122: // Symbol 2
                    modelname = "models/objects/100/symbol2";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 123: // Symbol 3
                    modelname = "models/objects/100/symbol3";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 124: // Symbol 4
                    modelname = "models/objects/100/symbol4";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 125: // Symbol 1 2
                    modelname = "models/objects/100/symbol1_vert";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 126: // Symbol 2 2
                    modelname = "models/objects/100/symbol2_vert";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 127: // Symbol 3 2
                    modelname = "models/objects/100/symbol3_vert";
                    nbn = "models/objects/100/symbolbump";
                    break;
                case 128: // Symbol 4 2
                    modelname = "models/objects/100/symbol4_vert";
                    nbn = "models/objects/100/symbolbump";
                    break;
                // Forest pieces only block the camera; like the plain forest they add no shapes.
                case 129: // Forest 6-unit
                    modelname = "models/objects/100/forest_6unit";
                    cameraHit = true;
                    break;
                case 130: // Forest unit
                    modelname = "models/objects/100/forest_unit";
                    cameraHit = true;
                    break;
                case 131: // Dead tree
                    modelname = "models/objects/100/dead_tree";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 201: // Intro bridge
                    modelname = "models/objects/200/intro_bridge";
                    // Intro bridge and pillar share one bump asset; the bridge itself adds no
                    // shapes.
                    nbn = "models/objects/200/floorsmedievalbump";
                    break;
                case 202: // Pillar
                    modelname = "models/objects/200/pillar";
                    nbn = "models/objects/200/floorsmedievalbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5);
                    cameraHit = true;
                    break;
                case 203: // Water wheel
                    modelname = "models/objects/200/rotating_pillar";
                    // Water wheel: a centred cylinder plus idle start and sound.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5);
                    infoLoad = true;
                    needsSound = true;
                    break;
                case 204:	// Log
                    modelname = "models/objects/200/log";
                    // Sets all three flags, sound, idle start and camera blocking, together with a
                    // cylinder that has 6 as its last argument.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 6);
                    needsSound = true;
                    infoLoad = true;
                    cameraHit = true;
                    break;
                case 205:	// Bridge unit
                    modelname = "models/objects/200/bridge_unit";
                    break;
                case 206:	// Bridge unit (broken)
                    modelname = "models/objects/200/bridge_unit_broken";
                    nbn = "models/objects/200/bridgebump";
                    break;
                case 207: // Chain bridge
                    modelname = "models/objects/200/swinging_bridge";
                    nbn = "models/objects/200/swinging_bridgebump";
                    break;
                case 208: // Plate
                    modelname = "models/objects/200/plate";
                    nbn = "models/objects/200/platebump";
                    break;
                case 209: // Fence
                    modelname = "models/objects/200/fence";
                    nbn = "models/objects/200/platebump";
                    // Fence uses the same 10 by 1 centred box as the gate, but no sound or idle
                    // start.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .5f, 10, 1);
                        else
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 5, 1, 10);
                    }
                    break;
                case 210: // Broked log
                    modelname = "models/objects/200/bridge_unit_fallen";
                    nbn = "models/objects/200/bridgebump";
                    break;
                case 304: // Pews
                    modelname = "models/objects/300/pew";
                    nbn = "models/objects/300/woodbump";
                    // Pew box: 16 by 4. Rotated at X=0, Z=0 it spans X -8 to 8 and Z -2 to 2;
                    // unrotated the two spans swap.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 8f, obj.position.Z - 2, 16, 4);
                        else
                            obj.createCollisionRect(obj.position.X - 2, obj.position.Z - 8f, 4, 16);
                    }
                    break;
                case 305: // Lantern
                    modelname = "models/objects/300/lantern";
                    // No shape, only sound and idle start.
                    needsSound = true;
                    infoLoad = true;
                    break;
                case 306: // Door
                    modelname = "models/objects/300/door";
                    // Door: same centred 10 by 1 box as the gate, with sound and idle start.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .5f, 10, 1);
                        else
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 5, 1, 10);
                    }
                    needsSound = true;
                    infoLoad = true;
                    break;
                case 307: // Broken window
                    modelname = "models/objects/300/window_broken";
                    nbn = "models/objects/300/window_brokenbump";
                    break;
                case 308: // Solid window
                    modelname = "models/objects/300/window_solid";
                    nbn = "models/objects/300/window_solidbump";
                    // Blocks the camera but adds no shape.
                    cameraHit = true;
                    break;
                case 309: // Window to break
                    modelname = "models/objects/300/window_to_break";
                    needsSound = true;
                    // A very thin 10 by .2 box, offsets .1 and 5, together with sound and idle
                    // start.
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5, obj.position.Z - .1f, 10f, .2f);
                        else
                            obj.createCollisionRect(obj.position.X - .1f, obj.position.Z - 5, .2f, 10f);
                    }
                    infoLoad = true;
                    break;
                case 310: // Tall vine
                    modelname = "models/objects/300/tall_vine";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 6f);
                    cameraHit = true;
                    break;
                case 311: // Vine arch
                    modelname = "models/objects/300/vine_arch";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                    {
                        // Both orientations produce the same centred cylinder, so rotate has no
                        // effect on this id.
                        if (rotate)
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5f);
                        else
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5f);
                    }
                    cameraHit = true;
                    break;
                case 312: // Wavy vine wall
                    modelname = "models/objects/300/wavy_vine";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                    {
                        // Long 80 by 10 box: rotated it spans X minus 40 to plus 40 and Z minus 5
                        // to plus 5 around the position.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 40f, obj.position.Z - 5f, 80f, 10f);
                        else
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 40f, 10f, 80f);
                    }
                    cameraHit = true;
                    break;
                case 313: // Curving vine wall
                    modelname = "models/objects/300/curving_vine";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                    {
                        // A 28 by 40 box when rotated and 40 by 28 otherwise, each centred through
                        // half-size offsets.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 14f, obj.position.Z - 20f, 28f, 40f);
                        else
                            obj.createCollisionRect(obj.position.X - 20f, obj.position.Z - 14f, 40f, 28f);
                    }
                    cameraHit = true;
                    break;
                case 314: // Short vine wall
                    modelname = "models/objects/300/short_vine";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 4.5f, obj.position.Z - 25f, 9f, 50f);
                        else
                            obj.createCollisionRect(obj.position.X - 25f, obj.position.Z - 5f, 50f, 10f);
                    }
                    cameraHit = true;
                    break;
                case 315: // Long vine
                    modelname = "models/objects/300/long_vine";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5f);
                    cameraHit = true;
                    break;
                case 316: // Small pillar
                    modelname = "models/objects/300/small_pillar";
                    nbn = "models/objects/300/pillarbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1f);
                    break;
                case 317: // Small pillar arch
                    modelname = "models/objects/300/small_pillar_arch";
                    nbn = "models/objects/300/pillarbump";
                    if (collision)
                    {
                        // Two pillars four units apart: rotated they sit at X-2 and X+2 on the
                        // object's Z, otherwise at Z-2 and Z+2 on the object's X.
                        if (rotate)
                        {
                            obj.createCollisionCylinder(obj.position.X - 2, obj.position.Z, 1f);
                            obj.createCollisionCylinder(obj.position.X + 2, obj.position.Z, 1f);
                        }
                        else
                        {
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z - 2, 1f);
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z + 2, 1f);
                        }
                    }
                    break;
                case 318: // Column
                    modelname = "models/objects/300/column";
                    nbn = "models/objects/300/pillarbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 3f);
                    break;
                case 319: // Tower
                    modelname = "models/objects/300/tower";
                    nbn = "models/objects/300/towerbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5f);
                    cameraHit = true;
                    break;
                case 320: // Doorway unit
                    modelname = "models/objects/300/door_arch";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Two 2 by 5 side blocks. Rotated at X=0 they cover X 3 to 5 and X -5 to
                        // -3, leaving a 6-unit opening from X -3 to 3; unrotated the same layout
                        // runs along Z.
                        if (rotate)
                        {
                            obj.createCollisionRect(obj.position.X + 3, obj.position.Z - 2.5f, 2f, 5f);
                            obj.createCollisionRect(obj.position.X - 5, obj.position.Z - 2.5f, 2f, 5f);
                        }
                        else
                        {
                            obj.createCollisionRect(obj.position.X - 2.5f, obj.position.Z + 3, 5f, 2f);
                            obj.createCollisionRect(obj.position.X - 2.5f, obj.position.Z - 5, 5f, 2f);
                        }
                    }
                    break;
                case 321: // Dual-Doorway unit
                    modelname = "models/objects/300/dual_arch";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Three 2 by 2 posts at offsets -9, -1 and +7, covering -9 to -7, -1 to 1
                        // and 7 to 9 along the long axis and leaving two 6-unit openings between
                        // them.
                        if (rotate)
                        {
                            obj.createCollisionRect(obj.position.X + 7, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 9, obj.position.Z - 1f, 2f, 2f);
                        }
                        else
                        {
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z + 7f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 9f, 2f, 2f);
                        }
                    }
                    break;
                // No shapes at all, only model and bump.
                case 322: // Big doorway unit
                    modelname = "models/objects/300/door_arch_plaza";
                    nbn = "models/objects/300/brickbump";
                    break;
                case 323: // Archway
                    modelname = "models/objects/300/arch";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Two 2 by 2 posts covering -5 to -3 and 3 to 5 along the long axis,
                        // leaving a 6-unit opening at the centre.
                        if (rotate)
                        {
                            obj.createCollisionRect(obj.position.X - 5, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X + 3, obj.position.Z - 1f, 2f, 2f);
                        }
                        else
                        {
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 5f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z + 3f, 2f, 2f);
                        }
                    }
                    break;
                // Uses the same three-post layout as the dual doorway.
                case 324:	// Archway stack
                    modelname = "models/objects/300/arch_stack";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        if (rotate)
                        {
                            obj.createCollisionRect(obj.position.X + 7, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 9, obj.position.Z - 1f, 2f, 2f);
                        }
                        else
                        {
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z + 7f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1f, 2f, 2f);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 9f, 2f, 2f);
                        }
                    }
                    break;
                case 325: // Small doorway complex
                    modelname = "models/objects/300/small_complex";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Eight posts, ignoring rotate, at (plus or minus 6.5, plus or minus 4)
                        // and (plus or minus 4, plus or minus 6.5) around the position.
                        obj.createCollisionCylinder(obj.position.X - 6.5f, obj.position.Z - 4, 1f);
                        obj.createCollisionCylinder(obj.position.X - 4, obj.position.Z - 6.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X + 6.5f, obj.position.Z - 4, 1f);
                        obj.createCollisionCylinder(obj.position.X + 4, obj.position.Z - 6.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X - 6.5f, obj.position.Z + 4, 1f);
                        obj.createCollisionCylinder(obj.position.X - 4, obj.position.Z + 6.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X + 6.5f, obj.position.Z + 4, 1f);
                        obj.createCollisionCylinder(obj.position.X + 4, obj.position.Z + 6.5f, 1f);
                    }
                    break;
                case 326: // Big doorway complex
                    modelname = "models/objects/300/large_complex";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Twelve posts, ignoring rotate: three on each side of a square at plus or
                        // minus 7.5, with the other coordinate at -8, 0 and +8.
                        obj.createCollisionCylinder(obj.position.X - 7.5f, obj.position.Z, 1f);
                        obj.createCollisionCylinder(obj.position.X - 7.5f, obj.position.Z - 8, 1f);
                        obj.createCollisionCylinder(obj.position.X - 7.5f, obj.position.Z + 8, 1f);
                        obj.createCollisionCylinder(obj.position.X + 7.5f, obj.position.Z, 1f);
                        obj.createCollisionCylinder(obj.position.X + 7.5f, obj.position.Z - 8, 1f);
                        obj.createCollisionCylinder(obj.position.X + 7.5f, obj.position.Z + 8, 1f);
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z - 7.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X - 8, obj.position.Z - 7.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X + 8, obj.position.Z - 7.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z + 7.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X - 8, obj.position.Z + 7.5f, 1f);
                        obj.createCollisionCylinder(obj.position.X + 8, obj.position.Z + 7.5f, 1f);
                    }
                    break;
                // Bell, and the stone decor ids after it, add no shapes.
                case 327: // Bell
                    modelname = "models/objects/300/bell";
                    nbn = "models/objects/300/pillarbump";
                    break;
                case 328: // Broken pillar stone decor
                    modelname = "models/objects/300/decor1";
                    break;
                case 329: // Leaning Arch stone decor
                    modelname = "models/objects/300/decor2";
                    break;
                case 330: // Broken Arch stone decor
                    modelname = "models/objects/300/decor3";
                    break;
                case 331: // Jagged vine wall
                    modelname = "models/objects/300/jagged_vine";
                    nbn = "models/objects/300/barkbump";
                    if (collision)
                    {
                        // A 20 by 10 box when unrotated and 10 by 20 when rotated, both centred.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5, obj.position.Z - 10, 10, 20);
                        else
                            obj.createCollisionRect(obj.position.X - 10, obj.position.Z - 5, 20, 10);
                    }
                    break;
                case 332: // Broken arch
                    modelname = "models/objects/300/broken_arch";
                    nbn = "models/objects/300/pillarbump";
                    if (collision)
                        obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 6, 14, 2);
                    break;
                case 401: // Wall
                    modelname = "models/objects/400/wall";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Wall: the same 10 by 2 centred box as the stone walls, plus camera
                        // blocking.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5, obj.position.Z - 1, 10, 2);
                        else
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 5, 2, 10);
                    }
                    cameraHit = true;
                    break;
                case 402: // Stairs
                    modelname = "models/objects/400/stairs";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        // Stairs take the 2 by 18 box when rotated and 18 by 2 otherwise, so
                        // rotate lays them out the opposite way from the walls.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 9, 2, 18);
                        else
                            obj.createCollisionRect(obj.position.X - 9, obj.position.Z - 1, 18, 2);
                    }
                    cameraHit = true;
                    break;
                case 403:	// Doorway
                    modelname = "models/objects/400/doorway";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        if (rotate)
                        {
                            // Two 12-unit segments covering -15 to -3 and 3 to 15 along the long
                            // axis, leaving a 6-unit doorway at the centre.
                            obj.createCollisionRect(obj.position.X - 15, obj.position.Z - 1, 12, 2);
                            obj.createCollisionRect(obj.position.X + 3, obj.position.Z - 1, 12, 2);
                        }
                        else
                        {
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 15, 2, 12);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z + 3, 2, 12);
                        }
                    }
                    cameraHit = true;
                    break;
                case 404:	// Long Wall
                    modelname = "models/objects/400/long_wall";
                    nbn = "models/objects/300/brickbump";
                    if (collision)
                    {
                        if (rotate)
                        {
                            // Four segments: along the long axis they cover -15 to -13, -7 to -3,
                            // 3 to 7 and 13 to 15. The unrotated branch lists the same set along
                            // Z, starting from the positive end.
                            obj.createCollisionRect(obj.position.X - 15, obj.position.Z - 1, 2, 2);
                            obj.createCollisionRect(obj.position.X - 7, obj.position.Z - 1, 4, 2);
                            obj.createCollisionRect(obj.position.X + 3, obj.position.Z - 1, 4, 2);
                            obj.createCollisionRect(obj.position.X + 13, obj.position.Z - 1, 2, 2);
                        }
                        else
                        {
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z + 13, 2, 2);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z + 3, 2, 4);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 7, 2, 4);
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 15, 2, 2);
                        }
                    }
                    break;
                // Platform, ramp and ramp hill only request the idle start; they add no shapes.
                case 501: // Platform
                    modelname = "models/objects/500/platform";
                    infoLoad = true;
                    break;
                case 502: // Platform Stand
                    modelname = "models/objects/500/platform_stand";
                    break;
                case 503: // Ramp
                    modelname = "models/objects/500/ramp";
                    infoLoad = true;
                    break;
                case 504: // Ramp Hill
                    modelname = "models/objects/500/ramp_hill";
                    infoLoad = true;
                    break;
                case 505: // WaterWheel
                    modelname = "models/objects/500/waterwheel";
                    infoLoad = true;
                    break;
                case 506: // WaterWheelEnds
                    modelname = "models/objects/500/waterwheelends";
                    // A 2 by 2 centred box plus idle start and sound.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - 1f, obj.position.Z - 1f, 2f, 2f);
                    infoLoad = true;
                    needsSound = true;
                    break;
                case 507: // WaterSwitch
                    modelname = "models/objects/500/waterswitch";
                    infoLoad = true;
                    // A 1 by 1 centred box, with idle start and sound.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - .5f, 1f, 1f);
                    needsSound = true;
                    break;
                case 508: // Seeddrop
                    modelname = "models/objects/500/seed_drop";
                    infoLoad = true;
                    // A centred cylinder with .5 as its last argument, plus idle start.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .5f);
                    break;
                case 509: // Lever
                    modelname = "models/objects/500/lever";
                    infoLoad = true;
                    // Lever: the same .5 cylinder as the seed drop, plus sound.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .5f);
                    needsSound = true;
                    break;
                // The four cylinder ids share one bump asset and the same centred cylinder; only
                // the model differs.
                case 510: // Cylinder 1
                    modelname = "models/objects/500/cylinder1";
                    nbn = "models/objects/500/cylinderbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 511: // Cylinder 2
                    modelname = "models/objects/500/cylinder2";
                    nbn = "models/objects/500/cylinderbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 512: // Cylinder 3
                    modelname = "models/objects/500/cylinder3";
                    nbn = "models/objects/500/cylinderbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 513: // Cylinder 4
                    modelname = "models/objects/500/cylinder4";
                    nbn = "models/objects/500/cylinderbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                // The three flower ids load a model only.
                case 514: // Flower (Orange)
                    modelname = "models/objects/500/flower_orange";
                    break;
                case 515: // Flower (Purple)
                    modelname = "models/objects/500/flower_purple";
                    break;
                case 516: // Flower (White)
                    modelname = "models/objects/500/flower_white";
                    break;
                // Pines use a centred cylinder with 1 as its last argument.
                case 517:
                    modelname = "models/objects/500/pine1";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                case 518:
                    modelname = "models/objects/500/pine2";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                // Map ids load a model only.
                case 519:
                    modelname = "models/objects/500/firstmap";
                    break;
                case 520:
                    modelname = "models/objects/500/worldpiecemap";
                    break;
                case 601:
                    modelname = "models/objects/600/bookcase";
                    nbn = "models/objects/600/bookcasebump";
                    if (collision)
                    {
                        // Bookcase: the same 10 by 1 centred box as the gate.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .5f, 10, 1);
                        else
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 5, 1, 10);
                    }
                    break;
                case 602: // Book Pedestal
                    modelname = "models/objects/600/book_pedestal";
                    // A 1 by 1 centred box plus idle start.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - .5f, 1, 1);
                    infoLoad = true;
                    break;
                case 603: // Urn
                    modelname = "models/objects/600/urn";
                    // A .5 cylinder, with sound and idle start.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .5f);
                    needsSound = true;
                    infoLoad = true;
                    break;
                case 604: // Vine wall
                    modelname = "models/objects/600/vine_wall";
                    if (collision)
                    {
                        // A 10 by 1 centred box plus idle start.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - .5f, 10, 1);
                        else
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 5, 1, 10);
                    }
                    infoLoad = true;
                    break;
                case 605: // Ironwork
                    modelname = "models/objects/600/ironwork";
                    if (collision)
                    {
                        // Rotated gives a thin .2 by 5 box and unrotated a 5 by .2 box, so the
                        // long side follows Z when rotated, unlike the gate pattern.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - .1f, obj.position.Z - 2.5f, .2f, 5);
                        else
                            obj.createCollisionRect(obj.position.X - 2.5f, obj.position.Z - .1f, 5, .2f);
                    }
                    break;
                case 606: // Staircase
                    modelname = "models/objects/600/staircase";
                    nbn = "models/objects/600/stairbump";
                    if (collision)
                    {
                        // A centre post plus three .3-thick boards that ignore rotate. At X=0, Z=0
                        // the boards cover X -3 to -2.7 and X 2.7 to 3, each from Z -3 to 3, and Z
                        // -3 to -2.7 across X -3 to 3. That closes three sides of a 6 by 6 square
                        // and leaves the +Z side open.
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, .4f);
                        obj.createCollisionRect(obj.position.X - 3, obj.position.Z - 3f, .3f, 6);
                        obj.createCollisionRect(obj.position.X + 2.7f, obj.position.Z - 3f, .3f, 6);
                        obj.createCollisionRect(obj.position.X - 3, obj.position.Z - 3f, 6, .3f);
                    }
                    break;
                case 607: // Window
                    modelname = "models/objects/600/window";
                    if (collision)
                    {
                        // A 4 by .2 box when rotated and .2 by 4 otherwise, centred.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 2, obj.position.Z - .1f, 4, .2f);
                        else
                            obj.createCollisionRect(obj.position.X - .1f, obj.position.Z - 2, .2f, 4);
                    }
                    break;
                case 608: // Book
                    modelname = "models/objects/600/book";
                    break;
                case 609:
                    modelname = "models/objects/600/firstmap";
                    break;
                case 701: // Statue
                    modelname = "models/objects/700/statue";
                    nbn = "models/objects/700/rockbump";
                    // A 1 by 1 centred box; rotate is not consulted.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - .5f, 1, 1);
                    break;
                case 702: // Boulder
                    modelname = "models/objects/700/boulder";
                    nbn = "models/objects/700/boulderbump";
                    // A 10 by 12 box centred on the position, used in both orientations.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 6, 10, 12);
                    break;
                case 703:
                    modelname = "models/objects/700/boat";
                    if (collision)
                    {
                        // A 10 by 5 box swapped by rotate, plus idle start.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 5f, obj.position.Z - 2.5f, 10f, 5);
                        else
                            obj.createCollisionRect(obj.position.X - 2.5f, obj.position.Z - 5, 5, 10);
                    }
                    infoLoad = true;
                    break;
                case 704: // Spire
                    modelname = "models/objects/700/spire";
                    nbn = "models/objects/700/gravelbump";
                    // Spire: centred cylinder with 5 as its last argument.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5);
                    break;
                case 705: // Sandbar
                    modelname = "models/objects/700/sandbar";
                    break;
                case 801: // Column
                    modelname = "models/objects/800/column";
                    nbn = "models/objects/800/columnbump";
                    // A 2 by 2 centred box; rotate is not consulted.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1, 2, 2);
                    break;
                case 802: // Small Pillar
                    modelname = "models/objects/800/pillar_small";
                    nbn = "models/objects/800/smallpillarbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                // Cliffs load the asset named boulder from this folder, with their own bump
                // texture.
                case 803: // Cliffs
                    modelname = "models/objects/800/boulder";
                    nbn = "models/objects/800/cliffsbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 5);
                    break;
                case 804: // Zordian Statue
                    modelname = "models/objects/800/statue";
                    // A 2 by 2 centred box plus idle start.
                    if (collision)
                        obj.createCollisionRect(obj.position.X - 1, obj.position.Z - 1, 2, 2);
                    infoLoad = true;
                    break;
                case 805: // Arch
                    modelname = "models/objects/800/arch";
                    nbn = "models/objects/800/rockbump";
                    break;
                case 806: // Walls
                    modelname = "models/objects/800/wall";
                    nbn = "models/objects/800/wallbump";
                    break;
                case 901: // Stump
                    modelname = "models/objects/900/stump";
                    nbn = "models/objects/900/stumpbump";
                    // Stump, tall stump and tree trunk share one bump asset and a cylinder with 2
                    // as its last argument.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 2);
                    break;
                case 902: // Tall Stump
                    modelname = "models/objects/900/tallstump";
                    nbn = "models/objects/900/stumpbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 2);
                    break;
                case 903: // TreeTrunk
                    modelname = "models/objects/900/treetrunk";
                    nbn = "models/objects/900/stumpbump";
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 2);
                    break;
                case 904: // Tombstone
                    modelname = "models/objects/900/tombstone";
                    nbn = "models/objects/900/rockbump";
                    if (collision)
                    {
                        // Tombstones use a 1 by 2 box when rotated and 2 by 1 otherwise, centred.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 1, 1, 2);
                        else
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - .5f, 2, 1);
                    }
                    break;
                case 905: // Tall tombstone
                    modelname = "models/objects/900/tall_tombstone";
                    nbn = "models/objects/900/talltombstonebump";
                    if (collision)
                    {
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - .5f, obj.position.Z - 1, 1, 2);
                        else
                            obj.createCollisionRect(obj.position.X - 1, obj.position.Z - .5f, 2, 1);
                    }
                    break;
                case 906: // Crypt
                    modelname = "models/objects/900/crypt";
                    if (collision)
                    {
                        if (rotate)
                        {
                            // Rotated crypt at X=0, Z=0: long walls cover X -8 to 6 at Z -9 to
                            // -6.5 and Z 6.5 to 9. Side pieces cover Z -8 to -2 and 2 to 8 at X -8
                            // to -6 and X 6 to 9, leaving a 4-unit opening from Z -2 to 2 on both
                            // sides.
                            obj.createCollisionRect(obj.position.X - 8, obj.position.Z - 9, 14, 2.5f);
                            obj.createCollisionRect(obj.position.X - 8, obj.position.Z + 6.5f, 14, 2.5f);
                            obj.createCollisionRect(obj.position.X - 8, obj.position.Z - 9, 14, 2.5f);

                            obj.createCollisionRect(obj.position.X - 8, obj.position.Z - 8f, 2, 6);
                            obj.createCollisionRect(obj.position.X - 8, obj.position.Z + 2f, 2, 6);
                            obj.createCollisionRect(obj.position.X + 6, obj.position.Z - 8f, 3, 6);
                            obj.createCollisionRect(obj.position.X + 6, obj.position.Z + 2f, 3, 6);
                        }
                        else
                        {
                            // The unrotated branch places the same layout with X and Z exchanged.
                            obj.createCollisionRect(obj.position.X - 9, obj.position.Z - 8, 2.5f, 14);
                            obj.createCollisionRect(obj.position.X + 6.5f, obj.position.Z - 8, 2.5f, 14);
                            obj.createCollisionRect(obj.position.X - 9, obj.position.Z - 8, 2.5f, 14);

                            obj.createCollisionRect(obj.position.X - 8f, obj.position.Z - 8, 6, 2);
                            obj.createCollisionRect(obj.position.X + 2f, obj.position.Z - 8, 6, 2);
                            obj.createCollisionRect(obj.position.X - 8f, obj.position.Z + 6, 6, 3);
                            obj.createCollisionRect(obj.position.X + 2f, obj.position.Z + 6, 6, 3);
                        }
                    }
                    break;
                case 907: // Tomb
                    modelname = "models/objects/900/tomb";
                    nbn = "models/objects/900/rockbump";
                    if (collision)
                    {
                        // Tomb box: 4 by 6 when rotated and 6 by 4 otherwise.
                        if (rotate)
                            obj.createCollisionRect(obj.position.X - 2, obj.position.Z - 3f, 4, 6);
                        else
                            obj.createCollisionRect(obj.position.X - 3, obj.position.Z - 2f, 6, 4);
                    }
                    break;
                case 908:
                    modelname = "models/objects/900/switcher";
                    if (collision)
                    {
                        if (rotate)
                        {
                            // Three posts: two at Z-5 and Z+5 on the object's X, and a middle post
                            // at X+5 when rotated or X-5 otherwise, which mirrors the layout.
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z - 5, 1);
                            obj.createCollisionCylinder(obj.position.X + 5, obj.position.Z, 1);
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z + 5, 1);
                        }
                        else
                        {
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z - 5, 1);
                            obj.createCollisionCylinder(obj.position.X - 5, obj.position.Z, 1);
                            obj.createCollisionCylinder(obj.position.X, obj.position.Z + 5, 1);
                        }
                    }
                    needsSound = true;
                    infoLoad = true;
                    break;
                case 909:
                    modelname = "models/objects/900/treebridge";
                    // A cylinder with 1 as its last argument, plus idle start and sound.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    infoLoad = true;
                    needsSound = true;
                    break;
                case 910:
                    modelname = "models/objects/900/dead_tree";
                    nbn = "models/objects/900/stumpbump";
                    // Dead tree: bump asset shared with the stumps, cylinder with 1 as its last
                    // argument.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 1);
                    break;
                // The six flower bed ids load a model only.
                case 1001:
                    modelname = "models/objects/1000/flowerbed1";
                    break;
                case 1002:
                    modelname = "models/objects/1000/flowerbed2";
                    break;
                case 1003:
                    modelname = "models/objects/1000/flowerbed3";
                    break;
                case 1004:
                    modelname = "models/objects/1000/flowerbed4";
                    break;
                case 1005:
                    modelname = "models/objects/1000/flowerbed5";
                    break;
                case 1006:
                    modelname = "models/objects/1000/flowerbed6";
                    break;
                case 1101:
                    modelname = "models/objects/1100/checkpoint";
                    nbn = "models/objects/1100/checkpointbump";
                    // Checkpoint: centred cylinder with 2 as its last argument, plus its own bump
                    // texture.
                    if (collision)
                        obj.createCollisionCylinder(obj.position.X, obj.position.Z, 2);
                    break;
                // Ids without a case arrive here with every flag false and no name, so they get no
                // shapes and, unless blank, the fallback model.
                default:
                    break;
            }

            // Load the normal bump texture if it has one
            if (nbn != "")
                obj.bumpmap = content.Load<Texture2D>(nbn);

            // Then the model
            i = -1;
            // A single pass: i keeps the last slot whose id matches, and newindex the first free
            // slot. For a blank object the loop stops before its first step, so both stay -1.
            // Example: modids {2, 13, -1, ...} and id 13 give i = 1 and newindex = 2.
            newindex = -1;
            for (int z = 0; z < modids.Length && obj.id != -1; z++)
            {
                if (obj.id == modids[z])
                {
                    i = z;
                }
                if (modids[z] == -1 && newindex == -1)
                    newindex = z;
            }

            // A cache hit reuses the stored model as is; no content load happens and modids is
            // unchanged.
            if (i != -1)
            {
                obj.model = models[i];
            }
            else if (obj.id != -1)
            {
                // No free slot: grow by five, copy the old pairs to the front and mark the five
                // new ids -1. Example: a full ten-slot cache becomes fifteen slots, the old
                // entries stay in 0 to 9, and newindex becomes 10.
                if (newindex == -1)
                {
                    newModels = new Model[models.Length + 5];
                    newIds = new int[models.Length + 5];
                    for (int z = 0; z < models.Length + 5; z++)
                    {
                        if (z < models.Length)
                        {
                            newModels[z] = models[z];
                            newIds[z] = modids[z];
                        }
                        else
                            newIds[z] = -1;
                    }
                    newindex = models.Length;
                    models = newModels;
                    modids = newIds;
                }
                else
                    modids[newindex] = obj.id;
                // Whatever lands in this slot, real model or fallback, is what later cache hits on
                // the slot return; the failed name is not tried again for that slot.
                try
                {
                    models[newindex] = content.Load<Model>(modelname);
                }
                catch (Exception)
                {
                    // A missing or unnamed model falls back to the grass clump, as below.
                    models[newindex] = content.Load<Model>("models/objects/100/grass_clump");
                }
                // The object takes the cached instance, so every object loaded from one slot
                // shares the same Model reference.
                obj.model = models[newindex];
            }
            else if (modelname != "")
            {
                try
                {
                    obj.model = content.Load<Model>(modelname);
                }
                catch (Exception)
                {
                    obj.model = content.Load<Model>("models/objects/100/grass_clump");
                }
            }

            // Hook up the sound manager
            if (needsSound)
                obj.SetSoundManager(ref soundmanager);

            // Can the camera hit it?
            if (collision)
            {
                // cameraHit is applied only inside the collision check, so a call with collision
                // off never sets hitCamera, even for camera-blocking ids such as the forest.
                if (cameraHit)
                    obj.hitCamera = true;
            }

            // Runs last, after obj.model, obj.bumpmap and the sound manager have all been set.
            if (infoLoad)
                obj.startIdle();
        }
    }
}
