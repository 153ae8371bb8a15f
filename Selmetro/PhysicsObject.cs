/*
 * Base for objects that pair a physics body with its collision skin, an optional controller and a
 * scene. Subclasses build the body and skin, then call SetMass, which fills in mass and inertia
 * and returns the centre of mass for placing the body. Dispose takes the body and any controller
 * out of the game's physics system.
 */
using JigLibX.Physics;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using MySystem;
using JigLibX.Geometry;

// 物理エンジン使用オブジェクト
namespace Selmetro {
    public abstract class PhysicsObject {
        public Body body;
        public CollisionSkin collision;
        public Controller controller;
        public Scene scene;

        // 毎フレームの実行
        virtual public void Update() {
        }

        virtual public void Draw() {
        }

        virtual public bool isRemove() {
            return false;
        }

        virtual public void Dispose() {
            MyGame.Instance.physicsSystem.RemoveBody(this.body);
            if (this.controller != null) MyGame.Instance.physicsSystem.RemoveController(this.controller);
        }

        // 質量を決める。
        protected Vector3 SetMass(float mass) {
            // The value is read as a density, so the total mass grows with the volume of the
            // skin's primitives.
            var primitiveProperties = new PrimitiveProperties(PrimitiveProperties.MassDistributionEnum.Solid, PrimitiveProperties.MassTypeEnum.Density, mass);
            float totalMass;
            Vector3 com; // 重心
            Matrix inertia;
            Matrix inertiaCOM;
            this.collision.GetMassProperties(primitiveProperties, out totalMass, out com, out inertia, out inertiaCOM);
            this.body.BodyInertia = inertiaCOM;
            this.body.Mass = totalMass;
            return com;
        }
    }
}
