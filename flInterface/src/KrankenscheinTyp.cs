/*
 * Defines KrankenscheinTyp with four values numbered 1 to 4, so default(KrankenscheinTyp) is 0 and
 * matches none of them.
 */
namespace flInterface
{
	public enum KrankenscheinTyp
	{
		Krankenschein = 1,
		Hebamme = 2,
		Krankenhaus = 3,
		KostenÜbernahme = 4
	}
}
