using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Selmetro
{
    /// <summary>
    /// One avatar: its look, its motions, and its face, drawn with the scene's camera and lights.
    /// </summary>
    public class Avatar
    {
        public AvatarDescription avatarDescription;

        /// <summary>
        /// The face that Draw shows; callers may set its parts directly.
        /// </summary>
        public AvatarExpression avatarExpression;

        public List<Motion> motionList;

        /// <summary>
        /// The motion playing, and the one last asked for; a change takes effect at once, so the
        /// two are always equal.
        /// </summary>
        public int animationIndex;
        public int targetAnimationIndex;

        /// <summary>
        /// How many times a one-shot motion plays before the avatar returns to an idle.
        /// </summary>
        public int loopCount;

        public bool isOnTama;
        public bool isJumpOnTama;

        /// <summary>
        /// The player's step count; from 50 steps the idles are tired ones.
        /// </summary>
        public int step;

        public bool enableFootstepSE;

        bool isOnce;
        ExpressionSet expression;
        AvatarRenderer renderer;

        /// <summary>
        /// Update advances one frame of a 30 fps game.
        /// </summary>
        static readonly TimeSpan frameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 30);

        // Face parts of each ExpressionSet, in its order.
        static readonly AvatarEye[] expressionEyes = {
            AvatarEye.Neutral, AvatarEye.Happy, AvatarEye.Laughing, AvatarEye.Angry, AvatarEye.Sad,
            AvatarEye.Confused, AvatarEye.Shocked, AvatarEye.LookRight, AvatarEye.Sleeping };
        static readonly AvatarEyebrow[] expressionEyebrows = {
            AvatarEyebrow.Neutral, AvatarEyebrow.Neutral, AvatarEyebrow.Raised, AvatarEyebrow.Angry, AvatarEyebrow.Sad,
            AvatarEyebrow.Confused, AvatarEyebrow.Raised, AvatarEyebrow.Neutral, AvatarEyebrow.Neutral };
        static readonly AvatarMouth[] expressionMouths = {
            AvatarMouth.Neutral, AvatarMouth.Happy, AvatarMouth.Laughing, AvatarMouth.Angry, AvatarMouth.Sad,
            AvatarMouth.Confused, AvatarMouth.Shocked, AvatarMouth.Neutral, AvatarMouth.Neutral };
        static readonly AvatarMouth[] talkingMouths = { AvatarMouth.PhoneticAi, AvatarMouth.PhoneticO, AvatarMouth.PhoneticEe };

        /// <summary>
        /// Starts looping the first motion, Stand0, with a neutral face.
        /// </summary>
        public Avatar(AvatarDescription avatarDescription)
        {
            motionList = Motion.CreateMotionList();
            ChangeAvatarDescription(avatarDescription);
            Play(0, false);
            ChangeExpression(ExpressionSet.Neutral);
        }

        /// <summary>
        /// The guide's fixed look: white shirt, dark trousers, 1.7 m tall.
        /// </summary>
        public static AvatarDescription CreateNaviAvatar()
        {
            return new AvatarDescription(new byte[] { 128, 240, 240, 240, 50, 60, 100, 40, 200 });
        }

        public void ChangeAvatarDescription(AvatarDescription avatarDescription)
        {
            this.avatarDescription = avatarDescription;
            if (renderer != null) renderer.Dispose();
            renderer = new AvatarRenderer(avatarDescription, MyGame.Instance.GraphicsDevice);
        }

        /// <summary>
        /// -1 when no motion has that name.
        /// </summary>
        public int GetMotionIndex(string name)
        {
            return motionList.FindIndex(m => m.name == name);
        }

        public void ChangeAnimation(string name, bool once)
        {
            ChangeAnimation(GetMotionIndex(name), once);
        }

        /// <summary>
        /// A one-shot (once) plays loopCount times, then an idle follows; otherwise it loops.
        /// Asking for the motion already asked for changes nothing.
        /// </summary>
        public void ChangeAnimation(int index, bool once)
        {
            if (index == targetAnimationIndex)
                return;
            Play(index, once);
        }

        void Play(int index, bool once)
        {
            animationIndex = targetAnimationIndex = index;
            isOnce = once;
            loopCount = 1;
            motionList[index].CurrentPosition = TimeSpan.Zero;
        }

        public int GetRandomIdleIndex()
        {
            if (step >= 50)
                return GetMotionIndex("mot_idle_tired");
            return GetMotionIndex("Stand" + Utility.Rnd.Next(8));
        }

        public int GetRandomIdleIndexOnTama()
        {
            return GetMotionIndex(Utility.Rnd.NextBool() ? "testmot_06_idl" : "testmot_06_idl_ex");
        }

        public void ChangeExpression(ExpressionSet expression)
        {
            this.expression = expression;
            avatarExpression.LeftEye = avatarExpression.RightEye = expressionEyes[(int)expression];
            avatarExpression.LeftEyebrow = avatarExpression.RightEyebrow = expressionEyebrows[(int)expression];
            avatarExpression.Mouth = expressionMouths[(int)expression];
        }

        /// <summary>
        /// "left", "right", "up" or "down" turns the eyes that way; any other word gives back the
        /// expression's eyes.
        /// </summary>
        public void ChangeEyeLook(string look)
        {
            AvatarEye eye;
            if (!Enum.TryParse("Look" + look, true, out eye))
                eye = expressionEyes[(int)expression];
            avatarExpression.LeftEye = avatarExpression.RightEye = eye;
        }

        /// <summary>
        /// A random talking mouth.
        /// </summary>
        public void ChangeMouth()
        {
            avatarExpression.Mouth = talkingMouths[Utility.Rnd.Next(talkingMouths.Length)];
        }

        public void ChangeDefaultMouth()
        {
            avatarExpression.Mouth = expressionMouths[(int)expression];
        }

        /// <summary>
        /// Advances the motion by one frame. Walking plays a footstep twice a cycle when enabled.
        /// </summary>
        public void Update()
        {
            Motion motion = motionList[animationIndex];
            TimeSpan before = motion.CurrentPosition;
            motion.Update(frameTime, !isOnce);
            TimeSpan half = TimeSpan.FromTicks(motion.Length.Ticks / 2);
            if (enableFootstepSE && motion.name == "Walk" &&
                (motion.CurrentPosition < before || (before < half && motion.CurrentPosition >= half)))
            {
                MySystem.Sound.Instance.PlaySeFootstep();
            }

            if (isOnce && motion.CurrentPosition >= motion.Length)
            {
                if (--loopCount > 0)
                    motion.CurrentPosition = TimeSpan.Zero;
                else
                    Play(isOnTama ? GetRandomIdleIndexOnTama() : GetRandomIdleIndex(), true);
            }
        }

        public void Draw(Matrix world)
        {
            MySystem.SceneGraph sceneGraph = MySystem.SceneGraph.Instance;
            renderer.World = world;
            renderer.View = sceneGraph.View;
            renderer.Projection = sceneGraph.Projection;
            renderer.AmbientLightColor = sceneGraph.AmbientColor;
            // The scene's light vector points toward the light.
            renderer.LightDirection = -sceneGraph.DirLightVector;
            renderer.LightColor = sceneGraph.DirLightColor;
            renderer.Draw(motionList[animationIndex].BoneTransforms, avatarExpression);
        }

        public void Dispose()
        {
            renderer.Dispose();
        }
    }
}
