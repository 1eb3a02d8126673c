#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
#endregion

namespace Labyrinth
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Rectangle viewportrect;
        Rectangle saferect;
        SpriteFont font;
        SoundManager soundmanager;
        BloomPostprocess.BloomComponent bloom;
        BlendState CustomBlendState;
        Awards awards;
        MessageBox mbox;
        GameData gamedata;
        StorageComponent storagecomponent;
        Model yourmodel;
        Menu menu;
        Credits credits;
        bool charloaded;
        SplashScreen splashscreen;
        Level lvl;
        bool setup;
        Loading loadscreen;
        Journal journal;
        System.Threading.Thread loading;

        public Game1() : base()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            bloom = new BloomPostprocess.BloomComponent(this);
            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[5];
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            //// Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Bloom gets the sprite batch before anything draws through it.
            bloom.LoadContent(ref spriteBatch);


            viewportrect = new Rectangle(0, 0, graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height);
            // A frame inset by a tenth of the viewport on the left and top; the width and height
            // given are nine tenths of the full size.
            saferect = new Rectangle(graphics.GraphicsDevice.Viewport.Width / 10, graphics.GraphicsDevice.Viewport.Height / 10,
                                     graphics.GraphicsDevice.Viewport.Width * 9 / 10, graphics.GraphicsDevice.Viewport.Height * 9 / 10);

            font = Content.Load<SpriteFont>("GameFont");

            soundmanager = new SoundManager();
            soundmanager.LoadContent(Content);


            // Plain alpha blending applied to colour and alpha alike; the same object is shared by
            // awards, splash screen, message box, menu and bloom.
            CustomBlendState = new BlendState();
            CustomBlendState.ColorSourceBlend = Blend.SourceAlpha;
            CustomBlendState.AlphaSourceBlend = Blend.SourceAlpha;
            CustomBlendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
            CustomBlendState.AlphaDestinationBlend = Blend.InverseSourceAlpha;

            // Mode 0 starts the splash screen; Update and Draw both switch on gamedata.mode.
            gamedata = new GameData();
            gamedata.mode = 0;

            awards = new Awards(Content, CustomBlendState);
            gamedata.SetAwards(awards);

            splashscreen = new SplashScreen(gamedata, Content, spriteBatch, ref bloom, ref CustomBlendState);
            credits = new Credits(font, spriteBatch, gamedata, ref soundmanager, Content, awards);

            mbox = new MessageBox(Content, ref spriteBatch, ref font, ref CustomBlendState);
            storagecomponent = new StorageComponent(gamedata, ref mbox);

            // The journal is built before the menu and the level, which both take it by reference.
            journal = new Journal(ref font, ref gamedata);
            journal.LoadContent(Content);

            menu = new Menu(Content, graphics, gamedata, this.GraphicsDevice, storagecomponent, viewportrect, ref bloom, ref soundmanager, ref CustomBlendState, ref journal, awards);
            menu.LoadContent();

            setup = false;

            loadscreen = new Loading(ref graphics, ref spriteBatch, ref font);


            // Awards authenticate only in the full game.
            if (!Guide.IsTrialMode)
            {
                awards.Authenticate();
            }
        }

        /// <summary>
        /// Loads the player model once; later calls keep the first instance.
        /// </summary>
        private void loadchar()
        {
            if (yourmodel == null)
            {
                yourmodel = Content.Load<Model>("models/amelia/amelia");
            }

            charloaded = true;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload all content.
        /// </summary>
        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Runs on the loading thread: builds a new Level, loads sound and the level file for the
        /// current mode, then attaches the player model. loaded is set last, so Update and Draw
        /// switch to the level only after the whole load is done.
        /// </summary>
        private void setupLvl()
        {
            // Sets the processor this thread runs on; the call is part of the Xbox build of the
            // framework.
#if XBOX360
            System.Threading.Thread.CurrentThread.SetProcessorAffinity(5);
#endif
            if (!charloaded)
            {
                loadchar();
            }
            while (!charloaded)
            {
                System.Threading.Thread.Sleep(100);
            }
            

            lvl = new Level(Content, ref gamedata, ref graphics, ref spriteBatch, ref font, this, ref bloom, ref soundmanager, ref mbox, ref journal, awards);
            // Mode 4 loads a challenge file ("ch"), modes 7 and 8 load with no file and -1, and
            // story modes load level N, its hard variant ("h") or the trial level-1 file.
            if (gamedata.mode == 4)
            {
                soundmanager.LoadAllContent(Content);
                lvl.LoadContent(-1, "Content\\Levels\\level" + gamedata.currentlevel + "ch.lby");
            }
            else if (gamedata.mode == 7 || gamedata.mode == 8)
            {
                soundmanager.LoadAllContent(Content);
                lvl.LoadContent(-1,"");
            }
            else
            {
                soundmanager.LoadLevelContent(Content, gamedata.currentlevel);

                if (Guide.IsTrialMode && gamedata.currentlevel == 1)
                {
                        lvl.LoadContent(1, "Content\\Levels\\level1t.lby");
                    
                }
                else if (gamedata.difficulty == 0)
                {
                    lvl.LoadContent(gamedata.currentlevel, "Content\\Levels\\level" + gamedata.currentlevel + ".lby");
                }
                else if (gamedata.difficulty == 1)
                {
                    lvl.LoadContent(gamedata.currentlevel, "Content\\Levels\\level" + gamedata.currentlevel + "h.lby");
                }
            }
            // The model is attached after LoadContent so the level's content is in place first.
            lvl.loadChar(ref yourmodel);

            gamedata.complete = false;
            gamedata.loaded = true;
        }

        /// <summary>
        /// Same loading as setupLvl but reuses the current Level and does not reattach the model.
        /// </summary>
        private void levelLoadContent()
        {
            if (gamedata.mode == 4)
            {
                soundmanager.LoadAllContent(Content);
                lvl.LoadContent(-1,"Content\\Levels\\level" + gamedata.currentlevel + "ch.lby");
            }
            else if (gamedata.mode == 7 || gamedata.mode == 8)
            {
                soundmanager.LoadAllContent(Content);
                lvl.LoadContent(-1, "");
            }
            else
            {
                soundmanager.LoadLevelContent(Content, gamedata.currentlevel);
                if (Guide.IsTrialMode && gamedata.currentlevel == 1)
                {
                    lvl.LoadContent(1, "Content\\Levels\\level1t.lby");
                }
                else if (gamedata.difficulty == 0)
                {
                    lvl.LoadContent(gamedata.currentlevel, "Content\\Levels\\level" + gamedata.currentlevel + ".lby");
                }
                else if (gamedata.difficulty == 1)
                {
                    lvl.LoadContent(gamedata.currentlevel, "Content\\Levels\\level" + gamedata.currentlevel + "h.lby");
                }
            }
            gamedata.loaded = true;
            gamedata.complete = false;
        }

        /// <summary>
        /// Runs while in a play mode. On first entry it fixes the level number and starts a loading
        /// thread; afterwards it handles a finished level, then updates the loading screen or the
        /// level.
        /// </summary>
        private void manageGame(GameTime gameTime)
        {
            if (!setup)
            {
                soundmanager.Stop();
                // Trial play only goes up to level 2, so a later saved level restarts at 1.
                if (Guide.IsTrialMode && gamedata.currentlevel > 2)
                {
                    gamedata.currentlevel = 1;
                }
                if (gamedata.currentlevel < 1)
                {
                    gamedata.currentlevel = 1;
                }
                // Only story modes 2 and 3 show the level number on the loading screen.
                if (gamedata.mode == 2 || gamedata.mode == 3)
                {
                    loadscreen.reset(gamedata.currentlevel);
                }
                else
                {
                    loadscreen.reset(-1);
                }
                // With no Level, a new one is built and the model loaded; otherwise the one there
                // is reloaded. setup is set before Start so the next frame does not start a second
                // thread.
                if (lvl == null)
                {
                    gamedata.loaded = false;
                    setup = true;
                    loading = new System.Threading.Thread(setupLvl);
                    loading.Start();

                }
                else
                {
                    gamedata.loaded = false;
                    setup = true;
                    loading = new System.Threading.Thread(levelLoadContent);
                    loading.Start();
                }
            }
            // A finished level moves currentlevel on by one; every branch below sees the already
            // advanced number.
            if (gamedata.complete)
            {
                gamedata.complete = false;
                gamedata.currentlevel++;
                loadscreen.reset(gamedata.currentlevel);
                setup = false;
                // Finishing level 2 in trial returns to the splash screen with the trial-over
                // message and drops the level.
                if (Guide.IsTrialMode && gamedata.currentlevel == 3)
                {
                    gamedata.mode = 0;
                    gamedata.complete = false;
                    lvl = null;
                    mbox.SetMessage(MessageBox.Warnings.TrialOver);
                    return;
                }
                if (gamedata.mode == 4)
                {
                    // currentlevel was just raised, so -2 turns the 1-based challenge just beaten
                    // into a 0-based index: challenge 1 sets challenges[0].
                    gamedata.challenges[gamedata.currentlevel - 2] = true;
                    gamedata.beatchallanges = 0;
                    // Recounted from the flags, so beating the same challenge twice does not raise
                    // the count.
                    foreach (bool challenge in gamedata.challenges)
                    {
                        if (challenge)
                        {
                            gamedata.beatchallanges++;
                        }
                    }
                    
                    // Award 8 when the count reaches 12, award 4 when it reaches 1.
                    if (gamedata.beatchallanges == 12)
                    {
                        awards.ProcAward(8);
                    }
                    else if (gamedata.beatchallanges == 1)
                    {
                        awards.ProcAward(4);
                    }
                    // Goes back to the story level saved before the challenge, then to the menu.
                    gamedata.currentlevel = gamedata.currentAdventure;
                    storagecomponent.save();
                    lvl = null;
                    setup = false;
                    gamedata.mode = 1;
                    return;
                }
                else if (gamedata.mode == 7 || gamedata.mode == 8)
                {
                    // The count is tested before it rises: 0 means this is the first explored
                    // level, 19 the twentieth.
                    if (gamedata.exploredLevels == 0)
                    {
                        awards.ProcAward(4096);
                    }
                    else if (gamedata.exploredLevels == 19)
                    {
                        awards.ProcAward(16384);
                    }
                    gamedata.exploredLevels++;
                    // Mode 7 adds 1 and mode 8 adds 2.
                    gamedata.addXP(gamedata.mode - 6);
                    storagecomponent.save();
                    lvl = null;
                    setup = false;
                    gamedata.mode = 1;
                    return;
                }
                else if (gamedata.currentlevel > 10)
                {
                    gamedata.beaten++;
                    if (gamedata.beaten == 1)
                    {
                        awards.ProcAward(2);
                    }
                    storagecomponent.save();
                    gamedata.complete = false;
                    gamedata.mode = 6;
                    gamedata.currentlevel = gamedata.currentAdventure = 0;
                    lvl = null;
                    setup = false;
                    if (gamedata.difficulty == 1)
                    {
                        awards.ProcAward(16);
                    }
                    credits.start();
                    return;
                }
                else
                {
                    // Between story levels: save, then record the new level as the saved
                    // adventure. Award 1 is given when the level just finished was level 1, since
                    // currentAdventure still holds it.
                    storagecomponent.save();
                    gamedata.loaded = false;
                    if (gamedata.currentAdventure == 1)
                    {
                        awards.ProcAward(1);
                    }

                    gamedata.currentAdventure = gamedata.currentlevel;
                }
            }
            else if (!gamedata.loaded || !loadscreen.done)
            {
                loadscreen.Update(gameTime);
            }
            else
            {
                lvl.Update(gameTime);
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // A message on screen takes all input; nothing else updates until it closes.
            if (mbox.IsMessage())
            {
                mbox.Update(gameTime, gamedata.activePlayerIndex, GamePad.GetState(gamedata.activePlayerIndex));
            }
            else
            {
                switch (gamedata.mode)
                {
                    case (0):
                        {
                            splashscreen.update(gameTime);
                        }
                        break;
                    case (1):
                        {
                            menu.Update(gameTime);
                            // Clears setup while in the menu so the next play mode starts a new
                            // load.
                            setup = false;
                        }
                        break;
                    case (2):
                    case (3):
                    case (4):
                    case (7):
                    case(8):
                        {
                            manageGame(gameTime);
                        }
                        break;
                    case (5):
                        {
                            soundmanager.Stop();
                            this.Exit();
                        }
                        break;
                    case (6):
                        {
                            credits.update(gameTime);
                            gamedata.currentlevel = 0;
                            // Option 2 of the menu is turned on while the credits run.
                            menu.options[2].enabled = true;
                        }
                        break;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            switch (gamedata.mode)
            {
                case (0):
                    {
                        bloom.BeginDraw();
                        splashscreen.draw(gameTime);
                        bloom.Draw(gameTime);
                    }
                    break;
                case (1):
                    {
                        bloom.BeginDraw();
                        menu.Draw(gameTime);
                        bloom.Draw(gameTime);
                    }
                    break;
                case (2):
                case (3):
                case (4):
                case (7):
                case (8):
                    {
                        // The level draws only after its thread has set loaded and the loading
                        // screen is done; until then the loading screen shows.
                        if (setup && gamedata.loaded && loadscreen.done)
                        {
                            // Play uses bloom preset 6; the constructor sets preset 5.
                            bloom.Settings = BloomPostprocess.BloomSettings.PresetSettings[6];
                            lvl.Draw(gameTime);
                            bloom.Draw(gameTime);
                        }
                        else
                        {
                            loadscreen.Draw(gameTime);
                        }
                    }
                    break;
                case (5):
                    {
                        this.Exit();
                    }
                    break;
                case (6):
                    {
                        bloom.BeginDraw();
                        credits.draw(gameTime);
                        // Sepia is cleared before the credits go through bloom.
                        bloom.Sepia = 0f;
                        bloom.Draw(gameTime);
                    }
                    break;
            }
            // The message box draws last, over every mode.
            if (mbox.IsMessage())
            {
                mbox.Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        
    }
}
