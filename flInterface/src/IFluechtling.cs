using System;
using System.Collections.Generic;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Fluechtling Stammdatensatz
    /// </summary>
    /// <remarks>
    /// Tabelle FLUECHTLINGTAB
    /// HMFL_ID	Indexer	(fluechtlingID)
    /// HMPERSID (PersonenID, alt)
    /// 
    /// HMNAME VarChar
    /// HMVORNAME	VarChar
    /// HMGESCHLECHT	VarChar
    /// HMNATIONALITAET	VarChar
    /// HMSTRASSE	VarChar
    /// HMPLZ	VarChar
    /// HMORT	VarChar
    /// HMRELIGION	VarChar
    /// HMGEBURTSDATUM	SmallDateTime
    /// HMKENNNUMMER	VarChar
    /// HMIMPORTNUMMER	VarChar
    /// HMFAMILIE	VarChar
    /// HMFAMILIENSTAND	VarChar
    /// HMANZKINDER	SmallInt
    /// HMFAMLIENIN	VarChar
    /// HMAKTENZEICHEN	VarChar
    /// HMETHNIE	VarChar
    /// HMAUFENTHALTSTITEL	VarChar
    /// HMAUFENTHALTSTITELSEIT	SmallDateTime
    /// HMKosten	VarChar
    /// HMDEBITORENKENNUNG	VarChar
    /// HMZUGANGDATUM	SmallDateTime
    /// HMABGANGDATUM	SmallDateTime
    /// HMABGANGGRUND	VarChar
    /// HMKURSEFORTSETZEN	TinyInt
    /// HMWARTELISTEAB	SmallDateTime
    /// HMWARTELISTESTATUS	TinyInt
    /// HMSPRACHNIVEAU	VarChar
    /// HMSPRACHTESTEINGELADEN	SmallDateTime
    /// HMANMERKUNGEN	Memo
    /// HMMARKER	TinyInt
    /// HMSTATUS	VarChar
    /// HMSTATUSSEIT	SmallDateTime
    /// HMSTATUSBIS	SmallDateTime
    /// HMGEBSTATUS	VarChar
    /// HMGEBSTATUSSEIT	SmallDateTime
    /// HMKRANKENKARTE	SmallDateTime
    /// HMEMAIL	VarChar
    /// HMBILDPFAD	VarChar
    /// HMKOSTENTRAEGER	VarChar
    /// HMKOSTENTRAEGERSEIT	SmallDateTime
    /// DYN     TinyInt
    /// </remarks>
    public interface IFluechtling : IDBObjekt, IDokumentEigentümer, IAntragEigentümer, IComparable<IFluechtling>
    {
        // Bildverarbeitung
        byte[] GetBildDaten(IFlueMa fm);
        /// <summary>
        /// Image storage goes through the connection because the data lives outside this record.
        /// </summary>
        void SetBildDaten(IFlueMa fm, byte[] bd);

        /// <summary>
        /// Keep Name and Vorname in sync with NameVorname, which is read-only and derived from
        /// them.
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Together with Name, forms the read-only NameVorname.
        /// </summary>
        String Vorname { get; set; }
        /// <summary>
        /// Read-only combination of name and first name.
        /// </summary>
        String NameVorname { get; }
        
        /// <summary>
        /// Stored as text.
        /// </summary>
        String Geschlecht { get; set; }

        /// <summary>
        /// Stored as text.
        /// </summary>
        String Nationalitaet { get; set; }
        
        /// <summary>
        /// Address string; rewritten by Abgang through its anschrift parameter.
        /// </summary>
        String Anschrift {get;set;}

        /// <summary>
        /// Stored as text.
        /// </summary>
        String Religion { get; set; }

        /// <summary>
        /// Nullable because the birth date may be unknown; Alter depends on it.
        /// </summary>
        DateTime? GeburtsDatum { get; set; }

        /// <value>
        /// Eine nach verschiedensten Kriterien (alt, antrag) errechnetes Aktenzeichen.
        /// Idee: Eine Aktenzeichenkaskade von generisch bis TK-Nummer.
        /// </value>
        String KennNummer { get; set; }
        
        /// <value>
        /// Dieses Feld wird von Import oder Formluden benutzt.
        /// </value>
        String ImportNummer { get; set; }
        
        /// <summary>
        /// Read-only here; SetFamilie changes the family membership.
        /// </summary>
        String Familie { get; }

        /// <value>
        /// Spalte HMFAMILIENSTAND die sich an den Familienstand richtet.
        /// Vielfältige Auswahl der aktuellen Situation
        /// z.B.1 ledig, 2 verheiratet, 3 verwittwet, 4 geschieden, 5 unbekannt
        /// </value>
        String FamilienStand { get; set; }
        
        /// <value>
        /// Anzahl Kinder bestätigt mit Attest
        /// </value>
        Int32? AnzahlKinder { get; set; }

        /// <value>
        /// Unterkunft in der diese Familie untergebracht ist.
        /// 
        /// Ablösung von probellef UnterkunftsID
        /// </value>
        String FamilieIn { get; set; }

        /// <value> Aktenzeichen zur Behörde</value>
        String Aktenzeichen { get; set; }

        /// <value> Ungenaue Nationalität</value>
        String Ethnie { get; set; }

        /// <value> z.B. Duldung, Aufenthaltsgestattung, bla bla </value>
        String AufenthaltsTitel { get; set; }

        /// <value> Abhängig vom Aufenthaltstitel</value>
        DateTime? AufenthaltsTitelSeit { get; set; }

        /// <value>(Selbstgeschriebene) Informationen für die BK-Warnungsaufteilung</value>
        String WarnHinweis { get; set; }

        /// <value>Eindeutige Kurzbezeichnung für die Debitorenkennung in der FiBu</value>
		String DebitorKennung { get; set; }
		
		/// <value> Zugangsdatum </value>
		DateTime? ZugangDatum { get; set; }

        /// <value>  Abgangsdatum</value>
        DateTime? AbgangDatum { get; set; }

        /// <value>  Einfache Abgangsinformation</value>
        String AbgangGrund { get; set; }

        /// <value> Aktuellkurse bleiben geforted trotz Abgangsinformation (AbgangDatum)</value>
        bool KurseFortsetzen { get; set; }

        /// <value> Anmeldung in der Wartehalle für desiderierten Kurs </value>
        DateTime? WarteListeAb { get; set; }
        
        /// <value>
        /// Statusinformation, ob der Flüchtlung auf der Warteliste ist
        /// </value>
        bool? AufWarteliste { get; set; }

        /// <value> Ausschlaggebend für Kurszuordnung</value>
        String SprachNiveau { get; set; }

        /// <value> Eingeladen zum Sprachtest</value>
        DateTime? SprachTestEinladung { get; set; }

        /// <value> TextFeld für interne/externe Hinweise</value>
        String Anmerkungen { get; set; }

		/// <summary>
		/// Boolean flag stored as TinyInt in HMMARKER.
		/// </summary>
		Boolean Marker {get;set;}

		/// <summary>
		/// Status, StatusSeit and StatusBis mirror the current entry of the history returned by
		/// GetStatus.
		/// </summary>
		String Status {get;set;}

		/// <summary>
		/// Start of the current status.
		/// </summary>
		DateTime? StatusSeit {get;set;}

		/// <summary>
		/// End of the current status; null when open-ended.
		/// </summary>
		DateTime? StatusBis {get;set;}

        /// <summary>
        /// Current GebStatus value; the history comes from GetGebStatus.
        /// </summary>
        String GebStatus { get; set; }

		/// <summary>
		/// Start of the current GebStatus value.
		/// </summary>
		DateTime? GebStatusSeit {get;set;}
	
		/// <summary>
		/// Nullable date for the health card.
		/// </summary>
		DateTime? KrankenKarte {get;set;}

        /// <summary>
        /// E-mail address of the refugee.
        /// </summary>
        String EMail { get; set; }

        /// <summary>
        /// Key for the picture, searchable through SucheFluechtlingBildKey.
        /// </summary>
        String BildKey { get; set; }

        /// <summary>
        /// Derived value; null when it cannot be computed.
        /// </summary>
        Int32? Alter { get; }
        
        /// <summary>
        /// Current cost bearer; the history comes from GetKostenTraeger.
        /// </summary>
        String KostenTraeger { get; set; }

        /// <summary>
        /// Start of the current cost bearer.
        /// </summary>
        DateTime? KostenTraegerSeit { get; set; }

        /// <summary>
        /// Vom Aufruf her (List, Grid) sind die nach Zugang geordnet sind.
        /// Indexes sind die Unterbringungsschritte.
        /// </summary>
        /// <param name="fm">Datenbankinterface</param>
        /// <param name="dVon">Unterbringung ab diesem Datum</param>
        /// <param name="dBis">Unterbringung bis zu diesem Stichtag</param>
        /// <returns></returns>
        IUnterbringung[] GetUnterbringung(IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null, bool ohneUnvollständige = false);
        /// <summary>
        /// Returns the accommodation valid on the given date.
        /// </summary>
        IUnterbringung GetUnterbringung(IFlueMa fm, DateTime Stichtag);
        /// <summary>
        /// AktUnterbringung is settable, LastUnterbringung only readable.
        /// </summary>
        IUnterbringung AktUnterbringung { get; set; }
        /// <summary>
        /// Last recorded accommodation.
        /// </summary>
        IUnterbringung LastUnterbringung { get; }

        /// <summary>
        /// Hole Liste der Statusinformationen für diesen Flüchtling
        /// </summary>
        /// <param name="fm">IFluMa</param>
        /// <param name="dVon">Zeitbereich Status</param>
        /// <param name="dBis">Zeitbereich Status</param>
        /// <returns>Array von Statusinformationen</returns>
        IStatus[] GetStatus(IFlueMa fm, DateTime? dVon=null, DateTime? dBis=null);

        /// <summary>
        /// Hole Status für einen bestimmten Stichtag
        /// </summary>
        /// <param name="fm">IFlueMa</param>
        /// <param name="Stichtag">the relevante</param>
        /// <returns>Statusinformation</returns>
        IStatus GetStatus(IFlueMa fm, DateTime Stichtag);
        /// <summary>
        /// Like GetStatus, the range form returns history and the date form the one entry valid on
        /// that day.
        /// </summary>
        IGebStatus[] GetGebStatus(IFlueMa fm, DateTime? dVon=null, DateTime? dBis=null);
        /// <summary>
        /// GebStatus entry valid on the given date.
        /// </summary>
        IGebStatus GetGebStatus(IFlueMa fm, DateTime Stichtag);

        /// <summary>
        /// Residence titles over a range.
        /// </summary>
        ITitel[] GetTitel(IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null);
        /// <summary>
        /// Residence title valid on the given date.
        /// </summary>
        ITitel GetTitel(IFlueMa fm, DateTime Stichtag);
        /// <summary>
        /// Most recent residence title.
        /// </summary>
        ITitel LastTitel { get; }

        /// <summary>
        /// Cost bearers over a range.
        /// </summary>
        IKostenTraeger[] GetKostenTraeger(IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null);
        /// <summary>
        /// Cost bearer valid on the given date.
        /// </summary>
        IKostenTraeger GetKostenTraeger(IFlueMa fm, DateTime Stichtag);

		/// <summary>
		/// Beitrag dieses Flüchtlings innerhalb der familie: Aktiv.
		/// </summary>
		Int32? AktUnterbringungDauer { get; }

		/// <summary>
		/// Alle Bildungsabschlüsse von diesem Flüchtling holen.
		/// </summary>
		/// <param name="fm"></param>
		/// <returns></returns>
		IBildung[] GetBildung(IFlueMa fm);

        /// <summary>
        /// Alle Kurszugewiesenheiten an diesen Flüchtling.
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
		IFluechtlingKurs[] GetKurse(IFlueMa fm, bool NurAktuelle);
		
        /// <summary>
        /// Aktiven Kurs für diese Person vom Programm holen lassen.
        /// </summary>
        /// <param name="fm">Datenbankverbindung.</param>
        /// <param name="Abgebrochen">Optional wird auch ein abgebrochener Kurs geliefert.</param>
        /// <returns></returns>
		IFluechtlingKurs AktKurs(IFlueMa fm, Boolean Abgebrochen=false);
		
		/// <summary>
		/// Alle dem Flüchtling zugeordneten Sprachprüfungen holen.
		/// </summary>
		/// <param name="fm">Datenbankverbindung.</param>
		/// <returns>Array mit Prüfungen.</returns>
		IPruefung[] GetPruefungen(IFlueMa fm);
		
		/// <summary>
		/// Letzte Prüfung holen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="erfolg">Nur bestandene Prüfungen</param>
		/// <returns>Prüfungsobjekt der letzten Prüfung.</returns>
		IPruefung LetztePruefung(IFlueMa fm,Boolean erfolg=true);

        /// <summary>
        /// Sprachkenntnisse
        /// </summary>
        /// <param name="fm">Datenbankzugang</param>
        /// <returns>Sprachenarray</returns>
        ISprache[] GetSprachen(IFlueMa fm);

        /// <summary>
        /// Sprachkentnisse der gegebenen Sprache
        /// </summary>
        /// <param name="fm">Datenbankzugang</param>
        /// <param name="Sprache">Welche</param>
        /// <param name="SelbstEinschätzung">Welches Niveau</param>
        /// <returns>Sprachbeherrschung?</returns>
        bool HatSprache(IFlueMa fm,String Sprache, String SelbstEinschätzung=null);
        /// <summary>
        /// Overload checking several languages.
        /// </summary>
        bool HatSprache(IFlueMa fm, String[] Sprachen, String SelbstEinschätzung=null);
        
        /// <summary>
        /// Dem Flüchtling zugeordnete Warnungen holen.
        /// Alle Warnungen holen, da noch keine leeren durch neuere Warnungn
        /// aufgerämt sind.
        /// </summary>
        /// <param name="fm">Datenbankverbdnung</param>
        /// <returns>Klasse IWarnung</returns>
        IWarnung[] GetWarnungen(IFlueMa fm);

		/// <summary>
		/// Arbeitsverhältnisse holen.
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <param name="aktuell">Nur Induzierte</param>
		/// <returns></returns>
		IArbeit[] GetArbeit(IFlueMa fm, bool aktuell=false);
		
		/// <summary>
		/// Aktuelle/nahe Vergangene Arbeit holen.
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <returns>Aktuelle Arbeit</returns>
		IArbeit AktArbeit(IFlueMa fm);
		
		/// <summary>
		/// Widersprüche für einen einzelnen Flüchtling holen
		/// </summary>
		/// <param name="fm">Datenbankverbindung</param>
		/// <returns></returns>
		IWiderspruch[] GetWiderspruch(IFlueMa fm);

		/// <summary>
		/// Open date bounds leave that side of the range unrestricted.
		/// </summary>
		IFinanz[] GetFinanzen(IFlueMa fm, DateTime? dVon=null,DateTime? dBis=null);
		/// <summary>
		/// Debit entries issued for this refugee within the range.
		/// </summary>
		ISollStellung[] GetSollstellungenAus(IFlueMa fm, DateTime? dVon = null, DateTime? dBis = null);
        /// <summary>
        /// With ganzeFamilie true, the query covers the family; DebitorKennung selects the account.
        /// </summary>
        ISollStellung[] GetSollstellungenFür(IFlueMa fm, DateTime dVon, DateTime dBis, bool AuchStornierte
            ,String DebitorKennung, bool ganzeFamilie);

        /// <summary>
        /// With a null type, sick certificates of every type are returned.
        /// </summary>
        IKrankenschein[] GetKrankenscheine(IFlueMa fm, Int32? Typ, DateTime? dVon = null, DateTime? dBis = null);
		
		/// <summary>
		/// Flüchtlingen einem neuen Zimmer zuweisen (Zuweisung)
		/// </summary>
		/// <param name="u"></param>
		/// <param name="r"></param>
		/// <param name="dVon"></param>
		/// <param name="dBis"></param>
		/// <param name="Anmerkung"></param>
		String NeueUnterkunft( IFlueMa fm, IUnterkunft u, IUnterkunftRaum r, DateTime dVon, DateTime? dBis
			, String Anmerkung, bool Benachrichtigungen
			, bool druck, bool archiv, IFluechtling[] fam);


		/// <summary>
		/// Neuen Betreuer einsteigen lassen
		/// </summary>
		/// <param name="fm">Datenbankverbindung.</param>
		/// <param name="b">Neuer Betreuer</param>
		String NeuerBetreuer(IFlueMa fm, IPerson b, bool Benachrichtigungen,bool ersetzen);

		/// <summary>
		/// Flüchltling aus der Zuweisung entlassen
		/// </summary>
		String Abgang(IFlueMa fm, DateTime d,string grund, string anschrift, string anmerkung, bool KurseFortsetzen
			, bool Benachrichtigungen
			, bool druck, bool archiv, IFluechtling[] fam);
		
		/// <summary>
		/// Warnung an die Personen schicken
		/// </summary>
		String WarnungSenden(IFlueMa fm, IFluechtlingKurs kt, bool Rauswurf, String Anmerkung);
		
		/// <summary>
		/// Alle Gesprächsinformationen für den aktiven Flüchtling abfragen
		/// </summary>
		/// <param name="fm">Datenbankverbindung.</param>
		/// <returns>Liste mit Gesprächen</returns>
		IGespraech[] GetGespraeche(IFlueMa fm, bool familie, String kategorie, DateTime? dtVon, DateTime? dtBis,
            String verfasser);

        /// <summary>
        /// Most recent conversation.
        /// </summary>
        IGespraech LetztesGespraech(IFlueMa fm);

        /// <summary>
        /// Alle Protokolle für einen bestimmten Index.
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <returns>Datenbankobjekte als Array</returns>
        IProtokoll[] GetProtokoll(IFlueMa fm,DateTime? Von, DateTime? Bis);

        /// <summary>
        /// Recomputes KennNummer through the connection.
        /// </summary>
        void SetKennNummer(IFlueMa fm);

        /// <summary>
        /// Alle Betreuer holen, die aktiv sind.
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <returns>Personen Array</returns>
        IPerson[] GetBetreuer(IFlueMa fm);

        /// <summary>
        /// Alle Betreuer holen, die aktiv sind.
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <returns>Personen Array</returns>
        BetreuerInfo[] GetBetreuerInfo(IFlueMa fm, Boolean aktuelle);

        /// <summary>
        /// EndDatum null leaves the care relation open-ended.
        /// </summary>
        void AddBetreuer(IFlueMa fm, IPerson p, DateTime? EndDatum = null, string Info = null);
        /// <summary>
        /// Ends the care relation with the given person.
        /// </summary>
        void RemoveBetreuer(IFlueMa fm, IPerson p);

        /// <summary>
        /// Mitgleid einer Familie zuweisen.
        /// davor ohne Wirkung
        /// </summary>
        /// <param name="Familie">Familienkennung</param>
        /// <param name="AbDatum">ab wann (sonst ab Zugang)</param>
        /// <param name="Oberhaupt">ist der Fluechtling Vorstand</param>
        void SetFamilie(IFlueMa fm, String Familie, DateTime? AbDatum=null, Boolean? Oberhaupt=null);
        
        /// <summary>
        /// Alle Familienmitgliedschaften die von/bis/Familie/Oberhaupt/Leistungsschlüssel
        /// bzw 
        /// Zeitorientiert: Jene die im aktuellen Zeitabschnitt passen
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        IFamilienMitglied[] GetFamilienMitgliedschaften(IFlueMa fm);
        
        /// <summary>
        /// Alle Familienmitgliedschaften die im aktuellen Zeitabschnitt liegen. Zwischen jetzt und jetzt+
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="DatumVon">ab wann gesucht werden soll</param>
        /// <param name="DatumBis">bis wann</param>
        IFamilienMitglied[] GetFamilienMitgliedschaften(IFlueMa fm, DateTime DatumVon, DateTime DatumBis);
        
        /// <summary>
        /// Alle Familienmitgliedschaften die von/bis/Familie/Oberhaupt/Leistungsschlüssel
        /// bzw 
        /// Zeitorientiert: Jene die im aktuellen Zeitabschnitt passen
        /// </summary>
        /// <param name="fm">Datenbankverbindung</param>
        /// <param name="Stichtag">der relevante Zeitpunkt</param>
        IFamilienMitglied GetFamilienMitgliedschaft(IFlueMa fm, DateTime Stichtag);

        /// <summary>
        /// Findet zu einem Flüchtling das FamilienOberhaupt.
        /// </summary>
        /// <param name="fm"></param>
        /// <returns></returns>
        IFluechtling GetOberhaupt(IFlueMa fm, DateTime? Stichtag = null);
    }
}
