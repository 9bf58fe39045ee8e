using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Reine Info, wie in der Kasse auf das jeweilige Konto gebucht wird
    /// </summary>
    /// <remarks>
    /// Eintrag mit leerem Status ist Standard
    /// 
    /// Tabelle Debitoren
    /// 
    /// Name    Typ    Länge
    /// KUERZEL VarChar 10
    /// STATUS  VarChar 10
    /// KEY     VarChar 25
    /// 
    /// </remarks>
    public interface IDebitorenKennung : IDBObjekt
    {
        /// <summary>
        /// Kennung and Schluessel map onto the columns of the Debitoren table; keep values within
        /// the VarChar lengths listed above.
        /// </summary>
        String Kennung { get; set; }
        /// <summary>
        /// The entry whose status is empty acts as the standard debitor entry.
        /// </summary>
        String Schluessel { get; set; }
    }
}
