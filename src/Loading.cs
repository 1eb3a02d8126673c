using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Labyrinth
{
    /// <summary>
    /// This class is used when the player is waiting for the next
    /// level in the completion of the game. Its a Crappy little loading
    /// screen just to pass time.
    /// </summary>
    class Loading
    {
        /// <summary>
        /// Shows up to four story lines for the level passed to reset, one at a time: each slides
        /// right, fades in, holds, then fades out before the next starts. done turns true after the
        /// last line has faded.
        /// </summary>
        private GraphicsDeviceManager graphics;
        private SpriteBatch spritebatch;
        private SpriteFont font;
        private TimeSpan time;
        private TimeSpan texttime;
        private int textline;
        private int level;
        public bool done;
        private Vector3 white;
        private Vector3 raven;
        /// <summary>
        /// Slide speed in pixels per second; the x offset grows for the whole life of a line.
        /// </summary>
        private const float textslide = 10.0f;
        /// <summary>
        /// Seconds added to a line's hold per character, so longer lines stay up longer.
        /// </summary>
        private const float lettertime = 0.15f;
        private const int textwidth = 18;

        /// <summary>
        /// Constructor for the Loading screen
        /// </summary>
        /// <param name="gr">
        /// Graphics Manager for setting up the rendering state
        /// </param>
        /// <param name="sb">
        /// Spritebatch for figuring out the drawing
        /// </param>
        /// <param name="fnt">
        /// SpriteFont object for writing text on the screen
        /// </param>
        public Loading(ref GraphicsDeviceManager gr, ref SpriteBatch sb, ref SpriteFont fnt)
        {
            graphics = gr;
            spritebatch = sb;
            time = new TimeSpan();
            // -1 matches no story case, so the default loading line shows until reset picks a
            // level.
            level = -1;
            font = fnt;
            done = false;
            texttime = new TimeSpan();
            // textline is 1-based and matches the lineid each drawString call passes.
            textline = 1;
            white = new Vector3(1.0f, 1.0f, 1.0f);
            raven = new Vector3(0.8f, 0.7f, 0.0f);
        }

        /// <summary>
        /// Resets the loading screen so the next level can be loaded
        /// </summary>
        /// <param name="lvl">
        /// Next level to wait for
        /// </param>
        public void reset(int lvl)
        {
            // Must be called before showing a new level's screen; it restarts both timers and the
            // line counter.
            done = false;
            time = new TimeSpan();
            level = lvl;
            texttime = new TimeSpan();
            textline = 1;
            done = false;
        }

        /// <summary>
        /// Updates the loading screen
        /// </summary>
        /// <param name="gameTime">
        /// Game Time object for timing
        /// </param>
        public void Update(GameTime gameTime)
        {
            // Only Update advances time; Draw reads it but never changes it, so the text stalls if
            // Update stops running.
            time += gameTime.ElapsedGameTime;
        }

        /// <summary>
        /// Draws the text on the screen
        /// </summary>
        /// <param name="text">
        /// String to display on the screen
        /// </param>
        /// <param name="x">
        /// x screen position to draw the text
        /// </param>
        /// <param name="y">
        /// y screen position to draw the text
        /// </param>
        /// <param name="seconds">
        /// Amount of seconds since the text was started
        /// </param>
        /// <param name="lineid">
        /// Lines are order specifically, this tells you where
        /// you are in the current screen
        /// </param>
        /// <param name="col">
        /// Color Object specifying the equiv of RGB for text
        /// </param>
        /// <returns>
        /// True when this string is done being drawn
        /// False while its currently being drawn
        /// </returns>
        private bool drawString(string text, int x, int y, double seconds, int lineid, ref Vector3 col)
        {
            // determine the x offset drawn fomr the start since its a slide effect
            float offset = textslide * (float)seconds;
            // fade alpha
            float alpha = 0.0f;
            // This local hides the done field; it reports only whether this line has just
            // finished, and the field is set in Draw. Lines not yet reached return false, and
            // lines already finished return true without drawing.
            bool done = false;
            // dont do anything if this string is next or its
            // not active yet
            if (seconds < 0.0 || textline < lineid)
                return false;
            // dont do anything if the string is already done
            else if (textline > lineid)
                return true;

            // check if the string is finished drawing or not
            if (seconds >= ( text.Length * lettertime + 2.0f ))
            {
                // re-calc alpha and clamp it
                alpha = 1.0f - ((float)seconds - (text.Length * lettertime + 2.0f)) / 4.0f;
                MathHelper.Clamp(alpha, 0.0f, 1.0f);
                // if alpha is zero or less, its all done faded
                if (alpha <= 0.1f)
                    done = true;
                else
                    spritebatch.DrawString(font, text, new Vector2(x + offset, y),
                        new Microsoft.Xna.Framework.Color(col.X * alpha, col.Y * alpha, col.Z * alpha, alpha));
            }
            else
            {
                // string hasnt even finished drawing yet, still increase alpha
                alpha = (float)seconds / 4.0f;
                // A line first fades in at 0.25 alpha per second for text.Length * lettertime + 2
                // seconds, then fades out over four seconds and counts as done at alpha 0.1. A
                // 20-character line: 5 s in, full at 4 s, done at 8.6 s.
                alpha = MathHelper.Clamp(alpha, 0.0f, 1.0f);
                // Colour is multiplied by alpha because BlendState.AlphaBlend in XNA 4 expects
                // premultiplied colour.
                spritebatch.DrawString(font, text, new Vector2(x + offset, y),
                    new Microsoft.Xna.Framework.Color(col.X * alpha, col.Y * alpha, col.Z * alpha, alpha));
            }

            // change to next line is done
            if (done)
            {
                // Recording texttime restarts the clock for the next line, since Draw passes time
                // minus texttime to every line after the first. texttime holds time as of the last
                // Update.
                textline++;
                texttime = time;
            }
            return done;
        }

        /// <summary>
        /// Draws the entire screen with all the loading text
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.Clear(new Microsoft.Xna.Framework.Color(0, 0, 0));
            // Each drawString call overwrites finished, so after the switch it holds only the last
            // line's result; earlier lines report true once passed, so finished turns true only when
            // the final line has faded. It also gates the wait message.
            bool finished = true;
            spritebatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            switch (level)
            {
                // Levels 1 to 10 each have four lines; any other level shows the single loading
                // line.
                case 1:
                    finished = drawString("\"Where am...?\"", 100, 200,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("\"How long have...  been trapped here?\"", 150, 300,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref white);
                    finished = drawString("\"The Tower... remember... must find the Tower.\"", 200, 400,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref white);
                    finished = drawString("Seek and find, young one...", 500, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 2:
                    finished = drawString("\"Cannot remember who... am.\"", 200, 200,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("I found her, found her...", 600, 300,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("\"Who said that?\"", 250, 400,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref white);
                    finished = drawString("Intelligent vessel, ready to learn...", 400, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 3:
                    finished = drawString("\"How much of this place have... seen?\"", 100, 200,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("\"Yet the Tower still lies buried in the Labyrinth.\"", 150, 350,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref white);
                    finished = drawString("Poor daughter, so confused...", 300, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref raven);
                    finished = drawString("Not as it seems, it seems...", 400, 300,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 4:
                    finished = drawString("\"Voice in my head...\"", 200, 200,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("What comes of disuse, decay?", 350, 350,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("\"Who is that?\"", 150, 150,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref white); 
                    finished = drawString("No light is left after darkness comes, comes...", 100, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 5:
                    finished = drawString("\"Memories slowly return of another place.\"", 200, 200,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("Must unlearn to learn...", 350, 250,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("\"A house, a garden, the Labyrinth and Tower?\"", 300, 400,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref white);
                    finished = drawString("Listen daughter, to my sweet, silent song...", 400, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 6:
                    finished = drawString("\"I... change. The Labyrinth, it...\"", 200, 200,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("Broken mind, filled with cracks...", 350, 350,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("All starts to decay, to decay...", 300, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref raven);
                    finished = drawString("\"It is shaping me, guiding me.\"", 200, 400,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref white);
                    break;
                case 7:
                    finished = drawString("Feel the hunters, they seek...", 200, 200,
                        time.TotalSeconds, 1, ref raven);
                    finished = drawString("\"My one friend...\"", 150, 400,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref white);
                    finished = drawString("Can't trust them, can't hope...", 350, 500,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref raven);
                    finished = drawString("Trust me, trust me...", 350, 200,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 8:
                    finished = drawString("\"They started it. Their fault...\"", 200, 400,
                        time.TotalSeconds, 1, ref white);
                    finished = drawString("Find strength in darkness...", 350, 200,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("\"Came to my house...\"", 250, 400,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref white);
                    finished = drawString("Find satisfaction in death...", 500, 600,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                case 9:
                    finished = drawString("Pain, Fear, Despair...", 400, 200,
                        time.TotalSeconds, 1, ref raven);
                    finished = drawString("Terror once more...", 300, 300,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("Take your gifts, my child...", 100, 100,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref raven);
                    finished = drawString("\"I am not who I once was.\"", 300, 360,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref white);
                    break;
                case 10:      
                    finished = drawString("Hear my voice, heed my instructions...", 100, 150,
                        time.TotalSeconds, 1, ref raven);
                    finished = drawString("I will teach you...", 150, 250,
                        time.TotalSeconds - texttime.TotalSeconds, 2, ref raven);
                    finished = drawString("And you will be my hand of darkness...", 150, 350,
                        time.TotalSeconds - texttime.TotalSeconds, 3, ref raven);
                    finished = drawString("Open your eyes. Welcome home...", 100, 600,
                        time.TotalSeconds - texttime.TotalSeconds, 4, ref raven);
                    break;
                default:
                    finished = drawString("Loading . . . . . . . . .   ", 200, 500,
                        time.TotalSeconds, 1, ref white);
                    break;
            }
            // tell player to wait if its taking a while
            if (time.TotalSeconds > 15.0)
                if (finished)
                    spritebatch.DrawString(font, "Still loading, please wait...",
                        new Vector2((float)(500f + (100.0 * Math.Cos(time.TotalSeconds))), 400f), Microsoft.Xna.Framework.Color.White);
            // The wait message above appears only after 15 seconds and after the last line has
            // faded, with x swinging between 400 and 600 along the cosine of elapsed time. Nothing
            // here clears done; only reset does.
            spritebatch.End();

            // if the completed text screen was just shown, signal done
            if (finished)
                done = true;
        }
    }
}
