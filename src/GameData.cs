/*
 * Holds one player's saved progress and settings: position in the level order, difficulty, run
 * counters, camera inversion, 20 collectible and 12 challenge flags, and an exploration level fed
 * by XP. Most state is public fields that callers read and write directly. XP and exploration
 * level are private and change only through addXP and InitXP. Award calls are passed on to an
 * Awards controller, which must first be attached with SetAwards(Awards).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;

namespace Labyrinth
{
    public class GameData
    {
        /// <summary>
        /// SetAwards(Awards) must be called before addXP can raise the level to 2 or to
        /// maxExplorationLevel, or before GetAwardFlag or SetAwards(int) is used.
        /// </summary>
        private Awards awards;	//controller for awards



        //Level Order
        public int currentlevel;
        public int currentAdventure;
        public int difficulty;

        public int beaten;
        public int died;
        public int beatchallanges;
        public int kills;
        public bool vibration;
        public bool loaded;
        public PlayerIndex activePlayerIndex;

        public int cameraY;
        public int cameraX;
        public int mode;

        public int tag;
        public bool complete;

        public Gamer gamer;

        public bool[] collectibles = new bool[20];
        public bool[] challenges = new bool[12];
        public int seed;
        /// <summary>
        /// Returns true only when all 12 challenge flags are set; the first false flag ends the
        /// scan.
        /// </summary>
        public bool challengesComplete()
        {
            for (int q = 0; q < challenges.Length; q++)
            {
                if (!challenges[q]) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Same all-set test, over the 20 collectible flags.
        /// </summary>
        public bool collectiblesComplete()
        {
            for (int q = 0; q < collectibles.Length; q++)
            {
                if (!collectibles[q]) { return false; }
            }
            return true;
        }
        public GameData()
        {

            // getCameraX and getCameraY treat 1 as Normal and any other value as Invert, so a new
            // profile starts with normal X and inverted Y.
            cameraX = 1;
            cameraY = -1;
            vibration = true;
            difficulty = 0;

            currentlevel = currentAdventure = 0;

            beaten = 0;
            // The bound 20 matches the collectibles array size. New bool arrays already hold
            // false, so these loops restate the defaults.
            for (int q=0 ; q < 20 ; q++)
                collectibles[q] = false;
            for (int q = 0; q < challenges.Length; q++)
                challenges[q] = false;
            died = 0;
            gamer = null;
            this.loaded = false;
            this.activePlayerIndex = PlayerIndex.One;

            // A fresh profile starts at level 1 with 0 XP, so the first level-up needs 3 XP (1 * 2
            // + 1).
            this.exploreLevel = 1;
            this.xp = 0;
            this.exploredLevels = 0;
            this.seed = 0;
            this.grownPlants = 0;
        }
        public string getCameraY()
        {
            if (cameraY == 1)
            {
                return "Normal";
            }
            return "Invert";
        }
        public string getCameraX()
        {
            if (cameraX == 1)
            {
                return "Normal";
            }
            return "Invert";
        }

        /// <summary>
        /// xp holds only the progress toward the next level, because addXP subtracts the threshold
        /// on each level-up.
        /// </summary>
        private int xp;
        private int exploreLevel;
        public int exploredLevels;
        public int grownPlants;
        /// <summary>
        /// fruitEaten is not set in the constructor and starts at the int default of 0.
        /// </summary>
        public int fruitEaten;
        public const int maxExplorationLevel = 10;

        public int GetExplorationLevel()
        {
            return exploreLevel;
        }

        /// <summary>
        /// Reaching the next level takes exploreLevel * 2 + 1 XP. Level 3 needs 7, and with 9 XP it
        /// moves to level 4 with 2 carried over. At most one level is gained per call. At
        /// maxExplorationLevel, XP keeps accumulating but the method returns false.
        /// </summary>
        public bool addXP(int axp)
        {
            xp += axp;
            // XP is added before the cap check, so at the cap the total still grows and GetMaxXP
            // reports it.
            if (exploreLevel >= maxExplorationLevel) return false;
            int nextlevel = exploreLevel * 2 + 1;
            if (xp >= nextlevel)
            {
                exploreLevel++;
                xp -= nextlevel;
                if (exploreLevel == 2)
                    awards.ProcAward(8192);
                else if (exploreLevel == maxExplorationLevel)
                    awards.ProcAward(65536);
                return true;
            }
            return false;
        }
        public int GetXP()
        {
            return xp;
        }
        /// <summary>
        /// Below the cap this is the threshold addXP uses, for example 5 at level 2. At the cap it
        /// returns xp itself, so xp set against this maximum reads as full.
        /// </summary>
        public int GetMaxXP()
        {
            if (exploreLevel == maxExplorationLevel)
                return xp;
            return exploreLevel * 2 + 1;
        }
        /// <summary>
        /// Both values are taken as given, with no range check against maxExplorationLevel.
        /// </summary>
        public void InitXP(int axp, int alevel)
        {
            xp = axp;
            exploreLevel = alevel;
        }
        public void SetAwards(Awards wards)
        {
            awards = wards;
        }
        /// <summary>
        /// Passes the flag value on to the attached controller's SetFlag.
        /// </summary>
        public void SetAwards(int flag)
        {
            awards.SetFlag(flag);
        }
        public int GetAwardFlag()
        {
            return awards.getFlag();
        }
    }
}
