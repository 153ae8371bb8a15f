/*
 * Sets GPU blend, depth and cull states from one packed MyRenderState value. The last value is
 * cached so that only the parts that differ reach the GraphicsDevice. Initialize must run first:
 * it stores the device and puts it into the state that matches the cached value. SetRenderState
 * compares the requested value with the cache and reassigns only the blend, depth or cull field
 * that changed.
 */
namespace Utility
{
    using Microsoft.Xna.Framework.Graphics;

    public class RenderStateManager
    {
        /// <summary>
        /// Null until Initialize runs, so any SetRenderState call that changes state requires
        /// Initialize first.
        /// </summary>
        private static GraphicsDevice device;
        /// <summary>
        /// Assumed to match the device; device states assigned outside this class are not tracked
        /// here.
        /// </summary>
        private static MyRenderState CurrentState;

        public static void Initialize(GraphicsDevice device)
        {
            RenderStateManager.device = device;
            // Opaque is 0, the same packed value as Default, so the three assignments below agree
            // with the cache.
            CurrentState = MyRenderState.Opaque;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
        }

        public static void SetRenderState(MyRenderState state)
        {
            // Set bits mark the fields that differ. From SolidCull (8|64=72) to Arrow (2|16=18),
            // changed is 90, and 90 touches the blend, depth and cull masks.
            MyRenderState changed = state ^ CurrentState;
            if (changed != 0)
            {
                if ((changed & MyRenderState.BlendModeMask) != 0)
                {
                    // Only blend values 0 to 4 have cases. Reserved values 5 to 7 leave the device
                    // blend state untouched while the cache still records them.
                    switch (state & MyRenderState.BlendModeMask)
                    {
                        case MyRenderState.Opaque:
                            device.BlendState = BlendState.Opaque;
                            break;

                        case MyRenderState.Translucent:
                            device.BlendState = BlendState.NonPremultiplied;
                            break;

                        case MyRenderState.AlphaBlend:
                            device.BlendState = BlendState.AlphaBlend;
                            break;

                        case MyRenderState.Additive:
                            device.BlendState = BlendState.Additive;
                            break;

                        case MyRenderState.Subtractive:
                            // A new object is built on each switch into Subtractive. Color becomes
                            // destination minus source scaled by source alpha, and the alpha
                            // function keeps its default.
                            device.BlendState = new BlendState { 
                                ColorBlendFunction = BlendFunction.ReverseSubtract, 
                                ColorSourceBlend = Blend.SourceAlpha,
                                ColorDestinationBlend = Blend.One, 
                                AlphaSourceBlend = Blend.SourceAlpha,
                                AlphaDestinationBlend = Blend.One
                            };
                            break;
                    }
                }
                if ((changed & MyRenderState.DepthBufferMask) != 0)
                {
                    // DepthReserved (24) has no case, so the device keeps its previous depth
                    // state.
                    switch (state & MyRenderState.DepthBufferMask)
                    {
                        case MyRenderState.DepthDisable:
                            device.DepthStencilState = DepthStencilState.None;
                            break;

                        case MyRenderState.DepthEnable:
                            device.DepthStencilState = DepthStencilState.Default;
                            break;

                        case MyRenderState.DepthTestButNoWrites:
                            device.DepthStencilState = DepthStencilState.DepthRead;
                            break;
                    }
                }
                if ((changed & MyRenderState.CullModeMask) != 0)
                {
                    // CullModeReserved (96) has no case, so the rasterizer state stays as it was.
                    switch (state & MyRenderState.CullModeMask)
                    {
                        case MyRenderState.CullModeNone:
                            device.RasterizerState = RasterizerState.CullNone;
                            break;

                        case MyRenderState.CullModeCW:
                            device.RasterizerState = RasterizerState.CullClockwise;
                            break;

                        case MyRenderState.CullModeCCW:
                            device.RasterizerState = RasterizerState.CullCounterClockwise;
                            break;
                    }
                }
                // The cache takes the full requested value, including any reserved bits, but is
                // updated only when something differed.
                CurrentState = state;
            }
        }

        public static void DrawFillMode(FillModeDraw fm_draw, bool isWireframe)
        {
            // The callback draws with whatever state is already set on the device.
            fm_draw();
        }
    }
}
