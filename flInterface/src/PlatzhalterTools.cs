/*
 * Builds four family-list placeholder texts from a group of persons and stores them in the
 * placeholder dictionary under fixed keys. The persons are first sorted by birth date. Each list
 * then joins one entry per person with a comma and a space. The Uc variants upper-case the
 * surname, and the Geb variants add the formatted birth date in parentheses when one is known. A
 * null or empty family still sets all four keys, each to an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Utils;
using Tools = Utils.Tools;

#nullable enable

namespace flInterface
{
    public static class PlatzhalterTools
    {
        public static void FamListen(SDict<string, object?> idx, IFluechtling[]? fam)
        {
            StringBuilder sbFamListe = new StringBuilder();
            StringBuilder sbFamListeUc = new StringBuilder();
            StringBuilder sbFamListeGeb = new StringBuilder();
            StringBuilder sbFamListeUcGeb = new StringBuilder();
            if (fam is { Length: > 0 })
            {
                // Sorting a copy leaves the caller's array in its original order.
                List<IFluechtling> flist = new List<IFluechtling>(fam);
                flist.Sort((f1, f2) => Tools.DatumCompare(f1.GeburtsDatum, f2.GeburtsDatum));

                foreach (IFluechtling x in flist)
                {
                    // The first builder's length decides the separator for all four builders; this
                    // works because each builder gets an entry for every person.
                    if (sbFamListe.Length > 0)
                    {
                        sbFamListe.Append(", ");
                        sbFamListeGeb.Append(", ");
                        sbFamListeUc.Append(", ");
                        sbFamListeUcGeb.Append(", ");
                    }
                    sbFamListe.Append($"{x.Vorname} {x.Name}");
                    // A null surname becomes an empty string before ToUpper.
                    sbFamListeUc.Append($"{x.Vorname} {(x.Name ?? "").ToUpper()}");
                    if (x.GeburtsDatum.HasValue)
                    {
                        sbFamListeGeb.Append($"{x.Vorname} {x.Name} ({Tools.Date2Str(x.GeburtsDatum)})");
                        sbFamListeUcGeb.Append($"{x.Vorname} {(x.Name ?? "").ToUpper()} ({Tools.Date2Str(x.GeburtsDatum)})");
                    }
                    else
                    {
                        sbFamListeGeb.Append($"{x.Vorname} {x.Name}");
                        sbFamListeUcGeb.Append($"{x.Vorname} {(x.Name ?? "").ToUpper()}");
                    }
                }
            }

            idx["FamListe"] = sbFamListe.ToString();
            idx["FamListeGeb"] = sbFamListeGeb.ToString();
            idx["FamListeUc"] = sbFamListeUc.ToString();
            idx["FamListeUcGeb"] = sbFamListeUcGeb.ToString();
        }
    }
}
