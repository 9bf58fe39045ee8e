using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace flInterface
{
    /// <summary>
    /// Ein Index für die Platzhalter. Er enthält alle Namensteile
    /// für eine vollständige Auflösung, um das Suchen im Inputfile zu
    /// beschleunigen.<br/>
    /// Datum_0123 liefert beispielsweise die Einträge: Datum, Datum_ und Datum_0123
    /// für die Suche in der Dokumentvorlage.
    /// </summary>
    public class PlatzhalterIndex
    {
        private readonly List<string> pListe = new List<string>();
        private readonly Utils.Set<string> prefixe = new Utils.Set<string>();

        public PlatzhalterIndex(IEnumerable<string> pNamen)
        {
            // Every name contributes all of its prefixes so partial text in the template can be
            // tested quickly.
            foreach (string pNamen1 in pNamen)
            {
                Add(pNamen1);
            }
        }

        public void Add(string ph)
        {
            pListe.Add(ph);
            StringBuilder sb = new StringBuilder();
            // The full name is added even when it contains neither separator.
            this.prefixe.Add(ph);

            // For "Datum_0123" this adds "Datum", "Datum_" and "Datum_0123", plus a trailing
            // "Datum_0123_".
            foreach (string x in ph.Split('_'))
            {
                sb.Append(x);
                prefixe.Add(sb.ToString());
                sb.Append('_');
                prefixe.Add(sb.ToString());
            }

            // The builder is reset so hyphen prefixes are built independently of underscore
            // prefixes.
            sb.Clear();
            foreach (string x in ph.Split('-'))
            {
                sb.Append(x);
                prefixe.Add(sb.ToString());
                sb.Append('-');
                prefixe.Add(sb.ToString());
            }
        }

        /// <summary>
        /// True as soon as any argument is a known prefix; no arguments gives false.
        /// </summary>
        public bool HatPrefix(params string[] p)
        {
            foreach (string p1 in p)
            {
                if (prefixe.Contains(p1))
                    return true;
            }

            return false;
        }
    }
}
