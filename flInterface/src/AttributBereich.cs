/*
 * Two areas numbered from 1, so the enum's default value 0 is not a named member.
 */
namespace flInterface
{
	public enum AttributBereich
	{
		Flüchtlinge = 1,
		Unterkünfte,
	}
}
