/*
 * Checks that StorageComponent writes the save file under a GameRunner's save directory and reads
 * it back into a fresh GameData. Each test shares the game's Awards and MessageBox objects between
 * the component that saves and the one that loads. Ready must run before save or load: it makes
 * the component and drives sign-in and device choice until both flags are set.
 */
using System.IO;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>The save file: StorageComponent writes it to the storage device and reads it back.</summary>
    public class StorageTests
    {
        // A component with a signed-in gamer and a picked device, as the title screen leaves it.
        static StorageComponent Ready(GameRunner run, GameData data, MessageBox mbox)
        {
            // The MessageBox is passed by ref, so load and save warnings land on the same box the
            // tests later check with IsMessage.
            StorageComponent storage = new StorageComponent(data, ref mbox);
            storage.SignIn();
            storage.SignIn();
            storage.PickMemory();
            storage.PickMemory();
            Assert.True(storage.signedin && storage.memorySelected);
            return storage;
        }

        [Fact]
        public void AfterAnUnreadableSaveTheGameGoesOnSavingWhatIsPlayed()
        {
            using (GameRunner run = new GameRunner())
            {
                Awards awards = GameRunner.Get<Awards>(run.Game, "awards");
                MessageBox mbox = GameRunner.Get<MessageBox>(run.Game, "mbox");
                run.WriteSave(level: 4);
                // Overwrites the save that WriteSave just made with text that is not a valid save,
                // so the next load must fail and raise ErrorLoad.
                File.WriteAllText(Path.Combine(run.SaveDir, "Labyrinth", "lbysave"), "A\n0\nfour\n");
                GameData data = new GameData();
                data.SetAwards(awards);
                StorageComponent storage = Ready(run, data, mbox);
                storage.load();
                Assert.Equal(MessageBox.Warnings.ErrorLoad, GameRunner.Get<MessageBox.Warnings>(mbox, "warning"));
                // Clearing the warning here means the IsMessage checks below see only messages
                // raised by the saves and the second load.
                GameRunner.Set(mbox, "warning", MessageBox.Warnings.None);

                // The player goes on from the start, and each finished level saves on the same device.
                data.currentlevel = 2;
                storage.save();
                data.currentlevel = 3;
                storage.save();
                Assert.False(mbox.IsMessage());

                GameData loaded = new GameData();
                loaded.SetAwards(awards);
                Ready(run, loaded, mbox).load();
                Assert.False(mbox.IsMessage());
                // Two saves went to the same file, so only the later one, level 3, is read back.
                Assert.Equal(3, loaded.currentlevel);
            }
        }

        [Fact]
        public void SaveThenLoadKeepsEverySavedField()
        {
            using (GameRunner run = new GameRunner())
            {
                Awards awards = GameRunner.Get<Awards>(run.Game, "awards");
                MessageBox mbox = GameRunner.Get<MessageBox>(run.Game, "mbox");
                GameData saved = new GameData();
                saved.SetAwards(awards);
                saved.difficulty = 1; saved.currentlevel = 7; saved.beaten = 2; saved.died = 9; saved.beatchallanges = 3;
                saved.collectibles[4] = saved.collectibles[19] = true;
                saved.challenges[0] = saved.challenges[11] = true;
                saved.vibration = false; saved.cameraY = 1; saved.cameraX = -1;
                saved.InitXP(4, 6); saved.exploredLevels = 5; saved.grownPlants = 12; saved.fruitEaten = 29;
                // Sets the award bit flags 1, 4 and 2048 (2053 in all) to be written with the
                // rest.
                saved.SetAwards(1 | 4 | 2048);
                Ready(run, saved, mbox).save();
                Assert.True(File.Exists(Path.Combine(run.SaveDir, "Labyrinth", "lbysave")));

                // The saved data shares the Awards object with the loader, so zeroing the flags
                // first means the 2053 checked below can only come from the file.
                saved.SetAwards(0);
                GameData loaded = new GameData();
                loaded.SetAwards(awards);
                Ready(run, loaded, mbox).load();

                Assert.False(mbox.IsMessage());
                // currentAdventure is not set before saving, yet it must load as 7, equal to
                // currentlevel.
                Assert.Equal((1, 7, 7, 2, 9, 3), (loaded.difficulty, loaded.currentlevel, loaded.currentAdventure, loaded.beaten, loaded.died, loaded.beatchallanges));
                Assert.Equal(saved.collectibles, loaded.collectibles);
                Assert.Equal(saved.challenges, loaded.challenges);
                Assert.Equal((false, 1, -1), (loaded.vibration, loaded.cameraY, loaded.cameraX));
                // InitXP(4, 6) should return XP 4 and exploration level 6, while exploredLevels is
                // expected back as 0, not the 5 set before saving.
                Assert.Equal((4, 6, 0, 12, 29), (loaded.GetXP(), loaded.GetExplorationLevel(), loaded.exploredLevels, loaded.grownPlants, loaded.fruitEaten));
                Assert.Equal(1 | 4 | 2048, loaded.GetAwardFlag());
            }
        }
    }
}
