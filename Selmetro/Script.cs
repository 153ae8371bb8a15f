/*
 * Runs a short script of space-separated command lines, one Update call per frame, by driving the
 * navigator avatar, balloon and target heading and position that live on MyGame.Instance. A script
 * first idles through its wake frames, then executes lines back to back until one shows a message.
 * Message and Prompt modes then advance the balloon and wait for the next-input flag before lines
 * resume. Update returns false when the lines run out or exit is requested, and true while the
 * script is still active.
 */
using System;

namespace Selmetro
{
	class Script
	{
		string[] script;
		int currentIndex;
		enum Mode
		{
			Wake,
			Run,
			Message,
			Prompt,
			Wait
		}
		Mode mode;
		int waitFrame;
		int wakeFrame;

		/// <summary>
		/// Two ready-made scripts that differ only in the message key they show.
		/// </summary>
		public static string[] scriptGiveup = new string[]{
			"navi reset",
			"navi in",
			"navi motion Stand0",
			"navi expression Sad",
			"message giveup",
		};
		public static string[] scriptGiveup2 = new string[]{
			"navi reset",
			"navi in",
			"navi motion Stand0",
			"navi expression Sad",
			"message giveup2",
		};

		/// <summary>
		/// The script array is kept by reference, and execution starts at its first line in Wake
		/// mode.
		/// </summary>
		public Script(string[] script, int wakeFrame)
		{
			this.script = script;
			currentIndex = 0;
			mode = Mode.Wake;
			waitFrame = 0;
			this.wakeFrame = wakeFrame;
		}

		/// <summary>
		/// 切れた場合は、falseを返す
		/// </summary>
		public bool Update(bool isNext, bool isExit)
		{
			if (isExit)
			{
				MyGame.Instance.naviAvatarTargetX = 1f;
				MyGame.Instance.naviBalloon = null;
				MySystem.Sound.Instance.PlaySeDecide();
				return false;
			}
			// The loop lets one call fall through several modes, for example a prompt dismissed on
			// this frame goes straight back to running lines; every waiting branch leaves with
			// break.
			while (true)
			{
				if (mode == Mode.Wake)
				{
					// With wakeFrame 3 the first two calls only count down and return true, and
					// the third switches to Run and executes lines in that same call.
					if (--wakeFrame == 0)
					{
						mode = Mode.Run;
					}
					else
					{
						break;
					}
				}
				if (mode == Mode.Run)
				{
					if (script.Length == currentIndex)
					{
						return false;
					}
					// Lines are executed one after another in a single call until a command
					// switches the mode away from Run.
					AnalyzeScript(script[currentIndex++]);
					if (mode == Mode.Run)
					{
						continue;
					}
					else
					{
						break;
					}
				}
				// Counts waitFrame down and returns to Run once it reaches zero or below.
				if (mode == Mode.Wait)
				{
					if (--waitFrame <= 0)
					{
						mode = Mode.Run;
					}
					else
					{
						break;
					}
				}
				if (mode == Mode.Message)
				{
					// The avatar's mouth changes on every third balloon frame while text is being
					// revealed.
					if (MyGame.Instance.naviBalloon.frame % 3 == 0)
					{
						MyGame.Instance.naviAvatar.ChangeMouth();
					}
					MyGame.Instance.naviBalloon.Update();
					if (MyGame.Instance.naviBalloon.isDispAll)
					{
						mode = Mode.Prompt;
						MyGame.Instance.naviAvatar.ChangeDefaultMouth();
						break;
					}
					// Pressing next while text is still appearing shows all of it at once and
					// moves to Prompt without closing the balloon.
					if (isNext)
					{
						MySystem.Sound.Instance.PlaySeScriptSkip();
						MyGame.Instance.naviBalloon.DispAll();
						mode = Mode.Prompt;
						MyGame.Instance.naviAvatar.ChangeDefaultMouth();
						break;
					}
					else
					{
						break;
					}
				}
				if (mode == Mode.Prompt)
				{
					MyGame.Instance.naviBalloon.Update();
					// Next on the prompt closes the balloon and resumes executing lines in this
					// same call.
					if (isNext)
					{
						MySystem.Sound.Instance.PlaySeScriptSkip();
						MyGame.Instance.naviBalloon = null;
						mode = Mode.Run;
					}
					else
					{
						break;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// For non-Japanese play, a key that starts with a lowercase letter is swapped for its
		/// capitalized form when the table has one, so "giveup" becomes "Giveup" if that key
		/// exists, and otherwise stays as written.
		/// </summary>
		private void setBalloonMessage(string message)
		{
			if (!MyGame.Instance.isJapanese && message[0] >= 'a' && message[0] <= 'z')
			{
				string upperKey = message.Substring(0, 1).ToUpper() + message.Substring(1);
				if (MessageTable.M.ContainsKey(upperKey))
				{
					message = upperKey;
				}
			}
			MyGame.Instance.naviBalloon = new Balloon(MessageTable.M[message]);
		}

		/// <summary>
		/// A fixed en-US culture makes numbers such as "1.5" parse with a dot whatever the
		/// machine's culture is.
		/// </summary>
		static System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");

		/// <summary>
		/// The command word is matched case-insensitively, and command words that match no case do
		/// nothing.
		/// </summary>
		private void AnalyzeScript(string line)
		{
			string[] tokens = line.Split(' ');
			switch (tokens[0].ToLower())
			{
				case "start":
					{
						scriptReset();
						MyGame.Instance.naviAvatarTargetX = 0f;
						return;
					}
				case "message":
					{
						setBalloonMessage(tokens[1]);
						mode = Mode.Message;
						return;
					}
				case "mes":
				case "mesl":
					{
						// Token layout: key, motion with an optional "*count", expression,
						// optional eye target. For example "mes hi Wave*2 Happy" plays Wave with
						// loopCount 2.
						string mot = tokens[2];
						var motionTokens = mot.Split('*');
						int loopCount = 1;
						if (motionTokens.Length > 1)
						{
							mot = motionTokens[0];
							loopCount = int.Parse(motionTokens[1], ci);
						}
						// "mes" passes true and "mesl" passes false, which is the same flag split
						// used by navi motion and navi loopmotion.
						MyGame.Instance.naviAvatar.ChangeAnimation(mot, tokens[0].ToLower() == "mes");
						MyGame.Instance.naviAvatar.loopCount = loopCount;
						MyGame.Instance.naviAvatar.ChangeExpression((ExpressionSet)Enum.Parse(typeof(ExpressionSet), tokens[3], true));
						if (tokens.Length > 4)
						{
							MyGame.Instance.naviAvatar.ChangeEyeLook(tokens[4]);
						}
						setBalloonMessage(tokens[1]);
						mode = Mode.Message;
						return;
					}
				case "navi":
					{
						switch (tokens[1].ToLower())
						{
							default:
								return;
							case "reset":
								scriptReset();
								return;
							case "in":
								MyGame.Instance.naviAvatarTargetX = 0f;
								return;
							case "out":
								MyGame.Instance.naviAvatarTargetX = 1f;
								return;
							case "motion":
								MyGame.Instance.naviAvatar.ChangeAnimation(tokens[2], true);
								return;
							case "loopmotion":
								MyGame.Instance.naviAvatar.ChangeAnimation(tokens[2], false);
								return;
							case "heading":
								MyGame.Instance.naviAvatarTargetRY = float.Parse(tokens[2], ci);
								return;
							case "headingnow":
								// Sets both the current and target heading, so the avatar jumps to
								// the angle instead of turning toward it.
								MyGame.Instance.naviAvatarRY = MyGame.Instance.naviAvatarTargetRY = float.Parse(tokens[2], ci);
								return;
							case "expression":
								MyGame.Instance.naviAvatar.ChangeExpression((ExpressionSet)Enum.Parse(typeof(ExpressionSet), tokens[2], true));
								return;
							case "eye":
								MyGame.Instance.naviAvatar.ChangeEyeLook(tokens[2]);
								return;
						}
					}
			}
		}

		/// <summary>
		/// Puts the avatar back at heading 0 with the Stand0 animation and a Neutral expression.
		/// </summary>
		private void scriptReset()
		{
			MyGame.Instance.naviAvatarRY = MyGame.Instance.naviAvatarTargetRY = 0f;
			MyGame.Instance.naviAvatar.ChangeAnimation("Stand0", false);
			MyGame.Instance.naviAvatar.ChangeExpression(ExpressionSet.Neutral);
		}
	}
}
