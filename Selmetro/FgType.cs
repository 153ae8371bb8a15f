/*
 * Enumeration of fifteen foreground kinds, with none first at zero.
 */
namespace Selmetro
{
	enum FgType
	{
		none,
		ringA16,
		ringB16,
		ringC16,
		ringD16,
		ringE16,
		cross,
		cubes,
		waveX,
		waveY ,
		waveZ ,
		ringA8,
		ringB8,
		ringC8,
		face
	}
}
