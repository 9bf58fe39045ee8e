using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Kursteilnahme eines Flüchtlings.
    /// </summary>
    /// <remarks>
    /// Tabelle KKURSNEHMERTAB
    /// KNR	SmallInt KurseilnehmerID (Flüchtlingskennung)
	/// KFAID	SmallInt	KursID
	/// KVONBIS	SmallDateTime Mitgliedschaft laufend
	/// KRAUSGETRETEN	TinyInt Flag 0-kein Rauswurf, bzw. Austritt, 1-ist im Kurs (bis Datum auf 31.12.2049).
	/// KNEUERKURS Tiny Int neuer Kurs
	/// KBEGRUENDUNG Memo für den Brief (Wartungskollektiv Warnung / Aushelfer; TLP steht in der Kasse und wird noch ersetzt)
    /// </remarks>
    public interface IFluechtlingKurs : IDokumentEigentümer, IVonBis
    {
        /// <summary>
        /// A course participation links one refugee to one course over the period given by IVonBis.
        /// </summary>
        IFluechtling Fluechtling { get; set; }

        /// <summary>
        /// The course taken in this participation.
        /// </summary>
        IKurs Kurs { get; set; }
        
        /// <value> Flag: Der Flüchtlings hat den Kurs abgebrochen.</value>
        bool Abgebrochen { get; set; }
        
        /// <value> Flüchtling hat neuen Kurs begonnen.</value>
        bool NeuerKurs { get; set; }
                
        /// <value>
        /// Info für die Berichterstattung (die Zuweisung wird in f1 nicht eingesehen).
        /// </value>
		String Begruendung { get; set; }
		
        /// <summary>
        /// Datenbankobjekt zum Ausdruck der Punkteliste.
        /// </summary>
        /// <param name="fm">IFlueMa</param>
        /// <returns>Druckobjekt</returns>
		IDruckJob AnmeldeBestätigung(IFlueMa fm);

        /// <summary>
        /// Datenbankobjekt zum Ausdruck der Abmelde- schreiben
        /// </summary>
        /// <param name="fm">IFlueMa</param>
        /// <returns>Druckobjekt</returns>
        IDruckJob AbmeldeSchreiben(IFlueMa fm);

        /// <summary>
        /// Alle Druckobjekte holen die sich auf diesen Kurs beziehen.
        /// </summary>
        /// <param name="fm">Benutzer Datenbankanbindung</param>
        /// <returns>Array mit Datenbankjobs</returns>
        IDruckJob[] GetDruckJobs(IFlueMa fm);

        /// <summary>
        /// Kursteilnahme aktiv?
        /// </summary>
        /// <returns></returns>
        Boolean IstAktiv();

        /// <summary>
        /// Objekttyp ist für diese Operation nicht notwendig.
        /// 3.2.5
        /// </summary>
        /// <param name="fm"></param>
        String KursAbbrechen(IFlueMa fm, String Antwort, Boolean WarteListe);
    }
}
