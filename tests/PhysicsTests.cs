using System;
using System.Linq;
using System.Reflection;
using JigLibX.Geometry;
using Microsoft.Xna.Framework;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class PhysicsTests
    {
        readonly GameFixture game;

        public PhysicsTests(GameFixture game) { this.game = game; }

        /// <summary>Runs the action in a physics system of its own, then gives the game back its own.</summary>
        void InPhysics(Action action)
        {
            game.Do(() =>
            {
                var saved = MyGame.Instance.physicsSystem;
                MyGame.Instance.initializePhysics();
                try { action(); }
                finally { MyGame.Instance.physicsSystem = JigLibX.Physics.PhysicsSystem.CurrentPhysicsSystem = saved; }
            });
        }

        static PhysicsObject LogoFloor()
        {
            Type floor = typeof(TaskLogo).GetNestedType("Floor", BindingFlags.NonPublic);
            return (PhysicsObject)Activator.CreateInstance(floor, new Vector3(0, -0.1f, 0), new Vector3(4, 0.1f, 4));
        }

        static Ball DropBall(Vector3 position)
        {
            Ball ball = new Ball(0.25f, position, Quaternion.Identity, Vector3.Zero);
            ball.scene = MyGame.Instance.scene;
            return ball;
        }

        static void Run(int steps, params PhysicsObject[] objects)
        {
            for (int i = 0; i < steps; i++)
            {
                MyGame.Instance.physicsSystem.Integrate(1 / 60f);
                foreach (PhysicsObject o in objects) o.Update();
            }
        }

        [Fact]
        public void BallDroppedOnLogoFloorComesToRestOnIt()
        {
            InPhysics(() =>
            {
                PhysicsObject floor = LogoFloor();
                Ball ball = DropBall(new Vector3(0.5f, 1, 0.3f));
                Run(240, floor, ball);
                Assert.True(ball.isGround);
                Assert.Equal(0.25f, ball.position.Y, 0.02f);
                Assert.True(ball.body.Velocity.Length() < 0.01f);
                ball.Dispose();
            });
        }

        [Fact]
        public void SegmentHitsLogoFloorTopFace()
        {
            InPhysics(() =>
            {
                float frac;
                Vector3 pos, normal;
                Assert.True(LogoFloor().collision.SegmentIntersect(out frac, out pos, out normal, new Segment(new Vector3(3, 1, -2), new Vector3(0, -2, 0))));
                Assert.Equal(new Vector3(3, 0, -2), pos);
                Assert.Equal(Vector3.UnitY, normal);
            });
        }

        [Fact]
        public void LogoBallsRollTogetherOnTheFloorThenTheTitleFollows()
        {
            game.StepUntil(() => game.CurrentTask != TaskLoading.Instance, 5000);
            game.Do(() => MySystem.Task.change(TaskLogo.Instance));
            game.Step(1);
            var objects = game.Do(() => GameFixture.Field<PhysicsObjectManager>(TaskLogo.Instance, "physicsObjectManager").physicsObjectList.ToArray());
            var balls = objects.Where(o => o.GetType().Name == "Ball").ToArray();
            Assert.Equal(4, balls.Length);
            // They drop 2 from the centre and roll in to meet there.
            Assert.True(game.StepUntil(() => balls.All(b => new Vector2(b.body.Position.X, b.body.Position.Z).Length() < 1.2f && b.body.Position.Y < 0.6f), 100));
            Assert.True(game.StepUntil(() => game.CurrentTask == TaskTitle.Instance, 250));
        }

        /// <summary>How far the floor's x axis dips below level.</summary>
        static float Tilt(Floor floor) { return Vector3.TransformNormal(Vector3.UnitX, floor.orientation).Y; }

        [Fact]
        public void HeldFloorTiltsUnderBallAndLevelsAgain()
        {
            InPhysics(() =>
            {
                var map = new int[7, 7];
                for (int x = 0; x < 7; x++) for (int z = 0; z < 7; z++) map[x, z] = 1;
                Floor floor = new Floor(Vector3.Zero, new Vector3(1.75f, 0.5f, 1.75f), map);
                Ball ball = DropBall(new Vector3(1, 0.55f, 0));
                Run(120, floor, ball);
                Assert.True(ball.isGround);
                Assert.True(Tilt(floor) < 0);

                // The player's torque tips the floor and the ball rolls down; let go, the floor levels.
                floor.Controller.torque = new Vector3(0, 0, -40000);
                Run(60, floor, ball);
                Assert.True(Tilt(floor) < -0.1f);
                Assert.True(ball.position.X > 1.25f);
                floor.Controller.torque = Vector3.Zero;
                Run(180, floor);
                Assert.True(Math.Abs(Tilt(floor)) < 1e-4f);
                Assert.True(floor.position.Length() < 0.01f);
                ball.Dispose();
            });
        }
    }
}
