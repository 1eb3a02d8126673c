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
    }
}
