using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Labyrinth
{
    /// <summary>
    /// Plain holder of spare values; every field starts at zero, false or identity so a fresh
    /// instance can be read before anything is stored in it.
    /// </summary>
    class Free
    {
        public int inta, intb;
        public float floata, floatb;
        public double doublea, doubleb, doublec;
        public bool boola, boolb;
        public Vector2 vector2a, vector2b;
        public Vector3 vector3a, vector3b, vector3c;
        public Vector4 vector4a;
        public Matrix matrixa, matrixb, matrixc;

        // Constants used by WorldFour. Gate (id 3) actions: idle, and open (passable at action 1).
        public const int GATE_NOTHING = 0, GATE_OPEN = 1;
        // WorldFour's scenery ids. ObjectLoader has a case only for STAIRS; the others have none
        // and load its grass clump fallback without collision.
        public const int STAIRS = 402, A_BUSH = 405, HAY = 406, ROCK_SMALL = 407, SEED = 408,
            A_WALLLAYER = 409, A_BUSH_THORN = 410, BERRY_BUSH = 411, BERRY_BUSH_SMALL = 412,
            PATCH_SMALL = 413, PATCH_MEDIUM = 414, PATCH_MILLET = 415, CARROT = 416;

        public Free()
        {
            inta = intb = 0;
            floata = floatb = 0f;
            doublea = doubleb = doublec = 0.0;
            boola = boolb = false;
            vector2a = vector2b = Vector2.Zero;
            vector3a = vector3b = vector3c = Vector3.Zero;
            vector4a = Vector4.Zero;
            // Matrices start at identity rather than zero so multiplying by an unset one leaves
            // the other operand unchanged.
            matrixa = matrixb = matrixc = Matrix.Identity;
        }
    }
}
