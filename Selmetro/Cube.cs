/*
 * Physics box whose edge is twice the radius. It reuses BallController so a force can be pushed
 * onto it, reports itself for removal once below Y = -1, and draws through the shared "cube"
 * shape.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;

namespace Selmetro
{
	public class Cube : PhysicsObject
	{
		float _radius;
		public float radius { get { return _radius; } }
		
		public Vector3 position { get { return body.Position; } }
		public Matrix orientation { get { return body.Orientation; } }
		
		public Color diffuseColor;
		public Color specularColor;
		public float specularPower;
		public float reflectance;
		public float transmissivity;
		public float refractiveIndex;

		public Cube( float radius , Vector3 position , Quaternion quaternion )
		{
			_radius = radius;
			body = new Body();
			collision = new CollisionSkin( body );
			// The box side is radius*2 on every axis, so a radius of 0.5 gives a unit box.
			collision.AddPrimitive( new Box( position , Matrix.Identity , new Vector3( radius , radius , radius )*2 ) , new MaterialProperties( 0.8f , 0.8f , 0.7f ) );
			body.CollisionSkin = collision;
			Vector3 com = SetMass( 1 );
			body.MoveTo( position , Matrix.CreateFromQuaternion(quaternion) );
			// After the body is placed, the primitive is shifted by the negative of the
			// centre-of-mass offset returned by SetMass.
			collision.ApplyLocalTransform( new Transform( -com , Matrix.Identity ) );
			
			body.EnableBody();
			controller = new BallController( body );
			controller.EnableController();
		}
		
		public override bool isRemove()
		{
			return position.Y < -1;
		}
		
		public override void Draw()
		{
			float SHRINKING = 0.975f;
			// The cube is drawn at 0.975 of the radius and rotated with the body; the diffuse
			// colour is passed straight to the shape.
			Matrix m = Matrix.CreateScale( SHRINKING * radius ) * orientation * Matrix.CreateTranslation(position);
			Shape.Get("cube").Add( MySystem.ShapeType.Normal , m , diffuseColor );
		}
	}
}
