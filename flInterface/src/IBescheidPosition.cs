/*
 * Describes a fee position of an IGebührenOrdnung: amount, several status and cost fields, age,
 * room and family conditions, and the BerechnungArt used as its calculation basis.
 */
namespace flInterface
{
    public interface IBescheidPosition : IDBObjekt
    {
        IGebührenOrdnung GebOrdnung { get; set; }
        string Name { get; set; }
        double? Betrag { get; set; }
        string Betriebskosten { get; set; }
        string Art { get; set; }
        string Status { get; set; }
        string GebStatus { get; set; }
        string KostenTraeger { get; set; }

        /// <summary>
        /// Nullable, so a missing value is null and is distinct from 0.
        /// </summary>
        int? MaxAlter { get; set; }
        int? RaumBelegung { get; set; }

        bool FamVorstand { get; set; }
        int? FamPos { get; set; }
        int? KindPos { get; set; }
        int? ErwPos { get; set; }
        int? FamGröße { get; set; }
        int? ErwZahl { get; set; }
        FamilienZugehörigkeit Familie { get; set; }

        /// <summary>
        /// Typed as BerechnungArt, whose value 0 is None.
        /// </summary>
        BerechnungArt Berechnung { get; set; }

        string FremdKassenzeichen { get; set; }
    }
}
