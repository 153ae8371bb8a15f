/*
 * Runs the title and front-end screens as a singleton task: the press-start title, the main menu,
 * settings with save and load, info, help and credits pages, stage selection, and the fade-outs to
 * the game or to exit. Update works as a state machine on titleMode. Each frame it polls pad
 * edges, moves the menu cursors and starts storage operations, then waits in a storage mode until
 * the storage manager is no longer busy. The chosen level and stage, the volumes and the clear
 * records are read from and written straight into MyGame.Instance.gameInfo, so later tasks and
 * saves see the same choices. Draw renders a 3D backdrop of cubes and four reflective balls under
 * an orbiting camera. PostDrawInFrame then draws the 2D layer for the current mode, including
 * isometric mini-maps parsed from each stage's text map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using MySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using Text = MySystem.Text;
using Utility;
namespace Selmetro
{
    /// <summary>
    /// Task for the front end, reached only through the static Instance, since the constructor is
    /// private. Initialize and Dispose must alternate, because Initialize appends four balls to the
    /// shared tamas list and only Dispose empties it.
    /// </summary>
    internal class TaskTitle : MySystem.Task
    {
        /// <summary>
        /// Screens and wait states of the front end. Update handles each one in its switch, and
        /// DrawUI picks which 2D layer to draw from it.
        /// </summary>
        enum TitleMode
        {
            StorageSelectFirst,
            StorageSelect,
            StorageDispError,
            SettingSaving,
            Title,
            Menu,
            Select,
            Settings,
            Info,
            Help,
            Credits,
            ToGame,
            ToExit,
            PleaseSignedIn,
        }

        /// <summary>
        /// Vertical pixel distance between two level rows on the select screen. Panel offsets are
        /// also scaled by it while moving to the game, and DrawSetting uses it as the Y of the
        /// settings list.
        /// </summary>
        public const int LevelHeight = 550;
        /// <summary>
        /// Ball used only as backdrop decoration. It forwards position and colour, plus a coin flip
        /// with probability 0.5, to TamaBase.
        /// </summary>
        private class Tama : TamaBase
        {
            public Tama(Vector3 position, Vector4 diffuse) 
                : base(position, diffuse, Rnd.NextFloat()<0.5f) { }
        }

        public static readonly TaskTitle Instance = new TaskTitle();

        /// <summary>
        /// Counts Update calls since Initialize. It drives the fade-in, the ball bobbing, the
        /// camera orbit, the text pulse and the cycling of cube render targets.
        /// </summary>
        private int frame;
        private TitleMode titleMode;
        /// <summary>
        /// Frame counter for the ToGame and ToExit fades. It is reset to 0 whenever either mode is
        /// entered, and reaching 30 ends the fade.
        /// </summary>
        private int modeFrame;
        private int menuCursor;
        /// <summary>
        /// Frames since menuCursor last moved. DrawMenu turns it into a blink phase that repeats
        /// every 32 frames.
        /// </summary>
        private int menuCursorCount;
        private int settingCursor;
        private int settingCursorCount;
        private string storageErrorMessage;
        private int infoCursor;
        private int infoCursorCount;
        /// <summary>
        /// Integer target of the select cursor, with X as the stage and Y as the level.
        /// selectCursor eases toward it every frame, and the drawing code uses the fractional value
        /// for smooth scrolling.
        /// </summary>
        private Vector2 selectTarget;
        private Vector2 selectCursor;
        /// <summary>
        /// Frames left of the cursor shake after choosing a locked stage. Update counts it down to
        /// 0, and DrawSelect scales the shake by it.
        /// </summary>
        private int vibrationCount;
        private Texture2D textureTitle;
        private Texture2D textureBox;
        private Texture2D textureBall;
        private Texture2D textureQuestion;

        private SpriteBatch sb { get { return MyGame.Instance.spriteBatch; } }
        private DebugFont df { get { return MyGame.Instance.debugFont; } }
        private Scene scene { get { return MyGame.Instance.scene; } }

        /// <summary>
        /// Reads and writes the current level in the shared game info, so the choice survives into
        /// the game task and into saved data.
        /// </summary>
        private int selectLevel
        {
            get { return MyGame.Instance.gameInfo.currentLevel; }
            set { MyGame.Instance.gameInfo.currentLevel = value; }
        }

        private int selectStage
        {
            get { return MyGame.Instance.gameInfo.currentStage; }
            set { MyGame.Instance.gameInfo.currentStage = value; }
        }

        private List<Tama> tamas = new List<Tama>();

        private TaskTitle() { }

        public override void LoadContent()
        {
            // Content paths are relative to the content root. The box and ball textures are the
            // mini-map sprites, and the question texture covers locked stages.
            textureTitle = MyGame.Instance.Content.Load<Texture2D>("texture\\titleTrim");
            textureBox = MyGame.Instance.Content.Load<Texture2D>("texture\\box");
            textureBall = MyGame.Instance.Content.Load<Texture2D>("texture\\ball");
            textureQuestion = MyGame.Instance.Content.Load<Texture2D>("texture\\question");
        }

        protected override void Initialize()
        {
            // Restarting frame at 0 also restarts the fade-in that Update computes from it.
            frame = 0;
            SceneGraph.Instance.fade = 0;
            
            titleMode = TitleMode.Title;
            menuCursor = 0;
            menuCursorCount = 0;

            settingCursor = 0;
            settingCursorCount = 0;

            infoCursor = 0;
            infoCursorCount = 0;

            vibrationCount = 0;

            // Starts the select cursor on the saved selection without easing, so opening the
            // select screen shows it in place.
            selectTarget = selectCursor = new Vector2(selectStage, selectLevel);

            // i takes the values -3, -1, 1 and 3, giving four balls spaced two box units apart
            // along X, each with a random hue.
            for (int i = -3; i <= 3; i += 2)
            {
                Vector4 diffuse = new Hsv(Rnd.NextFloat(0.0f, 1f), 0, 1).ToColor().ToVector4();

                tamas.Add(new Tama(new Vector3(TaskGame2.boxUnit * i, 0, 0), diffuse));
            }

            MySystem.Sound.Instance.playBgm("title");
        }

        protected override void Dispose()
        {
            // Disposes and removes every ball so the next Initialize starts from an empty list.
            foreach (Tama tama in tamas)
                tama.Dispose();

            tamas.Clear();
        }

        protected override void Update()
        {
            // Reading both the previous and the current pad state lets a stick crossing ±0.5 count
            // as one press, like a button trigger.
            GamePadState lastPad = Input.Instance.playerLastPad;
            GamePadState nowPad = Input.Instance.playerNowPad;

            frame++;
            
            scene.Update();
            
            // The table pairs frame 0 with fade -1 and frame 30 with fade 0, giving a fade-in over
            // the first 30 frames. ToGame and ToExit overwrite fade later in the same frame.
            SceneGraph.Instance.fade = FMath.LinearGraph(new float[,] { { 0f, -1f }, { 30f, 0f } }, frame);

            if (vibrationCount > 0)
                vibrationCount--;

            for (int i = 0; i < tamas.Count; i++)
            {
                Tama tama = tamas[i];
                // Each ball bobs along Z with amplitude of three box units. The per-index phase
                // offset keeps the balls out of step with one another.
                tama.position.Z = FMath.Sin((frame << 7) + i * 30583) * TaskGame2.boxUnit * 3;
            }

            switch (titleMode)
            {
                default:
                    break;
                case TitleMode.StorageSelectFirst:
                case TitleMode.StorageSelect:
                    {
                        // Storage runs in the background, so these modes only react once
                        // StorageBusy clears. A cancelled operation skips the result handling and
                        // its sounds.
                        if (MyGame.Instance.storageManager.StorageBusy == false)
                        {
                            if (MyGame.Instance.storageManager.storageResult != StorageResult.Canceled)
                            {
                                if (MyGame.Instance.storageManager.StorageAction == "load"
                                    && MyGame.Instance.storageManager.storageResult == StorageResult.Succeeded)
                                {
                                    // Only a successful load replaces gameInfo. A null payload is
                                    // downgraded to Failed, so it takes the error sound and error
                                    // paths below.
                                    GameInfo info = MyGame.Instance.storageManager.targetData;
                                    if (info != null)
                                    {
                                        // Takes a Clone of the loaded data rather than the
                                        // instance held by the storage manager. The cursor is then
                                        // snapped to the loaded selection.
                                        MyGame.Instance.gameInfo = info.Clone();
                                        selectTarget = selectCursor = new Vector2(selectStage, selectLevel);
                                    }
                                    else
                                    {
                                        MyGame.Instance.storageManager.storageResult = StorageResult.Failed;
                                    }
                                }


                                if (MyGame.Instance.storageManager.storageResult == StorageResult.Succeeded)
                                {
                                    MySystem.Sound.Instance.PlaySeDecide();
                                }
                                else
                                {
                                    MySystem.Sound.Instance.PlaySeError();
                                }
                            }

                            // The first device selection right after the title always lands on the
                            // menu, whatever the result; failures there only play the error sound.
                            // Later selections from settings return to Settings on success or
                            // cancel, and otherwise show an error message.
                            if (titleMode == TitleMode.StorageSelectFirst)
                            {
                                titleMode = TitleMode.Menu;
                            }
                            else if (MyGame.Instance.storageManager.storageResult == StorageResult.Succeeded)
                            {
                                titleMode = TitleMode.Settings;
                            }
                            else if (MyGame.Instance.storageManager.storageResult == StorageResult.Canceled)
                            {
                                titleMode = TitleMode.Settings;
                            }
                            else if (MyGame.Instance.storageManager.storageResult == StorageResult.FileNotFound)
                            {
                                titleMode = TitleMode.StorageDispError;
                                storageErrorMessage = MessageTable.storageFileNotFound;
                            }
                            else
                            {
                                titleMode = TitleMode.StorageDispError;
                                storageErrorMessage = MessageTable.storageWriteError;
                            }
                        }
                    }
                    break;
                case TitleMode.StorageDispError:
                    {
                        if (Input.Instance.isTrigger(Buttons.A) || Input.Instance.isTrigger(Buttons.B))
                        {
                            titleMode = TitleMode.Settings;
                        }
                    }
                    break;
                case TitleMode.Title:
                    {
                        // 4 means no pad. The first of pads 0 to 3 that pressed A becomes the
                        // player pad, and only that pad is read from then on.
                        int myPadIndex = 4;
                        for (int i = 0; i < 4; i++)
                        {
                            if (Input.Instance.isTrigger(Buttons.A, i))
                            {
                                myPadIndex = i;
                                break;
                            }
                        }

                        if (myPadIndex < 4)
                        {
                            Input.Instance.playerPadIndex = myPadIndex;
                            MySystem.Sound.Instance.PlaySeDecide();

                            // Storage device selection and loading happen once per run, on the
                            // first press. Later returns to the title go straight back to the
                            // menu.
                            if (MyGame.Instance.storageManager.isFirstSelect)
                            {
                                MyGame.Instance.storageManager.isFirstSelect = false;

                                titleMode = TitleMode.StorageSelectFirst;
                                MyGame.Instance.storageManager.LoadGameInfo();
                            }
                            else
                            {
                                titleMode = TitleMode.Menu;
                            }

                            MySystem.Sound.Instance.playBgm("menu");
                        }
                    }
                    break;
                case TitleMode.Menu:
                    {
                        menuCursorCount++;

                        // A move happens when the stick crosses the threshold this frame or the
                        // D-pad is pressed. Holding the stick does not repeat.
                        if ((nowPad.ThumbSticks.Left.Y < -0.5f && lastPad.ThumbSticks.Left.Y >= -0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadDown))
                        {
                            menuCursor++;
                            menuCursorCount = 0;

                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        if ((nowPad.ThumbSticks.Left.Y > 0.5f && lastPad.ThumbSticks.Left.Y <= 0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadUp))
                        {
                            menuCursor--;
                            menuCursorCount = 0;

                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        // Trial mode adds a fifth item, index 4, which opens the marketplace.
                        int menuItemCountMax = Guide.IsTrialMode ? 5 : 4;

                        // Wraps the cursor, which changed by at most one. For example, 0 moved up
                        // gives -1, and (-1 + 4) % 4 = 3, the last item.
                        menuCursor = (menuCursor + menuItemCountMax) % menuItemCountMax;

                        if (Input.Instance.isTrigger(Buttons.B))
                        {
                            titleMode = TitleMode.Title;
                            MySystem.Sound.Instance.PlaySeCancel();

                            MySystem.Sound.Instance.playBgm("title");
                        }
                        else if (Input.Instance.isTrigger(Buttons.A))
                        {
                            MySystem.Sound.Instance.PlaySeDecide();
                            switch (menuCursor)
                            {
                                default:
                                    break;
                                case 0:
                                    titleMode = TitleMode.Select;
                                    break;
                                case 1:
                                    titleMode = TitleMode.Settings;
                                    break;
                                case 2:
                                    titleMode = TitleMode.Info;
                                    break;
                                case 3:
                                    titleMode = TitleMode.ToExit;
                                    modeFrame = 0;
                                    break;
                                case 4:
                                    // The marketplace opens only when the gamer on the chosen pad
                                    // is signed in to Live. Otherwise the sign-in notice is shown
                                    // until A or B is pressed.
                                    if (Guide.IsTrialMode)
                                    {
                                        bool isSignedIn = false;
                                        foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                                        {
                                            if ((int)gamer.PlayerIndex == Input.Instance.playerPadIndex)
                                            {
                                                if (gamer.IsSignedInToLive)
                                                {
                                                    isSignedIn = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (isSignedIn == false)
                                        {
                                            titleMode = TitleMode.PleaseSignedIn;
                                        }
                                        else
                                        {
                                            // Any exception from opening the marketplace is
                                            // swallowed, and the menu stays active.
                                            try
                                            {
                                                Guide.ShowMarketplace((PlayerIndex)Input.Instance.playerPadIndex);
                                            }
                                            catch (Exception)
                                            { 
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    break; 
                case TitleMode.Info:
                    {
                        infoCursorCount++;

                        if ((nowPad.ThumbSticks.Left.Y < -0.5f && lastPad.ThumbSticks.Left.Y >= -0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadDown))
                        {
                            infoCursor++;
                            infoCursorCount = 0;

                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        if ((nowPad.ThumbSticks.Left.Y > 0.5f && lastPad.ThumbSticks.Left.Y <= 0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadUp))
                        {
                            infoCursor--;
                            infoCursorCount = 0;

                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        // The info menu has two entries, help at 0 and credits at 1, and wraps the
                        // same way as the main menu.
                        infoCursor = (infoCursor + 2) % 2;

                        if (Input.Instance.isTrigger(Buttons.B))
                        {
                            titleMode = TitleMode.Menu;
                            MySystem.Sound.Instance.PlaySeCancel();
                        }
                        else if (Input.Instance.isTrigger(Buttons.A))
                        {
                            MySystem.Sound.Instance.PlaySeDecide();
                            switch (infoCursor)
                            {
                                default:
                                    break;
                                case 0:
                                    titleMode = TitleMode.Help;
                                    break;
                                case 1:
                                    titleMode = TitleMode.Credits;
                                    break;
                            }
                        }
                    }
                    break;
                case TitleMode.Settings:
                    {
                        // Settings rows are BGM volume at 0, SE volume at 1, load at 2 and save at
                        // 3. Left and right only affect the two volume rows.
                        settingCursorCount++;

                        if ((nowPad.ThumbSticks.Left.Y < -0.5f && lastPad.ThumbSticks.Left.Y >= -0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadDown))
                        {
                            settingCursor++;
                            settingCursorCount = 0;

                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        if ((nowPad.ThumbSticks.Left.Y > 0.5f && lastPad.ThumbSticks.Left.Y <= 0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadUp))
                        {
                            settingCursor--;
                            settingCursorCount = 0;

                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        settingCursor = (settingCursor + 4) % 4;

                        int lastBgmVolume = MyGame.Instance.gameInfo.bgmVolume;
                        int lastSeVolume = MyGame.Instance.gameInfo.seVolume;

                        // Left and right accept a held stick or D-pad through auto-repeat, as well
                        // as a single edge, so volumes can be scrolled quickly.
                        if (Input.Instance.isAutoRepeat(Buttons.LeftThumbstickLeft)
                            || (nowPad.ThumbSticks.Left.X < -0.5f && lastPad.ThumbSticks.Left.X >=-0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadLeft)
                            || Input.Instance.isAutoRepeat(Buttons.DPadLeft))
                        {
                            if (settingCursor == 0)
                                MyGame.Instance.gameInfo.bgmVolume--;

                            if (settingCursor == 1)
                                MyGame.Instance.gameInfo.seVolume--;
                        }

                        if (Input.Instance.isAutoRepeat(Buttons.LeftThumbstickRight)
                            || (nowPad.ThumbSticks.Left.X > 0.5f && lastPad.ThumbSticks.Left.X <= 0.5f)
                            || Input.Instance.isTrigger(Buttons.DPadRight)
                            || Input.Instance.isAutoRepeat(Buttons.DPadRight))
                        {
                            if (settingCursor == 0)
                                MyGame.Instance.gameInfo.bgmVolume++;

                            if (settingCursor == 1)
                                MyGame.Instance.gameInfo.seVolume++;
                        }
                        // Keeps both volumes within 0 to 10 after the step.
                        MyGame.Instance.gameInfo.bgmVolume = FMath.Clamp(MyGame.Instance.gameInfo.bgmVolume, 0, 10);
                        MyGame.Instance.gameInfo.seVolume = FMath.Clamp(MyGame.Instance.gameInfo.seVolume, 0, 10);

                        // The cursor sound plays only when a value actually changed. For example,
                        // BGM at 10 pushed right becomes 11, is clamped back to 10, and stays
                        // silent.
                        if (lastSeVolume != MyGame.Instance.gameInfo.seVolume ||
                            lastBgmVolume != MyGame.Instance.gameInfo.bgmVolume)
                        {
                            MySystem.Sound.Instance.PlaySeCursor();
                        }

                        if (Input.Instance.isTrigger(Buttons.B))
                        {
                            MySystem.Sound.Instance.PlaySeCancel();

                            // Leaving settings with B always saves a copy of the current info. If
                            // the save is still running, SettingSaving waits and shows the saving
                            // notice; otherwise the menu returns at once.
                            MyGame.Instance.storageManager.targetData = MyGame.Instance.gameInfo.Clone();
                            
                            MyGame.Instance.storageManager.SaveGameInfo(true);

                            if (MyGame.Instance.storageManager.StorageBusy)
                            {
                                titleMode = TitleMode.SettingSaving;
                            }
                            else
                            {
                                titleMode = TitleMode.Menu;
                            }
                        }
                        else if (Input.Instance.isTrigger(Buttons.A))
                        {
                            switch (settingCursor)
                            {
                                default:
                                    break;
                                case 0:
                                    break;
                                case 1:
                                    break;
                                case 2:
                                    MySystem.Sound.Instance.PlaySeDecide();
                                    // Loading and saving both go through StorageSelect, which
                                    // waits for completion and then routes to Settings or to the
                                    // error display.
                                    MyGame.Instance.storageManager.LoadGameInfo();

                                    titleMode = TitleMode.StorageSelect;
                                    break;
                                case 3:
                                    MySystem.Sound.Instance.PlaySeDecide();
                                    MyGame.Instance.storageManager.targetData = MyGame.Instance.gameInfo.Clone();
                                    MyGame.Instance.storageManager.SaveGameInfo(false);

                                    titleMode = TitleMode.StorageSelect;
                                    break;
                            }
                        }
                    }
                    break;
                case TitleMode.SettingSaving:
                    {
                        if (MyGame.Instance.storageManager.StorageBusy == false)
                        {
                            titleMode = TitleMode.Menu;
                        }
                    }
                    break;
                case TitleMode.Select:
                    {
                        if (Input.Instance.isTrigger(Buttons.B))
                        {
                            MySystem.Sound.Instance.PlaySeCancel();
                            titleMode = TitleMode.Menu;
                        }
                        else if (Input.Instance.isTrigger(Buttons.A))
                        {
                            // A locked stage plays the error sound and starts a 30-frame cursor
                            // shake instead of starting the game.
                            if (isPlayable(selectLevel, selectStage))
                            {
                                // The stage is set before the 30-frame fade, and the BGM fades out
                                // over the same 30 frames.
                                TaskGame2.Instance.SetStage(selectLevel, selectStage);

                                titleMode = TitleMode.ToGame;
                                modeFrame = 0;
                                MySystem.Sound.Instance.PlaySeDecide();

                                MySystem.Sound.Instance.FadeOutBgm(30);
                            }
                            else
                            {
                                MySystem.Sound.Instance.PlaySeError();
                                vibrationCount = 30;
                            }
                        }
                        else
                        {
                            int lastLevel = selectLevel;
                            int lastStage = selectStage;

                            if ((nowPad.ThumbSticks.Left.Y < -0.5f && lastPad.ThumbSticks.Left.Y >= -0.5f)
                                || Input.Instance.isTrigger(Buttons.DPadDown))
                            {
                                // The lowest selectable level index is 4, or 3 when clearStage[4]
                                // is -2, which also hides that row in DrawSelect. Up and down
                                // clamp and do not wrap.
                                int max = 4;
                                if (MyGame.Instance.gameInfo.clearStage[4] == -2)
                                {
                                    max--;
                                }

                                if (selectLevel < max)
                                {
                                    selectLevel += 1;
                                }
                            }

                            if ((nowPad.ThumbSticks.Left.Y > 0.5f && lastPad.ThumbSticks.Left.Y <= 0.5f)
                                || Input.Instance.isTrigger(Buttons.DPadUp))
                            {
                                if (selectLevel > 0)
                                {
                                    selectLevel -= 1;
                                }
                            }
                            // Only the target changes here. The visible cursor reaches it through
                            // the easing at the end of Update.
                            selectTarget.Y = selectLevel;

                            if (Input.Instance.isAutoRepeat(Buttons.LeftThumbstickLeft)
                                || (nowPad.ThumbSticks.Left.X < -0.5f && lastPad.ThumbSticks.Left.X >=-0.5f)
                                || Input.Instance.isTrigger(Buttons.DPadLeft)
                                || Input.Instance.isAutoRepeat(Buttons.DPadLeft))
                            {
                                if (selectStage > 0)
                                {
                                    selectStage -= 1;
                                }
                            }

                            if (Input.Instance.isAutoRepeat(Buttons.LeftThumbstickRight)
                                || (nowPad.ThumbSticks.Left.X > 0.5f && lastPad.ThumbSticks.Left.X <= 0.5f)
                                || Input.Instance.isTrigger(Buttons.DPadRight)
                                || Input.Instance.isAutoRepeat(Buttons.DPadRight))
                            {
                                // Stages are indexed 0 to 9 in every level and do not wrap.
                                if (selectStage < 9)
                                {
                                    selectStage += 1;
                                }
                            }
                            selectTarget.X = selectStage;

                            // The cursor sound plays only when the selection actually moved, so
                            // pressing against an edge is silent.
                            if (lastLevel != selectLevel || lastStage != selectStage)
                                MySystem.Sound.Instance.PlaySeCursor();
                        }
                    }
                    break;
                case TitleMode.PleaseSignedIn:
                    {
                        if (Input.Instance.isTrigger(Buttons.A) || Input.Instance.isTrigger(Buttons.B))
                        {
                            titleMode = TitleMode.Menu;
                            MySystem.Sound.Instance.PlaySeCancel();
                        }
                    }
                    break;
                case TitleMode.Credits:
                    {
                        if (Input.Instance.isTrigger(Buttons.A) || Input.Instance.isTrigger(Buttons.B))
                        {
                            titleMode = TitleMode.Info;
                            MySystem.Sound.Instance.PlaySeCancel();
                        }
                    }
                    break;
                case TitleMode.Help:
                    {
                        if (Input.Instance.isTrigger(Buttons.A) || Input.Instance.isTrigger(Buttons.B))
                        {
                            titleMode = TitleMode.Info;
                            MySystem.Sound.Instance.PlaySeCancel();
                        }
                    }
                    break;
                case TitleMode.ToGame:
                    {
                        // Fades from 0 down to -1 over 30 frames, then hands control to the game
                        // task with BGM enabled.
                        SceneGraph.Instance.fade = -modeFrame / 30.0f;

                        if (++modeFrame >= 30)
                        {
                            TaskGame2.Instance.isBgmPlay = true;
                            MySystem.Task.change(TaskGame2.Instance);
                        }
                    }
                    break;
                case TitleMode.ToExit:
                    {
                        // Same 30-frame fade as ToGame, ending by exiting the game.
                        SceneGraph.Instance.fade = -modeFrame / 30.0f;

                        if (++modeFrame >= 30)
                        {
                            MyGame.Instance.Exit();
                        }
                    }
                    break;
            }
            // Moves the visible cursor 20% of the remaining distance every frame. For example,
            // going from 0 to a target of 1 gives 0.2, then 0.36, then 0.488.
            selectCursor = selectCursor * 0.8f + selectTarget * 0.2f;
        }

        /// <summary>
        /// A stage is open when its index is at most one past the level's clear record. For
        /// example, a record of 2 opens stages 0 to 3, and a record of -1 opens only stage 0. Trial
        /// mode locks levels 2 and up, and DrawMiniStage repeats this rule for its panels.
        /// </summary>
        private bool isPlayable(int level, int stage)
        {
            if (Guide.IsTrialMode && level >= 2)
                return false;
            if (stage <= MyGame.Instance.gameInfo.clearStage[level] + 1)
                return true;

            return false;
        }

        protected override void Draw()
        {
            // Rebuilds the backdrop every frame in this order: lights from the balls, cube and
            // ball shapes, the shadow map, the balls' environment cube maps, and then the final
            // pass to the back buffer.
            scene.setupSceneGraph();
            scene.drawSceneObject = null;

            SceneGraph.Instance.ClearBall();
            SceneGraph.Instance.ClearPointLight();

            TamaBase.AddPointLight(tamas.ToArray());

            Shape.ClearDraw();
            
            // Builds a 3×3×3 block of cubes at -1, 0 and 1 metres on each axis. The fixed seed
            // gives every cube the same quarter-turn rotations every frame, so the block does not
            // flicker.
            float meterPerIndex = 0.5f;
            ShapeBase shape = Shape.Get("cube2");

            Matrix scale = Matrix.CreateScale(meterPerIndex * 0.5f);
            Random r = new Random(999);
            for (int z = -2; z <= 2; z += 2)
            {
                for (int y = -2; y <= 2; y += 2)
                {
                    for (int x = -2; x <= 2; x += 2)
                    {
                        Matrix geometry = scale
                            * Matrix.CreateRotationX(FMath.PI / 2 * r.Next(4))
                            * Matrix.CreateRotationY(FMath.PI / 2 * r.Next(4))
                            * Matrix.CreateRotationZ(FMath.PI / 2 * r.Next(4))
                            * Matrix.CreateTranslation(x * meterPerIndex, y * meterPerIndex, z * meterPerIndex);

                        Color diffuseColor = (((x + y + z) & 2) == 0)
                            ? new Hsv(0.0f, 0.0f, 0.9f).ToColor()
                            : new Hsv(0.4f, 0.5f, 0.9f).ToColor();
                        diffuseColor = new Hsv(0.0f, 0.0f, 0.9f).ToColor();
                        shape.Add(ShapeType.Normal, geometry, diffuseColor);
                    }
                }
            }

            foreach(Tama tama in tamas)
            {
                float reflectance = 0.13f;
                float refractiveIndex = 1.77f;

                tama.shapeBall.diffuse = tama.diffuse;
                // Packs the ball's own reflectance and transmissivity together with a fixed
                // reflectance of 0.13 and the reciprocal of a refractive index offset by 0.1.
                tama.shapeBall.param = new Vector4(tama.reflectance, tama.transmissivity, reflectance, 1 / (refractiveIndex + 0.1f));
                tama.shapeBall.geometry =
                    Matrix.CreateScale(tama.radius)
                    * Matrix.CreateTranslation(tama.position);
                Shape.AddBall(tama.shapeBall);
            }

            scene.DrawShadowMap();

            // Masking off the sign bit keeps the modulus non-negative even after frame overflows.
            // The result steps through the cube targets, one per frame.
            int cubeTextureTargetIndex = (frame & 0x7fffffff) % scene.cubeRenderTarget.Length;

            // The small environment target is bound while the balls' cube maps are rendered, and
            // the full-size one is bound for the main pass.
            SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTargetSmall[cubeTextureTargetIndex]);

            TamaBase.UpdateCubeTexture(tamas.ToArray(), 1, delegate()
            {
                scene.Draw(false);
            });

            SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTarget[cubeTextureTargetIndex]);

            float sin = FMath.Sin(frame << 4);
            // Places the camera 3 units out and rotates it about the origin. It tilts up to ±45°
            // about X and turns steadily about Y, and the view matrix is the inverse of this
            // placement.
            Matrix world = Matrix.CreateTranslation(0, 0, 3)
                * Matrix.CreateRotationX(sin * 45.0f * FMath.PI / 180)
                * Matrix.CreateRotationY(FMath.AngleToRadian(frame << 6));
            Matrix view = Matrix.Invert(world);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(45.0f * FMath.PI / 180, MyGame.Instance.aspectRatio, Scene.zNear, Scene.zFar);

            SceneGraph.Instance.SetCamera(view, projection);

            ShapeBall.except_id = -1;
            MyGame.Instance.SetRenderTargetBackBuffer();

            scene.Draw(true);

            #region タイトル／ロゴ
            if (titleMode == TitleMode.Title)
            {
                SpriteFont font = MyGame.Instance.fonts["Anzu"];
                // Pulses the prompt's brightness between 0.15 and 0.55. It is drawn five times
                // with additive blending, offset by up to half a pixel in four directions, so it
                // thickens as it brightens.
                float pal = FMath.Sin(frame << 10);
                Color color = new Hsv(0, 0, 0.35f + pal * 0.2f).ToColor();
                float outlineSpacing = (pal + 1) * 0.5f * 0.5f + 0;

                sb.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                Text.DrawStringCenter(sb, font, MessageTable.push, new Vector2(MyGame.Instance.backBufferWidth / 2, 650), color, 1.3f);
                Text.DrawStringCenter(sb, font, MessageTable.push, new Vector2(MyGame.Instance.backBufferWidth / 2 + outlineSpacing, 650), color, 1.3f);
                Text.DrawStringCenter(sb, font, MessageTable.push, new Vector2(MyGame.Instance.backBufferWidth / 2 - outlineSpacing, 650), color, 1.3f);
                Text.DrawStringCenter(sb, font, MessageTable.push, new Vector2(MyGame.Instance.backBufferWidth / 2, 650 + outlineSpacing), color, 1.3f);
                Text.DrawStringCenter(sb, font, MessageTable.push, new Vector2(MyGame.Instance.backBufferWidth / 2, 650 - outlineSpacing), color, 1.3f);
                sb.End();
            }
            #endregion
        }

        protected override void PostDrawInFrame()
        {
            DrawUI();
        }
        /// <summary>
        /// Draws the 2D layer for the current mode. StorageSelectFirst, ToExit and any other
        /// unlisted mode draw nothing here.
        /// </summary>
        private void DrawUI()
        {
            sb.Begin(
                SpriteSortMode.Deferred,
                BlendState.Opaque,
                SamplerState.PointClamp,
                DepthStencilState.None,
                RasterizerState.CullNone);

            sb.End();

            Color fontColor = new Color(240, 240, 240);
            SpriteFont font = MyGame.Instance.fonts["Anzu"];

            switch (titleMode)
            {
                default:
                    return;
                case TitleMode.Title:
                    {
                        sb.Begin();
                        sb.Draw(textureTitle, new Vector2((MyGame.Instance.backBufferWidth - textureTitle.Width) / 2, 120), Color.White);

                        Text.DrawStringCenterEdge(sb, font, "EXAMPLE STUDIO", new Vector2(MyGame.Instance.backBufferWidth / 2, 825), fontColor, 1.8f);
                        Text.DrawStringCenterEdge(sb, font, "www.studio.example", new Vector2(MyGame.Instance.backBufferWidth / 2, 900), fontColor, 1.8f);

                        sb.End();
                        break;
                    }
                case TitleMode.Menu:
                case TitleMode.PleaseSignedIn:
                    {
                        sb.Begin();

                        // Shows the storage-selection notice whenever no storage device is
                        // connected. The settings and info screens check the same way.
                        if (!MyGame.Instance.storageManager.isStorageConnected)
                        {
                            Menu.DrawSelectedStorage(sb);
                        }
                        DrawMenu();

                        if (titleMode == TitleMode.PleaseSignedIn)
                        {
                            Menu.DrawMenu(sb, new string[]{ MessageTable.pleaseSignedIn },
                            (MyGame.Instance.backBufferWidth - 1300) / 2, 500, -1, 0.0f, 1300);
                        }
                        sb.End();                        
                    }
                    break;
                case TitleMode.StorageSelect:
                case TitleMode.StorageDispError:
                case TitleMode.SettingSaving:
                case TitleMode.Settings:
                    {
                        sb.Begin();
                        if (!MyGame.Instance.storageManager.isStorageConnected)
                        {
                            Menu.DrawSelectedStorage(sb);
                        }

                        DrawMenu();
                        DrawSetting();

                        if (titleMode == TitleMode.SettingSaving)
                        {
                            Menu.DrawNowSaving(sb);
                        }
                        else if(titleMode == TitleMode.StorageDispError)
                        {
                            // Pads the message with d full-width spaces on each side to centre it
                            // in about 16 characters. For example, a 10-character message gets 3
                            // spaces per side.
                            int d = (16 - storageErrorMessage.Length) / 2;
                            Menu.DrawMenu(sb, new string[]{ new string('　',d )+ storageErrorMessage + new string('　',d )},
                                (MyGame.Instance.backBufferWidth - 1200) / 2, 500, -1, 0.0f, 1200);
                        }
                        sb.End();
                    }
                    break;
                case TitleMode.Select:
                    {
                        DrawSelect();
                    }
                    break;
                case TitleMode.ToGame:
                    {
                        DrawSelectedStage();
                    }
                    break;
                case TitleMode.Info:
                    {
                        sb.Begin();

                        if (!MyGame.Instance.storageManager.isStorageConnected)
                        {
                            Menu.DrawSelectedStorage(sb);
                        }
                        DrawMenu();
                        DrawInfoMenu();
                        sb.End();
                    }
                    break;
                case TitleMode.Credits:
                    {
                        sb.Begin();
                        Menu.DrawCredits(sb);
                        sb.End();
                    }
                    break;
                case TitleMode.Help:
                    {
                        sb.Begin();
                        Menu.DrawHelp(sb);
                        sb.End();
                    }
                    break;
            }
        }

        private void DrawMenu()
        {
            // Leaving trial mode while the cursor is on the marketplace item puts it back on the
            // first item.
            if (!Guide.IsTrialMode && menuCursor == 4) menuCursor = 0;
            
            Menu.DrawMenu(sb,
                Guide.IsTrialMode? MessageTable.titleMenuItemsTrial: MessageTable.titleMenuItems,
                590, 450, menuCursor, ((menuCursorCount & 31) / 32.0f), 800);
        }

        private void DrawInfoMenu()
        {
            Menu.DrawMenu(sb, MessageTable.titleInfoItems,
                740, 650, infoCursor, ((infoCursorCount & 31) / 32.0f), 750);
        }

        private void DrawSetting()
        {
            int x = 740; 
            int y = LevelHeight;
            Menu.DrawMenu(sb, MessageTable.settingItems,
                x, y, settingCursor, ((settingCursorCount & 31) / 32.0f), 950);

            // The volume numbers are drawn in the settings menu's rows 0 and 1, 700 pixels right
            // of the labels, in full-width digits.
            Menu.DrawMenuText(sb, Menu.NumberToZenkaku(MyGame.Instance.gameInfo.bgmVolume.ToString()),
                x + 700, y, 0, Color.Black);

            Menu.DrawMenuText(sb, Menu.NumberToZenkaku(MyGame.Instance.gameInfo.seVolume.ToString()),
                x + 700, y, 1, Color.Black);
        }

        private void DrawSelect()
        {
            SpriteFont font = MyGame.Instance.fonts["Anzu"];

            Color fontColor = new Color(240, 240, 240);

            int idx = 0;

            sb.Begin();
            // Each level is a coloured band 90 pixels tall with a 5-pixel divider 530 pixels below
            // it, positioned relative to the eased cursor. Stage panels and names are drawn only
            // for rows within two levels of the cursor.
            for (int j = 0; j < TaskGame2.LevelCount; j++)
            {
                if (j == 4 && MyGame.Instance.gameInfo.clearStage[j] == -2)
                    continue;
                Color c = new Hsv(0.1f + 0.2f * j, 0.75f, 0.5f).ToColor();
                c.A = 0;
                sb.Draw(MyGame.Instance.texture1x1white, new Rectangle(0, 255 + (int)((j - selectCursor.Y) * LevelHeight), MyGame.Instance.backBufferWidth, 90), c);
                sb.Draw(MyGame.Instance.texture1x1white, new Rectangle(0, 255 + (int)((j - selectCursor.Y) * LevelHeight) + 530, MyGame.Instance.backBufferWidth, 5), c);

                if (Math.Abs(j - selectCursor.Y) < 2)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (DrawMiniStage(j, i, Vector2.Zero))
                        {
                            idx++;
                        }
                    }
                    Text.DrawStringEdge(sb, font, MessageTable.levelNames[j], new Vector2(250, 260 + (j - selectCursor.Y) * LevelHeight), fontColor, 2);
                    if (Guide.IsTrialMode && j >= 2)
                    {
                        Text.DrawStringEdge(sb, font, MessageTable.trialNotSelect, new Vector2(690, 260 + (j - selectCursor.Y) * LevelHeight),
                            fontColor, 2);
                    }
                }
            }
            sb.End();

            // Random shake of up to 10 pixels per axis right after a locked choice, shrinking
            // linearly to nothing as vibrationCount runs down over 30 frames.
            Vector2 v = new Vector2(Rnd.NextFloat(-1, 1), Rnd.NextFloat(-1, 1)) * vibrationCount * 10.0f / 30;

            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

            // The cursor turns gray over a locked stage. Its X, 300 + 120 × cursor + 150, is the
            // centre of the selected 300-pixel panel, because DrawMiniStage places panel i at 300
            // + 400i − 280 × cursor. For example, stage 2 gives 690 for both.
            sb.Draw(isPlayable(selectLevel, selectStage) ? MyGame.Instance.textureCursor : MyGame.Instance.textureCursorGray
                , new Vector2(300 + 120 * selectCursor.X + 150 - MyGame.Instance.textureCursor.Width / 2,
                                400 + FMath.Sin(frame << 11) * 30 + 150 - MyGame.Instance.textureCursor.Height / 2) + v
                , new Color(1.0f, 1.0f, 1.0f, 0.75f));
            sb.End();
        }
        private void DrawSelectedStage()
        {
            // Progress runs from 0 to 1 over the 30 fade frames, rising fastest at the start
            // because of the 0.75 power.
            float progress = FMath.Pow(modeFrame / 30.0f, 0.75f);

            SpriteFont font = MyGame.Instance.fonts["Anzu"];

            Color fontColor = new Color(240, 240, 240);

            sb.Begin();
            for (int j = 0; j < TaskGame2.LevelCount; j++)
            {
                if (Math.Abs(j - selectCursor.Y) >= 2)
                    continue;

                for (int i = 0; i < 10; i++)
                {
                    // Pushes every panel away from the selected one in proportion to its stage and
                    // level distance. The selected panel stays put because its offset is zero.
                    DrawMiniStage(j, i, new Vector2(i - selectStage, j - selectLevel) * progress * LevelHeight);
                }

                Text.DrawStringEdge(sb, font, MessageTable.levelNames[j], new Vector2(250, 260 + (j - selectCursor.Y) * LevelHeight), fontColor, 2);
            }
            sb.End();

            // a drops to 0 when progress reaches 0.75, so the cursor halves vanish before the
            // transition ends.
            float a = 0.75f - progress * 1;

            if (a > 0)
            {
                // The bob shrinks with the square of the remaining progress. The cursor is then
                // drawn as left and right halves moving apart by up to 120 pixels each.
                Vector2 v = new Vector2(300 + 120 * selectCursor.X + 150 - MyGame.Instance.textureCursor.Width / 2,
                    400 + FMath.Sin(frame << 11) * 30 * FMath.Pow(1 - progress, 2) + 150 - MyGame.Instance.textureCursor.Height / 2);
                int textureCursorWidth = MyGame.Instance.textureCursor.Width;
                int textureCursorHeight = MyGame.Instance.textureCursor.Height;
                float distance = progress * 120;

                sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                sb.Draw(MyGame.Instance.textureCursor
                    , v + new Vector2(-distance, 0)
                    , new Rectangle(0, 0, textureCursorWidth / 2, textureCursorHeight)
                    , new Color(1.0f, 1.0f, 1.0f, a));
                sb.Draw(MyGame.Instance.textureCursor
                    , v + new Vector2(textureCursorWidth / 2 + distance, 0)
                    , new Rectangle(textureCursorWidth / 2, 0, textureCursorWidth / 2, textureCursorHeight)
                    , new Color(1.0f, 1.0f, 1.0f, a));

                sb.End();
            }
        }
        private bool DrawMiniStage(int level, int index, Vector2 offset)
        {
            SpriteFont font = MyGame.Instance.fonts["Anzu"];

            Color fontColor = new Color(240, 240, 240);
            Color captionColor = fontColor;
            // Panel origin before the offset: 400 pixels between stages and LevelHeight between
            // levels, with the selected stage centred under the cursor. Panels lying fully outside
            // the screen, allowing a 60-pixel margin above and to the left and 420 pixels of panel
            // extent, are skipped and return false.
            Vector2 p = offset + new Vector2(300 + 400 * index - selectCursor.X * 280, 400 + (level - selectCursor.Y) * LevelHeight);
            if (p.X - 60 > MyGame.Instance.backBufferWidth) return false;
            if (p.X + 420 < 0) return false;
            if (p.Y - 60 > MyGame.Instance.backBufferHeight) return false;
            if (p.Y + 420 < 0) return false;

            // The modulus wraps the stage index when a level has fewer than ten maps.
            StageInfo info = StageInfo.stageList[level][index % StageInfo.stageList[level].Length];

            bool isPlayable = index <= MyGame.Instance.gameInfo.clearStage[level] + 1;
            if (Guide.IsTrialMode && level >= 2)
                isPlayable = false;

            bool isSelect = level == selectLevel && index == selectStage;

            // A record of 100 is shown as empty text. Any other value is shown with the step
            // suffix, and only on open stages.
            int record = MyGame.Instance.gameInfo.stepRecord[level][index];

            DrawMiniMap(sb, info.stageMap,
                level, index, p.X, p.Y, isPlayable);

            Text.DrawStringCenter(sb, font, MessageTable.stageStr + " " + (index + 1).ToString(),
                new Vector2(p.X + 150, p.Y - 60 + 35 + 0), captionColor, 1.5f);
            string captionText = MyGame.Instance.isJapanese ? info.captionJpn : info.captionEng;
            // Locked stages show a fixed caption instead of the stage caption. The selected
            // stage's caption is drawn 1.5 times larger.
            Text.DrawStringCenter(sb, font, isPlayable ? captionText : MessageTable.M["cl_st"],
                new Vector2(p.X + 150, p.Y + 300 + 30 - 0), captionColor, isSelect ? 1.5f : 1.0f);

            string recordText;
            if (isPlayable)
            {
                recordText = record == 100 ? "" : record.ToString() + MessageTable.stepStr;
                Text.DrawStringEdge(sb, font, recordText,
                     new Vector2(p.X + 10, p.Y + 10), new Color(240, 240, 240), 1.0f);
            }

            return true;
        }

        /// <summary>
        /// A fixed culture for int.Parse so map numbers parse the same whatever the system culture
        /// is.
        /// </summary>
        private static System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// One box (type 0) or ball (type 1) of a mini-map at grid coordinates. It is mutable so
        /// DrawMiniMap can rotate it in place.
        /// </summary>
        private class MiniChip : IComparable<MiniChip>
        {
            public MiniChip(int type, int x, int y, int z)
            {
                this.type = type;
                this.x = x;
                this.y = y;
                this.z = z;
            }
            public int type;
            public int x, y, z;

            /// <summary>
            /// Orders chips by y, then x, then z, all ascending. DrawMiniMap draws them in this
            /// order.
            /// </summary>
            public int CompareTo(MiniChip other)
            {
                if (this.y < other.y) return -1;
                if (this.y > other.y) return 1;
                if (this.x < other.x) return -1;
                if (this.x > other.x) return 1;
                if (this.z < other.z) return -1;
                if (this.z > other.z) return 1;

                return 0;
            }
        }

        private void DrawMiniMap(SpriteBatch sb, string[] lines, int level, int index, float sx, float sy, bool enable)
        {
            Color shadow = new Color(0, 0, 0, 0.25f);
            sb.Draw(MyGame.Instance.texture1x1white, new Rectangle((int)sx,(int)sy,300,300), shadow);

            List<MiniChip> list = new List<MiniChip>();

            int count = 1;

            int camYaw = 0;
            string[] textVecBuf = lines[count++].Split(',');
            // The yaw value from the map is scaled by 16384 into the angle units FMath takes.
            camYaw = int.Parse(textVecBuf[5], ci) * 16384;

            int numBoxes = 0;
            textVecBuf = lines[count++].Split(' ');
            numBoxes = int.Parse(textVecBuf[0], ci);
            for (int i = 0; i < numBoxes; i++)
            {
                textVecBuf = lines[count++].Split(',');
                int x = int.Parse(textVecBuf[0], ci);
                int y = int.Parse(textVecBuf[1], ci);
                int z = int.Parse(textVecBuf[2], ci);
                list.Add(new MiniChip(0, x, y, z));
            }

            int numBalls = 0;
            textVecBuf = lines[count++].Split(' ');
            numBalls = int.Parse(textVecBuf[0], ci);
            for (int i = 0; i < numBalls; i++)
            {
                textVecBuf = lines[count++].Split(',');
                int x = int.Parse(textVecBuf[0], ci);
                int y = int.Parse(textVecBuf[1], ci);
                int z = int.Parse(textVecBuf[2], ci);
                list.Add(new MiniChip(1, x, y, z));
            }

            // Sine and cosine are truncated to int, so the rotated coordinates stay integers on
            // the grid.
            int sin = (int)FMath.Sin(-camYaw + 16384);
            int cos = (int)FMath.Cos(-camYaw + 16384);

            foreach (var chip in list)
            {
                int _x = chip.x;
                int _z = chip.z;
                // Rotates each chip about the vertical axis by the map's yaw, leaving y unchanged,
                // so the mini-map faces the way the stage camera does.
                chip.x = cos * _x + sin * _z;
                chip.z = -sin * _x + cos * _z;
            }
            list.Sort();

            Texture2D texture;


            Color color = enable ? Color.White : new Color(0.5f, 0.5f, 0.5f);

            Vector2 min = new Vector2(1000000000, 1000000000);
            Vector2 max = new Vector2(-1000000000, -1000000000);
            Vector2 center = Vector2.Zero;
            int fz = -100;
            // Makes two passes over the same sorted chips. The first collects the bounding box of
            // every sprite, and the second draws them shifted so the box centre lands on the panel
            // centre at 150, 150.
            for (int i = 0; i < 2; i++)
            {
                foreach (var chip in list)
                {
                    // Isometric projection with 38-pixel steps. For example, chip (1, 0, 0) goes
                    // to (38, 19), and each unit of height lifts a chip 38 pixels. Ball sprites
                    // are nudged 10 pixels right and down.
                    float x = 38 * (chip.x - chip.z);
                    float y = 19 * (chip.x + chip.z) - chip.y * 38;
                    if (chip.type == 0)
                    {
                        texture = textureBox;
                    }
                    else
                    {
                        texture = textureBall;
                        x += 10;
                        y += 10;
                    }

                    if (i == 0)
                    {
                        min.X = Math.Min(min.X, x);
                        min.Y = Math.Min(min.Y, y);
                        max.X = Math.Max(max.X, x + texture.Width);
                        max.Y = Math.Max(max.Y, y + texture.Height);

                        fz = Math.Max(fz, chip.x + chip.z);
                    }
                    else
                    {
                        sb.Draw(texture
                        , new Vector2(sx + x + 150 - center.X, sy + y + 150 - center.Y)
                        , color);
                    }
                }
                if (i == 0)
                {
                    center = (min + max) * 0.5f;
                }
            }
            // Locked stages are tinted gray by the draw colour above, and a question mark is
            // centred over the panel.
            if (!enable)
            {
                sb.Draw(textureQuestion
                    , new Vector2(sx + 150 - textureQuestion.Width / 2,
                                  sy + 150 - textureQuestion.Height / 2)
                        , Color.White);
            }
        }
    }
}
