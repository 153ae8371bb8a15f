/*
 * Delegate type for a callback taking one int index and returning nothing.
 */
namespace MySystem
{
	public delegate void ChangeSignedInAvatar( int index );
}
