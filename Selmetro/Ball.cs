/*
 * Physics-driven sphere. The constructor builds a JigLibX body with one sphere primitive, attaches
 * a BallController that can push it, and allocates a cube render target that Draw hands to the
 * renderer. When the ball belongs to a scene, Update turns collision contacts into a grounded flag
 * with a one-frame grace period. Draw submits a ShapeBall carrying the geometry matrix, the
 * material vectors and the render target. Dispose releases the render target before the base
 * cleanup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;

namespace Selmetro
{
	public class Ball : PhysicsObject
	{
		float _radius;
		public float radius { get { return _radius; } }
		
		public Vector3 position { get { return body.Position; } }
		public Matrix orientation { get { return body.Orientation; } }
		
		public BallController ballController { get { return (BallController)controller; } }
		
		public Color diffuseColor;
		public Color specularColor;
		public float specularPower;
		public float reflectance;
		public float transmissivity;
		public float refractiveIndex;
		
		public RenderTargetCube renderTargetCube;
		public bool isGround;
		public int groundCount;
		
		public bool isScored;
		
		public int id;
		private static int idTop = 0;
		
		public const int cubeTextureSize = 256;
		
		private int frame = 0;
		
		public Ball( float radius , Vector3 position , Quaternion quaternion , Vector3 velocity )
		{
			// Masking with int.MaxValue keeps ids non-negative: once idTop wraps to int.MinValue,
			// the next id becomes 0.
			id = idTop++ & int.MaxValue;
			
			_radius = radius;
			
			body = new Body();
			collision = new CollisionSkin( body );
			collision.AddPrimitive( new Sphere( Vector3.Zero , radius ) , new MaterialProperties( 1f , 0.8f , 0.7f ) );
			body.CollisionSkin = collision;
			
			// The offset returned by SetMass is added to the requested position before the body is
			// placed.
			Vector3 com = SetMass( 1 );
			body.MoveTo( position + com  , Matrix.CreateFromQuaternion(quaternion) );
			body.Velocity = velocity;
			body.EnableBody();
			
			body.CollisionSkin.callbackFn += new CollisionCallbackFn( CollisionSkin_callbackFn );
			
			controller = new BallController( body );
			controller.EnableController();
			
			// Each ball owns its own cube target with cubeTextureSize (256) pixels per face, and
			// Dispose must release it.
			renderTargetCube = new RenderTargetCube( MyGame.Instance.GraphicsDevice , cubeTextureSize , false , SurfaceFormat.Color , DepthFormat.Depth24 );
		}

		bool CollisionSkin_callbackFn( CollisionSkin skin0 , CollisionSkin skin1 )
		{
			return true;
		}
		
		public override void Dispose()
		{
			renderTargetCube.Dispose();
			base.Dispose();
		}
		
		public override bool isRemove()
		{
			return position.Y < -1;
		}
		
		public override void Update()
		{
			frame++;
			
			if ( scene != null )
			{
				// On a frame with contacts, the ball is grounded only if some contact direction's
				// Y exceeds the threshold. A grounded contact also resets the grace counter.
				if ( body.CollisionSkin.Collisions.Count > 0 )
				{
					isGround = false;
					foreach ( CollisionInfo cinfo in body.CollisionSkin.Collisions )
						if ( cinfo.DirToBody0.Y > Utility.FMath.Cos( 8192 ) )
						{
							isGround = true;
							groundCount = 0;
							break;
						}
				}
				else if ( ++groundCount > 1 )
				{
					// The flag clears only on the second consecutive contact-free frame: after a
					// grounded frame the counter goes to 1 (still grounded), then to 2 (cleared).
					isGround = false;
				}
			}
		}
			
		public override void Draw()
		{
			float Fb = 0.13f;
			
			// Scored balls draw in flat grey. The last material component is
			// 1/(refractiveIndex+0.1), so an index of 1.5 gives 0.625, and an index of 0 gives 10
			// instead of a division by zero.
			Shape.AddBall( new ShapeBall( getGeometry() , isScored ? new Vector4( 0.5f , 0.5f , 0.5f , 1f ) : diffuseColor.ToVector4() , new Vector4( specularColor.ToVector3() , specularPower ) , new Vector4( reflectance , transmissivity , Fb , 1f / ( refractiveIndex + 0.1f ) ) , renderTargetCube , id & int.MaxValue , radius ) );
		}
		
		public Matrix getGeometry()
		{
			const float shrinking = 0.975f;
			const float resilience = 1f;
			// Scale is applied before rotation and translation, so the drawn sphere is 0.975 of
			// the physical radius; a resilience of 1 leaves Y unscaled.
			return Matrix.CreateScale( shrinking * radius * new Vector3( 1 , resilience , 1 ) ) * orientation * Matrix.CreateTranslation(position);
		}
	}
}
