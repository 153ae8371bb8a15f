/*
 * Enumeration with five coordinate kinds, numbered zero to four in order.
 */
namespace MySystem
{
	public enum CoordinateType
	{
		Cube,
		OrthoX,
		OrthoY,
		OrthoZ,
		Dice,
	};
}
