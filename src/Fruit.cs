using Microsoft.Xna.Framework;

namespace Labyrinth
{
    /// <summary>
    /// This struct keeps track of the world position of fruits
    /// that get scattered about the level for the player and
    /// various characters
    /// </summary>
    public struct Fruit
    {
        // world position
        public Vector3 position;
        // used for animation effects
        public Vector3 start;
        // is it alive (i.e. not collected yet)
        public bool alive;
        // direction to go towards
        public float angle;
        /// <summary>
        /// Constructor for a fruit object
        /// </summary>
        /// <param name="pos">
        /// Start position of the fruit
        /// </param>
        /// <param name="ang">
        /// Initial direction vibration angle
        /// </param>
        public Fruit(Vector3 pos, float ang)
        {
            // start keeps the spawn point for animation while position moves; both begin at pos.
            start = position = pos;
            angle = ang;
            // Collected fruit is marked dead, never removed, so array indexes stay stable for
            // checkpoints.
            alive = true;
        }
    }
}
