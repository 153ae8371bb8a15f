/*
 * Applies full-screen post effects and overlays through one shared Effect, as a singleton that
 * needs LoadContent before any draw call. LoadContent stores the device and the scene render
 * target, builds a full-screen quad and sizes the working targets from the viewport. Most public
 * draw methods begin with SetDefaultState and a render state. They then either draw the shared
 * quad with a named pass that samples a texture, or build small quads in screen fractions for
 * bars, fades and gradients. DrawBloom chains the working targets: the scene goes to quarter size,
 * is blurred at quarter size, is enlarged to half size, and is then composited onto the screen
 * together with the original scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace MySystem
{
	public class Filter
	{
		/// <summary>
		/// Single shared instance; the private constructor keeps it the only one.
		/// </summary>
		public static readonly Filter Instance = new Filter();

		Filter() { }

		GraphicsDevice device;
		Effect effect;
		VertexBuffer vb;
		VertexDeclaration VertexPositionTextureDecl = VertexPositionTexture.VertexDeclaration;
		VertexDeclaration VertexPositionColorDecl = VertexPositionColor.VertexDeclaration;
		/// <summary>
		/// Viewport size captured in LoadContent; every working target size and pixel-step
		/// parameter is derived from it.
		/// </summary>
		int width,height;
		/// <summary>
		/// Working targets for DrawBloom; with integer division a 1280x720 viewport gives 640x360
		/// and 320x180.
		/// </summary>
		RenderTarget2D rt_half;
		RenderTarget2D rt_quarter;
		RenderTarget2D rt_quarter2;
		RenderTarget2D backBuffer;

		/// <summary>
		/// フィルターの初期化
		/// </summary>
		public void LoadContent(GraphicsDevice device, ContentManager content, RenderTarget2D backBuffer)
		{
			this.device = device;
			this.backBuffer = backBuffer;

			effect = content.Load<Effect>("shader\\Filter");
			width = device.Viewport.Width;
			height = device.Viewport.Height;

			// フルスクリーン描画ようのVB設定
			VertexPositionTexture[] points = new VertexPositionTexture[4];
			// Vertex index is y*2+x, giving top-left, top-right, bottom-left, bottom-right, which
			// the triangle strip turns into two triangles covering clip space from (-1,1) to
			// (1,-1) with UV running 0..1 top-down.
			for (int y = 0; y < 2; y++)
			{
				for (int x = 0; x < 2; x++)
				{
					points[y * 2 + x].Position = new Vector3(x * 2 - 1, 1 - y * 2, 0);
					points[y * 2 + x].TextureCoordinate = new Vector2(x, y);
				}
			}
			vb = new VertexBuffer(device, typeof(VertexPositionTexture), points.Length, BufferUsage.WriteOnly);
			vb.SetData(points);

			//レンダーターゲットの定義
			rt_half = new RenderTarget2D(device, width / 2, height / 2, false, SurfaceFormat.Color, DepthFormat.Depth24);
			rt_quarter = new RenderTarget2D(device, width / 4, height / 4, false, SurfaceFormat.Color, DepthFormat.Depth24);
			rt_quarter2 = new RenderTarget2D(device, width / 4, height / 4, false, SurfaceFormat.Color, DepthFormat.Depth24);			
		}

		/// <summary>
		/// Resets the shared quad, the technique, white diffuse and an identity UV transform (scale
		/// 1, offset 0); DrawFrame does part of this by hand and leaves DiffuseColor as it was.
		/// </summary>
		void SetDefaultState()
		{
			//vbセット
			device.SetVertexBuffer(vb);
			effect.CurrentTechnique = effect.Techniques["Filter"];
			effect.Parameters["DiffuseColor"].SetValue(new Vector4(1, 1, 1, 1));
			effect.Parameters["TransformUV"].SetValue(new Vector4(1, 1, 0, 0));
		}

		/// <summary>
		/// Takes a rectangle in screen fractions with y downward and maps it to clip space: left
		/// 0.9 and width 0.1 give clip x from 0.8 to 1.0. Depth is set to 0 for the BltColDepth
		/// pass.
		/// </summary>
		void DrawTrim(float left, float top, float width, float height)
		{
			VertexPositionTexture[] points = new VertexPositionTexture[4];
			for (int y = 0; y < 2; y++)
			{
				for (int x = 0; x < 2; x++)
				{
					float lx = left + x * width;
					float ly = top + y * height;
					points[y * 2 + x].Position = new Vector3(lx * 2 - 1, 1 - ly * 2, 0);
					points[y * 2 + x].TextureCoordinate = new Vector2(0, 0);
				}
			}
			effect.Parameters["Depth"].SetValue(0f);
			effect.CurrentTechnique.Passes["BltColDepth"].Apply();
			device.DrawUserPrimitives(PrimitiveType.TriangleStrip, points, 0, 2);
		}

		/// <summary>
		/// 画面外を黒い板で見えなくする（額縁でくり抜いたようにみえる）
		/// </summary>
		public void DrawTrimArea(float trim_width, float trim_height)
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.TrimArea);
			effect.Parameters["DiffuseColor"].SetValue(new Vector4(0, 0, 0, 0));

			// The left and right bars span the full height, and the top and bottom bars fill only
			// the gap between them, so no area is drawn twice. With trim_width 0.1 the top bar
			// covers x 0.1 to 0.9.
			DrawTrim(0, 0, trim_width, 1);
			DrawTrim(1 - trim_width, 0, trim_width, 1);
			DrawTrim(trim_width, 0, 1 - trim_width * 2, trim_height);
			DrawTrim(trim_width, 1 - trim_height, 1 - trim_width * 2, trim_height);
		}

		/// <summary>
		/// Same mapping as DrawTrim, but shifted up and left by 0.5/width of the screen; doubled
		/// into clip space that is 1/width, which is half a pixel because clip space spans two
		/// units.
		/// </summary>
		void DrawShade(float left, float top, float width, float height)
		{
			VertexPositionTexture[] points = new VertexPositionTexture[4];
			for (int y = 0; y < 2; y++)
			{
				for (int x = 0; x < 2; x++)
				{
					float lx = left + x * width - 0.5f / this.width;
					float ly = top + y * height - 0.5f / this.height;
					points[y * 2 + x].Position = new Vector3(lx * 2 - 1, 1 - ly * 2, 0);
					points[y * 2 + x].TextureCoordinate = new Vector2(0, 0);
				}
			}
			effect.CurrentTechnique.Passes["BltCol"].Apply();
			device.DrawUserPrimitives(PrimitiveType.TriangleStrip, points, 0, 2);
		}

		/// <summary>
		/// セーフエリア(テレビに映っている領域)外を黒くする
		/// </summary>
		public void DrawSafeArea(float safe_width, float safe_height)
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Alpha);
			// Partly transparent black under the Alpha state, so the margin is darkened rather
			// than covered.
			effect.Parameters["DiffuseColor"].SetValue(new Vector4(0, 0, 0, 0.5019608f));

			DrawShade(0, 0, safe_width, 1);
			DrawShade(1 - safe_width, 0, safe_width, 1);
			DrawShade(safe_width, 0, 1 - safe_width * 2, safe_height);
			DrawShade(safe_width, 1 - safe_height, 1 - safe_width * 2, safe_height);
		}

		/// <summary>
		/// パーセントでセーフエリアを狭める
		/// </summary>
		public void DrawSafeArea(float percent)
		{
			// Converts a kept percentage into a margin on each side: 90 gives (100-90)/100/2 =
			// 0.05 on every edge.
			DrawSafeArea((100-percent) / 100 / 2, (100-percent) / 100 / 2);
		}

		public void DrawFade(float fade)
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Alpha);

			// Positive fade blends toward white and negative fade toward black, with strength
			// |fade|; zero gives black at alpha 0.
			float f = fade > 0 ? 1 : 0;
			effect.Parameters["DiffuseColor"].SetValue(new Vector4(f, f, f, Math.Abs(fade)));
			DrawShade(0, 0, 1, 1);
		}

		public void DrawFrame(float fade, float edge)
		{
			//vbセット
			device.SetVertexBuffer(vb);
			effect.CurrentTechnique = effect.Techniques["Filter"];
			effect.Parameters["TransformUV"].SetValue(new Vector4(1, 1, 0, 0));
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Alpha);

			// Each strip runs from fade alpha at the screen edge to zero inward over edge screen
			// fractions; the corners are covered by both a vertical and a horizontal strip.
			var black = new Color(0, 0, 0, fade);
			var bnone = new Color(0, 0, 0, 0);
			float e = edge;
			DrawShadeG(0, 0, e, 1, black, bnone, black, bnone);
			DrawShadeG(1 - e, 0, e, 1, bnone, black, bnone, black);
			DrawShadeG(0, 0, 1, e, black, black, bnone, bnone);
			DrawShadeG(0, 1 - e, 1, e, bnone, bnone, black, black);
		}

		/// <summary>
		/// Colors follow the vertex order top-left, top-right, bottom-left, bottom-right, so
		/// DrawFrame's left strip is black on its outer, left vertices.
		/// </summary>
		void DrawShadeG(float left, float top, float width, float height,Color ltColor,Color rtColor,Color lbColor,Color rbColor)
		{
			var points = new VertexPositionColor[4];
			for (int y = 0; y < 2; y++)
			{
				for (int x = 0; x < 2; x++)
				{
					float lx = left + x * width - 0.5f / this.width;
					float ly = top + y * height - 0.5f / this.height;
					points[y * 2 + x].Position = new Vector3(lx * 2 - 1, 1 - ly * 2, 0);
				}
			}
			points[0].Color = ltColor;
			points[1].Color = rtColor;
			points[2].Color = lbColor;
			points[3].Color = rbColor;
			effect.CurrentTechnique.Passes["BltColG"].Apply();
			device.DrawUserPrimitives(PrimitiveType.TriangleStrip, points, 0, 2);
		}

		public void DrawNoise(float rate)
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Alpha);

			// Draws straight to the device back buffer while sampling the scene target;
			// FilterParam carries one pixel's size in UV, 1/width and 1/height.
			device.SetRenderTarget(null);
			effect.Parameters["FilterParam"].SetValue(new Vector4(1.0f / width, 1.0f / height, 1.0f, 1.0f));
			effect.Parameters["Rate"].SetValue(rate);
			effect.Parameters["Texture"].SetValue(backBuffer);
			effect.CurrentTechnique.Passes["Noise"].Apply();
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
		}

		public void DrawBlur(Vector3 velocity)
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Default);

			device.SetRenderTarget(null);
			// Only X and Y of velocity are passed; Z is not read.
			effect.Parameters["FilterParam"].SetValue(new Vector4(velocity.X, velocity.Y, 1.0f, 1.0f));
			effect.Parameters["Texture"].SetValue(backBuffer);
			effect.CurrentTechnique.Passes["DirBlur"].Apply();
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
		}

		void DrawBackBuffer(Texture2D tex, string pass, float delta)
		{
			DrawBackBuffer(tex, pass, delta, 1.0f);
		}

		/// <summary>
		/// The UV transform takes tscale as the scale and delta texels as the offset, divided by
		/// the source size: delta 1 on a 320-wide target gives 1/320.
		/// </summary>
		void DrawBackBuffer(Texture2D tex, string pass, float delta, float tscale)
		{
			effect.Parameters["Texture"].SetValue(tex);
			effect.Parameters["TransformUV"].SetValue(new Vector4(tscale, tscale, delta / tex.Width, delta / tex.Height));
			effect.CurrentTechnique.Passes[pass].Apply();
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
		}

		void DrawBackBufferTrim(Texture2D tex, string pass, float delta)
		{
			// Samples a centered window that drops 32 pixels at the top and bottom and keeps the
			// screen aspect. At 1280x720 frame_height is 656 and frame_width is about 1166.2, so
			// the scale is 656/720, about 0.911, on both axes. The offset is 32/720, about 0.044,
			// on both, which equals (1 - 0.911)/2 and keeps the window centered.
			int trim_pixel = 32;
			float width = backBuffer.Width;
			float height = backBuffer.Height;
			float frame_height = height - trim_pixel * 2;
			float frame_width = frame_height * width / height;
			effect.Parameters["Texture"].SetValue(tex);
			effect.Parameters["TransformUV"].SetValue(new Vector4(
				frame_width / width, frame_height / height,
				trim_pixel / height + delta / tex.Width, trim_pixel / height + delta / tex.Height));
			effect.CurrentTechnique.Passes[pass].Apply();
			device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
		}

		/// <summary>
		/// ブルーム付きシーンを生成
		/// </summary>
		public void DrawBloom()
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Default);

			//輝度抽出＆ソースシーンを1/4に縮小
			device.SetRenderTarget(rt_quarter);
			// The BltQ pass reads the scene into the quarter target; the first two FilterParam
			// values are two full-screen pixels in UV.
			effect.Parameters["FilterParam"].SetValue(new Vector4(2.0f / width, 2.0f / height, 1.2f, 4.0f));
			DrawBackBuffer(backBuffer, "BltQ", 0.0f);

			//1/4サイズのブルームをぼかす
			device.SetRenderTarget(rt_quarter2);
			// The step doubles to 4/width for the blur, which reads the quarter target written
			// just before.
			effect.Parameters["FilterParam"].SetValue(new Vector4(4.0f / width, 4.0f / height, 1.2f, 4.0f));
			DrawBackBuffer(rt_quarter, "Bloom2", 0.0f);

			//1/2サイズに拡大
			device.SetRenderTarget(rt_half);
			// Enlarges to half size with a one-texel offset measured on the quarter source.
			DrawBackBuffer(rt_quarter2, "Blur", 1.0f);

			//Fog合成
			device.SetRenderTarget(null);
			// OrgTexture must point at the scene before the composite; the Blur2 pass then draws
			// to the back buffer through the trimmed window.
			effect.Parameters["OrgTexture"].SetValue(backBuffer);
			DrawBackBufferTrim(rt_half, "Blur2", 0.0f);
		}

		/// <summary>
		/// フィルターを展開しない
		/// </summary>
		public void DrawLastRenderScreen()
		{
			SetDefaultState();
			Utility.RenderStateManager.SetRenderState(Utility.MyRenderState.Default);
			
			device.SetRenderTarget(null);
			// Plain copy of the scene to the back buffer with a half-texel UV offset.
			DrawBackBuffer(backBuffer, "Blt", 0.5f);
		}
	}
}
