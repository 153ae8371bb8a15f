/*
 * Enumeration of nine expression kinds, with Neutral first at zero.
 */
namespace Selmetro
{
	public enum ExpressionSet
	{
		Neutral,
		Smile,
		Laughing,
		Angry,
		Sad,
		Confused,
		Shocked,
		Ignore,
		Sleeping,
	}
}
