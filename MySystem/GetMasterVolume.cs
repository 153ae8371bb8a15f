/*
 * Delegate type for a parameterless callback that returns a float.
 */
namespace MySystem
{
	public delegate float GetMasterVolume();
}
