/*
 * Holds one placed scene object: its world position, the 10-unit grid tile worked out from that
 * position, a facing angle, an integer action state that picks skinned animation clips by name,
 * and an optional list of collision shapes. A model must be set before startIdle is called. The
 * first call that finds SkinningData in the model's Tag creates the AnimationPlayer. After that,
 * startAction and advanceAction swap clips and, if a SoundManager was handed in, play a sound
 * keyed by id and action. Collision shapes are appended one at a time and queried in creation
 * order, and some id and action pairs turn collision checks off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModelWin;
namespace Labyrinth
{
	class Object
	{
		public bool alive, animate;
		public Model model;
		public Texture2D bumpmap;
		public Vector3 position;
		public Vector2 tile;
		public float angle;
		public int action,id;
		public const int IDLE = 0, RISE = 1, FALL = 2;
		public bool hitCamera;
		public AnimationPlayer animationPlayer;
		public SkinningData skinningData;
		private AnimationClip clip;
		private SoundManager sm;
		public int child;
		public string identifier;
		private bool collision;
		/// <summary>
		/// Stays null until clearCollision or a createCollision call sets it, so the collision flag
		/// must be true before code reads it.
		/// </summary>
		private CollisionObject[] co;
		public Object()
		{
			alive = false;
			animate = false;
			collision = false;
			hitCamera = false;
			angle = 0;
			action = 0; child = -1;
			id = 0;
			position = new Vector3();
			tile = new Vector2();
			identifier = "";
		}
		public Object(Vector3 pos, float a, int i)
		{
			alive = true;
			animate = false;
			collision = false;
			hitCamera = false;
			position = pos;
			// Truncates X and Z divided by 10, so position (25, 0, 37) gives tile (2, 3), and -5
			// also falls in column 0 because the cast truncates toward zero.
			tile = new Vector2((int)(position.X / 10), (int)(position.Z / 10));
			angle = a;
			action = 0; child = -1;
			id = i;
			identifier = "";
			bumpmap = null;
		}
		public Object(Vector3 pos, float a, int i, bool camhit)
		{
			alive = true;
			animate = false;
			collision = false;
			hitCamera = camhit;
			position = pos;
			tile = new Vector2((int)(position.X / 10), (int)(position.Z / 10));
			angle = a;
			action = 0; child = -1;
			id = i;
			identifier = "";
			bumpmap = null;
		}
		public void SetSoundManager(ref SoundManager som)
		{
			sm = som;
		}
		public void setPosition(Vector3 p)
		{
			position = p;
			tile = new Vector2((int)(position.X / 10), (int)(position.Z / 10));
		}
		public bool canCollide()
		{
			return collision;
		}
		public bool animDone()
		{
			// animDone, percentDone and Update need animationPlayer, which exists only once
			// startIdle has found SkinningData.
			return animationPlayer.isFinished();
		}
		public float percentDone()
		{
			// Fraction of the current clip played so far: 1.5 s into a 3 s clip gives 0.5.
			return (float)(animationPlayer.CurrentTime.TotalSeconds/animationPlayer.CurrentClip.Duration.TotalSeconds);
		}
		public void startIdle()
		{
			 action = 0;
			 // SkinningData is read again on every call. Without it only action is reset and no
			 // clip starts.
			 skinningData = model.Tag as SkinningData;
			 if (animationPlayer == null && skinningData != null)
			 {
				 animate = true;
				 animationPlayer = new AnimationPlayer(skinningData);
				 clip = skinningData.AnimationClips["Idle"];
				 // Idle gets the same flag that startAction passes for a looping clip.
				 animationPlayer.StartClip(clip, false);
			 }
			 else if( skinningData!=null)
			 {
				 clip = skinningData.AnimationClips["Idle"];
				 animationPlayer.StartClip(clip, false);
			 }
		}
		public void startAction(int a)
		{
			startAction(a, false);
		}
		public void startAction(int a,bool loop)
		{
			// Action 0 goes through startIdle. Any other value loads the clip named by its digits,
			// so action 2 loads clip "2".
			if (a == 0)
			{
				startIdle();
			}
			else
			{
				action = a;
				if (animate)
				{
					clip = skinningData.AnimationClips[a.ToString()];
					animationPlayer.StartClip(clip, !loop);
				}
			}
			if (sm != null)
			{
				sm.playSoundEffect(id, action, position);
			}
		}
		public void advanceAction()
		{
			advanceAction(false);
		}
		public void advanceAction(bool loop)
		{
			// If the clip lookup or StartClip throws, for example when clip "4" does not exist
			// after "3", the Idle clip plays but action keeps the incremented number.
			action++;
			if (animate)
			{
				try
				{
					clip = skinningData.AnimationClips[action.ToString()];
					animationPlayer.StartClip(clip, !loop);
				}
				catch (Exception)
				{
					clip = skinningData.AnimationClips["Idle"];
					animationPlayer.StartClip(clip, false);
				}
			}
			if (sm != null)
			{
				sm.playSoundEffect(id, action, position);
			}
		}
		/// <summary>
		/// Returns 0 without collision. A single shape reports its own distance. With several
		/// shapes, the largest mesh bounding-sphere radius of the model is used instead.
		/// </summary>
		public float getSafeDistance()
		{
			float dist = 0f;
			if (collision)
			{
				if (co.Length == 1)
				{
					dist = co[0].getSafeDistance();
				}
				else
				{
					foreach (ModelMesh mesh in model.Meshes)
					{
						if (mesh.BoundingSphere.Radius > dist)
						{
							dist = mesh.BoundingSphere.Radius;
						}
					}
				}
			}
			return dist;
		}
		public float getSafeDistanceSqrd()
		{
			float dist = 0f;
			if (collision)
			{
				if (co.Length == 1)
				{
					dist = co[0].getSafeDistanceSqrd();
				}
				else
				{
					foreach (ModelMesh mesh in model.Meshes)
					{
						if (mesh.BoundingSphere.Radius > dist)
						{
							dist = mesh.BoundingSphere.Radius;
						}
					}
					// Squares the largest radius, so mesh radii 2 and 3 give 9.
					dist *= dist;
				}
			}
			return dist;
		}
		public void Update(GameTime gameTime)
		{
			// World transform is a yaw rotation by angle, then a translation to position.
			animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.CreateFromYawPitchRoll(angle, 0f, 0f) * Matrix.CreateTranslation(position));
		}
		public void shift(Vector3 move)
		{
			// Unlike setPosition, this does not recompute tile.
			position += move;
			if (collision)
			{
				for(int x=0;x<co.Length;x++)
				{
					co[x].shift(move);
				}
			}
		}
		public void clearCollision()
		{
			// Leaves collision true, so the next createCollision call sees an empty array and
			// starts a new one-element array.
			co = new CollisionObject[0];
		}
		public void createCollisionRect(float x, float y, float width, float height)
		{
			// For later shapes the array is copied into one a slot longer, so shapes keep their
			// creation order.
			if (!collision || co.Length==0)
			{
				collision = true;
				co = new CollisionObject[1];
				co[0] = new CollisionObject();
				co[0].makeRect(x, y, width, height);
			}
			else
			{
				CollisionObject[] newco = new CollisionObject[co.Length + 1];
				for (int tempi = 0; tempi < co.Length; tempi++)
				{
					newco[tempi] = co[tempi];
				}
				co = null;
				co = newco;
				co[co.Length - 1] = new CollisionObject();
				co[co.Length - 1].makeRect(x, y, width, height);
			}
		}
		public void createCollisionCylinder(float x, float y, float radius)
		{
			if (!collision || co.Length == 0)
			{
				collision = true;
				co = new CollisionObject[1];
				co[0] = new CollisionObject();
				co[0].makeCylinder(x, y, radius);
			}
			else
			{
				CollisionObject[] newco = new CollisionObject[co.Length + 1];
				for (int tempi = 0; tempi < co.Length; tempi++)
				{
					newco[tempi] = co[tempi];
				}
				co = null;
				co = newco;
				co[co.Length - 1] = new CollisionObject();
				co[co.Length - 1].makeCylinder(x, y, radius);
			}
		}
		public Vector2 checkCollision(float fx, float fz, float ox, float oz)
		{
			
			// For these id and action pairs no shape is tested and Zero is returned.
			if (id == 3 || id==206)
			{
				if (action == 1){return Vector2.Zero;}
			}
			else if (id == 5)
			{
				if (action == 3){return Vector2.Zero;}
			}
			else if (id == 13)
			{if (action != 0) { return Vector2.Zero; }}

			Vector2 normal = Vector2.Zero;
			if (collision)
			{
				if(co.Length==1)
				{
					normal = co[0].checkCollision(fx, fz, ox, oz);
				}
				else
				{
					// Stops at the first shape that reports a nonzero normal, so earlier shapes
					// win where shapes overlap.
					for(int x=0;x<co.Length&& normal==Vector2.Zero;x++)
					{
						normal = co[x].checkCollision(fx, fz, ox, oz);
					}
				}
			}
			return normal;
		}
		public Vector2 checkCollisionCircle(float fx, float fz,float rad, float ox, float oz)
		{

			// Skips the same pairs as checkCollision, plus id 604 at action 1 once its animation
			// has finished.
			if (((id == 3 || id == 206) && action == 1) || (id == 5 && action == 3) || (id == 13 && action != 0) || (id==604 && action==1 && animationPlayer.isFinished()))
			{ return Vector2.Zero; }

			Vector2 normal = Vector2.Zero;
			if (collision)
			{
				if (co.Length == 1)
				{
					normal = co[0].checkCollisionCircle(fx, fz, rad, ox, oz);
				}
				else
				{
					for (int x = 0; x < co.Length && normal == Vector2.Zero; x++)
					{
						normal = co[x].checkCollisionCircle(fx, fz, rad, ox, oz);
					}
				}
			}
			return normal;
		}
	}
}
