// Stand-in for the outside CustomAvatarAnimation library: plays one clip. Each bone holds the
// transform of its latest keyframe at the current position, or the rest pose before its first.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    public class CustomAvatarAnimationPlayer
    {
        readonly List<Keyframe> keyframes;
        readonly Matrix[] boneTransforms = new Matrix[71];

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            Length = length;
            this.keyframes = keyframes;
            CurrentPosition = TimeSpan.Zero;
        }

        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Setting the position poses the bones for it.
        /// </summary>
        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set
            {
                currentPosition = value;
                for (int i = 0; i < boneTransforms.Length; i++)
                    boneTransforms[i] = Matrix.Identity;
                foreach (Keyframe keyframe in keyframes)
                {
                    if (keyframe.Time <= value)
                        boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
            }
        }
        TimeSpan currentPosition;

        public IList<Matrix> BoneTransforms { get { return boneTransforms; } }

        /// <summary>
        /// Looping wraps the position; otherwise it stops at Length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            if (position >= Length)
                position = loop && Length > TimeSpan.Zero ? TimeSpan.FromTicks(position.Ticks % Length.Ticks) : Length;
            CurrentPosition = position;
        }
    }
}
