/*
 * One entry of an ICheckListInstanz, numbered by LfdNr, recording who edited it and when;
 * IComparable lets item lists be sorted.
 */
using System;

namespace flInterface
{
    public interface ICheckListInstanzItem : IDBObjekt, IComparable<ICheckListInstanzItem>
    {
        ICheckListInstanz Instanz { get; set; }
        int LfdNr { get; set; }
        string Titel { get; set; }
        string Anmerkung { get; set; }
        DateTime? BearbeitetAm { get; set; }
        IPerson BearbeitetVon { get; set; }
    }
}
