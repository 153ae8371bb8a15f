namespace Utility
{
	/// <summary>
	/// デバイス設定
	/// </summary>
	public enum MyRenderState : uint
	{
		// State of alpha blending effect
		Opaque = 0u,
		/// <summary>
		/// Blend modes take the low three bits, values 0 to 7.
		/// </summary>
		Translucent,
		AlphaBlend,
		Additive,
		Subtractive,
		BlendReserved1,
		BlendReserved2,
		BlendReserved3,
		BlendModeMask = 7u,
		// State of depth buffer
		DepthDisable = 0u,
		DepthEnable = 8u,
		DepthTestButNoWrites = 16u,
		DepthReserved = 24u,
		DepthBufferMask = 24u,
		// Culling state of rendering
		CullModeNone = 0u,
		CullModeCW = 32u,
		CullModeCCW = 64u,
		CullModeReserved = 96u,
		CullModeMask = 96u,
		// Combinations used by the drawing code
		Default = Opaque | DepthDisable | CullModeNone,
		Alpha = Translucent | DepthDisable | CullModeNone,
		TrimArea = Opaque | DepthDisable | CullModeNone,
		SolidCull = Opaque | DepthEnable | CullModeCCW,
		BallRender = Opaque | DepthEnable | CullModeCCW,
		Arrow = AlphaBlend | DepthTestButNoWrites | CullModeNone,
		PaperCondition = Opaque | DepthEnable | CullModeNone,
	}
}
