namespace Utility
{
    /// <summary>
    /// DrawFillModeで描画するときのデリゲート<br/>
    /// Delegate for DrawFillMode
    /// </summary>
    public delegate void FillModeDraw();
}
