/*
 * These tests drive the game one frame at a time through GameRunner and check the splash, the
 * title screen and the main menu. Each test builds its own runner in a using block and often
 * writes a save file first. It then skips the splash or walks to the main menu, presses buttons
 * and waits with Until for a state. Some tests read or call private members of the game, the menu
 * and their components through GameRunner.Get and reflection.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>The jobs of the splash, the title screen and the main menu.</summary>
    public class MenuTests
    {
        [Fact]
        public void SplashGivesWayToTheTitleScreen()
        {
            using (GameRunner run = new GameRunner())
            {
                // After sixty frames the mode is still 0. The second argument of Until caps the
                // wait in frames, so mode 1 must follow within 600 more frames, with MenuMode at
                // 0.
                run.Frames(60);
                Assert.Equal(0, run.Data.mode);
                Assert.True(run.Until(() => run.Data.mode == 1, 600));
                Assert.Equal(0, run.MenuMode);

                // The splash's light starts in the middle of the screen, in the bloom's 0..1 units.
                SplashScreen splash = GameRunner.Get<SplashScreen>(run.Game, "splashscreen");
                // The splash is started again and updated once with one second of game time, so
                // the bloom's light is read right after a known splash update.
                splash.start();
                splash.update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)));
                Vector2 light = GameRunner.Get<BloomPostprocess.BloomComponent>(run.Game, "bloom").lightPosition;
                Assert.InRange(light.X, 0f, 1f);
                Assert.InRange(light.Y, 0f, 1f);
            }
        }

        [Fact]
        public void StartSignsInPicksStorageAndLoadsTheSave()
        {
            using (GameRunner run = new GameRunner(trial: true))
            {
                // The save is at level 4 with one beaten run. Because the runner is a trial, the
                // TrialStart warning is expected along with the loaded level.
                run.WriteSave(level: 4, beaten: 1);
                run.SkipSplash();
                Assert.Null(Gamer.SignedInGamers[PlayerIndex.One]);

                // No gamer is signed in at this point. Pressing Start must sign player one in,
                // select storage and load the save before MenuMode reaches 1.
                run.Press(Button.Start);
                Assert.True(run.Until(() => run.MenuMode == 1, 100));

                StorageComponent storage = GameRunner.Get<StorageComponent>(run.Game, "storagecomponent");
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.True(storage.signedin && storage.memorySelected);
                Assert.Equal(PlayerIndex.One, run.Data.activePlayerIndex);
                Assert.Equal(4, run.Data.currentlevel);
                // With this save, menu options 1 and 2 are both enabled. The corrupt save below
                // leaves option 1 disabled.
                Assert.True(run.Menu.options[1].enabled && run.Menu.options[2].enabled);
                Assert.Equal(MessageBox.Warnings.TrialStart, run.Warning);
            }
        }

        [Fact]
        public void WarningWaitsASecondThenAOrBDismissesIt()
        {
            using (GameRunner run = new GameRunner(trial: true))
            {
                run.SkipSplash();
                run.Press(Button.Start);
                Assert.True(run.Until(() => run.Box.IsMessage(), 100));
                // An A press as soon as the message appears leaves it open. DismissMessage then
                // closes it, and the menu is back at MenuMode 1.
                run.Press(Button.A);
                Assert.True(run.Box.IsMessage());
                run.DismissMessage();
                Assert.Equal(1, run.MenuMode);
            }
        }

        [Fact]
        public void CorruptSaveShowsErrorLoad()
        {
            using (GameRunner run = new GameRunner())
            {
                run.WriteSave(level: 4);
                // The save written just before is replaced by text whose third line is no number.
                // Loading then fails: ErrorLoad shows, currentlevel stays 0 and option 1 stays
                // disabled.
                File.WriteAllText(Path.Combine(run.SaveDir, "Labyrinth", "lbysave"), "A\n0\nfour\n");
                run.SkipSplash();
                run.Press(Button.Start);
                Assert.True(run.Until(() => run.MenuMode == 1, 100));
                Assert.Equal(MessageBox.Warnings.ErrorLoad, run.Warning);
                Assert.Equal(0, run.Data.currentlevel);
                Assert.False(run.Menu.options[1].enabled);
            }
        }

        [Fact]
        public void JournalShowsFoundPagesOnly()
        {
            using (GameRunner run = new GameRunner())
            {
                // Only page 2 is saved as found. In the journal (MenuMode 6), A on the first entry
                // does nothing. After one step right, A opens MenuMode 7, and two B presses lead
                // back to MenuMode 1.
                run.WriteSave(page: 2);
                run.ToMainMenu();
                run.ChooseMainItem(3);
                Assert.Equal(6, run.MenuMode);
                run.Press(Button.A);
                Assert.Equal(6, run.MenuMode);
                run.Press(Button.DPadRight);
                run.Press(Button.A);
                Assert.Equal(7, run.MenuMode);
                run.Press(Button.B);
                run.Press(Button.B);
                Assert.Equal(1, run.MenuMode);
            }
        }

        [Fact]
        public void AwardsOpenInTheFullGameAndPromptTheUpgradeInTrial()
        {
            // In the full game the awards item opens MenuMode 4 with no message. The trial runner
            // below gets the NoSignPurchase warning instead.
            using (GameRunner run = new GameRunner())
            {
                run.ToMainMenu();
                run.ChooseMainItem(4);
                Assert.Equal(4, run.MenuMode);
                Assert.False(run.Box.IsMessage());
                run.Press(Button.B);
                Assert.Equal(1, run.MenuMode);
            }
            using (GameRunner run = new GameRunner(trial: true))
            {
                run.ToMainMenu();
                run.ChooseMainItem(4);
                Assert.Equal(MessageBox.Warnings.NoSignPurchase, run.Warning);
            }
        }

        [Fact]
        public void ExitClosesTheGame()
        {
            using (GameRunner run = new GameRunner())
            {
                bool exiting = false;
                // The handler only records that Exiting fired. The test then expects mode 5 once
                // it has.
                run.Game.Exiting += (sender, args) => exiting = true;
                run.ToMainMenu();
                run.ChooseMainItem(6);
                Assert.True(run.Until(() => exiting, 300));
                Assert.Equal(5, run.Data.mode);
            }
        }

        [Fact]
        public void ExplorationMazeFromTypedSeed()
        {
            using (GameRunner run = new GameRunner())
            {
                run.ToMainMenu();
                run.ChooseMainItem(5);
                Assert.Equal(11, run.MenuMode);
                // The seed text is queued on standard input before the item that asks for it is
                // chosen.
                Console.SetIn(new StringReader("4242\n"));
                run.Press(Button.DPadDown);
                run.Press(Button.A);
                Assert.True(run.Until(() => run.MenuMode == 11, 200));
                Assert.Equal(4242, run.Data.seed);
                Assert.Equal("4242", GameRunner.Get<string>(run.Menu, "seedstring"));
                // The test waits for the menu's tick to count down to 0 before the next press.
                run.Until(() => GameRunner.Get<int>(run.Menu, "tick") == 0);

                run.Press(Button.DPadUp);
                run.Press(Button.A);
                // Once the maze has loaded, the shared seed is back at 0, while the level keeps
                // 4242 in its own levelseed.
                Assert.True(run.Until(() => run.Data.mode == 7, 300));
                Assert.True(run.Until(() => run.Data.loaded, 3000));
                run.Frames(30);
                Assert.Equal(0, run.Data.seed);
                Assert.Equal(4242, GameRunner.Get<int>(GameRunner.Get<Level>(run.Game, "lvl"), "levelseed"));
            }
        }

        [Fact]
        public void SeedThatIsNoNumberIsHashedAndAnEmptyOrCancelledOneKeepsTheLast()
        {
            using (GameRunner run = new GameRunner())
            {
                run.ToMainMenu();
                run.ChooseMainItem(5);
                run.Press(Button.DPadDown);
                // Two entries are queued: "maze" and then an empty line. The first is not a
                // number, so the seed becomes its string hash; the empty one leaves that seed as
                // it was.
                Console.SetIn(new StringReader("maze\n\n"));
                run.Press(Button.A);
                Assert.True(run.Until(() => run.MenuMode == 11, 200));
                Assert.Equal("maze".GetHashCode(), run.Data.seed);
                run.Until(() => GameRunner.Get<int>(run.Menu, "tick") == 0);
                run.Press(Button.A);
                Assert.True(run.Until(() => run.MenuMode == 11, 200));
                Assert.Equal("maze".GetHashCode(), run.Data.seed);

                // A cancelled keyboard gives no text at all.
                StandInResult cancelled = new StandInResult(null, null);
                cancelled.Complete(null);
                // The private GetXboxInput is handed a result completed with null. Neither the
                // seed nor MenuMode 11 may change.
                typeof(Menu).GetMethod("GetXboxInput", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(run.Menu, new object[] { cancelled });
                Assert.Equal("maze".GetHashCode(), run.Data.seed);
                Assert.Equal(11, run.MenuMode);
            }
        }
    }
}
