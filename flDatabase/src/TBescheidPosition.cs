using System;
using System.Collections.Generic;
using System.Text;
using flInterface;
using Utils;
using DBTools;

namespace flDatabase
{
    /// <summary>
    /// Wrapper für Datenbankabgleiche zum Thema Bescheidsposition.
    /// </summary>
    public class TBescheidPosition : DBObjekt, IBescheidPosition
    {
        /// <summary>
        /// Meine Gebührenordnung
        /// </summary>
        public IGebührenOrdnung GebOrdnung { get; set; }
        /// <summary>
        /// Mein Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Mein Betrag
        /// </summary>
        public double? Betrag { get; set; }
        /// <summary>
        /// Meine BK-Bedingung
        /// </summary>
        public string Betriebskosten { get; set; }
        /// <summary>
        /// Meine Art
        /// </summary>
        public string Art { get; set; }
        /// <summary>
        /// Mein Status
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Mein GebStatus
        /// </summary>
        public string GebStatus { get; set; }
        /// <summary>
        /// Mein KT
        /// </summary>
        public string KostenTraeger { get; set; }
        /// <summary>
        /// Mein MaxAlter
        /// </summary>
        public int? MaxAlter { get; set; }
        /// <summary>
        /// Meine RaumBelegung
        /// </summary>
        public int? RaumBelegung { get; set; }
        /// <summary>
        /// Mein FamVorstand
        /// </summary>
        public bool FamVorstand { get; set; }
        /// <summary>
        /// Meine FamPos
        /// </summary>
        public int? FamPos { get; set; }
        /// <summary>
        /// Meine KindPos
        /// </summary>
        public int? KindPos { get; set; }
        /// <summary>
        /// Meine ErwPos
        /// </summary>
        public int? ErwPos { get; set; }
        /// <summary>
        /// Meine Familiengröße
        /// </summary>
        public int? FamGröße { get; set; }
        /// <summary>
        /// Meine Erwachsenenzahl
        /// </summary>
        public int? ErwZahl { get; set; }
        /// <summary>
        /// Meine FamilienZugehörigkeit
        /// </summary>
        public FamilienZugehörigkeit Familie { get; set; }
        /// <summary>
        /// Meine Berechnungsart
        /// </summary>
        public BerechnungArt Berechnung { get; set; }
        /// <summary>
        /// Meine FremdKassenZeichen
        /// </summary>
        public string FremdKassenzeichen { get; set; }

        /// <summary>
        /// Konstruktor mit der Datenbank-id
        /// </summary>
        /// <param name="id"></param>
        public TBescheidPosition(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Nutzerdefinierte Stringkonvertierung mit Name/Art/Betrag
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Tools.o2s formats the nullable Betrag, so a missing amount still yields a string
            // instead of failing in Format.
            return String.Format("BescheidPosition: {0} / {1}: {2}", Name, Art, Tools.o2s(Betrag));
        }



        /// <summary>
        /// Liefert die Feldnamen für die Datenbankabfrage.
        /// </summary>
        /// <returns></returns>
        public override string GetLoadFields()
        {
            // The order of these columns is the read order in Load: each name's position is the
            // offset read there. Adding, removing or reordering a column here needs the same
            // change to the ofs reads.
            return "id,Name,Art,Betrag,Betriebskosten,GebOrdnung,Status,GebStatus,FremdKassenzeichen,KostenTraeger,MaxAlter,RaumBelegung,FamVorstand,FamPos,KindPos,ErwPos,FamGroesse,ErwZahl,Familie,Berechnung";
        }

        /// <summary>
        /// Lädt die Properties aus dem Abfrageergebnis.
        /// </summary>
        /// <param name="fm">Der aufrufende FluMaster</param>
        /// <param name="ps">Ergebnis der Datenbankabfrage</param>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            // Runs before the null check, so the marker is set even when no result row is passed.
            SetLoadMarker(fm);
            // Stays 0 when ps is null, so GebOrdnung is then looked up with id 0.
            int tmpi = 0;
            if (ps != null)
            {
                BeginRead();
                int ofs = 0;
                // ofs advances once per column in GetLoadFields order. Skipping or adding a read
                // shifts every later field onto the wrong column.
                id = ps.GetValInt(ofs++);
                Name = Read("Name", ps.GetValString(ofs++));
                Art = Read("Art", ps.GetValString(ofs++));
                Betrag = Read("Betrag", ps.GetValDoubleNull(ofs++));
                Betriebskosten = Read("Betriebskosten", ps.GetValString(ofs++));
                // Only the fee schedule id is kept here. The object is resolved after the block,
                // once all columns are read.
                tmpi = Read("GebOrdnung", ps.GetValInt(ofs++), true);
                Status = Read("Status", ps.GetValString(ofs++));
                GebStatus = Read("GebStatus", ps.GetValString(ofs++));
                FremdKassenzeichen = Read("FremdKassenzeichen", ps.GetValString(ofs++));
                KostenTraeger = Read("KostenTraeger", ps.GetValString(ofs++));
                MaxAlter = Read("MaxAlter", ps.GetValIntNull(ofs++));
                RaumBelegung = Read("RaumBelegung", ps.GetValIntNull(ofs++));
                FamVorstand = Read("FamVorstand", ps.GetValBool(ofs++));
                FamPos = Read("FamPos", ps.GetValIntNull(ofs++));
                KindPos = Read("KindPos", ps.GetValIntNull(ofs++));
                ErwPos = Read("ErwPos", ps.GetValIntNull(ofs++));
                // The column name is FamGroesse without the umlaut, unlike the property. The same
                // spelling is used in DatenSpeichern.
                FamGröße = Read("FamGroesse", ps.GetValIntNull(ofs++));
                ErwZahl = Read("ErwZahl", ps.GetValIntNull(ofs++));
                // Stored as an int and cast straight to the enum, so a value outside its defined
                // members still loads as that number.
                Familie = (FamilienZugehörigkeit)Read("Familie", ps.GetValInt(ofs++));
                Berechnung = (BerechnungArt)Read("Berechnung", ps.GetValInt(ofs++));
            }

            // Also runs when ps is null, so Load(fm, null) resets GebOrdnung to whatever id 0
            // resolves to.
            GebOrdnung = fm.GetItem<IGebührenOrdnung>(tmpi);
        }

        /// <summary>
        /// Aktualisiert is Datenbank.
        /// </summary>
        /// <param name="fm">Der aufrufende FluMaster</param>
        public override void DatenSpeichern(IFlueMa fm)
        {
            // The database is taken before the try, and the finally always releases it, even when
            // an Update or EndUpdate throws.
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Name", Name);
                Update("Art", Art);
                Update("Betrag", Betrag);
                Update("Betriebskosten", Betriebskosten);
                // The fee schedule object is passed as is, and Update derives the stored value
                // from it. The matching read in Load takes an int id.
                Update("GebOrdnung", GebOrdnung);
                Update("Status", Status);
                Update("GebStatus", GebStatus);
                Update("FremdKassenzeichen", FremdKassenzeichen);
                Update("KostenTraeger", KostenTraeger);
                Update("MaxAlter", MaxAlter);
                Update("RaumBelegung", RaumBelegung);
                Update("FamVorstand", FamVorstand);
                Update("FamPos", FamPos);
                Update("KindPos", KindPos);
                Update("ErwPos", ErwPos);
                Update("FamGroesse", FamGröße);
                Update("ErwZahl", ErwZahl);
                // The enums are written as ints so they match the int reads and casts in Load.
                Update("Familie", (int)Familie);
                Update("Berechnung", (int)Berechnung);
                EndUpdate();
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// Speichert Werte aus einem Import.
        /// </summary>
        /// <param name="o">Die importierten Werte</param>
        /// <param name="fm">Der aufrufende FluMaster</param>
        /// <param name="up">Wird auf true gesetzt, wenn das Objekt später upzudaten ist</param>
        /// <param name="idx">gibt an, bis zu welchem angegebenen Wert der Import mit der Datenstruktur zwingend übereinstimmen muss</param>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            // Index 0 of the import row is not read here, and the values start at 1. On return,
            // idx is the position after the last column consumed, 19 here.
            idx = 1;
            // The column order here must match the order WerteLaden writes: Name, Art, Betrag,
            // Status, MaxAlter, FamVorstand, Berechnung, and so on. Export and import only
            // round-trip while both lists agree.
            Name = WertSpeichern(o[idx++], Name, ref up);
            Art = WertSpeichern(o[idx++], Art, ref up);
            Betrag = WertSpeichern(o[idx++], Betrag, ref up);
            Status = WertSpeichern(o[idx++], Status, ref up);
            MaxAlter = WertSpeichern(o[idx++], MaxAlter, ref up);
            FamVorstand = WertSpeichern(o[idx++], FamVorstand, ref up);
            // The import carries the display name of the calculation type. fm maps it back to the
            // enum, mirroring NameBerechnungArt in WerteLaden.
            Berechnung = WertSpeichernEN<BerechnungArt>(fm.GetBerechnungArt(Tools.GetString(o[idx++])), Berechnung, ref up);
            KostenTraeger = WertSpeichern(o[idx++], KostenTraeger, ref up);
            FamilienZugehörigkeit fze;
            // The family value is parsed case-insensitively from its enum name. If parsing fails,
            // Familie stays unchanged and up is not touched, but idx has already moved past the
            // column.
            if (Enum.TryParse(Tools.GetString(o[idx++]), true, out fze))
                Familie = WertSpeichernEN(fze, Familie, ref up);
            FamPos = WertSpeichern(o[idx++], FamPos, ref up);
            Betriebskosten = WertSpeichern(o[idx++], Betriebskosten, ref up);
            GebStatus = WertSpeichern(o[idx++], GebStatus, ref up);
            FremdKassenzeichen = WertSpeichern(o[idx++], FremdKassenzeichen, ref up);
            RaumBelegung = WertSpeichern(o[idx++], RaumBelegung, ref up);
            FamGröße = WertSpeichern(o[idx++], FamGröße, ref up);
            KindPos = WertSpeichern(o[idx++], KindPos, ref up);
            ErwPos = WertSpeichern(o[idx++], ErwPos, ref up);
            ErwZahl = WertSpeichern(o[idx++], ErwZahl, ref up);
        }

        /// <summary>
        /// Gibt die zu ladenden Werte in der angegeben Datenstruktur zurück.
        /// </summary>
        /// <param name="row">Die zu befüllende Datenstruktur</param>
        /// <param name="fm">Der aufrufende FluMaster</param>
        /// <param name="idx">Gibt alle Daten ab #idx aus (Verschiebung um #idx Datenspalten!</param>
        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            // Writes 18 values starting at idx and leaves idx after the last one. The order is the
            // column layout that WerteSpeichern reads back.
            row[idx++] = Name;
            row[idx++] = Art;
            row[idx++] = Betrag;
            row[idx++] = Status;
            row[idx++] = MaxAlter;
            row[idx++] = FamVorstand;
            row[idx++] = fm.NameBerechnungArt(Berechnung);
            row[idx++] = KostenTraeger;
            // Written as the enum name, which is what Enum.TryParse in WerteSpeichern expects on
            // import.
            row[idx++] = Familie.ToString();
            row[idx++] = FamPos;
            row[idx++] = Betriebskosten;
            row[idx++] = GebStatus;
            row[idx++] = FremdKassenzeichen;
            row[idx++] = RaumBelegung;
            row[idx++] = FamGröße;
            row[idx++] = KindPos;
            row[idx++] = ErwPos;
            row[idx++] = ErwZahl;
        }

        /// <summary>
        /// Liefert die Liste der für den Druck verfügbaren Werte.
        /// </summary>
        /// <param name="fm">Der aufrufende FluMaster</param>
        /// <param name="prefix">Der prefixe für diese Platzhalter</param>
        /// <param name="Stichtag">Der gültige Stichtag wo dies relevant ist</param>
        /// <param name="pIndex">Das vorgeladene Datensegment</param>
        /// <param name="dummies">wenn gesetzt so kanbn diese Funktion Platzhalter mit Dummywerten liefern, z.B. wenn ein Objekt nicht vorhanden ist</param>
        /// <returns>Feld mit Referenzen auf Daten</returns>
        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> ret = new List<DruckPlatzhalter>();
            ret.Add(DruckPlatzhalter.Create(prefix + "Name", Name));
            ret.Add(DruckPlatzhalter.Create(prefix + "Art", Art));
            // Unlike the raw value in WerteLaden, the amount is printed through Tools.Euro.
            ret.Add(DruckPlatzhalter.Create(prefix + "Betrag", Tools.Euro(Betrag)));
            ret.Add(DruckPlatzhalter.Create(prefix + "Betriebskosten", Betriebskosten));
            ret.Add(DruckPlatzhalter.Create(prefix + "Status", Status));
            ret.Add(DruckPlatzhalter.Create(prefix + "GebStatus", GebStatus));
            ret.Add(DruckPlatzhalter.Create(prefix + "FremdKassenzeichen", FremdKassenzeichen));
            // The placeholder is spelled with an umlaut, while the column and property use
            // KostenTraeger.
            ret.Add(DruckPlatzhalter.Create(prefix + "Kostenträger", KostenTraeger));
            ret.Add(DruckPlatzhalter.Create(prefix + "MaxAlter", MaxAlter));
            ret.Add(DruckPlatzhalter.Create(prefix + "RaumBelegung", RaumBelegung));
            ret.Add(DruckPlatzhalter.Create(prefix + "FamVorstand", FamVorstand));
            ret.Add(DruckPlatzhalter.Create(prefix + "FamPos", FamPos));
            ret.Add(DruckPlatzhalter.Create(prefix + "KindPos", KindPos));
            ret.Add(DruckPlatzhalter.Create(prefix + "ErwPos", ErwPos));
            ret.Add(DruckPlatzhalter.Create(prefix + "ErwZahl", ErwZahl));
            ret.Add(DruckPlatzhalter.Create(prefix + "FamGröße", FamGröße));
            ret.Add(DruckPlatzhalter.Create(prefix + "Familie", Familie.ToString()));
            ret.Add(DruckPlatzhalter.Create(prefix + "Berechnung", Berechnung));
            // The dynamic placeholders are appended after the fixed ones, and the combined list
            // goes to FinalizePlatzhalter.
            AddDynPlatzhalter(fm, ret, prefix, pIndex);
            return FinalizePlatzhalter(ret);
        }
    }
}
