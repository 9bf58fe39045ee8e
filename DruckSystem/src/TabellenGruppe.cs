/*
 * Groups several tables with text before and after them; the constructors create empty builders
 * and an empty list so no field is null, and the params constructor adds the given tables in
 * order.
 */
using System.Collections.Generic;
using System.Text;

namespace DruckSystem
{
    public class TabellenGruppe
    {
        public StringBuilder ueberTabellen;
        public StringBuilder unterTabellen;
        public List<Tabelle> tabellen;

        public TabellenGruppe()
        {
            tabellen = new List<Tabelle>();
            ueberTabellen = new StringBuilder();
            unterTabellen = new StringBuilder();
        }

        public TabellenGruppe(params Tabelle[] tabellen)
            : this()
        {
            this.tabellen.AddRange(tabellen);
        }
    }
}
