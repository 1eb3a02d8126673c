/*
 * Runs the game's front-end screens: a title screen, a main menu, and sub-screens for starting an
 * adventure, picking a challenge map, browsing journal entries and awards, and setting up an
 * exploration level with a seed. LoadContent loads textures, fills a 200-slot particle pool,
 * builds the menu items and then calls Start to reset state. Each frame, Update advances shared
 * TimeSpan clocks, reads the active gamepad and moves between screens through the integer
 * menumode. Draw renders that same state, with fades worked out from the clocks. The menu is left
 * by setting tomode, fading out for two seconds and then writing tomode into gamedata.mode.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BloomPostprocess;

namespace Labyrinth
{
    /// <summary>
    /// Screen numbers held in menumode: 0 title, 1 main menu, 2 and 10 adventure start, 3 challenge
    /// grid, 4 awards, 6 journal grid, 7 a single journal entry, 8 waiting for sign-in, 9 waiting
    /// for storage selection, 11 exploration, 12 seed keyboard open.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Written into currentlevel and currentAdventure when a new adventure starts, and used by
        /// Continue when the saved level is outside 1 to 10.
        /// </summary>
        private const int startingLevel = 1;

        private GraphicsDeviceManager graphics;
        private GraphicsDevice graphicsdevice;
        private ContentManager Content;
        private SpriteBatch spritebatch;
        private GameData gamedata;
        private StorageComponent storagecomponent;
        private Rectangle drawrect;
        private BloomComponent bloom;
        private SoundManager soundManager;
        private BlendState customBlendState;
        private Journal journal;
        private Awards awards;

        private Texture2D adventureBack;
        private Texture2D challengeBack;
        private Texture2D awardBack;
        private Texture2D paper;
        private Texture2D frame;
        private Texture2D framefocus;
        private Texture2D background;
        private Texture2D amanda;
        private Texture2D sky;
        private Texture2D menuvines;
        private Texture2D[] mvsteps;
        private Texture2D border;
        private Texture2D borderflowers;
        private Texture2D white;
        private Texture2D buttonA;
        private Texture2D buttonB;
        private SpriteFont font;

        /// <summary>
        /// Set once a press has been handled. It clears only when every direction, both sticks and
        /// the Start, A and B buttons are all released, so a held button acts once.
        /// </summary>
        private bool keydown;
        /// <summary>
        /// time runs from Start and drives particle bursts and the vine scroll. animtime restarts
        /// on each navigation, so the highlighted item's sway begins again from zero.
        /// </summary>
        private TimeSpan time, animtime;
        /// <summary>
        /// fadetime counts up after tomode is set and ends the menu at two seconds. fadeeffect
        /// counts down from two seconds when a sub-screen opens, and Draw turns what remains into a
        /// 0 to 1 fade-in.
        /// </summary>
        private TimeSpan fadetime, fadeeffect;
        /// <summary>
        /// Time spent on the current screen, used for the opening vine animation. The confirm
        /// buttons are ignored until it passes three seconds.
        /// </summary>
        private TimeSpan introtime;
        /// <summary>
        /// Value of time at which the vine scroll started; zero means it has not been latched yet.
        /// </summary>
        private TimeSpan vinesoffset;
        /// <summary>
        /// Game mode to switch to after the fade-out, or -1 while the menu stays up.
        /// </summary>
        private int tomode;
        /// <summary>
        /// Number of whole Update calls to skip, set after a system guide screen is opened.
        /// </summary>
        private int tick;
        private int menumode;
        /// <summary>
        /// Main menu entries. The index is the value of choice in mode 1 and the case number in
        /// Update's main menu switch, so the order must match that switch.
        /// </summary>
        public MenuItem[] options;
        private MenuItem[] difficulties;
        private MenuItem start;
        /// <summary>
        /// Row on the current sub-screen: 0 or 1 on the two-row screens, 0 to 2 on the challenge
        /// grid, 0 to 4 on the journal grid.
        /// </summary>
        private int selected;
        /// <summary>
        /// Column: the main menu entry index, 0 to 3 on the challenge and journal grids, and 0 or 1
        /// for the exploration map type.
        /// </summary>
        private int choice;
        private MenuItem normal, hard;
        private MenuItem yesstart, nostart;
        private MenuItem web;
        /// <summary>
        /// Text shown in the seed box. GetXboxInput and the mode 12 check rewrite it as a number
        /// string.
        /// </summary>
        private string seedstring;

        private Random random;
        private Particle[] particles;
        private Texture2D[] particletex;

        /// <summary>
        /// A drawable entry. DrawMenuItem shows img when text is empty and otherwise draws text at
        /// (x, y).
        /// </summary>
        public struct MenuItem
        {
            public string text;
            public Texture2D img;
            public int x, y;
            public int tomode;
            public int tag;
            public bool enabled;

            /// <summary>
            /// Defaults are empty text, position (1,1), no target mode and enabled.
            /// </summary>
            public void Reset()
            {
                text = "";
                x = y = 1;
                tomode = -1;
                tag = 0;
                enabled = true;
            }
        }

        /// <summary>
        /// One pooled particle. alive marks a slot as in use, and texid indexes particletex, so it
        /// must stay within 0 to 3.
        /// </summary>
        private struct Particle
        {
            public float x, y;
            public float angle;
            public float mass;
            public Vector2 speed;
            public bool alive;
            public int texid;

            public void Reset()
            {
                x = y = 0;
                angle = 0;
                mass = 1;
                alive = false;
                texid = 0;
                speed = new Vector2(0,0);
            }
        }

        /// <summary>
        /// Only stores the shared services. Nothing is loaded until LoadContent, which must run
        /// before Update or Draw.
        /// </summary>
        public Menu(ContentManager cnt, GraphicsDeviceManager grp, GameData gd, GraphicsDevice grd, StorageComponent sc, Rectangle rect, ref BloomComponent blm, ref SoundManager sm, ref BlendState cbs, ref Journal jrnl, Awards wards)
        {
            Content = cnt;
            graphics = grp;
            gamedata = gd;
            graphicsdevice = grd;
            storagecomponent = sc;
            drawrect = rect;
            bloom = blm;
            soundManager = sm;
            customBlendState = cbs;
            journal = jrnl;
            awards = wards;
        }

        /// <summary>
        /// Must run once before the first Update or Draw. It creates the sprite batch, loads every
        /// texture the draw methods index into, fills the particle pool, and ends by calling Start.
        /// </summary>
        public void LoadContent()
        {
            // The seed box starts at "0", which the exploration screen describes as meaning a
            // randomized seed.
            seedstring = "0";
            spritebatch = new SpriteBatch(graphicsdevice);

            background = Content.Load<Texture2D>("2D\\menu\\back");
            amanda = Content.Load<Texture2D>("2D\\menu\\amanda");
            sky = Content.Load<Texture2D>("2D\\menu\\sky");
            font = Content.Load<SpriteFont>("GameFont");
            adventureBack = Content.Load<Texture2D>("2D\\menu\\adventureBack");
            challengeBack = Content.Load<Texture2D>("2D\\menu\\challengeBack");
            awardBack = Content.Load<Texture2D>("2D\\menu\\awardBack");
            paper = Content.Load<Texture2D>("2D\\menu\\paper");
            framefocus = Content.Load<Texture2D>("2D\\menu\\frame");
            frame = Content.Load<Texture2D>("2D\\menu\\frameoff");

            menuvines = Content.Load<Texture2D>("2D\\menu\\menuvines");
            border = Content.Load<Texture2D>("2D\\menu\\border");
            borderflowers = Content.Load<Texture2D>("2D\\menu\\borderflowers");
            white = Content.Load<Texture2D>("2D\\white");

            buttonA = Content.Load<Texture2D>("2D\\control\\xboxControllerButtonA");
            buttonB = Content.Load<Texture2D>("2D\\control\\xboxControllerButtonB");

            // Eight growth frames for one vine tile; DrawMenuVines picks among them in eighths.
            mvsteps = new Texture2D[8];
            mvsteps[0] = Content.Load<Texture2D>("2D\\menu\\menuvines_step1");
            mvsteps[1] = Content.Load<Texture2D>("2D\\menu\\menuvines_step2");
            mvsteps[2] = Content.Load<Texture2D>("2D\\menu\\menuvines_step3");
            mvsteps[3] = Content.Load<Texture2D>("2D\\menu\\menuvines_step4");
            mvsteps[4] = Content.Load<Texture2D>("2D\\menu\\menuvines_step5");
            mvsteps[5] = Content.Load<Texture2D>("2D\\menu\\menuvines_step6");
            mvsteps[6] = Content.Load<Texture2D>("2D\\menu\\menuvines_step7");
            mvsteps[7] = Content.Load<Texture2D>("2D\\menu\\menuvines_step8");

            // Four particle textures. Every launchParticle call passes an index from 0 to 3 into
            // this array.
            particletex = new Texture2D[4];
            particletex[0] = Content.Load<Texture2D>("2D\\menu\\particle1");
            particletex[1] = Content.Load<Texture2D>("2D\\menu\\particle2");
            particletex[2] = Content.Load<Texture2D>("2D\\menu\\particle3");
            particletex[3] = Content.Load<Texture2D>("2D\\menu\\particle4");

            // Fixed-size pool. launchParticle reuses the first dead slot and drops the launch if
            // all 200 slots are alive.
            particles = new Particle[200];
            for (int i = 0; i < 200; i++)
            {
                particles[i] = new Particle();
                particles[i].Reset();
            }

            start = new MenuItem();
            start.Reset();
            start.img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            start.text = "PRESS START";
            start.x = 600;
            start.y = 500;

            // On the adventure screen these two items sit over the frames drawn at y 395 and 455.
            // selected 1 highlights the lower frame, which is next to Normal at y 460.
            normal = new MenuItem();
            normal.Reset();
            normal.text = "Normal";
            normal.x = 150;
            normal.y = 460;
            hard = new MenuItem();
            hard.Reset();
            hard.text = "Hard";
            hard.x = 150;
            hard.y = 400;
            // Back and Begin take the same two positions on screen 10, so selected 1 highlights
            // the lower frame next to Begin.
            nostart = new MenuItem();
            nostart.Reset();
            nostart.text = "Back";
            nostart.x = 150;
            nostart.y = 400;
            yesstart = new MenuItem();
            yesstart.Reset();
            yesstart.text = "Begin";
            yesstart.x = 150;
            yesstart.y = 460;
            // Drawn on the adventure screen only when every collectible is complete.
            web = new MenuItem();
            web.Reset();
            web.text = "www.studio.example/game.html";
            web.x = 350;
            web.y = 600;



            random = new Random();

            // The y positions alternate between 538 and 558, so the entries zigzag along the vine
            // strip drawn at y 548.
            options = new MenuItem[7];

            options[0] = new MenuItem();
            options[0].Reset();
            options[0].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[0].text = "Adventure";
            options[0].tomode = 3;
            options[0].x = 140;
            options[0].y = 538;

            options[1] = new MenuItem();
            options[1].Reset();
            options[1].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[1].text = "Continue";
            options[1].tomode = 2;
            options[1].x = 300;
            options[1].y = 558;

            options[2] = new MenuItem();
            options[2].Reset();
            options[2].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[2].text = "Challenges";
            options[2].tomode = 4;
            options[2].x = 480;
            options[2].y = 538;

            options[3] = new MenuItem();
            options[3].Reset();
            options[3].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[3].text = "Journal";
            options[3].tomode = -1;
            options[3].x = 680;
            options[3].y = 558;

            options[4] = new MenuItem();
            options[4].Reset();
            options[4].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[4].text = "Awards";
            options[4].tomode = 11;
            options[4].x = 780;
            options[4].y = 538;

            options[5] = new MenuItem();
            options[5].Reset();
            options[5].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[5].text = "Exploration";
            options[5].x = 940;
            options[5].y = 558;

            options[6] = new MenuItem();
            options[6].Reset();
            options[6].img = Content.Load<Texture2D>("2D\\menu\\placeholder");
            options[6].text = "Exit";
            options[6].tomode = 5;
            options[6].x = 1100;
            options[6].y = 538;

            Start();
        }

        /// <summary>
        /// Returns the menu to the title screen with every clock at zero. It can only turn Continue
        /// and Challenges on; Update turns them off when Start is pressed on the title or when
        /// storage is loaded.
        /// </summary>
        public void Start()
        {
            menumode = 0;
            choice = 0;
            selected = 0;
            tomode = -1;
            time = new TimeSpan(0);
            animtime = new TimeSpan(0);
            introtime = new TimeSpan(0);
            fadeeffect = new TimeSpan(0);
            vinesoffset = new TimeSpan();
            tick = 0;
            if (gamedata.beaten > 0)
            {
                options[2].enabled = true;
            }
            if (gamedata.currentlevel > 0)
            {
                options[1].enabled = true;
            }
        }

        /// <summary>
        /// Reads one direction per call, checked in the order right, left, up, down; a stick pushed
        /// past 0.8 counts like the pad. Any direction plays a click, restarts animtime and sets
        /// keydown, even if the current screen ignores that axis. Returns whether a direction was
        /// seen, and Update stores that in keydown so the next move needs a release first.
        /// </summary>
        private bool updateSelection(GamePadState gpad)
        {
            int dx = 0;
            int dy = 0;
            if (gpad.DPad.Right == ButtonState.Pressed || gpad.ThumbSticks.Left.X > 0.8)
            { dx = 1; soundManager.playSoundEffect("Click", Vector3.Zero); }
            else if (gpad.DPad.Left == ButtonState.Pressed || gpad.ThumbSticks.Left.X < -0.8)
            { dx = -1; soundManager.playSoundEffect("Click", Vector3.Zero); }
            else if (gpad.DPad.Up == ButtonState.Pressed || gpad.ThumbSticks.Left.Y > 0.8)
            { dy = 1; soundManager.playSoundEffect("Click", Vector3.Zero); }
            else if (gpad.DPad.Down == ButtonState.Pressed || gpad.ThumbSticks.Left.Y < -0.8)
            { dy = -1; soundManager.playSoundEffect("Click", Vector3.Zero); }

            if (dx != 0)
            {
                animtime = new TimeSpan(0);
                keydown = true;
                if (menumode == 1)
                {
                    // Skips disabled entries and wraps at both ends. For example, moving right
                    // from Adventure (0) with Continue disabled lands on Challenges (2). At least
                    // one entry must stay enabled or this loop never ends.
                    do
                    {
                        choice += dx;
                        if (choice >= options.Length)
                        {
                            choice = 0;
                        }
                        if (choice < 0)
                        {
                            choice = options.Length - 1;
                        }
                    }
                    while (!options[choice].enabled);
                }
                else if (menumode == 3 || menumode == 6)
                {
                    // In C#, % keeps the sign of the left operand, so -1 % 4 is -1; the fix-up
                    // turns that into 3, wrapping to the last column.
                    choice = (choice + dx) % 4;
                    if (choice < 0)
                    { choice += 4; }
                }
                else if (menumode == 11)
                {
                    // Any horizontal press toggles the exploration map type between 0 and 1,
                    // whichever way it points.
                    choice = (1 + choice) % 2;
                    if (choice < 0)
                    {
                        choice = 1;
                    }
                }
            }
            if (dy != 0)
            {
                animtime = new TimeSpan(0);
                keydown = true;
                // On the two-row screens the row wraps between 0 and 1 in either direction.
                if (menumode == 2 || menumode == 10)
                {
                    selected += dy;
                    if (selected < 0)
                    {
                        selected = 1;
                    }
                    if (selected > 1)
                    {
                        selected = 0;
                    }
                }
                else if (menumode == 6)
                {
                    // Up gives dy 1, so subtracting moves toward row 0. For example, up from row 0
                    // gives -1, which becomes 4, the bottom of the five journal rows.
                    selected = (selected - dy) % 5;
                    if (selected < 0)
                    { selected += 5; }
                }
                else if (menumode == 3)
                {
                    // Same wrapping as the journal, but over the three challenge rows.
                    selected = (selected - dy) % 3;
                    if (selected < 0)
                    { selected += 3; }
                }
                else if (menumode == 11)
                {
                    // Row 0 is the map type and row 1 is the seed box.
                    selected = (selected + dy) % 2;
                    if (selected < 0) { selected = 1; }
                }
            }

            if (dx != 0 || dy != 0)
            { return true; }
            return false;
        }

        /// <summary>
        /// Claims the first dead slot, so lower slots are reused first. mass scales how strongly
        /// gravity and spin act on the particle in updateParticles, and type must index
        /// particletex.
        /// </summary>
        private void launchParticle(int type, float x, float y, Vector2 spd, float mass)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                if (!particles[i].alive)
                {
                    particles[i].alive = true;
                    particles[i].angle = 0;
                    particles[i].mass = mass;
                    particles[i].speed = spd;
                    particles[i].texid = type;
                    particles[i].x = x;
                    particles[i].y = y;

                    break;
                }
            }
        }

        /// <summary>
        /// Moves each live particle by one step, with motion scaled by frame time. Particles past x
        /// -20, x 1280 or y 800 are freed. There is no upper limit, so a rising particle stays
        /// alive until it falls back or leaves sideways.
        /// </summary>
        private void updateParticles(GameTime gameTime)
        {
            Vector2 gravity = new Vector2(0, (0.9f));
            // Elapsed milliseconds divided by 100; for example, a 16 ms frame gives 0.16.
            float et = gameTime.ElapsedGameTime.Milliseconds / 100.0f;
            float displ;
            for (int i = 0; i < particles.Length; i++)
            {
                if (particles[i].alive)
                {
                    if (particles[i].x < -20 || particles[i].x > 1280 || particles[i].y > 800)
                    {
                        particles[i].alive = false;
                        continue;
                    }
                    // An extra downward push that grows with x: 0 at x 0 and about sin(20/(50π)) ≈
                    // 0.127 at x 1280. Unlike gravity it is added on every call and is not scaled
                    // by et.
                    displ = (float)Math.Sin((40.0f / 2) * (particles[i].x / 1280) / (50 * (float)Math.PI));

                    // gravity.X is zero, so horizontal speed never changes after launch.
                    particles[i].speed.X += gravity.X * et * particles[i].mass;
                    // For example, mass 0.8 at et 0.16 adds 0.8*0.9*0.16*0.8 ≈ 0.092, plus displ,
                    // to the vertical speed.
                    particles[i].speed.Y += (0.8f) * gravity.Y * et * particles[i].mass + displ;
                    particles[i].x += particles[i].speed.X * et;
                    // Vertical movement is stretched by 1.5 compared with horizontal movement.
                    particles[i].y += (1.5f) * particles[i].speed.Y * (et);
                    // Heavier particles spin faster, and the random factor keeps the spin uneven.
                    particles[i].angle += particles[i].mass * ((float)random.NextDouble()) / 8;
                }
            }
        }
        protected void GetXboxInput(IAsyncResult r)
        {
            // Text that is not a number is turned into a seed through its string hash, so any word
            // gives a seed. The seed string is then rewritten to show the number actually used.
            // A cancelled keyboard returns null and keeps the seed string shown before.
            seedstring = Guide.EndShowKeyboardInput(r) ?? seedstring;
            if(!Int32.TryParse(seedstring, out gamedata.seed))
            {
                gamedata.seed = seedstring.GetHashCode();
            }
            seedstring = gamedata.seed.ToString();
            // Returns to the exploration screen from mode 12 once the keyboard has delivered its
            // text.
            menumode = 11;
        }

        /// <summary>
        /// Advances one frame. Nothing else runs while tick counts down or a system guide screen is
        /// showing. Screens 0, 8 and 9 handle their own input and return early. All other screens
        /// go through the light drift, particles, fade-out check, navigation, confirm and B
        /// handling, in that order.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (tick > 0)
            { --tick; return; }
            if (Guide.IsVisible)
            { return; }

            time += gameTime.ElapsedGameTime;
            animtime += gameTime.ElapsedGameTime;
            // The intro clock stops while a message box is up, so the vine animation and the
            // three-second input lock wait for it to close. Off the title it stops counting at
            // three seconds; on the title it keeps counting and is reset when Start is pressed.
            if (!storagecomponent.mbox.IsMessage())
            {
                if (introtime.TotalSeconds < 3 || menumode == 0)
                {
                    introtime += gameTime.ElapsedGameTime;
                }
            }
            // fadeeffect can drop below zero by one frame; the draw code treats that as fully
            // faded in.
            if (fadeeffect > TimeSpan.Zero) { fadeeffect -= gameTime.ElapsedGameTime; }
            // Only the active player's pad navigates; the title screen checks all four pads.
            GamePadState gpad = GamePad.GetState(gamedata.activePlayerIndex);

            if (menumode == 0)
            {
                // The light is held near the top centre on the title; the menu screens drift it
                // instead.
                bloom.lightPosition.X = 0.5f;
                bloom.lightPosition.Y = 0.03f;
                if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Start) ||
                    GamePad.GetState(PlayerIndex.Two).IsButtonDown(Buttons.Start) ||
                    GamePad.GetState(PlayerIndex.Three).IsButtonDown(Buttons.Start) ||
                    GamePad.GetState(PlayerIndex.Four).IsButtonDown(Buttons.Start))
                {
                    // If several pads hold Start, the lowest player index wins.
                    if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Start))
                    { gamedata.activePlayerIndex = PlayerIndex.One; }
                    else if (GamePad.GetState(PlayerIndex.Two).IsButtonDown(Buttons.Start))
                    { gamedata.activePlayerIndex = PlayerIndex.Two; }
                    else if (GamePad.GetState(PlayerIndex.Three).IsButtonDown(Buttons.Start))
                    { gamedata.activePlayerIndex = PlayerIndex.Three; }
                    else if (GamePad.GetState(PlayerIndex.Four).IsButtonDown(Buttons.Start))
                    { gamedata.activePlayerIndex = PlayerIndex.Four; }
                    // Changing player resets the storage state chosen for the previous player.
                    if (storagecomponent.activePlayerIndex != gamedata.activePlayerIndex)
                    {
                        storagecomponent.activePlayerIndex = gamedata.activePlayerIndex;
                        storagecomponent.resetGamer();
                    }

                    menumode = 1;

                    // If sign-in or storage is missing, this opens the guide UI and moves to a
                    // waiting screen. tick 10 skips the next ten updates before that screen polls.
                    if (!storagecomponent.signedin)
                    {
                        storagecomponent.SignIn();
                        menumode = 8;
                        tick = 10;
                    }
                    else if (!storagecomponent.memorySelected)
                    {
                        storagecomponent.PickMemory();
                        menumode = 9;
                        tick = 10;
                    }
                    if (!Guide.IsTrialMode)
                    {
                        awards.Authenticate();
                    }
                    // Restarts the intro clock, so the vines grow again and confirm waits three
                    // seconds on the main menu.
                    introtime = new TimeSpan(0);

                    keydown = true;
                    // The main menu hides Challenges until the game has been beaten, and hides
                    // Continue unless a level past 1 is saved.
                    if (gamedata.beaten == 0)
                    {
                        options[2].enabled = false;
                    }
                    if (gamedata.currentlevel <= 1)
                    {
                        options[1].enabled = false;
                    }
                }
                else
                { updateParticles(gameTime); }
                return;
            }
            else if (menumode == 8)
            {
                // Polled on each update once the guide is closed. Success moves on to storage
                // selection; failure returns to the main menu with a warning unless a message is
                // already showing.
                storagecomponent.SignIn();
                if (storagecomponent.signedin)
                {
                    storagecomponent.SignIn();
                    storagecomponent.PickMemory();
                    tick = 10;
                    menumode = 9;
                    return;
                }
                else
                {
                    menumode = 1;
                    if (!storagecomponent.mbox.IsMessage())
                    {
                        storagecomponent.mbox.SetMessage(MessageBox.Warnings.NoProfile);
                    }
                }
                return;
            }
            else if (menumode == 9)
            {
                // Once a storage device is chosen, the save is loaded and both optional entries
                // are set from the loaded data, on or off.
                storagecomponent.PickMemory();
                if (storagecomponent.memorySelected)
                {
                    menumode = 1;
                    storagecomponent.load();
                    if (Guide.IsTrialMode)
                    {
                        storagecomponent.mbox.SetMessage(MessageBox.Warnings.TrialStart);
                    }
                    if (gamedata.beaten == 0)
                    {
                        options[2].enabled = false;
                    }
                    else
                    {
                        options[2].enabled = true;
                    }
                    if (gamedata.currentlevel <= 1)
                    {
                        options[1].enabled = false;
                    }
                    else
                    {
                        options[1].enabled = true;
                    }
                }
                else
                {
                    menumode = 1;
                    if (!storagecomponent.mbox.IsMessage())
                    {
                        storagecomponent.mbox.SetMessage(MessageBox.Warnings.NoMemory);
                    }
                }
                return;
            }

            // The light drifts left 0.001 per update and wraps from -0.25 to 1.25, so one sweep
            // takes 1500 updates. Draw places the sky from this value.
            bloom.lightPosition.X -= 0.001f;
            if (bloom.lightPosition.X < -0.25)
            {
                bloom.lightPosition.X = 1.25f;
            }

            updateParticles(gameTime);

            // Spawns only during about the first 10 ms of each half second of time, and then only
            // one time in three.
            if (time.Milliseconds % 500 < 10 && random.Next(3) == 1)
            {
                if (gamedata.beaten > 0)
                {
                    // Each test draws a new random number. After the game is beaten, type 1 has
                    // about a 34% chance, type 3 about 0.66*0.67 ≈ 44%, and type 2 about 22%.
                    // Before that, types 1 and 3 each have half.
                    if (random.NextDouble() > 0.66)
                    {
                        // Launched at the right edge with y between 150 and 650, moving left and
                        // up. Type 1 is lighter and slower than types 2 and 3.
                        launchParticle(1, 1260, 500 * ((float)random.NextDouble()) + 150,
                            new Vector2(-10f * ((float)random.NextDouble()) - 13f, -15 * ((float)random.NextDouble()) - 10f), 0.4f);
                    }
                    else if (random.NextDouble() > 0.33)
                    {
                        launchParticle(3, 1260, 500 * ((float)random.NextDouble()) + 150,
                            new Vector2(-30f * ((float)random.NextDouble()) - 15f, -15 * ((float)random.NextDouble()) - 10f), 0.8f);
                    }
                    else
                    {
                        launchParticle(2, 1260, 500 * ((float)random.NextDouble()) + 150,
                            new Vector2(-30f * ((float)random.NextDouble()) - 15f, -15 * ((float)random.NextDouble()) - 10f), 0.8f);
                    }
                }
                else
                    if (random.NextDouble() > 0.5)
                    {
                        launchParticle(1, 1260, 500 * ((float)random.NextDouble()) + 150,
                            new Vector2(-10f * ((float)random.NextDouble()) - 13f, -15 * ((float)random.NextDouble()) - 10f), 0.4f);
                    }
                    else
                    {
                        launchParticle(3, 1260, 500 * ((float)random.NextDouble()) + 150,
                            new Vector2(-30f * ((float)random.NextDouble()) - 15f, -15 * ((float)random.NextDouble()) - 10f), 0.8f);
                    }
            }

            // While fading out, the menu only counts fadetime. After two seconds, gamedata.mode
            // takes the target and Start resets the menu for its next use.
            if (tomode >= 0)
            {
                fadetime += gameTime.ElapsedGameTime;
                if (fadetime.Seconds >= 2)
                {
                    gamedata.mode = tomode;
                    Start();
                }
                return;
            }
            else if (!keydown)
            {
                // keydown is false here, so any direction both moves the cursor and latches
                // keydown.
                keydown = updateSelection(gpad);
            }
            else if (gpad.IsButtonUp(Buttons.DPadDown) && gpad.IsButtonUp(Buttons.DPadUp)
                && gpad.IsButtonUp(Buttons.DPadLeft) && gpad.IsButtonUp(Buttons.DPadRight)
                && gpad.ThumbSticks.Left.Length() < 0.2 && gpad.ThumbSticks.Right.Length() < 0.2
                && gpad.IsButtonUp(Buttons.Start) && gpad.IsButtonUp(Buttons.A)
                && gpad.IsButtonUp(Buttons.B))
            {
                // Everything is released, so the next press can act.
                keydown = false;
            }

            // A and Start share the confirm action. It is accepted only after the three-second
            // intro, and once per press.
            if (introtime.TotalSeconds > 3)
            {
                if (gpad.Buttons.Start == ButtonState.Pressed || gpad.Buttons.A == ButtonState.Pressed)
                {
                    if (!keydown)
                    {
                        keydown = true;
                        switch (menumode)
                        {
                            case 1:
                                switch (choice)
                                {
                                    // Adventure opens screen 10 (Back/Begin) until
                                    // challengesComplete is true, and screen 2 with two difficulty
                                    // items after that.
                                    case 0:     //adventure
                                        if (!gamedata.challengesComplete())
                                        {
                                            menumode = 10;
                                            // Each sub-screen opens with a two-second fade-in:
                                            // fadeeffect is counted down in Update and turned into
                                            // 0 to 1 in Draw.
                                            fadeeffect = new TimeSpan(0, 0, 2);
                                            selected = 0;
                                        }
                                        else
                                        {
                                            menumode = 2;
                                            fadeeffect = new TimeSpan(0, 0, 2);
                                            selected = 0;
                                        }
                                        break;
                                    case 1:     //continue
                                        tomode = 2;
                                        fadetime = new TimeSpan(0);
                                        // A saved level outside 1 to 10 restarts from the first
                                        // level.
                                        if (gamedata.currentlevel < 1 || gamedata.currentlevel > 10)
                                        {
                                            gamedata.currentlevel = startingLevel;
                                        }
                                        break;
                                    case 2:     //challenges
                                        menumode = 3;
                                        selected = 0;
                                        choice = 0;
                                        fadeeffect = new TimeSpan(0, 0, 2);
                                        break;
                                    case 3:     //journal
                                        menumode = 6;
                                        selected = 0;
                                        choice = 0;
                                        fadeeffect = new TimeSpan(0, 0, 2);
                                        break;
                                    case 4:     //awards
                                        // In trial mode, a gamer allowed to purchase gets the
                                        // marketplace and tick grows by 20. Otherwise the screen
                                        // drops to mode 0 and a warning is set.
                                        if (Guide.IsTrialMode)
                                        {
                                            SignedInGamer s = Gamer.SignedInGamers[gamedata.activePlayerIndex];
                                            if (s != null && s.Privileges.AllowPurchaseContent)
                                            {
                                                tick += 20;
                                                Guide.ShowMarketplace(gamedata.activePlayerIndex);
                                            }
                                            else
                                            {
                                                menumode = 0;
                                                storagecomponent.mbox.SetMessage(MessageBox.Warnings.NoSignPurchase);
                                            }
                                        }
                                        // tick is 0 on entry here, because Update returns while it
                                        // is positive. So tick < 20 holds unless the marketplace
                                        // branch just ran.
                                        if (tick < 20)  //if the message to navigate to marketplace has not been made
                                        {
                                            menumode = 4;
                                            selected = choice = 0;
                                            fadeeffect = new TimeSpan(0, 0, 2);
                                        }
                                        break;
                                    case 5:     //exploration
                                        menumode = 11;
                                        selected = choice = 0;
                                        fadeeffect = new TimeSpan(0, 0, 2);
                                        break;
                                    case 6:     //exit
                                        tomode = 5;
                                        fadetime = new TimeSpan(0);
                                        break;
                                }
                                break;
                            // Starting a new adventure resets the level and the adventure to 1.
                            // selected 1, the lower frame next to Normal, gives difficulty 0; the
                            // other row gives 1.
                            case 2://adventure

                                tomode = 3;
                                fadetime = new TimeSpan(0);
                                gamedata.currentlevel = startingLevel;
                                gamedata.currentAdventure = startingLevel;
                                if (selected == 1)
                                {
                                    gamedata.difficulty = 0;
                                }
                                else
                                {
                                    gamedata.difficulty = 1;
                                }
                                break;
                            case 3://challenges

                                tomode = 4;
                                fadetime = new TimeSpan(0);
                                // Copies currentlevel into currentAdventure before currentlevel is
                                // replaced by the map number, 1 + column + 4 * row. For example,
                                // column 2 in row 1 gives map 7, matching the label DrawChallenges
                                // prints.
                                gamedata.currentAdventure = gamedata.currentlevel;
                                gamedata.currentlevel = 1 + (choice + 4 * selected);
                                break;
                            case 6://journal

                                // An entry opens only if its item is collected. The index is row *
                                // 4 + column, 0 to 19 over the 4 by 5 grid.
                                if (!gamedata.collectibles[selected * 4 + choice])
                                { break; }
                                menumode = 7;
                                fadeeffect = new TimeSpan(0, 0, 2);
                                break;
                            case 10:
                                // Begin, the lower frame, starts at difficulty 0; the upper Back
                                // row returns to the main menu.
                                if (selected == 1)
                                {
                                    tomode = 3;
                                    fadetime = new TimeSpan(0);
                                    gamedata.currentlevel = startingLevel;
                                    gamedata.currentAdventure = startingLevel;
                                    gamedata.difficulty = 0;
                                }
                                else
                                {
                                    menumode = 1;
                                }
                                break;
                            case 11:        //exploration
                                // Row 0 leaves the menu to game mode 7 or 8, depending on the map
                                // type. Row 1 opens the system keyboard, and its callback,
                                // GetXboxInput, returns to screen 11.
                                if (selected == 0)
                                {
                                    tomode = 7 + choice;
                                    fadetime = new TimeSpan(0);
                                    gamedata.difficulty = 0;
                                }
                                else if (selected == 1)
                                {                               
                                    menumode = 12;
                                    Guide.BeginShowKeyboardInput(gamedata.activePlayerIndex, "Level Seed", "Enter a seed to be used to generate a random Labyrinth.", seedstring, GetXboxInput, null);
                                    // Skips 20 updates while the keyboard comes up.
                                    tick = 20;
                                }
                                break;
                            case 12:
                                // Confirm pressed while still on screen 12 rechecks the seed text:
                                // anything that is not a number becomes 0, and the exploration
                                // screen returns.
                                if (!Int32.TryParse(seedstring, out gamedata.seed))
                                {
                                    gamedata.seed = 0;
                                    seedstring = "0";
                                }
                                menumode = 11;
                                break;
                        }
                    }
                }
            }

            // B backs out one level. Returning to the main menu puts choice on the entry that
            // opened the screen: 2 for Challenges, 4 for Awards, 3 for Journal, 5 for Exploration.
            if (gpad.IsButtonDown(Buttons.B) && !keydown)
            {
                keydown = true;
                switch (menumode)
                {
                    case 1:
                        menumode = 0;
                        break;
                    case 2:
                    case 10:
                        menumode = 1;
                        choice = 0;
                        break;
                    case 3:
                        menumode = 1;
                        choice = 2;
                        break;
                    case 4:
                        menumode = 1;
                        choice = 4;
                        break;
                    case 6:
                        menumode = 1;
                        choice = 3;
                        break;
                    // Leaving an entry keeps selected and choice, so the journal grid keeps its
                    // cursor.
                    case 7:
                        menumode = 6;
                        break;
                    case 11:
                        menumode = 1;
                        choice = 5;
                        break;
                    case 12:
                        menumode = 11;
                        break;

                }
            }

            // Reached only when no earlier return fired, so the song and the sound manager are not
            // updated here on title, waiting or fade-out frames.
            if (menumode != 0)
            {
                soundManager.playSong(2);
            }
            soundManager.Update(Vector3.Zero, ref gameTime);
        }

        /// <summary>
        /// Items with empty text draw their image. Text items are drawn twice: first a black shadow
        /// offset by 2 pixels at half alpha, then the text tinted by fade. The origin shifts text 7
        /// pixels left per character and 10 pixels down (63 pixels for the nine letters of
        /// Adventure), and angle rotates the text about that point.
        /// </summary>
        private void DrawMenuItem(MenuItem mi, float fade, float angle)
        {
            if (mi.text == "")
            {
                spritebatch.Draw(mi.img, new Vector2(mi.x, mi.y), new Color(fade, fade, fade));
            }
            else
            {
                spritebatch.DrawString(font, mi.text, new Vector2(mi.x + 2, mi.y + 2), new Color(0, 0, 0, fade / 2), angle, new Vector2(mi.text.Length * 7.0f, -10), 1, 0, 0);
                spritebatch.DrawString(font, mi.text, new Vector2(mi.x, mi.y), new Color(fade, fade, fade), angle, new Vector2(mi.text.Length * 7.0f, -10), 1, 0, 0);
            }
        }

        /// <summary>
        /// Every particle rotates about the centre of particletex[0], so the other three textures
        /// turn about that same point.
        /// </summary>
        private void DrawParticles(float fade)
        {
            foreach (Particle p in particles)
            {
                if (p.alive)
                {
                    spritebatch.Draw(
                        particletex[p.texid],
                        new Vector2(p.x, p.y), null, new Color(1,1,1, fade), p.angle,
                         new Vector2(particletex[0].Width / 2, particletex[0].Height / 2),
                        1.0f, 0, 0);
                }
            }
        }

        /// <summary>
        /// Draws the row of vine tiles at y 548. During the first three seconds on the main menu it
        /// grows eight 175-pixel tiles from left to right. After that it scrolls nine full tiles to
        /// the right, wrapping every five seconds.
        /// </summary>
        private void DrawMenuVines(float fade)
        {
            // The scroll runs from 0 to 175 pixels over each 5 seconds, 35 pixels per second. That
            // is one tile width, so jumping back to 0 looks seamless.
            int scroll = (int)(((time.TotalSeconds - vinesoffset.TotalSeconds) % 5) * 175.0 / 5.0);

            if (introtime.Seconds < 3 && menumode == 1)
            {
                // amt is the fraction, 0 to 1, of the three-second intro. amt * 8 is how many
                // tiles have started, and the fraction left for the front tile picks one of the
                // eight growth frames. For example, at 1.6 s amt ≈ 0.533 and amt*8 ≈ 4.27: tiles 0
                // to 3 are full, and tile 4 has part 0.27 and draws mvsteps[2].
                float amt = (introtime.Seconds * 1000 + introtime.Milliseconds) / 3000f;
                for (int i = 0; i <= amt * 8; i++)
                {
                    float part = amt * 8 - i;
                    if (part < .125)
                    {
                        spritebatch.Draw(mvsteps[0], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < .250)
                    {
                        spritebatch.Draw(mvsteps[1], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < .375)
                    {
                        spritebatch.Draw(mvsteps[2], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < .5)
                    {
                        spritebatch.Draw(mvsteps[3], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < .625)
                    {
                        spritebatch.Draw(mvsteps[4], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < .75)
                    {
                        spritebatch.Draw(mvsteps[5], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < .875)
                    {
                        spritebatch.Draw(mvsteps[6], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else if (part < 1)
                    {
                        spritebatch.Draw(mvsteps[7], new Vector2(1165 - 175 * (7 - i), 548), new Color(fade, fade, fade));
                    }
                    else
                    {
                        spritebatch.Draw(menuvines, new Vector2(1165 - ((7 - i) * 175), 548), new Color(fade, fade, fade));
                    }
                    // Sparks rise from the growth front, with one chance in three for each drawn
                    // tile on each frame.
                    if (random.Next(3) == 1)
                    {
                        launchParticle(0, amt * 1260, 540 + random.Next(30),
                            new Vector2(-4f * ((float)random.NextDouble()) - 2f, -20 * ((float)random.NextDouble()) - 10f), 1f);
                    }
                }
                // Keeps the highlighted entry's sway at rest until the intro ends.
                animtime = TimeSpan.Zero;
            }
            else if (menumode != 0)
            {
                // Latched on the first frame after the intro, so scrolling starts from offset 0;
                // Start clears it for the next visit.
                if (vinesoffset.TotalSeconds == 0)
                {
                    vinesoffset = time;
                    scroll = (int)(((time.TotalSeconds - vinesoffset.TotalSeconds) % 5) * 175.0 / 5.0);
                }
                // Nine tiles from x -235 to 1165, 175 pixels apart, cover the screen width for any
                // scroll from 0 to 175.
                spritebatch.Draw(menuvines, new Rectangle(465 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(290 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(115 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(-60 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(-235 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(640 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(815 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(990 + scroll, 548, 175, 84), new Color(fade, fade, fade));
                spritebatch.Draw(menuvines, new Rectangle(1165 + scroll, 548, 175, 84), new Color(fade, fade, fade));
            }
        }

        /// <summary>
        /// While fade is below 1, the panel slides up from 60 pixels lower (the border from 90) as
        /// it fades in, and the flowers appear over the second half. Once faded in, the 4 by 3 grid
        /// shows map i + 4j + 1 for column i and row j. Completed maps get two particle icons
        /// beside their frame, others get a warm tint, and the cursor cell uses the focused frame
        /// and gives off sparks.
        /// </summary>
        private void DrawChallenges(float fade, GameTime gameTime)
        {
            if (fade < 1)
            {
                int offset = (int)(60 * (1 - fade));
                spritebatch.Draw(border, new Vector2(504, 470 + 1.5f * offset), new Color(1, 1, 1, fade));
                if (fade >= 0.5f)
                {
                    // Flower alpha runs from 0 to 1 as fade goes from 0.5 to 1.
                    spritebatch.Draw(borderflowers, new Vector2(504, 470 + 1.5f * offset), new Color(1, 1, 1, 2 * (fade - 0.5f)));
                }
                spritebatch.Draw(challengeBack, new Vector2(220, 70 + offset), new Color(1, 1, 1, fade));
                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (gamedata.challenges[i + 4 * j])
                        {
                            spritebatch.Draw(particletex[0], new Vector2(300+168*i, 130+120*j+offset), new Color(0.5f,0.5f,0.5f, fade));
                            spritebatch.Draw(particletex[0], new Vector2(476+168*i, 130+120*j+offset), new Color(0.5f, 0.5f, 0.5f, fade));
                            spritebatch.Draw(frame, new Vector2(304 + 168 * i, 100 + 120* j + offset), Color.White);
                        }
                        else
                        {
                            spritebatch.Draw(frame, new Vector2(304 + 168 * i, 100 + 120 * j + offset), new Color(1f, 0.8f, 0.6f, 0.8f*fade));
                        }
                    }
                }
            }
            else
            {
                spritebatch.Draw(borderflowers, new Vector2(504, 470), Color.White);

                spritebatch.Draw(challengeBack, new Vector2(220, 70), Color.White);

                for (int i = 0; i < 4; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        if (selected == j && choice == i)
                        {
                            if (gamedata.challenges[i + 4 * j])
                            {
                                spritebatch.Draw(particletex[0], new Vector2(300 + 168 * i, 130 + 120 * j), Color.White);
                                spritebatch.Draw(particletex[0], new Vector2(476 + 168 * i, 130 + 120 * j), Color.White);
                                spritebatch.Draw(framefocus, new Vector2(304 + 168 * i, 100 + 120 * j), Color.White); 
                                spritebatch.DrawString(font, "Map " + (i + j * 4 + 1), new Vector2(324 + 168 * i, 110 + 120 * j), Color.White);
                                // Holding the left trigger past 0.8 forces a spark on every frame;
                                // otherwise one frame in ten gets one. Holding the right trigger
                                // adds type-3 sparks on about half of the other frames.
                                if (random.Next(10) == 1 || GamePad.GetState(gamedata.activePlayerIndex).Triggers.Left > 0.8f)
                                {
                                    launchParticle(0, 300 + 64 + 168 * i, 110 + 120 * j,
                                        new Vector2(-4f * ((float)random.NextDouble()) - 2f, -10 * ((float)random.NextDouble()) - 5f), 1f);
                                }
                                else if (random.Next(2) == 1)
                                {
                                    if (GamePad.GetState(gamedata.activePlayerIndex).Triggers.Right > 0.8f)
                                    {
                                        launchParticle(3, 300 + 64 + 168 * i, 110 + 120 * j,
                                            new Vector2(-4f * ((float)random.NextDouble()) - 2f, -10 * ((float)random.NextDouble()) - 5f), 1f);
                                    }
                                }
                            }
                            else
                            {
                                spritebatch.Draw(framefocus, new Vector2(304 + 168 * i, 100 + 120 * j), new Color(1, 0.8f, 0.6f, 0.8f));                              
                                spritebatch.DrawString(font, "Map "+(i + j * 4 + 1), new Vector2(324 + 168 * i, 110 + 120 * j), Color.White);  
                                if (random.Next(10) == 1 || GamePad.GetState(gamedata.activePlayerIndex).Triggers.Left > 0.8f)
                                {
                                    launchParticle(0, 300 + 64 + 168 * i, 110 + 120 * j,
                                        new Vector2(-4f * ((float)random.NextDouble()) - 2f, -10 * ((float)random.NextDouble()) - 5f), 1f);
                                }
                                else if (random.Next(2) == 1)
                                {
                                    if (GamePad.GetState(gamedata.activePlayerIndex).Triggers.Right > 0.8f)
                                    {
                                        launchParticle(3, 300 + 64 + 168 * i, 110 + 120 * j,
                                            new Vector2(-4f * ((float)random.NextDouble()) - 2f, -10 * ((float)random.NextDouble()) - 5f), 1f);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (gamedata.challenges[i + 4 * j])
                            {
                                spritebatch.Draw(particletex[0], new Vector2(300 + 168 * i, 130 + 120 * j), Color.Gray);
                                spritebatch.Draw(particletex[0], new Vector2(476 + 168 * i, 130 + 120 * j), Color.Gray);
                                spritebatch.Draw(frame, new Vector2(304 + 168 * i, 100 + 120 * j), Color.White);
                                spritebatch.DrawString(font, "Map " + (i + j * 4 + 1), new Vector2(324 + 168 * i, 110 + 120 * j), Color.Black);
                            }
                            else
                            {
                                spritebatch.Draw(frame, new Vector2(304 + 168 * i, 100 + 120 * j), new Color(1, 0.8f, 0.6f, 0.8f));
                                spritebatch.DrawString(font, "Map " + (i + j * 4 + 1), new Vector2(324 + 168 * i, 110 + 120 * j), Color.Black);
                            }
                        }
                    }
                }
            }
        }
        private void DrawAwards(float fade, GameTime gameTime)
        {
            if (fade < 1)
            {
                // During the fade-in only the backdrop is drawn, rising from 60 pixels lower; the
                // awards appear once the fade is finished.
                int offset = (int)(60 * (1 - fade));
                spritebatch.Draw(awardBack, new Vector2(40, 30 + offset), new Color(1, 1, 1, fade));
            }
            else
            {
                spritebatch.Draw(awardBack, new Vector2(40, 30), Color.White);
                // Award ids are powers of two, from 1 to 131072, laid out down each of three
                // columns of six rows.
                int award = 1;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {                   
                        awards.DrawAward(spritebatch, award, 80 + i*380, 64 + j*76, false, true);   
                        // For example, column 1, row 0 gets 2^6 = 64.
                        award *= 2;
                    }
                }
            }
        }

        /// <summary>
        /// While fading in, only the backdrop and flowers appear. Afterwards it shows the
        /// exploration level, an XP bar, the two map types and the seed box, and highlights the row
        /// held in selected.
        /// </summary>
        private void DrawExploration(float fade, GameTime gameTime, float angle)
        {        
            if (fade < 1) 
            {
                int offset = (int)(60 * (1 - fade));
                if (fade >= 0.5f)
                {
                    spritebatch.Draw(borderflowers, new Vector2(604, 470 + 1.5f * offset), new Color(1, 1, 1, 2 * (fade - 0.5f)));
                }
                spritebatch.Draw(challengeBack, new Vector2(220, 70 + offset), new Color(1, 1, 1, fade));
            }
            else
            {
                // This branch runs only at fade 1 or above, with fade carried as alpha in both
                // colours.
                Color clr = new Color(1, 1, 1, fade);
                Color dkclr = new Color(0, 0, 0, fade);
                spritebatch.Draw(borderflowers, new Vector2(604, 470), clr);
                spritebatch.Draw(challengeBack, new Vector2(220, 70), clr);
                spritebatch.DrawString(font, "Exploration Level:     " + gamedata.GetExplorationLevel(), new Vector2(334, 120), dkclr);
                spritebatch.DrawString(font, "XP:", new Vector2(314, 200), dkclr);
                Rectangle newrect = new Rectangle(370, 200, 600, 40);
                spritebatch.Draw(white, newrect, new Color(0.7f, 1f, 0.75f, fade));
                // Four 6-pixel strips of the white texture form a black frame just inside the
                // rectangle.
                spritebatch.Draw(white, new Rectangle(newrect.X, newrect.Y, newrect.Width, 6), dkclr);
                spritebatch.Draw(white, new Rectangle(newrect.X, newrect.Y, 6, newrect.Height), dkclr);
                spritebatch.Draw(white, new Rectangle(newrect.X, newrect.Y + newrect.Height - 6, newrect.Width, 6), dkclr);
                spritebatch.Draw(white, new Rectangle(newrect.X + newrect.Width - 6, newrect.Y, 6, newrect.Height), dkclr);
                int xp = gamedata.GetXP();
                int maxxp = gamedata.GetMaxXP();
                // The fill width is the 588-pixel inner width times xp/maxxp; for example, 150 of
                // 300 XP gives 294 pixels. The bar is 12 pixels high, centred on the box at y 214
                // to 226.
                newrect = new Rectangle(newrect.Left + 6, newrect.Top + newrect.Height / 2 - 6, (int)((newrect.Width - 12) * ((float)xp / maxxp)), 12);
                spritebatch.Draw(white, newrect, new Color(0, 1, 0, fade));
                spritebatch.DrawString(font, xp.ToString() + "/" + maxxp.ToString(), new Vector2(640, 200), dkclr);

                spritebatch.DrawString(font, "Seed:", new Vector2(314, 300), dkclr);
                spritebatch.DrawString(font, "0 means a randomized seed will be used.", new Vector2(340, 342), dkclr);
                newrect = new Rectangle(450, 300, 400, 40);
                // On row 0, the chosen map type is drawn with a shadow and the sway angle, and the
                // other is drawn flat. Row 1 leaves both flat and tints the seed box yellow.
                if (selected == 0)
                {
                    if (choice == 0)
                    {
                        spritebatch.DrawString(font, "Simple Map", new Vector2(482, 402), dkclr, angle, new Vector2(96f, 0), 1, 0, 0);
                        spritebatch.DrawString(font, "Simple Map", new Vector2(480, 400), clr, angle, new Vector2(96f, 0), 1, 0, 0);
                        spritebatch.DrawString(font, "Complex Map", new Vector2(700, 400), dkclr, 0, new Vector2(96, 0), 1, 0, 0);
                    }
                    else if (choice == 1)
                    {
                        spritebatch.DrawString(font, "Complex Map", new Vector2(702, 402), dkclr, angle, new Vector2(96, 0), 1, 0, 0);
                        spritebatch.DrawString(font, "Complex Map", new Vector2(700, 400), clr, angle, new Vector2(96, 0), 1, 0, 0);
                        spritebatch.DrawString(font, "Simple Map", new Vector2(480, 400), dkclr, 0, new Vector2(96f, 0), 1, 0, 0);
                    }
                    spritebatch.Draw(white, newrect, new Color(0.8f, 0.8f, 0.8f, fade));
                }
                else if (selected == 1)
                {
                    spritebatch.DrawString(font, "Simple Map", new Vector2(480, 400), dkclr, 0, new Vector2(96f, 0), 1, 0, 0);
                    spritebatch.DrawString(font, "Complex Map", new Vector2(700, 400), dkclr, 0, new Vector2(96, 0), 1, 0, 0);
                    spritebatch.Draw(white, newrect, new Color(1, 1, 0.7f, fade));
                }
                spritebatch.Draw(white, new Rectangle(newrect.X, newrect.Y, newrect.Width, 6), dkclr);
                spritebatch.Draw(white, new Rectangle(newrect.X, newrect.Y, 6, newrect.Height), dkclr);
                spritebatch.Draw(white, new Rectangle(newrect.X, newrect.Y + newrect.Height - 6, newrect.Width, 6), dkclr);
                spritebatch.Draw(white, new Rectangle(newrect.X + newrect.Width - 6, newrect.Y, 6, newrect.Height), dkclr);
                spritebatch.DrawString(font, seedstring, new Vector2(newrect.X + 20, newrect.Y), dkclr); 
                }

        }
        /// <summary>
        /// Renders one frame in a single immediate-mode batch using customBlendState. The sky,
        /// background, particles and floating sprite come first, then the current screen's items,
        /// then any active award popup. fade scales most colours: it ramps in over the first two
        /// seconds of the title, and ramps out over the two-second fadetime after a target mode is
        /// chosen.
        /// </summary>
        public void Draw(GameTime gameTime)
        {    
            graphics.GraphicsDevice.Clear(new Color(0, 0, 0));
            spritebatch.Begin(SpriteSortMode.Immediate, customBlendState);

            float fade;
            int tm = (int)time.TotalMilliseconds;
            int at = animtime.Seconds * 1000 + animtime.Milliseconds;
            // Sway angle of the highlighted item: ±0.5 radians over an 8-second period, starting
            // at 0 because navigation resets animtime.
            float angle = .5f * (float)Math.Sin((2 * Math.PI) * at / 8000);
            if (tm < 2000 && menumode == 0)
            {
                fade = (float)tm / 2000;
            }
            else if (tomode >= 0)
            {
                // Reaches 0 at two seconds, which is when Update hands over to gamedata.mode.
                fade = 1 - ((fadetime.Milliseconds + fadetime.Seconds * 1000) / 2000.0f);
            }
            else
            {
                fade = 1;
            }

            // The sky's centre follows the light position across 1280 pixels. Near either end, a
            // second copy one sky width away fills the side being uncovered.
            spritebatch.Draw(sky, new Vector2(1280 * bloom.lightPosition.X - (sky.Width / 2), -170), new Color(fade, fade, fade));
            if (bloom.lightPosition.X <= .25)
            {
                spritebatch.Draw(sky, new Vector2(1280 * bloom.lightPosition.X + (sky.Width / 2), -170), new Color(fade, fade, fade));
            }
            else if (bloom.lightPosition.X >= .75)
            {
                spritebatch.Draw(sky, new Vector2(1280 * bloom.lightPosition.X - (3 * (sky.Width / 2)), -170), new Color(fade, fade, fade));
            }
            spritebatch.Draw(background, new Vector2(0, 0), new Color(fade, fade, fade));
            DrawParticles(fade);
            // The sprite near (60,100) moves around a 4-pixel circle, one turn every 2π seconds of
            // game time.
            spritebatch.Draw(amanda, new Vector2(60 + 4 * (float)Math.Cos(gameTime.TotalGameTime.TotalSeconds), 100 + 4 * (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds)), new Color(fade, fade, fade));
            if (menumode == 0)
            {
                DrawMenuItem(start, fade, angle);
            }
            else if (introtime.Seconds >= 3)
            {
                // Button hints appear at half size off the title, once the intro has finished.
                spritebatch.Draw(buttonA, new Vector2(860, 640), null, new Color(1, 1, 1, fade), 0, Vector2.Zero, .5f, 0, 0);  
                spritebatch.DrawString(font, "Select", new Vector2(900, 640), new Color(1,1,1,fade));
                spritebatch.Draw(buttonB, new Vector2(1040, 640), null, new Color(1, 1, 1, fade), 0, Vector2.Zero, .5f, 0, 0); 
                spritebatch.DrawString(font, "Back", new Vector2(1080, 640), new Color(1, 1, 1, fade));
            }
            DrawMenuVines(fade);
            // Main menu entries are drawn on every screen except the title and a single journal
            // entry. Only the chosen entry sways and gives off sparks, and only on the main menu.
            if (menumode != 0 && menumode != 7 && introtime.Seconds >= 3)
            {
                for (int i = 0; i < options.Length; i++)
                {
                    if (options[i].enabled)
                    {
                        if (choice == i && menumode == 1)
                        {
                            DrawMenuItem(options[i], fade, angle);

                            if (random.Next(9) == 1 ||  GamePad.GetState(gamedata.activePlayerIndex).Triggers.Left > 0.8f)
                            {
                                launchParticle(0, options[i].x, options[i].y + 5,
                                    new Vector2(-4f * ((float)random.NextDouble()) - 2f, -10 * ((float)random.NextDouble()) - 5f), 1f);
                            }
                            else if (random.Next(2) == 1)
                            {
                                if (GamePad.GetState(gamedata.activePlayerIndex).Triggers.Right > 0.8f)
                                {
                                    launchParticle(3, options[i].x, options[i].y + 5,
                                        new Vector2(-4f * ((float)random.NextDouble()) - 2f, -10 * ((float)random.NextDouble()) - 5f), 1f);
                                }
                            }
                        }
                        else
                        {
                            DrawMenuItem(options[i], fade, 0);
                        }
                    }
                }
            }
            if (menumode == 2)
            {
                // What remains of fadeeffect, turned into 0 to 2000 ms of fade-in. A value of 2000
                // or more, when the effect has finished or gone past zero, uses the plain fade
                // colours instead.
                int amt = 2000 - (fadeeffect.Milliseconds + 1000 * fadeeffect.Seconds);
                if (amt >= 0 && amt != 2000)
                {
                    spritebatch.Draw(adventureBack, new Vector2(25, 350), null, new Color(1, 1, 1, amt / 2000.0f), 0, new Vector2(0, 0), 1, 0, 0);
                    if (selected == 1)
                    {
                        spritebatch.Draw(frame, new Vector2(90, 395), new Color(1, 1, 1, amt / 2000.0f));
                        spritebatch.Draw(framefocus, new Vector2(90, 455), new Color(1, 1, 1, amt / 2000.0f));
                    }
                    else
                    {
                        spritebatch.Draw(framefocus, new Vector2(90, 395), new Color(1, 1, 1, amt / 2000.0f));
                        spritebatch.Draw(frame, new Vector2(90, 455), new Color(1, 1, 1, amt / 2000.0f));
                    }
                }
                else
                {
                    spritebatch.Draw(adventureBack, new Vector2(25, 350), new Color(fade, fade, fade));
                    if (selected == 1)
                    {
                        spritebatch.Draw(frame, new Vector2(90, 395), new Color(fade, fade, fade));
                        spritebatch.Draw(framefocus, new Vector2(90, 455), new Color(fade, fade, fade));
                    }
                    else
                    {
                        spritebatch.Draw(framefocus, new Vector2(90, 395), new Color(fade, fade, fade));
                        spritebatch.Draw(frame, new Vector2(90, 455), new Color(fade, fade, fade));
                    }
                }

                DrawMenuItem(normal, fade, 0);
                DrawMenuItem(hard, fade, 0);
                if (gamedata.collectiblesComplete())
                {
                    DrawMenuItem(web, fade, 0);
                }
            }
            if (menumode == 3)
            {
                // Runs from 0 to 1 as fadeeffect counts down, and goes slightly above 1 once it
                // passes zero.
                float amt = (2000 - (fadeeffect.Milliseconds + 1000 * fadeeffect.Seconds)) / 2000.0f;
                DrawChallenges(amt, gameTime);
            }
            if (menumode == 4)
            {
                float amt = (2000 - (fadeeffect.Milliseconds + 1000 * fadeeffect.Seconds)) / 2000.0f;
                DrawAwards(amt, gameTime);
            }
            if (menumode == 6)
            {
                float amt = (2000 - (fadeeffect.Milliseconds + 1000 * fadeeffect.Seconds)) / 2000.0f;
                // Journal.Draw gets the grid cursor, the fade and the screen number.
                journal.Draw(choice, selected, amt, ref gameTime, 6, ref spritebatch, true);
            }
            if (menumode == 7)
            {
                spritebatch.Draw(paper, new Vector2(140, 20), Color.White);
                journal.Draw(choice, selected, 1, ref gameTime, 7, ref spritebatch, true);
            }
            if (menumode == 10)
            {
                int amt = 2000 - (fadeeffect.Milliseconds + 1000 * fadeeffect.Seconds);
                if (amt >= 0 && amt != 2000)
                {
                    spritebatch.Draw(adventureBack, new Vector2(25, 350), null, new Color(1, 1, 1, amt / 2000.0f), 0, new Vector2(0, 0), 1, 0, 0);
                    if (selected == 1)
                    {
                        spritebatch.Draw(frame, new Vector2(90, 395), new Color(1, 1, 1, amt / 2000.0f));
                        spritebatch.Draw(framefocus, new Vector2(90, 455), new Color(1, 1, 1, amt / 2000.0f));
                    }
                    else
                    {
                        spritebatch.Draw(framefocus, new Vector2(90, 395), new Color(1, 1, 1, amt / 2000.0f));
                        spritebatch.Draw(frame, new Vector2(90, 455), new Color(1, 1, 1, amt / 2000.0f));
                    }
                }
                else
                {
                    spritebatch.Draw(adventureBack, new Vector2(25, 350), new Color(fade, fade, fade));
                    if (selected == 1)
                    {
                        spritebatch.Draw(frame, new Vector2(90, 395), new Color(fade, fade, fade));
                        spritebatch.Draw(framefocus, new Vector2(90, 455), new Color(fade, fade, fade));
                    }
                    else
                    {
                        spritebatch.Draw(framefocus, new Vector2(90, 395), new Color(fade, fade, fade));
                        spritebatch.Draw(frame, new Vector2(90, 455), new Color(fade, fade, fade));
                    }
                }

                DrawMenuItem(nostart, fade, 0);
                DrawMenuItem(yesstart, fade, 0);
            }
            if (menumode == 11 || menumode == 12)
            {
                float amt = (2000 - (fadeeffect.Milliseconds + 1000 * fadeeffect.Seconds))/2000f;
                // Taking the minimum with fade lets the panel follow the fade-out after a map is
                // chosen; the sway angle is halved.
                DrawExploration(Math.Min(amt, fade), gameTime, angle/2f);
            }
            // Drawn last, so an award popup sits above every screen.
            awards.DrawActiveAward(spritebatch, false, gameTime);
            spritebatch.End();
		}
    }
}
