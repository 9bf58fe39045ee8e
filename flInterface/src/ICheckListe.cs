/*
 * A named, sortable checklist whose BuildInstanz works on a given ICheckListInstanz through an
 * IFlueMa.
 */
using System;

namespace flInterface
{
    public interface ICheckListe : IDBObjekt, IComparable<ICheckListe>
    {
        string Name { get; set; }
        string Eintragungen { get; set; }
        void BuildInstanz(IFlueMa fm, ICheckListInstanz i);
    }
}
