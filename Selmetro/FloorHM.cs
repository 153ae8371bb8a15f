/*
 * Static flat ground: a 2 by 2 heightmap of zeros whose skin is added straight to the collision
 * system with no owning body. The body only supplies the position and orientation used to draw a
 * cube scaled by extent.
 */
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Physics;
using JigLibX.Utils;

using Utility;

namespace Selmetro
{
	public class FloorHM : PhysicsObject
	{
		private Vector3 extent;
		
		public Vector3 position { get { return body.Position; } }
		public Matrix orientation { get { return body.Orientation; } }
		
		public FloorHM( Vector3 position , Vector3 extent )
		{
			this.extent = extent;
			body = new Body();
			collision = new CollisionSkin( null );
			Array2D heightData = new Array2D( 2 , 2 , 0 );
			body.MoveTo( position , Matrix.Identity );
			collision.AddPrimitive( new Heightmap( heightData ,
				0 , 0 , extent.X*2 , extent.Z*2 ) , new MaterialProperties( 0.7f , 0.7f , 0.6f ) );
			
			// Registering the skin directly is what makes it collide, because the body is never
			// enabled.
			PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin( collision );
		}
		
		public override void Draw()
		{
			Matrix m = Matrix.CreateScale( extent  ) * orientation * Matrix.CreateTranslation(position);
			Shape.Get("cube").Add( MySystem.ShapeType.Normal , m , new Hsv( 0.6f , 0.5f , 0.8f ).ToColor() );
		}
	}
}
