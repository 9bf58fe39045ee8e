/*
 * Places a data column by number, column, Reiter and title within a DynBereiche area.
 */
namespace flInterface
{
    public interface IDatenSpalte : IDBObjekt
    {
        int Nummer { get; set; }
        int Spalte { get; set; }
        string Reiter { get; set; }
        string Titel { get; set; }
        DynBereiche Bereich { get; set; }
    }
}
