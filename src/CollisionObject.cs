using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Labyrinth
{
    /// <summary>
    /// This class is used by both objects that the player/ai can collide with
    /// AND the AI to determine what it can see. The collision is a very simple
    /// collision detection. Either circle or AABB. No angles. No fancy polies (aside
    /// from a stretched circle). Somewhat needed for performance.
    /// </summary>
    class CollisionObject
    {
        // are we dealing with a cylinder or a rectangular prism.
        private int mode;
        // general data
        private float x, y, width, height;
        // only set for the AI's objects since they need to know
        // if they can see the camera or not. Put here because
        // I dont want to make another class for that handling.
        public bool hitCamera;
        // Scratch vector object for collision calculations
        private Vector2 vec;
        // Normal and temp angles for the rects
        private float tr, tl, bl, br;

        /// <summary>
        /// Constructor for this collision object. Starts out as a
        /// unit rect at the origin.
        /// </summary>
        public CollisionObject()
        {
            // Mode 0 is an axis-aligned rect with x, y at its corner; mode 1 is a cylinder with x,
            // y at its centre and width as radius. y always carries world Z. Only makeRect sets
            // the corner angles the rect test relies on.
            mode = 0;
            x = y = 0;
            width = height = 1;
            hitCamera = false;
        }

        /// <summary>
        /// Sets this collision object up as a rect
        /// </summary>
        /// <param name="xx">
        /// X corner position
        /// </param>
        /// <param name="yy">
        /// Z corner position
        /// </param>
        /// <param name="ww">
        /// width of the object
        /// </param>
        /// <param name="hh">
        /// height of the object
        /// </param>
        public void makeRect(float xx, float yy, float ww, float hh)
        {
            mode = 0;
            x = xx;
            y = yy;
            width = ww;
            height = hh;

            // calculate the angle normals for a box/rect
            // once so the game can do that calc quickly
            // since its done frequently just for the player.
            tr = (float)Math.Atan2(height / 2.0, width / 2.0);
            // Atan2 of the half-extents gives the angle from centre to each corner, moved into [0,
            // 2π) so the face test compares like ranges. A square gives π/4, 3π/4, 5π/4 and 7π/4;
            // a 2×1 rect gives tr ≈ 0.46.
            if (tr < 0.0f) tr += (float)(Math.PI * 2.0);
            tl = (float)Math.Atan2(height / 2.0, -width / 2.0);
            if (tl < 0.0f) tl += (float)(Math.PI * 2.0);
            bl = (float)Math.Atan2(-height / 2.0, -width / 2.0);
            if (bl < 0.0f) bl += (float)(Math.PI * 2.0);
            br = (float)Math.Atan2(-height / 2.0, width / 2.0);
            if (br < 0.0f) br += (float)(Math.PI * 2.0);
        }

        /// <summary>
        /// Sets this collision object up as a cylinder
        /// </summary>
        /// <param name="xx">
        /// X center position
        /// </param>
        /// <param name="yy">
        /// Z center position
        /// </param>
        /// <param name="radius">
        /// radius of the cylinder
        /// </param>
        public void makeCylinder(float xx, float yy, float radius)
        {
            mode = 1;
            x = xx;
            y = yy;
            // height keeps its previous value and is unused while mode is 1.
            width = radius;
        }

        /// <summary>
        /// Sets this collision object up as a rect
        /// </summary>
        /// <param name="xx">
        /// X corner position
        /// </param>
        /// <param name="yy">
        /// Z corner position
        /// </param>
        /// <param name="ww">
        /// width of the object
        /// </param>
        /// <param name="hh">
        /// height of the object
        /// </param>
        /// <param name="camhit">
        /// Should the AI see an AABB or a cylinder here
        /// </param>
        public void makeRect(float xx, float yy, float ww, float hh, bool camhit)
        {
            mode = 0;
            x = xx;
            y = yy;
            width = ww;
            height = hh;
            // hitCamera changes only through these overloads; the four-argument ones leave it as
            // it was.
            hitCamera = camhit;

            // calculate the angle normals for a box/rect
            // once so the game can do that calc quickly
            // since its done frequently just for the player.
            tr = (float)Math.Atan2(height / 2.0, width / 2.0);
            if (tr < 0.0f) tr += (float)(Math.PI * 2.0);
            tl = (float)Math.Atan2(height / 2.0, -width / 2.0);
            if (tl < 0.0f) tl += (float)(Math.PI * 2.0);
            bl = (float)Math.Atan2(-height / 2.0, -width / 2.0);
            if (bl < 0.0f) bl += (float)(Math.PI * 2.0);
            br = (float)Math.Atan2(-height / 2.0, width / 2.0);
            if (br < 0.0f) br += (float)(Math.PI * 2.0);
        }

        /// <summary>
        /// Sets this collision object up as a cylinder
        /// </summary>
        /// <param name="xx">
        /// X center position
        /// </param>
        /// <param name="yy">
        /// Z center position
        /// </param>
        /// <param name="radius">
        /// radius of the cylinder
        /// </param>
        /// <param name="camhit">
        /// Does the AI use a cylinder or AABB for this object
        /// </param>
        public void makeCylinder(float xx, float yy, float radius, bool camhit)
        {
            mode = 1;
            x = xx;
            y = yy;
            width = radius;
            hitCamera = camhit;
        }

        /// <summary>
        /// Even used for these objects. Gets the smaller of two numbers.
        /// </summary>
        /// <param name="a">
        /// First number
        /// </param>
        /// <param name="b">
        /// Second Number
        /// </param>
        /// <returns>
        /// The smaller of them
        /// </returns>
        private float lesser(float a, float b)
        {
            if (a < b)
                return a;
            else
                return b;
        }

        /// <summary>
        /// Gets the absolute value of float a
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private float abs(float a)
        {
            if (a < 0)
                return a * -1.0f;
            else
                return a;
        }

        /// <summary>
        /// Gets the distance that is safe from this object:
        /// the radius for a cylinder, the smaller side for a rect
        /// </summary>
        /// <returns>
        /// The safe distance
        /// </returns>
        public float getSafeDistance()
        {
            // For a rect the smaller side is returned, e.g. 4 × 2 gives 2.
            if (mode == 1)
                return width;
            if (width > height)
                return height;
            return width;
        }

        /// <summary>
        /// Gets the squared safe distance: the squared radius for
        /// a cylinder, the squared bigger side for a rect
        /// </summary>
        /// <returns>
        /// The squared safe distance
        /// </returns>
        public float getSafeDistanceSqrd()
        {
            if (mode == 1)
                return width * width;
            if (width < height)
                return height * height;
            return width * width;
        }

        /// <summary>
        /// Takes vector in space and shifts this object's
        /// center by it.
        /// </summary>
        /// <param name="move">
        /// Amount to shift the object
        /// </param>
        public void shift(Vector3 move)
        {
            // Vector Y is ignored; Z moves y. For a rect this moves the corner, not the centre.
            x += move.X;
            y += move.Z;
        }

        /// <summary>
        /// Takes vector in space and shifts this object's
        /// center to it. Teleports this object.
        /// </summary>
        /// <param name="move">
        /// Amount to shift the object
        /// </param>
        public void shiftTo(Vector3 move)
        {
            // Places the corner of a rect, or the centre of a cylinder, at move's X and Z.
            x = move.X;
            y = move.Z;
        }

        /// <summary>
        /// Calls the correct collision Proc based on mode
        /// </summary>
        /// <param name="fx">
        /// final x position of colliding object
        /// </param>
        /// <param name="fz">
        /// final z position of colliding object
        /// </param>
        /// <param name="ox">
        /// first x position of colliding object
        /// </param>
        /// <param name="oz">
        /// first z position of colliding object
        /// </param>
        /// <returns>
        /// The normal vector of the collision point
        /// </returns>
        public Vector2 checkCollision(float fx, float fz, float ox, float oz)
        {
            // Any mode other than 0 is treated as a cylinder. All the tests return Vector2.Zero
            // for no hit, so callers must read a zero vector as no collision.
            if (mode == 0)
                return collisionRect(fx, fz, ox, oz);
            else
                return collisionCylinder(fx, fz, ox, oz);
        }

        /// <summary>
        /// Circle vs Circle or Circle vs rect collision
        /// </summary>
        /// <param name="fx">
        /// Final X position of the moving object
        /// </param>
        /// <param name="fz">
        /// Final Z position of the moving object
        /// </param>
        /// <param name="rad">
        /// Radious of the moving object
        /// </param>
        /// <param name="ox">
        /// First X position of the moving object
        /// </param>
        /// <param name="oz">
        /// First Z position of the moving object
        /// </param>
        /// <returns>
        /// The normal vector of the collision point
        /// </returns>
        public Vector2 checkCollisionCircle(float fx, float fz, float rad, float ox, float oz)
        {
            if (mode == 0)
                return collisionRectCircle(fx, fz, rad, ox, oz);
            else
                return collisionCylinderCircle(fx, fz, rad, ox, oz);
        }

        private Vector2 collisionCylinder(float fx, float fz, float ox, float oz)
        {
            // do basic circle collision
            float dist = (float)Math.Sqrt((fx - x) * (fx - x) + (fz - y) * (fz - y));
            // The hit is judged at the final position while the normal's direction comes from the
            // start position, so the side chosen is the one the mover came from. The result has
            // length width, not 1: radius 2 gives length 2.
            if (dist <= width)
            {
                float face = (float)Math.Atan2(y - oz, ox - x);
                return new Vector2(width * (float)Math.Cos(face),
                    -width * (float)Math.Sin(face));
            }
            else
                return Vector2.Zero;
        }

        private Vector2 collisionCylinderCircle(float fx, float fz, float rad, float ox, float oz)
        {
            // do circle collision including the moving object's radius
            float dist = (float)Math.Sqrt((fx - x) * (fx - x) + (fz - y) * (fz - y));
            if (dist <= width + rad)
            {
                // Returns the unit vector from the centre toward the start point: cos gives (ox -
                // x) / d and -sin gives (oz - y) / d.
                double face = Math.Atan2(y - oz, ox - x);
                return new Vector2((float)Math.Cos(face), -(float)Math.Sin(face));
            }
            else
                return Vector2.Zero;
        }

        /// <summary>
        /// Strict inequalities, so a point exactly on an edge is not a hit. Z is flipped inside
        /// Atan2 so a mover coming from smaller Z lands between tr and tl and gets (0, -1); each
        /// normal is a unit axis vector toward the side the mover came from. An angle exactly on tr
        /// falls through to (1, 0).
        /// </summary>
        private Vector2 collisionRect(float fx, float fz, float ox, float oz)
        {
            // check for collision
            if (fx > x && fx < x + width && fz > y && fz < y + height)
            {
                // now get the collision angle for this object ray casted from the center
                double face = Math.Atan2(y + height / 2.0 - oz, ox - (x + width / 2.0));
                // normalize it
                if (face < 0.0) face += (float)(Math.PI * 2.0);

                // determine which face its hitting on this AABB
                if (face > tr && face <= tl)
                    return new Vector2(0.0f, -1.0f);
                else if (face > tl && face <= bl)
                    return new Vector2(-1.0f, 0.0f);
                else if (face > bl && face <= br)
                    return new Vector2(0.0f, 1.0f);
                else
                    return new Vector2(1.0f, 0.0f);
            }
            else
                return Vector2.Zero;
        }

        /// <summary>
        /// The broad test widens the rect by rad on every side. When the start point lies within
        /// rad of a corner, the unit vector from that corner toward it is returned; otherwise the
        /// face test of collisionRect applies.
        /// </summary>
        private Vector2 collisionRectCircle(float fx, float fz, float rad, float ox, float oz)
        {
            // check for AABB collision (using the final radius size of the moving object with
            // this object)
            if (fx + rad > x && fx - rad < x + width && fz + rad > y && fz - rad < (y + height))
            { // we hit it, now... cast rays from the corners. if they hit the cylinder then its
                // a corner collision otherwise its a edge collision. start with the top left
                // corner of the final destination.
                vec.X = ox - x;
                // vec is reused: each later corner changes only one component, so the checks walk
                // (x, y), (x + width, y), (x + width, y + height), (x, y + height) in that order
                // and must stay in it.
                vec.Y = oz - y;
                double dist = Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
                if (dist < rad)
                {
                    // quickly normalize and return since its hitting a corner
                    vec.Normalize();
                    return vec;
                }
                // top right corner
                vec.X = ox - (x + width);
                dist = Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
                if (dist < rad)
                {
                    vec.Normalize();
                    return vec;
                }
                // bottom right corner
                vec.Y = oz - (y + height);
                dist = Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
                if (dist < rad)
                {
                    vec.Normalize();
                    return vec;
                }
                // bottom left corner
                vec.X = ox - x;
                dist = Math.Sqrt(vec.X * vec.X + vec.Y * vec.Y);
                if (dist < rad)
                {
                    vec.Normalize();
                    return vec;
                }

                // if it didnt hit any of the corners, its edge collision.
                // now get the collision angle for this object ray casted from the center
                double face = Math.Atan2(y + height / 2.0 - oz, ox - (x + width / 2.0));
                // normalize it
                if (face < 0.0) face += (float)(Math.PI * 2.0);

                // determine which face its hitting on this AABB
                if (face > tr && face <= tl)
                    return new Vector2(0.0f, -1.0f);
                else if (face > tl && face <= bl)
                    return new Vector2(-1.0f, 0.0f);
                else if (face > bl && face <= br)
                    return new Vector2(0.0f, 1.0f);
                else
                    return new Vector2(1.0f, 0.0f);
            }
            else
                return Vector2.Zero;
        }

        /// <summary>
        /// rx, ry is the rect's corner; the test uses the circle's distance from the rect's centre,
        /// and touching counts. A 4 × 2 rect at the origin and radius 1.5 at (5, 3): distances 3
        /// and 2 pass the band checks, and the corner gives 1 + 1 = 2 ≤ 2.25, a hit.
        /// </summary>
        public static bool RectCircleCollide(float rx, float ry, float width, float height, float cx, float cy, float rad)
        {
            // Calculate Distance
            float cDistX = Math.Abs(cx - rx - width / 2f);
            float cDistY = Math.Abs(cy - ry - height / 2f);
            // Eliminate possibility
            if (cDistX > (width / 2f + rad)) { return false; }
            if (cDistY > (height / 2f + rad)) { return false; }
            // If inside, we have a collision
            if (cDistX <= (width / 2f)) { return true; }
            if (cDistY <= (height / 2f)) { return true; }
            // Check corners
            return ((cDistX - width / 2f) * (cDistX - width / 2f) + (cDistY - height / 2f) * (cDistY - height / 2f)) <= (rad * rad);
        }


        /// <summary>
        /// Strict &lt;, so circles that only touch do not collide.
        /// </summary>
        public static bool CircleCircleCollide(float cx, float cy, float crad, float fx, float fy, float frad)
        {
            double dist = Math.Sqrt((cx - fx) * (cx - fx) + (cy - fy) * (cy - fy));
            if (dist < crad + frad)
                return true;
            return false;
        }


        /// <summary>
        /// norm is written only on overlap and otherwise keeps the caller's value; it points from
        /// (cx, cy) toward (fx, fy).
        /// </summary>
        public static void CircleCircleCollideNormal(float cx, float cy, float crad, float fx, float fy, float frad, ref Vector2 norm)
        {
            double dist = Math.Sqrt((cx - fx) * (cx - fx) + (cy - fy) * (cy - fy));
            if (dist < crad + frad)
            {
                norm.X = fx - cx;
                norm.Y = fy - cy;
                norm.Normalize();
            }
        }
    }
}
