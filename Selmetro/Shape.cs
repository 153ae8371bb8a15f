/*
 * Keeps a static registry of named shapes, which Initialize fills, alongside per-frame lists of
 * balls and polyhedra that callers add during a frame. The draw methods set up the common effect,
 * then draw the registered shapes first, the frame's polyhedra next and the balls last; ClearDraw
 * then resets the shapes and empties the lists for the next frame. Initialize also stores the
 * graphics device for subclasses. Two helpers build the vertex buffers for a sphere strip and a
 * textured cube.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using MySystem;
using Utility;

namespace Selmetro
{
	public class Shape
	{
		public const int DefaultBallCount = 32;
		protected static GraphicsDevice device;

		/// <summary>
		/// AddBall puts a ball in both lists, while AddBallShadowOnly adds it only to ball_shadows.
		/// Such a ball is therefore drawn into the shadow map but not by DrawHigh or DrawLow.
		/// </summary>
		static List<ShapeBall> ball_visibles = new List<ShapeBall>(DefaultBallCount);
		static List<ShapeBall> ball_shadows = new List<ShapeBall>(DefaultBallCount);
		static List<ShapePolyhedron> polyhedron_visibles = new List<ShapePolyhedron>(1);

		public static void AddBall(ShapeBall v)
		{
			ball_visibles.Add(v);
			ball_shadows.Add(v);
		}

		public static void AddBallShadowOnly(ShapeBall v)
		{
			ball_shadows.Add(v);
		}

		/// <summary>
		/// Each call builds a new polyhedron that lives only until the next ClearDraw.
		/// </summary>
		public static void AddPolyhedron(ShapeType type, MySystem.EdgeShape.VertexDecl[] vertexDecls, Matrix m, Vector3 vc, float BevelWidth)
		{
			ShapePolyhedron polyhedron = new ShapePolyhedron(vertexDecls, BevelWidth);
			polyhedron.Add(type, m, vc);
			polyhedron_visibles.Add(polyhedron);
		}

		static Dictionary<string, ShapeBase> shapes = new Dictionary<string, ShapeBase>();
		/// <summary>
		/// Returns the registry dictionary itself, so changes made by the caller affect the
		/// registry.
		/// </summary>
		public static Dictionary<string, ShapeBase> Get()
		{
			return shapes;
		}
		public static ShapeBase Get(string key)
		{
			return shapes[key];
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, which is why Initialize clears the registry
		/// before filling it.
		/// </summary>
		public static void Add(string key, ShapeBase shape)
		{
			shapes.Add(key, shape);
		}

		/// <summary>
		/// Every entry is a regular six-faced polyhedron scaled by the square root of three, and
		/// the entries differ only in texture, mapping type, mapping matrix and edge width.
		/// Textured keys get a numeric suffix: cube0 to cube3, seal0 to seal3, dots0 to dots5,
		/// check0 to check4, tile0 to tile2, and dice01 and dice02 through the two-digit "d2"
		/// format.
		/// </summary>
		public static void Initialize(GraphicsDevice device)
		{
			Shape.device = device;
			shapes.Clear();
			Add("star", new ShapeOne(Polyhedron.CreateStar(5, 0.38f), 0.02f));
			Add("cube", new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), 0.03f));
			Texture2D tex = MyGame.Instance.Content.Load<Texture2D>("texture\\logoFloor");
			// The logo mapping is scaled by the texture's height over width, so a 512 by 256
			// texture gives aspect 0.5 and a scale of (10, 20, 20).
			float aspect = (float)tex.Height / tex.Width;
			float factor = 20f;
			Add("cubeLogo", new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex, new CoordinateInfo(CoordinateType.OrthoY, Matrix.CreateScale(aspect * factor, factor, factor) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			for (int i = 0; i < 4; i++)
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\cube" + i.ToString());
				Add("cube" + i.ToString(), new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Cube, Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			}
			for (int i = 0; i < 4; i++)
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\seal" + i.ToString());
				Add("seal" + i.ToString(), new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Cube, Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			}
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\rubik");
				Add("rubik", new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Dice, Matrix.CreateScale(0.495f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			}

			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\cards");
				Add("cards", new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Dice, Matrix.CreateScale(0.495f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			}

			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\cardsWB");
				Add("cardsWB", new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Dice, Matrix.CreateScale(0.495f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			}
			for (int i = 0; i < 6; i++)
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\dots" + i.ToString());
				// The rotation here is 45 degrees halved, which is 22.5 degrees, whereas the check
				// and tile sets rotate a full 45 degrees.
				Add("dots" + i.ToString(), new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Cube, Matrix.CreateScale(1f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f), Matrix.CreateRotationZ(45f * FMath.PI / 180f / 2f)), 0.03f));
			}
			for (int i = 0; i < 5; i++)
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\check" + i.ToString());
				Add("check" + i.ToString(), new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Cube, Matrix.CreateScale(2.82844f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f), Matrix.CreateRotationZ(45f * FMath.PI / 180f)), 0.03f));
			}
			for (int i = 0; i < 3; i++)
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\tile" + i.ToString());
				Add("tile" + i.ToString(), new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Cube, Matrix.CreateScale(0.70711f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f), Matrix.CreateRotationZ(45f * FMath.PI / 180f)), 0.03f));
			}
			for (int i = 1; i <= 2; i++)
			{
				Texture2D tex2 = MyGame.Instance.Content.Load<Texture2D>("texture\\dice" + i.ToString("d2"));
				Add("dice" + i.ToString("d2"), new ShapeOne(Polyhedron.CreateRegularPolyhedron(6).Scale(FMath.Sqrt(3f)), tex2, new CoordinateInfo(CoordinateType.Dice, Matrix.CreateScale(0.5f) * Matrix.CreateTranslation(0.5f, 0.5f, 0.5f)), 0.03f));
			}
		}

		/// <summary>
		/// Disposes only the registered shapes; the polyhedra in the per-frame list are not
		/// included.
		/// </summary>
		public static void Dispose()
		{
			foreach (ShapeBase sb in shapes.Values)
			{
				sb.Dispose();
			}
		}

		/// <summary>
		/// Call this after a frame's draw passes, so that each frame starts with empty ball and
		/// polyhedron lists.
		/// </summary>
		public static void ClearDraw()
		{
			foreach (ShapeBase sb in shapes.Values)
			{
				sb.ClearDraw();
			}

			foreach (ShapePolyhedron sb in polyhedron_visibles)
			{
				sb.ClearDraw();
			}

			ball_visibles.Clear();
			ball_shadows.Clear();
			polyhedron_visibles.Clear();
		}
		/// <summary>
		/// DrawHigh and DrawLow walk the same lists in the same order and differ only in the flag
		/// they pass to ShapeBall.Draw.
		/// </summary>
		public static void DrawHigh()
		{
			EdgeShape.SetupEffectCommon(false);
			foreach (ShapeBase sb in shapes.Values)
			{
				sb.DrawHigh();
			}

			foreach (ShapePolyhedron sb in polyhedron_visibles)
			{
				sb.DrawHigh();
			}

			// An empty ball list is skipped without building an array.
			if (ball_visibles.Count > 0)
			{
				ShapeBall.Draw(ball_visibles.ToArray(), true);
			}
		}
		public static void DrawLow()
		{
			EdgeShape.SetupEffectCommon(false);
			foreach (ShapeBase sb in shapes.Values)
			{
				sb.DrawLow();
			}

			foreach (ShapePolyhedron sb in polyhedron_visibles)
			{
				sb.DrawLow();
			}

			if (ball_visibles.Count > 0)
			{
				ShapeBall.Draw(ball_visibles.ToArray(), false);
			}
		}

		/// <summary>
		/// Sets the effect up in shadow mode and draws ball_shadows, which also includes balls
		/// added as shadow-only.
		/// </summary>
		public static void DrawShadowMap()
		{
			EdgeShape.SetupEffectCommon(true);
			foreach (ShapeBase sb in shapes.Values)
			{
				sb.DrawShadowMap();
			}

			foreach (ShapePolyhedron sb in polyhedron_visibles)
			{
				sb.DrawShadowMap();
			}
			if (ball_shadows.Count > 0)
			{
				ShapeBall.DrawShadowMap(ball_shadows.ToArray());
			}
		}

		public static void DrawTranslucent()
		{
		}

		/// <summary>
		/// A vertex holding nothing but a Vector3 position at offset 0; each read of
		/// vertexDeclaration builds a new declaration from Elements.
		/// </summary>
		public struct VertexPositionOnly : IVertexType
		{
			public Vector3 Position;
			public VertexDeclaration VertexDeclaration
			{
				get { return vertexDeclaration; }
			}

			public static VertexDeclaration vertexDeclaration
			{
				get { return new VertexDeclaration(Elements); }
			}

			public static VertexElement[] Elements =
				new VertexElement[]
			    {
					new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			    };
		}

		static readonly Matrix YxZ = Matrix.Identity;

		/// <summary>
		/// Builds a unit sphere as one triangle strip, made of div vertical slices that each run
		/// from the pole at +Y (j = 0) to the pole at -Y (j = div). Each slice emits two vertices
		/// per j: a middle j emits one on longitude i+1 and one on longitude i, while each pole
		/// emits one plus a duplicate. That gives 2*(div+1) per slice, so div = 4 yields 40
		/// vertices.
		/// </summary>
		public static VertexBuffer CreateSphereVertexBuffer(GraphicsDevice graphicsDevice, int div)
		{
			VertexPositionOnly[] vertexs = new VertexPositionOnly[div * 2 * (div + 1)];
			int vi = 0;
			for (int i = 0; i < div; i++)
			{
				for (int j = 0; j <= div; j++)
				{
					// y1 is the ring radius at this latitude and z1 is its height, so j = 0 gives
					// the point (0, 1, 0).
					float y1 = (float)Math.Sin(Math.PI * j / div);
					float z1 = (float)Math.Cos(Math.PI * j / div);
					if (j > 0)
					{
						float x2 = (float)Math.Sin(2 * Math.PI * (i + 1) / div);
						float y2 = (float)Math.Cos(2 * Math.PI * (i + 1) / div);
						vertexs[vi].Position = new Vector3(y1 * x2, z1, -y1 * y2);
						vi++;
					}
					if (j < div)
					{
						float x2 = (float)Math.Sin(2 * Math.PI * i / div);
						float y2 = (float)Math.Cos(2 * Math.PI * i / div);
						vertexs[vi].Position = new Vector3(y1 * x2, z1, -y1 * y2);
						vi++;
					}
					// Repeating the last vertex at each pole produces degenerate triangles, so the
					// strip can jump to the next slice without drawing a visible face.
					if (j == 0 || j == div)
					{
						//回りこんで交換線を引く
						vertexs[vi] = vertexs[vi - 1];
						vi++;
					}
				}
			}

			VertexBuffer vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionOnly), vertexs.Length, BufferUsage.WriteOnly);
			vertexBuffer.SetData(vertexs);
			return vertexBuffer;
		}

		/// <summary>
		/// Cube corners from -1 to 1, where bit 0 of the index selects +X, bit 1 selects +Y and bit
		/// 2 selects -Z.
		/// </summary>
		static Vector3[] cube_vertex = 
		{
			new Vector3(-1, -1,  1),
			new Vector3( 1, -1,  1),
			new Vector3(-1,  1,  1),
			new Vector3( 1,  1,  1),
			new Vector3(-1, -1, -1),
			new Vector3( 1, -1, -1),
			new Vector3(-1,  1, -1),
			new Vector3( 1,  1, -1),
		};

		/// <summary>
		/// Each row lists a face's four corners, ordered so that corners 0,1,2 and 3,2,1 form its
		/// two triangles.
		/// </summary>
		static int[,] cube_poly = 
		{
			{0, 1, 2, 3},
			{4, 6, 5, 7},
			{0, 2, 4, 6},
			{1, 5, 3, 7},
			{2, 3, 6, 7},
			{0, 4, 1, 5},
		};
		/// <summary>
		/// Texture coordinates for each face's corners, in the same order as cube_poly.
		/// </summary>
		static Vector2[,] cube_uv = new Vector2[,]
		{
			{
				new Vector2(1, 1),
				new Vector2(0, 1),
				new Vector2(1, 0),
				new Vector2(0, 0),
			},
			{
				new Vector2(0, 1),
				new Vector2(0, 0),
				new Vector2(1, 1),
				new Vector2(1, 0),
			},
			{
				new Vector2(0, 1),
				new Vector2(0, 0),
				new Vector2(1, 1),
				new Vector2(1, 0),
			},
			{
				new Vector2(1, 1),
				new Vector2(0, 1),
				new Vector2(1, 0),
				new Vector2(0, 0),
			},
			{
				new Vector2(1, 1),
				new Vector2(0, 1),
				new Vector2(1, 0),
				new Vector2(0, 0),
			},
			{
				new Vector2(0, 1),
				new Vector2(0, 0),
				new Vector2(1, 1),
				new Vector2(1, 0),
			},
		};

		/// <summary>
		/// Emits a triangle list of 36 vertices, six faces of two triangles with three vertices
		/// each, with no index buffer.
		/// </summary>
		public static VertexBuffer CreateCubeVertexBuffer(GraphicsDevice graphicsDevice)
		{
			VertexPositionTexture[] vertexs = new VertexPositionTexture[36];
			int vi = 0;
			for (int i = 0; i < 6; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					int k = 0;
					while (k < 3)
					{

						// With j = 0 the indices are 0,1,2, and with j = 1 they are 3,2,1, so face
						// 0 uses corners 0,1,2 and then 3,2,1.
						int index = j == 0 ? k : 3 - k;
						vertexs[vi].Position = cube_vertex[cube_poly[i, index]];
						vertexs[vi].TextureCoordinate = cube_uv[i, index];
						k++;
						vi++;
					}
				}
			}

			VertexBuffer vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionTexture), vertexs.Length, BufferUsage.WriteOnly);
			vertexBuffer.SetData(vertexs);
			return vertexBuffer;
		}
	}
}
