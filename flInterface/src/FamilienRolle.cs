/*
 * Family role of a person; Unbekannt has value 0, the enum's default.
 */
namespace flInterface
{
    public enum FamilienRolle
    {
        Unbekannt,
        Eltern,
        Kind,
        Sonstige
    }
}
