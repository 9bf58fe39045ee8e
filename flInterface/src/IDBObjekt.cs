using System;

namespace flInterface
{
	/// <summary>
	/// GUI- und Typ-unabhängiges Interface zum Zugriff auf Datenbankobjekte
	/// </summary>
	public interface IDBObjekt
	{
        /// <summary>
        /// Read-only identity. LoeschMarkierung holds a time, with null meaning not marked as
        /// deleted.
        /// </summary>
        int id { get; }
        DateTime? LoeschMarkierung { get; set; }

        /// <summary>
		/// Daten vonn Datenbank abfragen
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		/// <param name="isNew">Einfügen statt holen</param>
		void Load(IFlueMa fm, bool isNew = false);

		/// <summary>
		/// Daten in Datenbank schreiben
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		void DatenSpeichern(IFlueMa fm);

        /// <summary>
        /// Daten in Datenbank löschen
        /// </summary>
        /// <param name="fm">Datenbank Zugang</param>
        void Remove(IFlueMa fm, bool HardDelete = false);

        /// <summary>
        /// Letzte Löschung zurückholen
        /// </summary>
        void Undelete(IFlueMa fm);

		/// <summary>
		/// Daten aus Datenbank neu laden
		/// </summary>
		void CheckReload(IFlueMa fm);

		/// <summary>
		/// Wert aus dynamischem Feld lesen
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		/// <param name="DynId">Id des dyn. Feldes</param>
		string GetDyn(IFlueMa fm, int DynId);

		/// <summary>
		/// Wert aus dynamischem Feld lesen
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		/// <param name="DynName">Name des dyn. Feldes</param>
		string GetDyn(IFlueMa fm, string DynName);

		/// <summary>
		/// Wert aus dynamischem Feld lesen
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		/// <param name="Dyn">dyn. Feld</param>
		string GetDyn(IFlueMa fm, IDynamikFeld Dyn);

		/// <summary>
		/// Wert in dynamischem Feld schreiben
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		/// <param name="Dyn">dyn. Feld</param>
		/// <param name="Wert">Wert zum schreiben</param>
		bool SetDyn(IFlueMa fm, IDynamikFeld Dyn, string Wert);

		/// <summary>
		/// Wert in dynamischem Feld schreiben
		/// </summary>
		/// <param name="fm">Datenbank-Zugang</param>
		/// <param name="DynName">Name des dyn. Feldes</param>
		/// <param name="Wert">Wert zum schreiben</param>
		bool SetDyn(IFlueMa fm, string DynName, string Wert);
		
		/// <summary>
		/// Generiert Werte für Druckplatzhalter
		/// </summary>
        DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies);

        /// <summary>
        /// The area this object belongs to, taken from DynBereiche.
        /// </summary>
        DynBereiche dBereich { get; }
        /// <summary>
        /// idx is an out cursor into o, and up is passed by ref so the callee can change the
        /// caller's flag.
        /// </summary>
        void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx);
        /// <summary>
        /// idx is passed by ref as a position into o, so the callee can move the caller's cursor.
        /// </summary>
        void WerteLaden(object[] o, IFlueMa fm, ref int idx);

        /// <summary>
        /// A false return reports a failed check, and msg carries the reason.
        /// </summary>
        bool PlausiCheck(IFlueMa fm, out string msg);

        /// <summary>
        /// Both are constrained to IDBObjekt. CloneNew additionally takes fm.
        /// </summary>
        T CloneNew<T>(IFlueMa fm) where T:IDBObjekt;
        T Clone<T>() where T: IDBObjekt;

        /// <summary>
        /// Takes an object, and GetCur looks one up by type.
        /// </summary>
        void SetCur(IDBObjekt ob);
        IDBObjekt GetCur(Type t);   
	}
}
