/*
 * Type of IBescheidPosition.Familie; Alle has value 0, the enum's default.
 */
namespace flInterface
{
    public enum FamilienZugehörigkeit
    {
        Alle,
        Familien,
        Einzelpersonen
    }
}
