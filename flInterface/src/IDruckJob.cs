using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Druckauftrag (vermutlich für ein Formular)
    /// </summary>
    /// <remarks>
    /// Tabelle: DRUCKTAB
    /// Name      Typ        Länge
    /// 
    /// JHZEIT    SmallDateTime
    /// JHTITEL   VarChar        128
    /// JHFORMULARNAME VarChar   128
    /// JHNATIONALIT   VarChar   32
    /// JHPERSONID     SmallInt
    /// JHUNTERKUNFTID SmallInt
    /// JHKURSID       SmallInt
    /// JHKURSNEHMERID SmallInt
    /// JHANMERKUNG   Memo
    /// JHRAUM        VarChar   8
    /// JHArchivZielID  SmallInt
    /// JHExtraInfo     VarChar 128
    /// </remarks>
    public interface IDruckJob : IDBObjekt
    {
        /// <summary>
        /// Stored as SmallDateTime in JHZEIT, so precision is limited to minutes.
        /// </summary>
        DateTime ZeitMarke { get; set; }
        string Titel { get; set; }
        string FormularName { get; set; }
        string Nationalitaet { get; set; }
        /// <summary>
        /// Person, Unterkunft, Kurs and KursTeilnehmer are stored as SmallInt ids, so each may be
        /// null when the job does not concern it.
        /// </summary>
        IPerson Person { get; set; }
        IUnterkunft Unterkunft { get; set; }
        IKurs Kurs { get; set; }
        IFluechtlingKurs KursTeilnehmer { get; set; }
        string RaumNr { get; set; }
        /// <summary>
        /// Placeholders passed to the form when it is printed.
        /// </summary>
        DruckPlatzhalter[] DruckParameter { get; set; }
        /// <summary>
        /// Refugee whose document store receives the archived printout.
        /// </summary>
        IFluechtling ArchivZiel { get; set; }

        /// <summary>
        /// Both overloads extend DruckParameter instead of replacing it.
        /// </summary>
        void AddPlatzhalter(DruckPlatzhalter[] ph);
        void AddPlatzhalter(string Name, string Wert);
    }
}
