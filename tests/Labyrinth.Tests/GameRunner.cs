using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Labyrinth.Tests
{
    /// <summary>Buttons and axes of SDL's game controller, as the virtual controller exposes them.</summary>
    public enum Button { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight }
    public enum Axis { LeftX, LeftY, RightX, RightY, LeftTrigger, RightTrigger }

    /// <summary>
    /// The real Game1 as Program starts it, with SDL's virtual game controller plugged in as pad
    /// one; frames advance one Game.RunOneFrame at a time.
    /// </summary>
    sealed class GameRunner : IDisposable
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(Sdl)] static extern int SDL_JoystickDetachVirtual(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        public readonly Game1 Game;
        public readonly string SaveDir;
        int padIndex = -1;
        IntPtr pad;

        // MonoGame's run loop, turned by hand in Frame(): its SDL event pump and the queue of work
        // other threads leave for the game's thread.
        static readonly Assembly MonoGame = typeof(Game).Assembly;
        static readonly MethodInfo PumpEvents = MonoGame.GetType("Microsoft.Xna.Framework.SdlGamePlatform")
            .GetMethod("SdlRunLoop", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly MethodInfo RunQueuedWork = MonoGame.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        readonly object platform;

        public GameRunner(bool trial = false)
        {
            Guide.SimulateTrialMode = trial;
            // Each game starts as a fresh process does: nobody signed in.
            Array.Clear(Get<SignedInGamer[]>(Gamer.SignedInGamers, "gamers"));
            SaveDir = Path.Combine(Path.GetTempPath(), "labyrinth-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LABYRINTH_SAVE_DIR", SaveDir);
            // MonoGame drops its OpenAL context when a game is disposed and expects one game per
            // process; bring it back for the next game of this test run.
            MonoGame.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController")
                .GetMethod("EnsureInitialized", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            Game = new Game1();
            platform = Get<object>(Game, "Platform");
            PlugIn();
            Game.RunOneFrame();
        }

        public void PlugIn()
        {
            padIndex = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            pad = SDL_JoystickOpen(padIndex);
            SDL_JoystickSetVirtualAxis(pad, (int)Axis.LeftTrigger, short.MinValue);
            SDL_JoystickSetVirtualAxis(pad, (int)Axis.RightTrigger, short.MinValue);
        }

        public void Unplug()
        {
            SDL_JoystickClose(pad);
            SDL_JoystickDetachVirtual(padIndex);
            pad = IntPtr.Zero;
        }

        public GameData Data { get { return Get<GameData>(Game, "gamedata"); } }
        public Menu Menu { get { return Get<Menu>(Game, "menu"); } }
        public MessageBox Box { get { return Get<MessageBox>(Game, "mbox"); } }
        public MessageBox.Warnings Warning { get { return Get<MessageBox.Warnings>(Box, "warning"); } }
        public int MenuMode { get { return Get<int>(Menu, "menumode"); } }

        /// <summary>Writes a save file in the game's second format, as a finished session leaves it.</summary>
        public void WriteSave(int level = 1, int beaten = 0, int difficulty = 0, bool allChallenges = false, int page = 0)
        {
            string dir = Path.Combine(SaveDir, "Labyrinth");
            Directory.CreateDirectory(dir);
            StringWriter save = new StringWriter();
            save.Write("A\n" + difficulty + "\n" + level + "\n" + beaten + "\n0\n" + (allChallenges ? 12 : 0) + "\n");
            for (int i = 1; i <= 20; i++)
                save.Write((i == page) + "\n");
            for (int i = 0; i < 12; i++)
                save.Write(allChallenges + "\n");
            save.Write("True\n-1\n1\n0\n1\n0\n0\n0\n0\n");
            File.WriteAllText(Path.Combine(dir, "lbysave"), save.ToString());
        }

        public Level Level { get { return Get<Level>(Game, "lvl"); } }

        /// <summary>Ends the splash on the next frame, as its own timer does after six seconds.</summary>
        public void SkipSplash()
        {
            Set(Get<SplashScreen>(Game, "splashscreen"), "time", TimeSpan.FromSeconds(6));
            Frames(2);
        }

        /// <summary>
        /// Signs in from the title screen, then enters a play mode the way the menu leaves it
        /// (mode, level and difficulty set, menu reset) and waits for Game1 to load the level. The
        /// story text of the loading screen is cut short. prepare, if given, sees the loaded level
        /// before its first frame.
        /// </summary>
        public void StartLevel(int level, int mode = 3, int difficulty = 0, Action<Level> prepare = null)
        {
            ToMainMenu();
            Data.currentlevel = Data.currentAdventure = level;
            Data.difficulty = difficulty;
            Data.mode = mode;
            Menu.Start();
            WaitForLevel();
            if (prepare != null)
                prepare(Level);
            Get<Loading>(Game, "loadscreen").done = true;
            Frames(2);
        }

        /// <summary>Puts the player on the level's exit tile and waits until Game1 has taken the
        /// finished level (currentlevel moves on).</summary>
        public void ReachExit()
        {
            int level = Data.currentlevel;
            Vector2 finish = Get<Vector2>(Level, "finish");
            Set(Level, "lastspot", new Vector3(finish.X * 10 + 5, 0, finish.Y * 10 + 5));
            if (!Until(() => Data.currentlevel != level, 600))
                throw new TimeoutException("exit");
        }

        /// <summary>Waits for Game1 to finish loading the level of the current play mode.</summary>
        public void WaitForLevel()
        {
            if (!Until(() => Data.loaded && Level != null, 6000))
                throw new TimeoutException("level load");
        }

        /// <summary>Past the splash, Start on the title screen (sign-in, storage, load), any
        /// message dismissed, and the main menu ready for input.</summary>
        public void ToMainMenu()
        {
            SkipSplash();
            Press(Button.Start);
            if (!Until(() => MenuMode == 1, 100))
                throw new TimeoutException("sign-in");
            if (Box.IsMessage())
                DismissMessage();
        }

        public void DismissMessage()
        {
            Until(() => Get<TimeSpan>(Box, "time").TotalSeconds >= 1, 120);
            Press(Button.A);
            if (!Until(() => !Box.IsMessage(), 120))
                throw new TimeoutException("message");
        }

        /// <summary>Moves along the main menu to an entry and opens it.</summary>
        public void ChooseMainItem(int item)
        {
            // The menu takes no choice for its first three seconds.
            Until(() => Get<TimeSpan>(Menu, "introtime").TotalSeconds > 3, 300);
            while (Get<int>(Menu, "choice") != item)
                Press(Button.DPadRight);
            Press(Button.A);
        }

        /// <summary>Reads a private field of the game's objects.</summary>
        public static T Get<T>(object owner, string field)
        {
            return (T)Find(owner.GetType(), field).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            Find(owner.GetType(), field).SetValue(owner, value);
        }

        static FieldInfo Find(Type type, string field)
        {
            for (; type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                    return info;
            }
            throw new MissingFieldException(field);
        }

        /// <summary>One turn of MonoGame's own run loop: SDL's events, a frame, then the work other
        /// threads (the level loader) queued for this one.</summary>
        public void Frame()
        {
            PumpEvents.Invoke(platform, null);
            Game.RunOneFrame();
            RunQueuedWork.Invoke(null, null);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        /// <summary>Runs frames until the condition holds; false if it never did.</summary>
        public bool Until(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Frame();
            }
            return condition();
        }

        public void Hold(Button button, bool down)
        {
            SDL_JoystickSetVirtualButton(pad, (int)button, (byte)(down ? 1 : 0));
        }

        public void Tilt(Axis axis, float value)
        {
            SDL_JoystickSetVirtualAxis(pad, (int)axis, (short)Math.Clamp(value * 32767f, -32768f, 32767f));
        }

        /// <summary>Presses and releases a button, a few frames each, as a player taps it.</summary>
        public void Press(Button button)
        {
            Frames(2);
            Hold(button, true);
            Frames(3);
            Hold(button, false);
            Frames(3);
        }

        public void Dispose()
        {
            // A level still loading on Game1's thread needs frames to finish before the game goes.
            System.Threading.Thread loading = Get<System.Threading.Thread>(Game, "loading");
            while (loading != null && loading.IsAlive)
                Frame();
            if (pad != IntPtr.Zero)
                Unplug();
            Game.Dispose();
            if (Directory.Exists(SaveDir))
                Directory.Delete(SaveDir, true);
        }
    }
}
