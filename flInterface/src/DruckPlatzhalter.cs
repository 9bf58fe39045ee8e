using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Trace = System.Diagnostics.Trace;

#nullable enable

namespace flInterface
{
    /// <summary>
    /// Definiert ein Vorkommen vom Platzhalter, der durch einen Wert im
    /// Druckdokument ersetzt werden soll. Der Platzhalter wird in der Dokumentvorlage
    /// in der Form &lt;&lt;Name_ID&gt;&gt; gesetzt.
    /// </summary>
    public struct DruckPlatzhalter
    {
        //--- Konstanten ---
        private const char TrennZeichen = '⏏';

        public string Name;
        public string Wert;
        public DynBereiche dBereich;
        public int col;

        /// <summary>
        /// Erstellt einen Platzhalter
        /// </summary>
        /// <param name="Name">Name in der GUI</param>
        /// <param name="Wert">Wert für die Ersetzung</param>
        public static DruckPlatzhalter Create(string Name, object? Wert, DynBereiche dBereich = DynBereiche.Keiner, int col = 0)
        {
            // Wert is always stored as a string, converted once here so lookups and serialisation
            // need no type checks.
            return new DruckPlatzhalter
            {
                Name = Name,
                Wert = Utils.Tools.GetString(Wert),
                dBereich = dBereich,
                col = col
            };
        }

        /// <summary>
        /// Gibt den Wert für einen Platzhalter ins einer Liste aus
        /// </summary>
        /// <param name="pl">Platzhalterliste</param>
        /// <param name="Name">platzhalter Name</param>
        /// <returns>Wert oder leerer String</returns>
        public static string? Get(DruckPlatzhalter[] pl, string Name)
        {
            // Names match case-insensitively and the first match wins when a name occurs more than
            // once.
            foreach (DruckPlatzhalter x in pl)
            {
                if (Utils.Tools.GleichCI(x.Name, Name))
                    return x.Wert;
            }
            // A missing name yields an empty string, never null, so callers cannot tell absent
            // from empty.
            return "";
        }

        /// <summary>
        /// Sucht den Index für einen Platzhalter in einer Liste
        /// </summary>
        /// <param name="pl">Platzhalterliste</param>
        /// <param name="Name">platzhalter Name</param>
        /// <returns>Index oder -1, wenn nicht gefunden</returns>
        public static int Find(DruckPlatzhalter[] pl, string Name)
        {
            // Uses the same case-insensitive match as Get, so Find and Get agree on which entry is
            // meant.
            return Array.FindIndex(pl, p => Utils.Tools.GleichCI(p.Name, Name));
        }

        /// <summary>
        /// Ändert für einen Platzhalter den Wert in einer bestehenden einer Liste
        /// </summary>
        /// <param name="pl">Platzhalterliste</param>
        /// <param name="Name">platzhalter Name</param>
        /// <param name="Wert">neuer Wert</param>
        public static void Modify(DruckPlatzhalter[] pl, string Name, string Wert)
        {
            // Every entry with a matching name is changed, not only the first; the array is
            // modified in place.
            for (int i = pl.Length - 1; i >= 0; i--)
            {
                if (Utils.Tools.GleichCI(pl[i].Name, Name))
                    pl[i].Wert = Wert;
            }
        }

        /// <summary>
        /// Serialisiere eine Liste von Platzhaltern für die Ablage in der Tabelle.
        /// </summary>
        /// <param name="dl">Liste von Platzhaltern</param>
        /// <returns>String, der in der Tabelle abgelegt werden kann</returns>
        public static string Ser(IEnumerable<DruckPlatzhalter> dl)
        {
            StringBuilder sb = new StringBuilder();

            // Each name and value is followed by the separator, so two entries give "A⏏1⏏B⏏2⏏"
            // including a trailing separator.
            foreach (DruckPlatzhalter dph in dl)
            {
                sb.Append(dph.Name);
                sb.Append(TrennZeichen);
                sb.Append(dph.Wert);
                sb.Append(TrennZeichen);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Produces one pair in the Ser format so it can be appended to an already serialised
        /// string.
        /// </summary>
        public static string SerAdd(string Name, string Wert)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Name);
            sb.Append(TrennZeichen);
            sb.Append(Wert);
            sb.Append(TrennZeichen);
            return sb.ToString();
        }

        /// <summary>
        /// Wandelt eine String mit serialisierten Platzhaltern in eine Liste von Platzhaltern um
        /// </summary>
        /// <param name="s">Serialisierte Liste von Platzhaltern</param>
        /// <returns>Liste von Platzhaltern</returns>
        public static DruckPlatzhalter[] UnSer(string s)
        {
            List<DruckPlatzhalter> lisDPL = new List<DruckPlatzhalter>();

            // Empty or whitespace input gives an empty array instead of one entry with an empty
            // name.
            if (!string.IsNullOrWhiteSpace(s))
            {
                // The trailing separator leaves an empty last element, so "A⏏1⏏" splits into three
                // parts and yields one pair.
                string[] pl = s.Split(TrennZeichen);

                // Stops when fewer than two parts remain, so a dangling name or the empty tail is
                // dropped.
                for (int i = 0; i + 1 < pl.Length; )
                {
                    string Name = pl[i++];
                    string Wert = pl[i++];

                    // Range and column fall back to their defaults; only name and value survive
                    // serialisation.
                    lisDPL.Add(Create(Name, Wert));
                }
            }

            return lisDPL.ToArray();
        }

        /// <summary>
        /// Gibt die Namen einer Platzhalterliste als stringarray aus
        /// </summary>
        public static string[] GetNamen(DruckPlatzhalter[] pl)
        {
            var lis = new List<string>();
            foreach (DruckPlatzhalter ph in pl)
            {
                lis.Add(ph.Name);
            }
            // Sorted for display, so the order no longer matches the indices of the source array.
            lis.Sort();
            return lis.ToArray();
        }

        public override string ToString()
        {
            return $"Platzhalter: {Name}={Wert}";
        }
    }
}
