using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Idee: Jedem Interface können zusätzliche Felder zugefügt werden.
    /// Die Eingabe der Werte ist einfach und multifunktional.
    /// Für die Auswertung können die Felder in Gruppen verwendet werden.
    /// </summary>
    /// <remarks>Datenbank
    /// Tabelle FLUECHTLING Feld DYN
    /// Tabelle DYNFELDER
    /// </remarks>
    public interface IDynamikFeld : IDBObjekt
    {
        String Name { get; set; }
        String Beschreibung { get; set; }
        /// <summary>
        /// Number of values this field uses; AddDynamikFeld documents an upper bound for it.
        /// </summary>
        Int32 Werte { get; set; }
        DynBereiche Bereich { get; set; }

        /// <summary>
        /// Counts stored data entries for this field; needs a database connection.
        /// </summary>
        Int32 DataCount(IFlueMa fm);
    }
}
