/*
 * A note with title, category, text, a nullable creation time, an author both as IPerson and as a
 * name, and a privacy flag.
 */
using System;

namespace flInterface
{
    public interface IAnmerkung : IDBLabelObject
    {
        string Titel { get; set; }
        string Kategorie { get; set; }
        string Anmerkungen { get; set; }
        DateTime? Erstellt { get; set; }
        IPerson Verfasser { get; set; }
        string VerfasserName { get; set; }
        bool Privat { get; set; }
    }
}
