using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Selmetro.Tests
{
    [Collection("Game")]
    public class EffectTests
    {
        readonly GameFixture game;

        public EffectTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Every effect the code loads, with the technique and passes it names, each pass applied
        /// with the parameters set as the code sets them (value types included) and drawn, which
        /// compiles and links its GLSL. Filter's Blt keeps the texture the right way up.
        /// </summary>
        [Fact]
        public void EveryEffectLoadsAndDrawsEachPass()
        {
            var effects = new Dictionary<string, string[]>
            {
                { @"Utility\Basic2D", new[] { "Basic2D", "Blt", "HeightNormal", "BltTexVC" } },
                { @"shader\Filter", new[] { "Filter", "Blt", "BltQ", "Bloom2", "Blur", "Blur2", "BltCol", "BltColG", "BltColDepth", "Noise", "DirBlur" } },
                { @"shader\Edge", new[] { "RenderEdge", "Draw", "DrawNoPointLight", "DrawHeight" } },
                { @"shader/Paper", new[] { "RenderPaper", "DrawPaper" } },
                { @"shader\Ball", new[] { "RenderBall", "DrawBall", "DrawBallHeight", "DrawTex", "DrawSpark", "DrawSky" } },
            };
            game.Do(() =>
            {
                GraphicsDevice device = game.Game.GraphicsDevice;
                var content = new ContentManager(game.Game.Services, game.Game.Content.RootDirectory);
                var texture = new Texture2D(device, 1, 2);
                texture.SetData(new[] { Color.Red, Color.Blue });
                var cube = new TextureCube(device, 1, false, SurfaceFormat.Color);
                var target = new RenderTarget2D(device, 1, 2);
                Utility.RenderStateManager.Initialize(device);
                var values = new Dictionary<string, object>
                {
                    { "Texture", texture }, { "OrgTexture", texture }, { "ColorTexture", texture }, { "CausticsTexture", texture },
                    { "ShadowMapTexture", texture }, { "BallBrightTexture", texture }, { "CubeTexture", cube },
                    { "Worlds", new Matrix[MySystem.EdgeShape.MaxInstanceCount] }, { "PointLightPosition", new Vector4[4] },
                    { "PointLightColor", new Vector3[4] }, { "BallPosition", new Vector4[4] }, { "BallPositionSMV", new Vector4[4] },
                    { "BallColor", new Vector4[4] }, { "CameraPosition", Vector3.One }, { "AmbientColor", Vector3.One },
                    { "DirLightVector", Vector3.Up }, { "DirLightColor", Vector3.One }, { "VertexCount", 3 },
                    { "TransformUV", new Vector4(1, 1, 0, 0) }, { "NormalScale", 1f }, { "Rate", 0.5f }, { "Depth", 0f }, { "BevelEnable", 1f },
                };
                foreach (var e in effects)
                {
                    Effect effect = content.Load<Effect>(e.Key);
                    effect.CurrentTechnique = effect.Techniques[e.Value[0]];
                    foreach (EffectParameter p in effect.Parameters)
                    {
                        object v;
                        if (!values.TryGetValue(p.Name, out v))
                            v = p.ParameterClass == EffectParameterClass.Matrix ? (object)Matrix.Identity : Vector4.One;
                        if (v is Matrix) p.SetValue((Matrix)v);
                        else if (v is Vector4) p.SetValue((Vector4)v);
                        else if (v is Vector3) p.SetValue((Vector3)v);
                        else if (v is float) p.SetValue((float)v);
                        else if (v is int) p.SetValue((int)v);
                        else if (v is Matrix[]) p.SetValue((Matrix[])v);
                        else if (v is Vector4[]) p.SetValue((Vector4[])v);
                        else if (v is Vector3[]) p.SetValue((Vector3[])v);
                        else p.SetValue((Texture)v);
                    }
                    for (int i = 1; i < e.Value.Length; i++)
                    {
                        device.SetRenderTarget(target);
                        effect.CurrentTechnique.Passes[e.Value[i]].Apply();
                        device.DrawUserPrimitives(PrimitiveType.TriangleStrip, new[]
                        {
                            new VertexPositionColorTexture(new Vector3(-1, 1, 0), Color.White, new Vector2(0, 0)),
                            new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, new Vector2(1, 0)),
                            new VertexPositionColorTexture(new Vector3(-1, -1, 0), Color.White, new Vector2(0, 1)),
                            new VertexPositionColorTexture(new Vector3(1, -1, 0), Color.White, new Vector2(1, 1)),
                        }, 0, 2);
                        device.SetRenderTarget(null);
                        if (e.Key == @"shader\Filter" && e.Value[i] == "Blt")
                        {
                            var pixels = new Color[2];
                            target.GetData(pixels);
                            Assert.Equal(new[] { Color.Red, Color.Blue }, pixels);
                        }
                    }
                }
                content.Dispose();
                target.Dispose();
                texture.Dispose();
                cube.Dispose();
            });
        }
    }
}
