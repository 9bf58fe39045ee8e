/*
 * The HTML counterpart of the part list: each part holds markup in Text. Merging joins the texts,
 * separated by a space side by side or by "<br>" when stacked, and clears the list. Images, EMF
 * data and skips add nothing and return 0; rectangles and lines become "<hr>". AddText does no
 * wrapping and hands the whole text to AddString.
 */
using System;
using Utils;

namespace DruckSystem
{
    public class HT_Teil:DruckSystem.Teil
    {
        public string Text;
        public HT_Teil() : base() { }
    }

    //*********************************************************************
    public class HT_TeilListe:DruckSystem.TeilListe
    {
        public HT_TeilListe(DruckSystem.DruckAusgabe da):base( da )
        {
        }

        public override Teil SetzeNebeneinander()
        {
            HT_Teil t = new HT_Teil( );
            t.Laenge=0 ;
            t.Breite=0 ;
            System.Text.StringBuilder s = new System.Text.StringBuilder( );
            foreach (HT_Teil ti in Liste)
            {
                s.Append( ti.Text );
                s.Append( " " );
                t.Laenge=Math.Max(t.Laenge ,ti.Laenge );
                // Each part's width is increased in place by the width of a space in da.fNormal,
                // matching the space appended, and the sum forms the merged width.
                t.Breite=t.Breite + ( ti.Breite=ti.Breite + da.TextWidth(da.fNormal," ")) ;
            }
            t.Text = s.ToString( );
            Clear( );
            return t;
        }
        public override Teil SetzeUntereinander(double Breite, DruckSystem.Ausrichtung Format)
        {
            HT_Teil t = new HT_Teil( );
            t.Laenge=0 ;
            t.Breite=0 ;
            System.Text.StringBuilder s = new System.Text.StringBuilder( );
            foreach (HT_Teil ti in Liste)
            {
                s.Append( ti.Text );
                s.Append( "<br>" );
                // Stacked lengths add up and the width is the widest part.
                t.Laenge=t.Laenge + ti.Laenge  ;
                t.Breite=Math.Max(t.Breite,  ti.Breite) ;
            }
            t.Text = s.ToString( );
            Clear( );
            return t;
        }
        public override double AddImage(Cairo.ImageSurface im, double Breite, bool callerDispose = true)
        {
            return 0;
        }
        public override double AddEMF(byte[] bEMF, double Breite, double Hoehe)
        {
            return 0;
        }
        public override double AddRect(double Breite, double Hoehe, Cairo.Color col)
        {
            // A rectangle is shown as a horizontal rule.
            return AddLine(Breite, col);
        }

        public override double AddSkip(double skip)
        {
            return 0;
        }
        public override double AddLine(double LineWidth, Cairo.Color LineColor)
        {
            HT_Teil t = new HT_Teil( );
            t.Text="<hr>";
            AddTeil( t );
            // Returns 0, so a rule takes no length.
            return 0;
        }

        public override double AddString(string Wort, SchriftDefinition Font, bool Senkrecht, Cairo.Color fg)
        {
            HT_Teil t = new HT_Teil( );
            // A color span is written only if a channel exceeds 0.01, so black text stays plain;
            // each channel goes from 0..1 to 0..255 and two digits via Tools.IntToHex.
            if( fg.R>0.01 || fg.G>0.01 || fg.B > 0.01)
                t.Text=string.Format("<span style=\"color:#{1}{2}{3}\">{0}</span>", Wort,
                Tools.IntToHex((int)(fg.R*255.0),2), 
                Tools.IntToHex((int)(fg.G*255.0),2), 
                Tools.IntToHex((int)(fg.B*255.0),2) 
                );
            else
                t.Text=Wort;
            // With a background the text is replaced by a background span around the raw word, so
            // a color span set above is not kept.
            if(HatHintergrund)
                t.Text=string.Format("<span style=\"background-color:#{1}{2}{3}\">{0}</span>", Wort,
                Tools.IntToHex((int)(Hintergrund.R*255.0),2), 
                Tools.IntToHex((int)(Hintergrund.G*255.0),2), 
                Tools.IntToHex((int)(Hintergrund.B*255.0),2) 
                );
            // Width and length are measured straight into the part's fields.
            da.TextAusmessen( Font, Wort, out t.Breite, out t.Laenge);
            AddTeil( t );
            return t.Laenge;
        }

        public override double AddText(string Text, SchriftDefinition Font, Cairo.Color fg, double Breite, Ausrichtung Format)
        {
            return AddString(Text , Font, false, fg);
        }
    }
}
