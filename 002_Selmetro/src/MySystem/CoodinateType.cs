namespace MySystem
{
	/// <summary>
	/// Mapping modes for coordinates.
	/// </summary>
	public enum CoodinateType
	{
		Cube,
		OrthoX,
		OrthoY,
		OrthoZ,
		Dice,
	};
}
