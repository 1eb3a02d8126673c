using System;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using System.IO;




namespace Labyrinth
{
    public class StorageComponent
    {
        // A default SaveGame folder name App
        const string container_name = "Labyrinth";
        IAsyncResult asyncResult;
        StorageDevice storageDevice;
        GameData gamedata;
        string completepath;
        public MessageBox mbox;
        Gamer gamer;
        /// <summary>
        /// A player is signed in whenever gamer is non-null. memorySelected follows the same rule
        /// for storageDevice.
        /// </summary>
        public bool signedin { get { return !(gamer == null); } }
        public bool memorySelected { get { return !(storageDevice == null); } }
        // An index for the player that will select the storage device
        public PlayerIndex activePlayerIndex;
        public bool done;

        //constur:
        public StorageComponent(GameData gd, ref MessageBox msgbox)
        {
            
            done = false;
            gamedata = gd;
            completepath = "lbysave.txt";
            mbox = msgbox;
        }

        public void resetGamer()
        {
            gamer = null;
            storageDevice = null;
        }
        /// <summary>
        /// If no gamer is signed in at activePlayerIndex, this opens the sign-in guide and clears
        /// the device. The gamer stays null until SignIn is called again after the guide closes.
        /// </summary>
        public void SignIn()
        {
            gamer = SignedInGamer.SignedInGamers[activePlayerIndex];

            if (gamer == null)
            {

                Guide.ShowSignIn(1, false);
                storageDevice = null;
            }
        }
        /// <summary>
        /// This is meant to be called every frame. The first call starts the selector, and a later
        /// call finishes it once IsCompleted is true. While the request is pending, asyncResult
        /// stays non-null, which stops a second selector from being started.
        /// </summary>
        public void PickMemory()
        {
            // we need to be signed in.

            if (signedin == false)
                return;

            // if we already have a storage device, we don't need to do anything.
            if (memorySelected == true)
                return;

            // if we haven't started the async request to pick a storage device
            if (asyncResult == null)
            {
                // begin the request
                asyncResult = StorageDevice.BeginShowSelector(activePlayerIndex, null, null);
            }
            else if (asyncResult.IsCompleted)
            {
                // look for a storage device based on the async result
                storageDevice = StorageDevice.EndShowSelector(asyncResult);
                // we are now done with the async request, so set it to null
                asyncResult = null;
                // if they didn't select a storage device
                if (storageDevice == null || storageDevice.IsConnected == false)
                {
                    mbox.SetMessage(MessageBox.Warnings.ErrorLoad);
                    storageDevice = null;
                }
                else if (storageDevice.FreeSpace < 4096)
                {
                    // A device with less than 4096 bytes free is still kept; the player only sees
                    // a warning.
                    mbox.SetMessage(MessageBox.Warnings.LowSpace);
                }
            }
        }
        /// <summary>
        /// This blocks the calling thread until the container has opened.
        /// </summary>
        static StorageContainer OpenContainer(StorageDevice storageDevice, string saveGameName)
        {
            // open a storage container
            IAsyncResult asyncResult = storageDevice.BeginOpenContainer(saveGameName, null, null);
            // wait for the WaitHandle to become signaled
            asyncResult.AsyncWaitHandle.WaitOne();
            // get the StorageContainer
            StorageContainer container = storageDevice.EndOpenContainer(asyncResult);
            // close the wait handle
            asyncResult.AsyncWaitHandle.Close();
            // return the StorageContainer
            return container;
        }
        // Load from the container current in use, false if something goes wrong.
        public void load()
        {
            try
            {
                // The container is disposed when the try block is left, also on an error, so the
                // next save or load can open it again.
                using StorageContainer container = OpenContainer(storageDevice, container_name);

                // Determine file loading name from file endwords, nothing if nothing exist.
                string[] fileNames;
                // The first file name matching "lbysave" is used. If there is no match,
                // completepath becomes "fail" and nothing is read, but done is still set.
                fileNames = container.GetFileNames("lbysave");
                if (fileNames.Length > 0)
                    completepath = fileNames[0];
                else
                    completepath = "fail";

                // if we actually have something to load:
                if (completepath != "fail" && container.FileExists(completepath))
                {
                    System.IO.Stream stream = container.OpenFile(completepath, FileMode.Open);
                    // Closed on a parse error too, so the file is not left open.
                    using StreamReader reader = new StreamReader(stream);

                    // read and determine save game version (old version didn't have version prefix, new version do)
                    string format = reader.ReadLine();
                    int SaveVersion = 1;
                    // A first line starting with "A" marks format version 2, so the next line
                    // holds the difficulty. A version 1 file begins directly with the difficulty.
                    if (format.StartsWith("A") == true)
                    {
                        SaveVersion = 2;
                        // move to next readline
                        format = reader.ReadLine();
                    }


                    // read zee bytes:
                    int difficulty = int.Parse(format);
                    int level = int.Parse(reader.ReadLine());
                    int beaten = int.Parse(reader.ReadLine());
                    int died = int.Parse(reader.ReadLine());
                    int beatChallenges = int.Parse(reader.ReadLine());
                    bool[] collectibles = new bool[20];
                    for (int i = 0; i < 20; i++)
                    {
                        collectibles[i] = bool.Parse(reader.ReadLine());
                    }
                    bool[] challenge = new bool[20];
                    // The loop runs up to gamedata.challenges.Length but fills a fixed 20-slot
                    // array, so the stored challenge count must match the current challenges
                    // length.
                    for (int i = 0; i < gamedata.challenges.Length; i++)
                    {
                        challenge[i] = bool.Parse(reader.ReadLine());
                    }
                    bool vibration = bool.Parse(reader.ReadLine());
                    int cameraY = int.Parse(reader.ReadLine());
                    int cameraX = int.Parse(reader.ReadLine());


                    // XP from Version 2 and up:
                    int xp = 0;
                    // A version 1 file has no XP data, so these defaults of xp 0 and level 1 go to
                    // InitXP.
                    int exploreLevel = 1;
                    int eaten = 0;
                    int grown = 0;
                    int awardFlag = 0;
                    if (SaveVersion == 2)
                    {
                        xp = int.Parse(reader.ReadLine());
                        exploreLevel = int.Parse(reader.ReadLine());
                        // This value is the exploredLevels field written by save. It is parsed
                        // only to move past it, and exploredLevels is reset to 0 further down.
                        int.Parse(reader.ReadLine());
                        grown = int.Parse(reader.ReadLine());
                        eaten = int.Parse(reader.ReadLine());  
                        awardFlag = int.Parse(reader.ReadLine());
                    }


                    reader.Close();

                    // save the result that just got read to the gamedata variables:
                    gamedata.difficulty = difficulty;
                    gamedata.currentlevel = gamedata.currentAdventure = level;
                    gamedata.beaten = beaten;
                    gamedata.died = died;
                    gamedata.beatchallanges = beatChallenges;
                    for (int i = 0; i < 20; i++)
                    {
                        gamedata.collectibles[i] = collectibles[i];
                    }
                    for (int i = 0; i < gamedata.challenges.Length; i++)
                    {
                        gamedata.challenges[i] = challenge[i];
                    }
                    gamedata.vibration = vibration;
                    gamedata.cameraY = cameraY;
                    gamedata.cameraX = cameraX;

                    // xp related (version 2 and above)
                    gamedata.fruitEaten = eaten;
                    gamedata.grownPlants = grown;
                    gamedata.exploredLevels = 0;
                    // The lines are read into locals and closed before any gamedata field is
                    // changed. Because of this, a parse failure in the middle of the file leaves
                    // the current gamedata untouched.
                    gamedata.InitXP(xp, exploreLevel);


                    // Version 1 saves had no award field, so awards are worked out from the
                    // progress that was loaded. Bits 1 to 32 are each set by one condition. If all
                    // six are set, awardFlag equals 0x3F and bit 64 is added on top.
                    if (SaveVersion == 1) // if read version 1:
                    {
                        mbox.SetMessage(MessageBox.Warnings.Upgrade1);

                        // if old game saw any progress (labyrinth entered), gets default award:
                        if (level > 1 || beaten > 0)
                            awardFlag |= 1;

                        // centipede awards can be awarded:
                        if (beaten > 0)
                            awardFlag |= 2;
                        if (beatChallenges > 0)
                            awardFlag |= 4;
                        if (beatChallenges >= 12)
                            awardFlag |= 8;
                        if (collectibles[18] == true || collectibles[19] == true)
                            awardFlag |= 16;
                        // This test uses gamedata.collectibles, so it depends on the collectibles
                        // already being copied above.
                        if (gamedata.collectiblesComplete() == true)
                            awardFlag |= 32;
                        if (awardFlag == 0x3F)
                            awardFlag |= 64;
                        if (died >= 10)
                            awardFlag |= 512;
                        
                    }


                    // initiating awards:
                    gamedata.SetAwards(awardFlag);

                    
                }
                done = true;
              



            }
            catch (Exception)
            {

                mbox.SetMessage(MessageBox.Warnings.ErrorLoad);
                // After a failed load the game keeps the data it holds, which this component
                // shares, so later saves write what the player goes on to do; done stays false.
            }

        }

        //save, returns false when saving is complete.
        public void save()
        {
            // If the gamer is not logged in, or no memory is selected, return
            if (signedin == false || memorySelected == false)
                return;


            try
            {
                // Open the storage container with iostuff; disposing it when the try block is
                // left commits the file and frees the device for the next open.
                using StorageContainer container = OpenContainer(storageDevice, container_name);

                // Determine file loading name from file endwords, nothing if nothing exist.
                string[] fileNames;
                // save looks up the existing name only to choose CreateNew or Truncate. It always
                // writes to "lbysave", while load reads whichever name the lookup returned.
                fileNames = container.GetFileNames("lbysave");
                if (fileNames.Length > 0)
                    completepath = fileNames[0];
                else
                    completepath = "";

                // Open the file
                System.IO.Stream stream;
                if (completepath == "")
                {
                    stream = container.OpenFile("lbysave", FileMode.CreateNew);
                }
                else
                {
                    stream = container.OpenFile("lbysave", FileMode.Truncate);
                }


                // Save version (2)
                StreamWriter writer;
                writer = new StreamWriter(stream);
                // The "A" marker makes load treat the file as version 2. The order of the fields
                // below must match the read order in load exactly.
                writer.Write("A");
                writer.Write("\n");

                // write zee bytes:
                writer.Write(gamedata.difficulty);
                writer.Write("\n");
                writer.Write(gamedata.currentlevel);
                writer.Write("\n");
                writer.Write(gamedata.beaten);
                writer.Write("\n");
                writer.Write(gamedata.died);
                writer.Write("\n");
                writer.Write(gamedata.beatchallanges);
                writer.Write("\n");
                for (int i = 0; i < 20; i++)
                {
                    writer.Write(gamedata.collectibles[i]);
                    writer.Write("\n");
                }
                for (int i = 0; i < gamedata.challenges.Length; i++)
                {
                    writer.Write(gamedata.challenges[i]);
                    writer.Write("\n");
                }
                writer.Write(gamedata.vibration);
                writer.Write("\n");
                writer.Write(gamedata.cameraY);
                writer.Write("\n");
                writer.Write(gamedata.cameraX);
                writer.Write("\n");

                //bytes for xp:
                writer.Write(gamedata.GetXP());
                writer.Write("\n");
                // Exploration level is written here and read back into exploreLevel, which is passed to
                // InitXP as the second argument.
                writer.Write(gamedata.GetExplorationLevel());
                writer.Write("\n");
                writer.Write(gamedata.exploredLevels);
                writer.Write("\n");
                writer.Write(gamedata.grownPlants);
                writer.Write("\n");
                writer.Write(gamedata.fruitEaten);
                writer.Write("\n");

                // save awards
                writer.Write(gamedata.GetAwardFlag());
                writer.Write("\n");

                writer.Close();
                stream.Close();
            }
            catch (Exception)
            {

                mbox.SetMessage(MessageBox.Warnings.ErrorLoad);
                // After a failed save, storageDevice is cleared. memorySelected then becomes false
                // and save does nothing until a device is picked again.
                storageDevice = null;
                completepath = "fail";
            }
        }
 
    }
}
