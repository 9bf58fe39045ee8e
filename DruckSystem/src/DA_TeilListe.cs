/*
 * Lays out printable parts (DA_Teil), each holding a MetaFile of drawing commands, a width
 * (Breite) and a length (Laenge). Each Add method creates one part through da.NewTeil, sizes it,
 * usually draws into its MetaFile, appends it to the inherited Liste and returns its length.
 * SetzeNebeneinander and SetzeUntereinander merge the collected parts into one part, side by side
 * or stacked, and clear Liste, so the list is filled, merged, then reused. Line parts are only
 * markers until a merge, which draws them across the finished extent. AddText wraps text into
 * lines in a nested list, hyphenating through SilbenTrennung, stacks them and adds the result here
 * as one part.
 */
using Cairo;
using System;
using System.Text;

namespace DruckSystem
{
    public sealed class DA_TeilListe : DruckSystem.TeilListe
    {
        public DA_TeilListe(DruckSystem.DruckAusgabe da):base( da ) { }
        
        public override Teil SetzeNebeneinander()
        {
            // A single part is handed back unchanged, without a wrapping MetaFile or background,
            // but Liste is still cleared; an empty list falls through and yields a part of width
            // and length 0.
            if( Liste.Count == 1 )
             {
                Teil res = Liste[0];
                Liste.Clear( );
                return res;
             }
            
            // The cast relies on da.NewTeil returning a DA_Teil, as every Add method here does
            // too.
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.mf = new MetaFile( da );
            if( HatHintergrund )
                t.mf.SetHintergrund( Hintergrund );
            t.Laenge = 0;
            t.Breite = 0;

            // Gesamtgröße bestimmen
            foreach ( DA_Teil ti in Liste )
            {
                // Line parts don't raise the length because they are drawn over the full merged
                // length; every part adds its width. Example: widths 10, 2 (line), 20 and lengths
                // 5, 2, 8 give Breite 32 and Laenge 8.
                if( !ti.Linie )
                    t.Laenge = Math.Max( t.Laenge , ti.Laenge );
                t.Breite += ti.Breite;
            }

            // Einfügen
            double aussen = 0;
            foreach ( DA_Teil ti in Liste )
            {
                if (ti.Linie)
                {
                    // From its arguments, a vertical line at the current x offset from the top
                    // over the whole merged length.
                    t.mf.DrawLine( aussen, 0, 0, t.Laenge, ti.LineWidth, ti.LineColor  );
                } else
                {
                    if (ti.Senkrecht)
                    {
                        // Vertical text is bottom-aligned: with merged length 8 and part length 5
                        // it is placed at y = 3, while other parts sit at y = 0.
                        t.mf.AddData( ti.mf, aussen, t.Laenge - ti.Laenge );
                    } else
                        t.mf.AddData( ti.mf , aussen, 0 );
                }
                // Every part advances x, including lines and skips, so their widths stay reserved.
                aussen += ti.Breite;
            }
            // Clearing lets the list be filled again for the next merge.
            Liste.Clear( );
            return t;
        }
        /// <summary>
        /// First widens each non-line part narrower than Breite to Breite, shifting its drawing
        /// right or to the middle; left alignment only widens. Example: Breite 100, part width 60,
        /// Zentriert moves the data by 20.
        /// </summary>
        public override Teil SetzeUntereinander(double Breite, DruckSystem.Ausrichtung Format)
        {
            foreach ( DA_Teil ti in Liste )
            {
                if (!ti.Linie && ti.Breite < Breite)
                {
                    if (Format == Ausrichtung.Rechts )
                     {
                        ti.mf.MoveData( Breite - ti.Breite, 0 );
                     }
                    else if( Format == Ausrichtung.Zentriert ) 
                     {
                        ti.mf.MoveData( (Breite - ti.Breite)/2, 0 );
                     }
                    ti.Breite = Breite;
                }
            }
            // The single part is returned only after the alignment above, so it carries the
            // requested width.
            if( this.Liste.Count == 1 )
             {
                Teil ret=Liste[0];
                Liste.Clear( );
                return ret;
                }
            DA_Teil t = (DA_Teil)da.NewTeil( );
            // Starts at the requested width and grows below if a part is wider.
            t.Breite = Breite;
            t.Laenge = 0;
            t.Linie = false;
            // Einfügen
            double oben = 0;
            t.mf = new MetaFile( da );
            if( HatHintergrund )
                t.mf.SetHintergrund( Hintergrund );
            foreach ( DA_Teil ti in Liste )
            {
                if (!ti.Linie)
                {
                    // Non-line parts are stacked at x = 0; y advances for every part, so lines and
                    // skips keep their space.
                    t.mf.AddData( ti.mf , 0, oben );
                    t.Breite = Math.Max( t.Breite , ti.Breite );
                }
                oben += ti.Laenge;
            }
            // The final size is the larger of the extent actually drawn (maxx/maxy of the
            // MetaFile) and the summed sizes, so drawing that reaches past the declared sizes
            // still counts.
            t.Laenge=Math.Max( t.mf.maxy, oben  );
            t.Breite=Math.Max( t.mf.maxx, t.Breite  );
            // Lines are drawn in a second pass because their length, the final width, is only
            // known now; each lands at the y its part reserved.
            oben = 0;
            foreach ( DA_Teil ti in Liste )
            {
                if (ti.Linie)
                    t.mf.DrawLine( 0, oben, t.Breite, 0, ti.LineWidth, ti.LineColor );
                oben += ti.Laenge;
            }
            Liste.Clear( );
            return t;
        }
        public override double AddImage(Cairo.ImageSurface im, double Breite , bool callerDispose=true)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.Breite = Breite;
            // Keeps the aspect ratio: a 400 x 200 image at Breite 100 gets Laenge 50.
            t.Laenge = (Breite / im.Width) * im.Height;
            t.mf = new MetaFile( da );
            t.mf.DrawImage( im, 0, 0, t.Breite, t.Laenge, callerDispose );
            Liste.Add( t );
            return t.Laenge;
        }
        
        public override double AddRect(double Breite, double Hoehe, Color col)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.Breite = Breite;
            t.Laenge = Hoehe;
            t.mf = new MetaFile( da );
            t.mf.DrawRect(0,0, Breite, Hoehe, col );
            Liste.Add( t );
            return t.Laenge;
        }
        
        public override double AddEMF(byte[] bEMF , double Breite, double Hoehe)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.Breite = Breite;
            t.Laenge = Hoehe;
            t.mf = new MetaFile( da );
            t.mf.DrawEMF( bEMF , 0, 0,  t.Breite,t.Laenge );
            Liste.Add( t );
            return t.Laenge;
        }

        /// <summary>
        /// A spacer with no MetaFile that reserves skip in both directions, so it works in either
        /// merge.
        /// </summary>
        public override double AddSkip(double skip)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.Laenge = skip;
            t.Breite = skip;
            Liste.Add( t );
            return t.Laenge;
        }
        public override double AddSkipH(double skip)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            // A horizontal gap: full width, but length capped at 1 so it adds almost nothing when
            // stacked. Example: skip 5 gives Breite 5, Laenge 1.
            t.Laenge = Math.Min(skip,1);
            t.Breite = skip;
            Liste.Add( t );
            return t.Laenge;
        }
        public override double AddSkipV(double skip)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.Laenge = skip;
            // The vertical counterpart: full length, width capped at 1.
            t.Breite = Math.Min(skip,1);
            Liste.Add( t );
            return t.Laenge;
        }
        
        public override double AddLine(double LineWidth, Cairo.Color LineColor)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.mf = new MetaFile( da );
            if( HatHintergrund )
                t.mf.SetHintergrund( Hintergrund );
            // Only marks the part; the line is drawn when the list is merged. Width and length
            // both equal the line width so it reserves that much in either direction.
            t.Linie = true;
            t.LineWidth = LineWidth;
            t.LineColor = LineColor;
            t.Senkrecht = false;
            t.Breite = LineWidth;
            t.Laenge = LineWidth;
            Liste.Add( t );
            return t.Laenge;
        }

        public override double AddString(string Wort, SchriftDefinition Font, bool Senkrecht, Color fg)
        {
            DA_Teil t = (DA_Teil)da.NewTeil( );
            t.Senkrecht = Senkrecht;
            t.mf = new MetaFile( da );
            if( HatHintergrund )
                t.mf.SetHintergrund( Hintergrund );
            double w, h;
            da.TextAusmessen( Font, Wort, out w, out h );
            // The height is at least the font's ZeichenHöhe, then scaled by da.ZeilenAbstand.
            // Example: measured 10, ZeichenHöhe 12, ZeilenAbstand 1.2 gives 14.4.
            h=Math.Max(h, Font.ZeichenHöhe) * da.ZeilenAbstand;
            if (Senkrecht)
            {
                // Vertical text swaps the measured sizes, so its length runs along the text.
                t.Breite = h;
                t.Laenge = w;
            } else {
                t.Breite = w;
                t.Laenge = h;
            }
            t.mf.DrawText(Font, Senkrecht, fg, 0, 0, t.Breite, t.Laenge, Wort);
            Liste.Add( t );
            return t.Laenge;
        }
        public        override double AddText(string Text, SchriftDefinition Font, Color fg, double Breite, Ausrichtung Format)
        {
            // Null text is treated as empty.
            char [] cText = (Text??"").ToCharArray( );
            // Trailing characters up to ' ' are cut off by lowering iEnd; the first character is
            // kept even if blank, and empty text leaves iEnd at -1 so the loop below does nothing.
            int iEnd=cText.Length-1;
            while (iEnd>0 && cText[iEnd]<=' ')
                iEnd--;

            // Lines are collected in a separate list so this list only receives the finished,
            // stacked block.
            DA_TeilListe Ausgabe = (DA_TeilListe) da.NewList( );
            if( HatHintergrund )
                Ausgabe.SetHintergrund( Hintergrund );
            StringBuilder AktuelleZeile = new StringBuilder( );
            StringBuilder Wort = new StringBuilder( );
            for (int i = 0; i <= iEnd; i++)
            {
                if (cText[i] == '\n')
                {
                    // A newline finishes the pending word and emits the current line; an empty
                    // line is emitted as " " so blank lines keep their height.
                    WortAbschliessen( Wort, AktuelleZeile, Font, fg, Breite, Ausgabe );
                    if (AktuelleZeile.Length == 0)
                        Ausgabe.AddString( " ", Font, false, fg );
                    else
                    {
                        Ausgabe.AddString( AktuelleZeile.ToString( ).TrimEnd( ), Font, false, fg );
                        AktuelleZeile.Length = 0;
                    }
                } else if (char.IsLetterOrDigit( cText[i] )) // oder Wortbestandteil
                    Wort.Append( cText[i] );
                else if ( cText[i] != '\r')
                {
                    // Any other character except '\r' ends the word and stays attached to it, so a
                    // space or punctuation travels with the preceding word; '\r' is dropped.
                    Wort.Append( cText[i] );
                    WortAbschliessen( Wort, AktuelleZeile, Font, fg, Breite, Ausgabe );
                }
            }
            // Flushes the last word, then the last unfinished line.
            WortAbschliessen( Wort, AktuelleZeile, Font, fg, Breite, Ausgabe );

            if (AktuelleZeile.Length > 0)
                Ausgabe.AddString( AktuelleZeile.ToString( ).TrimEnd( ), Font, false, fg );

            // Guarantees at least one line, so empty text still yields a part of one line height.
            if( Ausgabe.IstLeer( ) )
                Ausgabe.AddString( "" , Font, false, fg );

            // Stacks the lines within Breite using Format and adds them here as a single part.
            DA_Teil ret = (DA_Teil)Ausgabe.SetzeUntereinander(Breite, Format);
            this.Liste.Add( ret );
            return ret.Laenge;

        }

        /// <summary>
        /// Moves the word collected in Wort onto the current line or, if it doesn't fit in Breite,
        /// emits finished lines into Zeilen, splitting the word at SilbenTrennung positions with a
        /// hyphen. Wort is always emptied, and a trailing whitespace character of the word is put
        /// back after it.
        /// </summary>
        private void WortAbschliessen(StringBuilder Wort, StringBuilder AktuelleZeile, SchriftDefinition Font, Color fg, double Breite, TeilListe Zeilen)
        {
            string aWort = Wort.ToString( );
            Wort.Length = 0;
            // The greedy ".*" leaves only the last whitespace character for the group, e.g. "Haus
            // " yields " "; words without whitespace leave hasSpace false.
            var m = System.Text.RegularExpressions.Regex.Match( aWort , @"^.*(\s+)" );
            bool hasSpace=m.Success;
            string spaces="";
            if (m.Success)
               spaces = m.Groups[1].Value;
            aWort = aWort.TrimEnd( );
            if( aWort.Length > 0)
            {
                string akt = AktuelleZeile.ToString( );
                // The width is measured without the trailing space, so a space never forces a
                // break.
                if (da.TextWidth( Font, akt + aWort ) <= Breite) // passt noch in die aktuelle Zeile
                {
                    AktuelleZeile.Append( aWort );
                    if( hasSpace )
                        AktuelleZeile.Append(spaces);
                    return;
                } else
                {
                    // The returned positions are used as character indices into aWort and tried
                    // from the last one backwards.
                    int[] teil = SilbenTrennung.Trennung( aWort );
                    int l = teil.Length;
                    // Without split positions the current line is emitted and the whole word
                    // starts the next line, even if it is wider than Breite.
                    if( l == 0 )
                    {
                        Zeilen.AddString( akt.TrimEnd( ), Font, false, fg );
                        AktuelleZeile.Length = 0;
                        AktuelleZeile.Append( aWort );
                        if( hasSpace )
                            AktuelleZeile.Append(spaces);
                        return;
                    }
                    // anfang is the index where the still unplaced rest of the word begins.
                    int anfang = 0;
                    while (true)
                    {
                        akt=AktuelleZeile.ToString();
                        string r=aWort.Substring( anfang );
                        // Once the rest fits it is appended; its space is added after the loop
                        // ends.
                        if (da.TextWidth(Font,  akt+r) <= Breite) // verbleibenden Rest in die Zeile
                        {
                            AktuelleZeile.Append( r );
                            break;
                        }
                        int i=l-1;
                        while(true) // Suche von hinten nach Trennstelle aus liste, die noch diese Zeile passt
                        {
                            // The piece runs from anfang to the split plus a hyphen; the width
                            // test adds one more "-", leaving a hyphen's width of margin.
                            r = aWort.Substring( anfang, teil[i]-anfang) + "-";
                            if(teil [i] > anfang &&  da.TextWidth( Font, akt + r + "-" ) <= Breite)
                            {
                                AktuelleZeile.Append( r  );
                                Zeilen.AddString( AktuelleZeile.ToString().TrimEnd( ) , Font, false, fg );
                                AktuelleZeile.Length = 0;
                                anfang = teil[i];
                                break;
                            } else if (i!=0 && teil[i-1] > anfang && teil[i] > anfang)
                            {
                                // Steps to an earlier split while it still lies after anfang.
                                i--;
                                continue;
                            } else
                            {
                                // No split fits on this line: flush it if anything is on it and
                                // continue on a new one.
                                if( akt.Length > 0 )
                                    Zeilen.AddString( akt.TrimEnd( ) , Font, false, fg );
                                AktuelleZeile.Length = 0;
                                string aWort2=aWort.Substring(anfang);
                                // The whole rest goes onto the new line if it fits or the piece is
                                // empty; otherwise the piece at the earliest usable split, with
                                // its hyphen, goes there and the loop continues from that split.
                                if (r.Length <= 1 || da.TextWidth( Font, aWort2  ) <= Breite)
                                {
                                    AktuelleZeile.Append( aWort2 );
                                    if( hasSpace )
                                        AktuelleZeile.Append(spaces);
                                    return;
                                } else
                                {
                                    AktuelleZeile.Append( r );
                                    anfang = teil[i];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when the word was empty or its rest fitted at the check above.
            if (hasSpace)
                AktuelleZeile.Append(spaces);
        }

    }
}
