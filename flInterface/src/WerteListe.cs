/*
 * Defines the integer codes that identify value lists and field editor types. Zero and the
 * negative codes name built-in data and editor types. The positive codes 1 to 37 name fixed
 * dropdown lists, and codes from UserMin upward are left for user-defined lists. Wertelisten and
 * Werteliste give some of these codes further names, and Dyn_Werte exposes six of the negative
 * type codes as enum members. Every alias is defined from the WerteListe constant, so all the
 * names for a code keep the same value.
 */
namespace flInterface
{
    /// <summary>
    /// Being abstract and holding only constants, this class is never instantiated itself.
    /// </summary>
    public abstract class WerteListe
    {
        // Interne Konstante
        public const int tString = 0;
        /// <summary>
        /// The data type codes count down from tString at 0 to tText at -5, which keeps them apart
        /// from the positive list numbers.
        /// </summary>
        public const int tDatum = -1;
        public const int tInteger = -2;
        public const int tWährung = -3;
        public const int tBoolean = -4;
        public const int tText = -5;
        // Interne Editor-Typen
        public const int tAutoCombo = -6;
        /// <summary>
        /// The editor types continue the same downward sequence, from tAutoCombo at -6 to tEMail at
        /// -10, so each code stays unique across both groups.
        /// </summary>
        public const int tKommazahl = -7;
        public const int tAutoIncrement = -8;
        public const int tStringRO = -9;
        public const int tEMail = -10;

        // Fix für Dropdown definierte Listen
        public const int Nationalitaet = 1;
        /// <summary>
        /// The fixed list numbers run without gaps from Nationalitaet at 1 to UnterkunftAnbieterArt
        /// at 37.
        /// </summary>
        public const int SprachNiveau = 2;
        public const int Abschluesse = 3;
        public const int Sprachen = 4;
        public const int SelbstEinschaetzung = 5;
        public const int PersonenStatus = 6;
        public const int AbgangsGruende = 7;
        public const int BildungArt = 8;
        public const int BildungTyp = 9;
        public const int Rolle = 10;
        public const int FluechtlingStatus = 11;
        public const int Religion = 12;
        public const int Antraege = 13;
        public const int FamilienStand = 14;
        public const int FamilieIn = 15;
        public const int Ethnie = 16;
        public const int AufenthaltsTitel = 17;
        public const int StadtTeil = 18;
        public const int UnterkunftsArt = 19;
        public const int ArbeitsgelegenheitArt = 20;
        public const int KursBezeichnung = 21;
        public const int AdressKategorien = 22;
        public const int FinanzKategorien = 23;
        public const int KrankenKategorien = 24;
        public const int MaterialStatus = 25;
        public const int MaterialPrüfArt = 26;
        public const int DokumentKategorie = 27;
        public const int GesprächKategorie = 28;
        public const int ProtokollKategorie = 29;
        public const int KostenTräger = 30;
        public const int SchutzLabel = 31;
        public const int WiderspruchKategorien = 32;
        public const int BetriebskostenArt = 33;
        public const int GebührenStatus = 34;
        public const int ZählerArt = 35;
        public const int UnterkunftÜberlassung = 36;
        /// <summary>
        /// A further fixed list would take 38; the numbers up to 99 all stay below UserMin.
        /// </summary>
        public const int UnterkunftAnbieterArt = 37;

        // Ab hier benutzerdefinierte Listen
        public const int UserMin = 100;
    }

    /// <summary>
    /// Names under which the data layer addresses the lists of WerteListe.
    /// </summary>
    public static class Wertelisten
    {
        /// <summary>
        /// Each alias is taken from the WerteListe constant rather than written as a literal, so
        /// changing a number there changes it here as well.
        /// </summary>
        public const int Nationalität = WerteListe.Nationalitaet;
        public const int Niveau = WerteListe.SprachNiveau;
        public const int Abschluss = WerteListe.Abschluesse;
        public const int Sprache = WerteListe.Sprachen;
        /// <summary>
        /// Schulung stands for the SelbstEinschaetzung list, number 5, even though the names
        /// differ.
        /// </summary>
        public const int Schulung = WerteListe.SelbstEinschaetzung;
        public const int PersonenStatus = WerteListe.PersonenStatus;
        public const int Abgangsgrund = WerteListe.AbgangsGruende;
        public const int BildungsArt = WerteListe.BildungArt;
        public const int BildungsTyp = WerteListe.BildungTyp;
        public const int Funktion = WerteListe.Rolle;
        public const int FluechtlingsStatus = WerteListe.FluechtlingStatus;
        public const int Religion = WerteListe.Religion;
        /// <summary>
        /// Vorgaenge stands for the Antraege list, number 13.
        /// </summary>
        public const int Vorgaenge = WerteListe.Antraege;
        public const int Familienstand = WerteListe.FamilienStand;
        public const int FamilieIn = WerteListe.FamilieIn;
        public const int Ethnie = WerteListe.Ethnie;
        public const int AufenthaltsTitel = WerteListe.AufenthaltsTitel;
        public const int Stadtteil = WerteListe.StadtTeil;
        public const int UnterkunftsArt = WerteListe.UnterkunftsArt;
        public const int ArbeitsgelegenheitArt = WerteListe.ArbeitsgelegenheitArt;
        public const int KursBezeichnung = WerteListe.KursBezeichnung;
        public const int AdressKategorie = WerteListe.AdressKategorien;
        public const int FinanzKategorie = WerteListe.FinanzKategorien;
        public const int KrankenscheinKategorie = WerteListe.KrankenKategorien;
        public const int MaterialStatus = WerteListe.MaterialStatus;
        public const int MaterialPrüfungArt = WerteListe.MaterialPrüfArt;
        public const int DokumentKategorie = WerteListe.DokumentKategorie;
        public const int GesprächKategorie = WerteListe.GesprächKategorie;
        public const int ProtokollKategorie = WerteListe.ProtokollKategorie;
        public const int KostenTraeger = WerteListe.KostenTräger;
        /// <summary>
        /// AufenthaltsTitelSchutz is the SchutzLabel list, 31, not the AufenthaltsTitel list, 17.
        /// </summary>
        public const int AufenthaltsTitelSchutz = WerteListe.SchutzLabel;
        public const int WiderspruchKategorie = WerteListe.WiderspruchKategorien;
        public const int BetriebskostenArten = WerteListe.BetriebskostenArt;
        public const int GebührenStatus = WerteListe.GebührenStatus;
        public const int Zaehler = WerteListe.ZählerArt;
        public const int Überlassung = WerteListe.UnterkunftÜberlassung;
        public const int AnbieterArt = WerteListe.UnterkunftAnbieterArt;
    }

    /// <summary>
    /// Names under which the refugee placeholders address the lists of WerteListe.
    /// </summary>
    public static class Werteliste
    {
        /// <summary>
        /// This set names only six of the lists, each under an upper-case name.
        /// </summary>
        public const int NATIONALITAET = WerteListe.Nationalitaet;
        public const int STATUS = WerteListe.FluechtlingStatus;
        public const int RELIGIONEN = WerteListe.Religion;
        public const int ETHNIE = WerteListe.Ethnie;
        public const int AUFENTHALT_TITEL = WerteListe.AufenthaltsTitel;
        public const int KOSTENTRAEGER = WerteListe.KostenTräger;
    }

    /// <summary>
    /// The editor types of dynamic fields, under the names the data layer uses.
    /// </summary>
    public enum Dyn_Werte
    {
        /// <summary>
        /// The enum members take the negative type codes directly, so casting the type code -1 to
        /// Dyn_Werte gives dw_date.
        /// </summary>
        dw_date = WerteListe.tDatum,
        dw_num = WerteListe.tInteger,
        dw_betrag = WerteListe.tWährung,
        /// <summary>
        /// dw_double is -7, the Kommazahl editor type; tString, tBoolean, tText, tAutoCombo and
        /// tStringRO have no member in this enum.
        /// </summary>
        dw_double = WerteListe.tKommazahl,
        dw_AutoInc = WerteListe.tAutoIncrement,
        dw_mail = WerteListe.tEMail,
    }
}
