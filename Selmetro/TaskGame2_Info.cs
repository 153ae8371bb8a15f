/*
 * Holds the data behind a TaskGame2 stage: the Player with its current and pending (new*) cell and
 * directions, the IVector3 grid coordinate, goals, Tamas, boxes, the orbit Camera, undo snapshots,
 * and the Dir3D and Mode enums. UpdatePlayer and UpdateTama copy the pending fields into the
 * current ones when a move ends, so the two must be equal whenever no move is running. Dir3D's
 * order is the index into the direction tables in TaskGame2.
 */
namespace Selmetro
{
	partial class TaskGame2
	{
		#region あたり判定
		/// <summary>
		/// Grid position, facing, in-cell offset, move animation and avatar of the player.
		/// targetBox is the cell under the player's feet and upDir is the normal of the face it
		/// stands on.
		/// </summary>
		class Player
		{
			/// <summary>
			/// The move being animated. None means idle and able to act.
			/// </summary>
			public enum MoveType : int
			{
				None,
				Translate,
				Dive,
				Roll,
				Push,
				Jump,
				/// <summary>
				/// 踏み台に乗っている時に行動した場合
				/// </summary>
				DiveOnTama,
				/// <summary>
				/// 踏み台に乗っている時に行動した場合
				/// </summary>
				WalkOnTama,
				/// <summary>
				/// エディット用のロール
				/// </summary>
				EditRoll,
			}

			/// <summary>
			/// The player stands on the face of this cell that points along upDir.
			/// </summary>
			public IVector3 targetBox;
			public Dir3D upDir;
			public Dir3D frontDir;
			public Dir3D cameraFrontDir;
			public Microsoft.Xna.Framework.Vector3 localTrans;
			/// <summary>
			/// Headings in integer angle units where 16384 is a quarter turn. dispLocalWay eases
			/// toward localWay and is the one that gets drawn.
			/// </summary>
			public int localWay;
			public int dispLocalWay;
			/// <summary>
			/// The offset at the start of a WalkOnTama.
			/// </summary>
			public Microsoft.Xna.Framework.Vector3 lastLocalTrans;

			// 移動アニメ系
			public MoveType moveType;
			/// <summary>
			/// Pending values. Each one stays equal to its current counterpart unless a move sets
			/// it, and the end of a move copies all of them in.
			/// </summary>
			public IVector3 newTargetBox;
			public Dir3D newUpDir;
			public Dir3D newFrontDir;
			public Dir3D newCameraFrontDir;
			/// <summary>
			/// Runs from 0 to 1 during a move, at a rate each moveType sets.
			/// </summary>
			public float movePhase;
			public float jumpDistance;
			/// <summary>
			/// The Tama being pushed. It is cleared once the Tama is launched.
			/// </summary>
			public Tama frontTama;
			/// <summary>
			/// Axis and angle for EditRoll.
			/// </summary>
			public Microsoft.Xna.Framework.Vector3 rollAxis;
			public float rollAngle;

			// 描画系
			public Microsoft.Xna.Framework.Matrix cameraPose;
			public Microsoft.Xna.Framework.Vector3 position;
			/// <summary>
			/// geometryWithoutScaleLocalWay leaves out heading and scale, geometryWithoutScale
			/// leaves out scale, and geometry is the full avatar matrix.
			/// </summary>
			public Microsoft.Xna.Framework.Matrix geometryWithoutScaleLocalWay;
			public Microsoft.Xna.Framework.Matrix geometryWithoutScale;
			public Microsoft.Xna.Framework.Matrix geometry;

			// 設定系
			public float moveSpeed;
			/// <summary>
			/// Fraction of a cell the player may wander from the face centre before a move is
			/// tried.
			/// </summary>
			public float moveRangeScale;

			/// <summary>
			/// Action frames since the Player was created. The A-button state is read only after 10
			/// of them.
			/// </summary>
			public int actionCount;

			/// <summary>
			/// Ranges 0–10, rising while mot_idle_orz is the target animation.
			/// </summary>
			public int orzCount;

			public Avatar avatar;

			public bool jumpStep;

			/// <summary>
			/// Counted moves. Movement stops at 99, and the HUD colours the count from 50 and 90.
			/// </summary>
			public int step;
			/// <summary>
			/// Size of the step-number pop: set to 1 on each step or undo and shrunk each Play
			/// frame.
			/// </summary>
			public float stepScale;

			public bool isLanding;

			public Player(
				IVector3 targetBox,
				Dir3D upDir,
				int localWay,
				Microsoft.Xna.Framework.GamerServices.AvatarDescription desc)
			{
				this.targetBox = targetBox;
				this.upDir = upDir;
				// The initial front comes from localFrontDir, and the camera starts looking the
				// same way.
				this.frontDir = localFrontDir[(int)upDir];
				this.cameraFrontDir = this.frontDir;

				this.newTargetBox = this.targetBox;
				this.newUpDir = this.upDir;
				this.newFrontDir = this.frontDir;
				this.newCameraFrontDir = this.cameraFrontDir;

				this.moveType = MoveType.None;
				// movePhase starts at its finished value.
				this.movePhase = 1.0f;

				this.localTrans = Microsoft.Xna.Framework.Vector3.Zero;
				this.localWay = localWay;
				this.dispLocalWay = localWay;

				this.moveSpeed = 0.02f;
				this.moveRangeScale = 0.35f;

				this.actionCount = 0;
				this.orzCount = 0;
				this.avatar = new Avatar(desc);

				this.step = 0;
				this.stepScale = 0;

				this.avatar.enableFootstepSE = true;

				// Hooks global callbacks. Dispose clears both.
				MySystem.Input.Instance.OnChangePlayerPadIndex = ChangePlayerPadIndex;
				Selmetro.MyGame.Instance.OnChangeSignedInAvatar = ChangeSignedInAvatar;
			}

			/// <summary>
			/// Called when the controlling pad changes. Pad 4 gets a random avatar, and any other
			/// pad gets the cached avatar of the gamer signed in on it. With no such avatar, the
			/// current one stays.
			/// </summary>
			public void ChangePlayerPadIndex()
			{
				if (MySystem.Input.Instance.playerPadIndex == 4)
				{
					Microsoft.Xna.Framework.GamerServices.AvatarDescription desc =
						Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom();

					MyGame.Instance.playerAvatarDescription = desc;
					this.avatar.ChangeAvatarDescription(desc);
				}
				else
				{
					foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
					{
						if ((int)signedInGamer.PlayerIndex == MySystem.Input.Instance.playerPadIndex)
						{
							Microsoft.Xna.Framework.GamerServices.AvatarDescription desc =
								MyGame.Instance.signedInGamerAvatarDescription[(int)signedInGamer.PlayerIndex];

							if (desc != null)
							{
								MyGame.Instance.playerAvatarDescription = desc;

								this.avatar.ChangeAvatarDescription(MyGame.Instance.playerAvatarDescription);
								break;
							}
						}
					}
				}
			}

			/// <summary>
			/// Reacts only to the pad in control. When no cached avatar is found it shows a random
			/// one without storing it as playerAvatarDescription.
			/// </summary>
			public void ChangeSignedInAvatar(int index)
			{
				if (index != MySystem.Input.Instance.playerPadIndex)
					return;

				/*
				 * このプレイヤーに対して何かあった
				 */
				foreach (Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer in Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers)
				{
					if ((int)signedInGamer.PlayerIndex == index)
					{
						Microsoft.Xna.Framework.GamerServices.AvatarDescription desc =
							MyGame.Instance.signedInGamerAvatarDescription[(int)signedInGamer.PlayerIndex];

						if (desc != null)
						{
							MyGame.Instance.playerAvatarDescription = desc;
							this.avatar.ChangeAvatarDescription(MyGame.Instance.playerAvatarDescription);
							return;
						}
					}
				}

				// プレイヤーの変更に対して見つからなかったので、未ログインということなのでランダムで。
				this.avatar.ChangeAvatarDescription(Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom());
			}

			public void Dispose()
			{
				MySystem.Input.Instance.OnChangePlayerPadIndex = null;
				Selmetro.MyGame.Instance.OnChangeSignedInAvatar = null;
				this.avatar.Dispose();
			}

			public string ToDumpString()
			{
				string textBuf = "\"";
				textBuf += this.targetBox.X.ToString() + "," + this.targetBox.Y.ToString() + "," + this.targetBox.Z.ToString();
				// Rounds the heading to the nearest quarter turn: 30000 gives (30000 + 8192) /
				// 16384 = 2, and values just under a full turn give 4.
				textBuf += "," + this.upDir.ToString() + "," + (((this.localWay & 0xffff) + 0x2000) / 0x4000).ToString();

				return textBuf;
			}
		}

		/// <summary>
		/// Integer grid cell or step. +, - and int scaling act on each component separately.
		/// </summary>
		public struct IVector3
		{
			public IVector3(int x, int y, int z)
			{
				X = x;
				Y = y;
				Z = z;
			}

			public IVector3(Microsoft.Xna.Framework.Vector3 v)
			{
				// Rounds each component half up: 0.9999 gives 1, -0.5 gives 0 and -0.51 gives -1.
				X = (int)Utility.FMath.Floor(v.X + 0.5f);
				Y = (int)Utility.FMath.Floor(v.Y + 0.5f);
				Z = (int)Utility.FMath.Floor(v.Z + 0.5f);
			}

			public Microsoft.Xna.Framework.Vector3 ToVector3()
			{
				return new Microsoft.Xna.Framework.Vector3(this.X, this.Y, this.Z);
			}

			public static IVector3 operator +(IVector3 l, IVector3 r)
			{
				return new IVector3(
					l.X + r.X,
					l.Y + r.Y,
					l.Z + r.Z);
			}

			public static IVector3 operator -(IVector3 l, IVector3 r)
			{
				return new IVector3(
					l.X - r.X,
					l.Y - r.Y,
					l.Z - r.Z);
			}

			public static IVector3 operator -(IVector3 v)
			{
				return new IVector3(
					-v.X,
					-v.Y,
					-v.Z);
			}

			public static IVector3 operator *(IVector3 v, int s)
			{
				return new IVector3(
					v.X * s,
					v.Y * s,
					v.Z * s);
			}

			public override string ToString()
			{
				return "X:" + this.X.ToString() + " Y:" + this.Y.ToString() + " Z:" + this.Z.ToString();
			}

			public int X;
			public int Y;
			public int Z;
		}

		class Goal
		{
			public Goal(IVector3 position)
			{
				this.position = position;
			}

			public string ToDumpString()
			{
				string textBuf = "\"";
				textBuf += this.position.X.ToString() + "," + this.position.Y.ToString() + "," + this.position.Z.ToString();
				textBuf += "\",";

				return textBuf;
			}

			public IVector3 position;
		}

		/// <summary>
		/// A pushable object in the grid. targetBox is the cell it rests on, and it occupies the
		/// next cell along upDir.
		/// </summary>
		class Tama : TamaBase
		{
			public enum MoveType : int
			{
				None,
				Translate,
				Dive,
				DiveOnTama,
				Roll,
				Ride,
				Turn,
				MoveByWalk
			}

			public Tama(IVector3 position, Microsoft.Xna.Framework.Vector4 diffuse, bool isTrans)
				: base(position.ToVector3(), diffuse, isTrans)
			{
				this.upDir = Dir3D.YPositive;
				this.frontDir = Dir3D.ZNegative;

				// The given cell is where the Tama sits, and it rests on the cell below because
				// every Tama starts with upDir YPositive and front ZNegative.
				this.targetBox = position - getDir3DIVector(this.upDir);
				this.newTargetBox = this.targetBox;
				this.newUpDir = this.upDir;
				this.newFrontDir = this.frontDir;
				this.moveType = MoveType.None;
				this.movePhase = 1.0f;
			}

			public string ToDumpString()
			{
				string textBuf = "\"";
				IVector3 target = this.targetBox + getDir3DIVector(this.upDir);
				textBuf += target.X.ToString() + "," + target.Y.ToString() + "," + target.Z.ToString();
				textBuf += "\",";

				return textBuf;
			}

			public IVector3 targetBox;
			public Dir3D upDir;
			public Dir3D frontDir;

			// 移動アニメ系
			public MoveType moveType;
			public IVector3 newTargetBox;
			public Dir3D newUpDir;
			public Dir3D newFrontDir;
			public float movePhase;
			public Microsoft.Xna.Framework.Matrix pose;
		}

		/// <summary>
		/// A fixed cell of the stage. The style fields are used only for drawing.
		/// </summary>
		class Box
		{
			public enum Type : int
			{
				Normal,
			}

			public Box(
				IVector3 position,
				Type type)
			{
				this.position = position;
				this.type = type;

				// Colour by the parity of the coordinate sum, alternating like a checkerboard.
				int colorType = position.X + position.Y + position.Z;
				colorType &= 1;

				if (colorType == 0)
				{
					this.color = (new Utility.Hsv(0.0f, 0.0f, 0.9f)).ToColor();

				}
				else
				{
					this.color = (new Utility.Hsv(0.4f, 0.5f, 0.9f)).ToColor();
				}

				// Random quarter turns about X, Z and Y, which the dice, cards and rubik styles
				// apply when drawing.
				this.rotationMatrix =
					Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.Rnd.Next(4) * Utility.FMath.PI / 2) *
					Microsoft.Xna.Framework.Matrix.CreateRotationZ(Utility.Rnd.Next(4) * Utility.FMath.PI / 2) *
					Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.Rnd.Next(4) * Utility.FMath.PI / 2);

				// Random number that picks the dice shape and offsets the colour cycle in drawing.
				this.randomNumber = Utility.Rnd.Next();
			}

			public string ToDumpString()
			{
				string textBuf = "\"";
				textBuf += this.position.X.ToString() + "," + this.position.Y.ToString() + "," + this.position.Z.ToString();
				textBuf += "\",";

				return textBuf;
			}

			public IVector3 position;
			public Type type;
			public Microsoft.Xna.Framework.Color color;
			public Microsoft.Xna.Framework.Matrix rotationMatrix;
			public int randomNumber;
		}

		/// <summary>
		/// Orbit camera around a target.
		/// </summary>
		class Camera
		{
			public Camera(Microsoft.Xna.Framework.Vector3 target, int yaw, int pitch, float fov, float zNear, float zFar, int localYaw)
			{
				this.local = Microsoft.Xna.Framework.Matrix.Identity;

				this.isLerpTarget = true;
				this.target = target;
				this.distance = 3.0f;
				this.deltaDistance = 0.0f;
				this.yaw = yaw;
				this.pitch = pitch;
				this.targetFov = 0;
				this.baseFov = fov;
				this.fov = fov;
				this.deltaFov = 0.0f;
				this.zNear = zNear;
				this.zFar = zFar;
				this.localYaw = this.targetLocalYaw = localYaw;
			}

			/// <summary>
			/// Backs off along local Z by distance + deltaDistance, pitches, yaws, applies local,
			/// then moves to target. getViewMatrix inverts this.
			/// </summary>
			public Microsoft.Xna.Framework.Matrix getCameraMatrix()
			{
				return
					Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(0.0f, 0.0f, this.distance + deltaDistance)) *
					Microsoft.Xna.Framework.Matrix.CreateRotationX(Utility.FMath.AngleToRadian(this.pitch)) *
					Microsoft.Xna.Framework.Matrix.CreateRotationY(Utility.FMath.AngleToRadian(this.yaw)) *
					 this.local *
					Microsoft.Xna.Framework.Matrix.CreateTranslation(this.target);
			}

			public Microsoft.Xna.Framework.Matrix getViewMatrix()
			{
				return Microsoft.Xna.Framework.Matrix.Invert(getCameraMatrix());
			}

			public Microsoft.Xna.Framework.Matrix getProjectionMatrix()
			{
				float aspectRatio = MyGame.Instance.aspectRatio;
				// fov and deltaFov are in degrees and are converted to radians here.
				float fov = (this.fov + this.deltaFov) * Utility.FMath.PI / 180;

				return Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, this.zNear, this.zFar);
			}

			public Microsoft.Xna.Framework.Matrix local;

			// カメラを自機の後ろに持っていくときに、
			// カメラの位置が一瞬で移動しないよう調整するためのフラグ
			public bool isLerpTarget;

			public Microsoft.Xna.Framework.Vector3 target;
			public float distance;
			public float deltaDistance;
			public int yaw;
			public int pitch;
			public int localYaw;
			/// <summary>
			/// 目標のローカルヨー
			/// </summary>
			public int targetLocalYaw;
			/// <summary>
			/// Zoom step in -2..2, limited by Update.
			/// </summary>
			public int targetFov;
			public float baseFov;
			public float fov;
			public float deltaFov;
			public float zNear;
			public float zFar;
		}

		/// <summary>
		/// One Tama in an undo snapshot: its occupied cell, colour and transparency.
		/// </summary>
		class TamaStat
		{
			public TamaStat(IVector3 position, Microsoft.Xna.Framework.Vector4 diffuse, bool isTrans)
			{
				this.position = position;
				this.diffuse = diffuse;
				this.isTrans = isTrans;
			}

			public IVector3 position;
			public Microsoft.Xna.Framework.Vector4 diffuse;
			public bool isTrans;
		}

		/// <summary>
		/// Player and camera state from before a counted step, together with every Tama.
		/// </summary>
		class StepStat
		{
			public StepStat()
			{
			}

			public IVector3 playerTargetBox;
			public Dir3D playerUpDir;
			public Dir3D playerFrontDir;
			public int playerLocalWay;
			public System.Collections.Generic.List<TamaStat> tamaList = new System.Collections.Generic.List<TamaStat>();
			public Dir3D cameraFrontDir;
			public int cameraLocalYaw;
		}

		/// <summary>
		/// The order must match Dir3DIVector, localFrontDir and localMatrix, which are indexed by
		/// this value.
		/// </summary>
		enum Dir3D : int
		{
			XPositive,
			XNegative,
			YPositive,
			YNegative,
			ZPositive,
			ZNegative
		}
		#endregion

		/// <summary>
		/// Update's states: play, pause menus, exits and the storage wait.
		/// </summary>
		enum Mode : int
		{
			Play,
			Menu,
			Setting,
			Help,

			Giveup,
			Retry,

			Clear,
			ClearTrial,
			AllClear,

			SettingSaving
		}
	}
}
