/*
 * An education entry of an IFluechtling with type, country, kind, nullable start and end dates,
 * Abschluss and a Zeugnis flag.
 */
using System;

namespace flInterface
{
    public interface IBildung : IDBObjekt
    {
        IFluechtling Fluechtling { get; set; }
        string Typ { get; set; }
        string Land { get; set; }
        string Art { get; set; }
        DateTime? Anfang { get; set; }
        DateTime? Ende { get; set; }
        string Abschluss { get; set; }
        bool Zeugnis { get; set; }
    }
}
