/*
 * Sets up the graphics device, frame timing and shared engine services, then drives every frame
 * through a fixed order of input, task and sound updates and layered drawing passes. MyGameBase
 * owns the device settings, an offscreen backBuffer render target, the fonts and a four-slot
 * avatar table that gamer sign-in and sign-out events fill asynchronously and announce through
 * OnChangeSignedInAvatar. Subclasses plug in through the lowercase virtual hooks, which the
 * overridden Game methods call at fixed points. MyGame is such a subclass and a static singleton:
 * it lowers the frame rate, raises the resolution, loads textures while sounds and then a
 * navigator avatar load on background threads, and steps an optional physics system after each
 * update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using MySystem;
using Utility;
using System.Collections.Generic;
using System;
using System.Threading;
using JigLibX.Physics;

namespace MySystem
{
    //MyGame
    public class MyGameBase : Game
    {
        public GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;
        /// <summary>
        /// Offscreen target built in LoadContent at backBufferWidth by backBufferHeight with
        /// multiSampleCount samples; it stays null until then, and Filter receives it there.
        /// </summary>
        public RenderTarget2D backBuffer;

        /// <summary>
        /// Keyed by name; LoadContent adds "Anzu" and "Controller", and Dictionary.Add throws if a
        /// key is added twice.
        /// </summary>
        public Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();
        public DebugFont debugFont = new DebugFont();

        public bool isDrawDebugInfo;        //通常の情報
        public bool isDrawFps;              //FPS表示
        public bool isDrawWorkMeter;        //処理状況メーター
        public bool isDrawSafeArea;         //タイトルセーフ
        public bool isExitBackButton;       //ハードウェアボタンでExitが可能か？

        /// <summary>
        /// Holds the GameTime from whichever of Update or Draw ran last; MyGame.postUpdate reads
        /// its ElapsedGameTime to step physics.
        /// </summary>
        public GameTime gameTime;
        /// <summary>
        /// Counts only updates made while the Guide is hidden, while totalUpdateCount counts every
        /// Update call; both are uint and wrap after 2^32 calls.
        /// </summary>
        public uint updateCount;
        public uint totalUpdateCount;
        public uint totalDrawCount;
        /// <summary>
        /// One slot per PlayerIndex, One at 0 through Four at 3; a slot holds a default value until
        /// a sign-in or sign-out writes it.
        /// </summary>
        public AvatarDescription[] signedInGamerAvatarDescription = new AvatarDescription[4];
        /// <summary>
        /// Invoked with the slot index just after that slot is replaced, and only when a handler is
        /// attached.
        /// </summary>
        public ChangeSignedInAvatar OnChangeSignedInAvatar;

        //パラメータ
        //Draw,Update
        public virtual int framePerSecond { get { return 60; } }
        //RenderTarget
        public virtual int backBufferWidth { get { return 1280; } }
        public virtual int backBufferHeight { get { return 720; } }
        /// <summary>
        /// Float division avoids integer truncation: 1280 / 720 gives about 1.778, and MyGame's
        /// 1920 / 1080 gives the same ratio.
        /// </summary>
        public float aspectRatio { get { return (float)backBufferWidth / backBufferHeight; } }
        public virtual int multiSampleCount { get { return 4; } }

        /// <summary>
        /// Only valid after LoadContent, since backBuffer is null before it.
        /// </summary>
        public void SetRenderTargetBackBuffer()
        {
            GraphicsDevice.SetRenderTarget(backBuffer);
        }

        /// <summary>
        /// The virtual size and rate properties are read here, inside the base constructor, so a
        /// subclass override runs before the subclass constructor body; this works only because the
        /// overrides return constants.
        /// </summary>
        public MyGameBase()
        {
            Components.Add(new GamerServicesComponent(this));
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // Integer tick division truncates: 10,000,000 / 60 is 166,666 ticks, about 16.67 ms;
            // with MyGame's 30 it is 333,333 ticks.
            TargetElapsedTime = new TimeSpan(TimeSpan.TicksPerSecond / framePerSecond);

            // The window surface is not multisampled; the backBuffer render target carries
            // multiSampleCount instead.
            graphics.PreferMultiSampling = false;
            graphics.PreferredBackBufferWidth = backBufferWidth;
            graphics.PreferredBackBufferHeight = backBufferHeight;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
            graphics.PreferredDepthStencilFormat = DepthFormat.Depth24;
            // Pixel centres as on the Xbox 360, where a texel's centre is half a texel off its UV.
            graphics.PreferHalfPixelOffset = true;
        }

        /// <summary>
        /// A signed-out slot is refilled with a random avatar rather than cleared, so the slot
        /// still holds a usable description, and listeners are told the index.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            int id = (int)e.Gamer.PlayerIndex;
            signedInGamerAvatarDescription[id] = AvatarDescription.CreateRandom();
            if (OnChangeSignedInAvatar != null) OnChangeSignedInAvatar(id);
        }

        /// <summary>
        /// The async fetch passes no state object, so the player slot is carried by which of the
        /// four callbacks is chosen; any other PlayerIndex value starts no fetch.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            switch (e.Gamer.PlayerIndex)
            {
                case PlayerIndex.One:
                    AvatarDescription.BeginGetFromGamer(e.Gamer, LoadGamerAvatar1, null);
                    break;
                case PlayerIndex.Two:
                    AvatarDescription.BeginGetFromGamer(e.Gamer, LoadGamerAvatar2, null);
                    break;
                case PlayerIndex.Three:
                    AvatarDescription.BeginGetFromGamer(e.Gamer, LoadGamerAvatar3, null);
                    break;
                case PlayerIndex.Four:
                    AvatarDescription.BeginGetFromGamer(e.Gamer, LoadGamerAvatar4, null);
                    break;
            }
        }

        /// <summary>
        /// Completes the fetch for slot 0; an invalid description leaves the slot as it was and
        /// raises no event. The three callbacks below do the same for slots 1, 2 and 3.
        /// </summary>
        void LoadGamerAvatar1(IAsyncResult result)
        {
            AvatarDescription avatarDescription=AvatarDescription.EndGetFromGamer(result);
            if (avatarDescription.IsValid)
            {
                signedInGamerAvatarDescription[0]=avatarDescription;
                if (OnChangeSignedInAvatar != null) OnChangeSignedInAvatar(0);
            }
        }
        void LoadGamerAvatar2(IAsyncResult result)
        {
            AvatarDescription avatarDescription = AvatarDescription.EndGetFromGamer(result);
            if (avatarDescription.IsValid)
            {
                signedInGamerAvatarDescription[1] = avatarDescription;
                if (OnChangeSignedInAvatar != null) OnChangeSignedInAvatar(1);
            }
        }
        void LoadGamerAvatar3(IAsyncResult result)
        {
            AvatarDescription avatarDescription = AvatarDescription.EndGetFromGamer(result);
            if (avatarDescription.IsValid)
            {
                signedInGamerAvatarDescription[2] = avatarDescription;
                if (OnChangeSignedInAvatar != null) OnChangeSignedInAvatar(2);
            }
        }
        void LoadGamerAvatar4(IAsyncResult result)
        {
            AvatarDescription avatarDescription = AvatarDescription.EndGetFromGamer(result);
            if (avatarDescription.IsValid)
            {
                signedInGamerAvatarDescription[3] = avatarDescription;
                if (OnChangeSignedInAvatar != null) OnChangeSignedInAvatar(3);
            }
        }

        /// <summary>
        /// Input and Sound are set up first, then the subclass hook, then base.Initialize, which in
        /// XNA calls LoadContent, so the initialize hook runs before any content or backBuffer
        /// exists.
        /// </summary>
        protected override void Initialize()
        {
            Input.Instance.Initialize();
            Sound.Instance.Initialize();

            initialize();
            base.Initialize();
        }

        protected virtual void initialize()
        {
        }

        protected override void LoadContent()
        {
            // DiscardContents means the target's pixels are not kept once another render target is
            // set.
            backBuffer = new RenderTarget2D(GraphicsDevice, backBufferWidth, backBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24, multiSampleCount, RenderTargetUsage.DiscardContents);

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Paths are relative to the "Content" root set in the constructor.
            fonts.Add("Anzu", Content.Load<SpriteFont>(@"font\Anzu"));
            fonts.Add("Controller", Content.Load<SpriteFont>(@"font\xboxControllerSpriteFont"));
            RenderStateManager.Initialize(GraphicsDevice);
            Basic2D.LoadContent(GraphicsDevice, Content.Load<Effect>(@"Utility\Basic2D"));
            WorkMeter.Instance.LoadContent(GraphicsDevice,Content);
            // Follows framePerSecond, so the meter targets 30 under MyGame.
            WorkMeter.Instance.TargetFps = framePerSecond;

            Polyhedron.InitializeCutThread();
            EdgeShape.LoadContent(GraphicsDevice, Content);
            // Needs backBuffer, so it must stay after the render target is created.
            Filter.Instance.LoadContent(GraphicsDevice,Content,backBuffer);

            // The subclass hook runs last so it can rely on every shared resource loaded above.
            loadContent(GraphicsDevice, Content);
        }

        protected virtual void loadContent(GraphicsDevice device, ContentManager content)
        {
        }

        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        protected virtual void unloadContent()
        {
        }

        /// <summary>
        /// Input and the task update are skipped while the Guide is visible, but sound and
        /// postUpdate still run, so audio keeps updating and MyGame keeps stepping physics during
        /// that time.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            totalUpdateCount++;
            this.gameTime = gameTime;

            preUpdate();

            if (!Guide.IsVisible)
            {
                updateCount++;

                Input.Instance.Update();

                preTaskUpdate();
                Task.update();
                postTaskUpdate();
            }
            Sound.Instance.Update();

            postUpdate();

            base.Update(gameTime);
        }

        protected virtual void preUpdate()
        {
        }
        protected virtual void postUpdate()
        {
        }

        protected virtual void preTaskUpdate()
        {
        }
        protected virtual void postTaskUpdate()
        {
        }

        /// <summary>
        /// Render states are reset before each stage because the stage before may leave them
        /// changed; the order is scene tasks, then bloom or a plain copy of the last screen, the
        /// in-frame hook, the frame pass, the post-draw hook, and last the fade so it covers
        /// everything.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            totalDrawCount++;
            this.gameTime = gameTime;

            RenderStateManager.Initialize(GraphicsDevice);
            
            preDraw();

            Task.draw();

            RenderStateManager.Initialize(GraphicsDevice);
            if (SceneGraph.Instance.isBloom)
            {
                Filter.Instance.DrawBloom();
            }
            else
            {
                Filter.Instance.DrawLastRenderScreen();
            }

            postDrawInFrame();

            RenderStateManager.Initialize(GraphicsDevice);

            Filter.Instance.DrawFrame(0.85f, 0.2f);

            postDraw();

            RenderStateManager.Initialize(GraphicsDevice);

            // A fade of exactly zero skips the overlay pass entirely.
            if (SceneGraph.Instance.fade != 0)
            {
                Filter.Instance.DrawFade(SceneGraph.Instance.fade);
            }

            base.Draw(gameTime);
        }

        protected virtual void preDraw()
        {
        }
        protected virtual void postDrawInFrame()
        {
        }
        protected virtual void postDraw()
        {
        }

    }
}

namespace Selmetro
{
    /// <summary>
    /// Concrete game: overrides the timing and resolution parameters, loads the game's textures and
    /// sounds, and owns the navigator avatar and optional physics system.
    /// </summary>
    public class MyGame : MySystem.MyGameBase
    {
        /// <summary>
        /// Set in the constructor; Instance returns null until a MyGame has been constructed.
        /// </summary>
        private static MyGame instance;
        public StorageManager storageManager = new StorageManager();

        public Texture2D textureBalloon;
        public Texture2D textureNineTile;
        public Texture2D textureCursor;
        public Texture2D textureCursorGray;
        public Texture2D textureController;
        public Texture2D texture1x1white;
        /// <summary>
        /// Six letter images per banner; the last start slot reuses the last clear texture rather
        /// than loading its own.
        /// </summary>
        public Texture2D[] textureClears = new Texture2D[6];
        public Texture2D[] textureStarts = new Texture2D[6];

        public PhysicsSystem physicsSystem;
        public Scene scene;

        public AvatarDescription playerAvatarDescription;
        public Avatar naviAvatar;
        public float naviAvatarX;
        public float naviAvatarTargetX;
        public float naviAvatarRY;
        public float naviAvatarTargetRY;
        private Thread threadLoadMotion;
        private int counterLoadMotion;

        /// <summary>
        /// Each entry pairs a content path with a sound name and a volume. Some also have a fourth
        /// number.
        /// </summary>
        private SeInfo[] seInfoList = new SeInfo[]{
            #region 効果音情報
            new SeInfo(@"wav\action1", "action1",                0.5f),
            new SeInfo(@"wav\action2", "action2",                0.5f),
            new SeInfo(@"wav\cancel", "cancel",                  0.5f),
            new SeInfo(@"wav\cursol", "cursol",                  0.5f),
            new SeInfo(@"wav\cursol2", "cursol2",                0.5f),
            new SeInfo(@"wav\cursol3", "cursol3",                0.5f),
            new SeInfo(@"wav\decide", "decide",                  0.3f),
            new SeInfo(@"wav\error", "error",                    0.5f),
            new SeInfo(@"wav\goal", "goal",                      0.5f),
            new SeInfo(@"wav\Icon", "icon",                      0.5f),
            new SeInfo(@"wav\jump", "jump",                      0.8f,2),
            new SeInfo(@"wav\menu_open", "menu_open",            0.5f),
            new SeInfo(@"wav\push", "push",                      0.5f,2),
            new SeInfo(@"wav\rolling", "rolling",                0.25f),
            new SeInfo(@"wav\word", "word",                      0.3f),
            new SeInfo(@"wav\camera", "camera",                  0.3f),
            new SeInfo(@"wav\zoom_in", "zoom_in",                0.5f),
            new SeInfo(@"wav\zoom_out", "zoom_out",              0.5f),
            new SeInfo(@"wav\jingle_clear", "jingle_clear",      0.7f,1),
            new SeInfo(@"wav\jingle_start", "jingle_start",      0.9f,1),
            new SeInfo(@"wav\cheer", "cheer",                    1.0f,2),
            new SeInfo(@"wav\skip", "skip",                      0.7f),
            new SeInfo(@"wav\walk", "walk",                      0.5f),
            new SeInfo(@"wav\footstep", "footstep",              0.7f),
            #endregion
        };
        /// <summary>
        /// Its seVolume and bgmVolume fields feed the master volume getters passed to Sound.
        /// </summary>
        public GameInfo gameInfo = new GameInfo();

        public static MyGame Instance { get { return instance; } }

        public int frame0;
        public Balloon naviBalloon;

        //Draw,Update
        public override int framePerSecond { get { return 30; } }
        //RenderTarget
        public override int backBufferWidth { get { return 1920; } }
        /// <summary>
        /// Together with the width this keeps a 16:9 aspect ratio, the same as the base defaults.
        /// </summary>
        public override int backBufferHeight { get { return 1080; } }
        // No multisampling: XNA took 0 and 1 alike, MonoGame on OpenGL resolves only from 2 on.
        public override int multiSampleCount { get { return 0; } }

        /// <summary>
        /// Compares the exact culture name, so only "ja-JP" counts; a neutral or other Japanese
        /// culture name returns false.
        /// </summary>
        public bool isJapanese { get { return System.Globalization.CultureInfo.CurrentCulture.Name == "ja-JP"; } }

        /// <summary>
        /// Scales stored volume by ten: a setting of 7 gives 0.7 and 10 gives 1.0; Sound calls
        /// these through delegates, so changes in gameInfo take effect without re-registering.
        /// </summary>
        private float GetMasterSeVolume() { return gameInfo.seVolume / 10.0f; }
        private float GetMasterBgmVolume() { return gameInfo.bgmVolume / 10.0f; }

        /// <summary>
        /// The base constructor runs first and configures graphics; instance is set before anything
        /// else here so code reached through Instance sees this object.
        /// </summary>
        public MyGame()
        {
            instance = this;

            Guide.SimulateTrialMode = false;

            Sound.Instance.getMasterSeVolume = GetMasterSeVolume;
            Sound.Instance.getMasterBgmVolume = GetMasterBgmVolume;

            MessageTable.InitializeMessages();
        }

        protected override void loadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            #region サウンドロード
            // Sounds load on a background thread while textures load here; the thread is joined
            // further down before the motion thread starts.
            Thread threadLoadSound = new Thread(LoadSoundThread);
            threadLoadSound.IsBackground = true;
            threadLoadSound.Start();
            #endregion

            //balloon
            textureBalloon = Content.Load<Texture2D>(@"texture\balloon");
            textureNineTile = Content.Load<Texture2D>(@"texture\nineTile");
            textureCursor = Content.Load<Texture2D>(@"texture\hands");
            textureCursorGray = Content.Load<Texture2D>(@"texture\handsGray");
            textureController = Content.Load<Texture2D>(@"texture\con_top_persp1");
            // A one-pixel white texture built in code, so solid shapes can be drawn by tinting it.
            texture1x1white = new Texture2D(Instance.GraphicsDevice, 1, 1);
            texture1x1white.SetData(new Color[] { Color.White });

            textureClears[0] = Content.Load<Texture2D>(@"texture\clearC");
            textureClears[1] = Content.Load<Texture2D>(@"texture\clearL");
            textureClears[2] = Content.Load<Texture2D>(@"texture\clearE");
            textureClears[3] = Content.Load<Texture2D>(@"texture\clearA");
            textureClears[4] = Content.Load<Texture2D>(@"texture\clearR");
            textureClears[5] = Content.Load<Texture2D>(@"texture\clear1");

            textureStarts[0] = Content.Load<Texture2D>(@"texture\startS");
            textureStarts[1] = Content.Load<Texture2D>(@"texture\startT");
            textureStarts[2] = Content.Load<Texture2D>(@"texture\startA");
            textureStarts[3] = Content.Load<Texture2D>(@"texture\startR");
            textureStarts[4] = Content.Load<Texture2D>(@"texture\startT2");
            textureStarts[5] = textureClears[5];

            // The scene instance is created and started before the static Scene.LoadContent call
            // below.
            scene = new Scene();
            scene.InitializeStart();

            Shape.Initialize(graphicsDevice);
            Scene.LoadContent(graphicsDevice, content);
            BackGround.LoadContent(graphicsDevice, content);
            TaskLoading.Instance.LoadContent();

            playerAvatarDescription = AvatarDescription.CreateRandom();
            // The navigator starts at x 1.0 with no Y rotation, with targets equal to current
            // values so it stays still until a target changes.
            naviAvatarX = naviAvatarTargetX = 1.0f;
            naviAvatarRY = naviAvatarTargetRY = 0;

            // LoadContent waits here for sound loading to finish, while the motion thread is left
            // running and is polled through isLoadMotionBusy.
            threadLoadSound.Join();
            counterLoadMotion = 0;
            threadLoadMotion = new Thread(LoadMotionThread);
            threadLoadMotion.IsBackground = true;
            threadLoadMotion.Start();

            //ゲームの初期化
            TaskGame2.Instance.SetStage(0, 0);
            // The loading task becomes the first task after the stage is set and the motion thread
            // is running.
            MySystem.Task.initialize(TaskLoading.Instance);
        }

        /// <summary>
        /// naviAvatar is assigned before the counter is raised, so a non-zero counter means the
        /// avatar exists; Interlocked also makes the write visible to the polling thread.
        /// </summary>
        void LoadMotionThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(4);
            naviAvatar = new Avatar(Avatar.CreateNaviAvatar());
            Interlocked.Increment(ref counterLoadMotion);
        }
        /// <summary>
        /// This returns true while counterLoadMotion is still 0, meaning the avatar is not loaded
        /// yet. Once the counter is non-zero it joins the thread once,
        /// clears the handle, and returns false from then on.
        /// </summary>
        public bool isLoadMotionBusy()
        {
            bool isBusy = (counterLoadMotion == 0);
            if (!isBusy && threadLoadMotion != null)
            {
                // After the increment the thread has nothing left to do, so this Join waits at
                // most briefly.
                threadLoadMotion.Join();
                threadLoadMotion = null;
            }
            return isBusy;
        }

        void LoadSoundThread()
        {
            // A separate ContentManager on the same root and services, so this thread does not
            // load through the manager the main thread is using for textures at the same time.
            Thread.CurrentThread.SetProcessorAffinity(3);
            Sound.Instance.LoadContent(new ContentManager(Instance.Content.ServiceProvider, Instance.Content.RootDirectory), seInfoList);
        }

        protected override void Update(GameTime gameTime)
        {
            // Easing runs after the base update: each step keeps 95% of the old value, so from x
            // 1.0 toward 0 it reaches 0.95 after one update and about 0.21 after thirty, one
            // second at 30 fps.
            base.Update(gameTime);

            naviAvatarX = (naviAvatarX * 0.95f + naviAvatarTargetX * 0.05f);
            naviAvatarRY = (naviAvatarRY * 0.95f + naviAvatarTargetRY * 0.05f);
        }

        protected override void postUpdate()
        {
            // Counts every postUpdate call, including those made while the Guide is visible.
            frame0++;

            // Stepped by elapsed game seconds, about 0.033 at the fixed 30 fps step; a null system
            // means no physics runs.
            if (physicsSystem != null) physicsSystem.Integrate((float)MyGame.Instance.gameTime.ElapsedGameTime.TotalSeconds);
        }

        protected override void postDraw()
        {
            MySystem.Task.postDraw();
        }

        protected override void postDrawInFrame()
        {
            MySystem.Task.postDrawInFrame();
        }

        /// <summary>
        /// Each call builds a fresh system and replaces any earlier one; postUpdate starts
        /// integrating it on the next update.
        /// </summary>
        public void initializePhysics()
        {
            physicsSystem = new PhysicsSystem();
            physicsSystem.CollisionSystem = new JigLibX.Collision.CollisionSystemBrute();
            physicsSystem.EnableFreezing = true;
            //max sure it always has a current solver...
            physicsSystem.SolverType = PhysicsSystem.Solver.Normal;
            //always use sweeps
            physicsSystem.CollisionSystem.UseSweepTests = true;
            //at the moment, leave v high accuracy, for better stability
            physicsSystem.NumCollisionIterations = 10;
            physicsSystem.NumContactIterations = 10;
            physicsSystem.NumPenetrationRelaxtionTimesteps = 15;

            //world settings
            physicsSystem.Gravity = new Vector3(0, -9.8f, 0);
        }

        /// <summary>
        /// Dropping the reference is enough to stop stepping, because postUpdate skips a null
        /// system.
        /// </summary>
        public void finalizePhysics()
        {
            physicsSystem = null;
        }

    }
}
