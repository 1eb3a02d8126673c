/*
 * Runs a timed credits screen. update adds frame time to a shared timer, keeps song 2 requested
 * every frame, and just before 60 seconds sets gamedata.mode to 0, stops the sound and clears the
 * timer. draw reads the same timer to cross-fade two faint textures, fade a title in and out, and
 * scroll the credit lines upward. start clears the timer so a new showing begins at zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


namespace Labyrinth
{
    class Credits
    {
        TimeSpan time;
        SpriteFont font;
        SpriteBatch spritebatch;
        GameData gamedata;
        SoundManager soundManager;
        Texture2D ameliaback;
        Texture2D ameliafront;
        Awards awards;
        /// <summary>
        /// Both textures are loaded here once. The font, sprite batch, game data, sound manager and
        /// awards are held as given and shared with the caller.
        /// </summary>
        public Credits(SpriteFont f, SpriteBatch sbatch, GameData gdata, ref SoundManager sm, ContentManager cont,Awards wards)
        {
            font = f;
            spritebatch = sbatch;
            gamedata = gdata;
            soundManager = sm;
            ameliafront = cont.Load<Texture2D>("2D/effect3");
            ameliaback = cont.Load<Texture2D>("2D/effect5sm");
            awards = wards;
        }

        public void start()
        {
            time = new TimeSpan(0);
            
        }
        public void update(GameTime gametime)
        {
            // if credit sker längre än 60 sekunder, skicka tillbaka till menyn
            time += gametime.ElapsedGameTime;
            soundManager.playSong(2);
            soundManager.setWalkMode(0);
            soundManager.Update(Vector3.Zero, ref gametime);
            // 59.9 rather than 60 lets the last frame before a full minute still trigger the
            // return.
            if (time > TimeSpan.FromSeconds(59.9))
            {
                gamedata.mode = 0; // skicka tillbaka till menyn
                time = new TimeSpan(0);
                soundManager.Stop();
            }
        }
        private void drawString(string text,int spot)
        {
            // The text scrolls up 50 pixels per second from y = 900 + spot * 100. For spot 22 at
            // 59.9 seconds that is 3100 - 2995 = 105. The x offset uses text.Length, which counts
            // every line and newline of multi-line text.
            spritebatch.DrawString(font, text, new Vector2(640 - text.Length * 7, 900 + spot * 100-(float)time.TotalSeconds*50 ), Color.White);
        }
        public void draw(GameTime gametime)
        {
            // Additive blending means each texture's low alpha only brightens the black
            // background.
            spritebatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive);
            // Clearing after Begin still comes first, because the batch draws nothing until End.
            spritebatch.GraphicsDevice.Clear(Color.Black); // maka skärmen svart
            if (time.TotalSeconds < 10)
            {
                float fade = (float)time.TotalSeconds / 10;
                spritebatch.Draw(ameliafront, new Vector2(320, 0), new Color(1, 1, 1, fade * 0.08f));
            }
            else if (time.TotalSeconds < 45)
            {
                // Between 10 and 45 seconds the textures cross-fade. At 27.5 s, fade = 0.5 and
                // each texture is drawn at alpha 0.04.
                float fade = ((float)time.TotalSeconds - 10) / 35;
                spritebatch.Draw(ameliaback, new Vector2(320, 0), new Color(1, 1, 1, fade * 0.08f));
                spritebatch.Draw(ameliafront, new Vector2(320, 0), new Color(1, 1, 1, (1 - fade) * 0.08f));
            }
                else
            {
                
                spritebatch.Draw(ameliaback, new Vector2(320, 0), new Color(1, 1, 1, 0.08f));
            }
            


            // The title fades in over 0–3 s, holds over 3–6 s, fades out over 6–9 s and is not
            // drawn after that.
            if (time.TotalSeconds < 3)
            {
                float fade = (float)time.TotalSeconds / 3;
                spritebatch.DrawString(font, "Behold the Raven Queen", new Vector2(500, 300), new Color(fade,fade,fade,fade));
            }
            else if (time.TotalSeconds < 6)
            {
                spritebatch.DrawString(font, "Behold the Raven Queen", new Vector2(500, 300), Color.White);
            }
            else if (time.TotalSeconds < 9)
            {
                float fade = (9 - (float)time.TotalSeconds) / 3;
                spritebatch.DrawString(font, "Behold the Raven Queen", new Vector2(500, 300), new Color(fade, fade, fade, fade));
            }
                                                             

            // Slots are 100 pixels apart. Later entries skip slots (18, 20, 22) to leave room
            // below the six-line entry at slot 15.
            drawString("Project Lead\nSam Holloway", 0);
            drawString("Designer\nSam Holloway", 1);
            drawString("Programming\nSam Holloway", 2);
            drawString("Lead Artist\nSam Holloway", 3);
            drawString("Modeling\nSam Holloway", 4);
            drawString("Texturing\nSam Holloway", 5);
            drawString("Lighting\nSam Holloway", 6);
            drawString("Skinning\nSam Holloway", 7);
            drawString("Animating\nSam Holloway", 8);
            drawString("Model for Character\nNora Whitfield", 9);
            drawString("Model for Minotaur\nHimself", 10);
            drawString("Model Photography\nSam Holloway", 11);
            drawString("Audio Programming\nSam Holloway", 12);
            drawString("Sound Effects Recorded by\nPaul Dermott", 13);
            drawString("Music Written By\nEli Brandt", 14);
            drawString("Made With-\nXNA\nBlender\nGimp\nAudacity\nLots of tears, learning, and hard work", 15);

            drawString("Thanks for Playing!", 18);
            drawString("A Game By Quiet Lantern Games", 20);
            drawString("FIN", 22);

            // The active award is drawn inside the same batch, so it uses the additive blend too.
            awards.DrawActiveAward(spritebatch, false, gametime);

            spritebatch.End();

        }

        
    }
}
