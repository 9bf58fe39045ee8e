using System;
using Utils;
using DBTools;


namespace flInterface
{
    /// <summary>
    /// Zugehörigkeit bzw. unterschiedliche Rolle von Flüchtlingen im Familienverbund 
    /// innerhalb eines aktuellen Zeitabschnitts, der im Interface IVonBis 
    /// angegeben wird.
    /// </summary>
    /// <remarks>
    /// Tabelle: FAMILIENTAB
    /// Name  Typ   Länge  Einzelheiten
    /// JGID    SmallInt     FluechtlingID
    /// JGFAMID VarChar 16   Familie
    /// JGVONBIS    SmallDateTime     Mitgliedschaft
    /// JGTREU      TinyInt	      Nur-Information
    /// </remarks>
    public interface IFamilienMitglied : IVonBis, IDBObjekt
    {
        /// <value>
        /// Flüchtlingsobjekt
        /// </value>
        IFluechtling Fluechtling { get; set; }

        /// <value>
        /// Eindeutige Bezeichnung zum gruppieren, die nicht verändert werden soll
        /// </value>
        String Familie { get; set; }

        /// <value>
        /// Flag was sagt, dass fl das Oberhaupt ist
        /// </value>
        Boolean Oberhaupt { get; set; }

        /// <value>
        /// Rolle des Flüchlings (Enum)
        /// </value>
        FamilienRolle Rolle { get; set; }
    }
}
