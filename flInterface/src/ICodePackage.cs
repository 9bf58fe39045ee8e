/*
 * Runs jobs by name for an IFluechtling; HatJob reports whether a name is known.
 */
namespace flInterface
{
    public interface ICodePackage
    {
        void RunJob(IFlueMa fm, string jobName, IFluechtling curFl);
        bool HatJob(string jobName);
        string GetErrors();
    }
}
