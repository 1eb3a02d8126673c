/*
 * Keeps a fixed pool of 128 particles, each drawn with one model from a list loaded through the
 * ContentManager. launchParticles revives dead slots with a random start around a point.
 * updateParticles applies gravity, wind, drag and spin each frame, and kills particles below Y =
 * -1 or more than 40 units away horizontally. A renderer walks the pool by index through
 * getNumParticles and getParticleData. modelkey indexes both modeladdress and modelarr, which are
 * always replaced together.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SkinnedModelWin;
namespace Labyrinth
{
	class ParticleManager
	{
		private Particle[] particles;
		Random rand;
		private Model[] modelarr;
		private String[] modeladdress;
		Matrix work;
		ContentManager content;
		public ParticleManager(ref ContentManager cont)
		{
			content = cont;
			// The pool never grows, so launches beyond the free slots are dropped.
			particles = new Particle[128];
			for (int x = 0; x < particles.Length; x++)
			{
				particles[x] = new Particle();
			}
			rand = new Random();
			modeladdress = new string[8];
			modeladdress[0]="models/tiles/leaf1";
			modeladdress[1]="models/leaf2";
			modeladdress[2]="models/objects/500/flower_white_particle";
			modeladdress[3]="models/objects/500/flower_orange_particle";
			modeladdress[4]="models/objects/500/flower_purple_particle";
			modeladdress[5]="models/objects/pollen";
			modeladdress[6] = "models/objects/parts/darkstar";
			modeladdress[7] = "models/objects/parts/smoke";
			modelarr = new Model[8];
			for (int x = 0; x < modeladdress.Length; x++)
			{
				modelarr[x] = content.Load<Model>(modeladdress[x]);
			}
		}
		/// <summary>
		/// Added to vertical speed on every update, not scaled by frame time.
		/// </summary>
		float gravity=-0.03f;
		public void setGravity(float g)
		{
			gravity = g;
		}
		/// <summary>
		/// Fraction of horizontal speed removed per update, 1% here.
		/// </summary>
		float drag=0.01f;
		private float distanceIgnoreY(Vector3 a, Vector3 b)
		{
			return (float)(Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Z - b.Z) * (a.Z - b.Z)));
		}
		public int getNumParticles()
		{
			return particles.Length;
		}
		public bool getParticleData(int particlenum, ref Model model, ref Matrix matrix, ref Vector3 vec, ref int pid)
		{
			if (particles[particlenum].alive)
			{
				// pid holds 1100 plus the model key. The model is reassigned only when the key
				// changes, so a caller passing the same model and pid across particles keeps the
				// loaded model. The matrix is the rotation (yaw Y, pitch X, roll Z) followed by
				// the translation.
				if (pid != 1100+particles[particlenum].modelkey)
				{
					pid = 1100+particles[particlenum].modelkey;
					model = modelarr[particles[particlenum].modelkey];
				}
				vec.X = particles[particlenum].position.X;
				vec.Y = particles[particlenum].position.Y;
				vec.Z = particles[particlenum].position.Z;
				Matrix.CreateFromYawPitchRoll(particles[particlenum].rotation.Y, particles[particlenum].rotation.X, particles[particlenum].rotation.Z, out work);
				Matrix.CreateTranslation(ref particles[particlenum].position, out matrix);
				Matrix.Multiply(ref work, ref matrix, out matrix);
				return true;
			}
			else
			{
				return false;
			}
		}
		public void launchParticles(int num, Vector3 position, float spread, Vector3 winddir)
		{
			// Fills the first free slots from index 0 until num is used up.
			for (int x = 0; x < particles.Length && num > 0; x++)
			{
				if (!particles[x].alive)
				{
					num--;
					// Picks only model 0 or 1.
					particles[x].modelkey = rand.Next(2);
					// Each axis gets a uniform offset in [-spread, spread), so spread 2 puts X
					// between position.X - 2 and position.X + 2.
					particles[x].position = new Vector3(position.X + (float)rand.NextDouble() * 2 * spread-spread, position.Y + (float)rand.NextDouble() * 2 * spread-spread, position.Z + (float)rand.NextDouble() * 2 * spread-spread);
					particles[x].rotation = particles[x].rotationspeed = Vector3.Zero;
					particles[x].rotationspeed.X = (float)rand.NextDouble() * winddir.X / 4;
					particles[x].rotationspeed.Z = (float)rand.NextDouble() * winddir.Z / 4;
					particles[x].speed = new Vector3(winddir.X * 8, (float)rand.NextDouble() * spread / 8, winddir.Z * 8);
					particles[x].alive = true;
				}
			}
		}
		public void launchParticles(int num, String address, Vector3 position, float randLimit, Vector3 winddir)
		{
			int number = -1;
			// Matches by substring, and the first entry that contains address wins, so "smoke"
			// matches the preloaded smoke model. If nothing matches, the address is loaded and
			// appended, and its index is the old length.
			for (int x = 0; x < modeladdress.Length && number == -1; x++)
			{
				if (modeladdress[x].Contains(address))
				{
					number = x;
				}
			}
			if (number == -1)
			{
				number = modeladdress.Length;
				string[] newstring = new string[number + 1];
				Model[] newmodel = new Model[number + 1];
				for (int a = 0; a < modeladdress.Length; a++)
				{
					newstring[a] = modeladdress[a];
					newmodel[a] = modelarr[a];
				}
				newstring[number] = address;
				newmodel[number] = content.Load<Model>(address);
				modelarr = newmodel;
				modeladdress = newstring;
			}
			for (int x = 0; x < particles.Length && num > 0; x++)
			{
				if (!particles[x].alive)
				{
					num--;
					particles[x].modelkey = number;
					particles[x].position = new Vector3(position.X + (float)rand.NextDouble() * 2 * randLimit - randLimit, position.Y + (float)rand.NextDouble() * 2 * randLimit - randLimit, position.Z + (float)rand.NextDouble() * 2 * randLimit - randLimit);
					particles[x].rotation = particles[x].rotationspeed = Vector3.Zero;
					// Here wind is halved, vertical speed goes up to randLimit/2, and there is no
					// spin.
					particles[x].speed = new Vector3(winddir.X / 2, (float)rand.NextDouble() * randLimit / 2, winddir.Z / 2);
					particles[x].alive = true;
				}
			}
		}
		public void updateParticles(GameTime gameTime,Vector3 position,Vector3 winddir,float windstr)
		{
			float sec = (float)(gameTime.ElapsedGameTime.TotalSeconds);
			// Particle is a class, so changes inside foreach update the pool entries.
			foreach (Particle p in particles)
			{
				if (p.alive)
				{
					// The cull check runs before movement, so a particle culled here is not moved
					// in this frame.
					if (p.position.Y < -1 || distanceIgnoreY(p.position,position)>40)
					{
						p.alive = false;
						continue;
					}
					// sec is frame time, so the cosine stays near 1. At sec 0.016 and windstr 0.5,
					// about 0.0167 - 0.03 = -0.0133 is added.
					p.speed.Y += (float)(Math.Cos(sec * (windstr + 0.5f)) / 60) + gravity;
					p.speed.X += ((float)(Math.Cos(sec*winddir.X+p.position.X))+winddir.X)/60;
					p.speed.Z += ((float)(Math.Cos(sec*winddir.Z+p.position.Z))+winddir.Z)/60;
					p.speed.X -= drag*p.speed.X;
					p.speed.Z -= drag*p.speed.Z;
					// Spin around Y comes from the current speed.
					p.rotationspeed.Y = 8*(float)(Math.Sin(sec/16))*p.speed.Y+(p.speed.X+p.speed.Z)/16;
					// Position and rotation advance by their speeds times frame seconds.
					p.position += p.speed*sec;
					p.rotation += p.rotationspeed*sec;
				}
			}
		}
		private class Particle
		{
			public Vector3 position;
			public Vector3 speed;
			public Vector3 rotation;
			public Vector3 rotationspeed;
			public float weight;
			public int modelkey;
			public bool alive;
			public Particle()
			{
				alive = false;
				position = speed = rotation = rotationspeed = Vector3.Zero;
				weight = 1f;
				modelkey = -1;
			}
		}
	}
}
