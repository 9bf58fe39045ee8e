/*
 * One history step of an IAntrag: forwarder, handler, a note and a non-nullable time.
 */
using System;

namespace flInterface
{
    public interface IAntragHistorie : IDBObjekt
    {
        IAntrag Antrag { get; set; }
        IPerson Weiterleiter { get; set; }
        IPerson Bearbeiter { get; set; }
        DateTime Bearbeitet { get; set; }
        string Hinweis { get; set; }
    }
}
