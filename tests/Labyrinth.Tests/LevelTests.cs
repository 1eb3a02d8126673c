using System;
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
                run.StartLevel(1);
                Level level = run.Level;
                Vector3 start = GameRunner.Get<Vector3>(level, "lastspot");
                double camang = GameRunner.Get<double>(level, "camang");
                run.Tilt(Axis.LeftY, -1f);
                run.Frames(30);
                run.Tilt(Axis.LeftY, 0f);
                Vector3 moved = GameRunner.Get<Vector3>(level, "lastspot");
                Console.Error.WriteLine(start + " -> " + moved);
                Assert.True(Vector3.Distance(start, moved) > 1f);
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
            run.Hold(Button.Start, true);
            Assert.True(run.Until(() => Paused(run), 20));
            run.Hold(Button.Start, false);
            WaitForBook(run);
        }

        static void WaitForBook(GameRunner run)
        {
            Assert.True(run.Until(() => GameRunner.Get<Object>(run.Level, "menubook").animDone(), 300));
        }

        static void PauseItem(GameRunner run, int item)
        {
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
                Assert.Equal(1, PauseMode(run));
                PauseItem(run, 0);
                Assert.True(run.Until(() => !Paused(run), 300));

                Vector3 start = GameRunner.Get<Vector3>(run.Level, "lastspot");
                run.Tilt(Axis.LeftY, -1f);
                run.Frames(20);
                run.Tilt(Axis.LeftY, 0f);
                Assert.NotEqual(start, GameRunner.Get<Vector3>(run.Level, "lastspot"));
                OpenPauseBook(run);
                PauseItem(run, 1);
                Assert.True(run.Until(() => !Paused(run), 300));
                Assert.Equal(start, GameRunner.Get<Vector3>(run.Level, "lastspot"));

                OpenPauseBook(run);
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
                PauseItem(run, 2);
                PauseItem(run, 3);
                Assert.Equal((1, -1), (run.Data.cameraY, run.Data.cameraX));
                run.Press(Button.B);
                Assert.True(run.Until(() => !Paused(run), 300));

                double camang = GameRunner.Get<double>(run.Level, "camang");
                run.Tilt(Axis.RightX, 1f);
                run.Frames(10);
                run.Tilt(Axis.RightX, 0f);
                double turned = GameRunner.Get<double>(run.Level, "camang") - camang;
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
                foreach (Axis trigger in new[] { Axis.RightTrigger, Axis.RightTrigger, Axis.LeftTrigger, Axis.RightTrigger, Axis.RightTrigger })
                {
                    run.Tilt(trigger, 1f);
                    run.Frames(3);
                    run.Tilt(trigger, -1f);
                    WaitForBook(run);
                }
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
                run.Unplug();
                Assert.True(run.Until(() => Paused(run), 10));
                Assert.Equal("Please reconect controller", GameRunner.Get<string>(run.Level, "textmessage"));
                run.PlugIn();
                run.Frames(5);
                WaitForBook(run);
                run.Press(Button.B);
                Assert.True(run.Until(() => !Paused(run), 300));
            }
        }
    }
}
