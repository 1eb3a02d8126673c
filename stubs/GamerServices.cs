// Stand-in for Microsoft.Xna.Framework.GamerServices, which MonoGame does not have.
// Sign-in: one local profile, signed in by Guide.ShowSignIn. Billing: the game is unpaid
// (trial) and no purchase completes. Keyboard dialog: the console. Only the members the game
// calls are here.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("Labyrinth.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>A plain component; nothing needs pumping here.</summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class GamerPrivileges
    {
        /// <summary>The local profile is offline, so it has no purchase rights.</summary>
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class Gamer
    {
        static readonly SignedInGamerCollection signedIn = new SignedInGamerCollection();
        public static SignedInGamerCollection SignedInGamers { get { return signedIn; } }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerPrivileges privileges = new GamerPrivileges();
        public GamerPrivileges Privileges { get { return privileges; } }
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];
        public SignedInGamer this[PlayerIndex index] { get { return gamers[(int)index]; } }
        internal void SignIn(SignedInGamer gamer)
        {
            for (int i = 0; i < gamers.Length; i++)
                gamers[i] = gamer;
        }
    }

    public static class Guide
    {
        static bool trial = true;
        static volatile bool visible;

        /// <summary>The game is unpaid: always a trial, unless a test says otherwise.</summary>
        public static bool IsTrialMode { get { return trial; } }
        /// <summary>For tests only: the test assembly switches the trial off or on.</summary>
        internal static bool SimulateTrialMode { set { trial = value; } }

        public static bool IsVisible { get { return visible; } }

        /// <summary>Signs the one local profile in, on whichever pad the player holds.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
                Gamer.SignedInGamers.SignIn(new SignedInGamer());
        }

        /// <summary>The store opens nowhere and completes no purchase.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: no purchase can be made here.");
        }

        /// <summary>Shows the dialog on the console and reads one line from standard input.</summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            StandInResult result = new StandInResult(state, defaultText);
            visible = true;
            Console.WriteLine(title + ": " + description + " [" + defaultText + "]");
            Thread reader = new Thread(() =>
            {
                string line = null;
                try { line = Console.In.ReadLine(); }
                catch (Exception) { }
                result.Complete(string.IsNullOrEmpty(line) ? defaultText : line);
                visible = false;
                if (callback != null)
                    callback(result);
            });
            reader.IsBackground = true;
            reader.Start();
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return (string)((StandInResult)result).Value;
        }
    }
}
