/*
 * Two delegate types for parameterless callbacks that return nothing.
 */
namespace Selmetro
{
	public delegate void DrawSceneObject();
	public delegate void UpdateCubeTextureDraw();
}
