/*
 * A checklist instance linked to an IFluechtling and an IUnterkunft; IComparable lets lists of
 * instances be sorted, and its items come from GetItems, which needs an IFlueMa.
 */
using System;

namespace flInterface
{
    public interface ICheckListInstanz : IDBObjekt, IComparable<ICheckListInstanz>
    {
        IFluechtling Fluechtling { get; set; }
        IUnterkunft Unterkunft { get; set; }
        string Name { get; set; }
        string Hinweis { get; set; }
        DateTime? Erstellung { get; set; }
        IPerson Ersteller { get; set; }
        IPerson Bearbeiter { get; set; }
        ICheckListInstanzItem[] GetItems(IFlueMa fm);
    }
}
