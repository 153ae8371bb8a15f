/*
 * Delegate type for a parameterless callback that returns nothing.
 */
namespace MySystem
{
	public delegate void ChangePlayerPadIndex();
}
