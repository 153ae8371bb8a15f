// Stand-in for the avatar description of Xbox LIVE's Microsoft.Xna.Framework.GamerServices (the
// avatar service). A description is a few bytes: a height and the colours of a plain figure.
// Nobody signs in, so a gamer's avatar is never found.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        static readonly Random random = new Random();

        readonly byte[] description;

        /// <summary>
        /// Byte 0 is the height, 1-3 the shirt, 4-6 the trousers, 7 the skin tone, 8 the hair tone.
        /// An empty array is an invalid description.
        /// </summary>
        public AvatarDescription(byte[] data)
        {
            description = data;
        }

        public bool IsValid { get { return description.Length > 0; } }

        /// <summary>
        /// Metres, from 1.5 to 1.9.
        /// </summary>
        public float Height { get { return 1.5f + description[0] / 255f * 0.4f; } }

        internal Color ShirtColor { get { return new Color(description[1], description[2], description[3]); } }
        internal Color TrousersColor { get { return new Color(description[4], description[5], description[6]); } }
        internal Color SkinColor { get { return Color.Lerp(new Color(255, 220, 185), new Color(110, 70, 45), description[7] / 255f); } }
        internal Color HairColor { get { return Color.Lerp(new Color(230, 200, 120), new Color(30, 20, 15), description[8] / 255f); } }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[9];
            lock (random)
            {
                random.NextBytes(data);
            }
            return new AvatarDescription(data);
        }

        /// <summary>
        /// Finishes at once: the stand-in's gamers have no avatar, so the result is invalid.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            Task<AvatarDescription> task = new Task<AvatarDescription>(s => new AvatarDescription(new byte[0]), state);
            task.RunSynchronously();
            if (callback != null) callback(task);
            return task;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return ((Task<AvatarDescription>)result).Result;
        }
    }
}
