/*
 * Tilting floor built from a 7 by 7 grid of boxes inside one rigid body. The constructor reads
 * heights from boxmap, adds a collision box for each non-zero cell and records each zero cell as a
 * hole. It then pins the body at its position with a world-point constraint and attaches a
 * FloorController that applies torque. Draw renders the boxes in the order they were added and a
 * flattened star at each hole. isHitSegment tests a line segment against the floor's skin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace Selmetro
{
	public class Floor : PhysicsObject
	{
		public Vector3 position { get { return body.Position; } }
		public Matrix orientation { get { return body.Orientation; } }
		public FloorController Controller { get { return (FloorController)controller; } }
		
		public Vector3 extent;
		public Vector3 extent2;
		
		public ConstraintWorldPoint constraint;
		
		public const int blockTextureCount = 4;
		public int blockTextureIndex = 2;
		
		/// <summary>
		/// Kept in the same order as the collision primitives, because Draw looks up primitive i
		/// for box i; holes add no primitive.
		/// </summary>
		private List<Vector3> boxes = new List<Vector3>();
		public List<Vector3> holes = new List<Vector3>();
		
		public Floor( Vector3 position , Vector3 extent , int[,] boxmap )
		{
			this.extent = extent;
			extent2 = new Vector3( 0.5f , 0.5f , 0.5f );
			
			body = new Body();
			collision = new CollisionSkin( body );
			MaterialProperties materialProperties = new MaterialProperties( 0.8f , 1f , 0.9f );
			for ( int z = -3 ; z <= 3 ; z++ )
			{
				for ( int x = -3 ; x <= 3 ; x++ )
				{
					// boxmap must be at least 7 by 7, since cell (x+3, z+3) maps the range -3..3
					// onto 0..6.
					int height = boxmap[ x + 3 , z + 3 ];
					Vector3 p = position + new Vector3( extent.X , -extent.Y / 2 , extent.Z ) - extent2 / 2 + new Vector3( x * extent2.X , ( height - 1 ) * extent2.Y , z * extent2.Z );
					// A zero height leaves a hole: no collision box is added, only a hole point at
					// Y level 0 for Draw.
					if ( height == 0 )
					{
						Vector3 h = new Vector3( x * extent2.X , ( height - 1 + 1 ) * extent2.Y , z * extent2.Z );
						holes.Add( h );
						continue;
					}
					collision.AddPrimitive( new Box( p , Matrix.Identity , extent2 ) , materialProperties );
					boxes.Add(p);
				}
			}
				
			body.CollisionSkin = collision;
			Vector3 com = SetMass( 100 );
			
			body.MoveTo( position , Matrix.Identity );
			collision.ApplyLocalTransform( new JigLibX.Math.Transform( -com , Matrix.Identity ) );
			
			// Holds the body's local origin at position in world space, so the floor can rotate
			// but not drift.
			constraint = new ConstraintWorldPoint( body , Vector3.Zero , position );
			constraint.EnableConstraint();
			
			controller = new FloorController( body );
			controller.EnableController();
			
			body.EnableBody();
		}
		
		public override void Draw()
		{
			Matrix hm = Matrix.CreateTranslation( 1 , 1 , 1 );
			
			int i = 0;
			MySystem.ShapeBase shape = Shape.Get( "cube"+blockTextureIndex.ToString() );
			foreach ( Vector3 p in boxes )
			{
				// The unit transform is offset by (1,1,1) and scaled by extent2/2 (0.25 on each
				// axis), then placed with the primitive's local transform and the body's pose.
				Matrix m = hm * Matrix.CreateScale( extent2 / 2 ) * collision.GetPrimitiveLocal(i).TransformMatrix * body.Orientation * Matrix.CreateTranslation(position);
				shape.Add( MySystem.ShapeType.Normal , m , new Utility.Hsv( Utility.FMath.Frac( 0.5f + i*0.25f ) , 0 , 0.9f ).ToColor() );
				i++;
			}
			
			foreach ( Vector3 hole in holes )
			{
				Matrix m = Matrix.CreateTranslation( hole ) * body.Orientation * Matrix.CreateTranslation(position);
				Shape.Get( "star" ).Add( MySystem.ShapeType.Normal , Matrix.CreateScale( 0.10f , 0.02f , 0.10f ) * m , new Vector3( -0.9f , 0.8f , 0.2f ) );
			}
		}
		
		public bool isHitSegment( Vector3 p0 , Vector3 p1 )
		{
			Segment seg = new Segment( p0 , p1 - p0 );
			float frac;
			Vector3 pos , normal;
			Boolean hit = body.CollisionSkin.SegmentIntersect( out frac , out pos , out normal , seg );
			if ( !hit ) return false;
			
			float dist = Vector3.Distance( p0 , p1 );
			float hitDist = Vector3.Distance( p0 , pos );
			
			// A hit counts only if it lies strictly closer to p0 than p1. For example, p0 at
			// (0,2,0), p1 at the origin and a hit at (0,1,0) give 1 < 2, so true.
			return hitDist < dist;
		}
	}
}
