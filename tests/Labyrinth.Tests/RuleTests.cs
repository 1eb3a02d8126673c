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
                // Seeds past 5 are built at difficulty 1. Each once gave a maze of the start tile
                // alone: 21 started next to the border, 63 ended mode 8's first branch on the start
                // tile and 74 starts mode 8 at the centre.
                foreach (int seed in new[] { 1, 2, 3, 4, 5, 21, 63, 74 })
                {
                    LevelGenerator generator = new LevelGenerator(seed);
                    generator.BuildLevel(seed > 5 ? 1 : seed, mode);
                    System.Array map = (System.Array)mapField.GetValue(generator);
                    int size = map.Length;
                    FieldInfo wall = map.GetValue(0).GetType().GetElementType().GetField("wall");
                    FieldInfo depth = map.GetValue(0).GetType().GetElementType().GetField("depth");
                    System.Func<int, int, bool> open = (x, y) => x >= 0 && y >= 0 && x < size && y < size
                        && !(bool)wall.GetValue(((System.Array)map.GetValue(x)).GetValue(y));
                    System.Func<Point, int> deep = p => (int)depth.GetValue(((System.Array)map.GetValue(p.X)).GetValue(p.Y));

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

                    // Each open tile but the start was carved from an open neighbour one step
                    // shallower.
                    foreach (Point p in seen)
                    {
                        bool carved = p == from;
                        foreach (Point n in new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) })
                            carved |= open(n.X, n.Y) && deep(n) == deep(p) - 1;
                        Assert.True(carved, $"mode {mode} seed {seed} tile {p}");
                    }
                }
            }
        }

        [Fact]
        public void GeneratedPropsTakeHallsAndEachTreeGetsItsOwnBlossom()
        {
            BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            FieldInfo mapField = typeof(LevelGenerator).GetField("map", any), objectsField = typeof(LevelGenerator).GetField("objects", any);

            // With every open tile back in the free list, hall grabs return each hall once and
            // nothing else.
            LevelGenerator generator = new LevelGenerator(1);
            generator.BuildLevel(1, 7);
            System.Array map = (System.Array)mapField.GetValue(generator);
            FieldInfo wall = map.GetValue(0).GetType().GetElementType().GetField("wall");
            MethodInfo addFree = typeof(LevelGenerator).GetMethod("AddFreeTile", any), grabHall = typeof(LevelGenerator).GetMethod("GrabClearHall", any);
            HashSet<Vector2> halls = new HashSet<Vector2>();
            for (int x = 0; x < map.Length; x++)
                for (int y = 0; y < map.Length; y++)
                    if (!(bool)wall.GetValue(((System.Array)map.GetValue(x)).GetValue(y)))
                    {
                        addFree.Invoke(generator, new object[] { new Vector2(x, y) });
                        if (generator.isHall(x, y))
                            halls.Add(new Vector2(x, y));
                    }
            Assert.NotEmpty(halls);
            for (Vector2 v; (v = (Vector2)grabHall.Invoke(generator, null)) != Vector2.Zero; )
                Assert.True(halls.Remove(v), $"{v} is no hall or was taken twice");
            Assert.Empty(halls);

            // A tree (id 7) is a bud that only a blossom (id 8) linked to it opens. Seeds 22 and
            // 39 have two trees, and a blossom with no free wall-side tile near its tree; seed 56
            // has a tree with no wall-side tile at all at its depth or less, which once never
            // ended.
            foreach ((int seed, int difficulty, int mode) in new[] { (22, 3, 7), (39, 3, 8), (56, 2, 7) })
            {
                generator = new LevelGenerator(seed);
                Assert.True(System.Threading.Tasks.Task.Run(() => generator.BuildLevel(difficulty, mode)).Wait(10000), $"seed {seed}");
                if (seed == 56)
                    continue;
                System.Array objects = (System.Array)objectsField.GetValue(generator);
                FieldInfo id = objects.GetType().GetElementType().GetField("id"), child = objects.GetType().GetElementType().GetField("child");
                List<int> trees = new List<int>(), linked = new List<int>();
                for (int i = 0; i < objects.Length; i++)
                    if ((int)id.GetValue(objects.GetValue(i)) == 7)
                        trees.Add(i);
                    else if ((int)id.GetValue(objects.GetValue(i)) == 8)
                        linked.Add((int)child.GetValue(objects.GetValue(i)));
                Assert.Equal(2, trees.Count);
                Assert.Equal(trees, linked);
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

                data.InitXP(0, GameData.maxExplorationLevel - 1);
                Assert.True(data.addXP(GameData.maxExplorationLevel * 2));
                Assert.Equal(65536, data.GetAwardFlag() & 65536);
                Assert.False(data.addXP(50));
                Assert.Equal(GameData.maxExplorationLevel, data.GetExplorationLevel());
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
