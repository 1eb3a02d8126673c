using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace Labyrinth.Tests
{
    /// <summary>Each story level's own puzzle as a player works it (job J8), and the rules the
    /// worlds rest on.</summary>
    public class WorldTests
    {
        static T Get<T>(object owner, string field) { return GameRunner.Get<T>(owner, field); }
        static World Piece(GameRunner run) { return Get<World>(run.Level, "worldpiece"); }
        static T Piece<T>(GameRunner run, string field) { return Get<T>(Piece(run), field); }
        static Vector3 Spot(GameRunner run) { return Get<Vector3>(run.Level, "lastspot"); }

        /// <summary>Puts the player at a spot, facing a way (0 is +X, pi/2 is -Z), once the last
        /// move has played out.</summary>
        static void Put(GameRunner run, float x, float y, float z, float face)
        {
            Assert.True(run.Until(() => Get<int>(run.Level, "action") == 0, 120));
            GameRunner.Set(run.Level, "lastspot", new Vector3(x, y, z));
            GameRunner.Set(run.Level, "face", face);
            run.Frames(2);
        }

        /// <summary>Walks with the left stick, turned by the camera's angle, toward a point until
        /// the condition holds.</summary>
        static bool Steer(GameRunner run, Func<Vector2> toward, Func<bool> done, int maxFrames, float stick)
        {
            bool reached = run.Until(() =>
            {
                if (done())
                    return true;
                Vector3 p = Spot(run);
                Vector2 t = toward();
                double a = Math.Atan2(p.Z - t.Y, t.X - p.X) - Get<double>(run.Level, "camang") + Math.PI / 2;
                run.Tilt(Axis.LeftX, stick * (float)Math.Cos(a));
                run.Tilt(Axis.LeftY, -stick * (float)Math.Sin(a));
                return false;
            }, maxFrames);
            run.Tilt(Axis.LeftX, 0);
            run.Tilt(Axis.LeftY, 0);
            run.Frames(3);
            return reached;
        }

        static bool WalkTo(GameRunner run, float x, float z, int maxFrames = 200)
        {
            return Steer(run, () => new Vector2(x, z), () => Math.Abs(Spot(run).X - x) < .4f && Math.Abs(Spot(run).Z - z) < .4f, maxFrames, .7f);
        }

        [Fact]
        public void Level1StoneOpensItsGateAndClosesTheOthers()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(1);
                Object[] gates = Piece<Object[]>(run, "gates");
                // Out of the maze, onto the third stone, then the first.
                Put(run, 165, 0, -76, 0);
                Assert.True(WalkTo(run, 165, -70));
                Assert.Equal(1, gates[2].action);
                Put(run, 135, 0, -81, 0);
                Assert.True(WalkTo(run, 135, -75));
                Assert.Equal((1, 0, 2), (gates[0].action, gates[1].action, gates[2].action));
            }
        }

        [Fact]
        public void Level2PlateMovesThePillarAndTheSwungBridgeDropsTheLog()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(2);
                Object pillar = Piece<Object>(run, "pillar"), log = Piece<Object>(run, "log");
                Put(run, 205, -20, -125.5f, 0);
                Assert.True(WalkTo(run, 215, -125.5f));
                Assert.True(run.Until(() => pillar.action == 1, 300));
                Assert.True(Piece<Object>(run, "plate").position.Y <= -21.5f);

                // Side to side across the rope bridge: each run out to the rail and back counts a
                // swing, then the bridge tips far enough the other way.
                Put(run, 180, 0, -95, 0);
                for (int i = 0; i < 4; i++)
                {
                    WalkTo(run, 185 + i, -97, 40);
                    WalkTo(run, 185 + i, -95, 60);
                }
                Assert.Equal(0, log.action);
                WalkTo(run, 190, -93.6f, 60);
                Assert.Equal(1, log.action);
            }
        }

        [Fact]
        public void Level3LanternOpensTheWindowAndABlossomItsGate()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(3);
                Put(run, 95, 0, -145, (float)Math.PI);
                run.Press(Button.A);
                Assert.Equal(1, Piece<Object>(run, "window").action);

                Object[] tiles = Get<Object[]>(run.Level, "tileobjects");
                Object blossom = Array.Find(tiles, o => o.id == 8), gate = tiles[blossom.child];
                Assert.NotEqual(Vector2.Zero, gate.checkCollisionCircle(15, 35, .5f, 15, 25));
                Put(run, 45, 0, 13.5f, (float)Math.PI / 2);
                run.Press(Button.A);
                Assert.Equal((1, 1), (blossom.action, gate.action));
                Assert.Equal(Vector2.Zero, gate.checkCollisionCircle(15, 35, .5f, 15, 25));
            }
        }

        [Fact]
        public void Level3OnHardTheHigherLanternStillOpensTheWindow()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(3, difficulty: 1);
                Assert.Equal(10, Piece<Object>(run, "lantern").position.Y);
                Put(run, 95, 0, -145, (float)Math.PI);
                run.Press(Button.A);
                Assert.Equal(1, Piece<Object>(run, "window").action);
            }
        }

        [Fact]
        public void Level4PlateOpensTheGateAndDroppedFruitBringsTheInfantToTheAdult()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(4, difficulty: 1);
                // Dirt piles fall at random and plant any fruit that comes near; keep them away.
                foreach (Object o in Get<Object[]>(run.Level, "objects"))
                    if (o.id == 30)
                        o.position = new Vector3(-100, 0, -100);
                Object gate = Piece<Object>(run, "easygate");
                // Standing on the easy plate sinks it until its gate opens; on hard the hard plate,
                // walked about on, does the same for its own gate.
                Put(run, 172, 0, -54, 0);
                Assert.True(run.Until(() => gate.action == Free.GATE_OPEN, 300));
                Assert.True(Piece<Object>(run, "easyplate").position.Y <= -1);
                Put(run, 172, 0, -76, 0);
                Assert.True(Steer(run, () => new Vector2(172, -76), () => Piece<Object>(run, "hardgate").action == Free.GATE_OPEN, 350, .7f));

                // A fruit from the start room, dropped in the infant's sight in the room below.
                Put(run, 45, 0, 14.5f, 0);
                run.Press(Button.X);
                Assert.Equal(1, Get<int>(run.Level, "numfruit"));
                AI[] ai = Get<AI[]>(run.Level, "ai");
                AI infant = ai[0], adult = ai[1];
                Put(run, 80, 0, 75, (float)Math.PI);
                run.Press(Button.B);
                Assert.True(Array.Exists(Get<Fruit[]>(run.Level, "fruit"), f => f.alive));
                Assert.True(run.Until(() => !Array.Exists(Get<Fruit[]>(run.Level, "fruit"), f => f.alive), 300));
                Assert.True(infant.position.X > 65);
                Assert.True(run.Until(() => adult.chasing, 60));
                Assert.True(run.Until(() => Vector3.Distance(adult.position, infant.position) < 8, 300));
            }
        }

        [Fact]
        public void Level9FallenSwordStabsTheBeastAndThePowersFinishIt()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(9);
                AI[] ai = Get<AI[]>(run.Level, "ai");
                Object sword = Piece<Object>(run, "sword");
                Assert.Equal(2, sword.child);
                // The story has reached "Pick up the fallen's sword".
                GameRunner.Set(Piece(run), "hintstage", 4);
                Put(run, 70, 0, 35, 0);
                GameRunner.Set(run.Level, "textmessage", "");
                Assert.True(run.Until(() => Get<string>(run.Level, "textmessage") == "Press (X) to pick up the sword.", 30));
                run.Press(Button.X);
                Assert.Equal(-2, sword.child);

                // The scripted beast comes by; the player stands just behind it.
                GameRunner.Set(Piece(run), "hintstage", 5);
                ai[0].position = new Vector3(43, 0, 25);
                GameRunner.Set(run.Level, "textmessage", "");
                Put(run, 40, 0, 25, 0);
                run.Press(Button.A);
                Assert.Equal((14, 0), (ai[0].action, sword.child));
                Assert.Equal(11, Piece<int>(run, "aitrack"));
                // Away before the beast comes to, up the path to where it gets angry.
                GameRunner.Set(run.Level, "lastspot", new Vector3(205, 0, 5));
                SkipTextsUntil(run, "Run past! Quickly!");

                // The finale: cornered at the end of the path, the powers come to the player.
                SkipTextsUntil(run, "Now it's angry...");
                Put(run, 255, 0, 35, (float)Math.PI * 1.5f);
                GameRunner.Set(run.Level, "textmessage", "");
                Assert.True(run.Until(() => Piece<int>(run, "cuttrack") == 1, 30));
                // The beast is brought up the path in front of the player, as the script moves it.
                ai[0].position = new Vector3(255, 0, 50);
                ai[0].face = (float)Math.PI / 2;
                SkipTextsUntil(run, "Press Left Trigger.");
                run.Tilt(Axis.LeftTrigger, 1);
                run.Frames(3);
                run.Tilt(Axis.LeftTrigger, -1);
                SkipTextsUntil(run, "Press Right Trigger.");
                // The pit opens on the tile ahead, under the beast.
                run.Tilt(Axis.RightTrigger, 1);
                run.Frames(3);
                run.Tilt(Axis.RightTrigger, -1);
                Assert.True(run.Until(() => ai[0].isDying(), 60));
                SkipTextsUntil(run, "Time to wake up.");
                Assert.True(run.Until(() => Get<bool>(run.Level, "victory"), 300));
            }
        }

        [Fact]
        public void Level9OnHardARestartKeepsTheFenceAndTheBeastGoesOnToItsCorner()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(9, difficulty: 1);
                // All three switches at their third slot take the fence away; a restart puts it
                // back, and the switches where the level began leave it standing.
                Object fence = Piece<Object>(run, "fence");
                Assert.True(fence.alive);
                for (int i = 0; i < 3; i++)
                    Piece(run).GetType().GetMethod("changeSwitch", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Piece(run), new object[] { i, 2 });
                Assert.False(fence.alive);
                run.Level.ReloadContent();
                Assert.True(fence.alive);

                // Once past the path's end the beast is sent back to its corner once, then comes
                // on by itself until it reaches the path's bend.
                AI beast = Get<AI[]>(run.Level, "ai")[0];
                GameRunner.Set(Piece(run), "aitrack", 22);
                run.Frames(2);
                Assert.Equal((23, new Vector3(255, 0, 255)), (Piece<int>(run, "aitrack"), beast.position));
                beast.position = new Vector3(245, 0, 85);
                run.Frames(2);
                Assert.Equal(24, Piece<int>(run, "aitrack"));
            }
        }

        [Fact]
        public void WorldTurnsTowardsATargetTheShorterWay()
        {
            World world = (World)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(World));
            // From a facing, a step of 0.015 toward a target at a heading: left when it lies
            // less than pi ahead, right when more, and left again across the wrap at 2pi.
            foreach (var (face, heading, turned) in new[] { (0.5f, 1.5f, 0.515f), (0.5f, 4.5f, 0.485f), (5f, 0.5f, 5.015f) })
            {
                Vector3 target = new Vector3((float)Math.Cos(heading), 0, -(float)Math.Sin(heading));
                Assert.Equal(turned, world.turnTowards(target, Vector3.Zero, face), 4);
            }
        }

        /// <summary>Lets each story line go as soon as it is shown, until the given one.</summary>
        static void SkipTextsUntil(GameRunner run, string text)
        {
            Assert.True(run.Until(() =>
            {
                string shown = Get<string>(run.Level, "textmessage");
                if (shown == text)
                    return true;
                if (shown.Length > 1)
                    GameRunner.Set(run.Level, "textmessage", "");
                return false;
            }, 300));
        }

        static Object Tile(GameRunner run, string identifier)
        {
            return Array.Find(Get<Object[]>(run.Level, "tileobjects"), o => o.identifier == identifier);
        }

        static bool Playing(Object o, string clip)
        {
            return o.animationPlayer.CurrentClip == o.skinningData.AnimationClips[clip];
        }

        [Fact]
        public void Level5WaterReleasesTheWheelAndALeverLowersAndRaisesItsPlatform()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(5);
                // turn1 sends the water left, down wl1 and wl2 to the wheel.
                Put(run, 23, 0, 15, 0);
                run.Press(Button.A);
                Assert.Equal((0, 0, 1), (Tile(run, "wl1").action, Tile(run, "wl2").action, Tile(run, "wr1").action));
                Put(run, 93, 0, 15, 0);
                run.Press(Button.A);
                Assert.Equal(Object.RISE, Tile(run, "worldgate").action);
                Object wheel = Piece<Object>(run, "mazewheel");
                Assert.True(run.Until(() => wheel.action == Object.RISE, 120));

                Object lever = Piece<Object[]>(run, "objects")[0], platform = Piece<Object[]>(run, "platforms")[1];
                Assert.Equal(Object.RISE, platform.action);
                Put(run, 48, 0, -23, (float)Math.PI / 2);
                run.Press(Button.A);
                Assert.Equal((Object.RISE, Object.FALL), (lever.action, platform.action));
                Assert.True(Playing(platform, "2"));
                Put(run, 48, 0, -23, (float)Math.PI / 2);
                run.Press(Button.A);
                Assert.Equal((Object.FALL, Object.RISE), (lever.action, platform.action));
                Assert.True(Playing(platform, "1"));

                // A restart routes the water as the level began, whatever turn1 was left at: right
                // at turn1, left at turn2, on to the flowers of the second pedestal.
                run.Level.ReloadContent();
                Assert.Equal((1, 0, 0, 0, 1), (Tile(run, "wl1").action, Tile(run, "wr1").action, Tile(run, "wrl1").action, Tile(run, "wrlr4").action, Tile(run, "wrr1").action));
                Assert.True(Piece<Object[][]>(run, "mapflowers")[1][0].alive);
            }
        }

        [Fact]
        public void Level6BrokenUrnAndDrownedTreeOpenTheirGates()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(6);
                Put(run, 73, 0, 45, 0);
                run.Press(Button.A);
                // urn1 breaks, and gate1 opens.
                Assert.Equal(1, Piece<Object[]>(run, "specialObjects")[2].action);
                Assert.True(run.Until(() => Tile(run, "gate1").action == 1, 30));

                // turn1 lets the water in, down the right branch; turn7 takes it on to wrr8, under
                // the second dead tree.
                Put(run, 23, 0, 15, 0);
                run.Press(Button.A);
                Assert.Equal((0, 1), (Tile(run, "wrr1").action, Tile(run, "wrr8").action));
                Put(run, 83, 0, 15, 0);
                run.Press(Button.A);
                Assert.Equal(0, Tile(run, "wrr8").action);
                Assert.True(run.Until(() => Tile(run, "gate4").action == 1, 400));
                Assert.Equal(-30, Piece<Object[]>(run, "specialObjects")[1].position.Y);

                // On the spiral stair, a player just above the first turn's landing (7) who steps
                // back onto the top of that turn stays on its last steps, between 6 and 7.
                GameRunner.Set(Piece(run), "stairalpha", 1f);
                Assert.InRange(Piece(run).heightmap(29.15f, 7.2f, -81.19f), 6, 7);
            }
        }

        [Fact]
        public void Level7PushedStatueLowersTheWaterAndMovesTheBoulder()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(7);
                // The right half of the walled room's front, beside its doorway, and the round pillar
                // past it both stop the player.
                CollisionObject[] blocks = Piece<CollisionObject[]>(run, "blocks");
                Assert.NotEqual(Vector2.Zero, blocks[22].checkCollisionCircle(118.5f, -119, .5f, 118.5f, -121));
                Assert.NotEqual(Vector2.Zero, blocks[23].checkCollisionCircle(130, -92.8f, .5f, 130, -90));
                Object statue = Piece<Object[]>(run, "statue")[1], boulder = Piece<Object>(run, "boulder");
                float boulderX = boulder.position.X;
                Assert.Equal(0, Piece<float>(run, "waterheight"));
                // Statue 1 stands on the water tile; walking into it from the north slides it
                // south onto the stone tile.
                Put(run, 115, 20, -139, (float)Math.PI * 1.5f);
                Assert.True(Steer(run, () => new Vector2(statue.position.X, statue.position.Z), () => statue.position.Z > -127, 300, 1));
                Assert.True(run.Until(() => Piece<float>(run, "waterheight") < -1, 60));
                Assert.Equal(boulderX + 40, boulder.position.X);

                // Docked at the upper dock (floating at the water's height), the boat is not
                // nudged off by a player walking into it.
                Object boat = Piece<Object>(run, "boat");
                boat.shift(new Vector3(82 - boat.position.X, 0, -64 - boat.position.Z));
                run.Frames(2);
                Assert.NotEqual(Vector2.Zero, Piece(run).mapCollision(82, 0, -63.3f, .5f, 82, -62.5f));
                Assert.Equal(-64, boat.position.Z);
            }
        }

        [Fact]
        public void Level8StatueSummonsAnEnemyWhoseDeathBreaksIt()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(8);
                Object statue = Piece<Object[]>(run, "statues")[0];
                // The story has reached "Find the statues in the architecture".
                GameRunner.Set(Piece(run), "hintstage", 2);
                Put(run, 110, 5, -61, (float)Math.PI / 2);
                GameRunner.Set(run.Level, "textmessage", "");
                run.Press(Button.A);
                Assert.Equal(1, statue.action);
                AI[] ai = Get<AI[]>(run.Level, "ai");
                Assert.Equal(2, ai.Length);
                AI summoned = ai[1];
                Assert.True(summoned.alive);
                Assert.Equal((2, "0"), (summoned.aid, summoned.identifier));
                Assert.Contains(Piece<Object[]>(run, "arches"), a => !a.alive && a.tile.X == (int)summoned.position.X / 10 && a.tile.Y == (int)summoned.position.Z / 10);
                Assert.True(run.Until(() => Get<string>(run.Level, "textmessage") == "Go hunt. Kill who you summoned.", 30));

                // Once the summoned enemy dies, its statue breaks and the checkpoint revives.
                summoned.health = 0;
                summoned.startAction(4, false);
                Assert.True(run.Until(() => statue.action == 2, 200));
                Assert.True(Piece<Object>(run, "checkpoint").alive);
            }
        }

        [Fact]
        public void Level10OnHardThePowersStrikeTheSoldiers()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(10, difficulty: 1);
                Put(run, 80, 5, -10, (float)Math.PI / 2);
                GameRunner.Set(run.Level, "textmessage", "");
                Assert.True(run.Until(() => Get<string>(run.Level, "textmessage") == "Use all your powers. Press the shoulder buttons.", 30));
                AI[] ai = Get<AI[]>(run.Level, "ai");
                int first = Piece<int>(run, "aioffset");
                Assert.Equal(13, ai.Length - first);

                // LB catches the nearest soldier a tile away, whichever soldier was checked last;
                // RB punches the soldier in reach, LB blasts the next, LT's ravens bring down the
                // one ahead and RT's pit swallows the one beside the player.
                Put(run, 30.5f, 5, -16, (float)Math.PI);
                run.Press(Button.LeftShoulder);
                Assert.Equal(16, ai[first + 6].action);
                Put(run, 100, 5, -5, 0);
                run.Press(Button.RightShoulder);
                Assert.Equal(15, ai[first + 12].action);
                Put(run, 100, 5, -30, (float)Math.PI / 2);
                run.Press(Button.LeftShoulder);
                Assert.Equal(17, ai[first + 10].action);

                Put(run, 57, 5, -28, (float)Math.PI / 2);
                run.Tilt(Axis.LeftTrigger, 1);
                run.Frames(3);
                run.Tilt(Axis.LeftTrigger, -1);
                Assert.True(run.Until(() => !ai[first + 11].alive, 120));
                // LT once only the volley's last raven has flown off sends the volley again from
                // that raven on, up to the array's end.
                Object[] tiles = Get<Object[]>(run.Level, "tileobjects");
                RelaunchAfterTheLastRaven(run, tiles, tiles.Length - 1);

                Put(run, 63, 5, -64, (float)Math.PI / 2);
                run.Tilt(Axis.RightTrigger, 1);
                run.Frames(3);
                run.Tilt(Axis.RightTrigger, -1);
                Assert.True(run.Until(() => ai[first + 9].health == 0, 60));

                // A second pit, opened while the first is still open, goes after the ravens; LT
                // then sends the volley again up to that pit, which stays where it opened.
                Put(run, 63, 5, -64, (float)Math.PI / 2);
                run.Tilt(Axis.RightTrigger, 1);
                run.Frames(3);
                run.Tilt(Axis.RightTrigger, -1);
                tiles = Get<Object[]>(run.Level, "tileobjects");
                Object pit = tiles[tiles.Length - 1];
                Vector3 pitSpot = pit.position;
                Assert.Equal(15, pit.id);
                RelaunchAfterTheLastRaven(run, tiles, tiles.Length - 2);
                Assert.Equal(pitSpot, pit.position);
            }
        }

        /// <summary>Presses LT with the ravens before the given one flying and that one flown off.</summary>
        static void RelaunchAfterTheLastRaven(GameRunner run, Object[] tiles, int last)
        {
            Put(run, 57, 5, -28, (float)Math.PI / 2);
            Assert.Equal(16, tiles[last].id);
            for (int i = last - 3; i < last; i++)
            {
                tiles[i].alive = true;
                tiles[i].position = Spot(run);
            }
            tiles[last].alive = false;
            run.Tilt(Axis.LeftTrigger, 1);
            run.Frames(3);
            run.Tilt(Axis.LeftTrigger, -1);
            Assert.True(tiles[last].alive);
            // The volley is called back, so it strikes no soldier the test goes on to.
            for (int i = last - 3; i <= last; i++)
                tiles[i].alive = false;
        }

        [Fact]
        public void Level10CutsceneStartsAgainWhenTheLevelIsRestarted()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(10);
                Assert.True(run.Until(() => Piece<int>(run, "cuttrack") >= 2, 30));
                run.Level.ReloadContent();
                Assert.True(run.Until(() => Piece<int>(run, "cuttrack") >= 2, 30));
                Assert.True(Get<bool>(run.Level, "cutscene"));
            }
        }

        [Fact]
        public void WorldThreeCheckpointIsRestoredAfterADeath()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(3);
                Object window = Piece<Object>(run, "window"), door = Piece<Object>(run, "pushdoor");
                // The window is opened, then the checkpoint taken, then the door pushed.
                Put(run, 95, 0, -145, (float)Math.PI);
                run.Press(Button.A);
                Put(run, 35, 0, 25, 0);
                Assert.True(WalkTo(run, 45, 25));
                Assert.Equal(new Vector2(4, 2), Get<Vector2>(run.Level, "savetile"));

                Put(run, 155, 0, -127, (float)Math.PI / 2);
                run.Press(Button.A);
                Assert.Equal((1, 1), (window.action, door.action));
                GameRunner.Set(run.Level, "health", 0);
                run.Frames(2);
                // The eight seconds before the respawn are cut short.
                GameRunner.Set(run.Level, "timeinlevel", TimeSpan.FromSeconds(7.9));
                Assert.True(run.Until(() => Get<int>(run.Level, "health") == 3, 60));
                // Back on the checkpoint with the window still open and the door shut again.
                Assert.Equal(new Vector2(4, 2), Get<Vector2>(run.Level, "tilespot"));
                Assert.Equal((1, 0), (window.action, door.action));
            }
        }

        /// <summary>Reads a square floor map of the given size through LevelLoader as Level
        /// does: tiles by (x, y), one AI record (mode 0) per creature tile listed.</summary>
        static (AI[] ai, Object[] objects) Load(GameRunner run, int size, Dictionary<(int x, int y), int> tiles, params (int x, int y)[] creatures)
        {
            List<string> lines = new List<string> { "test", size.ToString() };
            for (int x = 0; x < size; x++)
                for (int y = 0; y < size; y++)
                    lines.Add((tiles.TryGetValue((x, y), out int id) ? id : 0).ToString());
            lines.AddRange(new[] { "thornchain", "X", creatures.Length.ToString() });
            foreach ((int x, int y) c in creatures)
                lines.AddRange(new[] { c.x.ToString(), c.y.ToString(), "0", "0" });
            lines.AddRange(new[] { "objects", "0", "fruit", "0" });
            string file = Path.Combine(AppContext.BaseDirectory, "Content", "Levels", "worldtests.lby");
            File.WriteAllLines(file, lines);
            try
            {
                ContentManager content = run.Game.Content;
                SoundManager sound = Get<SoundManager>(run.Game, "soundmanager");
                Free free = new Free();
                LevelLoader loader = new LevelLoader();
                loader.openLevel(0, "Content\\Levels\\worldtests.lby", content, ref free, ref sound);
                loader.initStuff(new ObjectLoader(content, ref sound), content);
                Tile[][] map = null;
                AI[] ai = null;
                Object[] objects = null;
                loader.getMap(ref map);
                loader.getAI(ref ai);
                loader.getArtObjects(ref objects);
                loader.closeLevel();
                return (ai, objects);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LevelLoaderTurnsCreatureAndRavenTilesIntoTheirObjects()
        {
            using (GameRunner run = new GameRunner())
            {
                // Infant, adult and soldier by their own kind numbers, a soldier facing +Z (58) and
                // a shadow facing -Z (52); the raven in the first rows puts the exit past the far
                // Z edge.
                var tiles = new Dictionary<(int, int), int> { { (3, 1), 1 }, { (5, 1), 2 }, { (7, 1), 58 }, { (9, 1), 52 }, { (1, 2), 29 } };
                var (ai, objects) = Load(run, 12, tiles, (1, 1), (3, 1), (5, 1), (7, 1), (9, 1));
                Assert.Equal(new[] { 0, 1, 2, 2, 3 }, Array.ConvertAll(ai, a => a.aid));
                Assert.Equal(new[] { 0, 0, 0, 1.5f * (float)Math.PI, .5f * (float)Math.PI }, Array.ConvertAll(ai, a => a.face));
                Assert.Equal(3, objects.Length);
                Assert.Equal(((int)ObjectType.AI_STARTER, 2), (objects[0].id, objects[0].child));
                Assert.Equal(((int)ObjectType.AI_STARTER, 3), (objects[1].id, objects[1].child));
                Assert.Equal((int)ObjectType.ENDING, objects[2].id);
                Assert.Equal(new Vector3(15, 0, 130), objects[2].position);

                // Further down the map the exit goes past the nearer X edge; with no raven (none at
                // -1, -1) it stands alone.
                foreach (var (raven, exit, id) in new[] { ((1, 11), new Vector3(-10, 0, 115), ObjectType.ENDING),
                    ((11, 11), new Vector3(130, 0, 115), ObjectType.ENDING), ((-1, -1), new Vector3(-5, 0, 130), ObjectType.ENDING_STANDALONE) })
                {
                    objects = Load(run, 12, new Dictionary<(int, int), int> { { raven, 29 } }).objects;
                    Assert.Equal(((int)id, exit), (objects[objects.Length - 1].id, objects[objects.Length - 1].position));
                }
            }
        }

        [Fact]
        public void WallsAndObjectsPushTheMoverBackTheWayItCame()
        {
            // The camera's point test: the T-shaped hedge walls 30-33 are as solid as the others.
            Microsoft.Xna.Framework.Graphics.Model none = null;
            for (int id = 30; id <= 33; id++)
                Assert.Equal(new Vector2(0, -1), new Tile(id, ref none).collisionC(.5f, .5f, .5f, -.5f));
            // A waterway's channel stops a walker crossing it; its banks stay open.
            Tile across = new Tile(34, ref none), along = new Tile(35, ref none);
            Assert.Equal(new Vector2(0, -1), across.collisionVCircle(5, 2.2f, .5f, 5, 1));
            Assert.Equal(Vector2.Zero, across.collisionVCircle(5, 1.5f, .5f, 5, 1));
            Assert.Equal(new Vector2(-1, 0), along.collisionVCircle(2.2f, 5, .5f, 1, 5));

            // A post hit from its +Z side pushes back toward +Z, with or without a radius.
            CollisionObject post = new CollisionObject();
            post.makeCylinder(0, 0, 2);
            Assert.True(post.checkCollision(0, 1.5f, 0, 3).Y > 0);
            Assert.True(post.checkCollisionCircle(0, 1.5f, .5f, 0, 3).Y > 0);

            // A broken bridge unit that has fallen (action 1) no longer blocks, in either test.
            Object unit = new Object(Vector3.Zero, 0, 206);
            unit.createCollisionRect(-1, -1, 2, 2);
            unit.action = 1;
            Assert.Equal(Vector2.Zero, unit.checkCollision(0, 0, 0, 3));
            Assert.Equal(Vector2.Zero, unit.checkCollisionCircle(0, 0, .5f, 0, 3));
        }

        [Fact]
        public void CreaturesTurnTheShortWayAndSlideAlongWalls()
        {
            // Turning toward a target: the shorter way round, and the facing stays in 0..2pi.
            AI creature = new AI(0, 0, new Vector2(2, 3));
            foreach (var (face, bearing, turned) in new[] { (.5f, 5f, .485f), (.005f, 6f, 6.2731853f), (6.275f, .1f, .0068147f) })
            {
                creature.face = face;
                creature.turnTowards(creature.position + new Vector3((float)Math.Cos(bearing), 0, -(float)Math.Sin(bearing)) * 10);
                Assert.Equal(turned, creature.face, 4);
            }

            // A glancing wall hit turns it away from the wall, also where facing and wall lie
            // either side of 0.
            creature.co = new CollisionObject();
            creature.action = 2;
            foreach (var (face, wall, away) in new[] { (6f, .2f, -1), (.3f, 6f, 1) })
            {
                creature.face = face;
                creature.move(creature.position + new Vector3(.1f, 0, 0), new Vector2(-(float)Math.Cos(wall), (float)Math.Sin(wall)), 10);
                Assert.Equal(away, Math.Sign(creature.face - face));
            }
        }

        [Fact]
        public void ObjectLoaderPutsTheShapesWhereTheObjectStands()
        {
            using (GameRunner run = new GameRunner())
            {
                SoundManager sound = Get<SoundManager>(run.Game, "soundmanager");
                ObjectLoader loader = new ObjectLoader(run.Game.Content, ref sound);
                // The tower's round footprint (radius 10) stands on its X and Z, whatever its height.
                Object tower = new Object(new Vector3(40, 5, 75), 0, (int)ObjectType.ENDING);
                loader.loadObject(false, ref tower);
                Assert.NotEqual(Vector2.Zero, tower.checkCollisionCircle(50, 75, .5f, 52, 75));

                // A long wall along Z has the pieces of one along X turned a quarter: open in the
                // same places, and closed up to its ends and no further.
                Object along = new Object(new Vector3(50, 0, 50), 0, 404), across = new Object(new Vector3(50, 0, 50), 0, 404);
                loader.loadObject(true, ref along);
                loader.loadObject(true, ref across, true);
                for (float d = -17; d <= 17; d += .5f)
                    Assert.True((along.checkCollisionCircle(50, 50 + d, .5f, 53, 50 + d) != Vector2.Zero) ==
                        (across.checkCollisionCircle(50 + d, 50, .5f, 50 + d, 53) != Vector2.Zero), "offset " + d);
            }
        }

        [Fact]
        public void CreaturesBlockThePlayersWay()
        {
            using (GameRunner run = new GameRunner())
            {
                run.StartLevel(4);
                AI adult = Get<AI[]>(run.Level, "ai")[1];
                Put(run, adult.position.X + 8, 0, adult.position.Z, (float)Math.PI);
                float nearest = float.MaxValue;
                Steer(run, () => new Vector2(adult.position.X, adult.position.Z), () =>
                {
                    nearest = Math.Min(nearest, Vector3.Distance(Spot(run), adult.position));
                    return false;
                }, 60, 1f);
                Assert.True(nearest > 1f, "walked into the creature: " + nearest);
            }
        }
    }
}
