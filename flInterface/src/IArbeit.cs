/*
 * A work entry of an IFluechtling that is also an IVonBis and IDokumentEigentümer.
 */
namespace flInterface
{
    public interface IArbeit : IDokumentEigentümer, IDBObjekt, IVonBis
    {
        IFluechtling Fluechtling { get; set; }
        string Art { get; set; }
        string Beschreibung { get; set; }
    }
}
