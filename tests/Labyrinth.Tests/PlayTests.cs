/*
 * These tests take the game from the menu into play and back out, checking which content file each
 * level loads and what ends up in the save. They set up state with WriteSave or StartLevel, move
 * through the menu, wait with WaitForLevel and end levels with ReachExit. Afterwards they check
 * the game data, award flag bits and lines of the save file. The last test calls the private
 * levelLoadContent for every mode, level, difficulty and trial case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>From the menu into play and out again: adventure, difficulty, continue, level
    /// ends with the autosave, the credits, challenges and the trial's limits.</summary>
    public class PlayTests
    {
        /// <summary>
        /// Returns the private leveladdr of the runner's current level, which is the content path
        /// that level was loaded from.
        /// </summary>
        static string LevelFile(GameRunner run) { return GameRunner.Get<string>(run.Level, "leveladdr"); }

        static string SavedLine(GameRunner run, int line)
        {
            return File.ReadAllLines(Path.Combine(run.SaveDir, "Labyrinth", "lbysave"))[line];
        }

        [Fact]
        public void NewAdventureBeginsLevelOneOnNormal()
        {
            using (GameRunner run = new GameRunner())
            {
                // The save sits at level 6 on difficulty 1. A new adventure, chosen from MenuMode
                // 10 with Down and then A, must still start level 1 on difficulty 0.
                run.WriteSave(level: 6, difficulty: 1);
                run.ToMainMenu();
                run.ChooseMainItem(0);
                Assert.Equal(10, run.MenuMode);
                run.Press(Button.DPadDown);
                run.Press(Button.A);
                Assert.True(run.Until(() => run.Data.mode == 3, 300));
                run.WaitForLevel();
                Assert.Equal((1, 0), (run.Data.currentlevel, run.Data.difficulty));
                Assert.Equal("Content\\Levels\\level1.lby", LevelFile(run));
            }
        }

        [Fact]
        public void HardIsOfferedOnceEveryChallengeIsBeaten()
        {
            using (GameRunner run = new GameRunner())
            {
                // With every challenge beaten, item 0 opens MenuMode 2 instead of 10. A then
                // starts difficulty 1 from level1h.lby with health 2.
                run.WriteSave(beaten: 1, allChallenges: true);
                run.ToMainMenu();
                run.ChooseMainItem(0);
                Assert.Equal(2, run.MenuMode);
                run.Press(Button.A);
                Assert.True(run.Until(() => run.Data.mode == 3, 300));
                run.WaitForLevel();
                Assert.Equal(1, run.Data.difficulty);
                Assert.Equal("Content\\Levels\\level1h.lby", LevelFile(run));
                Assert.Equal(2, GameRunner.Get<int>(run.Level, "health"));
            }
        }

        [Fact]
        public void ContinueLoadsTheSavedLevel()
        {
            using (GameRunner run = new GameRunner())
            {
                run.WriteSave(level: 3);
                run.ToMainMenu();
                run.ChooseMainItem(1);
                Assert.True(run.Until(() => run.Data.mode == 2, 300));
                run.WaitForLevel();
                Assert.Equal("Content\\Levels\\level3.lby", LevelFile(run));
                // Level 3 gets the WorldThree piece.
                Assert.IsType<WorldThree>(GameRunner.Get<World>(run.Level, "worldpiece"));
            }
        }

        [Fact]
        public void ExitTileEndsTheLevelSavesAndLoadsTheNext()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                run.ReachExit();
                Assert.Equal(2, run.Data.currentlevel);
                // The save already holds "2" before the next level finishes loading, and
                // currentAdventure has also moved to 2.
                Assert.Equal("2", SavedLine(run, 2));
                run.WaitForLevel();
                Assert.Equal("Content\\Levels\\level2.lby", LevelFile(run));
                Assert.Equal(2, run.Data.currentAdventure);
            }
        }

        [Fact]
        public void FinishingTheGameRollsTheCreditsThenTheSplash()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(10, difficulty: 1);
                run.ReachExit();
                Assert.Equal(6, run.Data.mode);
                Assert.Equal(1, run.Data.beaten);
                // 2 | 16 is 18. Masking the award flag with it checks just those two bits.
                Assert.Equal(2 | 16, run.Data.GetAwardFlag() & (2 | 16));
                Assert.Equal("1", SavedLine(run, 3));
                run.Frames(30);
                // Moving the credits clock to 59 seconds lets them end within 120 frames. The
                // splash (mode 0) then follows, and option 2 is enabled.
                GameRunner.Set(GameRunner.Get<Credits>(run.Game, "credits"), "time", TimeSpan.FromSeconds(59));
                Assert.True(run.Until(() => run.Data.mode == 0, 120));
                Assert.True(run.Menu.options[2].enabled);
            }
        }

        [Fact]
        public void ChallengeFromTheGridCountsAndSaves()
        {
            using (GameRunner run = new GameRunner())
            {
                run.WriteSave(level: 5, beaten: 1);
                run.ToMainMenu();
                run.ChooseMainItem(2);
                Assert.Equal(3, run.MenuMode);
                // From the first grid cell, Right and then Down pick level6ch.lby, which is index
                // 5 in challenges. Afterwards currentlevel keeps the saved 5, and award bit 4 is
                // set.
                run.Press(Button.DPadRight);
                run.Press(Button.DPadDown);
                run.Press(Button.A);
                Assert.True(run.Until(() => run.Data.mode == 4, 300));
                run.WaitForLevel();
                Assert.Equal("Content\\Levels\\level6ch.lby", LevelFile(run));
                run.ReachExit();
                Assert.Equal(1, run.Data.mode);
                Assert.True(run.Data.challenges[5]);
                Assert.Equal((1, 5), (run.Data.beatchallanges, run.Data.currentlevel));
                Assert.Equal(4, run.Data.GetAwardFlag() & 4);
                Assert.Equal("1", SavedLine(run, 5));
            }
        }

        [Fact]
        public void TrialPlaysLevelOneAndTwoThenEnds()
        {
            using (GameRunner run = new GameRunner(trial: true))
            {
                // A trial continue (mode 2) ignores the saved level 5 and loads level1t.lby. After
                // two exits the game is back at mode 0 with TrialOver, the save holds level 2 and
                // the award flag is 0.
                run.WriteSave(level: 5);
                run.StartLevel(5, mode: 2);
                Assert.Equal("Content\\Levels\\level1t.lby", LevelFile(run));
                run.ReachExit();
                run.WaitForLevel();
                GameRunner.Get<Loading>(run.Game, "loadscreen").done = true;
                run.ReachExit();
                Assert.Equal(0, run.Data.mode);
                Assert.Equal(MessageBox.Warnings.TrialOver, run.Warning);
                Assert.Equal("2", SavedLine(run, 2));
                Assert.Equal(0, run.Data.GetAwardFlag());
            }
        }

        [Fact]
        public void EveryLevelFileLoadsAsGame1LoadsIt()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                // The list holds 33 cases: normal and "h" files for levels 1 to 10, the one trial
                // file, and challenge files 1 to 12.
                MethodInfo load = typeof(Game1).GetMethod("levelLoadContent", BindingFlags.Instance | BindingFlags.NonPublic);
                List<(int mode, int level, int difficulty, bool trial, string file)> files = new List<(int, int, int, bool, string)>();
                for (int n = 1; n <= 10; n++)
                {
                    files.Add((3, n, 0, false, "level" + n + ".lby"));
                    files.Add((3, n, 1, false, "level" + n + "h.lby"));
                }
                files.Add((3, 1, 0, true, "level1t.lby"));
                for (int n = 1; n <= 12; n++)
                    files.Add((4, n, 0, false, "level" + n + "ch.lby"));
                foreach (var file in files)
                {
                    // Trial mode is switched on only for the level1t.lby case, so every other case
                    // loads as the full game.
                    Guide.SimulateTrialMode = file.trial;
                    run.Data.mode = file.mode;
                    run.Data.currentlevel = file.level;
                    run.Data.difficulty = file.difficulty;
                    load.Invoke(run.Game, null);
                    Assert.Equal("Content\\Levels\\" + file.file, LevelFile(run));
                    run.Frames(2);
                    // Challenge levels (mode 4) use the base World type. Every other level uses
                    // World plus the word for its number, so level 3 maps to Labyrinth.WorldThree.
                    Assert.Equal(file.mode == 4 ? typeof(World) : Type.GetType("Labyrinth.World" + new[] { "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten" }[file.level - 1] + ", Labyrinth"),
                        GameRunner.Get<World>(run.Level, "worldpiece").GetType());
                }
            }
        }
    }
}
