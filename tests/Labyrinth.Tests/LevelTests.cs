/*
 * Plays level 1 of a real Game1 through GameRunner's virtual controller and checks play from
 * outside. It covers movement and camera turning, the pause book and its options, page turns with
 * the triggers, an unplugged controller, and the tutorial's fruit, journal page, map reveal, death
 * and award. Level state is read and sometimes written through GameRunner.Get and Set on private
 * fields, so a renamed field fails here only at run time. Each test makes and disposes its own
 * runner, which gives it a fresh save folder. The helpers chain: Put places the player, Walk runs
 * until a condition, and Idle waits for action 0.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>Playing a level: the jobs every story level shares.</summary>
    public class LevelTests
    {
        [Fact]
        public void LeftStickMovesThePlayerAndRightStickTurnsTheCamera()
        {
            using (GameRunner run = new GameRunner())
            {
                // Mode 3 and difficulty 0 are StartLevel's defaults.
                run.StartLevel(1);
                Level level = run.Level;
                Vector3 start = GameRunner.Get<Vector3>(level, "lastspot");
                double camang = GameRunner.Get<double>(level, "camang");
                SkinnedModelWin.AnimationPlayer player = GameRunner.Get<SkinnedModelWin.AnimationPlayer>(level, "animationPlayer");
                SkinnedModelWin.SkinningData skin = GameRunner.Get<SkinnedModelWin.SkinningData>(level, "skinningData");
                // Assert.Same compares clip objects, so the player must hold the very clip from
                // the skinning data.
                Assert.Same(skin.AnimationClips["Idle"], player.CurrentClip);
                // -1 on LeftY is a full push forward; Tilt scales it to -32767.
                run.Tilt(Axis.LeftY, -1f);
                run.Frames(30);
                Assert.Same(skin.AnimationClips["Run"], player.CurrentClip);
                // A running clip has moved its time within the frame.
                Assert.NotEqual(player.OldTime, player.CurrentTime);
                run.Tilt(Axis.LeftY, 0f);
                Vector3 moved = GameRunner.Get<Vector3>(level, "lastspot");
                Assert.True(Vector3.Distance(start, moved) > 1f);
                // Full right on the right stick for 20 frames must change camang.
                run.Tilt(Axis.RightX, 1f);
                run.Frames(20);
                run.Tilt(Axis.RightX, 0f);
                Assert.NotEqual(camang, GameRunner.Get<double>(level, "camang"));
            }
        }

        static bool Paused(GameRunner run) { return GameRunner.Get<bool>(run.Level, "pause"); }
        static int PauseMode(GameRunner run) { return GameRunner.Get<int>(run.Level, "pauseMode"); }

        /// <summary>Holds Start until the pause book is open and its page has turned.</summary>
        static void OpenPauseBook(GameRunner run)
        {
            // Start stays down only until pause shows, at most 20 frames, then is released so
            // later presses begin from up.
            run.Hold(Button.Start, true);
            Assert.True(run.Until(() => Paused(run), 20));
            run.Hold(Button.Start, false);
            WaitForBook(run);
        }

        static void WaitForBook(GameRunner run)
        {
            // Object here is the game's own type with animDone, not System.Object.
            Assert.True(run.Until(() => GameRunner.Get<Object>(run.Level, "menubook").animDone(), 300));
        }

        static void PauseItem(GameRunner run, int item)
        {
            // Presses down until pauseChoice equals item, so the item must be reachable that way
            // or the loop never ends.
            while (GameRunner.Get<int>(run.Level, "pauseChoice") != item)
                run.Press(Button.DPadDown);
            run.Press(Button.A);
        }

        [Fact]
        public void PauseBookResumesRestartsAndExitsToTheMenu()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                OpenPauseBook(run);
                // The book opens in pause mode 1.
                Assert.Equal(1, PauseMode(run));
                // Item 0 resumes play.
                PauseItem(run, 0);
                Assert.True(run.Until(() => !Paused(run), 300));

                Vector3 start = GameRunner.Get<Vector3>(run.Level, "lastspot");
                run.Tilt(Axis.LeftY, -1f);
                run.Frames(20);
                run.Tilt(Axis.LeftY, 0f);
                Assert.NotEqual(start, GameRunner.Get<Vector3>(run.Level, "lastspot"));
                OpenPauseBook(run);
                // Item 1 restarts the level: the player is back exactly on the spot read before
                // walking.
                PauseItem(run, 1);
                Assert.True(run.Until(() => !Paused(run), 300));
                Assert.Equal(start, GameRunner.Get<Vector3>(run.Level, "lastspot"));

                OpenPauseBook(run);
                // Item 7 leaves to the menu: mode 1, menu mode 0 and no level loaded.
                PauseItem(run, 7);
                Assert.True(run.Until(() => run.Data.mode == 1, 300));
                Assert.Equal(0, run.MenuMode);
                Assert.False(run.Data.loaded);
            }
        }

        [Fact]
        public void PauseOptionsInvertTheCameraAxes()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                OpenPauseBook(run);
                // Item 2 then item 3 leave cameraY at 1 and cameraX at -1.
                PauseItem(run, 2);
                PauseItem(run, 3);
                Assert.Equal((1, -1), (run.Data.cameraY, run.Data.cameraX));
                // B closes the book and play resumes.
                run.Press(Button.B);
                Assert.True(run.Until(() => !Paused(run), 300));

                double camang = GameRunner.Get<double>(run.Level, "camang");
                run.Tilt(Axis.RightX, 1f);
                run.Frames(10);
                run.Tilt(Axis.RightX, 0f);
                double turned = GameRunner.Get<double>(run.Level, "camang") - camang;
                // With cameraX at -1, a right tilt turns the camera the other way. The sine of the
                // change is negative whatever multiple of 2π camang carries.
                Assert.True(Math.Sin(turned) < 0);
            }
        }

        [Fact]
        public void BookPagesRightRightLeftRightRightOpenTheLastPage()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                OpenPauseBook(run);
                // Right, right, left, right, right. Each trigger is pulled to 1 for three frames,
                // then set to -1 (-32767, near the -32768 rest that PlugIn gives), and the page
                // turn is awaited.
                foreach (Axis trigger in new[] { Axis.RightTrigger, Axis.RightTrigger, Axis.LeftTrigger, Axis.RightTrigger, Axis.RightTrigger })
                {
                    run.Tilt(trigger, 1f);
                    run.Frames(3);
                    run.Tilt(trigger, -1f);
                    WaitForBook(run);
                }
                // The sequence ends on pause mode 8 and sets award bit 32768.
                Assert.Equal(8, PauseMode(run));
                Assert.Equal(32768, run.Data.GetAwardFlag() & 32768);
            }
        }

        [Fact]
        public void UnpluggedControllerPausesTheLevelWithANote()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                // Unplugging must pause the level within 10 frames, with this note compared
                // exactly as the game writes it.
                run.Unplug();
                Assert.True(run.Until(() => Paused(run), 10));
                Assert.Equal("Please reconect controller", GameRunner.Get<string>(run.Level, "textmessage"));
                // Once the pad is back, the book opens and B resumes.
                run.PlugIn();
                run.Frames(5);
                WaitForBook(run);
                run.Press(Button.B);
                Assert.True(run.Until(() => !Paused(run), 300));
            }
        }

        // The tests below play level 1's tutorial content: page 1 and the fruit on the start row,
        // the fruit tree at (6,2), thorns at (5,3), the checkpoint at (6,3), the fruit lock at (6,4)
        // with its gate at (7,5), and the weed at (4,5).

        static T Field<T>(GameRunner run, string field) { return GameRunner.Get<T>(run.Level, field); }
        /// <summary>
        /// lastspot is in world units: tile (x, y) spans 10x to 10x+10 in X and 10y to 10y+10 in Z.
        /// </summary>
        static Vector3 Spot(GameRunner run) { return Field<Vector3>(run, "lastspot"); }
        static Vector2 TileSpot(GameRunner run) { return Field<Vector2>(run, "tilespot"); }

        /// <summary>Puts the player at (x, z) facing face with the camera behind, as a checkpoint
        /// respawn does.</summary>
        static void Put(GameRunner run, float x, float z, float face)
        {
            // camang is a double while face takes a float, hence the cast: reflection's SetValue
            // does not convert a boxed float. The two frames let the level take the new place.
            GameRunner.Set(run.Level, "lastspot", new Vector3(x, 0, z));
            GameRunner.Set(run.Level, "face", face);
            GameRunner.Set(run.Level, "camang", (double)face);
            run.Frames(2);
        }

        /// <summary>Runs straight ahead until the condition holds, then lets the stick go and
        /// waits until the player stands still.</summary>
        static void Walk(GameRunner run, Func<bool> until)
        {
            // Full forward until the condition holds within 100 frames, then release and wait for
            // action 0.
            run.Tilt(Axis.LeftY, -1f);
            Assert.True(run.Until(until, 100));
            run.Tilt(Axis.LeftY, 0f);
            Idle(run);
        }

        static void Idle(GameRunner run)
        {
            Assert.True(run.Until(() => Field<int>(run, "action") == 0, 100));
        }

        /// <summary>Grow scatters dirt piles at random. One takes any fruit within 3 units (the
        /// plant may then reveal the map) and shows a hint on its tile, so the tests that need
        /// neither move them all to the far corner.</summary>
        static void MoveDirt(Level level)
        {
            // id 30 marks dirt piles; (195, 0, 195) is the far corner.
            foreach (Object o in GameRunner.Get<Object[]>(level, "objects"))
                if (o.id == 30)
                    o.setPosition(new Vector3(195, 0, 195));
        }

        [Fact]
        public void FruitIsPickedDroppedOnTheLockAndEatenAfterTheThorns()
        {
            using (GameRunner run = new GameRunner())
            {
                // MoveDirt runs as prepare, before the level's first frame.
                run.StartLevel(1, prepare: MoveDirt);
                // Past X 42 on the start row, X picks one fruit.
                Walk(run, () => Spot(run).X > 42);
                run.Press(Button.X);
                Assert.Equal(1, Field<int>(run, "numfruit"));
                Idle(run);
                // (68, 25) lies in tile (6,2), the fruit tree, where X gives a second fruit.
                Put(run, 68, 25, 0);
                run.Press(Button.X);
                Assert.Equal(2, Field<int>(run, "numfruit"));
                Idle(run);

                // The gate at tile (7,5) is closed (action 0) until fruit is laid on the lock.
                Object gate = Array.Find(Field<Object[]>(run, "tileobjects"), o => o.id == 3 && o.tile == new Vector2(7, 5));
                Assert.Equal(0, gate.action);
                // (67.5, 45) lies in tile (6,4), the lock. B lays one fruit there and the gate
                // turns to action 1.
                Put(run, 67.5f, 45, 0);
                run.Press(Button.B);
                Assert.Equal(1, Field<int>(run, "numfruit"));
                Assert.True(run.Until(() => gate.action == 1, 30));
                Idle(run);

                // From tile (5,2) facing 1.5π the player runs toward +Z into the thorns at (5,3),
                // dropping health from 3 to 2. Y then eats the last fruit: health 3, one eaten,
                // none left.
                Put(run, 55, 28, MathHelper.Pi * 1.5f);
                Walk(run, () => Spot(run).Z > 37);
                Assert.Equal(2, Field<int>(run, "health"));
                run.Press(Button.Y);
                Assert.Equal((3, 1, 0), (Field<int>(run, "health"), run.Data.fruitEaten, Field<int>(run, "numfruit")));
            }
        }

        [Fact]
        public void JournalPageFoundWithXStaysFoundInTheSave()
        {
            using (GameRunner run = new GameRunner())
            {
                // X past X 33 on the start row finds journal page 1.
                run.StartLevel(1);
                Walk(run, () => Spot(run).X > 33);
                run.Press(Button.X);
                Assert.Equal("Found Collectible: Journal Page 1", Field<string>(run, "textmessage"));
                Assert.True(run.Data.collectibles[0]);
                // The save is read after the next level has loaded.
                run.ReachExit();
                run.WaitForLevel();
                // In the save format that WriteSave shows, the six header lines come first, so
                // index 6 holds page 1.
                Assert.Equal("True", File.ReadAllLines(Path.Combine(run.SaveDir, "Labyrinth", "lbysave"))[6]);
            }
        }

        [Fact]
        public void WalkingAndPickingTheWeedRevealTheMapTheBookShows()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1, prepare: MoveDirt);
                // The map is indexed [x][y], and the loop below assumes it is square.
                Tile[][] map = Field<Tile[][]>(run, "map");
                // Walking along the row to tile x 4 marks the tiles passed, (6,1) among them.
                Assert.False(map[6][1].onmap);
                Walk(run, () => TileSpot(run).X == 4);
                Assert.True(map[6][1].onmap);

                // The rest of the map as if walked, but for the 5x5 tiles around the weed.
                for (int x = 0; x < map.Length; x++)
                    for (int y = 0; y < map.Length; y++)
                        map[x][y].onmap = Math.Abs(x - 4) > 2 || Math.Abs(y - 5) > 2;
                // (50.5, 55) is tile (5,5), facing π toward the weed at (4,5). Every tile from x 2
                // to 6 and y 3 to 7 is still unmarked, so only picking the weed and walking onto
                // it can mark (4,5).
                Put(run, 50.5f, 55, MathHelper.Pi);
                Assert.False(map[5][5].onmap);
                run.Press(Button.X);
                Idle(run);
                Walk(run, () => TileSpot(run).X == 4);
                Assert.True(map[4][5].onmap);

                OpenPauseBook(run);
                // Opening the book with the whole map marked must set award bit 128 within 10
                // frames.
                Assert.True(run.Until(() => (run.Data.GetAwardFlag() & 128) != 0, 10));
            }
        }

        [Fact]
        public void DeathReturnsThePlayerToTheCheckpointWithFullHealth()
        {
            using (GameRunner run = new GameRunner())
            {
                // Each pass sets textfade to 30 s so the current text ends; at most 12 passes.
                run.StartLevel(1, prepare: MoveDirt);
                // A death counts only while no text is up: the level's name and WorldOne's
                // opening lines are fast-forwarded.
                for (int i = 0; i < 12 && Field<string>(run, "textmessage") != ""; i++)
                {
                    GameRunner.Set(run.Level, "textfade", TimeSpan.FromSeconds(30));
                    run.Frames(2);
                }
                // From tile (6,2) facing 1.5π, running past Z 31 enters tile (6,3), which becomes
                // savetile.
                Put(run, 65, 25, MathHelper.Pi * 1.5f);
                Walk(run, () => Spot(run).Z > 31);
                Assert.Equal(new Vector2(6, 3), Field<Vector2>(run, "savetile"));

                // With health at 1, the player is put in tile (6,3) facing π and runs west into
                // the thorns at (5,3) until health reaches 0.
                GameRunner.Set(run.Level, "health", 1);
                Put(run, 62, 35, MathHelper.Pi);
                run.Tilt(Axis.LeftY, -1f);
                Assert.True(run.Until(() => Field<int>(run, "health") == 0, 100));
                run.Tilt(Axis.LeftY, 0f);
                run.Frames(2);
                // Two frames later the level is in action 18.
                Assert.Equal(18, Field<int>(run, "action"));
                // Setting timeinlevel moves the level clock forward so the death steps run within
                // 30 frames: first the death count and its text, then, at 7.9 s, the respawn with
                // health 3 on the checkpoint tile.
                GameRunner.Set(run.Level, "timeinlevel", TimeSpan.FromSeconds(3.9));
                Assert.True(run.Until(() => run.Data.died == 1, 30));
                Assert.Equal("1 Deaths", Field<string>(run, "textmessage"));
                GameRunner.Set(run.Level, "timeinlevel", TimeSpan.FromSeconds(7.9));
                Assert.True(run.Until(() => Field<int>(run, "health") == 3, 30));
                Assert.Equal(new Vector2(6, 3), TileSpot(run));
            }
        }

        [Fact]
        public void TheTwentiethPageEarnsACompleteStoryWithItsToast()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                // Pages 2 to 20 are set beforehand, so finding page 1 completes the set.
                for (int i = 1; i < 20; i++)
                    run.Data.collectibles[i] = true;
                Walk(run, () => Spot(run).X > 33);
                run.Press(Button.X);
                // Award bit 32 is set at once and the awards toast takes index 32.
                Assert.Equal(32, run.Data.GetAwardFlag() & 32);
                Awards awards = GameRunner.Get<Awards>(run.Game, "awards");
                Assert.Equal(32, GameRunner.Get<int>(awards, "activeIndex"));
                run.Frames(3);
                // Three frames later the toast's timer has started and is still under five
                // seconds.
                Assert.InRange(GameRunner.Get<TimeSpan>(awards, "activetime"), TimeSpan.FromTicks(1), TimeSpan.FromSeconds(4.99));
            }
        }
    }
}
