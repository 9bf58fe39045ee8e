/*
 * Builds an HTML table as text for the HTML output. AddItem opens a row or a next cell, EndLine
 * closes the open row, and DumpTab closes the table, puts the markup into one HT_Teil added to the
 * given list and by default starts a new table.
 */
using System.Text;

namespace DruckSystem
{
    public class HT_TabellenAusgabe:TabellenAusgabe
    {
        StringBuilder st;
        /// <summary>
        /// gibt an, ob mit der ausgabe einer Spalte angefangen wurde (wenn ja sind vor der Ausgabe nur noch Spalten, sonst auch Zeilenanfänge)
        /// </summary>
        bool InLine;
        public HT_TabellenAusgabe(DruckAusgabe da) : base(da)
        {
            Clear( );
        }
        
        public override void Clear()
        {
            // Resets the markup to an open table and the state to "no row open".
            st=new StringBuilder( "\n<table border=\"1\">" );
            InLine=false;
        }
        
        public override void AddItem(Teil t)
        {
            // Inside a row only the cell is switched; otherwise a new row is opened first.
            if( InLine )
               st.Append( "</td><td>" );
            else
                st.Append( "<tr><td>" );
            InLine=true;
            st.Append(((HT_Teil)t).Text);
        }

        public override void EndLine()
        {
            // Does nothing when no row is open, so repeated calls add no empty rows.
            if( InLine )
                {
                st.Append( "</td></tr>\n" );
                InLine=false;
                }
        }

        public override void DumpTab(TeilListe Ausgabe, bool Umbrechen = false, bool ErsteWiederholen = false, double BreitenAnteil = 1, double skip = 0, bool clear = true)
        {
            HT_Teil h = new HT_Teil( );
            st.Append( "</table>\n" );
            h.Text=st.ToString( );
            if( clear)
                Clear( );
            Ausgabe.AddTeil(h );
        }
    }
}
