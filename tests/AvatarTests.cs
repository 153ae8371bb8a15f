using System;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class AvatarTests
    {
        readonly GameFixture game;

        public AvatarTests(GameFixture game) { this.game = game; }

        /// <summary>Updates until the motion playing now has reached its length once.</summary>
        static int Frames(Avatar avatar)
        {
            long length = avatar.motionList[avatar.animationIndex].Length.Ticks, frame = TimeSpan.TicksPerSecond / 30;
            return (int)((length + frame - 1) / frame);
        }

        static void Update(Avatar avatar, int frames)
        {
            for (int i = 0; i < frames; i++) avatar.Update();
        }

        [Fact]
        public void LoopsKeepPlayingAndOneShotsPlayLoopCountTimesThenIdle()
        {
            game.Do(() =>
            {
                Avatar avatar = new Avatar(AvatarDescription.CreateRandom());
                avatar.ChangeAnimation("Walk", false);
                Update(avatar, Frames(avatar) * 2);
                Assert.Equal(avatar.GetMotionIndex("Walk"), avatar.animationIndex);

                int push = avatar.GetMotionIndex("Push");
                avatar.ChangeAnimation(push, true);
                avatar.loopCount = 2;
                int frames = Frames(avatar);
                Update(avatar, frames / 2);
                TimeSpan position = avatar.motionList[push].CurrentPosition;
                avatar.ChangeAnimation("Push", true);
                Assert.Equal(position, avatar.motionList[push].CurrentPosition);

                Update(avatar, frames - frames / 2);
                Assert.Equal(push, avatar.animationIndex);
                Update(avatar, frames);
                Assert.StartsWith("Stand", avatar.motionList[avatar.animationIndex].name);

                avatar.isOnTama = true;
                avatar.ChangeAnimation("testmot_04_jump05", true);
                Update(avatar, Frames(avatar));
                Assert.StartsWith("testmot_06_idl", avatar.motionList[avatar.animationIndex].name);
                avatar.Dispose();
            });
        }
    }
}
