// Stand-in for the outside CustomAvatarAnimation library: a custom avatar animation clip as
// content. A clip file (.xnb) holds the name, the length in ticks, the keyframe count and the
// keyframes (bone index, time in ticks, transform).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    public class CustomAvatarAnimationData
    {
        public string Name { get; private set; }
        public TimeSpan Length { get; private set; }
        public List<Keyframe> Keyframes { get; private set; }

        public CustomAvatarAnimationData(string name, TimeSpan length, List<Keyframe> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }
    }

    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string name = input.ReadString();
            TimeSpan length = TimeSpan.FromTicks(input.ReadInt64());
            int count = input.ReadInt32();
            List<Keyframe> keyframes = new List<Keyframe>(count);
            for (int i = 0; i < count; i++)
            {
                keyframes.Add(new Keyframe { Bone = input.ReadInt32(), Time = TimeSpan.FromTicks(input.ReadInt64()), Transform = input.ReadMatrix() });
            }
            return new CustomAvatarAnimationData(name, length, keyframes);
        }
    }
}
