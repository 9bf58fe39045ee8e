using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Gebührenordnung bzw -vereinbarung.
    /// </summary>
    /// <remarks>
    /// Tabelle GEBUEHRENORDNUNGTAB
    /// Name Typ Länge
    /// GOID Id
	/// GONAME		VarChar	80	Bezeichnung der Gebührenordnung
	/// GOGUELTIGAB	SmallDateTime	Datum gültig ab
	/// GOGAPDAYS		TinyInt	Anzahl  Überbelegungstage je Monat
	/// GOGAPPERCENT	TinyInt	Belegungsrate (0-100) ab der überpauschaliert wird
	/// GONEAGE		Real	Obergrenze der niedrigen Kosten
	/// GOHIGHAGE		Real	Kosten über den niedrigen Kosten
	/// GOCHILDAGE		Real	Höhe der Kosten für ein Kind
	/// GOMAXAGE		Real	Obere Grenze bis zu der Kosten erhoben werden
	/// GOWITHMEEKCHILDS		TinyInt	Kinder zählen im niedrigen Bereich mit bei der Kostenberechnung
	/// GOEXCLUSIVEMONTH		TinyInt	Exclusivnutzer
	/// GOFULLGAP	TinyInt 1-Berechnung für überbelegte Betten
	/// GOFREEGAP		TinyInt	Berechnung für freie Bettwertigkeit
    /// U_DBLABEL       VarChar 16 (SYSPARRAREAEND)
    /// NOTES           VarChar 15 (SYSERSTELLER)
    /// </remarks>
    public interface IGebührenOrdnung : IDBObjekt
    {
        /// <summary>
        /// GONAME allows 80 characters.
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// GetGebührenOrdnung picks a regulation by date through this value.
        /// </summary>
        DateTime? GültigAb { get; set; }

        
        /// <value>true=exactMonth, Bettgebühr=Sollstellung/TagImMonat, exclusiv vollbelegungsabhängig; Verhalten wie Stapel-CurMonth</value>
        bool ExclusivVoll { get; set; }

        /// <value>
        /// In dieser Ordnung wurden die Monate soweit angleichen, dass 30 Tage ins erste Enddatum zählen, 
        /// </value>
        /// <remarks>bereits belegt GOGAPDAYS</remarks>
        bool Monat30 { get; set; }

        /// <summary>
        /// Hierarchie des Objektes Gebührenordnung ist völlig anders
        /// </summary>
        /// <remarks>
        /// Die ehemalige Leistungsverschlüsselungsvarianten haben sich in freier Belegung umgeprägt
        /// </remarks>
        bool GF_Betten { get; set; }
        /// <summary>
        /// Flag for the freie variant, alongside GF_Betten.
        /// </summary>
        bool GF_Freie { get; set; }

        /// <summary>
        /// Notice items of this regulation; needs a database connection.
        /// </summary>
        IBescheidPosition[] GetBescheidPositionen(IFlueMa fm);
    }
}
