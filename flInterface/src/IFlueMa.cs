using Utils;
using System;
using System.Collections.Generic;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Interface Applikationsobjekt
    /// Info über den Anwender vom aufrufenden Programm.
    /// Datenbankfachklasse und Hilfsklasse für die Software.
    /// Datenbankinteraktionen werden durch dieses Interface bereitgestellt
    /// </summary>
    public interface IFlueMa
    {
        /// <value>Anwender-Name (falls vorhanden)</value>
        String UserName {get;}
        
        /// <value>Anwender-Index (falls vorhanden)</value>
        Int32 UserID {get;}

        /// <value>Hausinterner oder hausfremder Anwender?</value>
        Boolean InternerAnwender {get;}       
        
        /// <value>External- diskriminiert gegen Intern</value>
        Boolean ExternerAnwender {get;}

        /// <value>True falls der Admin-Anwender vorliegt</value>
        Boolean AdminAnwender {get;}

        /// <value>Zeigt an, ob das Dokumentenmanagement benutzt wird</value>
        bool UseDokMan {get;set;}

        /// <value>True falls gelöschte Flüchltinge geladen werden sollen</value>
        Boolean GelöschteLaden {get;set;}

        /// <value>Zeigt an, ob Änderungen protokoliert werden sollen</value>
        bool ÄnderungenProtokollieren {get;set;}

        /// <summary>
        /// These accessors return fixed grouping objects typed as IUnterkunft, for example active
        /// residents, newcomers and former residents.
        /// </summary>
        IUnterkunft Aktive {get;}
        IUnterkunft NeuAnkoemmlinge {get;}
        IUnterkunft NeuUntergebracht {get;}
        IUnterkunft NeuOffen {get;}
        IUnterkunft PrivatUnterkunft {get;}
        IUnterkunft Ehemalige {get;}
		/// <summary>
		/// Interfacetyp für den Anwend der Felder aus der dynamischen Tabelle
		/// </summary>
		/// <remarks>
		/// Idee: Für Auswertungen oder Anzeige ohne händische Anpassungen.
		/// Analog dazu können von außen statische Enum-Felder angefügt werden.
		/// Siehe auch Zusatzattibute und Arraytabelle ZUSATZTAB.
		/// 0.2.5
		/// </remarks>
		Type GetInterface(DynBereiche b);

		/// <summary>
		/// Implementierungstyp des Folgeobjekts zu GetInterface
		/// </summary>
		/// <param name="b">Der gewünschte Bereich</param>
		/// <returns></returns>
		Type GetType(DynBereiche b);

		/// <value>Zugriff auf permanente Initialisierungsdaten</value>
		IFlueMaService fms {get;}

        /// <summary>
        /// Creates a further application object; with ReadOnly true, writes are meant to be
        /// excluded.
        /// </summary>
        IFlueMa Clone(bool ReadOnly);

        /// <summary>
        /// Datenbankverbindung schließen
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Eigene Personen auf dem Interface
        /// </summary>
        IPerson EigenePersonendaten();

        /// <summary>
        /// Unterkünfte holen
        /// </summary>
        /// <param name="MitInaktiven">Unterkünfte, die nicht aktiv sind : leer,Privat,inaktiv</param>
        /// <param name="MitPrivaten">Unterkünfte, die Betreuer als Privatadresse haben</param>
        /// <param name="nurInaktiv">Unterkünfte, die nicht aktiv sind : leer,Privat,inaktiv</param>
        /// <param name="nurPrivat">Unterkünfte, die Betreuer als Privatadresse haben</param>
        /// <param name="nSuche">Alles in dem Name</param>
        /// <param name="pe">Alle Unterkunftsvarianten von dem Betreuer</param>
        /// <returns>Array alle IUnterkunft</returns>
        IUnterkunft[] GetUnterkuenfte(bool MitInaktiven=false, bool MitPrivaten=false,
            bool nurInaktiv = false, bool nurPrivat = false,
            string nSuche=null, IPerson pe=null,
            String StadtTeil = null,
            String UnterkunftArt = null,
            String AnbieterArt = null,
            String Überlassung = null);

        /// <summary>
        /// Gibt generell alle Unterkunftsnamen auf der Datenbank kurz benutzerfreundlich aus
        /// </summary>
        string[] GetUnterkunftAuswahl(bool mitInaktiven=false, bool mitPrivaten=false);

        /// <summary>
        /// String für an die Unterkunft-Art des Bewohners erstellen.
        /// </summary>
        /// <param name="u">Unterkunft</param>
        /// <param name="r">Zimmer (gibt Art vor)</param>
        /// <remarks>Verwendung: Formularausdruck
        /// </remarks>
        string UnterbringungText(IUnterkunft u, IUnterkunftRaum r);

        /// <summary>
        /// Each filter argument narrows the protocol list by category, period, author or name.
        /// </summary>
        IUnterkunftProtokoll[] GetUnterkunftProtokoll(string kategorie, DateTime? dtVon, DateTime? dtBis, string verfasser, string name);

        /// <summary>
        /// Hole alle relevanten Betreuer die angemeldet sind.
        /// </summary>
        /// <param name="NurBetreuer">Nur Betreuer holen ansonsten ohne Bedingung.</param>
        /// <param name="NurInterne">Nur Betreuer und Interne holen wenn NurBetreuer = true.</param>
        /// <param name="nSuche">Suchstring zur Bereingung optional.</param>
        /// <returns>Array mit allen Treffern IPersonen</returns>
        IPerson[] GetPersonen(bool NurBetreuer = false, bool NurInterne = false, string nSuche = null);

        /// <summary>
        /// hole alle Leistungsträger bzw. Kassen
        /// </summary>
        /// <returns>Array mit allen Leistungsträgern</returns>
        ITraeger[] GetTraeger();

        /// <summary>
        /// Überprüft ob ein Administrator eingetragen ist.
        /// Diese Abfrage geht ohne ersentellte Instanz
        /// </summary>
        /// <returns>ja oder nein</returns>
        bool GibtAdminUser();

        /// <summary>
        /// Diese Abfrage geht ohne ersentellte Instanz
        /// </summary>
        /// <returns>Anzahl angelegter Benutzer</returns>
        Int32 UserCount();

        /// <summary>
        /// Fragt eine Liste aller Rollen ab.
        /// </summary>
        /// <returns>Array mit allen IRollen vorhanden</returns>
        IRolle[] GetRollen();

        /// <summary>
        /// Looks up one role by its name.
        /// </summary>
        IRolle GetRolle(string Name);

        /// <summary>
        /// Überprüft ob eine Adminrolle ist eingetragen.
        /// </summary>
        /// <returns></returns>
        bool GibtAdminRolle();

        /// <summary>
        /// Eine Liste der möglichen Kurse, die gefunden werden können.
        /// </summary>
        /// <param name="NurLeere">Nur leere Kurse holen ansonsten alle.</param>
        /// <returns>Array mit allen IKurse</returns>
        IKurs[] GetKurse(bool NurLeere = false);

        /// <summary>
        /// Fragt alle Flüchtlinge inkl und exkl. ehemalige Informationen ab.
        /// </summary>
        /// <param name="AbgangStichtag">Abfrage: Abgang vor diesen Zeitpunkt relevant wenn auch ehemalige unerwünscht</param>
        /// <returns></returns>
        IFluechtling[] GetFluechtlinge(DateTime? AbgangStichtag = null);
        /// <summary>
        /// Returns refugees that carry data in the given dynamic field.
        /// </summary>
        IFluechtling[] GetFluechtlingeDF(IDynamikFeld df);

        /// <summary>
        /// Fragt alle offenen Druckaufträge ab
        /// </summary>
        /// <returns>Array mit Druckaufträgen</returns>
        IDruckJob[] GetDruckJobs();

        /// <summary>
        /// Fragt alle Formulare ab.
        /// </summary>
        /// <returns>Array mit allen vorhandenen Formularen</returns>
        IFormular[] GetFormulare(FormularArt fArt, string Kategorie = null, bool NurSichtbare = false);
        /// <summary>
        /// Alle Anträge
        /// </summary>
        /// <returns></returns>
        IAntrag[] GetAntraege();
        /// <summary>
        /// Datenbankanfrage Protokoll versiont
        /// </summary>
        /// <param name="Von">Protokollprüfung ab einschließlich Datum (muss sein)</param>
        /// <param name="bis">Protokollprüfung bis einschließlich Datum (kann leer sein)</param>
        /// <returns>Array mit Protokollen</returns>
        IProtokoll[] GetProtokoll(DateTime? Von, DateTime? bis);

        /// <summary>
        /// Address lookups by category, or by company together with name and first name.
        /// </summary>
        IAdresse[] GetAdressen(String Kategorie);
        IAdresse GetAdresse(String firma,String name,String vorname);

        /// <summary>
        /// Open date bounds leave that side of the period unrestricted.
        /// </summary>
        IUnterkunftHaftungsFall[] GetHaftungsfaelle(DateTime? dVon=null, DateTime? dBis=null);
        /// <summary>
        /// Open date bounds leave that side of the period unrestricted.
        /// </summary>
        IFinanz[] GetFinanzen(DateTime? dVon = null, DateTime? dBis = null);

        /// <summary>
        /// Datenbankanfrage Gespraeche
        /// </summary>
        IGespraech[] GetGespraeche(String kategorie, DateTime? dtVon, DateTime? dtBis,
            String verfasser, String Name);

        /// <summary>
        /// Alle Versandaufträge
        /// </summary>
        /// <returns></returns>
        IVersandAuftrag[] GetVersandAuftraege();

        /// <summary>
        /// The overload without a parameter returns the definitions of all import areas.
        /// </summary>
        IImportDefinition[] GetImportDefinitionen(ImportBereich iBereich);
        IImportDefinition[] GetImportDefinitionen();
        /// <summary>
        /// Material types, stores, copies and assignments; the overloads narrow the result by type,
        /// store or both.
        /// </summary>
        IMaterialArt[] GetMaterialArten();
        
        /// <summary>
        /// Lists all material stores.
        /// </summary>
        IMaterialLager[] GetMaterialLager();

        /// <summary>
        /// Lists only the stores that hold the given material type.
        /// </summary>
        IMaterialLager[] GetMaterialLager(IMaterialArt art);
        /// <summary>
        /// Copies of the given material type.
        /// </summary>
        IMaterialExemplar[] GetExemplare(IMaterialArt art);
        /// <summary>
        /// Copies held in the given store.
        /// </summary>
        IMaterialExemplar[] GetExemplare(IMaterialLager lager);
        /// <summary>
        /// Copies of the given type held in the given store.
        /// </summary>
        IMaterialExemplar[] GetExemplare(IMaterialArt art, IMaterialLager lager);
        /// <summary>
        /// Lists all copies without restriction.
        /// </summary>
        IMaterialExemplar[] GetExemplare();
        /// <summary>
        /// Single assignment of a copy, as opposed to the history returned by GetZuordnungen.
        /// </summary>
        IMaterialZuordnung GetZuordnung(IMaterialExemplar ex);
        /// <summary>
        /// With NurAktuelle true, only assignments valid on Stichtag are returned; the overloads
        /// differ only in the assigned target.
        /// </summary>
        IMaterialZuordnung[] GetZuordnungen(IMaterialExemplar ex, bool NurAktuelle = false, DateTime? Stichtag = null);
        /// <summary>
        /// Assignment history of one refugee, filtered the same way.
        /// </summary>
        IMaterialZuordnung[] GetZuordnungen(IFluechtling fl, bool NurAktuelle = false, DateTime? Stichtag = null);
        /// <summary>
        /// Assignment history of one room, filtered the same way.
        /// </summary>
        IMaterialZuordnung[] GetZuordnungen(IUnterkunftRaum fl, bool NurAktuelle = false, DateTime? Stichtag = null);
        /// <summary>
        /// Assignment history of one accommodation, filtered the same way.
        /// </summary>
        IMaterialZuordnung[] GetZuordnungen(IUnterkunft u, bool NurAktuelle = false, DateTime? Stichtag = null);
        /// <summary>
        /// Assignment history of one store, filtered the same way.
        /// </summary>
        IMaterialZuordnung[] GetZuordnungen(IMaterialLager l, bool NurAktuelle = false, DateTime? Stichtag = null);


        /// <summary>
        /// Alle bekannten Ordnungen, die auch gelöscht markiert sein können
        /// </summary>
        /// <returns></returns>
        IGebührenOrdnung[] GetGebührenOrdnungen();
        /// <summary>
        /// Returns the fee regulation in force on the given date, judged by GültigAb.
        /// </summary>
        IGebührenOrdnung GetGebührenOrdnung(DateTime dt);
        
        /// <summary>
        /// The status overload returns the code for a given status; the parameterless one returns
        /// the regular one.
        /// </summary>
        IDebitorenKennung[] GetDebitorKennungen();
        /// <summary>
        /// Returns the debitor code stored for the given status.
        /// </summary>
        string GetDebitorKennung(string status);
        /// <summary>
        /// Gibts an, was der regel-Status ist.
        /// </summary>
        string GetDebitorKennung();

        /// <summary>
        /// Alle Checklisten
        /// </summary>
        /// <returns></returns>
        ICheckListe[] GetCheckListen();


        /// <summary>
        /// With a null type, sick certificates of every type are returned.
        /// </summary>
        IKrankenschein[] GetKrankenscheine(KrankenscheinTyp? Typ);

        /// <summary>
        /// Lists all objections.
        /// </summary>
        IWiderspruch[] GetWidersprüche();

        /// <summary>
        /// Null person and refugee arguments do not filter; mitFamilie also includes the refugee's
        /// family.
        /// </summary>
        ICheckListInstanz[] GetChecklistInstanzen(bool NurOffen = false, IPerson ersteller = null, IPerson bearbeiter = null, IFluechtling fl = null, bool mitFamilie = false);
        /// <summary>
        /// Same query, restricted to one accommodation instead of one refugee.
        /// </summary>
        ICheckListInstanz[] GetChecklistInstanzen(bool NurOffen, IPerson ersteller, IPerson bearbeiter, IUnterkunft u);




        /// <summary>
        /// Search over all documents; each filter argument narrows the result.
        /// </summary>
        IDokument[] GetDokumente(string kategorie, DateTime? dtVon, DateTime? dtBis,
                                    string ersteller, string name, string titel);

        /// <summary>
        /// Search restricted to the given owners; null filter values are ignored.
        /// </summary>
        IDokument[] GetDokumente(IDokumentEigentümer[] owner,
                         string kategorie = null, DateTime? dtVon = null,
                         DateTime? dtBis = null, string ersteller = null,
                         String titel = null);

        /// <summary>
        /// Checks whether the owner has any documents without loading them.
        /// </summary>
        bool HatDokumente(IDokumentEigentümer owner);

        /// <summary>
        /// Debit entries that were issued; with offene true, only open ones.
        /// </summary>
        ISollStellung[] GetSollstellungenAus(bool offene = false, DateTime? dVon=null, DateTime? dBis=null);
        /// <summary>
        /// Debit entries due within the period; AuchStornierte also includes cancelled entries.
        /// </summary>
        ISollStellung[] GetSollstellungenFür(DateTime dVon, DateTime dBis, bool AuchStornierte);

        /// <summary>
        /// Alle Arbeitsverhältnisse; Datenbankanfrage.
        /// </summary>
        /// <returns></returns>
        IArbeit[] GetArbeit(DateTime? Stichtag=null);


        /// <summary>
        /// Zusatzfelder in einem bestimmten Bereich
        /// </summary>
        /// <returns></returns>
        IZusatzAttribut[] GetZusatzAttribute(AttributBereich bereich);
        /// <summary>
        /// The parameterless overload returns the additional attributes of every area.
        /// </summary>
        IZusatzAttribut[] GetZusatzAttribute();
        
        /// <summary>
        /// Suche Personen: Name, Vorname. Name, Vorname, Leitung, interner Mitarbeiter
        /// </summary>
        IPerson FindPerson(string NameVorname);
        /// <summary>
        /// Lookups by name plus first name, by mail address and by login name.
        /// </summary>
        IPerson FindPerson(string Name, string Vorname);
        /// <summary>
        /// Looks up a person by mail address.
        /// </summary>
        IPerson FindPersonMail(string mail);
        /// <summary>
        /// Looks up a person by login name.
        /// </summary>
        IPerson FindPersonLogin(string login);
                
        /// <summary>
        /// Adds the person to the set known to this application object.
        /// </summary>
        void RegisterPerson(IPerson p);
        
        /// <summary>
        /// Finds an accommodation by its name.
        /// </summary>
        IUnterkunft FindUnterkunft(String Name);
        
        /// <summary>
        /// Finds a course by its code.
        /// </summary>
        IKurs FindKurs(String Kennung);
        
        /// <summary>
        /// A form is identified by name, nationality and form type together.
        /// </summary>
        IFormular FindFormular(String Name, String Nationalitaet, FormularArt art);
        
        /// <summary>
        /// Sucht Flüchtlinge mit exakten aktenzeichen in NotesField
        /// </summary>
        /// <param name="KennNummer">Wonach?</param>
        /// <returns>Alle Treffer</returns>
        IFluechtling[] SucheFluechtling(string KennNummer,bool exakt);
        
        ///<summary>
        /// Sucht Flüchtlinge mit exakten Debitorenkennung in NotesField
        /// </summary>
        /// <param name="DebKennung">Wonach?</param>
        /// <returns>Alle Treffer</returns>
        IFluechtling[] SucheFluechtlingDebitorKennung(string DebKennung, bool exakt);

        /// <summary>
        /// Sucht Flüchtlinge mit gegebenen Namen oder Vorname
        /// </summary>
        /// <param name="Name">Wonach?</param>
        /// <returns>Alle Treffer</returns>
        IFluechtling[] SucheFluechtlingName(string Name);

        /// <summary>
        /// Searches refugees by street in their address.
        /// </summary>
        IFluechtling[] SucheFluechtlingStraße(String Name);

        /// <summary>
        /// Sucht Flüchtlinge mit gegebenen Familie
        /// </summary>
        /// <param name="FamilienKennung">Wonach? (IFamilienMitglied.Familie )</param>
        /// <returns>Alle Treffer</returns>
        IFluechtling[] SucheFluechtlingFamilie(string FamilienKennung, bool exakt, DateTime? Stichtag=null);

        /// <summary>
        /// Overload for a period; the other one takes a single optional reference date.
        /// </summary>
        IFluechtling[] SucheFluechtlingFamilie(String FamilienKennung, bool exakt, DateTime dVon, DateTime dBis);

        /// <summary>
        /// Flüchtlinge mit gegebene Familiengröße suchen: zwei Personen im FS suchen setze fGröße=2
        /// </summary>
        /// <param name="fGröße">Familiengröße</param>
        /// <returns>Suchresultat mit der gewünschten Größe</returns>
        IFluechtling[] SucheFluechtlingFamilienGroesse(Int32 fGröße);

        /// <summary>
        /// Sucht Flüchtlinge mit exakten Bildkey
        /// </summary>
        /// <param name="bKey">Wonach?</param>
        /// <returns>Alle Treffer</returns>
        IFluechtling SucheFluechtlingBildKey(String bKey);

        /// <summary>
        /// Sucht alle Flüchtlinge mit einem gegebenen Geburtsdatum. Optional nur aktive
        /// </summary>
        /// <returns></returns>
        IFluechtling[] SucheFluechtlingGeburtsDatum(DateTime GeburtsDatum, bool NurAktive=true);

        /// <summary>
        /// Sucht alle Flüchtlinge deren Aufenthaltsgestattung dieses Datum hat
        /// </summary>
        /// <returns></returns>
        IFluechtling[] SucheFluechtlingStatusEnde(DateTime AblaufDatum);

        /// <summary>
        /// Gibt alle Familienmitgliedfschaften im aktuellem Zeitabschnitt
        /// der angegebenen Familie
        /// </summary>
        /// <param name="FamilienKennung">Kennung des Familienzusammenhangs</param>
        /// <param name="dVon">Ab welchem Zeitpunkt</param>
        /// <param name="dBis">Bis zu welchem Datum</param>
        /// <returns>Array mit gefundenen Mitgliedschaften</returns>
        IFamilienMitglied[] GetFamilie(string FamilienKennung,
            DateTime dVon, DateTime dBis);

        /// <summary>
        /// Gibt alle Familienmitgliedfschaften im angegebenen Stichtag
        /// der angegebenen Familie
        /// </summary>
        /// <param name="FamilienKennung">Kennung des Familienzusammenhangs</param>
        /// <param name="Stichtag">Von wann bis wann soll gesucht werden</param>
        /// <returns>Array mit gefundenen Mitgliedschaften</returns>
        IFamilienMitglied[] GetFamilie(string FamilienKennung,
            DateTime Stichtag);

        /// <summary>
        /// Gibt alle Familienmitgliedfschaften im aktuellem Zeitabschnitt
        /// der angegebenen Familie
        /// </summary>
        /// <param name="FamilienKennung">Kennung des Familienzusammenhangs</param>
        /// <returns>Array mit gefundenen Mitgliedschaften</returns>
        IFamilienMitglied[] GetFamilie(string FamilienKennung);

        /// <summary>
        /// Gibt alle Flüchtlinge von einem entsprechenden Stichtag der angegebenen Familie
        /// </summary>
        /// <param name="FamilienKennung">Kennung des Familienzusammenhangs</param>
        /// <param name="Stichtag">Von wann bis wann soll gesucht werden</param>
        /// <returns>Array mit gefundenen Treffern</returns>
        IFluechtling[] GetFamilieFl(string FamilienKennung, DateTime? Stichtag = null);

        /// <summary>
        /// Prüft zu einem FK (Familienkennung) ors Familienoberhaupt in deser Familie
        /// </summary>
        /// <param name="fkz">Familienkennzeichen</param>
        /// <returns>Fluechtling der das Flag gesetzt hat oder null</returns>
        /// <remarks>Level3</remarks>
        IFluechtling GetFamilienOberhaupt(String fkz);

        /// <summary>
        /// Repariert falls möglich den Haushaltsvorstand.
        /// </summary>
        /// <param name="fl"></param>
        void FixFamilienOberhaupt(IFamilienMitglied[] fl);

        /// <summary>
        /// Neues Objekt anlegen, ID ist zu diesem Zeitpunkt auf -1 gesetz, errechnung erfolgt bei nächster Datenbankoperation.
        /// Rückgabe des erstellten Objektes.
        /// </summary>
        /// <typeparam name="T">Objekt von dem IDBObjekt abgeleitet sein muss</typeparam>
        /// <returns>Neu erstelltes Objekt vom gewünschren Typ</returns>
        T NewItem<T>() where T : IDBObjekt;

        /// <summary>
        /// Erschafft ein Objekt um Zusatzeigentschaften beobachten zu können
        /// </summary>
        /// <typeparam name="T">Der gewünsche Typ, also IPerson, etc.</typeparam>
        /// <returns>Dummyobjekt des Typs</returns>
        T DummyItem<T>() where T : IDBObjekt;

        /// <summary>
        /// Objekt holenm Typ ist das abgeleitete, anhand des Typ-Bezeichners eindeutig bestimmbar.
        /// </summary>
        /// <typeparam name="T">von IDBObjekt abgeleitet</typeparam>
        /// <param name="id">Objekt-Index</param>
        /// <param name="nullOnZero">wenn erstellt mit Index 0, Ausgabe von null statt eines ungültiges Objekts</param>
        /// <returns>gesuchtes Objekt</returns>
        T GetItem<T>(int id, bool nullOnZero = true, bool checkID = false, bool isNew = false, bool checkReload=true) where T : IDBObjekt;

        /// <summary>
        /// Objekt als Array holen
        /// </summary>
        /// <typeparam name="T">von IDBObjekt abgeleitet</typeparam>
        /// <param name="id">Array von Indexen</param>
        /// <param name="nullOnZero">wenn erstellt mit Index 0, Ausgabe von null statt eines ungültiges Objekts</param>
        /// <returns>Array gesuchtes Objekt</returns>
        T[] GetItem<T>(int[] id, bool nullOnZero = true, bool checkID = false) where T : IDBObjekt;

        /// <summary>        
        /// Werteliste nach Nummer
        /// </summary>
        /// <param name="wl">Liste nummer 1-15</param>
        /// <returns>Array aus Name-Werten aus der Liste</returns>
        string[] GetWerte(int wl, bool addEmpty = false, bool nurSichtbare=true, params string[] lAnfang);

        /// <summary>
        /// Maps the entries of the given value list to replacement texts.
        /// </summary>
        SDict<string, string> GetReplacer(int wl, bool nurSichtbare=true);

        /// <summary>
        /// Werte aus einem dynamischen Feld holen
        /// </summary>
        /// <param name="fd">FeldDefinition, die abgefragt sein soll</param>
        /// <returns>Inhalte</returns>
        string[] GetDynamikWerte(IDynamikFeld fd);

        /// <summary>
        /// Dieses Propertie kann verändert werden
        /// Extra Funktion für die Zusatzeigenschaften.
        /// Liste aller Werteliste ein- oder Ausblenden
        /// </summary>
        /// <returns>Array von Wertelisten</returns>
        IWerteListe[] GetWerteListen(bool sys = true, bool user = true);

        /// <summary>
        /// Werteliste anfragen.
        /// </summary>
        /// <param name="wl">Gewünschter Index.</param>
        /// <returns>Wertelisteninhalt</returns>
        IWerteListe GetWerteliste(int wl);

        /// <summary>
        /// Werteliste anfragen.
        /// </summary>
        /// <param name="wl">Gewünschter Name.</param>
        /// <returns>Wertelisteninhalt</returns>
        IWerteListe GetWerteliste(string wl);

        /// <summary>
        /// Erzeugt einen Eintrag in der Werteliste und liefer der erstellte zurück.
        /// </summary>
        /// <param name="wl">Der Name der neuen Liste.</param>
        /// <returns>Die neue Liste mit Werten</returns>
        IWerteListe AddWerteliste(string wl);

        /// <summary>
        /// Erzeugt einen Eintrag in der Werteliste und liefer der erstellte zurück.
        /// </summary>
        /// <param name="wl">Der Name der neuen Liste.</param>
        /// <returns>Die neue Liste mit Werten</returns>
        IWerteListe AddWerteliste(int wl);

        /// <summary>
        /// Die existierenden dynamikFelder lesen
        /// </summary>
        /// <param name="bereich">der gewünsche Benutzerbereich</param>
        /// <returns> DF auf dem Bereich</returns>
        IDynamikFeld[] GetDynamikFelder(DynBereiche bereich, bool leereintragungen = false);

        /// <summary>
        /// Die existierenden dynamikFelder lesen
        /// </summary>
        void ReloadDynamikFelder();

        /// <summary>
        /// Dynamic fields can be found by area and id, by id alone, or by area and name.
        /// </summary>
        IDynamikFeld GetDynamikFeld(DynBereiche bereich, int dId);
        /// <summary>
        /// Looks up a dynamic field by id alone.
        /// </summary>
        IDynamikFeld GetDynamikFeld(int dId);
        /// <summary>
        /// Looks up a dynamic field by area and name.
        /// </summary>
        IDynamikFeld GetDynamikFeld(DynBereiche bereich, string dName);

        /// <summary>
        /// Ein neues Dynamikfeld anlegen (bloß Daten-, kein ArrayFeld)
        /// </summary>
        /// <param name="bereich">der gewünsche Programmbereich</param>
        /// <param name="Name">Name des Feldes</param>
        /// <param name="Werte">Anzahl der zu benutzenden Felder max PS/4-1</param>
        /// <returns> neues Objekt</returns>
        IDynamikFeld AddDynamikFeld(DynBereiche bereich, string Name, int Werte, string Beschreibung = null);

		/// <summary>
		/// Alle angelegten Felder des Anwenders auf verschiedenen Bereichen holen
		/// </summary>
		/// <param name="bereich">Bereichsgruppe der Felder</param>
		/// <returns>FelderArray</returns>
		IDatenSpalte[] GetDatenSpalten(DynBereiche bereich);
        /// <summary>
        /// Reloads the cached data columns after they change.
        /// </summary>
        void ReloadDatenSpalten();
        /// <summary>
        /// Looks up a data column by area and title.
        /// </summary>
        IDatenSpalte GetDatenSpalte(DynBereiche Bereich, string Titel);
        /// <summary>
        /// Looks up a data column by area and number.
        /// </summary>
        IDatenSpalte GetDatenSpalte(DynBereiche Bereich, int Nummer);
        /// <summary>
        /// Creates a column with number, column position, title and tab label in the given area.
        /// </summary>
        IDatenSpalte AddDatenSpalte(DynBereiche Bereich, int Nummer
            , int Splate, string Titel, string Reiter);

		/// <summary>
		/// Benutzer-Passwort neu setzen.
		/// </summary>
		/// <param name="altesPasswort">Bisheriges Passwort</param>
		/// <param name="neuesPasswort">Neues Passwort eingeben</param>
		/// <returns>true wenn alter Prüfstand der Eingabe entspricht</returns>
		/// <remarks>Die Neueingabe muss nicht verifiziert werden, da kein
		/// Bezeichnerfeld auf das Hashverfahren geändert/überschrieben wird.
		/// Einzig die Eingabe des aktuellen wird verifiziert. Die Hashfunktion
		/// der Datenbank kann im Paket verändert werden.
		/// Es wird die Eingabe des aktiven Anwenders verifiziert.
		/// </remarks>
		bool SetPasswort(string altesPasswort, string neuesPasswort);

        /// <summary>
        /// Das eingebebe Passwort des aktiven Anwenders prüfen
        /// </summary>
        /// <param name="Passwort">Zu prüfender Stand</param>
        /// <returns>Ist das aktuelle Passwort</returns>
        bool CheckPasswort(string Passwort);

        /// <summary>
        /// Wartelisteninformation eines gegeben Datum holen.
        /// Information: Unsere Liste umfasst etwa die Zeitspanne 2014 bis 2020.
        /// </summary>
        /// <param name="Datum">Zeitmarke</param>
        /// <returns>Nuner im Ressort oder -1 der Wert lässt sich nicht ermitteln</returns>
        Int32 WarteListeVor(DateTime Datum, string SprachNiveau);

        /// <summary>
        /// Transaction handling: GetDB starts the block, which then ends with CommitDB or
        /// RollbackDB and is released with ReleaseDB.
        /// </summary>
        void GetDB();
        /// <summary>
        /// Discards the changes made since GetDB.
        /// </summary>
        void RollbackDB();
        /// <summary>
        /// Saves the changes made since GetDB.
        /// </summary>
        void CommitDB();
        /// <summary>
        /// Releases the database connection held since GetDB.
        /// </summary>
        void ReleaseDB();
        
        /// <summary>
        /// Saves the global permissions of the given role.
        /// </summary>
        void GlobaleBerechtigungenSpeichern(IRolle p);
        /// <summary>
        /// Returns the highest right level for the permission, taking meinWert into account.
        /// </summary>
        Int32 MaxRecht(Berechtigung b, Int32 meinWert);
        /// <summary>
        /// Global settings; the Get variants return Default when no value is stored.
        /// </summary>
        void SetEnv(EnvVal Name, String Wert);
        /// <summary>
        /// Returns Default when the setting is not stored.
        /// </summary>
        String GetEnv(EnvVal Name,String Default="");
        /// <summary>
        /// Reads a global setting as a boolean, falling back to Default.
        /// </summary>
        Boolean GetEnvBool(EnvVal Name, Boolean Default = false);
        /// <summary>
        /// Reads a global setting as an integer, falling back to Default.
        /// </summary>
        Int32 GetEnvInt(EnvVal Name, Int32 Default = 0);
        /// <summary>
        /// Setter objects bind a setting to a UI element; the User variants bind it per user.
        /// </summary>
        SetzbareVariable<string> GetEnvSetter(EnvVal Name);
        /// <summary>
        /// Setter bound to the current user's value.
        /// </summary>
        SetzbareVariable<string> GetUserEnvSetter(EnvVal Name);
        /// <summary>
        /// Boolean setter bound to the global value.
        /// </summary>
        SetzbareVariable<bool> GetBoolEnvSetter(EnvVal Name);
        /// <summary>
        /// Boolean setter bound to the current user's value.
        /// </summary>
        SetzbareVariable<bool> GetBoolUserEnvSetter(EnvVal Name);
        /// <summary>
        /// The User variants store values for the current user only.
        /// </summary>
        void SetUserEnv(EnvVal Name,String Wert);
        /// <summary>
        /// Removes the user setting, so the next read returns the default.
        /// </summary>
        void KillUserEnv(EnvVal Name);
        /// <summary>
        /// Reads a user setting, falling back to Default.
        /// </summary>
        String GetUserEnv(EnvVal Name,String Default="");
        /// <summary>
        /// Reads a user setting as a boolean, falling back to Default.
        /// </summary>
        Boolean GetUserEnvBool(EnvVal Name, Boolean Default=false);
        /// <summary>
        /// Reads a user setting as an integer, falling back to Default.
        /// </summary>
        Int32 GetUserEnvInt(EnvVal Name, Int32 Default = 0);

        /// <summary>
        /// User settings under a free name instead of an EnvVal member.
        /// </summary>
        void SetUserEnv(String Name,String Wert);
        /// <summary>
        /// Reads a user setting under a free name, falling back to Default.
        /// </summary>
        String GetUserEnv(String Name, String Default = "");
        /// <summary>
        /// SetUserPl and GetUserPl store and read values by free name, alongside the user settings.
        /// </summary>
        void SetUserPl(String Name, String Wert);
        /// <summary>
        /// Counterpart of SetUserPl; returns Default when nothing is stored.
        /// </summary>
        String GetUserPl(String Name, String Default = "");
        /// <summary>
        /// Wählt das Feld im Datenblatt vorn aus und macht es somit am sichtbarsten
        /// </summary>
        /// <param name="fName">Das betroffene Feld</param>
        void SpalteSichtbar(DynBereiche dBereich, String fName);

        /// <summary>
        /// Formular zu einem Flüchtlung drucken.
        /// </summary>
        /// <param name="cmd">Auszuführene Befehl zu einem Formular.</param>
		/// <param name="dOpts">Ausgabeoption beim Drucken (Ghostview für Befehl.Druck_Vorschau)</param>
		/// <param name="fName">Eventuell ein Dateiname (add.pdf) an den als Parameter weitergegeben werden.</param>
		/// <param name="form">Das Formularobjekt zum Ausdruck</param>
		/// <param name="opt">Beliebig viel Parameter (wie bisher), jedoch optional.</param>
		/// <returns>Dokument als Bytearray (leer wenn als PDF gemailt wird)</returns>
		byte[] GetAusdruck(DruckBefehl cmd, String dOpts, String fName, IFormular form, params Object[] opt);

        /// <summary>
        /// Gibts an ob Mails versendet werden können
        /// </summary>
        /// <returns>Ja, Mails kann verwendet werden</returns>
        bool MailEnabled();

        /// <summary>
        /// Versendung von Emails per Idendifikationslauf
        /// </summary>
        /// <param name="Absender"></param>
        /// <param name="Empfaenger"></param>
        /// <param name="Template"></param>
        /// <param name="idx"></param>
        /// <param name="dateien">Anhänge</param>
        void SendMailTemplate(string Absender, string[] Empfaenger, string Template,string AngepassterText,
            SDict<String, Object> idx, params MailAnhang[] dateien);

        /// <summary>
        /// Mail ohne Varaiblendefinition senden
        /// </summary>
        /// <param name="absender">Von</param>
        /// <param name="empfaenger">An</param>
        /// <param name="betreff">Betreff</param>
        /// <param name="text">Mailinhalt</param>
        /// <param name="dateien">Attachmente optional</param>
        void SendMailText(string absender, string[] empfaenger,
            string betreff, string text,
            params MailAnhang[] dateien);
        
        /// <summary>
        /// Returns the helper that performs imports for the given area.
        /// </summary>
        IImportHelper GetImportHelper(ImportBereich bereich);

        /// <summary>
        /// Builds the placeholders for a form; with dummies true, dummy values are produced
        /// instead, and laufendeNr numbers consecutive outputs.
        /// </summary>
        DruckPlatzhalter[] GetPlatzhalter(FormularArt fArt, String fName, SDict<string, object> idx,
            DateTime? Stichtag = null, PlatzhalterIndex pIndex = null,
            bool dummies = false, int laufendeNr = 0);

        /// <summary>
        /// Compiles C# source and returns a result text.
        /// </summary>
        string CompileCode(string cs);

        /// <summary>
        /// Runs the C# source, which fills the placeholder list.
        /// </summary>
        void RunCode(string cs, List<DruckPlatzhalter> pList);

        /// <summary>
        /// Blob storage under a key; compress must match on reading and writing.
        /// </summary>
        String GetBLOB(String bId, bool compress = true);
        /// <summary>
        /// Reads a stored blob as a byte array.
        /// </summary>
        byte[] GetBLOBBytes(String bId, bool compress = true);
        /// <summary>
        /// PutBlob returns the key that GetBLOB then uses.
        /// </summary>
        String PutBlob(String s, bool compress = true);
        /// <summary>
        /// Stores a byte array and returns its key.
        /// </summary>
        String PutBlob(byte[] s, bool compress = true);


        /// <summary>
        /// Conversion between calculation kind and its display name.
        /// </summary>
        string NameBerechnungArt(BerechnungArt a);
        /// <summary>
        /// Reverse of NameBerechnungArt.
        /// </summary>
        BerechnungArt GetBerechnungArt(string s);
        /// <summary>
        /// All display names of the calculation kinds.
        /// </summary>
        String[] BerechnungArtNamen();

        /// <summary>
        /// Display names of the attribute areas and family memberships.
        /// </summary>
        String[] ZusatzAttributBereiche();
        /// <summary>
        /// Display names of the family membership kinds.
        /// </summary>
        String[] FamilienZugehörigkeitNamen();

        /// <summary>
        /// Filters labeled objects, singly or as arrays; the exact visibility rule is not shown.
        /// </summary>
        T[] LabelFilter<T>(T[] doc) where T : IDBLabelObject;
        /// <summary>
        /// Single-object overload of the label filter.
        /// </summary>
        T LabelFilter<T>(T doc) where T : IDBLabelObject;

        /// <summary>
        /// Welche Klassen können gelöscht werden
        /// </summary>
        /// <param name="t">Denkbarer Datentyp</param>
        /// <returns>Löschen geht oder nicht</returns>
        bool HatLoeschMarkierung(Type t);

        /// <summary>
        /// Alle gelöschten, bzw. als Datum es Garbage markiert wurden, Daten werden
        /// endgültig.
        /// </summary>
        /// <param name="bisDatum">bis zu wann Sachen als Müll markiert sind, bis jetzt</param>
        void EndgültigLöschen(DateTime bisDatum);

        /// <summary>
        /// Alle Flüchtlinge löschen, die einen Löschstatus haben
        /// </summary>
        /// <param name="bisDatum">Formaler Abgangsstatus (Zugang+x-Monate>Abgang⇒löschmarkierer</param>
        /// <param name="MarkerSetzen">Markiert gelöschte Einträge, die noch sichbar sein sollen</param>
        void FlüchtlingeLöschen(DateTime bisDatum, bool MarkerSetzen);
        
        /// <summary>
        /// Alle Unterkünfte, die einen Löschstatus haben
        /// </summary>
        void UnterkünfteLöschen(DateTime bisDatum);
                
        /// <summary>
        /// Alle IUnterkunftsRäume löschen, die keiner Unterkunft angehören.
        /// </summary>
        void VerwaisteUnterkünfteLöschen(bool MarkerSetzen);
        
        /// <summary>
        /// Alle Prokollsätze löschen, die älter als das Datum sind.
        /// </summary>
        void ProtokollLöschen(DateTime bisDatum);

        /// <summary>
        /// Prepares a code package from source; CheckPackage returns a result text for that source.
        /// </summary>
        ICodePackage InitPackage(string src);
        /// <summary>
        /// Checks a code package source and reports the result as text.
        /// </summary>
        string CheckPackage(String src);

        /// <summary>
        /// Occupancy and reservation counts per key on the reference date.
        /// </summary>
        SDict<int, int> AlleBelegungen(DateTime Stichtag);
        /// <summary>
        /// Reservation counts per key on the reference date.
        /// </summary>
        SDict<int, int> AlleVormerkungen(DateTime Stichtag);

        /// <summary>
        /// Suche nach Attributen bzw. Hauswerten. z.B. Alle, die sich selber vorkochen.
        /// </summary>
        /// <param name="Stichtag">Kontrolldatum</param>
        /// <param name="attribut">Name der Werteliste</param>
        SDict<Tuple<Int32, String>, int> CountBewohnerAttribute(DateTime Stichtag, string attribut);
        /// <summary>
        /// Counts refugees per attribute value on the reference date.
        /// </summary>
        SDict<string, int> CountFlüchtlingAttribute(DateTime Stichtag, string attribut);
        /// <summary>
        /// Counts residents' work on the reference date.
        /// </summary>
        SDict<int, int> CountBewohnerArbeit(DateTime Stichtag);
        
	}
}
