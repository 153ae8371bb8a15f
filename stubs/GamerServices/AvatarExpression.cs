// Stand-in for the avatar face parts of Xbox LIVE's Microsoft.Xna.Framework.GamerServices (the
// avatar service): the expression that the avatar renderer draws.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarEye
    {
        Neutral,
        Happy,
        Laughing,
        Angry,
        Sad,
        Confused,
        Shocked,
        Sleeping,
        LookLeft,
        LookRight,
        LookUp,
        LookDown,
    }

    public enum AvatarEyebrow
    {
        Neutral,
        Raised,
        Angry,
        Sad,
        Confused,
    }

    public enum AvatarMouth
    {
        Neutral,
        Happy,
        Laughing,
        Angry,
        Sad,
        Confused,
        Shocked,
        Chew,
        PhoneticAi,
        PhoneticO,
        PhoneticEe,
    }

    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarEyebrow LeftEyebrow { get; set; }
        public AvatarEyebrow RightEyebrow { get; set; }
        public AvatarMouth Mouth { get; set; }
    }
}
