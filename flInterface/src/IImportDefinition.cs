/*
 * Declares what a stored import definition exposes: its name, file and text format settings
 * (separator, quote, line feed, UTF8), marker and matching fields, target area, report recipient
 * and field assignments, plus name lookups and raw byte data.
 */
using System;
using System.Collections.Generic;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Instanz für eine Importdefinition mit Steueranweisungen.
    /// Tabelle: IM_PORTTAB
    /// </summary>
    public interface IImportDefinition : IDBObjekt
    {
        String Name { get; set; }
        bool Automatik { get; set; }
        DateTime? LetzterImport { get; set; }

        String DateiName { get; set; }

        String MarkerFeld { get; set; }
        String MarkerEnthalten { get; set; }
        String MarkerNichtEnthalten { get; set; }

        String AbgleichFeld { get; set; }
        AbgleichModus Abgleich { get; set; }

        ImportBereich Bereich { get; set; }

        DBTools.Trennzeichen Trenner { get; set; }
        DBTools.QuoteZeichen Quote { get; set; }
        DBTools.ZeilenVorschub Vorschub { get; set; }

        bool UTF8 { get; set; }
        String ReportEmpfaenger { get; set; }

        /// <summary>
        /// Only a getter is declared, so callers change the assignments by editing this list in
        /// place rather than replacing it.
        /// </summary>
        List<FeldZuweisung> Zuweisungen { get; }
        bool WirdImportiert(params string[] namen);

        String ImportName(string Name);
        int FindImportName(String Name);

        int FindPrgName(String Name);

        /// <summary>
        /// Both accessors take an IFlueMa, so these bytes can only be read or written with an
        /// application object at hand.
        /// </summary>
        byte[] GetAltdaten(IFlueMa fm);
        void SetAltdaten(IFlueMa fm, byte[] b);
    }
}
