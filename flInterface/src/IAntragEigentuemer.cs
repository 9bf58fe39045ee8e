/*
 * Implemented by objects that hold applications, returned as an array through an IFlueMa.
 */
namespace flInterface
{
    public interface IAntragEigentümer
    {
        IAntrag[] GetAntraege(IFlueMa fm);
    }
}
