/*
 * A single maze cell. Its numeric id decides whether it is a wall, which quarter-turn rotation its
 * model gets, and how collision and ramp height are answered inside it. Callers pass positions in
 * the tile's own coordinates: 0 to 1 for the point tests and 0 to 10 for the circle tests. The
 * collision methods turn that position into a push-out direction, either through sideCollision,
 * which picks an axis-aligned side of a rectangle, or through tileCollision, which uses the
 * aroundWalls bitmask to settle corners. Both helpers write into the shared vec field before
 * returning it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Labyrinth
{
    class Tile
    {
        /// <summary>
        /// Tile code that selects the wall flag, rotation, collision shape and ramp height. After
        /// clearID, only 0 to 14, 25 to 28 and 30 to 35 survive.
        /// </summary>
        public int id;
        public bool wall;
        public Model model;
        public float rotation;
        public bool active;
        public Matrix worldMatrix;
        public Matrix rotationMatrix;
        public Vector3 offset;

        public bool onmap;
        /// <summary>
        /// Bitmask read by tileCollision, which tests bits 1, 2, 4 and 8 to decide how solid-tile
        /// corners push out. The constructor starts it at 0, so every corner falls back to its
        /// diagonal push until the bits are set.
        /// </summary>
        public int aroundWalls;

        /// <summary>
        /// Starts every tile as a wall with no rotation, then lets the switch on idd override those
        /// defaults. The passed model reference is stored as it is.
        /// </summary>
        public Tile(int idd, ref Model tilemodel)
        {
            aroundWalls = 0;
            onmap = false;

            active = true;
            rotation = 0;
            id = idd;
            wall = true;
            model = tilemodel;

            // Rotations are quarter turns: PI/2 is 90 degrees, PI is 180 and 3*PI/2 is 270. Cases
            // that only set a rotation keep the wall = true default, so ids 2, 4, 5, 7, 8, 9, 10,
            // 30, 32 and 33 stay walls.
            switch (id)
            {
                case 2:
                    rotation = (float)Math.PI / 2;
                    break;
                case 3:
                    wall = true;
                    break;
                case 4:
                    rotation = 3 * ((float)Math.PI / 2);
                    break;
                case 5:
                    rotation = (float)Math.PI;
                    break;
                case 6:
                    wall = true;
                    break;
                case 7:
                    rotation = 3 * ((float)Math.PI / 2);
                    break;
                case 8:
                    rotation = (float)Math.PI;
                    break;
                case 9:
                    rotation = (float)Math.PI / 2;
                    break;
                case 10:
                    rotation = (float)Math.PI / 2;
                    break;
                case 11:
                    wall = true;
                    break;
                case 12:
                    wall = false;
                    break;
                case 13:
                    wall = false;
                    rotation = (float)Math.PI / 2;
                    break;
                case 14:
                    wall = true;
                    break;

                case 25:
                    wall = false;
                    rotation = (float)Math.PI / 2;
                    break;
                case 26:
                    wall = false;
                    break;
                case 27:
                    wall = false;
                    rotation = (float)Math.PI / 2;
                    break;
                case 28:
                    wall = false;
                    break;

                case 30:
                    rotation = (float)Math.PI / 2;
                    break;
                case 31:
                    wall = true;
                    break;
                case 32:
                    rotation = 3 * ((float)Math.PI / 2);
                    break;
                case 33:
                    rotation = (float)Math.PI;
                    break;

                case 34:
                    wall = false;
                    rotation = (float)Math.PI / 2;
                    break;
                case 35:
                    wall = false;
                    break;

                // Every id without a case, including 1 and 15 to 24, becomes a non-wall with no
                // rotation.
                default:
                    wall = false;
                    break;
            }
        }

        /// <summary>
        /// Resets ids 15 to 24, 29 and anything above 35 to 0. The collision and height methods
        /// then treat the tile as plain floor.
        /// </summary>
        public void clearID()
        {
            if (id >= 15 && id <= 24 || id > 35 || id==29 || id>=50)
            {
                id=0;
            }
        }
        /// <summary>
        /// Multiplies a row vector (x, y, z, 1) by the matrix, in XNA's layout with the translation
        /// in M41 to M43, then divides by the homogeneous w. With the identity matrix w is 1 and
        /// the vector comes back unchanged.
        /// </summary>
        public Vector3 MultiplyMatrixVector(ref Vector3 invec, ref Matrix mat)
        {
            Vector3 result=new Vector3();
            float w = invec.X * mat.M14 +
                      invec.Y * mat.M24 +
                      invec.Z * mat.M34 + 
                      mat.M44;
            
            result.X = (invec.X * mat.M11 + 
                        invec.Y * mat.M21 + 
                        invec.Z * mat.M31 + 
                        mat.M41)/w;
            result.Y = (invec.X * mat.M12 + 
                        invec.Y * mat.M22 +
                        invec.Z * mat.M32 +
                        mat.M42) / w;
            result.Z = (invec.X * mat.M13 + 
                        invec.Y * mat.M23 +
                        invec.Z * mat.M33 +
                        mat.M43) / w;
            return result;
        }

        /// <summary>
        /// Point test on a unit tile. Ids 1 to 14 and 30 to 33 are solid blocks and get the side of
        /// the 0..1 square nearest (ox, oz). Floor ids and every other id give Vector2.Zero,
        /// meaning no push.
        /// </summary>
        public Vector2 collisionC(float fx, float fz, float ox, float oz)
        {
            //floor
            if ((id > 24 && id < 30) || id > 33 || id==0)
                return Vector2.Zero;
            
            if ((id > 0 && id < 15) || (id>=30 && id<=33) )
            {
                return sideCollision(new RectangleF(0.0f, 0.0f, 1.0f, 1.0f), ox, oz);
            }
            return Vector2.Zero;

        }
        /// <summary>
        /// Point test on a unit tile. Solid ids push out as a whole block, while ids 25 to 28, 34
        /// and 35 collide only inside partial strips. For example, id 25 with fx 0.1 and fz 0.5
        /// falls in the left post (0, 0.25, 0.2, 0.5).
        /// </summary>
        public Vector2 collisionV(float fx, float fz, float ox, float oz)
        {
            if ((id > 0 && id < 15)|| (id >= 30 && id <= 33))
            {
                return sideCollision(new RectangleF(0.0f, 0.0f, 1.0f, 1.0f), ox, oz);
            }

            //floor
            if ((id > 28 && id < 34) || id > 35 || id==0)
                return Vector2.Zero;

            // Ids 25 and 27 have posts on the left and right edges, spanning z 0.25 to 0.75. Ids
            // 26 and 28 below have the same posts turned onto the near and far edges.
            if (id == 25 || id == 27)
            {
                if (fz > 0.25 && fz < 0.75)
                {
                    if (fx < 0.2)
                    {
                        return sideCollision(new RectangleF(0.0f, 0.25f, 0.2f, 0.5f),ox, oz);
                    }
                    else if (fx > 0.8)
                    {
                        return sideCollision(new RectangleF(0.8f, 0.25f, 0.2f, 0.5f), ox, oz);
                    }
                    else
                        return Vector2.Zero;
                }
                else
                    return Vector2.Zero;
            }

            if (id == 26 || id == 28)
            {
                if (fx > 0.25 && fx < 0.75)
                {
                    if (fz < 0.2)
                    {
                        return sideCollision(new RectangleF(0.25f, 0.0f, 0.5f, 0.2f), ox, oz);
                    }
                    else if (fz > 0.8)
                    {
                        return sideCollision(new RectangleF(0.25f, 0.8f, 0.5f, 0.2f), ox, oz);
                    }
                    else
                        return Vector2.Zero;
                }
                else
                    return Vector2.Zero;
            }

            // Id 34 is a full-width band across the middle in z, and id 35 is the same band
            // running along z.
            if (id == 34)
            {
                if (fz > 0.25 && fz < 0.75)
                {
                    return sideCollision(new RectangleF(0.0f, 0.25f, 1.0f, 0.5f), ox, oz);
                }
                else 
                    return Vector2.Zero;
            }

            if (id == 35)
            {
                if (fx > 0.25 && fx < 0.75)
                {
                    return sideCollision(new RectangleF(0.25f, 0.0f, 0.5f, 1.0f), ox, oz);
                }
                else
                    return Vector2.Zero;
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Circle version of collisionV on a 10-unit tile with radius rad. Solid tiles go to
        /// tileCollision so corners respect neighbouring walls. The partial shapes are the
        /// unit-tile strips scaled by 10 and are tested with the radius-aware sideCollision.
        /// </summary>
        public Vector2 collisionVCircle(float fx, float fz, float rad,float ox, float oz)
        {
            // Returns early when the circle does not reach the 10 by 10 tile square at all.
            if (!CollisionObject.RectCircleCollide(0.0f, 0.0f, 10.0f, 10.0f, fx, fz, rad))
                return Vector2.Zero;

            if ((id > 0 && id < 15) || (id >= 30 && id <= 33))
            {
                return tileCollision(ox, oz, rad);
            }

            //floor
            if ((id > 28 && id < 34) || id > 35 || id == 0)
                return Vector2.Zero;

            // Only one post can answer: the left post is checked first, so the right one is tested
            // only if the left one misses.
            if (id == 25 || id == 27)
            {
                if (CollisionObject.RectCircleCollide(0.0f, 2.5f, 2.0f, 5.0f, fx, fz, rad))
                {
                    return sideCollision(new RectangleF(0.0f, 2.5f,2.0f, 5.0f), ox, oz, rad);
                }

                if (CollisionObject.RectCircleCollide(8.0f, 2.5f, 2.0f, 5.0f, fx, fz, rad))
                {
                    return sideCollision(new RectangleF(8.0f, 2.5f,2.0f, 5.0f), ox, oz, rad);
                }
                else
                    return Vector2.Zero;
            }

            if (id == 26 || id == 28)
            {
                if (CollisionObject.RectCircleCollide(2.5f, 0.0f, 5.0f, 2.0f, fx, fz, rad))
                {
                    return sideCollision(new RectangleF(2.5f,0.0f,5.0f,2.0f), ox, oz, rad);
                }

                if (CollisionObject.RectCircleCollide(2.5f, 8.0f, 5.0f, 2.0f, fx, fz, rad))
                {
                    return sideCollision(new RectangleF(2.5f, 8.0f, 5.0f, 2.0f), ox, oz, rad);
                }
                else
                    return Vector2.Zero;
            }

            if (id == 34)
            {
                if (CollisionObject.RectCircleCollide(0.0f, 2.5f, 10.0f, 5.0f, fx, fz, rad))
                {
                    return sideCollision(new RectangleF(0.0f, 2.5f, 10.0f, 5.0f), ox, oz, rad);
                }
                else
                    return Vector2.Zero;
            }

            if (id == 35)
            {
                if (CollisionObject.RectCircleCollide(2.5f, 0.0f, 5.0f, 10.0f, fx, fz, rad))
                {
                    return sideCollision(new RectangleF(2.5f, 0.0f, 5.0f, 10.0f), ox, oz, rad);
                }
                else
                    return Vector2.Zero;
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Circle test that only blocks solid ids, treating them as the whole 10 by 10 square.
        /// Every other id returns Vector2.Zero.
        /// </summary>
        public Vector2 collisionCCircle(float fx, float fz, float rad, float ox, float oz)
        {
            if (!CollisionObject.RectCircleCollide(0.0f, 0.0f, 10.0f, 10.0f, fx, fz, rad))
                return Vector2.Zero;

            if ((id > 0 && id < 15) || (id >= 30 && id <= 33))
            {
                // Uses the overload without a radius, so no corner test runs and the result is
                // always one of the four axis directions.
                return sideCollision(new RectangleF(0.0f, 0.0f, 10.0f, 10.0f), ox, oz);
            }

            //floor
            if (id > 28 || id == 0)
                return Vector2.Zero;

            return Vector2.Zero;
        }

        /// <summary>
        /// Returns the smaller of two floats, or b when they are equal.
        /// </summary>
        private float lesser(float a, float b)
        {
            if (a < b)
                return a;
            return b;
        }

        private float larger(float a, float b)
        {
            if (a > b)
                return a;
            return b;
        }

        private float abs(float a)
        {
            if (a < 0)
                return a * -1;
            return a;
        }

        private double abs(double a)
        {
            if (a < 0)
                return a * -1;
            return a;
        }

        /// <summary>
        /// Normalizes in place but leaves a zero-length vector as (0, 0) instead of dividing by
        /// zero. For example, (3, 4) becomes (0.6, 0.8).
        /// </summary>
        public static void NormalizeSafe(ref Vector2 vec)
        {
            float len = vec.Length();
            if (len == 0)
            {
                vec.X = vec.Y = 0;
                return;
            }

            vec.X = vec.X / len;
            vec.Y = vec.Y / len;
        }

        /// <summary>
        /// Minimal float rectangle whose x and y are its minimum corner. It exists only to describe
        /// collision shapes for sideCollision.
        /// </summary>
        private class RectangleF
        {
            public float x, y, width, height;

            public RectangleF()
            {
                x = y = 0;
                width = height = 1.0f;
            }

            public RectangleF(float xx, float yy, float ww, float hh)
            {
                x = xx;
                y = yy;
                width = ww;
                height = hh;
            }
        }
        /// <summary>
        /// Scratch vector written by sideCollision and tileCollision. Vector2 is a struct, so each
        /// return hands the caller a copy.
        /// </summary>
        Vector2 vec = new Vector2();

        /// <summary>
        /// A radius of 0 skips the corner checks and goes straight to the four-way side choice.
        /// </summary>
        private Vector2 sideCollision(RectangleF rect, float ox, float oz)
        {
            return sideCollision(rect, ox, oz, 0);
        }

        /// <summary>
        /// Returns the outward axis direction for the side of rect that faces (ox, oz). When rad is
        /// nonzero, it first returns a diagonal push away from any 10-unit tile corner lying within
        /// rad.
        /// </summary>
        private Vector2 sideCollision(RectangleF rect, float ox, float oz, float rad)
        {
            // Corners are tested in the order (0,0), (10,0), (10,10), (0,10), at fixed tile
            // positions whatever rect is, by changing one component of vec at a time. The first
            // corner within rad wins.
            if (rad != 0)
            {
                vec.X = ox; vec.Y = oz;
                if (vec.X * vec.X + vec.Y * vec.Y < rad * rad)
                {
                    Tile.NormalizeSafe(ref vec);
                    return vec;
                }

                vec.X = ox - 10.0f;
                if (vec.X * vec.X + vec.Y * vec.Y < rad * rad)
                {
                    Tile.NormalizeSafe(ref vec);
                    return vec;
                }

                vec.Y = oz - 10.0f;
                if (vec.X * vec.X + vec.Y * vec.Y < rad * rad)
                {
                    Tile.NormalizeSafe(ref vec);
                    return vec;
                }

                vec.X = ox;
                if (vec.X * vec.X + vec.Y * vec.Y < rad * rad)
                {
                    Tile.NormalizeSafe(ref vec);
                    return vec;
                }
            }

            // The z difference is taken from the centre minus oz, so z is flipped before the angle
            // is measured. The angle is then shifted into 0 to 2*PI so it can be compared with the
            // corner angles.
            double angle = Math.Atan2(rect.y + rect.height / 2 - oz, ox - (rect.x + rect.width / 2));
            if (angle < 0)
                angle += Math.PI * 2.0;

            // The four angles point from the centre to the rectangle's corners, all shifted into 0
            // to 2*PI. For a square they are PI/4, 3*PI/4, 5*PI/4 and 7*PI/4.
            float angle1 = (float)Math.Atan2(rect.height / 2, rect.width / 2);
            if (angle1 < 0)
                angle1 += (float)Math.PI * 2.0f;

            float angle2 = (float)Math.Atan2(rect.height / 2, -rect.width / 2);
            if (angle2 < 0)
                angle2 += (float)Math.PI * 2.0f;

            float angle3 = (float)Math.Atan2(-rect.height / 2, -rect.width / 2);
            if (angle3 < 0)
                angle3 += (float)Math.PI * 2.0f;

            float angle4 = (float)Math.Atan2(-rect.height / 2, rect.width / 2);
            if (angle4 < 0)
                angle4 += (float)Math.PI * 2.0f;

            // Each sector between neighbouring corner angles maps to one side. For the unit square
            // centred at (0.5, 0.5), the point (0.5, 0.1) gives an angle of PI/2, which lies
            // between PI/4 and 3*PI/4, so the result is (0, -1). Angles above angle4 or up to
            // angle1 fall to the final (1, 0) branch.
            if (angle > angle1 && angle <= angle2)
            {
                return new Vector2(0, -1);
            }
            else if (angle > angle2 && angle <= angle3)
            {
                return new Vector2(-1, 0);
            }
            else if (angle > angle3 && angle <= angle4)
            {
                return new Vector2(0, 1);
            }
            else
            {
                return new Vector2(1, 0);
            }
        }

        /// <summary>
        /// Push-out for a circle inside a solid 10-unit tile, whose wall band is 1 unit plus rad
        /// thick at each edge. Corner regions are checked first: a set aroundWalls bit forces an
        /// axis push, otherwise the push is normalized away from a point 2 units in from that
        /// corner.
        /// </summary>
        private Vector2 tileCollision(float ox, float oz, float rad)
        {
            vec.X = ox; vec.Y = oz;
            // Corner (0,0): bit 4 pushes -x and bit 2 pushes -z, otherwise the push points away
            // from (2, 2). The other three corners follow the same pattern with their own bits and
            // inner points.
            if (ox < 1.0f + rad && oz < 1.0f + rad)
            {
                if ((aroundWalls & 4) == 4)
                    return new Vector2(-1.0f, 0.0f);
                else if ((aroundWalls & 2) == 2)
                    return new Vector2(0.0f, -1.0f);
                vec.X -= 2.0f;
                vec.Y -= 2.0f;
                vec.Normalize();
                return vec;
            }
            else if (ox > 9.0f - rad && oz < 1.0f + rad)
            {
                if ((aroundWalls & 4) == 4)
                    return new Vector2(1.0f, 0.0f);
                else if ((aroundWalls & 8) == 8)
                    return new Vector2(0.0f, -1.0f);
                vec.X -= 8.0f;
                vec.Y -= 2.0f;
                vec.Normalize();
                return vec;
            }
            else if (ox < 1.0f + rad && oz > 9.0f - rad)
            {
                if ((aroundWalls & 1) == 1)
                    return new Vector2(-1.0f, 0.0f);
                else if ((aroundWalls & 2) == 2)
                    return new Vector2(0.0f, 1.0f);
                vec.X -= 2.0f;
                vec.Y -= 8.0f;
                vec.Normalize();
                return vec;
            }
            else if (ox > 9.0f - rad && oz > 9.0f - rad)
            {
                if ((aroundWalls & 1) == 1)
                    return new Vector2(1.0f, 0.0f);
                else if ((aroundWalls & 8) == 8)
                    return new Vector2(0.0f, 1.0f);
                vec.X -= 8.0f;
                vec.Y -= 8.0f;
                vec.Normalize();
                return vec;
            }
            // Edge bands outside the corners push straight outward. For example, with rad 0.5 the
            // threshold is 1.5, so ox 1.2 and oz 5 gives (-1, 0).
            if (ox < 1.0f + rad)
            {
                return new Vector2(-1.0f, 0.0f);
            }
            else if (ox > 9.0f - rad)
            {
                return new Vector2(1.0f, 0.0f);
            }
            else if (oz < 1.0f + rad)
            {
                return new Vector2(0.0f, -1.0f);
            }
            else if (oz > 9.0f - rad)
            {
                return new Vector2(0.0f, 1.0f);
            }

            // A circle clear of every band is pushed away from the tile centre (5, 5).
            vec.X -= 5.0f;
            vec.Y -= 5.0f;
            vec.Normalize();
            return vec;
        }

        /// <summary>
        /// Ramp height on a 10-unit tile for ids 25 to 28; all other ids are flat at 0. Ids 25 and
        /// 27 form a ridge along y for fx between 2.5 and 7.5, and ids 26 and 28 form the same
        /// ridge along x.
        /// </summary>
        public float heightmap(float fx, float fy, float tilesize)
        {
            float result = 0;
            switch (id)
            {
                case 25:
                case 27:
                    if (fx > 2.5f && fx < 7.5f)
                    {
                        // The height is a tent peaking at 1 at the middle (5) and falling to 0 at
                        // 2 and 8. For example, fy 6.5 gives 1 - 1.5/3 = 0.5.
                        if (fy > 2.0f && fy < 8.0f)
                            result = 1 - Math.Abs(fy - 5.0f) / 3.0f;
                        else
                            result = 0;
                    }
                    else
                        result = 0;
                    break;
                case 26:
                case 28:
                    if (fy > 2.5f && fy < 7.5f)
                    {
                        if (fx > 2.0f && fx < 8.0f)
                            result = 1 - Math.Abs(fx - 5.0f) / 3.0f;
                        else
                            result = 0;
                    }
                    else
                        result = 0;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }
    }
}
