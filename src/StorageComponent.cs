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
                string[] StringError;
                // The first file name matching "lbysave" is used. If there is no match,
                // completepath becomes "fail" and nothing is read, but done is still set.
                StringError = container.GetFileNames("lbysave");
                if (StringError.Length > 0)
                    completepath = StringError[0];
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
                    int a = int.Parse(format);
                    int b = int.Parse(reader.ReadLine());
                    int c = int.Parse(reader.ReadLine());
                    int d = int.Parse(reader.ReadLine());
                    int e = int.Parse(reader.ReadLine());
                    bool[] f = new bool[20];
                    for (int i = 0; i < 20; i++)
                    {
                        f[i] = bool.Parse(reader.ReadLine());
                    }
                    bool[] challenge = new bool[20];
                    // The loop runs up to gamedata.challenges.Length but fills a fixed 20-slot
                    // array, so the stored challenge count must match the current challenges
                    // length.
                    for (int i = 0; i < gamedata.challenges.Length; i++)
                    {
                        challenge[i] = bool.Parse(reader.ReadLine());
                    }
                    bool g = bool.Parse(reader.ReadLine());
                    int h = int.Parse(reader.ReadLine());
                    int j = int.Parse(reader.ReadLine());


                    // XP from Version 2 and up:
                    int xp = 0;
                    // A version 1 file has no XP data, so these defaults of xp 0 and level 1 go to
                    // InitXP.
                    int q = 1;
                    int eaten = 0;
                    int grw = 0;
                    int aw = 0;
                    if (SaveVersion == 2)
                    {
                        xp = int.Parse(reader.ReadLine());
                        q = int.Parse(reader.ReadLine());
                        // This value is the exploredLevels field written by save. It is parsed
                        // only to move past it, and exploredLevels is reset to 0 further down.
                        int.Parse(reader.ReadLine());
                        grw = int.Parse(reader.ReadLine());
                        eaten = int.Parse(reader.ReadLine());  
                        aw = int.Parse(reader.ReadLine());
                    }


                    reader.Close();

                    // save the result that just got read to the gamedata variables:
                    gamedata.difficulty = a;
                    gamedata.currentlevel = gamedata.currentAdventure = b;
                    gamedata.beaten = c;
                    gamedata.died = d;
                    gamedata.beatchallanges = e;
                    for (int i = 0; i < 20; i++)
                    {
                        gamedata.collectibles[i] = f[i];
                    }
                    for (int i = 0; i < gamedata.challenges.Length; i++)
                    {
                        gamedata.challenges[i] = challenge[i];
                    }
                    gamedata.vibration = g;
                    gamedata.cameraY = h;
                    gamedata.cameraX = j;

                    // xp related (version 2 and above)
                    gamedata.fruitEaten = eaten;
                    gamedata.grownPlants = grw;
                    gamedata.exploredLevels = 0;
                    // The lines are read into locals and closed before any gamedata field is
                    // changed. Because of this, a parse failure in the middle of the file leaves
                    // the current gamedata untouched.
                    gamedata.InitXP(xp, q);


                    // Version 1 saves had no award field, so awards are worked out from the
                    // progress that was loaded. Bits 1 to 32 are each set by one condition. If all
                    // six are set, aw equals 0x3F and bit 64 is added on top.
                    if (SaveVersion == 1) // if read version 1:
                    {
                        mbox.SetMessage(MessageBox.Warnings.Upgrade1);

                        // if old game saw any progress (labyrinth entered), gets default award:
                        if (b > 1 || c > 0)
                            aw |= 1;

                        // centipede awards can be awarded:
                        if (c > 0)
                            aw |= 2;
                        if (e > 0)
                            aw |= 4;
                        if (e >= 12)
                            aw |= 8;
                        if (f[18] == true || f[19] == true)
                            aw |= 16;
                        // This test uses gamedata.collectibles, so it depends on the collectibles
                        // already being copied above.
                        if (gamedata.collectiblesComplete() == true)
                            aw |= 32;
                        if (aw == 0x3F)
                            aw |= 64;
                        if (d >= 10)
                            aw |= 512;
                        
                    }


                    // initiating awards:
                    gamedata.SetAwards(aw);

                    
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
                string[] StringError;
                // save looks up the existing name only to choose CreateNew or Truncate. It always
                // writes to "lbysave", while load reads whichever name the lookup returned.
                StringError = container.GetFileNames("lbysave");
                if (StringError.Length > 0)
                    completepath = StringError[0];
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
                // Exploration level is written here and read back into q, which is passed to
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
