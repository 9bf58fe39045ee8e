/*
 * Address record stored as an IDBObjekt, with editable name, location and contact fields.
 */
namespace flInterface
{
    public interface IAdresse : IDBObjekt
    {
        string Kategorie { get; set; }
        string Firma { get; set; }
        string Name { get; set; }
        string Vorname { get; set; }
        string Geschlecht { get; set; }
        string Strasse { get; set; }
        string PLZ { get; set; }
        string Ort { get; set; }
        string StadtTeil { get; set; }
        string Telefon { get; set; }

        /// <summary>
        /// Getter only, so this interface gives callers no way to set it.
        /// </summary>
        string Kennung { get; }
    }
}
