/*
 * Body regions with fixed numeric codes; Other and Others are the same value, 50.
 */
namespace LanleLio
{
	public enum BodyPart
	{
		None = 0,
		ChestWall = 1,
		Abdomen = 2,
		Genitourinay = 3,
		Anus = 6,
		Head = 7,
		NoseAndMouth = 8,
		NeckAndBack = 10,
		RightFoot = 11,
		EarAndEye = 12,
		UpperLimb = 13,
		LowerLimb = 14,
		Body = 15,
		BirthDefect = 16,
		Eye = 17,
		Other = 50,
		Others = 50
	}
}
