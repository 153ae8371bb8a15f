// Stand-in for the preset avatar animations of Xbox LIVE's Microsoft.Xna.Framework.GamerServices
// (the avatar service). A preset holds no motion: it plays for a plain length in the rest pose.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarAnimationPreset
    {
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        Stand6,
        Stand7,
        Clap,
        Wave,
        Celebrate,
    }

    public class AvatarAnimation
    {
        /// <summary>
        /// Each of an avatar's 71 bones at rest.
        /// </summary>
        internal static readonly ReadOnlyCollection<Matrix> RestPose =
            new ReadOnlyCollection<Matrix>(Array.ConvertAll(new Matrix[71], m => Matrix.Identity));

        public AvatarAnimation(AvatarAnimationPreset preset)
        {
            Length = TimeSpan.FromSeconds(3);
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get { return RestPose; } }

        public TimeSpan CurrentPosition { get; set; }

        public TimeSpan Length { get; private set; }

        /// <summary>
        /// Looping wraps the position; otherwise it stops at Length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            CurrentPosition += elapsedAnimationTime;
            if (CurrentPosition >= Length)
                CurrentPosition = loop ? TimeSpan.FromTicks(CurrentPosition.Ticks % Length.Ticks) : Length;
        }
    }
}
