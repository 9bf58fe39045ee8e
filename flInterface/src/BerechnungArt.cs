/*
 * Calculation kinds for IBescheidPosition; None is 0 and the default, and the others pair a basis
 * with Betten or Belegung.
 */
namespace flInterface
{
    public enum BerechnungArt
    {
        None,
        Fläche_Betten,
        Person,
        Raum_Betten,
        FlächeNetto_Betten,
        Fläche_Belegung,
        Raum_Belegung,
        FlächeNetto_Belegung,
    }
}
