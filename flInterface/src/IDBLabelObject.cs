/*
 * Adds a settable Label to IDBObjekt; IAnmerkung builds on it.
 */
namespace flInterface
{
    public interface IDBLabelObject : IDBObjekt
    {
        string Label { get; set; }
    }
}
