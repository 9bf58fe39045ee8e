/*
 * Names form kinds with the numbers 0 to 19, each used by exactly one primary name, plus aliases
 * that reuse them.
 */
namespace flInterface
{
    public enum FormularArt
    {
        Alle,
        Formular,
        Mailvorlage,
        FluechtlingsFormular,
        ExportVorlage,
        KassenExport,
        Statistik_Flüchtlinge,
        Statistik_Krankenscheine,
        Statistik_Krankenscheine2,
        Statistik_Krankenscheine3,
        Statistik_Krankenscheine4,
        Statistik_Widersprüche,
        Statistik_Arbeit,
        /// <summary>
        /// Skips to 15, so Statistik_Sollstellungen gets 16, while DVJob and RaumFormular below
        /// fill 13 and 14.
        /// </summary>
        Statistik_Finanzen = 15,
        Statistik_Sollstellungen,
        DVJob = 13,
        RaumFormular,
        SonstigerCode = 17,
        UnterkunftFormular,
        Sollstellung,
        /// <summary>
        /// Names under which the program asks for the kinds above.
        /// </summary>
        Unbestimmt = Alle,
        /// <summary>
        /// Several aliases can share one target, so Formular (1) is also reached as Dokument, BIS
        /// and Bewohnerliste.
        /// </summary>
        Email = Mailvorlage,
        Dokument = Formular,
        BIS = Formular,
        Bewohnerliste = Formular,
        Schreiben = FluechtlingsFormular,
        BriefA4 = FluechtlingsFormular,
        Serienbrief = FluechtlingsFormular,
        Tabelle = ExportVorlage,
        Zimmer = RaumFormular,
        Unterkunft = UnterkunftFormular,
    }
}
