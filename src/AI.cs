/*
 * Models one maze creature: its position, facing angle, health and current action code. The action
 * code selects a skinned animation clip by name in startAction. A parameterized constructor
 * records the start state, loadAI then sets per-kind stats and must run before Update, startAction
 * or startIdle, since it creates skinningData and animationPlayer. Each frame the caller asks
 * computeMove for a proposed position and hands it to move with a surface normal, which deflects,
 * turns and clamps it. Update plays the current clip and, when a one-shot clip ends, chains the
 * next action.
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
    class AI
    {
        /// <summary>
        /// mode picks the resting behaviour that finished actions fall back to: 0 returns to Idle,
        /// 1 to a looping Walk; patrol picks how move turns at a head-on surface.
        /// </summary>
        public int mode, patrol;
        /// <summary>
        /// Start values saved by the parameterized constructors, and sface by loadAI, so resetAI
        /// can restore them; the parameterless constructor leaves them at their defaults.
        /// </summary>
        private int smode, spatrol;
        public Vector3 position;
        private Vector3 sposition;
        /// <summary>
        /// Yaw in radians, usually kept in [0, 2π); 0 heads toward +X and π/2 toward -Z, as
        /// computeMove steps by (cos face, -sin face) on X and Z.
        /// </summary>
        public float face;
        private float sface;
        public int aid;
        public string identifier;
        public float viewangle;

        public int health;
        public bool chasing;
        public bool alive;

        /// <summary>
        /// Current action code; startAction maps each code to a clip name (0 Idle, 1 Run, 2 Walk, 3
        /// Attack, 4 Die, and so on up to 18).
        /// </summary>
        public int action;

        /// <summary>
        /// Point that move steers toward while chasing; Update resets it to Vector3.Zero when a
        /// Giveup clip ends.
        /// </summary>
        public Vector3 lastseen;

        public SkinnedModelWin.AnimationPlayer animationPlayer;
        public SkinnedModelWin.SkinningData skinningData;
        SkinnedModelWin.AnimationClip clip;

        public Model model;
        public CollisionObject co;

        public AI()
        {
            mode = 0;
            patrol = 0;
            position = Vector3.Zero;
            aid = 0;
            face = 0f;
            identifier = "";
        }
        /// <summary>
        /// Treats s as a grid cell of 10 units and places the creature at its centre on the ground,
        /// e.g. cell (2,3) gives (25, 0, 35).
        /// </summary>
        public AI(int m, int p, Vector2 s)
        {
            smode = mode = m;
            spatrol = patrol = p;
            sposition = position = new Vector3(s.X * 10 + 5, 0, s.Y * 10 + 5);
            aid = -1;
            face = 0f;
            identifier = "";
        }
        public AI(int m, int p, Vector3 s)
        {
            smode = mode = m;
            spatrol = patrol = p;
            sposition = position = s;
            aid = -1;
            face = 0f;
            identifier = "";
        }
        /// <summary>
        /// Looks up full health by kind: aid values 0 to 4 give 1, 3, 1, 4, 3, and any other aid,
        /// such as the -1 set by the constructors, gives 0.
        /// </summary>
        public int MaxHealth()
        {
            int a = 0;
            switch (aid) {
                case 0: a = 1; break;
                case 1: a = 3; break;
                case 2: a = 1; break;
                case 3: a = 4; break;
                case 4: a = 3; break;
            }
            return a;
        }
        /// <summary>
        /// Loads the model for kinds 0 to 3 from the content path chosen by aiid, sets health and
        /// viewangle, and calls makeCylinder at the current X and Z with 1.0, or 3.0 for kind 1.
        /// Position must already be set, because makeCylinder reads it here. The Idle clip is then
        /// started on a new player built from the model's Tag.
        /// </summary>
        public void loadAI(int aiid, ref ContentManager content, float angle)
        {
            alive = true;
            aid = aiid;
            sface = face = angle;
            switch (aiid) {
                case 0: 
                    model = content.Load<Model>("models/baby/baby");
                    health = 1;
                    viewangle = 2.0f;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 1.0f);
                    break;
                case 1:
                    model = content.Load<Model>("models/adult/adult");
                    viewangle = 2.0f;
                    health = 3;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 3.0f);
                    break;
                case 2: 
                    model = content.Load<Model>("models/soldier/soldier");       
                    viewangle = 1.6f;
                    health = 2;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 1.0f);
                    break;
                case 3:
                    model = content.Load<Model>("models/minotaur/minotaur");
                    viewangle = 1.8f;
                    health = 4;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 1.0f);
                    break;
            }
            skinningData = model.Tag as SkinnedModelWin.SkinningData;
            animationPlayer = new SkinnedModelWin.AnimationPlayer(skinningData);
            clip = skinningData.AnimationClips["Idle"];
            animationPlayer.StartClip(clip, false);
        }
        /// <summary>
        /// Same per-kind setup as the ContentManager overload, but reuses an already loaded model
        /// and also accepts kind 4. Kind 4 gets a full π view angle and health 3, and no
        /// CollisionObject is created for it.
        /// </summary>
        public void loadAI(int aiid, ref Model refmodel, float angle)
        {
            alive = true;
            aid = aiid;
            sface = face = angle;
            model = refmodel;
            switch (aiid)
            {
                case 0:
                    health = 1;
                    viewangle = 2.0f;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 1.0f);
                    break;
                case 1:
                    viewangle = 2.0f;
                    health = 3;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 3.0f);
                    break;
                case 2:
                    viewangle = 1.6f;
                    health = 1;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 1.0f);
                    break;
                case 3:
                    viewangle = 1.8f;
                    health = 4;
                    co = new CollisionObject();
                    co.makeCylinder(position.X, position.Z, 1.0f);
                    break;
                case 4:
                    viewangle = (float)Math.PI;
                    health = 3;
                    break;
            }
            skinningData = model.Tag as SkinnedModelWin.SkinningData;
            animationPlayer = new SkinnedModelWin.AnimationPlayer(skinningData);
            clip = skinningData.AnimationClips["Idle"];
            animationPlayer.StartClip(clip, false);
        }
        /// <summary>
        /// Restores the saved start state and per-kind health, then restarts Idle for mode 0 or a
        /// looping Walk for mode 1; any other mode keeps the current animation.
        /// </summary>
        public void resetAI()
        {
            chasing = false;
            mode = smode;
            patrol = spatrol;
            face = sface;
            position = sposition;
            alive = true;
            switch (aid)
            {
                case 0: 
                    health = 1;
                    break;
                case 1:
                    health = 3;
                    break;
                case 2:
                    health = 2;
                    break;
                case 3:
                    health = 4;
                    break;
                case 4:
                    health = 3;
                    break;
            }
            if (mode == 0)
                startIdle();
            else if (mode == 1) startAction(2, true);
        }
        /// <summary>
        /// Finished-clip handling runs before the player update, so a newly started clip is
        /// advanced in this same frame. Actions with no case here, such as Idle, Run, Walk or the
        /// death clips, stay as they are after finishing.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (animationPlayer.isFinished())
            {
                switch (action)
                {
                    // After an Attack, most kinds return to their resting action, while kind 0
                    // starts Search instead.
                    case 3: 
                        if (aid != 0)
                        {
                            if (mode == 0)
                                startAction(0, true);
                            else if (mode == 1)
                                startAction(2, true);
                        }
                        else startAction(6, false);
                        break;
                    case 4: alive = false; break;
                    // Spot leads into Charge, and Charge leads into a looping Run, forming the
                    // sequence for noticing a target.
                    case 5:
                        startAction(7, false);
                        break;
                    case 6:
                        startAction(8, false);
                        break;
                    case 7:
                        startAction(1, true);
                        break;
                    // Giveup ends the Search → Giveup chain: the creature returns to its resting
                    // action and drops the chase.
                    case 8:
                        if (mode == 0)
                        {
                            startIdle();
                        }
                        else if (mode == 1)
                        {
                            startAction(2, true);
                        }
                        chasing = false;
                        lastseen = Vector3.Zero;
                        break;
                    // Left turn: adds a quarter turn, wraps, then snaps to the nearest multiple of
                    // π/2 so small drift from earlier steering is removed. For example, face 1.5
                    // becomes 3.07, which is 1.955 quarter turns and rounds to 2, giving π.
                    case 9:
                        face += (float)Math.PI / 2;
                        if (face >= 2 * Math.PI)
                            face -= (float)(2 * Math.PI);
                        face = (float)Math.Round(face / (Math.PI / 2)) * (float)(Math.PI / 2);
                        if (mode == 0)
                            startAction(0, true);
                        else startAction(2, true);
                        break;
                    // Right turn: subtracts a quarter turn. For example, face 0.01 becomes -1.56,
                    // wraps to 4.72 and snaps to 3π/2.
                    case 10:
                        face -= (float)Math.PI / 2;
                        if (face < 0)
                            face += (float)(2 * Math.PI);
                        face = (float)Math.Round(face / (Math.PI / 2)) * (float)(Math.PI / 2);
                        if (mode == 0)
                            startAction(0, true);
                        else startAction(2, true);
                        break;
                    case 11:
                        face += (float)Math.PI;
                        if (face >= 2 * Math.PI)
                            face -= (float)(2 * Math.PI);
                        face = (float)Math.Round(face / (Math.PI / 2)) * (float)(Math.PI / 2);
                        if (mode == 0)
                            startAction(0, true);
                        else startAction(2, true);
                        break;
                    // After Hurt, a chasing creature goes to Search and then Giveup, while any
                    // other creature resumes walking.
                    case 13:
                        if(chasing)
                            startAction(6, false);
                        else startAction(2, true);
                        break;
                    // After Stabbed, the creature is set back 4 units along -X and rotated a
                    // quarter turn clockwise.
                    case 14: // just Idle
                        startIdle();
                        position.X -= 4;
                        face -= (float)(Math.PI / 2);
                        if (face < 0)
                            face += (float)(2 * Math.PI);
                        break;
                }
            }

            // The world transform is yaw by face followed by translation to position, so bone
            // transforms follow the creature.
            animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(face, 0f, 0f) * Matrix.CreateTranslation(position));
        }

        public int getRadius()
        {
            return 1;
        }
        public float getCloseDistance()
        {
            return 0f;
        }
        /// <summary>
        /// True for Die (4), Tackledeath (12) and the codes 15 to 18 (Punched, Caught, Blasted,
        /// Thrusted).
        /// </summary>
        public bool isDying()
        {
            if(action == 4 || action == 12 || (action >= 15 && action <= 18))
                return true;
            return false;
        }
        /// <summary>
        /// Proposes one step along the current facing without applying it. Idle, Die, Spot, Search
        /// and every code above 7 return the current position, so only Run, Walk, Attack and Charge
        /// move. The step length is fixed per call and does not depend on elapsed time.
        /// </summary>
        public Vector3 computeMove(GameTime gameTime, int difficulty)
        {
            if (action == 0 || action == 6 || action == 4 || action == 5 || action > 7)
                return position;

            float movement;
            float fastmovement;

            // Kind 0 uses one speed pair at every difficulty; other kinds use the second pair for
            // any difficulty other than 0.
            if (aid == 0)
            {
                movement = 0.070f;
                fastmovement = 0.15f;
            }
            else if (difficulty == 0)
            {
                if (aid == 3)
                {
                    movement = 0.060f;
                    fastmovement = 0.23f;
                }
                else if (aid == 1)
                {
                    movement = 0.065f;
                    fastmovement = 0.26f;
                }
                else
                {
                    movement = 0.065f;
                    fastmovement = 0.18f;
                }
            }
            else
            {
                if (aid == 3)
                {
                    movement = 0.060f;
                    fastmovement = 0.26f;
                }
                else if (aid == 1)
                {
                    movement = 0.075f;
                    fastmovement = 0.25f;
                }
                else
                {
                    movement = 0.075f;
                    fastmovement = 0.22f;
                }
            }
            // Run, Charge and Attack use the fast speed, except Attack for kind 0. For example,
            // kind 1 at difficulty 1 running with face 0 moves +0.25 in X.
            if ((action == 3 && aid != 0 ) || action == 1 || action == 7)
                movement = fastmovement;

            return new Vector3(position.X + movement * ((float)Math.Cos(face)), position.Y, position.Z - movement * ((float)Math.Sin(face)));
        }

        /// <summary>
        /// Returns the facing angle of the reversed normal, taken as an (X, Z) direction,
        /// subtracted from face and wrapped into about [-π, π]. A result near 0 means heading
        /// straight into the surface. For example, face 0 with normal (-1, 0) gives 0.
        /// </summary>
        private double relativeNormalAngle(ref Vector2 normal)
        {
            double tangle = Math.Atan2(normal.Y, -normal.X);
            if (tangle < 0)
                tangle += 2 * Math.PI;
            tangle = face - tangle;

            if (tangle > Math.PI)
            {
                tangle = tangle - 2 * Math.PI;
            }
            else if (tangle < -Math.PI)
            {
                tangle = tangle + 2 * Math.PI;
            }

            return tangle;
        }
        /// <summary>
        /// Returns the unsigned angle in [0, π] between the heading from p1 to p2 and angle, using
        /// the same convention as face. For example, p2 10 units toward -Z from p1 with angle 0
        /// gives π/2.
        /// </summary>
        protected float angleDiff(ref Vector3 p1, ref Vector3 p2, float angle)
        {
            float atan = (float)Math.Atan2((p1.Z - p2.Z), p2.X - p1.X);
            if (atan < 0)
                atan += (float)(2 * Math.PI);

            atan = Math.Abs(atan - angle);
            if (atan > Math.PI)
            {
                atan = Math.Abs(atan - (float)(2 * Math.PI));
            }

            return atan;
        }
        /// <summary>
        /// A zero normal means the step was unobstructed and is taken as proposed. Otherwise the
        /// step is bent by the normal and the creature reacts to the surface before the final
        /// position is stored, clamped and passed to co.shiftTo.
        /// </summary>
        public void move(Vector3 newpos, Vector2 normal, int mapsize)
        {
            if (normal == Vector2.Zero)
            {
                position = newpos;
            }
            else
            {
                // Each axis step is scaled by 1 + 1.01 × the normal component. A step of 0.2 in X
                // against normal.X = -1 becomes -0.002, a slight backing off.
                newpos.X = newpos.X + (newpos.X - position.X) * normal.X * 1.01f;
                newpos.Z = newpos.Z + (newpos.Z - position.Z) * normal.Y * 1.01f; // push a little ahead
                // When an axis step is left under about 0.03 units, it is replaced by a fixed push
                // of one eighth of the normal. This keeps the creature from stalling flush against
                // the surface.
                if ((newpos.X - position.X) * (newpos.X - position.X) < 0.001f)
                    newpos.X += normal.X / 8.0f;
                if ((newpos.Z - position.Z) * (newpos.Z - position.Z) < 0.001f)
                    newpos.Z += normal.Y / 8.0f;

                double angle = relativeNormalAngle(ref normal);
                // A chasing creature that hits a surface nearly head-on (within 0.2 rad) slides
                // 0.2 units toward lastseen. It slides on whichever axis has the smaller remaining
                // gap to that point.
                if (chasing)
                {
                    if (Math.Abs(angle) < 0.2)
                        if (Math.Abs(newpos.X - lastseen.X) < Math.Abs(newpos.Z - lastseen.Z))
                        {
                            if (newpos.X < lastseen.X)
                                newpos.X += 0.2f;
                            else
                                newpos.X -= 0.2f;
                        }
                        else
                        {
                            if (newpos.Z < lastseen.Z)
                                newpos.Z += 0.2f;
                            else
                                newpos.Z -= 0.2f;
                        }
                }
                else
                {
                    // A patrolling creature hitting a surface head-on starts a one-shot turn
                    // chosen by patrol. The action checks stop it from restarting a turn clip that
                    // is already playing, and patrol 3 picks Left, Right or Turn at random.
                    if (Math.Abs(angle) < 0.2)
                    {
                        // rotate depend on it's patrol pattern
                        if (patrol == 0 && action != 11)
                            startAction(11, false);
                        else if (patrol == 1 && action != 10)
                            startAction(10, false);
                        else if (patrol == 2 && action != 9)
                            startAction(9, false);
                        else if (patrol == 3 && (action < 9 || action > 11))
                        {
                            Random rnd = new Random();
                            startAction(9 + rnd.Next(3), false);
                        }
                    }
                    else if (action < 9 || action > 11)
                    {
                        // For a glancing contact, face moves by 1/32 of the relative angle per
                        // call, e.g. 0.64 rad gives 0.02, so the creature gradually aligns with
                        // the surface.
                        face += (float)(angle / 32);
                        if (face < 0)
                            face += (float)(2 * Math.PI);
                        else if (face > 2 * Math.PI)
                            face -= (float)(2 * Math.PI);
                    }
                }
            } 

            position = newpos; // assume newpos not occupied

            // Each axis is clamped to [0, mapsize × 10], e.g. [0, 200] for mapsize 20, and a hit
            // boundary starts a Turn.
            if (sposition.Z > 0) // nonEnemy does not have boundary check
            {
                if (position.X < 0)
                {
                    position.X = 0;
                    startAction(11, false);
                }
                if (position.X > mapsize * 10)
                {
                    position.X = mapsize * 10;
                    startAction(11, false);
                } 
                if (position.Z < 0)
                {
                    position.Z = 0;
                    startAction(11, false);
                }
                if (position.Z > mapsize * 10)
                {
                    position.Z = mapsize * 10;
                    startAction(11, false);
                }
            }
            // Runs after clamping so shiftTo receives the final position.
            co.shiftTo(position);
        }
        /// <summary>
        /// Rotates face by 0.015 rad per call toward the bearing of target, taking the shorter way
        /// round. For example, face 0.1 with bearing 6.0 turns negatively and wraps past 0.
        /// </summary>
        public void turnTowards(Vector3 target)
        {
            float atan = (float)Math.Atan2(position.Z - target.Z, target.X - position.X);
            if(atan < 0)
                atan += (float)(2 * Math.PI);

            float speed = 0.0f;
            // The bearing is ahead within half a turn counter-clockwise, or more than π behind,
            // which means going counter-clockwise is shorter.
            if ((atan > face && atan < face + Math.PI) || atan < face - Math.PI)
                speed = 0.015f;
            else
                speed = -0.015f;

            face += speed;
            if (face < 0)
                face += (float)(2 * Math.PI);
            else if (face >= 2 * Math.PI)
                face -= (float)(2 * Math.PI);
        }
        /// <summary>
        /// Snaps face straight to the bearing when it differs by more than 0.1 rad. The difference
        /// is not wrapped, so bearings near 0 and 2π count as far apart and also snap.
        /// </summary>
        public void pointAt(Vector3 target) // used for soldier that fires
        {
            float atan = (float)Math.Atan2(position.Z - target.Z, target.X - position.X);
            if (atan < 0)
                atan += (float)(2 * Math.PI);

            if (Math.Abs(atan - face) > 0.1f)
                face = atan;
        }

        /// <summary>
        /// Builds a fresh player from model.Tag each time rather than reusing the current one, so
        /// model must be set.
        /// </summary>
        public void startIdle()
        {
            action = 0;
            skinningData = model.Tag as SkinnedModelWin.SkinningData;
            animationPlayer = new SkinnedModelWin.AnimationPlayer(skinningData);
            clip = skinningData.AnimationClips["Idle"];
            animationPlayer.StartClip(clip, false);
        }

        /// <summary>
        /// Code 0 is routed to startIdle, and any other code plays its named clip on the existing
        /// player. The second StartClip argument is !loop, so a looping request passes false, the
        /// same value startIdle passes for Idle.
        /// </summary>
        public void startAction(int a, bool loop)
        {
            string s = "";
            switch (a)
            {
                case 1: s = "Run"; break;
                case 2: s = "Walk"; break;
                case 3: s = "Attack"; break;
                case 4: s = "Die"; break;
                case 5: s = "Spot"; break;
                case 6: s = "Search"; break;
                case 7: s = "Charge"; break;
                case 8: s = "Giveup"; break;
                case 9: s = "Left"; break;
                case 10: s = "Right"; break;
                case 11: s = "Turn"; break;
                case 12: s = "Tackledeath"; break;
                case 13: s = "Hurt"; break;
                case 14: s = "Stabbed"; break;
                case 15: s = "Punched"; break;
                case 16: s = "Caught"; break;
                case 17: s = "Blasted"; break;
                case 18: s = "Thrusted"; break;
            }
            if (a == 0)
            {
                startIdle();
                return;
            }
            action = a;
            clip = skinningData.AnimationClips[s];
            animationPlayer.StartClip(clip, !loop);
        }
        public bool isFinished()
        {
            return animationPlayer.isFinished();
        }
    }
}
