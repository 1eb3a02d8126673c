/*
 * Plays a six-second intro. Additive layers fade in over two seconds while the bloom light
 * position moves down, a flickering cross-fade to the splash image follows, and then that image
 * fades out. update advances the time field, and draw reads it to choose the phase. After six
 * seconds update sets gamedata.mode to 1 and resets time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Labyrinth
{
	class SplashScreen
	{
		GameData gamedata;
		TimeSpan time;
		SpriteBatch spritebatch;
		BlendState customBlendState;
		Random rand;
		Texture2D splash,splash2, splashfront, splashback;
		BloomPostprocess.BloomComponent bloom;
		Vector2 lightPosition;
		public SplashScreen(GameData gdata, ContentManager content, SpriteBatch sbatch, ref BloomPostprocess.BloomComponent blm,ref BlendState cbs)
		{
			gamedata = gdata;
			splash = content.Load<Texture2D>("2D//splash");
			splash2 = content.Load<Texture2D>("2D//splash2");
			splashfront = content.Load<Texture2D>("2D//splash_alpha");
			splashback = content.Load<Texture2D>("2D//burst");
			spritebatch = sbatch;
			bloom = blm;
			// The bloom light position is in normalised screen units; start centres it at the
			// top and update then moves Y down with the fade.
			lightPosition = new Vector2(0.51f,0.08f);
			bloom.lightPosition = lightPosition;
			customBlendState = cbs;
			rand = new Random();
		}
		public void start()
		{
			time = new TimeSpan(0);
			// Resets the clock and puts the light at (0.5, 0) rather than the constructor's value.
			lightPosition = new Vector2(0.5f,0);
		}
		public void update(GameTime gametime)
		{
			time += gametime.ElapsedGameTime;
			if (time > TimeSpan.FromSeconds(6))
			{
				gamedata.mode = 1;
				time = new TimeSpan(0);
			}
			if (time < TimeSpan.FromSeconds(2))
			{
				// Goes from 0 to 1 over two seconds. At 1.5 s, 1500/2000 = 0.75 and light Y =
				// 0.75*250/720, about 0.26.
				float fadein = ((time.Seconds * 1000) + time.Milliseconds) / 2000f;
				lightPosition.Y = (fadein * 250 / 720);
				bloom.lightPosition = lightPosition;
			}
		}

		public void draw(GameTime gametime)
		{
			spritebatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
			spritebatch.GraphicsDevice.Clear(Color.Black);
			float change,slide = 250;
			if (time < TimeSpan.FromSeconds(2))
			{
				change = ((time.Seconds * 1000) + time.Milliseconds) / 2000f;
				// The burst slides from y = -358 at 0 s to -108 at 2 s.
				spritebatch.Draw(splashback, new Vector2(20, (change * slide - (slide + 108))), 
					new Color(1,1,1,change));
				spritebatch.Draw(splashfront, new Vector2(0,0), new Color(1,1,1,change));
			}
			else if(time  <  TimeSpan.FromSeconds(4))
			{
				// Goes from 0 to 1 between 2 and 4 s, so 3 s gives 3000/2000 - 1 = 0.5.
				change = (((time.Seconds * 1000) + time.Milliseconds) / 2000f)-1;
				spritebatch.Draw(splashback, new Vector2(20,(-108)), new Color(1, 1, 1, 1-change));
				spritebatch.Draw(splashfront, new Vector2(0,0), new Color(1, 1, 1, 1-change));
				// splash is chosen over splash2 with chance 0.02*t², which is 0.08 at 2 s and 0.32
				// at 4 s, so the flicker gets more frequent.
				if(rand.NextDouble()<.02*time.TotalSeconds*time.TotalSeconds)
					spritebatch.Draw(splash, new Vector2(0), new Color(1, 1, 1, change));
				else
					spritebatch.Draw(splash2, new Vector2(0), new Color(1, 1, 1, change));
			}
			else
			{
				// Fades splash from 1 at 4 s to 0 at 6 s, so 5 s gives 0.5.
				change = 1-(((time.Seconds-4) * 1000) + time.Milliseconds) / 2000f;
				spritebatch.Draw(splash, new Vector2(0), new Color(1, 1, 1, change));
			}
			spritebatch.End();
		}
	}
}
