using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Audio;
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
    public sealed class GameRunner : IDisposable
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

        public GameRunner(bool trial = false, bool controller = true)
        {
            Guide.SimulateTrialMode = trial;
            SaveDir = Path.Combine(Path.GetTempPath(), "labyrinth-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("LABYRINTH_SAVE_DIR", SaveDir);
            // MonoGame drops its OpenAL context when a game is disposed and expects one game per
            // process; bring it back for the next game of this test run.
            typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController")
                .GetMethod("EnsureInitialized", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            Game = new Game1();
            if (controller)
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

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it never did.</summary>
        public bool Until(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Game.RunOneFrame();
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
            Hold(button, true);
            Frames(3);
            Hold(button, false);
            Frames(3);
        }

        public void Dispose()
        {
            if (pad != IntPtr.Zero)
                Unplug();
            Game.Dispose();
            if (Directory.Exists(SaveDir))
                Directory.Delete(SaveDir, true);
        }
    }
}
