/*
 * Shows one modal warning panel over the game. A caller picks a warning with SetMessage, then
 * calls Update and Draw each frame while IsMessage is true. A single clock drives both the
 * animation and the input. It runs from zero to just past one second while the panel grows in,
 * then holds while the message waits. Pressing A or B moves it to nine seconds, so the panel
 * shrinks away and clears itself at ten. The button pressed is recorded in the public result
 * field.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Labyrinth
{
    public class MessageBox
    {
        /// <summary>
        /// This is the caller's batch, shared here. Draw opens and closes its own Begin/End pair on
        /// it, so Draw must not be called while the caller already has the batch begun.
        /// </summary>
        private SpriteBatch spritebatch;
        /// <summary>
        /// The caller's blend state, passed to Begin for every sprite and string drawn in Draw.
        /// </summary>
        BlendState customBlendState;

        /// <summary>
        /// None means no panel is showing. IsMessage tests for it, and Update sets it back to None
        /// when the fade-out finishes.
        /// </summary>
        public enum Warnings{ None, NoProfile, NoMemory, ErrorLoad, ErrorSave, Startup, TrialOver, TrialStart, ContentError, LowSpace, NoSignPurchase, Upgrade1 }
        private Warnings warning;

        private SpriteFont font;
        private Texture2D back, buttonA, buttonB;

        /// <summary>
        /// Seconds since SetMessage. It is the one clock for both the grow and fade in Draw and the
        /// input gating in Update, and it resets to zero on SetMessage and when the panel closes.
        /// </summary>
        private TimeSpan time;

        public enum Result { None, Back, Continue }
        /// <summary>
        /// Starts as None, but SetMessage does not reset it. It keeps Back or Continue from an
        /// earlier panel until another button press overwrites it.
        /// </summary>
        public Result result;

        /// <summary>
        /// Loads the panel background and both button images by content path. The font, batch and
        /// blend state are used as passed in.
        /// </summary>
        public MessageBox(ContentManager cont, ref SpriteBatch sb, ref SpriteFont sf, ref BlendState cbs)
        {
            this.spritebatch = sb;
            this.warning = Warnings.None;
            this.result = Result.None;

            this.font = sf;
            this.back = cont.Load<Texture2D>("2D/menu/challengeBack");
            buttonA = cont.Load<Texture2D>("2D/control/xboxControllerButtonA");
            buttonB = cont.Load<Texture2D>("2D/control/xboxControllerButtonB");

            this.customBlendState = cbs;
        }

        public bool IsMessage() { return (this.warning != Warnings.None); }

        /// <summary>
        /// Restarting the clock at zero makes every new message replay the grow-in, even if another
        /// message was still on screen.
        /// </summary>
        public void SetMessage(Warnings warn)
        {
            this.warning = warn;
            this.time = new TimeSpan();
        }

        public void Update(GameTime gameTime, PlayerIndex api, GamePadState gpad)
        {
            // The clock only runs during the grow-in and the fade-out. At 60 frames a second it
            // ticks 0, 0.0167 and so on up to about 1.017, the first value over 1. It then holds
            // there until a button press moves it to 9.
            if(this.time.TotalSeconds <= 1 || this.time.TotalSeconds >= 9)
            { 
                this.time += gameTime.ElapsedGameTime;
                // At ten seconds the fade is done: the warning clears, so IsMessage turns false,
                // and the clock returns to zero for the next message.
                if (this.time.TotalSeconds >= 10) { this.warning = Warnings.None; this.time = new TimeSpan(); }
            }

            // Buttons are ignored for the first second. A button already down when the panel opens
            // has no effect until the grow-in ends.
            if (this.time.TotalSeconds >= 1)
            {
                // Either button jumps the clock to 9, which lets Update run it again and starts
                // the one-second fade-out in Draw. A is checked first, so pressing both reports
                // Continue.
                if (gpad.IsButtonDown(Buttons.A)) { result = Result.Continue; this.time = new TimeSpan(0, 0, 9); }
                else if (gpad.IsButtonDown(Buttons.B)) { this.time = new TimeSpan(0, 0, 9); result = Result.Back; }
            }
        }

        public void Draw(GameTime gameTime)
        {
            float scale = 1;
            // Scale factor: 0.5 s gives scale 0.5 (half size, half alpha); from 1 s up to 9 s it
            // stays 1.
            if (this.time.TotalSeconds < 2) { scale = (float)Math.Min(this.time.TotalSeconds, 1); }
            else if (this.time.TotalSeconds >= 9) { scale = 10f - (float)this.time.TotalSeconds; } 

            // Sprites are drawn in the order of these calls, background first, so the text and
            // button icon land on top of it.
            spritebatch.Begin(SpriteSortMode.Immediate, customBlendState);

            // Centred on 640,360, the middle of a 1280x720 screen; width and height follow scale,
            // so the box grows from and shrinks into the centre.
            spritebatch.Draw(back, new Rectangle(640 - (int)(scale * back.Width / 2), 360 - (int)(scale * back.Height / 2), (int)(scale * back.Width), (int)(scale * back.Height)), new Color(1f, 1f, 1f, scale));
            // Text and buttons appear only at full size; scale is exactly 1 only on the held
            // stretch, since the grow-in clamps to 1 and the fade-out starts at 9 s.
            if (scale == 1)
            {
                // Fixed pixel positions on the 1280x720 layout. The Continue label sits left of
                // the A icon, on the same row.
                spritebatch.Draw(buttonA, new Rectangle(860, 500, 32, 32), Color.White);
                spritebatch.DrawString(font, "Continue", new Vector2(720, 500), Color.Black);
                // Every warning shares the background and the Continue prompt. Only these lines
                // differ, each starting at x 260 on rows 100 pixels apart.
                switch (this.warning)
                {
                    case Warnings.Startup:
                        spritebatch.DrawString(font, "This game automatically saves after each level.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "The first level you play will load extra content.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "Every level will load faster after the first.", new Vector2(260, 400), Color.Black);
                        break;

                    case Warnings.ErrorLoad:
                        spritebatch.DrawString(font, "There was an error loading your saved game data.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "Make sure the selected memory device is connected.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "You may Back out to the title screen to retry loading.", new Vector2(260, 400), Color.Black);
                        break;

                    case Warnings.ErrorSave:
                        spritebatch.DrawString(font, "There was an error saving your saved game data.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "Please double check the selected memory device.", new Vector2(260, 300), Color.Black);
                        break;

                    case Warnings.NoMemory:
                        spritebatch.DrawString(font, "You did not select a memory device.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "You will be unable to save your game progress.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "You may Back out to the title screen to reselect a memory device.", new Vector2(260, 400), Color.Black);
                        break;

                    case Warnings.NoProfile:
                        spritebatch.DrawString(font, "You did not select a Gamer Profile.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "You will be unable to save your game progress.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "You may Back out to the title screen to re-sign in.", new Vector2(260, 400), Color.Black);
                        break;

                    case Warnings.TrialOver:
                        spritebatch.DrawString(font, "You have reached the end of this game trial!", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "You may buy the full version from the XBox Marketplace.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "Thanks for playing!", new Vector2(260, 400), Color.Black);
                        break;

                    case Warnings.TrialStart:
                        spritebatch.DrawString(font, "Trial mode can only access the first 2 levels,", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "and the in-game map will be fully revealed.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "Get the full version on the Marketplace!", new Vector2(260, 400), Color.Black);
                        break;

                    case Warnings.ContentError:
                        spritebatch.DrawString(font, "Error loading content from XBox.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "Please press A and wait while we retry.", new Vector2(260, 300), Color.Black);
                        break;

                    case Warnings.LowSpace:
                        spritebatch.DrawString(font, "The device you selected is very low on space.", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "Your game may not save.", new Vector2(260, 300), Color.Black);
                        break;

                    case Warnings.NoSignPurchase:
                        spritebatch.DrawString(font, "You must sign in before you can purchase the game!", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "You may buy the full version from the XBox Marketplace.", new Vector2(260, 300), Color.Black);
                        break;

                    case Warnings.Upgrade1:
                        spritebatch.DrawString(font, "Welcome to Labyrinth, Patch 1.1!", new Vector2(260, 200), Color.Black);
                        spritebatch.DrawString(font, "Patch 1.1 incldues graphical updates and bug fixes.", new Vector2(260, 300), Color.Black);
                        spritebatch.DrawString(font, "Check out Award, Exploration, and 1st-person features!", new Vector2(260, 400), Color.Black);
                        break;
                }

            }
            // Closes the batch this method began, so the caller can begin the shared batch again
            // afterwards.
            spritebatch.End();

        }
    }
}
