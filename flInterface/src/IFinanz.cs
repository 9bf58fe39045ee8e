using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Finanzinformation für einen oder mehrere Flüchtlinge
    /// </summary>
    /// <remarks>
    /// Tabelle FINANZTAB
    /// FLUECHTLINGID    SmallInt
    /// DATUM            SmallDateTime
    /// BUCHUNG          VarChar 128
    /// BETRAG           Real
    /// KATEGORIE        VarChar 48
    /// </remarks>
    public interface IFinanz : IDBObjekt
    {
        /// <summary>
        /// A booking may concern one or several refugees, as the type summary states.
        /// </summary>
        IFluechtling Fluechtling { get; set; }

        /// <summary>
        /// Datum and Betrag are nullable; callers must handle missing values.
        /// </summary>
        DateTime? Datum {get;set;}
        
        String Buchung { get; set; }
        
        /// <summary>
        /// Stored as Real in BETRAG, so the value is single precision.
        /// </summary>
        double? Betrag { get; set; }
                        
        String Kategorie {get;set;}
    }
}
