using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>Rules the jobs rest on: maze generation, exploration XP and the save formats.</summary>
    public class RuleTests
    {
        [Fact]
        public void GeneratedMazeLeadsFromStartToEndWithBothCarvers()
        {
            FieldInfo mapField = typeof(LevelGenerator).GetField("map", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (int mode in new[] { 7, 8 })
            {
                for (int seed = 1; seed <= 5; seed++)
                {
                    LevelGenerator generator = new LevelGenerator(seed);
                    generator.BuildLevel(seed, mode);
                    System.Array map = (System.Array)mapField.GetValue(generator);
                    int size = map.Length;
                    FieldInfo wall = map.GetValue(0).GetType().GetElementType().GetField("wall");
                    System.Func<int, int, bool> open = (x, y) => x >= 0 && y >= 0 && x < size && y < size
                        && !(bool)wall.GetValue(((System.Array)map.GetValue(x)).GetValue(y));

                    Vector3 start = Vector3.Zero;
                    generator.getStart(ref start);
                    Vector2 end = generator.getEnd();
                    Point from = new Point((int)start.X / 10, (int)start.Z / 10);
                    Assert.True(open(from.X, from.Y) && open((int)end.X, (int)end.Y));

                    HashSet<Point> seen = new HashSet<Point> { from };
                    Queue<Point> queue = new Queue<Point>(seen);
                    while (queue.Count > 0)
                    {
                        Point p = queue.Dequeue();
                        foreach (Point n in new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) })
                            if (open(n.X, n.Y) && seen.Add(n))
                                queue.Enqueue(n);
                    }
                    Assert.Contains(new Point((int)end.X, (int)end.Y), seen);
                }
            }
        }

        [Fact]
        public void ExplorationXpRaisesOneLevelACallUpToTheTop()
        {
            using (GameRunner run = new GameRunner())
            {
                Awards awards = GameRunner.Get<Awards>(run.Game, "awards");
                awards.Authenticate();
                GameData data = new GameData();
                data.SetAwards(awards);

                Assert.False(data.addXP(2));
                Assert.True(data.addXP(2));
                Assert.Equal((2, 1), (data.GetExplorationLevel(), data.GetXP()));
                Assert.Equal(8192, data.GetAwardFlag() & 8192);

                Assert.True(data.addXP(100));
                Assert.Equal((3, 96), (data.GetExplorationLevel(), data.GetXP()));

                data.InitXP(0, GameData.maxDifficulty - 1);
                Assert.True(data.addXP(GameData.maxDifficulty * 2));
                Assert.Equal(65536, data.GetAwardFlag() & 65536);
                Assert.False(data.addXP(50));
                Assert.Equal(GameData.maxDifficulty, data.GetExplorationLevel());
                Assert.Equal(data.GetXP(), data.GetMaxXP());
            }
        }

        [Fact]
        public void StoryAwardFollowsTheSixMainOnesAndTheLastAwardFollowsAllTheRest()
        {
            Awards awards = (Awards)RuntimeHelpers.GetUninitializedObject(typeof(Awards));
            awards.Authenticate();
            // An exploration award came before the sixth main one.
            awards.SetFlag(1 | 2 | 4 | 8 | 16 | 8192);
            awards.ProcAward(32);
            Assert.Equal(1 | 2 | 4 | 8 | 16 | 32 | 64 | 8192, awards.getFlag());
            // Every other award came before the sixth main one.
            awards.SetFlag(131071 & ~(32 | 64));
            awards.ProcAward(32);
            Assert.Equal(131071 | 131072, awards.getFlag());
        }

        [Fact]
        public void RiverVolumeFallsWithTheStraightDistanceToTheWater()
        {
            SoundManager sound = (SoundManager)RuntimeHelpers.GetUninitializedObject(typeof(SoundManager));
            // The listener sits 5 above the player, who stands at the origin.
            GameRunner.Set(sound, "charposition", new Vector3(0, 5, 0));
            // Water 3 below and 4 along is 5 away: a quarter past a radius of 4.
            Vector3 water = new Vector3(0, -3, 4);
            sound.registerWater(ref water, 4);
            Assert.Equal(0.75f, GameRunner.Get<float>(sound, "waterVolume"), 3);
        }

        [Fact]
        public void FirstFormatSaveLoadsWithAwardsWorkedOutAndTheUpgradeNote()
        {
            using (GameRunner run = new GameRunner())
            {
                string dir = Path.Combine(run.SaveDir, "Labyrinth");
                Directory.CreateDirectory(dir);
                // Version 1: no "A" marker and nothing after cameraX. Beaten once, 12 challenges,
                // pages 19 and 20 found, 10 deaths.
                List<string> lines = new List<string> { "1", "5", "1", "10", "12" };
                for (int i = 1; i <= 20; i++)
                    lines.Add((i >= 19).ToString());
                for (int i = 0; i < 12; i++)
                    lines.Add("True");
                lines.AddRange(new[] { "True", "-1", "1" });
                File.WriteAllText(Path.Combine(dir, "lbysave"), string.Join("\n", lines) + "\n");

                run.SkipSplash();
                run.Press(Button.Start);
                Assert.True(run.Until(() => run.MenuMode == 1, 100));

                Assert.Equal(MessageBox.Warnings.Upgrade1, run.Warning);
                Assert.Equal((1, 5, 1, 10), (run.Data.difficulty, run.Data.currentlevel, run.Data.beaten, run.Data.died));
                Assert.Equal((0, 1), (run.Data.GetXP(), run.Data.GetExplorationLevel()));
                Assert.Equal(1 | 2 | 4 | 8 | 16 | 512, run.Data.GetAwardFlag());
            }
        }
    }
}
