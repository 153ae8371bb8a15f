/*
 * Enumeration of 35 box kinds: check, dots, tile, stripe and seal variants plus a few single
 * kinds.
 */
namespace Selmetro
{
	enum BoxType
	{
		check0,
		check1,
		check2,
		check3,
		check4,
		check01,
		check02,
		check03,
		check04,
		check12,
		check13,
		check14,
		check23,
		check24,
		check34,
		dots0,
		dots1,
		dots2,
		dots3,
		dots4,
		dots5,
		tile0,
		tile1,
		tile2,
		cards,
		dice,
		rubik,
		stripe0,
		stripe1,
		stripe01,
		seal0,
		seal1,
		seal2,
		seal3,
		cardsWB,
	};
}
