/*
 * Short-lived particle effect. Spark holds a position, a velocity, a colour and a whitened copy of
 * that colour. SparkManager moves the sparks on each Update and drops those past their life. In
 * Draw it builds two view-aligned transforms per spark, packs the faded colour into each matrix,
 * and passes the whole list to Arrow.DrawSpark in a single call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Utility;

namespace Selmetro
{
	class Spark
	{
		public Vector3 position;
		public Vector3 velocity;
		public Vector4 color;
		public Vector4 colorH;
		public const int SPARK_LIFE = 60;
		public int frame;
		
		public Spark( Vector3 position , Vector3 velocity , Vector4 color )
		{
			this.position = position;
			this.velocity = velocity;
			this.color = color;
			
			// colorH lies halfway between color and white, so red (1,0,0,1) gives (1,0.5,0.5,1).
			this.colorH = (color + new Vector4(1,1,1,1)) * 0.5f;
			
			// A random start frame of 0..7 staggers the sparks' lifetimes and spin phases.
			this.frame = Rnd.Next() & 7;
		}
	}
	
	class SparkManager
	{
		private List<Spark> sparks = new List<Spark>();
		
		public void Clear()
		{
			sparks.Clear();
		}
		
		public void Update()
		{
			List<Spark> removeList = new List<Spark>();
			foreach ( Spark spark in sparks )
			{
				spark.position += spark.velocity;
				// The post-increment compares the old frame, so a spark is removed when its frame
				// reaches 61. Removal waits until after the loop because the list can't change
				// during foreach.
				if ( spark.frame++ > Spark.SPARK_LIFE ) removeList.Add(spark);
			}
			
			foreach ( Spark spark in removeList ) sparks.Remove(spark);
		}
		
		public void Add( Spark spark )
		{
			sparks.Add(spark);
		}
		
		public void Draw()
		{
			List<Matrix> matrices = new List<Matrix>();
			
			Matrix hMat = Matrix.CreateRotationX(FMath.PI/2) * MySystem.SceneGraph.Instance.ViewInverseRotation;

			foreach ( Spark spark in sparks )
			{
				float[,] graph_map = new float[,]
				{
					{ 0     , 1 } ,
					{ Spark.SPARK_LIFE , 0 }
				};
				// The graph map fades the spark from 1 at frame 0 to 0 at SPARK_LIFE.
				float a = FMath.LinearGraph( graph_map , spark.frame );
				Vector4 c = spark.color * a;

				Matrix m = hMat * Matrix.CreateTranslation(spark.position);
				Matrix matrix = Matrix.CreateScale(0.25f) * Matrix.CreateRotationY(FMath.AngleToRadian(spark.frame<<10)) * m;
				// The colour rides in the fourth column of each matrix.
				matrix.M14 = c.X; matrix.M24 = c.Y; matrix.M34 = c.Z; matrix.M44 = c.W;
				matrices.Add( matrix );
				
				// A smaller inner quad spins the other way at half the rate and uses the whitened
				// colour.
				matrix = Matrix.CreateScale(0.125f) * Matrix.CreateRotationY(FMath.AngleToRadian(-spark.frame<<9)) * m;
				c = spark.colorH * a;
				matrix.M14 = c.X; matrix.M24 = c.Y; matrix.M34 = c.Z; matrix.M44 = c.W;
				matrices.Add( matrix );
			}
			
			Arrow.DrawSpark( matrices );
		}
	}
}
