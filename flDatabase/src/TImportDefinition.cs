/*
 * A stored import configuration: file format settings, marker filters, a match field and a list of
 * field mappings. Load reads the columns in the order given by GetLoadFields. Zuweisungen is saved
 * as pipe-separated name pairs through a BLOB reference. The previously imported file content is
 * fetched lazily by its BLOB id and cached until that id changes. Helper methods look up mappings
 * by program name or import name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DBTools;
using Utils;
using flInterface;

namespace flDatabase
{
	/// <summary>
	/// Datenimports definieren
	/// </summary>
    public class TImportDefinition : DBObjekt, IImportDefinition
    {
        public string Name { get; set; }
        public bool Automatik { get; set; }
        public DateTime? LetzterImport { get; set; }
        public string DateiName { get; set; }
        public string MarkerFeld { get; set; }
        public string MarkerEnthalten { get; set; }
        public string MarkerNichtEnthalten { get; set; }
        public string AbgleichFeld { get; set; }
        public AbgleichModus Abgleich { get; set; }
        public ImportBereich Bereich { get; set; }
        public Trennzeichen Trenner { get; set; }
        public QuoteZeichen Quote { get; set; }
        public ZeilenVorschub Vorschub { get; set; }
        public bool UTF8 { get; set; }
        public string ReportEmpfaenger { get; set; }
        public List<FeldZuweisung> Zuweisungen { get; private set; }

        /// <summary>
        /// altDatenBLOB is the BLOB id from the last Load; altDatenID is the id whose bytes are
        /// currently held in altDaten.
        /// </summary>
        byte[] altDaten;
        string altDatenBLOB = "";
        string altDatenID = "";


        public TImportDefinition(int id) : base()
        {
            this.id = id;
            DoLog = false;
            Zuweisungen = new List<FeldZuweisung>();
        }

        public override string GetLoadFields()
        {
            return "id,Automatik,ReportEmpfaenger,Name,LetzterImport,DateiName,MarkerFeld,MarkerEnthalten,MarkerNichtEnthalten,AbgleichFeld,Abgleich,Bereich,Trenner,Quote,Vorschub,utf8,AltDaten,Zuweisungen";
        }


        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            SetLoadMarker(fm);
            if (ps != null)
            {
                int i = 0;

                BeginRead();
                id = ps.GetValInt(i++);
                Automatik = Read<bool>("Automatik", ps.GetValBool(i++));
                ReportEmpfaenger = Read<string>("ReportEmpfaenger", ps.GetValString(i++));
                Name = Read<string>("Name", ps.GetValString(i++));
                LetzterImport = Read<DateTime?>("LetzterImport", ps.GetValDateNull(i++));
                DateiName = Read<string>("DateiName", ps.GetValString(i++));
                MarkerFeld = Read<string>("MarkerFeld", ps.GetValString(i++));
                MarkerEnthalten = Read<string>("MarkerEnthalten", ps.GetValString(i++));
                MarkerNichtEnthalten = Read<string>("MarkerNichtEnthalten", ps.GetValString(i++));
                AbgleichFeld = Read<string>("AbgleichFeld", ps.GetValString(i++));
                Abgleich = (AbgleichModus)Read<int>("Abgleich", ps.GetValInt(i++));
                Bereich = (ImportBereich)Read<int>("Bereich", ps.GetValInt(i++));
                Trenner = (Trennzeichen)Read<int>("Trenner", ps.GetValInt(i++));
                Quote = (QuoteZeichen)Read<int>("Quote", ps.GetValInt(i++));
                Vorschub = (ZeilenVorschub)Read<int>("Vorschub", ps.GetValInt(i++));
                UTF8 = Read<bool>("Vorschub", ps.GetValBool(i++));
                altDatenBLOB = ps.GetValStr(i++);

                Zuweisungen.Clear();

                // The column holds a BLOB reference; the text is fetched through fm.GetBLOB.
                var z = Read<string>("Zuweisungen", fm.GetBLOB(ps.GetValString(i++), true));
                Cfg.LogMsg("Lese Zuweisungen: {0}", z);

                // Reads "prg|imp|" pairs. For "a|x|b|y|", the split gives a, x, b, y and an empty
                // string; the loop takes (a,x) at j=0 and (b,y) at j=2, then stops at j=4 because
                // 4 is not less than 4. A trailing unpaired entry is ignored.
                if (!string.IsNullOrWhiteSpace(z))
                {
                    string[] zs = z.Split('|');
                    int j = 0;
                    while (j < zs.Length - 1)
                    {
                        var prg = zs[j++];
                        var imp = zs[j++];
                        Zuweisungen.Add(new FeldZuweisung(prg, imp));
                    }
                }


            }
        }

        public override void DatenSpeichern(IFlueMa fm)
        {
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Automatik", Automatik);
                Update("ReportEmpfaenger", ReportEmpfaenger);
                Update("Name", Name);
                Update("LetzterImport", LetzterImport);
                Update("DateiName", DateiName);
                Update("MarkerFeld", MarkerFeld);
                Update("MarkerEnthalten", MarkerEnthalten);
                Update("MarkerNichtEnthalten", MarkerNichtEnthalten);
                Update("AbgleichFeld", AbgleichFeld);
                Update("Abgleich", (int)Abgleich);
                Update("Bereich", (int)Bereich);
                Update("Trenner", (int)Trenner);
                Update("Quote", (int)Quote);
                Update("Vorschub", (int)Vorschub);
                Update("utf8", UTF8);

                var sb = new StringBuilder();
                foreach (var z in Zuweisungen)
                {
                    sb.Append(z.prgName);
                    sb.Append('|');
                    sb.Append(z.importName);
                    sb.Append('|');
                }

                // An empty list is stored as null rather than as an empty string.
                Update("Zuweisungen", sb.Length < 1 ? null : sb.ToString(), true);
                Cfg.LogMsg("Speichere Zuweisungen: {0}", sb);

                EndUpdate();

            }
            finally
            {
                fm.ReleaseDB();
            }

        }

        /// <summary>
        /// Es werden die Originaldaten einer Tabelle geliefert.
        /// </summary>
        /// <returns>Liste von Datenzeilen</returns>
        public byte[] GetAltdaten(IFlueMa fm)
        {
            // Only reads the database when the id has changed; a blank id yields null without any
            // query.
            if (altDatenID != altDatenBLOB)
            {
                altDatenID = altDatenBLOB;
                if (string.IsNullOrWhiteSpace(altDatenBLOB))
                {
                    altDaten = null;
                }
                else
                {
                    fm.GetDB();
                    try
                    {
                        altDaten = fm.GetBLOBBytes(altDatenBLOB,false);
                    }
                    finally
                    {
                        fm.ReleaseDB();
                    }

                }
            }
            return altDaten;
        }

        /// <summary>
        /// Ändert die alten Daten dieser Tabelle. Bei leeren Feldern wird null übergeben um die alten
        /// Daten vollständig zu löschen.
        /// </summary>
        /// <param name="b">Liste der zu setzenden Daten</param>
        public void SetAltdaten(IFlueMa fm, byte[] b)
        {
            fm.GetDB();
            try
            {
                altDaten = b;
                if (altDaten == null)
                {
                    // Writes directly instead of through BeginUpdate, and requires fm to be a
                    // TFlueMa. A null value clears the column.
                    var ps = ((TFlueMa)fm).GetPrepared("UPDATE ImportDefinitionen SET AltDaten=null WHERE id=?");
                    ps.SetParam(0, id);
                    ps.Execute();
                }
                else
                {
                    var ps = ((TFlueMa)fm).GetPrepared("UPDATE ImportDefinitionen SET AltDaten=? WHERE id=?");
                    // PutBlob stores the bytes, and its result is written to the column as the
                    // BLOB reference.
                    ps.SetParam(0, fm.PutBlob(altDaten, false));
                    ps.SetParam(1, id);
                    ps.Execute();
                }

                // Setting both ids to "" makes them equal, so GetAltdaten returns the bytes just
                // set without reading the database.
                altDatenID = "";
                altDatenBLOB = "";
            }
            finally
            {
                fm.ReleaseDB();
            }


        }


        /// <summary>
        /// Prüft, ob ein Feld aus der Liste benutzt wird
        /// </summary>
        /// <param name="namen"></param>
        /// <returns></returns>
        public bool WirdImportiert(params string[] namen)
        {
            foreach (var z in Zuweisungen)
            {
                // Returns true on the first mapping whose program name is one of the given names.
                if (z.prgName.In(namen)) return true;
            }
            return false;
        }


        public string ImportName(string Name)
        {
            foreach (var z in Zuweisungen)
            {
                // Returns the import name of the first mapping whose program name matches
                // according to Tools.Gleich, or null if there is none.
                if (Tools.Gleich(z.prgName, Name)) return z.importName;
            }
            return null;
        }

        public int FindPrgName(string Name)
        {
            // Returns the index of the first matching mapping, or -1 if none matches.
            return Zuweisungen.FindIndex(delegate (FeldZuweisung z) { return Tools.Gleich(z.prgName, Name); });

        }


        public int FindImportName(string Name)
        {
            return Zuweisungen.FindIndex(delegate (FeldZuweisung z) { return Tools.Gleich(z.importName, Name); });
        }

    }

    
}
