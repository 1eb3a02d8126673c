using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Labyrinth
{
    /// <summary>
    /// This class is used to save the state of a levels objects,
    /// fruits, and AI so that they can be reloaded if the player
    /// dies on one of the various checkpoints. The hard case of
    /// exploration mode always has to rebuild the level since
    /// the AI is generated at runtime.
    /// </summary>
    class CheckpointData
    {
        /// <summary>
        /// AIData struct is mirrors the AI class so that it can be
        /// saved.
        /// </summary>
        private struct AIData
        {
            /// <summary>
            /// Each field is copied to and from an AI member in SaveAI and LoadAI.
            /// </summary>
            public Vector3 position;
            public float angle;
            public int mode;
            public int patrol;
            public bool alive;
            public float viewangle;
        }

        /// <summary>
        /// ObjectData struct is a mirror of the Object class so
        /// it can be saved in a checkpoint.
        /// </summary>
        private struct ObjectData
        {
            public int action;
            public bool alive;
            public int id;
        }

        // private data to store the player's state
        private int fruitcount;
        private Vector3 position;
        private float angle;
        // array to hold fruit data
        private Vector3[] fruits;
        // private data array to store the state of the AI
        AIData[] aidata;
        // data for object collections
        private ObjectData[] tileobjects;
        private ObjectData[] artobjects;
        /// <summary>
        /// Before the data is saved, this must be called once to
        /// set up the storage space for all the various items
        /// </summary>
        /// <param name="numai">
        /// The number of AI to store data for
        /// </param>
        /// <param name="numfruit">
        /// The number of Fruits to store data for
        /// </param>
        /// <param name="numTileO">
        /// The number of tile objects to store data for
        /// </param>
        /// <param name="numArtO">
        /// The number of art objects to store data for
        /// </param>
        public void Initialize(int numai, int numfruit, int numTileO, int numArtO)
        {
            // Initialize must run before any Save or Load call, since every storage array is null
            // until then. The Save methods grow these arrays but never shrink them.
            aidata = new AIData[numai];
            for (int i = 0; i < aidata.Length; i++)
            {
                aidata[i] = new AIData();
                // Slots start dead, so a LoadAI before any SaveAI marks every AI dead.
                aidata[i].alive = false;
            }
            // A zero position marks a collected fruit; SaveFruit writes it for dead fruit and
            // LoadFruit reads it back as not alive.
            fruits = new Vector3[numfruit];
            for (int i = 0; i < fruits.Length; i++)
                fruits[i] = Vector3.Zero;

            tileobjects = new ObjectData[numTileO];
            artobjects = new ObjectData[numArtO];
        }

        /// <summary>
        /// Saves the player's state. Position, fruits, and angle.
        /// </summary>
        /// <param name="fcount">
        /// Player's fruit count
        /// </param>
        /// <param name="pos">
        /// Player's position
        /// </param>
        /// <param name="face">
        /// Player's facing
        /// </param>
        public void SavePlayer(int fcount, ref Vector3 pos, float face)
        {
            fruitcount = fcount;
            position.X = pos.X;
            position.Y = pos.Y;
            position.Z = pos.Z;
            angle = face;
        }

        /// <summary>
        /// Saves fruit states.
        /// </summary>
        /// <param name="fruit">
        /// Array of fruits in the world.
        /// </param>
        public void SaveFruit(Fruit[] fruit)
        {
            // if the stored array is too small, rebuild it
            if (fruits.Length < fruit.Length)
                fruits = new Vector3[fruit.Length];

            // save all the fruits that are still alive
            int i=0;
            // Index i always equals f, so each fruit keeps its slot and a collected one is stored
            // as zero, not skipped. Fruits {p0, collected, p2} save as {p0, 0, p2}.
            for (int f = 0; f < fruit.Length; f++)
            {
                if (fruit[f].alive)
                    fruits[i++] = fruit[f].position;
                else
                    fruits[i++] = Vector3.Zero;
            }
            // set the remaining array members to zero
            for (int j = i; j < fruits.Length; j++)
                fruits[j] = Vector3.Zero;
        }

        /// <summary>
        /// Saves the AI's states
        /// </summary>
        /// <param name="ais">
        /// Array of ais in the world.
        /// </param>
        public void SaveAI(AI[] ais)
        {
            // if the storage array is too small, rebuild it
            if (aidata.Length < ais.Length)
            {
                // Growing replaces the array, so every slot starts dead and nothing from earlier
                // saves survives.
                aidata = new AIData[ais.Length];
                for (int i = 0; i < aidata.Length; i++)
                {
                    aidata[i] = new AIData();
                    aidata[i].alive = false;
                }
            }

            // write over the data (if not enough ai then the storage
            // array just gets left with old data, not performance probs)
            for (int i = 0; i < ais.Length; i++)
            {
                // Slots past ais.Length keep whatever an earlier, longer save left there.
                aidata[i].alive = ais[i].alive;
                aidata[i].angle = ais[i].face;
                aidata[i].mode = ais[i].mode;
                aidata[i].patrol = ais[i].patrol;
                aidata[i].position = ais[i].position;
                aidata[i].viewangle = ais[i].face;
            }
        }

        /// <summary>
        /// Saves the tile based object data
        /// </summary>
        /// <param name="tobs">
        /// Array of tile based objects
        /// </param>
        public void SaveTileObjects(Object[] tobs)
        {
            // if the storage array is too small, rebuild it
            if (tileobjects.Length < tobs.Length)
                tileobjects = new ObjectData[tobs.Length];

            // save the object data
            for (int i = 0; i < tobs.Length; i++)
            {
                // Entries past tobs.Length keep data from an earlier, longer save.
                tileobjects[i].action = tobs[i].action;
                tileobjects[i].alive = tobs[i].alive;
                tileobjects[i].id = tobs[i].id;
            }
        }

        /// <summary>
        /// Saves the art based object data
        /// </summary>
        /// <param name="aobs">
        /// Array of art based objects
        /// </param>
        public void SaveArtObjects(Object[] aobs)
        {
            // if the storage array is too small, rebuild it
            if (artobjects.Length < aobs.Length)
                artobjects = new ObjectData[aobs.Length];

            // save the object data
            for (int i = 0; i < aobs.Length; i++)
            {
                artobjects[i].action = aobs[i].action;
                artobjects[i].alive = aobs[i].alive;
                artobjects[i].id = aobs[i].id;
            }
        }

        /// <summary>
        /// Loads in the saved data for the player
        /// </summary>
        /// <param name="fcount">
        /// Player's fruit count
        /// </param>
        /// <param name="pos">
        /// Player's position
        /// </param>
        /// <param name="face">
        /// Player's direction facing
        /// </param>
        public void LoadPlayer(out int fcount, ref Vector3 pos, out float face)
        {
            fcount = fruitcount;
            // pos is overwritten whole; the caller's value is never read.
            pos = position;
            face = angle;
        }

        /// <summary>
        /// Loads the world fruit data
        /// </summary>
        /// <param name="fruit">
        /// Array of fruits to load data into
        /// </param>
        public void LoadFruit(Fruit[] fruit)
        {
            // assume stored array is valid up to fruit.Length
            int i=0;
            // The bound is the stored length, not fruit.Length, so fruit must be at least as long
            // as the stored array or indexing throws. Slot i restores fruit i, matching SaveFruit.
            for (; i < fruits.Length; i++)
            {
                // load 0 index fruit into the fruit array
                if (fruits[i] == Vector3.Zero)
                    fruit[i].alive = false;
                else
                {
                    // Only live fruit get a position back; collected ones keep their current
                    // position.
                    fruit[i].position = fruits[i];
                    fruit[i].alive = true;
                }
            }
            // cover any unsaved fruit
            for (; i < fruit.Length; i++)
                fruit[i].alive = false;
        }

        /// <summary>
        /// Loads the AI state data
        /// </summary>
        /// <param name="ais">
        /// Array of AIs to save data into
        /// </param>
        public void LoadAI(AI[] ais)
        {
            // assume stored array is valid up to ais.Length
            int i = 0;
            // As in LoadFruit, ais must be at least as long as aidata; slots past it are marked
            // dead below.
            for (; i < aidata.Length; i++)
            {
                // load the data into the ais array
                ais[i].alive = aidata[i].alive;
                ais[i].face = aidata[i].angle;
                ais[i].mode = aidata[i].mode;
                ais[i].patrol = aidata[i].patrol;
                ais[i].position = aidata[i].position;
                ais[i].face = aidata[i].viewangle;
                // if its alive, make it idle so it doesnt crash next update
                if (ais[i].alive)
                    ais[i].startAction(0, true);
            }
            // cover any unsaved ais
            for (; i < ais.Length; i++)
                ais[i].alive = false;
        }

        /// <summary>
        /// Loads the tile based object data
        /// </summary>
        /// <param name="tobs">
        /// Array of tile based objects to load data into
        /// </param>
        public void LoadTileObjects(Object[] tobs)
        {
            // Loops over the stored count, so tobs must hold at least that many entries.
            for (int i = 0; i < tileobjects.Length; i++)
            {
                // if action = 0 (idle) need to force start
                if (tileobjects[i].action == 0)
                    tobs[i].startAction(tileobjects[i].action, true);
                else
                    tobs[i].startAction(tileobjects[i].action, false);
                
                tobs[i].id = tileobjects[i].id;
                tobs[i].alive = tileobjects[i].alive;
            }
        }

        /// <summary>
        /// Loads the art based objects
        /// </summary>
        /// <param name="aobs">
        /// Array of art based objects to load the data into
        /// </param>
        /// <param name="content">
        /// Content Manager with access to all the models
        /// </param>
        public void LoadArtObjects(Object[] aobs, ContentManager content)
        {
            // Same length rule: aobs must hold at least artobjects.Length entries.
            for (int i = 0; i < artobjects.Length; i++)
            {
                // if action = 0 (idle) need to force start
                if (artobjects[i].action == 0)
                    aobs[i].startAction(artobjects[i].action, true);
                else
                    aobs[i].startAction(artobjects[i].action, false);

                // change model if its a watering can with filled dirt
                if (aobs[i].id == 30 && aobs[i].id != artobjects[i].id)
                    aobs[i].model = content.Load<Model>("models/objects/dirt");

                // This must follow the model check, which compares the current id with the saved
                // one; moving it earlier would make that check never pass.
                aobs[i].id = artobjects[i].id;
                aobs[i].alive = artobjects[i].alive;
            }
        }
    }
}
