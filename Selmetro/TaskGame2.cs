/*
 * Runs one stage of a grid puzzle. The player's avatar walks over the faces of boxes, goes around
 * edges, climbs walls and pushes Tamas until every Tama sits on a goal cell, or, on a stage with
 * no Tamas, until the player stands on one. SetStage picks the stage that the next Initialize
 * builds, and because the task is re-entered through the same Instance, Initialize must reset
 * every field before MakeStage parses the stage text. Each Update handles camera and avatar
 * buttons, lets an active Script take input, then runs the Mode state machine, where Play calls
 * ActionPlayer to start moves and CheckClear to end the stage. UpdatePlayer and UpdateTama animate
 * moves by advancing movePhase and commit the pending new* values when it reaches 1, and
 * UpdateCamera then follows the player. Draw renders the 3D scene through the shared scene graph,
 * PostDraw overlays the HUD, banners and menus, and boxes, Tamas and goals are plain lists
 * searched linearly by grid cell.
 */
namespace Selmetro
{
	partial class TaskGame2 : MySystem.Task
	{
		public const int LevelCount = 5;
		/// <summary>
		/// When true, Initialize restarts the BGM even if the right track is already playing. The
		/// Clear exit sets it to false so the music carries into the next stage, and Retry sets it
		/// to true so the track starts over.
		/// </summary>
		public bool isBgmPlay = true;
		/// <summary>
		/// Fixed en-US culture for every int.Parse in MakeStage, so stage text parses the same
		/// whatever the device locale is.
		/// </summary>
		private static System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

		#region field

		/// <summary>
		/// The single game task. Clear and Retry change to this same object, so anything from the
		/// previous attempt survives into the next Initialize unless that method resets it.
		/// </summary>
		public static readonly TaskGame2 Instance = new TaskGame2();

		/// <summary>
		/// Replaced by MakeStage on every Initialize. It holds the grid position, facing, move
		/// animation and avatar.
		/// </summary>
		Player player;
		/// <summary>
		/// Count of Update calls since Initialize. It drives the 30-frame fade-in and every
		/// frame-based animation in the drawing code.
		/// </summary>
		int frame;
		/// <summary>
		/// Cycles through 0–59. Update turns it into goalBrightness, and UpdateSparks bursts while
		/// it is below 3.
		/// </summary>
		int goalFrame;

		/// <summary>
		/// For each up direction, indexed by Dir3D, a front direction perpendicular to it.
		/// LoadContent builds the per-face matrices from it and a new Player faces this way, so
		/// every entry must stay at right angles to its key.
		/// </summary>
		static readonly Dir3D[] localFrontDir = new Dir3D[]
		{
			Dir3D.ZPositive,	// XPositive
			Dir3D.ZPositive,	// XNegative
			Dir3D.XPositive,	// YPositive
			Dir3D.XPositive,	// YNegative
			Dir3D.YPositive,	// ZPositive
			Dir3D.YPositive,	// ZNegative
		};
		/// <summary>
		/// One rotation per up direction, filled by LoadContent, whose local Y is that face's
		/// normal. The matrices are orthonormal, so the movement code uses Transpose as the inverse
		/// to turn world directions into face-local ones.
		/// </summary>
		Microsoft.Xna.Framework.Matrix[] localMatrix = new Microsoft.Xna.Framework.Matrix[6];

		/// <summary>
		/// Holds the particles emitted around Tamas while a clear mode is active.
		/// </summary>
		SparkManager sparkManager = new SparkManager();

		/// <summary>
		/// Unit grid step per Dir3D in enum order. getDir3DIVector indexes it by the enum's integer
		/// value, so the order here must match Dir3D.
		/// </summary>
		static readonly IVector3[] Dir3DIVector = new IVector3[]
		{
			new IVector3(1, 0, 0),	// XPositive
			new IVector3(-1, 0, 0),	// XNegative
			new IVector3(0, 1, 0),	// YPositive
			new IVector3(0, -1, 0),	// YNegative
			new IVector3(0, 0, 1),	// ZPositive
			new IVector3(0, 0, -1),	// ZNegative
		};

		/// <summary>
		/// Stage contents, rebuilt by MakeStage. Every lookup returns the first entry found at a
		/// cell, so each cell is expected to hold at most one of each kind.
		/// </summary>
		System.Collections.Generic.List<Goal> goals = new System.Collections.Generic.List<Goal>();
		/// <summary>
		/// A Tama occupies the cell one step along its upDir from its targetBox, which is the cell
		/// it rests on. The map lookups, CheckClear and the undo snapshot all work with that
		/// occupied cell.
		/// </summary>
		System.Collections.Generic.List<Tama> tamas = new System.Collections.Generic.List<Tama>();
		System.Collections.Generic.List<Box> boxes = new System.Collections.Generic.List<Box>();

		public bool isDrawFloorBlock = true;
		public bool isDrawIsGround;
		/// <summary>
		/// When set, ConstructScene adds small eye and nose cubes to each Tama.
		/// </summary>
		public bool isDrawFace;
		/// <summary>
		/// When set, PostDraw shows the shadow map in the top-right corner of the screen.
		/// </summary>
		public bool isDrawTest2D;
		/// <summary>
		/// When set, Update skips the script and mode logic, boxes and Tamas are drawn at 85% size,
		/// the foreground is skipped and the edit cursor is drawn instead.
		/// </summary>
		public bool isEditMode;
		/// <summary>
		/// Grid cell outlined by ConstructScene in edit mode.
		/// </summary>
		public IVector3 editCursor = new IVector3(0, 0, 0);

		/// <summary>
		/// World-space size of one grid cell. ConvertBoxVector maps a cell to its centre, and most
		/// offsets in the animation code are fractions of this value.
		/// </summary>
		public static float boxUnit = 0.5f;
		/// <summary>
		/// The stage that Initialize loads. On clearing, Play calls SetStage before the exit fade,
		/// so these already name the next stage while the cleared one is still on screen.
		/// </summary>
		int stageLevel;
		int stageIndex;
		StageInfo stageInfo;
		FgType stageForeground;
		BoxType stageBoxType;

		/// <summary>
		/// Copies of the stage fields taken in Initialize. The HUD text, goal colours, box style
		/// and foreground read these, so they keep showing the stage being played after a clear has
		/// advanced stageLevel and stageIndex.
		/// </summary>
		int dispStageLevel;
		int dispStageIndex;
		string dispStageCaptionJpn;
		string dispStageCaptionEng;
		FgType dispForeground;
		BoxType dispBoxType;

		/// <summary>
		/// The running start, end or give-up script. While it is non-null it receives the A and
		/// Start input and the Mode switch in Update does not run. It is set back to null once its
		/// Update returns false.
		/// </summary>
		Script script;

		/// <summary>
		/// Current state of Update's state machine. ActionPlayer runs only in Play.
		/// </summary>
		Mode mode;
		/// <summary>
		/// Undo history with one snapshot per counted step. IncrementStep appends the state from
		/// before the move and Back removes the last one, so its length follows player.step.
		/// </summary>
		System.Collections.Generic.List<StepStat> stepStats = new System.Collections.Generic.List<StepStat>();

		/// <summary>
		/// Frames spent in an exit mode after its script has finished. The screen fades out over 30
		/// of them before the task changes.
		/// </summary>
		int toExitFrame;
		/// <summary>
		/// Frames since the clear, and the smoothed wobble size that PostDraw applies to the clear
		/// banner letters. clearR starts at 500 on each normal Clear.
		/// </summary>
		int clearFrame;
		float clearR;
		/// <summary>
		/// Frames since play began. It plays the start jingle at 0 and times the start banner for
		/// the first 90 frames. Only Initialize zeroes it, so returning from the menu does not
		/// replay the jingle.
		/// </summary>
		int startFrame;
		/// <summary>
		/// Selected menu row, 0–3, and frames since it last moved. DrawMenu turns the count into a
		/// 32-frame blink phase.
		/// </summary>
		int menuCursor;
		int menuCursorCount;

		/// <summary>
		/// Selected settings row, 0–2 (BGM volume, SE volume, help), and its blink counter.
		/// </summary>
		int settingCursor;
		int settingCursorCount;

		/// <summary>
		/// Equals 1 at the start of each goalFrame cycle and falls to 0 along a square-root curve.
		/// It brightens Tamas on goals and the goal markers.
		/// </summary>
		float goalBrightness;
		Microsoft.Xna.Framework.Matrix dispCameraMatrix;

		/// <summary>
		/// Whether A is held, which switches moves from walking to pushing or carrying a Tama.
		/// ActionPlayer updates it only after the Player's first 10 action frames, so it stays
		/// false at the start of each attempt.
		/// </summary>
		bool isShiftActionArrows;

		/// <summary>
		/// Created by MakeStage. UpdateCamera moves it after the player, and Draw takes the view
		/// and projection from it.
		/// </summary>
		Camera camera;
		#endregion

		/// <summary>
		/// Short-named accessors for the game object's sprite batch, debug font and scene.
		/// </summary>
		Microsoft.Xna.Framework.Graphics.SpriteBatch sb
		{
			get { return MyGame.Instance.spriteBatch; }
		}

		Utility.DebugFont df
		{
			get { return MyGame.Instance.debugFont; }
		}

		Scene scene
		{
			get { return MyGame.Instance.scene; }
		}

		/// <summary>
		/// Private, so the task exists only as Instance.
		/// </summary>
		TaskGame2()
		{
		}

		#region static methods
		/// <summary>
		/// Returns the avatar of the current Player. player is null until the first Initialize.
		/// </summary>
		public Avatar GetPlayerAvatar()
		{
			return player.avatar;
		}

		/// <summary>
		/// True in any of the three modes entered on clearing. It enables the spark burst and the
		/// clear banner and hides the move arrows.
		/// </summary>
		bool isClear()
		{
			return mode == Mode.Clear || mode == Mode.ClearTrial || mode == Mode.AllClear;
		}

		// clear condition
		bool CheckClear()
		{
			// With no Tamas the player must stand on a goal: the cell above the box under its feet
			// must be a goal. Its offset from the face centre must also be under 0.08, about a
			// sixth of a cell at boxUnit 0.5, so the player has to come near the centre.
			if (tamas.Count == 0)
			{
				if (!isMapGoal(player.targetBox + getDir3DIVector(player.upDir)))
					return false;

				if (player.localTrans.Length() >= 0.08f)
					return false;
			}
			else
			{
				// With Tamas present, every Tama's occupied cell must be a goal and the player's
				// position does not matter. Extra goals left uncovered do not stop the clear.
				foreach (Tama tamaIter in tamas)
				{
					if (!isMapGoal(tamaIter.targetBox + getDir3DIVector(tamaIter.upDir)))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Converts to float and reuses the threshold test below.
		/// </summary>
		static Dir3D getDir3D(IVector3 v)
		{
			return getDir3D(v.ToVector3());
		}

		static Dir3D getDir3D(Microsoft.Xna.Framework.Vector3 v)
		{
			// Returns the first axis whose component reaches 0.5 in size, testing X, then Y, then
			// Z. Rotated unit vectors carry small float errors, and the threshold snaps them back
			// to a grid direction: (0.00001, -0.99999, 0) gives YNegative. A vector with every
			// component under 0.5 falls through to XPositive.
			if (v.X >= 0.5f)
				return Dir3D.XPositive;
			if (v.X <= -0.5f)
				return Dir3D.XNegative;
			if (v.Y >= 0.5f)
				return Dir3D.YPositive;
			if (v.Y <= -0.5f)
				return Dir3D.YNegative;
			if (v.Z >= 0.5f)
				return Dir3D.ZPositive;
			if (v.Z <= -0.5f)
				return Dir3D.ZNegative;
			return Dir3D.XPositive;
		}

		static IVector3 getDir3DIVector(Dir3D dir)
		{
			// IVector3 is a struct, so the caller gets a copy it can add to without changing the
			// table.
			return Dir3DIVector[(int)dir];
		}

		Box getMapBox(IVector3 v)
		{
			return getMapBox(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Linear scan that returns the first box exactly at the cell, or null.
		/// </summary>
		Box getMapBox(int x, int y, int z)
		{
			foreach (Box box in boxes)
			{
				if ((box.position.X == x) && (box.position.Y == y) && (box.position.Z == z))
					return box;
			}
			return null;
		}

		Tama getMapTama(IVector3 v)
		{
			return getMapTama(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Matches on the cell each Tama occupies, one step along its upDir from the cell it rests
		/// on: a Tama with targetBox (2,0,3) and upDir YPositive is found at (2,1,3). A Tama in
		/// mid-move is found at its starting cell until its move commits.
		/// </summary>
		Tama getMapTama(int x, int y, int z)
		{
			foreach (Tama tama in tamas)
			{
				IVector3 up = getDir3DIVector(tama.upDir);
				if ((tama.targetBox.X + up.X == x) && (tama.targetBox.Y + up.Y == y) && (tama.targetBox.Z + up.Z == z))
					return tama;
			}
			return null;
		}

		bool isMapEmpty(IVector3 v)
		{
			return isMapEmpty(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// A cell is empty when it holds neither a box nor a Tama. Goals and the player do not
		/// block a cell.
		/// </summary>
		bool isMapEmpty(int x, int y, int z)
		{
			if (getMapBox(x, y, z) != null)
				return false;

			if (getMapTama(x, y, z) != null)
				return false;

			return true;
		}

		Goal getMapGoal(IVector3 v)
		{
			return getMapGoal(v.X, v.Y, v.Z);
		}

		/// <summary>
		/// Linear scan over goals that returns null when the cell has none.
		/// </summary>
		Goal getMapGoal(int x, int y, int z)
		{
			foreach (Goal goal in goals)
			{
				if ((x == goal.position.X) && (y == goal.position.Y) && (z == goal.position.Z))
					return goal;
			}
			return null;
		}

		bool isMapGoal(IVector3 v)
		{
			return isMapGoal(v.X, v.Y, v.Z);
		}

		bool isMapGoal(int x, int y, int z)
		{
			return getMapGoal(x, y, z) != null;
		}

		Microsoft.Xna.Framework.Vector3 ConvertBoxVector(int x, int y, int z)
		{
			return ConvertBoxVector(new IVector3(x, y, z));
		}

		/// <summary>
		/// Offsets the cell by dir first, then returns the world centre of the result. With boxUnit
		/// 0.5, cell (1,0,2) and dir (0,1,0) become (1,1,2) and then (0.75, 0.75, 1.25).
		/// </summary>
		Microsoft.Xna.Framework.Vector3 ConvertBoxVector(IVector3 box, IVector3 dir)
		{
			box += dir;
			return new Microsoft.Xna.Framework.Vector3(
				(box.X + 0.5f) * boxUnit,
				(box.Y + 0.5f) * boxUnit,
				(box.Z + 0.5f) * boxUnit);
		}

		Microsoft.Xna.Framework.Vector3 ConvertBoxVector(IVector3 box, Dir3D dir)
		{
			return ConvertBoxVector(box, getDir3DIVector(dir));
		}

		Microsoft.Xna.Framework.Vector3 ConvertBoxVector(IVector3 box)
		{
			return ConvertBoxVector(box, new IVector3(0, 0, 0));
		}

		/// <summary>
		/// Only chooses the stage the next Initialize builds. It looks up the map, foreground and
		/// box style by [level][index] and records the stage as current in gameInfo. Play calls it
		/// when a stage is cleared, before the exit fade.
		/// </summary>
		public void SetStage(int stageLevel, int stageIndex)
		{
			this.stageLevel = stageLevel;
			this.stageIndex = stageIndex;
			this.stageInfo = StageInfo.stageList[stageLevel][stageIndex];
			this.stageForeground = StageInfo.foregroundList[stageLevel][stageIndex];
			this.stageBoxType = StageInfo.boxTypeList[stageLevel][stageIndex];

			MyGame.Instance.gameInfo.currentLevel = stageLevel;
			MyGame.Instance.gameInfo.currentStage = stageIndex;
		}

		/// <summary>
		/// Picks an avatar for the controlling pad. A playerPadIndex of 4, beyond the PlayerIndex
		/// values 0–3, gets a random avatar. Any other index uses the cached description of the
		/// gamer signed in on that pad, and the result is null when nobody is signed in there.
		/// </summary>
		static Microsoft.Xna.Framework.GamerServices.AvatarDescription DecidePlayerAvatarDescription()
		{
			if (MySystem.Input.Instance.playerPadIndex == 4)
			{
				return Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom();
			}
			else
			{
				foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
				{
					if ((int)signedInGamer.PlayerIndex == MySystem.Input.Instance.playerPadIndex)
					{
						return MyGame.Instance.signedInGamerAvatarDescription[(int)signedInGamer.PlayerIndex];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// アバター設定を一度だけ行うためのフラグ。
		/// </summary>
		bool isSetAvatar;
		/// <summary>
		/// 操作中のパッドに応じて、アバター設定を変更する。
		/// </summary>
		public void setAvatar()
		{
			// Only the first call in the task's lifetime does anything, since nothing here clears
			// the flag. Later Initialize runs keep whatever avatar the X and Y buttons chose.
			if (isSetAvatar == true)
				return;

			isSetAvatar = true;

			Microsoft.Xna.Framework.GamerServices.AvatarDescription avatarDesc = DecidePlayerAvatarDescription();

			// A null choice leaves the current playerAvatarDescription in place.
			if( avatarDesc != null )
			{
				MyGame.Instance.playerAvatarDescription = avatarDesc;
			}
		}
		#endregion // static methods

		#region Framework methods

		public override void LoadContent()
		{
			// Builds the six face frames, with forward from localFrontDir and up along the face's
			// own direction, so the frame for up YPositive looks along XPositive. The matrices
			// stay fixed and are indexed by upDir everywhere else.
			for (int i = 0; i < 6; ++i)
			{
				localMatrix[i] = Microsoft.Xna.Framework.Matrix.CreateWorld(
					Microsoft.Xna.Framework.Vector3.Zero,
					getDir3DIVector(localFrontDir[i]).ToVector3(),
					Dir3DIVector[i].ToVector3());
			}
		}

		protected override void Initialize()
		{
			// Per-attempt counters restart here. The fade value set here is overwritten by Update
			// from the frame count.
			this.frame = 0;
			this.goalFrame = 0;
			MySystem.SceneGraph.Instance.fade = 0.0f;
			this.mode = Mode.Play;
			this.isShiftActionArrows = false;
			this.startFrame = 0;

			// Freezes the stage shown during this attempt. Later SetStage calls do not touch these
			// copies.
			this.dispStageLevel = this.stageLevel;
			this.dispStageIndex = this.stageIndex;
			this.dispStageCaptionJpn = this.stageInfo.captionJpn;
			this.dispStageCaptionEng = this.stageInfo.captionEng;
			this.dispForeground = this.stageForeground;
			this.dispBoxType = this.stageBoxType;

			// Empties everything from the last attempt, because MakeStage appends to the lists.
			sparkManager.Clear();

			this.boxes.Clear();
			this.tamas.Clear();
			this.goals.Clear();
			this.stepStats.Clear();

			// setAvatar runs before MakeStage because the new Player takes
			// MyGame.Instance.playerAvatarDescription. MakeStage must run before the camera is
			// read because it creates the camera.
			setAvatar();
			MakeStage(this.stageInfo.stageMap);
			dispCameraMatrix = camera.getCameraMatrix();

			this.script = new Script(this.stageInfo.startScript, 30);
			// Odd levels use BGM_02 and even levels use BGM_01: level 3 picks BGM_02 and level 2
			// picks BGM_01.
			string bgmName = ((this.stageLevel & 1) == 1) ? "BGM_02" : "BGM_01";

			// Starts the track when a restart was requested, or when no cue is playing, or when a
			// different track is playing. After a normal clear the running cue is left alone if
			// the next stage uses the same track.
			if (isBgmPlay ||
				MySystem.Sound.Instance.GetBgmCue() == null ||
				MySystem.Sound.Instance.GetBgmCue().Name != bgmName)
				MySystem.Sound.Instance.playBgm(bgmName);
		}

		protected override void Dispose()
		{
			// Each Tama is disposed before the lists are emptied.
			foreach (Tama tama in tamas)
				tama.Dispose();

			this.boxes.Clear();
			this.tamas.Clear();
			this.goals.Clear();
		}
		#endregion

		/// <summary>
		/// Parses the stage text. The first line is a title and is skipped. The next line is the
		/// player as x,y,z,upDir,way,cameraYaw, with the direction name matched case-insensitively
		/// and both angles given in quarter turns. Boxes, Tamas and goals follow in that order,
		/// each as a line whose first space-separated token is a count, then that many x,y,z lines.
		/// Text that does not match throws from int.Parse, Enum.Parse or an index past the end of
		/// the array.
		/// </summary>
		void MakeStage(string[] lines)
		{
			int cameraLocalYaw = 0;
			int index;

			int l;
			string[] textVecBuf;
			string[] textBuf;
			IVector3 pos;

			index = 1; // skip title

			/*
			 * Player
			 */
			textVecBuf = lines[index++].Split(',');
			IVector3 playerBox = new IVector3(int.Parse(textVecBuf[0], ci), int.Parse(textVecBuf[1], ci), int.Parse(textVecBuf[2], ci));
			Dir3D playerDir = (Dir3D)System.Enum.Parse(typeof(Dir3D), textVecBuf[3], true);
			// Angles are integers in which 16384 is a quarter turn, so a way of 2 becomes 32768, a
			// half turn.
			int playerWay = int.Parse(textVecBuf[4], ci) * 16384;
			// The camera's initial local yaw, read in quarter turns, is passed
			// to the Camera below.
			cameraLocalYaw = int.Parse(textVecBuf[5], ci) * 16384;
			player = new Player(playerBox, playerDir, playerWay, MyGame.Instance.playerAvatarDescription);

			/*
			 * Box
			 */
			int bn = 0;
			textVecBuf = lines[index++].Split(' ');
			bn = int.Parse(textVecBuf[0], ci);
			for (l = 0; l < bn; ++l)
			{
				textBuf = lines[index++].Split(',');
				pos = new IVector3(int.Parse(textBuf[0], ci), int.Parse(textBuf[1], ci), int.Parse(textBuf[2], ci));
				// Every box gets Type.Normal. Box's constructor also draws the box's random
				// rotation and number.
				boxes.Add(new Box(pos, Box.Type.Normal));
			}

			/*
			 * Tama
			 */
			int tn = 0;
			textVecBuf = lines[index++].Split(' ');
			tn = int.Parse(textVecBuf[0], ci);
			for (l = 0; l < tn; ++l)
			{
				textBuf = lines[index++].Split(',');
				pos = new IVector3(int.Parse(textBuf[0], ci), int.Parse(textBuf[1], ci), int.Parse(textBuf[2], ci));

				// Random hue with saturation 0.35 and full value, so Tama colours change on every
				// load and retry. The last argument, isTrans, is true for about half of them.
				Microsoft.Xna.Framework.Vector4 color = new Utility.Hsv(Utility.Rnd.NextFloat(0, 1), 0.35f, 1.0f ).ToColor().ToVector4();
				// The coordinates given are the cell the Tama occupies. Its constructor derives
				// the cell below it to rest on.
				tamas.Add(new Tama(pos, color, Utility.Rnd.NextFloat() < 0.5f));
			}

			/*
			 * Goal
			 */
			int gn = 0;
			textVecBuf = lines[index++].Split(' ');
			gn = int.Parse(textVecBuf[0], ci);
			for (l = 0; l < gn; ++l)
			{
				textBuf = lines[index++].Split(',');
				pos = new IVector3(int.Parse(textBuf[0], ci), int.Parse(textBuf[1], ci), int.Parse(textBuf[2], ci));
				goals.Add(new Goal(pos));
			}

			// The target starts at the origin and is replaced on the first UpdateCamera. 38
			// becomes baseFov in degrees, and cameraLocalYaw from the stage text sets both the
			// current and target local yaw.
			camera = new Camera(
				new Microsoft.Xna.Framework.Vector3(0.0f, 0, 0.0f),
				4096,
				-3584,
				38.0f,
				Scene.zNear,
				Scene.zFar,
				cameraLocalYaw);
		}

		void DumpStage()
		{
			string text = "\"" + boxes.Count.ToString() + " Boxes\",";
			foreach (Box box in boxes)
				text += box.ToDumpString();

			text = "\"" + tamas.Count.ToString() + " Tamas\",";
			foreach (Tama tama in tamas)
				text += tama.ToDumpString();

			text = "\"" + goals.Count.ToString() + " Goals\",";
			foreach (Goal goal in goals)
				text += goal.ToDumpString();
		}

		void IncrementStep()
		{
			// A stepScale of 1 makes the HUD step number pop. ActionPlayer shrinks it by 0.8 each
			// frame.
			++player.step;
			player.stepScale = 1.0f;

			// Every caller invokes this while the player still holds its old cell and directions,
			// so the snapshot is the state from before the move, and undo returns to the start of
			// the move.
			StepStat stepStat = new StepStat();
			this.stepStats.Add(stepStat);
			stepStat.playerTargetBox = player.targetBox;
			stepStat.playerUpDir = player.upDir;
			stepStat.playerFrontDir = player.frontDir;
			stepStat.playerLocalWay = player.localWay;
			foreach (Tama tama in tamas)
			{
				// Stores each Tama's occupied cell, colour and transparency. Orientation is not
				// stored, so undo rebuilds Tamas with the default upDir that the Tama constructor
				// gives.
				IVector3 position = tama.targetBox + getDir3DIVector(tama.upDir);
				stepStat.tamaList.Add(new TamaStat(position, tama.diffuse, tama.transmissivity > 0.0f));
			}
			stepStat.cameraFrontDir = player.cameraFrontDir;
			stepStat.cameraLocalYaw = camera.targetLocalYaw;
		}

		void UpdateSparks()
		{
			// Existing sparks are updated every frame, including outside clear modes.
			this.sparkManager.Update();

			// In a clear mode, each of the first three frames of every 60-frame goalFrame cycle
			// adds 10 sparks per Tama, so each Tama emits 30 sparks per cycle.
			if (isClear() && this.goalFrame < 3)
			{
				for (int t = 0; t < 10; ++t)
				{
					foreach (Tama tama in tamas)
					{
						Microsoft.Xna.Framework.Vector3 v = new Microsoft.Xna.Framework.Vector3(
							Utility.Rnd.NextFloat() - 0.5f,
							Utility.Rnd.NextFloat() - 0.5f,
							Utility.Rnd.NextFloat() - 0.5f);
						// Random direction inside a cube, normalized. The spark starts 0.3 out
						// from the Tama's centre along it and travels 0.01 to 0.02 per frame.
						v.Normalize();
						sparkManager.Add(new Spark(tama.position + v * 0.3f, v * Utility.Rnd.NextFloat(0.01f, 0.02f), tama.diffuse));
					}
				}
			}
		}

		#region update
		protected override void Update()
		{
			// Counters advance first, so the rest of this frame sees the new values.
			++frame;
			// Pre-increment, then wrap: 59 becomes 60 and is reset to 0, keeping the range 0–59.
			goalFrame = ((++goalFrame >= 60) ? 0 : goalFrame);
			// Uses the square root of the cycle fraction: goalFrame 15 gives 1 - 0.5 = 0.5, and
			// goalFrame 0 gives full brightness.
			goalBrightness = 1.0f - Utility.FMath.Pow((goalFrame / 60.0f), 0.5f);

			UpdateSparks();

			if (isClear())
			{
				++clearFrame;
				// A stays 0 for 60 frames and then rises to 5 by frame 100. Over the same time B
				// falls from 500 to 5, fastest at first.
				float A = Utility.FMath.LinearGraph(new float[,] { { 0, 0 }, { 60, 0 }, { 100, 5 } }, clearFrame);
				float B = Utility.FMath.LinearGraph(new float[,] { { 0, 500 }, { 60, 200 }, { 75, 50 }, { 100, 5 } }, clearFrame);


				// The sine term advances 256 angle units per frame and swings B between A and A +
				// 2B. clearR then moves 10% of the way toward it each frame, so the wobble shrinks
				// smoothly.
				B = A + ((Utility.FMath.Sin((clearFrame << 8)) + 1) * B);

				clearR = (clearR * 0.9f) + (B * 0.1f);
			}

			MySystem.SceneGraph sceneGraph = MySystem.SceneGraph.Instance;

			// Fades in from -1 at frame 0 to 0 at frame 30. An exit mode overrides this value
			// later in the same frame.
			sceneGraph.fade = Utility.FMath.LinearGraph(new float[,] { { 0, -1 }, { 30, 0 } }, frame);

			// The navi avatar is updated in every mode, even while a script or menu is active.
			MyGame.Instance.naviAvatar.Update();

			///////////////////////////////////////////////////////////////////
			// カメラのキー操作
			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.RightShoulder))
			{
				// Each shoulder press turns the target by a quarter turn. UpdateCamera eases
				// localYaw toward it, and IncrementStep stores the target for undo.
				camera.targetLocalYaw += 16384;
				MySystem.Sound.Instance.PlaySeTurnCamera();
			}
			else if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder))
			{
				camera.targetLocalYaw -= 16384;
				MySystem.Sound.Instance.PlaySeTurnCamera();
			}

			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.LeftTrigger) ||
				MySystem.Input.Instance.isAutoRepeat(Microsoft.Xna.Framework.Input.Buttons.LeftTrigger))
			{
				// targetFov is limited to -2..2. UpdateCamera adds 8 degrees per unit to baseFov,
				// so with a baseFov of 38 the view ranges from 22 to 54 degrees. Holding a trigger
				// repeats the change.
				if (camera.targetFov < 2)
				{
					camera.targetFov++;
					MySystem.Sound.Instance.playSe("zoom_out");
				}
			}

			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.RightTrigger) ||
				MySystem.Input.Instance.isAutoRepeat(Microsoft.Xna.Framework.Input.Buttons.RightTrigger))
			{
				if (camera.targetFov > -2)
				{
					camera.targetFov--;
					MySystem.Sound.Instance.playSe("zoom_in");
				}
			}

			///////////////////////////////////////////////////////////////////
			// アバター切替
			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.X))
			{
				// Takes the first signed-in gamer with a cached avatar and stops there whether or
				// not it is already in use, so X can only switch to that one gamer's avatar.
				foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
				{
					Microsoft.Xna.Framework.GamerServices.AvatarDescription avatarDesc =
						MyGame.Instance.signedInGamerAvatarDescription[(int)signedInGamer.PlayerIndex];

					if (avatarDesc != null)
					{
						// すでに同じアバターなら変更しない
						if (MyGame.Instance.playerAvatarDescription.Equals(avatarDesc))
							break;

						MySystem.Sound.Instance.playSe("icon");

						MyGame.Instance.playerAvatarDescription = avatarDesc;
						player.avatar.ChangeAvatarDescription(MyGame.Instance.playerAvatarDescription);
						break;
					}
				}
			}

			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.Y))
			{
				// アバター変更
				MyGame.Instance.playerAvatarDescription = Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom();
				player.avatar.ChangeAvatarDescription(MyGame.Instance.playerAvatarDescription);

				MySystem.Sound.Instance.playSe("icon");
			}

			///////////////////////////////////////////////////////////////////
			// 応援ボタン
			if (script == null && mode == Mode.Play && player.step < 99 &&
				MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.B) &&
				player.moveType == Player.MoveType.None)
			{
				// The mask clears the sign bit, so the remainder is 0–6 and picks one of seven
				// animations.
				switch ((Utility.Rnd.Next() & 0x7ffffff) % 7)
				{
					case 0:
						player.avatar.ChangeAnimation("mot_giveup", true);
						break;

					case 1:
						player.avatar.ChangeAnimation("mot_joy", true);
						break;

					case 2:
						player.avatar.ChangeAnimation("mot_point", true);
						break;

					case 3:
						player.avatar.ChangeAnimation("mot_request", true);
						break;

					case 4:
						player.avatar.ChangeAnimation("mot_understand", true);
						break;

					case 5:
						player.avatar.ChangeAnimation("mot_search", true);
						break;

					case 6:
						player.avatar.ChangeAnimation("Jump", true);
						break;
				}
			}
			///////////////////////////////////////////////////////////////////

			if (!isEditMode)
			{
				// While a script runs, A and Start go to it and no mode logic runs. The mode logic
				// resumes on the frame after the script finishes.
				if (script != null)
				{
					if (!script.Update(
						MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.A),
						MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.Start)))
					{
						script = null;
					}
				}
				else
				{
					switch (this.mode)
					{
						// Each of these modes waits for its script to end, then fades the screen
						// out over 30 frames and changes task. startFrame keeps counting during
						// this.
						case Mode.Giveup:
						case Mode.Retry:
						case Mode.Clear:
						case Mode.ClearTrial:
						case Mode.AllClear:
							{
								++startFrame;

								// Give up fades the music out on its first exit frame. Retry and
								// AllClear started their fade when they were entered, and Clear
								// and ClearTrial leave the music playing.
								if (toExitFrame == 0 && (this.mode == Mode.Giveup))
									MySystem.Sound.Instance.FadeOutBgm(30);

								// toExitFrame 0 to 30 maps to fade 0 to -1.
								sceneGraph.fade = -toExitFrame / 30.0f;

								// The task changes on the 31st exit frame.
								if (++toExitFrame > 30)
								{
									if (this.mode == Mode.Giveup)
									{
										MySystem.Task.change(TaskTitle.Instance);
										return;
									}
									else if (this.mode == Mode.Clear)
									{
										// Restarts this task on the stage that SetStage advanced
										// to at clear time, with the BGM left running.
										Instance.isBgmPlay = false;
										MySystem.Task.change(Instance);
										return;
									}
									else if (this.mode == Mode.ClearTrial)
									{
										MySystem.Task.change(TaskTitle.Instance);
										return;
									}
									else if (this.mode == Mode.AllClear)
									{
										MySystem.Task.change(TaskEnding.Instance);
										return;
									}
									else if (this.mode == Mode.Retry)
									{
										// The stage fields were not changed, so the same stage
										// reloads and its music restarts.
										Instance.isBgmPlay = true;
										MySystem.Task.change(Instance);
										return;
									}
								}
								break;
							}

						case Mode.Menu:
							UpdateMenu();
							break;

						case Mode.Setting:
							UpdateSetting();
							break;

						case Mode.SettingSaving:
							{
								// Stays here until the save started in UpdateSetting has finished,
								// then returns to the menu.
								if (!MyGame.Instance.storageManager.StorageBusy)
									this.mode = Mode.Menu;
								break;
							}

						case Mode.Help:
							{
								// A or B goes back to the settings screen.
								if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.A) ||
									MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.B))
								{
									MySystem.Sound.Instance.PlaySeCancel();
									this.mode = Mode.Setting;
								}

								break;
							}

						case Mode.Play:
							{
								// The start jingle plays once, on the first Play frame after
								// Initialize.
								if (this.startFrame == 0)
									MySystem.Sound.Instance.playSe("jingle_start");
								++startFrame;

								// 操作に対する移動の判定など
								ActionPlayer();

								// ゴール判定
								if (CheckClear())
								{
									// Restarts the exit counter and the goal cycle, so
									// UpdateSparks bursts on the following frames.
									toExitFrame = 0;
									goalFrame = 0;
									player.avatar.ChangeAnimation("Celebrate", true);

									MySystem.Sound.Instance.playSe("jingle_clear");
									// Keeps the fewest steps taken for this stage.
									if (player.step < MyGame.Instance.gameInfo.stepRecord[stageLevel][stageIndex])
										MyGame.Instance.gameInfo.stepRecord[stageLevel][stageIndex] = player.step;

									// Keeps the highest cleared stage index for each level.
									if (stageIndex > MyGame.Instance.gameInfo.clearStage[stageLevel])
									{
										MyGame.Instance.gameInfo.clearStage[stageLevel] = stageIndex;

										// Once levels 0–3 all record index 9 while level 4 still
										// holds -2, level 4's entry becomes -1.
										if (MyGame.Instance.gameInfo.clearStage[4] == -2 &&
											MyGame.Instance.gameInfo.clearStage[0] == 9 &&
											MyGame.Instance.gameInfo.clearStage[1] == 9 &&
											MyGame.Instance.gameInfo.clearStage[2] == 9 &&
											MyGame.Instance.gameInfo.clearStage[3] == 9)
										{
											MyGame.Instance.gameInfo.clearStage[4] = -1;
										}
									}

									// In trial mode, clearing the last stage of level 1 ends with
									// trialEndScript and ClearTrial, which exits to the title.
									// clearFrame and clearR are reset only on the normal path.
									if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode &&
										this.stageLevel == 1 &&
										this.stageIndex + 1 == StageInfo.stageList[this.stageLevel].Length)
									{
										this.script = new Script(StageInfo.trialEndScript, 50);
										this.mode = Mode.ClearTrial;
									}
									else
									{
										this.script = new Script(this.stageInfo.endScript, 50);
										this.mode = Mode.Clear;

										clearFrame = 0;
										clearR = 500;
									}

									// Points the stage fields at the next stage: the next index in
									// this level, or stage 0 of the next level after its last
									// stage. Finishing level 3 loads level 4 and ends in AllClear
									// with isAllClear false. Finishing level 4 ends in AllClear
									// with isAllClear true. AllClear replaces whichever clear mode
									// was set above.
									if ((this.stageIndex + 1) == StageInfo.stageList[this.stageLevel].Length)
									{
										if (this.stageLevel < 3)
										{
											Instance.SetStage(this.stageLevel + 1, 0);
										}
										else if (this.stageLevel == 3)
										{
											Instance.SetStage(this.stageLevel + 1, 0);
											this.mode = Mode.AllClear;
											TaskEnding.Instance.isAllClear = false;
											MySystem.Sound.Instance.FadeOutBgm(30);
										}
										else
										{
											this.mode = Mode.AllClear;
											TaskEnding.Instance.isAllClear = true;
											MySystem.Sound.Instance.FadeOutBgm(30);
										}
									}
									else
									{
										Instance.SetStage(this.stageLevel, this.stageIndex + 1);
									}

									// Saves a clone of gameInfo, which now includes the new record
									// and progress, through the storage manager.
									MyGame.Instance.storageManager.targetData = MyGame.Instance.gameInfo.Clone();
									MyGame.Instance.storageManager.SaveGameInfo(true);
								}
								break;
							}
					}
				}
			}

			// The animation, Tama and camera updates run in every mode, including edit mode and
			// while a script or menu is active, so a move already under way finishes.
			UpdatePlayer();
			UpdateTama();

			UpdateCamera();
			scene.Update();
		}

		#region アクション＆アップデート
		/// <summary>
		/// Runs while the pause menu is open. It has four rows that wrap, moved by the D-pad or by
		/// the left stick crossing 0.5.
		/// </summary>
		void UpdateMenu()
		{
			MySystem.Input input = MySystem.Input.Instance;

			Microsoft.Xna.Framework.Input.GamePadState lastPad = input.playerLastPad;
			Microsoft.Xna.Framework.Input.GamePadState nowPad = input.playerNowPad;

			++menuCursorCount;

			// カーソル下
			if ((nowPad.ThumbSticks.Left.Y < -0.5f && lastPad.ThumbSticks.Left.Y >= -0.5f) || input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.DPadDown))
			{
				// The stick counts only on the frame it crosses the threshold, like a button
				// press.
				++menuCursor;
				menuCursorCount = 0;
				MySystem.Sound.Instance.PlaySeCursor();
			}

			// カーソル上
			if ((nowPad.ThumbSticks.Left.Y > 0.5f && lastPad.ThumbSticks.Left.Y <= 0.5f) || input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.DPadUp))
			{
				--menuCursor;
				menuCursorCount = 0;
				MySystem.Sound.Instance.PlaySeCursor();
			}

			// The double modulo keeps the row in 0–3 for negative values: -1 % 4 is -1 in C#, and
			// (-1 + 4) % 4 gives 3.
			menuCursor = ((menuCursor % 4) + 4) % 4;

			// Start or B resumes play.
			if (input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.Start) ||
				input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.B))
			{
				MySystem.Sound.Instance.PlaySeCancel();
				mode = Mode.Play;
			}
			else if (input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.A))
			{
				MySystem.Sound.Instance.PlaySeDecide();

				switch (menuCursor)
				{
					// Row 0 resumes, 1 opens settings, 2 retries and 3 gives up.
					case 0:
						mode = Mode.Play;
						break;
					case 1:
						mode = Mode.Setting;
						break;
					case 2:
						// Retry fades the music here. The exit branch of Update then fades the
						// screen.
						mode = Mode.Retry;
						toExitFrame = 0;

						MySystem.Sound.Instance.FadeOutBgm(30);
						break;
					case 3:
						this.mode = Mode.Giveup;
						toExitFrame = 0;
						// Give up first plays one of two scripts, picked at random, and the exit
						// fade waits for it to end.
						this.script = new Script(Utility.Rnd.NextFloat() < 0.5f ? Script.scriptGiveup : Script.scriptGiveup2, 1);
						break;
				}
			}
		}

		/// <summary>
		/// Handles the three settings rows: BGM volume, SE volume and help. Left and right change
		/// the selected volume by one, clamped to 0–10, and B saves the settings and returns to the
		/// menu.
		/// </summary>
		void UpdateSetting()
		{
			MySystem.Input input = MySystem.Input.Instance;

			Microsoft.Xna.Framework.Input.GamePadState lastPad = input.playerLastPad;
			Microsoft.Xna.Framework.Input.GamePadState nowPad = input.playerNowPad;

			++settingCursorCount;
			if ((nowPad.ThumbSticks.Left.Y < -0.5f && lastPad.ThumbSticks.Left.Y >= -0.5f) || input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.DPadDown))
			{
				++settingCursor;
				settingCursorCount = 0;
				MySystem.Sound.Instance.PlaySeCursor();
			}
			if ((nowPad.ThumbSticks.Left.Y > 0.5f && lastPad.ThumbSticks.Left.Y <= 0.5f) || input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.DPadUp))
			{
				--settingCursor;
				settingCursorCount = 0;
				MySystem.Sound.Instance.PlaySeCursor();
			}

			// Wraps the same way as the menu, over three rows.
			settingCursor = ((settingCursor % 3) + 3) % 3;

			// Keeps the earlier values so the cursor sound plays only when a change survives the
			// clamp: pressing right at 10 is silent.
			int lastBGM = MyGame.Instance.gameInfo.bgmVolume;
			int lastSE = MyGame.Instance.gameInfo.seVolume;

			if (input.isAutoRepeat(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft) ||
				((nowPad.ThumbSticks.Left.X < -0.5f && lastPad.ThumbSticks.Left.X >= -0.5f) || input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.DPadLeft) || input.isAutoRepeat(Microsoft.Xna.Framework.Input.Buttons.DPadLeft)))
			{
				if (settingCursor == 0)
					--MyGame.Instance.gameInfo.bgmVolume;
				if (settingCursor == 1)
					--MyGame.Instance.gameInfo.seVolume;
			}

			if (input.isAutoRepeat(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight) ||
				((nowPad.ThumbSticks.Left.X > 0.5f && lastPad.ThumbSticks.Left.X <= 0.5f) || input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.DPadRight) || input.isAutoRepeat(Microsoft.Xna.Framework.Input.Buttons.DPadRight)))
			{
				if (settingCursor == 0)
					++MyGame.Instance.gameInfo.bgmVolume;
				if (settingCursor == 1)
					++MyGame.Instance.gameInfo.seVolume;
			}

			// Keeps both volumes within 0–10.
			MyGame.Instance.gameInfo.bgmVolume = Utility.FMath.Clamp(MyGame.Instance.gameInfo.bgmVolume, 0, 10);
			MyGame.Instance.gameInfo.seVolume = Utility.FMath.Clamp(MyGame.Instance.gameInfo.seVolume, 0, 10);

			if (lastSE != MyGame.Instance.gameInfo.seVolume || lastBGM != MyGame.Instance.gameInfo.bgmVolume)
				MySystem.Sound.Instance.PlaySeCursor();

			// Saves a clone of gameInfo. If storage is still busy after the call, SettingSaving
			// waits for it before the menu returns.
			if (input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.B))
			{
				MySystem.Sound.Instance.PlaySeCancel();
				MyGame.Instance.storageManager.targetData = MyGame.Instance.gameInfo.Clone();
				MyGame.Instance.storageManager.SaveGameInfo(true);
				if (MyGame.Instance.storageManager.StorageBusy)
					this.mode = Mode.SettingSaving;
				else
					this.mode = Mode.Menu;
			}
			else if (input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.A))
			{
				// Only the help row reacts to A. The volume rows change with left and right.
				switch (settingCursor)
				{
					case 2:
						this.mode = Mode.Help;

						MySystem.Sound.Instance.PlaySeDecide();
						break;

					case 0:
					case 1:
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Runs on each Play frame with no script. Start opens the menu and Back undoes a step.
		/// Otherwise stick input moves the player within its cell, and once its offset passes
		/// moveRange along local X or Z, a new frontDir is set and one move is chosen from the
		/// neighbouring cells. The chosen move only sets moveType and the new* targets.
		/// UpdatePlayer animates it and commits it.
		/// </summary>
		void ActionPlayer()
		{
			MySystem.Input input = MySystem.Input.Instance;

			Microsoft.Xna.Framework.Input.GamePadState nowPad = input.playerNowPad;

			// Decays the step-counter pop: 1, then 0.8, then 0.64, and so on.
			player.stepScale *= 0.8f;

			// Opening the menu returns at once, so nothing else about the player changes this
			// frame.
			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.Start))
			{
				MySystem.Sound.Instance.PlaySeMenu();

				this.mode = Mode.Menu;
				this.menuCursor = 0;
				this.menuCursorCount = 0;
				return;
			}

			// Counts action frames for the 10-frame delay applied to the A-button state below.
			++player.actionCount;

			// Holding A selects the push and carry moves below. Sounds mark its press and its
			// release.
			bool currentIsShiftActionArrows = input.isPress(Microsoft.Xna.Framework.Input.Buttons.A);
			if (MySystem.Input.Instance.isTrigger(Microsoft.Xna.Framework.Input.Buttons.A))
				MySystem.Sound.Instance.playSe("cursol2");
			if (MySystem.Input.Instance.isReleaseTrigger(Microsoft.Xna.Framework.Input.Buttons.A))
				MySystem.Sound.Instance.playSe("cursol3");

			if (player.actionCount > 10)
			{
				isShiftActionArrows = currentIsShiftActionArrows;
			}

			// orzCount climbs to 10 while mot_idle_orz is the target animation and falls back to 0
			// otherwise. UpdatePlayer and ConstructScene scale offsets by orzCount / 10.
			if (player.avatar.targetAnimationIndex == player.avatar.GetMotionIndex("mot_idle_orz"))
			{
				if (player.orzCount < 10)
					++player.orzCount;
			}
			else
			{
				if (player.orzCount > 0)
					--player.orzCount;
			}

			// The player is on a Tama when a Tama occupies the player's targetBox, the cell under
			// its feet.
			player.avatar.isOnTama = (getMapTama(player.targetBox) != null);
			player.avatar.step = player.step;

			// ステップを戻す
			if (player.moveType == Player.MoveType.None &&
				input.isTrigger(Microsoft.Xna.Framework.Input.Buttons.Back) && player.step > 0)
			{
				// Undo is allowed only while idle and after at least one step. It pops the last
				// snapshot and replaces every Tama with a new object built from it, then restores
				// the player's cell, directions and headings with a zero offset.
				MySystem.Sound.Instance.PlaySeUndo();
				StepStat s = stepStats[stepStats.Count - 1];
				stepStats.RemoveAt(stepStats.Count - 1);
				--player.step;
				player.stepScale = 1.0f;

				foreach (Tama tama in tamas)
					tama.Dispose();
				tamas.Clear();
				foreach (TamaStat tamaStat in s.tamaList)
				{
					tamas.Add(new Tama(tamaStat.position, tamaStat.diffuse, tamaStat.isTrans));
				}

				player.targetBox = s.playerTargetBox;
				player.upDir = s.playerUpDir;
				player.frontDir = s.playerFrontDir;
				player.localTrans = Microsoft.Xna.Framework.Vector3.Zero;
				player.lastLocalTrans = Microsoft.Xna.Framework.Vector3.Zero;
				player.cameraFrontDir = s.cameraFrontDir;
				player.localWay = s.playerLocalWay;
				player.dispLocalWay = player.localWay;

				// Both camera yaws take the stored value, so there is no easing. isLerpTarget
				// false makes UpdateCamera jump to the new target once, and deltaDistance -0.5
				// briefly pulls the camera in, decaying by 0.75 per frame.
				camera.targetLocalYaw = camera.localYaw = s.cameraLocalYaw;
				camera.isLerpTarget = false;
				camera.deltaDistance = -0.5f;

				// The pending values must match the restored ones, because UpdatePlayer copies
				// new* into the current fields whenever a move ends.
				player.newCameraFrontDir = player.cameraFrontDir;
				player.newFrontDir = player.frontDir;
				player.newTargetBox = player.targetBox;
				player.newUpDir = player.upDir;

				// Leaves mot_idle_orz, since the step count is now below 99.
				if (player.avatar.animationIndex == player.avatar.GetMotionIndex("mot_idle_orz"))
				{
					this.player.avatar.ChangeAnimation(
						this.player.avatar.GetRandomIdleIndex(), true);
				}
			}
			else if (player.moveType == Player.MoveType.None)
			{
				// 移動操作判定
				bool move = true;

				// Starts from the left stick. A held D-pad direction replaces that axis with a
				// full value.
				Microsoft.Xna.Framework.Vector2 moveVector = nowPad.ThumbSticks.Left;

				// 十字キー
				if (nowPad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadLeft))
					moveVector.X = -1.0f;
				if (nowPad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadRight))
					moveVector.X = 1.0f;
				if (nowPad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadUp))
					moveVector.Y = 1.0f;
				if (nowPad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadDown))
					moveVector.Y = -1.0f;

				// 移動ベクトル
				Microsoft.Xna.Framework.Vector3 moveDirVector =
					getDir3DIVector(player.cameraFrontDir).ToVector3() * moveVector.Y +
					Microsoft.Xna.Framework.Vector3.Normalize(
					Microsoft.Xna.Framework.Vector3.Cross(
					getDir3DIVector(player.cameraFrontDir).ToVector3(),
					getDir3DIVector(player.upDir).ToVector3())) * moveVector.X;

				// The world move direction is cameraFrontDir times stick Y, plus the unit cross
				// product of cameraFrontDir and upDir times stick X. Below a length of 0.05 it
				// counts as no input.
				if (moveDirVector.Length() < 0.05f)
				{
					moveDirVector = Microsoft.Xna.Framework.Vector3.Zero;
					move = false;
				}
				///////////////////////////////////////////////////////////////////
				Microsoft.Xna.Framework.Matrix localMat = localMatrix[(int)player.upDir]; // ローカル4x4
				// The transpose takes world vectors into the face frame, where Y is the face
				// normal. The camera's localYaw rotation is applied after it.
				Microsoft.Xna.Framework.Matrix localTransversalMat = Microsoft.Xna.Framework.Matrix.Transpose(localMat);
				Microsoft.Xna.Framework.Matrix cameraYawMat = Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(camera.localYaw));

				// 移動ベクトル(ローカル方向)
				Microsoft.Xna.Framework.Vector3 localMoveVec = Microsoft.Xna.Framework.Vector3.Transform(
					moveDirVector, localTransversalMat * cameraYawMat);

				///////////////////////////////////////////////////////////////////
				// 移動スピード
				float moveSpeed = player.moveSpeed;

				// 踏み台亀の上なら移動スピードが遅くなる
				if (player.avatar.isOnTama)
					moveSpeed *= 0.4f;

				// At 99 steps the player can no longer move and falls into mot_idle_orz.
				if (player.step == 99)
					moveSpeed = 0.0f;

				// localTrans is the offset from the face centre in face-local coordinates, with Y
				// up. It grows by moveSpeed, 0.02 per frame at full stick, and by 40% of that on a
				// Tama.
				player.localTrans += localMoveVec * moveSpeed;
				///////////////////////////////////////////////////////////////////

				if (player.step == 99)
				{
					// The animation changes once, on entering the 99-step state.
					if (player.avatar.animationIndex != player.avatar.GetMotionIndex("mot_idle_orz"))
					{
						// orz
						this.player.avatar.ChangeAnimation("mot_idle_orz", false);
					}
				}
				else if (move == false)
				{
					// 移動はしていない。
					if (player.avatar.targetAnimationIndex == player.avatar.GetMotionIndex("Walk") ||
						player.avatar.targetAnimationIndex == player.avatar.GetMotionIndex("testmot_05_wk02") ||
						player.avatar.targetAnimationIndex == player.avatar.GetMotionIndex("testmot_05_wk02r"))
					{
						// 歩いてるモーションを待機モーションに変更
						if (player.avatar.isOnTama)
						{
							// Walking has stopped, so a walk animation is replaced by a random
							// idle chosen for standing on a Tama or not.
							player.avatar.ChangeAnimation(
								player.avatar.GetRandomIdleIndexOnTama(),
								true);
						}
						else
						{
							player.avatar.ChangeAnimation(
								player.avatar.GetRandomIdleIndex(), true);
						}
					}
				}
				else
				{
					// ローカルの方向設定
					player.localWay = 32768 + Utility.FMath.Atan2(localMoveVec.X, localMoveVec.Z);

					// On a Tama, the walk animation depends on whether A is held.
					if (player.avatar.isOnTama)
						player.avatar.ChangeAnimation(currentIsShiftActionArrows ?
							"testmot_05_wk02r" : "testmot_05_wk02", false);
					else
						player.avatar.ChangeAnimation("Walk", false);

					bool isDirChanged = true;

					// With moveRangeScale 0.35 and boxUnit 0.5, the player may wander 0.175 from
					// the centre, or 0.0525 on a Tama, before a move is tried.
					float moveRange = boxUnit * player.moveRangeScale;

					// 足元の踏み台亀
					Tama tamaOnFoot = getMapTama(player.targetBox);

					if (tamaOnFoot != null)
					{
						// 踏み台亀の上は移動範囲が狭まる
						moveRange *= 0.3f;
					}

					// The first axis past the range decides, with X tested before Z. The local
					// unit axis goes through localMat to the world and snaps to a grid direction.
					// It becomes frontDir even when no move follows.
					if (player.localTrans.X < -moveRange)
					{
						// 向き調整&移動前処理
						player.frontDir = getDir3D(
							Microsoft.Xna.Framework.Vector3.Transform(
							new Microsoft.Xna.Framework.Vector3(-1.0f, 0.0f, 0.0f),
							localMat));
					}
					else if (player.localTrans.X > moveRange)
					{
						// 向き調整&移動前処理
						player.frontDir = getDir3D(
							Microsoft.Xna.Framework.Vector3.Transform(
							new Microsoft.Xna.Framework.Vector3(1.0f, 0.0f, 0.0f),
							localMat));
					}
					else if (player.localTrans.Z < -moveRange)
					{
						// 向き調整&移動前処理
						player.frontDir = getDir3D(
							Microsoft.Xna.Framework.Vector3.Transform(
							new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, -1.0f),
							localMat));
					}
					else if (player.localTrans.Z > moveRange)
					{
						// 向き調整&移動前処理
						player.frontDir = getDir3D(
							Microsoft.Xna.Framework.Vector3.Transform(
							new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 1.0f),
							localMat));
					}
					else
					{
						// Still inside the range, so no move this frame.
						isDirChanged = false;
					}

					if (isDirChanged)
					{
						// Start point for the WalkOnTama blend.
						player.lastLocalTrans = player.localTrans;

						if (player.step == 99)
						{
							// ステップ上限なので移動しない
							player.localTrans.X = Utility.FMath.Clamp(player.localTrans.X, -moveRange, moveRange);
							player.localTrans.Z = Utility.FMath.Clamp(player.localTrans.Z, -moveRange, moveRange);
						}
						else if (tamaOnFoot != null)
						{
							// 踏み台亀の上にいる
							if (currentIsShiftActionArrows)
							{
								// 踏み台亀ごと歩く
								if (isMapEmpty(player.targetBox - getDir3DIVector(player.upDir)) == false &&
									isMapEmpty(player.targetBox + getDir3DIVector(player.frontDir)) == true &&
									isMapEmpty(player.targetBox + getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir)) == true &&
									isMapEmpty(player.targetBox - getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir)) == false)
								{
									// Carrying the Tama needs a solid cell under it, an empty cell
									// ahead of it, room above that cell for the player, and a
									// solid cell under its destination. The player and the Tama
									// then both move one cell along frontDir over 30 frames.
									IncrementStep();
									player.moveType = Player.MoveType.WalkOnTama;
									MySystem.Sound.Instance.PlaySeMoveBall();

									player.movePhase = 0.0f;
									player.jumpDistance = boxUnit * 0.8f;

									// The player's cell moves one step. The Tama is restated as
									// resting on the cell below the player and heading for the one
									// beyond, with its orientation matched to the player's.
									player.newTargetBox = player.targetBox + getDir3DIVector(player.frontDir);
									tamaOnFoot.moveType = Tama.MoveType.MoveByWalk;
									tamaOnFoot.targetBox = player.targetBox - getDir3DIVector(player.upDir);
									tamaOnFoot.newTargetBox = player.targetBox - getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir);
									tamaOnFoot.newUpDir = tamaOnFoot.upDir = player.upDir;
									tamaOnFoot.newFrontDir = tamaOnFoot.frontDir = player.frontDir;
									tamaOnFoot.movePhase = 0.0f;
								}
								else
								{
									// 歩けないので戻す
									player.localTrans.X = Utility.FMath.Clamp(player.localTrans.X, -moveRange, moveRange);
									player.localTrans.Z = Utility.FMath.Clamp(player.localTrans.Z, -moveRange, moveRange);
								}
							}
							else
							{
								// Without A on a Tama, the cell ahead at the player's height must
								// be empty. If the cell ahead at the Tama's height is also empty,
								// the player goes over the Tama's edge; otherwise it jumps onto
								// what is there. A blocked move clamps the offset back inside the
								// range.
								if (isMapEmpty(player.targetBox + getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir)) == true)
								{
									if (isMapEmpty(player.targetBox + getDir3DIVector(player.frontDir)) == true)
									{
										IncrementStep();

										// 回り込む
										player.moveType = Player.MoveType.DiveOnTama;
										MySystem.Sound.Instance.PlaySeRoll();

										// 移動処理
										player.movePhase = 0.0f;

										// Turning +90 degrees about upDir × frontDir makes the old
										// front the new up. With up YPositive and front ZPositive,
										// the axis is XPositive, the new up is ZPositive and the
										// new front is YNegative. targetBox does not change,
										// because the player only moves to another face of the
										// same cell.
										Microsoft.Xna.Framework.Matrix turnMat =
											Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
												Microsoft.Xna.Framework.Vector3.Cross(
													getDir3DIVector(player.upDir).ToVector3(),
													getDir3DIVector(player.frontDir).ToVector3()), Utility.FMath.PI / 2);

										player.newUpDir = getDir3D(
											Microsoft.Xna.Framework.Vector3.TransformNormal(
											getDir3DIVector(player.upDir).ToVector3(), turnMat));
										player.newFrontDir = getDir3D(
											Microsoft.Xna.Framework.Vector3.TransformNormal(
											getDir3DIVector(player.frontDir).ToVector3(), turnMat));
										player.newCameraFrontDir = getDir3D(
											Microsoft.Xna.Framework.Vector3.TransformNormal(
											getDir3DIVector(player.cameraFrontDir).ToVector3(), turnMat));
									}
									else
									{
										// スペース空いてるから普通に飛び乗れる
										player.jumpStep = false;
										// jumpStep and isLanding make the step count and the
										// landing sound happen once each. isJumpOnTama sets the
										// stance after landing.
										player.isLanding = false;
										player.moveType = Player.MoveType.Jump;
										player.avatar.isJumpOnTama = (getMapTama(player.targetBox + getDir3DIVector(player.frontDir)) != null);
										player.movePhase = 0.0f;
										// A jump from a Tama uses a jumpDistance of 0.8 of a cell,
										// and a jump from a box onto a Tama uses 0.6.
										player.jumpDistance = boxUnit * 0.8f;

										player.newTargetBox = player.targetBox + getDir3DIVector(player.frontDir);

										player.avatar.ChangeAnimation("testmot_04_jump05", true);
									}
								}
								else
								{
									// 進めないので戻す
									player.localTrans.X = Utility.FMath.Clamp(player.localTrans.X, -moveRange, moveRange);
									player.localTrans.Z = Utility.FMath.Clamp(player.localTrans.Z, -moveRange, moveRange);
								}
							}
						}
						else // 踏み台亀が足元にいない
						{
							// The Tama, if any, directly ahead at the player's height.
							Tama tamaFront = getMapTama(player.targetBox + getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir));

							if (currentIsShiftActionArrows)		// shift-move
							{
								// Pushing needs a Tama ahead and an empty cell beyond it. The Tama
								// itself starts moving only during the push animation, in
								// UpdatePlayer.
								if (tamaFront != null && // 押す亀を見つけた
									isMapEmpty(player.targetBox + getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir) * 2) == true)
								{
									IncrementStep();
									player.moveType = Player.MoveType.Push;
									player.movePhase = 0.0f;
									// frontTama hands the Tama to UpdatePlayer, which launches it
									// 23 frames into the push.
									player.frontTama = tamaFront;

									player.avatar.ChangeAnimation("Push", true);
								}
								else
								{
									// 押せないので戻す
									player.localTrans.X = Utility.FMath.Clamp(player.localTrans.X, -moveRange, moveRange);
									player.localTrans.Z = Utility.FMath.Clamp(player.localTrans.Z, -moveRange, moveRange);
								}
							}
							else
							{
								// Nothing is ahead at the player's height. If the cell ahead at
								// floor level is also empty, the player goes over the edge. If
								// that cell holds a Tama, the player jumps onto it. If it holds a
								// box, the player walks one cell.
								if (tamaFront == null && getMapBox(player.targetBox + getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir)) == null)
								{
									if (getMapBox(player.targetBox + getDir3DIVector(player.frontDir)) == null &&
										getMapTama(player.targetBox + getDir3DIVector(player.frontDir)) == null)
									{
										// When no box lies under the player, it slides one cell
										// without counting a step instead of going over the edge.
										if (getMapBox(player.targetBox) == null)
										{
											player.moveType = Player.MoveType.Translate;
											player.movePhase = 0.0f;

											player.newTargetBox = player.targetBox + getDir3DIVector(player.frontDir);
											player.newFrontDir = player.frontDir;
										}
										else
										{
											// 足場の先が空いているので、箱の縁を回り込む
											IncrementStep();

											// Uses the same +90 degree turn as going over a Tama's
											// edge. The player keeps its cell and ends on the
											// box's face beyond the edge.
											player.moveType = Player.MoveType.Dive;
											MySystem.Sound.Instance.PlaySeRoll();

											// 移動処理
											player.movePhase = 0.0f;

											Microsoft.Xna.Framework.Matrix turnMat =
												Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
													Microsoft.Xna.Framework.Vector3.Cross(
														getDir3DIVector(player.upDir).ToVector3(),
														getDir3DIVector(player.frontDir).ToVector3()), Utility.FMath.PI / 2);

											player.newUpDir = getDir3D(
												Microsoft.Xna.Framework.Vector3.TransformNormal(
												getDir3DIVector(player.upDir).ToVector3(), turnMat));
											player.newFrontDir = getDir3D(
												Microsoft.Xna.Framework.Vector3.TransformNormal(
												getDir3DIVector(player.frontDir).ToVector3(), turnMat));
											player.newCameraFrontDir = getDir3D(
												Microsoft.Xna.Framework.Vector3.TransformNormal(
												getDir3DIVector(player.cameraFrontDir).ToVector3(), turnMat));
										}
									}
									else if (getMapTama(player.targetBox + getDir3DIVector(player.frontDir)) != null)
									{
										// ジャンプ
										// スペース空いてるから普通に飛び乗れる
										player.jumpStep = false;
										player.isLanding = false;
										player.moveType = Player.MoveType.Jump;
										player.avatar.isJumpOnTama = true;
										player.movePhase = 0.0f;
										player.jumpDistance = boxUnit * 0.6f;

										player.newTargetBox = player.targetBox + getDir3DIVector(player.frontDir);

										player.avatar.ChangeAnimation("testmot_04_jump05", true);
									}
									else
									{
										// 移動
										IncrementStep();
										// A plain walk to the next box, keeping the same face and
										// direction.
										player.moveType = Player.MoveType.Translate;
										player.movePhase = 0.0f;

										player.newTargetBox = player.targetBox + getDir3DIVector(player.frontDir);
										player.newFrontDir = player.frontDir;
									}
								}
								else if (tamaFront == null)
								{
									// 目の前に壁がある
									IncrementStep();
									// A box ahead at the player's height is a wall to climb. The
									// -90 degree turn about upDir × frontDir makes the new up
									// point back the way the player came and the new front the old
									// up. With up YPositive and front ZPositive, the new up is
									// ZNegative and the new front is YPositive. The new cell is
									// the wall box, one step up and one step forward.
									player.moveType = Player.MoveType.Roll;
									MySystem.Sound.Instance.PlaySeRoll();

									player.movePhase = 0.0f;

									Microsoft.Xna.Framework.Matrix turnMat =
										Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
											Microsoft.Xna.Framework.Vector3.Cross(
												getDir3DIVector(player.upDir).ToVector3(),
												getDir3DIVector(player.frontDir).ToVector3()), -Utility.FMath.PI / 2);

									player.newUpDir = getDir3D(
										Microsoft.Xna.Framework.Vector3.TransformNormal(
										getDir3DIVector(player.upDir).ToVector3(), turnMat));
									player.newFrontDir = getDir3D(
										Microsoft.Xna.Framework.Vector3.TransformNormal(
										getDir3DIVector(player.frontDir).ToVector3(), turnMat));
									player.newCameraFrontDir = getDir3D(
										Microsoft.Xna.Framework.Vector3.TransformNormal(
										getDir3DIVector(player.cameraFrontDir).ToVector3(), turnMat));

									player.newTargetBox = player.targetBox + getDir3DIVector(player.upDir) + getDir3DIVector(player.frontDir);
								}
								else
								{
									// 進めないので戻す
									player.localTrans.X = Utility.FMath.Clamp(player.localTrans.X, -moveRange, moveRange);
									player.localTrans.Z = Utility.FMath.Clamp(player.localTrans.Z, -moveRange, moveRange);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the player's world matrices each frame and advances any move animation. A move
		/// that ends commits its pending new* values, and the placement is recomputed from them in
		/// the same frame, so the avatar does not jump.
		/// </summary>
		void UpdatePlayer()
		{
			Player p = player;

			Microsoft.Xna.Framework.Vector3 translation = Microsoft.Xna.Framework.Vector3.Zero;
			// Scales the avatar so its height is 0.9 of a cell.
			Microsoft.Xna.Framework.Matrix scaling = Microsoft.Xna.Framework.Matrix.CreateScale(
				boxUnit / player.avatar.avatarDescription.Height * 0.9f);

			// Drawing uses the eased heading, not the target localWay.
			int localWay = p.dispLocalWay;
			Microsoft.Xna.Framework.Vector3 boxPosition = ConvertBoxVector(p.targetBox);
			Microsoft.Xna.Framework.Vector3 localTrans = p.localTrans;
			Microsoft.Xna.Framework.Matrix boxJumpMat = Microsoft.Xna.Framework.Matrix.Identity;

			Microsoft.Xna.Framework.Matrix localMat = localMatrix[(int)p.upDir];
			Microsoft.Xna.Framework.Matrix localTransversalMat = Microsoft.Xna.Framework.Matrix.Transpose(localMat);

			// The camera pose follows cameraFrontDir and upDir. Turning moves rotate it further
			// below.
			Microsoft.Xna.Framework.Matrix cameraMatrix = Microsoft.Xna.Framework.Matrix.CreateWorld(
				Microsoft.Xna.Framework.Vector3.Zero,
				getDir3DIVector(p.cameraFrontDir).ToVector3(),
				getDir3DIVector(p.upDir).ToVector3());

			// 動作時の特殊処理
			if (p.moveType == Player.MoveType.None)
			{
				// 止まっている
				if (getMapTama(p.targetBox) == null)
				{
					// Lifts the player half a cell along local Y, so the feet rest on the top face
					// of the cell whose centre boxPosition gives.
					localTrans += new Microsoft.Xna.Framework.Vector3(0.0f, 1.0f, 0.0f) * boxUnit / 2;
				}
				else
				{
					// 踏み台亀の球面上の高さを求める
					float x = Utility.FMath.Sqrt(localTrans.X * localTrans.X + localTrans.Z * localTrans.Z);
					localTrans += new Microsoft.Xna.Framework.Vector3(
						0.0f,
						Utility.FMath.Sqrt(boxUnit * boxUnit / 2 / 2 - x * x),
						0.0f);

					// Slides the figure by up to (0, -0.03, 0.2) of a cell as orzCount reaches 10.
					translation = new Microsoft.Xna.Framework.Vector3(0.0f, -0.03f, 0.2f) *
						boxUnit *
						(player.orzCount / 10.0f);
				}
			}
			else if (p.moveType == Player.MoveType.Push)
			{
				// 押している処理
				Microsoft.Xna.Framework.Vector3 pushVec = Microsoft.Xna.Framework.Vector3.Transform(
					getDir3DIVector(p.frontDir).ToVector3(),
					localTransversalMat);

				// The lean: the offset moves 10% per frame toward 0.07 of a cell in the push
				// direction.
				Microsoft.Xna.Framework.Vector3 newLocalTrans = pushVec * boxUnit * 0.07f;

				p.localTrans = Microsoft.Xna.Framework.Vector3.Lerp(p.localTrans, newLocalTrans, 0.1f);

				// 移動方向
				int pushWay = 32768 + Utility.FMath.Atan2(pushVec.X, pushVec.Z);
				// The heading turns one eighth of the remaining angle per frame toward the push
				// direction. Adding 32768 adds a half turn to the Atan2 result.
				p.localWay += Utility.FMath.RelativeAngle(pushWay, p.localWay) / 8;

				localTrans += new Microsoft.Xna.Framework.Vector3(0.0f, 1.0f, 0.0f) * boxUnit / 2;

				// A push lasts 60 frames. After frame 23 the Tama is launched once, since
				// frontTama is cleared afterwards.
				p.movePhase += 1.0f / 60.0f;
				if (p.movePhase >= 1.0f)
				{
					p.moveType = Player.MoveType.None;
				}
				else if (p.movePhase > (23 / 60.0f) && p.frontTama != null)
				{
					MySystem.Sound.Instance.PlaySePush();

					MySystem.Sound.Instance.PlaySeMoveBall();
					p.frontTama.upDir = p.upDir;
					p.frontTama.frontDir = p.frontDir;

					// The Tama rests on the cell ahead of the player's cell. If the floor cell
					// beyond is empty and that support is solid, the Tama goes over the edge onto
					// the support's far face, using DiveOnTama when the support is itself a Tama.
					// Otherwise it slides one cell forward.
					if (isMapEmpty(p.targetBox + getDir3DIVector(p.frontDir) * 2) == true &&
						isMapEmpty(p.targetBox + getDir3DIVector(p.frontDir)) == false)
					{
						// 飛んでいけ！
						if (getMapTama(p.targetBox + getDir3DIVector(p.frontDir)) != null)
						{
							p.frontTama.moveType = Tama.MoveType.DiveOnTama;
						}
						else
						{
							p.frontTama.moveType = Tama.MoveType.Dive;
						}

						// The Tama keeps the same support and only its up and front turn, by the
						// same +90 degree rule as the player's Dive, so its occupied cell becomes
						// the empty one beyond.
						p.frontTama.targetBox = p.targetBox + getDir3DIVector(p.frontDir);
						p.frontTama.newTargetBox = p.frontTama.targetBox;

						Microsoft.Xna.Framework.Matrix turnMat =
							Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
								Microsoft.Xna.Framework.Vector3.Cross(
									getDir3DIVector(p.upDir).ToVector3(),
									getDir3DIVector(p.frontDir).ToVector3()), Utility.FMath.PI / 2);

						Microsoft.Xna.Framework.Vector3 vNewUp = Microsoft.Xna.Framework.Vector3.TransformNormal(
							getDir3DIVector(p.upDir).ToVector3(), turnMat);
						Microsoft.Xna.Framework.Vector3 vNewFront = Microsoft.Xna.Framework.Vector3.TransformNormal(
							getDir3DIVector(p.frontDir).ToVector3(), turnMat);

						p.frontTama.newUpDir = getDir3D(vNewUp);
						p.frontTama.newFrontDir = getDir3D(vNewFront);
					}
					else
					{
						// Moves the support one cell forward and keeps the orientation.
						p.frontTama.moveType = Tama.MoveType.Translate;

						p.frontTama.targetBox = p.targetBox + getDir3DIVector(p.frontDir);
						p.frontTama.newTargetBox = p.targetBox + getDir3DIVector(p.frontDir) * 2;

						p.frontTama.newUpDir = p.frontTama.upDir;
						p.frontTama.newFrontDir = p.frontTama.frontDir;
					}

					p.frontTama.movePhase = 0.0f;
					p.frontTama = null;
				}
			}
			else // 動作中
			{
				bool end = false;

				// 移動
				if (p.moveType == Player.MoveType.Translate)
				{
					// Walks forward by moveSpeed per frame. Past boxEnd, 0.325 with the defaults,
					// the move ends and the offset shifts back one cell because targetBox
					// advances: 0.33 becomes -0.17, so the world position is unchanged.
					boxPosition += getDir3DIVector(p.upDir).ToVector3() * boxUnit / 2;
					p.localTrans += Microsoft.Xna.Framework.Vector3.Transform(
						getDir3DIVector(p.frontDir).ToVector3(),
						localTransversalMat) * p.moveSpeed;

					// 移動終了しそう
					float boxEnd = boxUnit / 2 + boxUnit *
						(0.5f - p.moveRangeScale);
					if (System.Math.Abs(p.localTrans.X) > boxEnd ||
						System.Math.Abs(p.localTrans.Z) > boxEnd)
					{
						end = true;

						p.localTrans -= Microsoft.Xna.Framework.Vector3.Transform(
							getDir3DIVector(p.frontDir).ToVector3(),
							localTransversalMat) * boxUnit;
					}
				}
				else if (p.moveType == Player.MoveType.Jump)
				{
					boxPosition += getDir3DIVector(p.upDir).ToVector3() * boxUnit / 2;

					// The jump lasts 60 frames. On frames 22 to 37 a forward step is added that
					// shrinks linearly toward 0 and is scaled by jumpDistance / 16 and by 1.4.
					// From frame 22 on, the offset also eases 10% per frame toward one cell ahead,
					// and the step is counted on that frame.
					float per = 60;
					float begin = 22 / per;
					float end_ = 38 / per;
					float len = (end_ - begin) * per;

					if (p.movePhase >= begin && p.movePhase < end_)
					{
						p.localTrans += Microsoft.Xna.Framework.Vector3.Transform(
							getDir3DIVector(p.frontDir).ToVector3(),
							localTransversalMat) * (p.jumpDistance / len) * (1.0f - ((p.movePhase - begin) / (end_ - begin))) * 1.4f;
					}

					// The footstep sound plays once, after frame 38.
					if (!p.isLanding && p.movePhase > end_)
					{
						p.isLanding = true;
						MySystem.Sound.Instance.PlaySeFootstep();
					}

					Microsoft.Xna.Framework.Vector3 moveVec = Microsoft.Xna.Framework.Vector3.Transform(
						getDir3DIVector(p.frontDir).ToVector3(),
						localTransversalMat);

					if (p.movePhase >= begin)
					{
						Microsoft.Xna.Framework.Vector3 newLocalTrans = moveVec * boxUnit;

						p.localTrans = Microsoft.Xna.Framework.Vector3.Lerp(p.localTrans, newLocalTrans, 0.1f);

						// jumpStep makes the step count and the jump sound happen once per jump.
						if (!p.jumpStep)
						{
							p.jumpStep = true;

							IncrementStep();
							MySystem.Sound.Instance.PlaySeJump();
						}
					}

					// 移動方向
					int moveWay = 32768 + Utility.FMath.Atan2(moveVec.X, moveVec.Z);
					p.localWay += Utility.FMath.RelativeAngle(moveWay, p.localWay) / 8;

					p.movePhase += (1.0f / per);
					if (p.movePhase >= 1.0f)
					{
						end = true;

						// Like Translate, shifts the offset back one cell as targetBox advances.
						p.localTrans -= Microsoft.Xna.Framework.Vector3.Transform(
							getDir3DIVector(p.frontDir).ToVector3(),
							localTransversalMat) * boxUnit;
					}

					// During a jump, the stance follows whether the landing spot is a Tama.
					p.avatar.isOnTama = p.avatar.isJumpOnTama;
				}
				else if (p.moveType == Player.MoveType.WalkOnTama)
				{
					boxPosition += getDir3DIVector(p.upDir).ToVector3() * boxUnit / 2;
					Microsoft.Xna.Framework.Vector3 moveVec = Microsoft.Xna.Framework.Vector3.Transform(
						getDir3DIVector(p.frontDir).ToVector3(),
						localTransversalMat);

					// Carries the player 1.1 cells from lastLocalTrans over 30 frames. The blend
					// is half linear and half cosine ease, so phase 0.5 gives 0.25 + 0.25 = 0.5.
					// MoveByWalk in UpdateTama uses the same curve and duration, so the Tama stays
					// under the player.
					Microsoft.Xna.Framework.Vector3 newLocalTrans = moveVec * boxUnit * 1.1f;

					float pEase = 0.5f - (float)System.Math.Cos((System.Math.PI * p.movePhase)) * 0.5f;
					float per = pEase * 0.5f + p.movePhase * 0.5f;
					p.localTrans = Microsoft.Xna.Framework.Vector3.Lerp(p.lastLocalTrans, newLocalTrans, per);

					p.movePhase += 1.0f / 30.0f;
					if (p.movePhase >= 1.0f)
					{
						end = true;

						p.localTrans -= Microsoft.Xna.Framework.Vector3.Transform(
							getDir3DIVector(p.frontDir).ToVector3(),
							localTransversalMat) * boxUnit;
					}
				}
				else if (p.moveType == Player.MoveType.DiveOnTama)
				{
					// 踏み台亀の縁を回り込む回転処理
					Microsoft.Xna.Framework.Vector3 separateVec = Microsoft.Xna.Framework.Vector3.Normalize(
						Microsoft.Xna.Framework.Vector3.Cross(
							getDir3DIVector(p.upDir).ToVector3(),
							getDir3DIVector(p.newUpDir).ToVector3()));

					// Rotates by up to 90 degrees over 30 frames about the unit axis upDir ×
					// newUpDir. boxJumpMat expresses that turn in the face frame.
					Microsoft.Xna.Framework.Matrix turnMat =
						Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
							separateVec, Utility.FMath.PI / 2 * p.movePhase);

					boxJumpMat = localMat * turnMat * localTransversalMat;

					// Each frame, the offset moves halfway toward where the turn carries a point
					// half a cell above the centre, minus that half cell.
					Microsoft.Xna.Framework.Vector3 newTrans =
							Microsoft.Xna.Framework.Vector3.Transform(
							new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2, 0.0f), boxJumpMat) -
							new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2, 0.0f);

					p.localTrans = Microsoft.Xna.Framework.Vector3.Lerp(
						p.localTrans,
						newTrans, 0.5f);

					boxPosition += getDir3DIVector(p.upDir).ToVector3() * boxUnit / 2;

					p.movePhase += 1.0f / 30.0f;
					if (p.movePhase >= 1.0f)
					{
						end = true;

						// Re-expresses the offset on the new face: it adds back the half cell,
						// goes to the world through the old face matrix and into the new face
						// through the transpose of its matrix, then drops the height.
						p.localTrans = Microsoft.Xna.Framework.Vector3.Transform(
								p.localTrans +
								new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2, 0.0f),
								localMat * Microsoft.Xna.Framework.Matrix.Transpose(
									localMatrix[(int)p.newUpDir]));
						p.localTrans.Y = 0.0f;

						// 移動方向
						int localDif = p.dispLocalWay - p.localWay;

						// Keeps the world heading on the new face: the local heading vector (-sin,
						// 0, -cos) goes through the turn into the new face frame and back to an
						// angle. localDif keeps the lag between the eased and the target heading,
						// so the avatar keeps turning smoothly.
						Microsoft.Xna.Framework.Vector3 localVec;
						localVec = new Microsoft.Xna.Framework.Vector3(
							-Utility.FMath.Sin(p.localWay),
							0.0f,
							-Utility.FMath.Cos(p.localWay));
						localVec = Microsoft.Xna.Framework.Vector3.Transform(
							localVec,
							localMat * turnMat *
							Microsoft.Xna.Framework.Matrix.Transpose(
								localMatrix[(int)p.newUpDir]));

						p.localWay = 32768 + Utility.FMath.Atan2(localVec.X, localVec.Z);

						p.dispLocalWay = p.localWay + localDif;
					}

					// The camera pose turns with the player.
					cameraMatrix *= turnMat;
				}
				else if (p.moveType == Player.MoveType.Dive)
				{
					// 箱の縁を回り込む回転処理
					Microsoft.Xna.Framework.Vector3 separateVec = Microsoft.Xna.Framework.Vector3.Normalize(
						Microsoft.Xna.Framework.Vector3.Cross(
							getDir3DIVector(p.upDir).ToVector3(),
							getDir3DIVector(p.newUpDir).ToVector3()));

					Microsoft.Xna.Framework.Matrix turnMat =
						Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
							separateVec, Utility.FMath.PI / 2 * p.movePhase);

					// A box edge takes 20 frames, with the same turn construction as DiveOnTama.
					boxJumpMat = localMat * turnMat * localTransversalMat;

					boxPosition += getDir3DIVector(p.upDir).ToVector3() * boxUnit / 2;
					// The player moves forward at half speed until it is past half a cell from the
					// centre. In the second half of the move it also sinks along -up at half
					// speed, down to -0.075.
					if (!(System.Math.Abs(p.localTrans.X) > boxUnit / 2 ||
						System.Math.Abs(p.localTrans.Z) > boxUnit / 2))
					{
						p.localTrans += Microsoft.Xna.Framework.Vector3.Transform(
						getDir3DIVector(p.frontDir).ToVector3(),
						localTransversalMat) * p.moveSpeed * 0.5f;
					}
					if (p.movePhase > 0.5f &&
						p.localTrans.Y >= -boxUnit * (0.5f - p.moveRangeScale))
					{
						p.localTrans -= Microsoft.Xna.Framework.Vector3.Transform(
							getDir3DIVector(p.upDir).ToVector3(),
							localTransversalMat) * p.moveSpeed * 0.5f;
					}

					p.movePhase += 0.05f;
					if (p.movePhase >= 1.0f)
					{
						end = true;

						// Re-expresses the offset on the new face in the same way as DiveOnTama.
						p.localTrans = Microsoft.Xna.Framework.Vector3.Transform(
								p.localTrans +
								new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2, 0.0f),
								localMat * Microsoft.Xna.Framework.Matrix.Transpose(
									localMatrix[(int)p.newUpDir]));
						p.localTrans.Y = 0.0f;

						// 移動方向
						int localDif = p.dispLocalWay - p.localWay;

						Microsoft.Xna.Framework.Vector3 localVec;
						localVec = new Microsoft.Xna.Framework.Vector3(
							-Utility.FMath.Sin(p.localWay),
							0.0f,
							-Utility.FMath.Cos(p.localWay));
						localVec = Microsoft.Xna.Framework.Vector3.Transform(
							localVec,
							localMat * turnMat *
							Microsoft.Xna.Framework.Matrix.Transpose(
								localMatrix[(int)p.newUpDir]));

						p.localWay = 32768 + Utility.FMath.Atan2(localVec.X, localVec.Z);

						p.dispLocalWay = p.localWay + localDif;
					}

					cameraMatrix *= turnMat;
				}
				else if (p.moveType == Player.MoveType.Roll)
				{
					// 目の前に壁がある
					// 壁を登る回転処理
					Microsoft.Xna.Framework.Vector3 separateVec = Microsoft.Xna.Framework.Vector3.Normalize(
						Microsoft.Xna.Framework.Vector3.Cross(
							getDir3DIVector(p.upDir).ToVector3(),
							getDir3DIVector(p.newUpDir).ToVector3()));

					Microsoft.Xna.Framework.Matrix turnMat =
						Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
							separateVec, Utility.FMath.PI / 2 * p.movePhase);

					boxJumpMat = localMat * turnMat * localTransversalMat;

					// Pivots about a point 0.075 above the face centre (0.15 of a cell): the
					// offset becomes diff plus the turned -diff, with the usual half-cell lift
					// growing by up to 10%. Only the local copy changes, so p.localTrans keeps its
					// value through the 20 frames.
					Microsoft.Xna.Framework.Vector3 diff =
							new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit *
							(0.5f - p.moveRangeScale), 0.0f);

					localTrans += diff + Microsoft.Xna.Framework.Vector3.Transform(
						-diff, boxJumpMat) +
						new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2 *
							(1.0f + p.movePhase * 0.1f), 0.0f);

					cameraMatrix *= turnMat;

					p.movePhase += 0.05f;
					if (p.movePhase >= 1.0f)
					{
						end = true;

						// At the end the offset goes to world space, loses the one-up, one-forward
						// step the cell has taken, then enters the new face frame with its height
						// dropped.
						localTrans = Microsoft.Xna.Framework.Vector3.Transform(localTrans, localMat);
						localTrans -= (getDir3DIVector(p.upDir).ToVector3() +
							getDir3DIVector(p.frontDir).ToVector3()) * boxUnit;

						p.localTrans = Microsoft.Xna.Framework.Vector3.Transform(localTrans,
							Microsoft.Xna.Framework.Matrix.Transpose(localMatrix[(int)p.newUpDir]));
						p.localTrans.Y = 0.0f;

						// 移動方向
						int localDif = p.dispLocalWay - p.localWay;

						Microsoft.Xna.Framework.Vector3 localVec;
						localVec = new Microsoft.Xna.Framework.Vector3(
							-Utility.FMath.Sin(p.localWay),
							0.0f,
							-Utility.FMath.Cos(p.localWay));
						localVec = Microsoft.Xna.Framework.Vector3.Transform(
							localVec,
							localMat * turnMat *
							Microsoft.Xna.Framework.Matrix.Transpose(
								localMatrix[(int)p.newUpDir]));

						p.localWay = 32768 + Utility.FMath.Atan2(localVec.X, localVec.Z);

						p.dispLocalWay = p.localWay + localDif;
					}
				}
				else if (p.moveType == Player.MoveType.EditRoll)
				{
					// 手動でのロール処理
					Microsoft.Xna.Framework.Matrix turnMat =
						Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
							p.rollAxis, p.rollAngle * p.movePhase);

					// Turns by rollAngle about rollAxis over 20 frames with the pivot half a cell
					// up, while the stored offset shrinks 10% per frame. The offset is not
					// re-expressed when the move ends.
					boxJumpMat = localMat * turnMat * localTransversalMat;

					Microsoft.Xna.Framework.Vector3 diff =
							new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2, 0.0f);

					localTrans += diff + Microsoft.Xna.Framework.Vector3.Transform(
						-diff, boxJumpMat) + diff;

					p.localTrans *= 0.9f;

					cameraMatrix *= turnMat;

					p.movePhase += 0.05f;
					if (p.movePhase >= 1.0f)
					{
						end = true;

						// 移動方向
						int localDif = p.dispLocalWay - p.localWay;

						Microsoft.Xna.Framework.Vector3 localVec;
						localVec = new Microsoft.Xna.Framework.Vector3(
							-Utility.FMath.Sin(p.localWay),
							0.0f,
							-Utility.FMath.Cos(p.localWay));
						localVec = Microsoft.Xna.Framework.Vector3.Transform(
							localVec,
							localMat * turnMat *
							Microsoft.Xna.Framework.Matrix.Transpose(
								localMatrix[(int)p.newUpDir]));

						p.localWay = 32768 + Utility.FMath.Atan2(localVec.X, localVec.Z);

						p.dispLocalWay = p.localWay + localDif;
					}
				}

				// Commits the pending move: the new cell, up, front and camera front become
				// current, and this frame's placement values are recomputed from them.
				if (end)
				{
					// 移動終了処理
					Player.MoveType lastMoveType = p.moveType;

					p.moveType = Player.MoveType.None;
					p.targetBox = p.newTargetBox;
					p.upDir = p.newUpDir;
					p.frontDir = p.newFrontDir;
					p.cameraFrontDir = p.newCameraFrontDir;

					localWay = p.dispLocalWay;
					boxPosition = ConvertBoxVector(p.targetBox);
					localTrans = p.localTrans;
					boxJumpMat = Microsoft.Xna.Framework.Matrix.Identity;
					localMat = localMatrix[(int)p.upDir];

					cameraMatrix = Microsoft.Xna.Framework.Matrix.CreateWorld(
						Microsoft.Xna.Framework.Vector3.Zero,
						getDir3DIVector(p.cameraFrontDir).ToVector3(),
						getDir3DIVector(p.upDir).ToVector3());

					// After WalkOnTama, the Tama's own move commits later this frame in
					// UpdateTama, so a lookup now would not find it under the new cell. isOnTama
					// keeps its earlier value instead.
					if (lastMoveType != Player.MoveType.WalkOnTama)
						p.avatar.isOnTama = (getMapTama(p.targetBox) != null);

					// Applies the same lift rules as in the idle case above.
					if (getMapTama(p.targetBox) == null)
					{
						localTrans += new Microsoft.Xna.Framework.Vector3(0.0f, 1.0f, 0.0f) * boxUnit / 2;
					}
					else
					{
						// 踏み台亀の球面上の高さを求める
						float x = Utility.FMath.Sqrt(localTrans.X * localTrans.X + localTrans.Z * localTrans.Z);

						localTrans += new Microsoft.Xna.Framework.Vector3(
							0.0f,
							Utility.FMath.Sqrt(boxUnit * boxUnit / 2 / 2 - x * x),
							0.0f);
					}
				}
			}

			// 物体を配置する
			p.geometryWithoutScaleLocalWay = boxJumpMat *
					Microsoft.Xna.Framework.Matrix.CreateTranslation(localTrans) *
					localMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(boxPosition);

			// Row-vector matrices apply left to right: orz offset, heading, edge turn, in-cell
			// offset, face rotation, then cell position, and geometry puts scaling first.
			// DrawArrows uses the matrix without heading, and ConstructScene uses the one without
			// scale.
			p.geometryWithoutScale = Microsoft.Xna.Framework.Matrix.CreateTranslation(translation) *
					Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(localWay)) *
					p.geometryWithoutScaleLocalWay;

			p.geometry = scaling * p.geometryWithoutScale;

			p.cameraPose = cameraMatrix;
			// The world position is the origin of the final matrix. UpdateCamera aims at it and
			// drawSceneObject culls with it.
			p.position = Microsoft.Xna.Framework.Vector3.Transform(Microsoft.Xna.Framework.Vector3.Zero, p.geometry);

			// 最後にローカル方向を向く
			p.dispLocalWay += Utility.FMath.RelativeAngle(p.localWay, p.dispLocalWay) / 4;

			// ステップ数が多いと表情を変える
			if (player.step >= 90)
			{
				// From 90 steps on, the avatar's face turns sad.
				player.avatar.avatarExpression.Mouth = Microsoft.Xna.Framework.GamerServices.AvatarMouth.Chew;
				player.avatar.avatarExpression.LeftEye = Microsoft.Xna.Framework.GamerServices.AvatarEye.Sad;
				player.avatar.avatarExpression.RightEye = Microsoft.Xna.Framework.GamerServices.AvatarEye.Sad;
				player.avatar.avatarExpression.LeftEyebrow = Microsoft.Xna.Framework.GamerServices.AvatarEyebrow.Sad;
				player.avatar.avatarExpression.RightEyebrow = Microsoft.Xna.Framework.GamerServices.AvatarEyebrow.Sad;
			}
			else
			{
				player.avatar.avatarExpression.Mouth = Microsoft.Xna.Framework.GamerServices.AvatarMouth.Neutral;
				player.avatar.avatarExpression.LeftEye = Microsoft.Xna.Framework.GamerServices.AvatarEye.Neutral;
				player.avatar.avatarExpression.RightEye = Microsoft.Xna.Framework.GamerServices.AvatarEye.Neutral;
				player.avatar.avatarExpression.LeftEyebrow = Microsoft.Xna.Framework.GamerServices.AvatarEyebrow.Neutral;
				player.avatar.avatarExpression.RightEyebrow = Microsoft.Xna.Framework.GamerServices.AvatarEyebrow.Neutral;
			}

			// Updates the avatar after its matrices and expression are set.
			player.avatar.Update();
		}

		/// <summary>
		/// Places each Tama every frame. A resting Tama sits one cell along upDir from its
		/// support's centre. A moving one follows the path of its moveType while movePhase climbs
		/// to 1; then its pending cell and directions become current, and a goal sound plays if it
		/// now occupies a goal.
		/// </summary>
		void UpdateTama()
		{
			foreach (Tama tama in tamas)
			{
				Microsoft.Xna.Framework.Vector3 boxPosition = ConvertBoxVector(tama.targetBox);
				Microsoft.Xna.Framework.Matrix localMat = Microsoft.Xna.Framework.Matrix.CreateWorld(
					Microsoft.Xna.Framework.Vector3.Zero,
					getDir3DIVector(tama.frontDir).ToVector3(),
					getDir3DIVector(tama.upDir).ToVector3());

				// 移動処理
				if (tama.moveType == Tama.MoveType.None)
				{
					// 移動してない場合は重力計算のみ
					boxPosition += getDir3DIVector(tama.upDir).ToVector3() * boxUnit;
				}
				else
				{
					if (tama.moveType == Tama.MoveType.Translate)
					{
						// Slides between support centres over 25 frames. The 0.6 power makes it
						// start fast and slow down.
						boxPosition = Microsoft.Xna.Framework.Vector3.Lerp(
							ConvertBoxVector(tama.targetBox),
							ConvertBoxVector(tama.newTargetBox),
							Utility.FMath.Pow(tama.movePhase, 0.6f));

						// 一応重力計算
						boxPosition += getDir3DIVector(tama.upDir).ToVector3() * boxUnit;

						tama.movePhase += 0.04f;
					}
					else if (tama.moveType == Tama.MoveType.MoveByWalk)
					{
						// Uses the same curve and 30-frame duration as the player's WalkOnTama.
						float pEase = 0.5f - (float)System.Math.Cos((System.Math.PI * tama.movePhase)) * 0.5f;
						float per = pEase * 0.5f + tama.movePhase * 0.5f;
						boxPosition = Microsoft.Xna.Framework.Vector3.Lerp(
							ConvertBoxVector(tama.targetBox),
							ConvertBoxVector(tama.newTargetBox),
							per);

						// 一応重力計算
						boxPosition += getDir3DIVector(tama.upDir).ToVector3() * boxUnit;

						tama.movePhase += 1.0f / 30.0f;
					}
					else if (tama.moveType == Tama.MoveType.Dive)
					{
						// Builds a frame whose forward is the old up and whose up is the new up,
						// so the turn becomes a rotation about local X. The path below is built in
						// that frame and mapped back.
						Microsoft.Xna.Framework.Matrix diffLocalMat =
							Microsoft.Xna.Framework.Matrix.CreateWorld(
							Microsoft.Xna.Framework.Vector3.Zero,
							getDir3DIVector(tama.upDir).ToVector3(),
							getDir3DIVector(tama.newUpDir).ToVector3());
						Microsoft.Xna.Framework.Matrix diffLocalTransversalMat =
							Microsoft.Xna.Framework.Matrix.Invert(diffLocalMat);

						Microsoft.Xna.Framework.Matrix diffMat =
							Microsoft.Xna.Framework.Matrix.Identity;

						// Splits the 40 frames in proportion to a straight part of 1, a quarter
						// arc of π/2 and another straight part of 1, which gives about 0.28, 0.44
						// and 0.28 of the time.
						float separate = 1.0f / (1.0f + Utility.FMath.PI / 2 + 1.0f);

						// 最初の部分
						if (tama.movePhase < separate)
						{
							diffMat = Microsoft.Xna.Framework.Matrix.CreateTranslation(
								0.0f, boxUnit / 2 * (tama.movePhase / separate), -boxUnit);
						}
						else if (tama.movePhase < (1.0f - separate))
						{
							diffMat =
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 0.0f, -boxUnit / 2) *
								Microsoft.Xna.Framework.Matrix.CreateRotationX(
								Utility.FMath.PI / 2 * ((tama.movePhase - separate) / (1.0f - separate * 2))) *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, boxUnit / 2, -boxUnit / 2);
						}
						// 最後の部分
						else
						{
							diffMat = Microsoft.Xna.Framework.Matrix.CreateRotationX(
								Utility.FMath.PI / 2) *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(
								0.0f, boxUnit,
								-(boxUnit / 2 - boxUnit / 2 *
								((tama.movePhase - (1.0f - separate)) / separate)));
						}

						// Maps the local path back to the world and applies it on top of the
						// Tama's orientation.
						localMat = localMat * diffLocalTransversalMat * diffMat * diffLocalMat;
						tama.movePhase += 0.025f;
					}
					else if (tama.moveType == Tama.MoveType.DiveOnTama)
					{
						Microsoft.Xna.Framework.Matrix diffLocalMat =
							Microsoft.Xna.Framework.Matrix.CreateWorld(
							Microsoft.Xna.Framework.Vector3.Zero,
							getDir3DIVector(tama.upDir).ToVector3(),
							getDir3DIVector(tama.newUpDir).ToVector3());
						Microsoft.Xna.Framework.Matrix diffLocalTransversalMat =
							Microsoft.Xna.Framework.Matrix.Invert(diffLocalMat);

						Microsoft.Xna.Framework.Matrix diffMat =
							Microsoft.Xna.Framework.Matrix.Identity;

						// 全体を回転
						diffMat = Microsoft.Xna.Framework.Matrix.CreateTranslation(
							0.0f, 0.0f, -boxUnit) *
							Microsoft.Xna.Framework.Matrix.CreateRotationX(
							Utility.FMath.PI / 2 * Utility.FMath.Pow(tama.movePhase, 0.6f));

						// Swings the whole Tama 90 degrees about the frame origin, starting one
						// cell back along local Z, with a 0.6-power ease over 30 frames.
						localMat = localMat * diffLocalTransversalMat * diffMat * diffLocalMat;
						tama.movePhase += 1.0f / 30.0f;
					}
					else if (tama.moveType == Tama.MoveType.Roll)
					{
						Microsoft.Xna.Framework.Matrix diffLocalMat =
							Microsoft.Xna.Framework.Matrix.CreateWorld(
							Microsoft.Xna.Framework.Vector3.Zero,
							getDir3DIVector(tama.upDir).ToVector3(),
							getDir3DIVector(tama.newUpDir).ToVector3());
						Microsoft.Xna.Framework.Matrix diffLocalTransversalMat =
							Microsoft.Xna.Framework.Matrix.Invert(diffLocalMat);

						Microsoft.Xna.Framework.Matrix diffMat =
							Microsoft.Xna.Framework.Matrix.Identity;

						diffMat = Microsoft.Xna.Framework.Matrix.CreateRotationX(
							Utility.FMath.PI / 2 * tama.movePhase);

						// Turns the Tama 90 degrees in place about local X over 40 frames.
						localMat = localMat * diffLocalTransversalMat * diffMat * diffLocalMat;
						boxPosition += getDir3DIVector(tama.upDir).ToVector3() * boxUnit;
						tama.movePhase += 0.025f;
					}
					else if (tama.moveType == Tama.MoveType.Ride)
					{
						Microsoft.Xna.Framework.Matrix diffLocalMat =
							Microsoft.Xna.Framework.Matrix.CreateWorld(
							Microsoft.Xna.Framework.Vector3.Zero,
							getDir3DIVector(tama.upDir).ToVector3(),
							(tama.newTargetBox - tama.targetBox).ToVector3());
						Microsoft.Xna.Framework.Matrix diffLocalTransversalMat =
							Microsoft.Xna.Framework.Matrix.Invert(diffLocalMat);

						Microsoft.Xna.Framework.Matrix diffMat =
							Microsoft.Xna.Framework.Matrix.Identity;

						// Uses the same three-part timing, in a frame built from upDir and the
						// direction of travel.
						float separate = 1.0f / (1.0f + Utility.FMath.PI / 2 + 1.0f);

						// 最初の部分
						if (tama.movePhase < separate)
						{
							diffMat = Microsoft.Xna.Framework.Matrix.CreateTranslation(
								0.0f, 0.0f, -boxUnit - boxUnit / 2 * (tama.movePhase / separate));
						}
						else if (tama.movePhase < (1.0f - separate))
						{
							float angle = Utility.FMath.PI / 2 *
								((tama.movePhase - separate) /
								(1.0f - separate * 2));

							diffMat =
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f,
								(1.0f - (float)System.Math.Cos(angle)) * boxUnit / 2,
								-boxUnit - boxUnit / 2 - (float)System.Math.Sin(angle) * boxUnit / 2);
						}
						// 最後の部分
						else
						{
							diffMat =
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, boxUnit / 2 +
								boxUnit / 2 *
								((tama.movePhase - (1.0f - separate)) / separate),
								-boxUnit * 2);
						}

						localMat = localMat * diffLocalTransversalMat * diffMat * diffLocalMat;
						tama.movePhase += 0.025f;
					}
					else if (tama.moveType == Tama.MoveType.Turn)
					{
						// 回転処理
						Microsoft.Xna.Framework.Matrix diffLocalMat =
							Microsoft.Xna.Framework.Matrix.CreateWorld(
							Microsoft.Xna.Framework.Vector3.Zero,
							getDir3DIVector(tama.frontDir).ToVector3(),
							getDir3DIVector(tama.newFrontDir).ToVector3());
						Microsoft.Xna.Framework.Matrix diffLocalTransversalMat =
							Microsoft.Xna.Framework.Matrix.Invert(diffLocalMat);

						Microsoft.Xna.Framework.Matrix diffMat =
							Microsoft.Xna.Framework.Matrix.Identity;

						diffMat = Microsoft.Xna.Framework.Matrix.CreateRotationX(
							Utility.FMath.PI / 2 * tama.movePhase);

						// Turns the Tama 90 degrees from frontDir to newFrontDir over 40 frames.
						localMat = localMat * diffLocalTransversalMat * diffMat * diffLocalMat;

						boxPosition += getDir3DIVector(tama.upDir).ToVector3() * boxUnit;
						tama.movePhase += 0.025f;
					}

					// アニメーションが終了したら移動先を確定する
					if (tama.movePhase >= 1.0f)
					{
						// Commits the move. The occupied cell used by the lookups and by
						// CheckClear changes only here.
						tama.moveType = Tama.MoveType.None;
						tama.targetBox = tama.newTargetBox;
						tama.upDir = tama.newUpDir;
						tama.frontDir = tama.newFrontDir;

						if (isMapGoal(tama.targetBox + getDir3DIVector(tama.upDir)))
						{
							MySystem.Sound.Instance.playSe("goal");
						}
					}
				}

				// pose keeps only the orientation, with the translation zeroed.
				tama.pose = localMat;
				tama.pose.M41 = 0.0f;
				tama.pose.M42 = 0.0f;
				tama.pose.M43 = 0.0f;

				// The matrix scales by radius, orients, then places the Tama. Its position and
				// bounding sphere are taken from that matrix.
				tama.shapeBall.geometry = Microsoft.Xna.Framework.Matrix.CreateScale(tama.radius) * localMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(boxPosition);
				tama.position = Microsoft.Xna.Framework.Vector3.Transform(Microsoft.Xna.Framework.Vector3.Zero, tama.shapeBall.geometry);
				tama.shapeBall.boundingSphere = new Microsoft.Xna.Framework.BoundingSphere(tama.position, tama.radius);
			}
		}

		/// <summary>
		/// Damps the zoom and distance offsets, eases localYaw one eighth of the remaining angle
		/// per frame toward targetLocalYaw, orients the camera by the player's pose, and aims it
		/// half a cell above the player along its up.
		/// </summary>
		void UpdateCamera()
		{
			// ズームの慣性
			camera.deltaFov *= 0.5f;
			// 寄り引きの慣性
			camera.deltaDistance *= 0.75f;

			camera.localYaw += Utility.FMath.RelativeAngle(camera.targetLocalYaw, camera.localYaw) / 8;

			Microsoft.Xna.Framework.Matrix cameraYawMat = Microsoft.Xna.Framework.Matrix.CreateRotationY(
					Utility.FMath.AngleToRadian(camera.localYaw));

			Player p = player;

			// カメラの行列作成
			camera.local = cameraYawMat * p.cameraPose;

			Microsoft.Xna.Framework.Vector3 localUp = Microsoft.Xna.Framework.Vector3.Transform(
					new Microsoft.Xna.Framework.Vector3(0.0f, boxUnit / 2, 0.0f), p.cameraPose);

			Microsoft.Xna.Framework.Vector3 target = p.position + localUp;

			// After an undo the target is set directly once. Otherwise it moves 90% of the way
			// each frame.
			if (camera.isLerpTarget)
			{
				camera.target = Microsoft.Xna.Framework.Vector3.Lerp(
					camera.target,
					target,
					0.9f);
			}
			else
			{
				camera.target = target;
				camera.isLerpTarget = true;
			}

			// Each zoom step adds 8 degrees: a baseFov of 38 with targetFov 2 gives 54.
			float cameraZoom = camera.baseFov + 8.0f * camera.targetFov;
			// fov moves 10% toward the zoom target each frame.
			camera.fov = camera.fov * 0.9f + cameraZoom * 0.1f;
		}
		#endregion

		/// <summary>
		/// Clears the scene graph's balls and point lights, then adds lights for the current Tamas.
		/// Draw calls it after scene.setupSceneGraph and before ConstructScene.
		/// </summary>
		void SetupSceneGraph()
		{
			MySystem.SceneGraph.Instance.ClearBall();
			MySystem.SceneGraph.Instance.ClearPointLight();

			TamaBase.AddPointLight(tamas.ToArray());
		}

		/// <summary>
		/// Fills this frame's draw lists: a shadow-only flattened ball under the player, every Tama
		/// with its goal highlight, the boxes, and either the foreground or the edit cursor.
		/// </summary>
		void ConstructScene()
		{
			Shape.ClearDraw();

			// A flattened ellipsoid, half a cell scaled to 0.5 × 0.2 × 0.5, raised slightly and
			// shifted back as orzCount grows, placed with the player's unscaled matrix.
			Microsoft.Xna.Framework.Matrix scaling =
					Microsoft.Xna.Framework.Matrix.CreateScale(
					new Microsoft.Xna.Framework.Vector3(0.5f, 0.2f, 0.5f) *
					boxUnit / 2 );

			Microsoft.Xna.Framework.Matrix transform =
					Microsoft.Xna.Framework.Matrix.CreateTranslation(
					new Microsoft.Xna.Framework.Vector3(0.0f,
					boxUnit/2 * 0.2f,
					-boxUnit * 0.2f * (player.orzCount / 10.0f)));

			Shape.AddBallShadowOnly(new ShapeBall(
					scaling * transform * player.geometryWithoutScale,
					Microsoft.Xna.Framework.Vector4.Zero,
					Microsoft.Xna.Framework.Vector4.Zero,
					Microsoft.Xna.Framework.Vector4.Zero, null, -1,
					boxUnit * 0.5f));

			// In edit mode Tamas are drawn at 85% of their size.
			float tamaScale = isEditMode ? 0.85f : 1.0f;

			foreach (Tama tama in tamas)
			{
				float reflectance = 0.13f;
				float refractiveIndex = 1.77f;
				// A Tama on a goal gets its third parameter raised by up to 1.5 with
				// goalBrightness, while the others keep 0.13. The last parameter is 1/(1.77 +
				// 0.1).
				if (isMapGoal(tama.targetBox + getDir3DIVector(tama.upDir)))
				{
					tama.shapeBall.diffuse = tama.diffuse;
					tama.shapeBall.param = new Microsoft.Xna.Framework.Vector4(
						tama.reflectance, tama.transmissivity,
						reflectance + 1.5f * goalBrightness,
						1.0f / (refractiveIndex + 0.1f));
				}
				else
				{
					tama.shapeBall.diffuse = tama.diffuse;
					tama.shapeBall.param = new Microsoft.Xna.Framework.Vector4(
						tama.reflectance, tama.transmissivity,
						reflectance,
						1.0f / (refractiveIndex + 0.1f));
				}

				tama.shapeBall.geometry = Microsoft.Xna.Framework.Matrix.CreateScale(tamaScale) * tama.shapeBall.geometry;
				Shape.AddBall(tama.shapeBall);

				if (isDrawFace)
				{
					// Face parts are placed in the Tama's unit space before its geometry: the eye
					// 1.05 above the centre and the nose 1.1 toward -Z.
					Microsoft.Xna.Framework.Matrix eye = Microsoft.Xna.Framework.Matrix.CreateScale(0.05f, 0.05f, 0.05f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 1.05f, 0.0f) * tama.shapeBall.geometry;
					Shape.Get("cube1").Add(
						MySystem.ShapeType.Normal,
						eye,
						(new Utility.Hsv(0, 0, 0.9f)).ToColor());

					Microsoft.Xna.Framework.Matrix nose = Microsoft.Xna.Framework.Matrix.CreateScale(0.05f, 0.05f, 0.1f) * Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 0.0f, -1.1f) * tama.shapeBall.geometry;
					Shape.Get("cube1").Add(
						MySystem.ShapeType.Normal,
						nose,
						(new Utility.Hsv(0, 0, 0.9f)).ToColor());
				}
			}

			drawBoxes();
			if (!isEditMode)
				drawForeground();

			if (this.isEditMode)
			{
				MySystem.ShapeBase sb = Shape.Get("cube");
				Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.Orange;

				Microsoft.Xna.Framework.Matrix localMat = Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(editCursor));

				// Draws the twelve edges of the cursor cell: each pair of signs gives one edge
				// along each axis.
				for (int i = -1; i <= 1; i += 2)
				{
					for (int j = -1; j <= 1; j += 2)
					{
						Microsoft.Xna.Framework.Matrix mat;
						mat = Microsoft.Xna.Framework.Matrix.CreateScale(new Microsoft.Xna.Framework.Vector3(0.9f, 0.1f, 0.1f) * boxUnit / 2) *
							Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(0.0f, i, j) * boxUnit / 2) * localMat;
						sb.Add(MySystem.ShapeType.Normal, mat, color);

						mat = Microsoft.Xna.Framework.Matrix.CreateScale(new Microsoft.Xna.Framework.Vector3(0.1f, 0.9f, 0.1f) * boxUnit / 2) *
							Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(i, 0.0f, j) * boxUnit / 2) * localMat;
						sb.Add(MySystem.ShapeType.Normal, mat, color);

						mat = Microsoft.Xna.Framework.Matrix.CreateScale(new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.9f) * boxUnit / 2) *
							Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(i, j, 0.0f) * boxUnit / 2) * localMat;
						sb.Add(MySystem.ShapeType.Normal, mat, color);
					}
				}

				// Short red, green and blue bars at one corner mark the X, Y and Z axes.
				Microsoft.Xna.Framework.Matrix mat1 =
					Microsoft.Xna.Framework.Matrix.CreateScale(new Microsoft.Xna.Framework.Vector3(0.3f, 0.1f, 0.1f) * boxUnit / 2) *
					Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(1.4f, 1.0f, 1.0f) * boxUnit / 2) * localMat;
				sb.Add(MySystem.ShapeType.Normal, mat1, Microsoft.Xna.Framework.Color.Red);

				Microsoft.Xna.Framework.Matrix mat2 =
					Microsoft.Xna.Framework.Matrix.CreateScale(new Microsoft.Xna.Framework.Vector3(0.1f, 0.3f, 0.1f) * boxUnit / 2) *
					Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(1.0f, 1.4f, 1.0f) * boxUnit / 2) * localMat;
				sb.Add(MySystem.ShapeType.Normal, mat2, Microsoft.Xna.Framework.Color.Green);

				Microsoft.Xna.Framework.Matrix mat3 =
					Microsoft.Xna.Framework.Matrix.CreateScale(new Microsoft.Xna.Framework.Vector3(0.1f, 0.1f, 0.3f) * boxUnit / 2) *
					Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(1.0f, 1.0f, 1.4f) * boxUnit / 2) * localMat;
				sb.Add(MySystem.ShapeType.Normal, mat3, Microsoft.Xna.Framework.Color.Blue);
			}
		}

		/// <summary>
		/// Adds every box to the shape chosen by dispBoxType at the box's cell centre, scaled to
		/// half a cell and to 85% in edit mode. Some styles alternate shapes or colours by the
		/// parity of x + y + z, some use each box's random rotation or number, and some cycle
		/// colours with the frame count.
		/// </summary>
		void drawBoxes()
		{
			float boxScale = isEditMode ? 0.85f : 1.0f;

			Microsoft.Xna.Framework.Matrix scalingMat = Microsoft.Xna.Framework.Matrix.CreateScale(boxUnit / 2 * boxScale);
			Microsoft.Xna.Framework.Color color = (new Utility.Hsv(0, 0, 0.9f)).ToColor();
			switch (dispBoxType)
			{
				case BoxType.stripe01:
				default:
					{
						MySystem.ShapeBase sb = Shape.Get("cube2");
						Microsoft.Xna.Framework.Color color2 = (new Utility.Hsv(0.4f, 0.6f, 0.9f)).ToColor();

						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							// Checkerboard colouring: an even coordinate sum gets grey and an odd
							// sum gets green.
							sb.Add(MySystem.ShapeType.Normal, transMat, ((box.position.X + box.position.Y + box.position.Z) & 1) == 0 ? color : color2);
						}

						break;
					}

				case BoxType.stripe0:
				case BoxType.stripe1:
					{
						if (dispBoxType == BoxType.stripe1)
						{
							color = (new Utility.Hsv(0.4f, 0.6f, 0.9f)).ToColor();
						}

						MySystem.ShapeBase sb = Shape.Get("cube2");

						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							sb.Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case BoxType.dice:
					{
						MySystem.ShapeBase[] dices = new MySystem.ShapeBase[] { Shape.Get("dice01"), Shape.Get("dice02") };

						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * box.rotationMatrix * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							// The low bit of the box's random number picks one of two dice shapes.
							dices[box.randomNumber & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case BoxType.check0:
				case BoxType.check1:
				case BoxType.check2:
				case BoxType.check3:
				case BoxType.check4:
				case BoxType.dots0:
				case BoxType.dots1:
				case BoxType.dots2:
				case BoxType.dots3:
				case BoxType.dots4:
				case BoxType.dots5:
				case BoxType.tile0:
				case BoxType.tile1:
				case BoxType.tile2:
					{
						// The shape is looked up by the enum name itself.
						MySystem.ShapeBase sb = Shape.Get(this.dispBoxType.ToString());
						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							sb.Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case BoxType.check01:
				case BoxType.check02:
				case BoxType.check03:
				case BoxType.check04:
				case BoxType.check12:
				case BoxType.check13:
				case BoxType.check14:
				case BoxType.check23:
				case BoxType.check24:
				case BoxType.check34:
					{
						// The shape names come from the sixth and seventh characters of the enum
						// name: check13 gives check1 for even cells and check3 for odd cells.
						MySystem.ShapeBase[] check = new MySystem.ShapeBase[] { Shape.Get("check" + this.dispBoxType.ToString()[5]), Shape.Get("check" + this.dispBoxType.ToString()[6]) };
						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							check[(box.position.X + box.position.Y + box.position.Z) & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case BoxType.cards:
				case BoxType.rubik:
					{
						MySystem.ShapeBase cards = Shape.Get(this.dispBoxType.ToString());
						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * box.rotationMatrix * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							cards.Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case BoxType.cardsWB:
					{
						MySystem.ShapeBase cards = Shape.Get(this.dispBoxType.ToString());
						foreach (Box box in boxes)
						{
							// The hue steps 256 units per frame plus a per-box offset and wraps at
							// 65536, so it loops every 256 frames. Brightness is 1.1 plus 0.2
							// times a sine.
							Microsoft.Xna.Framework.Vector3 color2 = (new Utility.Hsv(((box.randomNumber + (frame << 8)) & 0xffff) / 65536.0f, 0.4f, 1.0f)).ToVector3();
							color2 *= 1.1f + Utility.FMath.Sin((frame << 10) + (box.randomNumber >> 16)) * 0.2f;
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * box.rotationMatrix * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							cards.Add(MySystem.ShapeType.Normal, transMat, color2);
						}
						break;
					}

				case BoxType.seal0:
				case BoxType.seal1:
				case BoxType.seal2:
				case BoxType.seal3:
					{
						MySystem.ShapeBase seal = Shape.Get(this.dispBoxType.ToString());
						foreach (Box box in boxes)
						{
							Microsoft.Xna.Framework.Vector3 color2 = (new Utility.Hsv(((box.randomNumber + (frame << 8)) & 0xffff) / 65536.0f, 0.4f, 1.0f)).ToVector3();
							color2 *= 1.1f + Utility.FMath.Sin((frame << 10) + (box.randomNumber >> 16)) * 0.2f;
							Microsoft.Xna.Framework.Matrix transMat = scalingMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(box.position));
							seal.Add(MySystem.ShapeType.Normal, transMat, color2);
						}
						break;
					}
			}
		}

		/// <summary>
		/// Draws decorative tiles circling the stage at distance layL, alternating between tile0
		/// and tile2 by index. dispForeground chooses the pattern and frame drives the motion.
		/// </summary>
		void drawForeground()
		{
			float layL = 5.1f;
			MySystem.ShapeBase[] tile = new MySystem.ShapeBase[] { Shape.Get("tile0"), Shape.Get("tile2") };
			Microsoft.Xna.Framework.Color color = (new Utility.Hsv(0, 0, 0.9f)).ToColor();

			switch (dispForeground)
			{
				case FgType.none:
					{
						// いらない
						break;
					}

				case FgType.waveX:
				case FgType.waveY:
				case FgType.waveZ:
					{
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f);

						if (dispForeground == FgType.waveX)
						{
							turnMat *= Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8));
						}
						else if (dispForeground == FgType.waveY)
						{
							turnMat *= Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(frame << 8));
						}
						else
						{
							turnMat *= Microsoft.Xna.Framework.Matrix.CreateRotationZ(Utility.FMath.AngleToRadian(frame << 8));
						}

						// Spreads 16 tiles evenly around a slowly turning circle, each bobbing on
						// a sine whose phase is 3/16 of a turn later for each tile.
						for (int i = 0; i < 16; ++i)
						{
							Microsoft.Xna.Framework.Matrix transMat =
								turnMat *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(
									0.0f,
									1.5f * Utility.FMath.Sin((frame << 8) + ((3 * i) << 16) / 16), layL) *
								Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / 16 + (frame << 5)));
							tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case FgType.face:
					{
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8));
						Microsoft.Xna.Framework.Vector3[] posTbl = new Microsoft.Xna.Framework.Vector3[] { new Microsoft.Xna.Framework.Vector3(1, 0, 0), new Microsoft.Xna.Framework.Vector3(-1, 0, 0), new Microsoft.Xna.Framework.Vector3(0, 1, 0), new Microsoft.Xna.Framework.Vector3(0, -1, 0), new Microsoft.Xna.Framework.Vector3(0, 0, 1), new Microsoft.Xna.Framework.Vector3(0, 0, -1), };
						// Sets which of the two tile shapes each of the six axis positions uses.
						int[] tileTbl = new int[] { 0, 1, 1, 0, 0, 1 };
						int pos = 0;

						foreach (Microsoft.Xna.Framework.Vector3 v in posTbl)
						{
							Microsoft.Xna.Framework.Matrix transMat = turnMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(v * layL) *
								Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(frame << 5)) *
								Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 5));
							tile[tileTbl[pos]].Add(MySystem.ShapeType.Normal, transMat, color);

							pos++;
						}
						break;
					}

				case FgType.ringA16:
				case FgType.ringA8:
					{
						// The tile count comes from the enum name after its first five characters:
						// ringA16 gives 16 and ringA8 gives 8.
						int layN = int.Parse(dispForeground.ToString().Substring(5));
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8)) *
							Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 0.0f, layL);

						for (int i = 0; i < layN; ++i)
						{
							Microsoft.Xna.Framework.Matrix transMat =
								turnMat *
								Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / layN + (frame << 4))) *
								Microsoft.Xna.Framework.Matrix.CreateRotationZ(Utility.FMath.AngleToRadian(frame << 6));
							tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}

						break;
					}

				case FgType.ringB16:
				case FgType.ringB8:
					{
						int layN = int.Parse(dispForeground.ToString().Substring(5));
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8));

						for (int i = 0; i < layN; ++i)
						{
							// -1 for even tiles and +1 for odd tiles, so alternate tiles bob in
							// opposite directions.
							float layDir = (((i & 1) << 1) - 1);
							Microsoft.Xna.Framework.Matrix transMat =
								turnMat *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, layDir * 3.0f * Utility.FMath.Sin(frame << 7), layL) *
								Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / layN + (frame << 4))) *
								Microsoft.Xna.Framework.Matrix.CreateRotationZ(Utility.FMath.AngleToRadian(frame << 6));
							tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}
						break;
					}

				case FgType.ringC16:
				case FgType.ringC8:
					{
						int layN = int.Parse(dispForeground.ToString().Substring(5));
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8));

						for (int i = 0; i < layN; ++i)
						{
							Microsoft.Xna.Framework.Matrix transMat =
								turnMat *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 1.5f * Utility.FMath.Sin((frame << 9) + ((3 * i) << 16) / layN), layL) *
								Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / layN + (frame << 4))) *
								Microsoft.Xna.Framework.Matrix.CreateRotationZ(Utility.FMath.AngleToRadian(frame << 5));
							tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}

						break;
					}

				case FgType.ringD16:
					{
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8));

						// Two rings of 8, one above and one below, turning in opposite directions
						// by the sign of j.
						for (int j = -1; j <= 1; j += 2)
						{
							for (int i = 0; i < 8; ++i)
							{
								Microsoft.Xna.Framework.Matrix transMat =
									turnMat *
									Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 3.0f * j, 5.0f) *
									Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / 8 + ((frame << 6) * j)));
								tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
							}
						}

						break;
					}

				case FgType.ringE16:
					{
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8));

						for (int i = 0; i < 16; ++i)
						{
							float layDir = (((i & 1) << 1) - 1);
							Microsoft.Xna.Framework.Matrix transMat =
								turnMat *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, layDir * 3.0f * Utility.FMath.Sin(frame << 7), 5.0f) *
								Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / 16 + (frame << 6)));
							tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
						}

						break;
					}

				case FgType.cross:
					{
						Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(frame << 8)) *
							Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, 0.0f, layL + 1.0f);

						for (int j = -1; j <= 1; j += 2)
						{
							for (int i = 0; i < 8; ++i)
							{
								// Two rings of 8 tilted opposite ways by the sign of j, and offset
								// half a tile from each other.
								Microsoft.Xna.Framework.Matrix transMat = turnMat *
									Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian((i << 16) / 8 + (j * (1 << 16) / 16) / 2 + (frame << 6))) *
									Microsoft.Xna.Framework.Matrix.CreateRotationZ(Utility.FMath.AngleToRadian((1 << 13) * j)) *
									Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(frame << 4));
								tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
							}
						}

						break;
					}

				case FgType.cubes:
					{
						Microsoft.Xna.Framework.Vector3[] posTbl = new Microsoft.Xna.Framework.Vector3[]
					{
						new Microsoft.Xna.Framework.Vector3( 1, 1,-1), new Microsoft.Xna.Framework.Vector3(-1, 1,-1),
						new Microsoft.Xna.Framework.Vector3(-1,-1,-1), new Microsoft.Xna.Framework.Vector3(-1,-1, 1),
						new Microsoft.Xna.Framework.Vector3(-1, 1, 1), new Microsoft.Xna.Framework.Vector3( 1, 1, 1),
						new Microsoft.Xna.Framework.Vector3( 1,-1, 1), new Microsoft.Xna.Framework.Vector3( 1,-1,-1)
					};

						for (int cycle = 0; cycle < 2; ++cycle)
						{
							// Two sets of 8 tiles, 128 frames apart. Each tile moves from corner s
							// to the next corner in the table over 256 frames and then on around
							// all eight corners.
							int f = frame + cycle * 128;
							float per = (f & 0xff) / 256.0f;

							// ブロック移動用座標
							for (int i = 0; i < 8; ++i)
							{
								int s = ((f >> 8) + i) & 7;
								int e = (s + 1) & 7;
								Microsoft.Xna.Framework.Vector3 v = Microsoft.Xna.Framework.Vector3.Lerp(posTbl[s], posTbl[e], per);
								Microsoft.Xna.Framework.Matrix transMat = Microsoft.Xna.Framework.Matrix.CreateScale(0.5f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(frame << 6)) * Microsoft.Xna.Framework.Matrix.CreateTranslation(v * 5.0f) * Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.PI / 4);
								tile[i & 1].Add(MySystem.ShapeType.Normal, transMat, color);
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// Installed as the scene's drawSceneObject callback in Draw. It skips the avatar when a
		/// sphere of 1.2 × half a cell around the player lies wholly outside the view frustum.
		/// </summary>
		public void drawSceneObject()
		{
			Microsoft.Xna.Framework.BoundingSphere ball = new Microsoft.Xna.Framework.BoundingSphere(
				player.position, boxUnit * 0.5f * 1.2f);
			if (MySystem.SceneGraph.Instance.ViewFrustum.Contains(ball) == Microsoft.Xna.Framework.ContainmentType.Disjoint)
				return;

			// プレイヤー描画
			player.avatar.Draw(player.geometry);
		}

		/// <summary>
		/// For each of the four directions on the player's face, picks the hint icon for what a
		/// move that way would do, using the same neighbour tests as ActionPlayer, and draws it
		/// beside the player in its unrotated local frame.
		/// </summary>
		void DrawArrows()
		{
			Microsoft.Xna.Framework.Vector4 color = (Microsoft.Xna.Framework.Color.White * 0.5f).ToVector4();
			Microsoft.Xna.Framework.Matrix transMat = Microsoft.Xna.Framework.Matrix.CreateTranslation(0.0f, boxUnit * 0.5f, boxUnit * 0.7f);
			Microsoft.Xna.Framework.Matrix TmpArrowScaleMat = Microsoft.Xna.Framework.Matrix.CreateScale(boxUnit * 0.5f * 0.5f);
			Microsoft.Xna.Framework.Matrix TmpJumpScaleMat = Microsoft.Xna.Framework.Matrix.CreateScale(boxUnit * 0.5f * 0.45f);
			Microsoft.Xna.Framework.Matrix HandScaleMat = Microsoft.Xna.Framework.Matrix.CreateScale(boxUnit * 0.5f * 0.5f);
			Microsoft.Xna.Framework.Matrix localMat = localMatrix[(int)player.upDir];

			for (int n = 0; n < 4; ++n)
			{
				float angle = n * Utility.FMath.PI / 2;
				Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateRotationY(angle);
				Microsoft.Xna.Framework.Vector3 dir = Microsoft.Xna.Framework.Vector3.TransformNormal(new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, 1.0f), turnMat);
				Microsoft.Xna.Framework.Vector3 globalDir = Microsoft.Xna.Framework.Vector3.TransformNormal(dir, localMat);
				// Rounds the turned unit vector to a grid step.
				IVector3 globalIDir = new IVector3(globalDir);
				ArrowType at = ArrowType.Arrow;

				// 足元の亀の上にいるなら
				if (player.avatar.isOnTama)
				{
					// 前の目的地にブロックがないならば
					if (isMapEmpty(player.targetBox + getDir3DIVector(player.upDir) + globalIDir))
					{
						// 歩こうとしているか、shiftが押されているならば
						if (player.moveType == Player.MoveType.WalkOnTama ||
							isShiftActionArrows)
						{
							// Carrying needs the same four cells that ActionPlayer tests.
							if (isMapEmpty(player.targetBox + globalIDir) &&
								!isMapEmpty(player.targetBox - getDir3DIVector(player.upDir)) &&
								!isMapEmpty(player.targetBox - getDir3DIVector(player.upDir) + globalIDir))
							{
								at = ArrowType.ArrowOnTama;
							}
							else
							{
								at = ArrowType.None;
							}
						}
						else if (isMapEmpty(player.targetBox + globalIDir))
						{
							at = ArrowType.BendArrow;
						}
						else
						{
							at = ArrowType.Jump;
						}
					}
					else
					{
						at = ArrowType.None;
					}
				}
				else
				{
					// When not on a Tama: hands when a Tama ahead can be pushed (grey without A
					// held), an up arrow for a wall to climb, a bend arrow for an edge, and a jump
					// for a Tama ahead at floor level.
					if (getMapTama(player.targetBox + getDir3DIVector(player.upDir) + globalIDir) != null)
					{
						if (isMapEmpty(player.targetBox + getDir3DIVector(player.upDir) + globalIDir * 2))
						{
							at = isShiftActionArrows ? ArrowType.Hands : ArrowType.HandsGray;
						}
					}
					else
					{
						// 進行方向に亀はいない
						if (isShiftActionArrows)
						{
							at = ArrowType.None;
						}
						else if (getMapBox(player.targetBox + getDir3DIVector(player.upDir) + globalIDir) != null)
						{
							at = ArrowType.UpArrow;
							// Hides the climb arrow along the axis of a climb already in progress.
							if (player.moveType == Player.MoveType.Roll &&
								(player.frontDir == getDir3D(globalIDir) || player.frontDir == getDir3D(-globalIDir)))
							{
								at = ArrowType.None;
							}
						}
						else if (isMapEmpty(player.targetBox + globalIDir))
						{
							at = ArrowType.BendArrow;
						}
						else if (getMapTama(player.targetBox + globalIDir) != null)
						{
							at = ArrowType.Jump;
						}
					}
				}

				if (at != ArrowType.None)
				{
					turnMat = transMat * turnMat * player.geometryWithoutScaleLocalWay;
					Microsoft.Xna.Framework.Vector3 arrowCenter = Microsoft.Xna.Framework.Vector3.Transform(
							Microsoft.Xna.Framework.Vector3.Zero, turnMat);
					Microsoft.Xna.Framework.Vector3 boxCenter = ConvertBoxVector(player.targetBox) +
						globalDir * (boxUnit * 0.5f);

					// d is how far the icon centre lies beyond the plane of the cell's face on
					// that side, plus 0.01. Moving back by d lays the hands and climb arrows on
					// that plane.
					float d = Microsoft.Xna.Framework.Vector3.Dot(globalDir, arrowCenter - boxCenter) + 0.01f;
					if (at == ArrowType.Hands || at == ArrowType.HandsGray)
					{
						turnMat = Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.PI / 2) * HandScaleMat * turnMat *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(
								-globalDir * d);
						Arrow.Draw(turnMat, color, at);
					}
					else if (at == ArrowType.UpArrow)
					{
						turnMat = Microsoft.Xna.Framework.Matrix.CreateRotationX(-Utility.FMath.PI / 2) * TmpArrowScaleMat * turnMat *
								Microsoft.Xna.Framework.Matrix.CreateTranslation(
								-globalDir * d);
						Arrow.Draw(turnMat, color, at);
					}
					else if (at == ArrowType.Jump)
					{
						Arrow.Draw(TmpJumpScaleMat * turnMat, color, at);
					}
					else if (at == ArrowType.ArrowOnTama)
					{
						Arrow.Draw(TmpArrowScaleMat * turnMat, color, at);
						// A second arrow one cell down along -up marks the Tama's path.
						Arrow.Draw(TmpArrowScaleMat * turnMat * Microsoft.Xna.Framework.Matrix.CreateTranslation(
							-getDir3DIVector(player.upDir).ToVector3() * boxUnit), color, at);
					}
					else
					{
						Arrow.Draw(TmpArrowScaleMat * turnMat, color, at);
					}
				}
			}
		}

		/// <summary>
		/// Blends two rigid transforms, positions linearly and rotations by quaternion slerp.
		/// Translation is cleared before each quaternion is taken, then the blended position is
		/// written back.
		/// </summary>
		Microsoft.Xna.Framework.Matrix LerpMatrix(Microsoft.Xna.Framework.Matrix a, Microsoft.Xna.Framework.Matrix b, float t)
		{
			Microsoft.Xna.Framework.Vector3 vaPos = Microsoft.Xna.Framework.Vector3.Transform(Microsoft.Xna.Framework.Vector3.Zero, a);
			Microsoft.Xna.Framework.Vector3 vbPos = Microsoft.Xna.Framework.Vector3.Transform(Microsoft.Xna.Framework.Vector3.Zero, b);
			Microsoft.Xna.Framework.Vector3 vPos = Microsoft.Xna.Framework.Vector3.Lerp(vaPos, vbPos, t);

			a.M41 = a.M42 = a.M43 = 0.0f;
			b.M41 = b.M42 = b.M43 = 0.0f;
			Microsoft.Xna.Framework.Quaternion quatla = Microsoft.Xna.Framework.Quaternion.CreateFromRotationMatrix(a);
			Microsoft.Xna.Framework.Quaternion quatlb = Microsoft.Xna.Framework.Quaternion.CreateFromRotationMatrix(b);
			Microsoft.Xna.Framework.Quaternion quat = Microsoft.Xna.Framework.Quaternion.Slerp(quatla, quatlb, t);
			Microsoft.Xna.Framework.Matrix ret = Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(quat);

			ret.M41 = vPos.X;
			ret.M42 = vPos.Y;
			ret.M43 = vPos.Z;

			return ret;
		}
		#endregion

		#region draw
		/// <summary>
		/// Brightens goal Tamas, prepares the scene graph and the draw lists, and renders the
		/// shadow map. It then refreshes the Tama reflection cubes and draws the scene, arrows,
		/// goal markers and sparks to the back buffer.
		/// </summary>
		protected override void Draw()
		{
			// ゴール明滅表現
			foreach (Tama tama in tamas)
			{
				// ゴールでは色を明るく
				if (isMapGoal(tama.targetBox + getDir3DIVector(tama.upDir)))
					tama.shapeBall.diffuse = tama.diffuse * (1.0f + goalBrightness);
			}

			// The scene is set up before SetupSceneGraph and ConstructScene add this stage's
			// lights and shapes.
			scene.setupSceneGraph();
			scene.drawSceneObject = drawSceneObject;
			SetupSceneGraph();
			ConstructScene();

			scene.DrawShadowMap();

			{
				// キューブテクスチャの取得・設定
				int CubeMapNo = (frame & int.MaxValue) % scene.cubeRenderTarget.Length;
				MySystem.SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTargetSmall[CubeMapNo]);

				// The small cube target is the environment while the Tama cube textures are
				// rendered by calling scene.Draw(false). The full-size one is used for the main
				// pass.
				TamaBase.UpdateCubeTexture(this.tamas.ToArray(), 1, () => scene.Draw(false));

				MySystem.SceneGraph.Instance.SetEnvTexture(scene.cubeRenderTarget[CubeMapNo]);

				Microsoft.Xna.Framework.Matrix View = camera.getViewMatrix();
				Microsoft.Xna.Framework.Matrix Proj = camera.getProjectionMatrix();

				MySystem.SceneGraph.Instance.SetCamera(View, Proj);
				ShapeBall.except_id = -1;
				MyGame.Instance.SetRenderTargetBackBuffer();

				scene.Draw(true);

				// Arrows are hidden at the step limit and after clearing.
				if (player.step < 99 && !isClear())
				{
					DrawArrows();
				}

				///////////////////////////////////////////////////////////////
				// ゴール描画
				foreach (Goal goal in goals)
				{
					Microsoft.Xna.Framework.Vector4 color;
					// The first five stages of level 0 use a blue goal colour, and the rest use a
					// warm one.
					if (dispStageLevel == 0 && dispStageIndex < 5)
					{
						// チュートリアルのゴールは青系にする
						color = new Microsoft.Xna.Framework.Vector4(0.7f, 0.9f, 1.0f, 1.0f);
					}
					else
					{
						color = new Microsoft.Xna.Framework.Vector4(1.0f, 0.9f, 0.7f, 1.0f);
					}

					// Draws two camera-facing markers per goal, of different sizes and spinning at
					// different speeds, both brightened by goalBrightness.
					Microsoft.Xna.Framework.Matrix billboardMat =
						Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.PI / 2) *
						MySystem.SceneGraph.Instance.ViewInverseRotation *
						Microsoft.Xna.Framework.Matrix.CreateTranslation(ConvertBoxVector(goal.position));

					Microsoft.Xna.Framework.Matrix scalingMat = Microsoft.Xna.Framework.Matrix.CreateScale(boxUnit * 0.5f);
					Microsoft.Xna.Framework.Matrix turnMat = Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(frame << 6));

					Arrow.Draw(scalingMat * turnMat * billboardMat, color * (0.25f + goalBrightness * 0.5f), ArrowType.Marker);

					scalingMat = Microsoft.Xna.Framework.Matrix.CreateScale(boxUnit * 0.25f);
					turnMat = Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(frame << 7));

					Arrow.Draw(scalingMat * turnMat * billboardMat, color * (0.5f + goalBrightness * 0.5f), ArrowType.Marker);
				}

				sparkManager.Draw();
			}
		}

		/// <summary>
		/// Draws the navi avatar with its own light and camera. Multiplying the projection by a
		/// translation shifts the image sideways in clip space, and naviAvatarX slides it further.
		/// </summary>
		void drawNavi()
		{
			MySystem.SceneGraph.Instance.SetDirLight(new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, -1.0f), new Microsoft.Xna.Framework.Color(160, 160, 160));

			float viewZoom = MyGame.Instance.naviAvatar.avatarDescription.Height * 0.75f;
			Microsoft.Xna.Framework.Matrix View = Microsoft.Xna.Framework.Matrix.CreateLookAt(
					new Microsoft.Xna.Framework.Vector3(0.75f, viewZoom, -2), new Microsoft.Xna.Framework.Vector3(0.0f, viewZoom, 0.0f), Microsoft.Xna.Framework.Vector3.Up);

			float aspectRatio = MyGame.Instance.aspectRatio;
			float fov = 30 * Utility.FMath.PI / 180;

			Microsoft.Xna.Framework.Matrix Proj = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(
				fov, aspectRatio, 1, 10);
			Proj *= Microsoft.Xna.Framework.Matrix.CreateTranslation(-0.7f, 0.0f, 0.0f);
			MySystem.SceneGraph.Instance.SetCamera(View, Proj);

			Microsoft.Xna.Framework.Matrix mat = 
				Microsoft.Xna.Framework.Matrix.CreateRotationY(MyGame.Instance.naviAvatarRY * Utility.FMath.PI / 180) * 
				Microsoft.Xna.Framework.Matrix.CreateTranslation(MyGame.Instance.naviAvatarX * 0.7f, 0.0f, 0.0f);
			MyGame.Instance.naviAvatar.Draw(mat);
		}

		/// <summary>
		/// Draws the 2D layer: the stage title and caption, the step count, and the A-button state
		/// and action label. Then it adds the clear and start banners, the navi balloon, the menu,
		/// settings or help, the navi avatar, the saving notice and the shadow-map view.
		/// </summary>
		protected override void PostDraw()
		{
			Microsoft.Xna.Framework.Graphics.SpriteBatch sb_ = sb;

			Microsoft.Xna.Framework.Color col = new Microsoft.Xna.Framework.Color(240, 240, 240);

			// Draw menu state
			Microsoft.Xna.Framework.Graphics.SpriteFont font = Selmetro.MyGame.Instance.fonts["Anzu"];

			sb_.Begin();

			string sLevel = MessageTable.levelNames[this.dispStageLevel];
			string sMiddle = " ";
			string sStatus = MessageTable.stageStr;
			// Stages are shown numbered from 1.
			string sLast = Menu.NumberToZenkaku((this.dispStageIndex + 1).ToString());
			string str = sLevel + sMiddle + sStatus + sLast;

			MySystem.Text.DrawStringEdge(sb_, font, str, new Microsoft.Xna.Framework.Vector2(100, 70), col, 2.0f);

			string caption = (MyGame.Instance.isJapanese ? this.dispStageCaptionJpn : this.dispStageCaptionEng);
			// Removes line breaks and collapses whitespace runs to one space, so the caption stays
			// on one line.
			caption = caption.Replace("\n", "");
			caption = System.Text.RegularExpressions.Regex.Replace(caption, @"\s+", " ");
			caption = "「" + caption + "」";
			Microsoft.Xna.Framework.Vector2 t = font.MeasureString(caption);

			// The caption is drawn at scale 2, so the measured width is doubled to make it end at
			// x = 1800.
			MySystem.Text.DrawStringEdge(sb_, font, caption, new Microsoft.Xna.Framework.Vector2(1800 - t.X * 2, 70), col, 2.0f);

			// Step colour: red from 90, yellow from 50, and orange once the count is over the
			// stage record.
			Microsoft.Xna.Framework.Color stepCol = this.player.step >= 90 ? new Microsoft.Xna.Framework.Color(208, 48, 48) : (this.player.step >= 50 ? new Microsoft.Xna.Framework.Color(240, 208, 32) : col);
			if (this.player.step > MyGame.Instance.gameInfo.stepRecord[dispStageLevel][dispStageIndex])
				stepCol = new Utility.Hsv(0.1f, 1.0f, 0.75f).ToColor();

			MySystem.Text.DrawStringEdge(sb_, font, MessageTable.stepStr, new Microsoft.Xna.Framework.Vector2(1450, 920), stepCol, 2.0f);

			MySystem.Text.DrawStringCenterEdge(sb_, font, Menu.NumberToZenkaku(this.player.step.ToString()), new Microsoft.Xna.Framework.Vector2(1755, 962), stepCol, 2.0f + this.player.stepScale * 1);

			// 0 for normal, 1 for pushing while A is held, and 2 for carrying on a Tama. It
			// indexes both the label and its colour.
			int actionIndex = 0;
			if (isShiftActionArrows)
			{
				actionIndex = this.player.avatar.isOnTama ? 2 : 1;
			}

			Microsoft.Xna.Framework.Graphics.SpriteFont controller = MyGame.Instance.fonts["Controller"];

			Microsoft.Xna.Framework.Color wh = new Microsoft.Xna.Framework.Color(255, 255, 255);
			float pressX = isShiftActionArrows ? 2 : 0;
			float pressY = isShiftActionArrows ? 5 : 0;
			Microsoft.Xna.Framework.Color pressCol = isShiftActionArrows ? new Microsoft.Xna.Framework.Color(192, 192, 192) : col;

			// The glyph is drawn twice. With A held, the top copy shifts down and right, turns
			// grey and shrinks slightly.
			MySystem.Text.DrawStringEdge(sb_, controller, "'", new Microsoft.Xna.Framework.Vector2(100, 865), wh, 1.0f);
			MySystem.Text.DrawStringEdge(sb_, controller, "'", new Microsoft.Xna.Framework.Vector2(100 + pressX, 865 + pressY), pressCol, isShiftActionArrows ? 0.95f : 1.0f);

			Microsoft.Xna.Framework.Color[] emo = new Microsoft.Xna.Framework.Color[3];
			{
				emo[0] = col;
				emo[1] = new Utility.Hsv(0.1f, 0.5f, 1.0f).ToColor();
				emo[2] = new Utility.Hsv(0.6f, 0.5f, 1.0f).ToColor();
			}

			MySystem.Text.DrawStringEdge(sb_, font, MessageTable.actionMode[actionIndex], new Microsoft.Xna.Framework.Vector2(200, 920), emo[actionIndex], 2.0f);

			sb_.End();

			///////////////////////////////////////////////////////////////////
			// クリア演出
			if (this.isClear())
			{
				// Six letter textures at fixed x offsets, drawn in five passes with alpha 0.2 to
				// 1. Alpha fades in over 30 frames of clearFrame, and each letter wobbles by
				// clearR.
				Microsoft.Xna.Framework.Vector2 posBase = new Microsoft.Xna.Framework.Vector2(
					(MyGame.Instance.backBufferWidth - 712) / 2,
					(MyGame.Instance.backBufferHeight - 137) / 2 + 100);
				int[] posBase2 = { 0, 133, 252, 365, 524, 659 };
				float[] alpha = { 0.2f, 0.4f, 0.6f, 0.8f, 1.0f };
				float alpha2 = Utility.FMath.LinearGraph(new float[,] { { 0, 0 }, { 30, 1 } }, clearFrame);

				sb_.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
				for (int i = 0; i < 5; ++i)
				{
					Microsoft.Xna.Framework.Color c = new Microsoft.Xna.Framework.Color(1.0f, 1.0f, 1.0f, alpha[i] * alpha2);
					for (int j = 5; j >= 0; --j)
					{
						float boundX = Utility.FMath.Sin((clearFrame << 8) + j * 512 * 40 + (int)(i * clearR)) * clearR * 1.5f;
						float boundY = Utility.FMath.Sin((clearFrame << 10) + j * 512 * 24 + i * 512 * 8) * clearR * 1.0f;
						sb_.Draw(MyGame.Instance.textureClears[j], posBase + new Microsoft.Xna.Framework.Vector2(boundX + posBase2[j], boundY), c);
					}
				}
				sb_.End();
			}
			///////////////////////////////////////////////////////////////////
			// ステージ開始演出
			if (this.script == null && this.mode != Mode.Giveup && startFrame < 90)
			{
				// Shown only within the first 90 frames, while no script runs and not on give-up.
				Microsoft.Xna.Framework.Vector2 posBase = new Microsoft.Xna.Framework.Vector2(
					(MyGame.Instance.backBufferWidth - 728) / 2,
					(MyGame.Instance.backBufferHeight - 137) / 2);

				int[] posBase2 = { 0, 126, 236, 395, 521, 660 };
				sb_.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied);
				{
					col = new Microsoft.Xna.Framework.Color(1.0f, 1.0f, 1.0f, 1.0f);
					for (int i = 5; i >= 0; --i)
					{
						int rot = 0x9000 + i * 0x6000 / 5;

						// The distance grows with the square of the frames from 15 + 2i, so letter
						// i is in place at that frame and away from it before and after. The
						// letters fan out along angles 0x9000 + i × 0x6000 / 5.
						float stepFrame = startFrame - 15 - i * 2;
						float layDist = stepFrame * stepFrame * 0.7f;
						float moveX = Utility.FMath.Cos(rot) * layDist;
						float moveY = Utility.FMath.Sin(rot) * layDist * 0.75f;
						sb_.Draw(MyGame.Instance.textureStarts[i], posBase + new Microsoft.Xna.Framework.Vector2(moveX + posBase2[i], moveY), col);
					}
				}
				sb_.End();
			}

			///////////////////////////////////////////////////////////////////
			if (MyGame.Instance.naviBalloon != null)
			{
				sb_.Begin();
				MyGame.Instance.naviBalloon.Draw(sb_);
				sb_.End();
			}

			switch (this.mode)
			{
				case Mode.Menu:
					sb_.Begin();
					DrawMenu();
					sb_.End();
					break;

				case Mode.Setting:
				case Mode.SettingSaving:
					sb_.Begin();
					DrawMenu();
					DrawSetting();
					sb_.End();
					break;

				case Mode.Help:
					sb_.Begin();
					Menu.DrawHelp(sb_);
					sb_.End();
					break;
			}

			///////////////////////////////////////////////////////////////////
			if (MyGame.Instance.naviAvatarX < 0.99f)
			{
				// The navi avatar is drawn while naviAvatarX is below 0.99.
				drawNavi();
			}

			if (MyGame.Instance.storageManager.StorageBusy)
			{
				sb_.Begin();
				Menu.DrawNowSaving(sb_);
				sb_.End();
			}

			if (this.isDrawTest2D)
			{
				sb_.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.Opaque, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, Microsoft.Xna.Framework.Graphics.DepthStencilState.None, Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone);
				sb_.Draw(scene.renderTargetShadowMap, new Microsoft.Xna.Framework.Rectangle(MyGame.Instance.backBufferWidth - 512, 0, 512, 512), new Microsoft.Xna.Framework.Color(255, 0, 0));
				sb_.End();
			}
		}

		/// <summary>
		/// (menuCursorCount &amp; 31) / 32 gives a phase that repeats every 32 frames.
		/// </summary>
		void DrawMenu()
		{
			Menu.DrawMenu(sb, MessageTable.menuItems, 590, 450, menuCursor, (menuCursorCount & 31) / 32.0f, 800);
		}

		void DrawSetting()
		{
			const int X = 740;
			const int Y = 550;

			Menu.DrawMenu(sb, MessageTable.settingItemsAtGame, X, Y, settingCursor, (settingCursorCount & 31) / 32.0f, 950);

			// The volume numbers are drawn 700 pixels right of the list, on rows 0 and 1.
			Menu.DrawMenuText(sb, Menu.NumberToZenkaku((MyGame.Instance.gameInfo.bgmVolume).ToString()), X + 700, Y, 0, Microsoft.Xna.Framework.Color.Black);
			Menu.DrawMenuText(sb, Menu.NumberToZenkaku((MyGame.Instance.gameInfo.seVolume).ToString()), X + 700, Y, 1, Microsoft.Xna.Framework.Color.Black);
		}

		#endregion
	}
}
