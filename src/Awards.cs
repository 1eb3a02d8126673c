using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Labyrinth
{
    /// <summary>
    /// Every award is one bit of an int: 1, 2, 4 up to 131072. awardFlag holds the earned bits; one
    /// award shows for five seconds while at most one more waits in queueIndex.
    /// </summary>
    public class Awards
    {
        // stores the award icon
        private Texture2D awardTex;
        // the flag for setting and getting awards
        private int awardFlag;
        // Used to set the blend state of the 2d rendering system
        private BlendState customBlendState;
        // Fonts used for drawing the text next to the awards icon
        private SpriteFont smallfont;
        private SpriteFont font;
        // time remaining for displaying the award on the screen
        private TimeSpan activetime;
        // these two flags are used for multiple awards on the screen
        private int activeIndex;
        /// <summary>
        /// Holds a single waiting award, so a second one queued while another waits replaces it.
        /// </summary>
        private int queueIndex;
        // not sure if this is really needed...
        public bool authenticate;
        /// <summary>
        /// Constructor of the awards class
        /// </summary>
        /// <param name="content">
        /// Content Manager used to load the award texture and fonts
        /// </param>
        /// <param name="cbs">
        /// Blend state for rendering 2d
        /// </param>
        public Awards(ContentManager content, BlendState cbs)
        {
            awardTex = content.Load<Texture2D>("2D/award");
            activetime = new TimeSpan();
            smallfont = content.Load<SpriteFont>("SmallFont");
            font = content.Load<SpriteFont>("GameFont");
            customBlendState = cbs;
            // set the flags to zero
            activeIndex = queueIndex = 0;
            // used if the checkcheats is checked in the menu
            authenticate = false;
        }

        /// <summary>
        /// Signals the procAward system to bypass the checkcheats
        /// because it was flagged in the menu.
        /// </summary>
        public void Authenticate()
        {
            // Until this runs, ProcAward records nothing and DrawActiveAward draws nothing.
            authenticate = true;
        }

        /// <summary>
        /// Sets the local award flag to the global one from the
        /// save data
        /// </summary>
        /// <param name="flag">
        /// Current flag to set
        /// </param>
        public void SetFlag(int flag)
        {
            // Replaces the whole mask rather than merging bits.
            awardFlag = flag;
        }

        /// <summary>
        /// Gets the global awards flag locally so that it can
        /// be saved outside the class.
        /// </summary>
        /// <returns>
        /// The flag
        /// </returns>
        public int getFlag()
        {
            return awardFlag;
        }

        /// <summary>
        /// Gets the award's text title given its local flag
        /// </summary>
        /// <param name="flag">
        /// Flag of the award you want the title of
        /// </param>
        /// <returns>
        /// The title of the award or FAIL: if its an unknown flag
        /// </returns>
        private string GetAwardTitle(int flag)
        {
            // Keys are single bits only; a mask of several bits falls to the default.
            switch (flag)
            {
                case 1: return "The First Small Step";
                case 2: return "The First Big Step";
                case 4: return "Challenge Accepted";
                case 8: return "An A-Mazing Mind";
                case 16: return "Extreme Persistance";
                case 32: return "A Complete Story";
                case 64: return "End Of The Road";
                case 128: return "Inquisitive Mind";
                case 256: return "Serious Appetite";
                case 512: return "You Suck At Games";
                case 1024: return "At Raven's Call";
                case 2048: return "Botanist";
                case 4096: return "Seeker";
                case 8192: return "Explorer";
                case 16384: return "Traveler";
                case 32768: return "Final Words";
                case 65536: return "Pathfinder";
                case 131072: return "Adventurer";
                default: return "FAIL: " + flag.ToString();
            }
        }

        /// <summary>
        /// Gets the award's description given its flag
        /// </summary>
        /// <param name="flag">
        /// Local award flag
        /// </param>
        /// <returns>
        /// Description or FAIL if its an unknown flag
        /// </returns>
        private string GetAwardText(int flag)
        {
            switch (flag)
            {
                case 1: return "Complete The First Level";
                case 2: return "First Game Completion";
                case 4: return "Complete Your First Challenge";
                case 8: return "Complete All Challenges";
                case 16: return "Beat the Game on Hard";
                case 32: return "Get all Collectibles";
                case 64: return "Complete All Story Achievements";
                case 128: return "Fully Explore a Single Level";
                case 256: return "Eat Fruit 30 times";
                case 512: return "You Suck At Games";
                case 1024: return "Kill 20 Enemies";
                case 2048: return "Grow 15 Plants";
                case 4096: return "Beat an Exploration Level";
                case 8192: return "Skill Up Your Exploration";
                case 16384: return "Beat 20 Exploration Levels";
                case 32768: return "Discover the book's last page";
                case 65536: return "Max out your Exploration Skill";
                case 131072: return "Complete Everything!";
                default: return "FAIL";
            }
        }

        /// <summary>
        /// Processes a new award that has been earned locally
        /// </summary>
        /// <param name="flag">
        /// Local award flag
        /// Adds it to the global award flag
        /// </param>
        public void ProcAward(int flag)
        {
            // if the flag isnt the global one and its authenticated...
            if ((flag & awardFlag) == 0 && authenticate)
            {
                // set the new flag
                awardFlag |= flag;

                // proc another to the display system if one is active
                // or set it to active
                if (activetime <= TimeSpan.Zero)
                {
                    // ProcAward reaches here only when authenticate is set and none of flag's bits
                    // are already earned, so repeats are ignored. The display time is five
                    // seconds.
                    activetime = new TimeSpan(0, 0, 5);
                    activeIndex = flag;
                }
                else
                    queueIndex = flag;

                // gives the player everything award if they pass the
                // rest of the game
                if ((awardFlag | 64) == 131071)
                {
                    // 131071 is 1 + 2 + ... + 65536, every award except this one, and equality
                    // means the last missing one was earned in this call. The complete story (64)
                    // is counted as earned, since it follows from the six main awards that this
                    // implies, and is added here too. This overwrites any award queued just above.
                    awardFlag |= 64 | 131072;
                    queueIndex = 131072;
                }
                // gives the complete story awards if they complete all
                // 6 of the main awards
                else if ((awardFlag & 127) == 63)
                {
                    // 63 is 1 + 2 + ... + 32, the six main awards, with 64 not yet earned; higher
                    // awards do not matter. This too replaces what was queued above.
                    awardFlag |= 64;
                    queueIndex = 64;
                }
            }
        }

        /// <summary>
        /// Displays a new award in a queuing system fashion
        /// </summary>
        /// <param name="gameTime">
        /// Game time object
        /// </param>
        /// <returns>
        /// false if no award is being shown
        /// true if awards are being shown
        /// </returns>
        public bool ActiveAward(GameTime gameTime)
        {
            // doesnt show awards if the time remaining
            // is over zero
            if (activetime > TimeSpan.Zero)
            {
                // The span can go below zero; every check compares with zero rather than waiting
                // for exactly zero. From DrawActiveAward this runs only while authenticate is set,
                // because of the short-circuit there.
                activetime -= gameTime.ElapsedGameTime;
                return true;
            }
            else
            {
                // nothing to show
                if (queueIndex == 0)
                    return false;
                // proc the next award timer and shift it
                else
                {
                    // Promotes the waiting award to the display slot and clears the queue, so each
                    // queued award gets its own five seconds.
                    activetime = new TimeSpan(0, 0, 5);
                    activeIndex = queueIndex;
                    queueIndex = 0;
                    return true;
                }
            }
        }

        /// <summary>
        /// Checks if the player has an award or not
        /// </summary>
        /// <param name="flag">
        /// Local award flag
        /// </param>
        /// <returns>
        /// True if it has it
        /// False if it doesnt
        /// </returns>
        public bool haveAward(int flag)
        {
            // True when any bit of flag is earned, so a multi-bit mask tests "any", not "all".
            if ((flag & awardFlag) == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Draws an individual award on the screen (lists won't work)
        /// </summary>
        /// <param name="sbatch">
        /// Sprite Batch to draw it with
        /// </param>
        /// <param name="flag">
        /// Local award flag 
        /// </param>
        /// <param name="x">
        /// X position to draw the award
        /// </param>
        /// <param name="y">
        /// Y position to draw the award
        /// </param>
        /// <param name="dobatch">
        /// True: Do a begin and and end on the spritebatch
        /// False: Dont begin or end since another 2D still needs drawc
        /// </param>
        /// <param name="overrd">
        /// Draws the award even when no award is currently active
        /// </param>
        public void DrawAward(SpriteBatch sbatch, int flag, int x, int y, bool dobatch, bool overrd)
        {
            // only displays an award if active or overridden
            if (activetime > TimeSpan.Zero || overrd)
            {
                // With dobatch false the caller must already be between Begin and End on sbatch.
                if (dobatch)
                    sbatch.Begin(SpriteSortMode.Deferred, customBlendState);

                // Fades in over the first two of five seconds: 4 s left gives alpha 0.5, 3 s or
                // less gives 1. Overridden draws with no active award stay at 1.
                float alpha = 1.0f;
                // clock fade effect for drawing the awards
                if (activetime > TimeSpan.FromSeconds(3.0))
                    alpha = (float)(5.0 - activetime.TotalSeconds) / 2.0f;

                // draw the rectangle grayed out if the
                // player doesnt have it yet
                Color bgcol;
                Color fgcol;
                // Earned awards draw untinted; unearned ones use the darker tints below.
                if (haveAward(flag))
                {
                    bgcol = new Color(1.0f, 1.0f, 1.0f, alpha);
                    fgcol = new Color(1.0f, 1.0f, 1.0f, alpha);
                }
                else
                {
                    bgcol = new Color(0.7f, 0.6f, 0.4f, alpha);
                    fgcol = new Color(0.7f, 0.7f, 0.7f, alpha);
                }

                // draw the background texture
                sbatch.Draw(awardTex, new Vector2(x, y),
                    null, bgcol, 0.0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0.0f);

                // draw the text using the color to make it faded if necessary
                sbatch.DrawString(font, GetAwardTitle(flag), new Vector2(x + 32, y + 8), fgcol);
                sbatch.DrawString(smallfont, GetAwardText(flag), new Vector2(x + 28, y + 40), fgcol);

                if (dobatch)
                    sbatch.End();
            }
        }

        /// <summary>
        /// Draws and am award that just happened on the screen
        /// </summary>
        /// <param name="sbatch">
        /// Sprite batch to draw the 2D stuff with
        /// </param>
        /// <param name="dobatch">
        /// True: Sprite Batch begin and end are on here
        /// False: Draw() does begin and end since drawing
        ///        other 2d objects after this function
        /// </param>
        /// <param name="gametime">
        /// Gametime object to get the TimeSpan since last update
        /// </param>
        public void DrawActiveAward(SpriteBatch sbatch, bool dobatch, GameTime gametime)
        {
            // only draw if the award is actually active
            if (authenticate && (ActiveAward(gametime) == true))
                DrawAward(sbatch, activeIndex, 200, 600, dobatch, true);
        }
    }
}
