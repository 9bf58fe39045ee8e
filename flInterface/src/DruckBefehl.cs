/*
 * Names the print jobs, numbered 0 to 28 in declaration order, plus alternate spellings that share
 * those numbers.
 */
namespace flInterface
{
    public enum DruckBefehl
    {
        SprachKursBedarf,
        WerImKurs,
        SprachInteressen,
        Belegung,
        BelegungKompakt,
        BelegungsListe,
        KontrollListe,
        FehlBeleger,
        AuslaufendeUnterkünfte,
        BelegungsTage,
        HaftungsFälle,
        UnterbringungsHistorie,
        MitbewohnerÜbersicht,
        EtagenPläne,
        RaumListe,
        ZählerStände,
        Anwesenheit,
        Statistik,
        Gespraeche,
        BestellListe,
        FälligePrüfungen,
        LagerÜbersicht,
        FlüchtlingMaterial,
        TeilnehmerListe,
        GesprächsStatistik,
        LetzterKontakt,
        MaterialVerbleib,
        CheckListe,
        Vorgaenge,
        /// <summary>
        /// Aliases copy existing values, so Sprachkursbedarf equals SprachKursBedarf (0) and takes
        /// no new number; inserting a member above would shift every later number.
        /// </summary>
        Sprachkursbedarf = SprachKursBedarf,
        Sprachinteressen = SprachInteressen,
        Belegungsliste = BelegungsListe,
        Gespräche = Gespraeche,
        Checklisten = CheckListe,
        Vorgänge = Vorgaenge,
    }
}
