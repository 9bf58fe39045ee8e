/*
 * An address record stored in the database through DBObjekt. GetLoadFields lists the columns in
 * the exact order in which Load reads them, and DatenSpeichern writes the same columns back.
 * WerteLaden and WerteSpeichern copy values into and out of a row array using one shared slot
 * layout. GetPlatzhalter supplies print placeholders, and Kennung and KennungZerlegen build and
 * parse a one-line label.
 */
using System;
using System.Collections.Generic;
using Utils;
using DBTools;
using flInterface;
using System.Text.RegularExpressions;

namespace flDatabase
{
	/// <summary>
	/// Adressen
	/// </summary>
	public class TAdresse:DBObjekt,IAdresse
	{
		public string Kategorie{get;set;}
		public String Firma{get;set;}
		public String Name{get;set;}
		public String Vorname{get;set;}
        string geschlecht;
        public String Strasse{get;set;}
        public String PLZ{get;set;}
        public String Ort{get;set;}
        public string StadtTeil{get;set;}
        public String Telefon{get;set;}

        public string Geschlecht
        {
            get { return geschlecht; }
            // Stored values are normalised through DecodeGeschlecht. Load assigns the field
            // directly and so bypasses this setter.
            set { geschlecht = Tools.DecodeGeschlecht(value); ; }
        }

        /// <summary>
        /// Erzeugt eine Kennung zusammen, Format "Firma z.Hd. Name, Vorname" ist
        /// gültig, wenn eine Firma angegeben ist, sonst einfach "Name, Vorname".
        /// </summary>
        public string Kennung
        {
            get
            {
                // For example, Firma "F", Name "M", Vorname "V" give "F z.Hd. M, V ", while an
                // empty Firma gives "M, V".
                if (!string.IsNullOrWhiteSpace(Firma))
                    return Firma + " z.Hd. " + Name + ", " + Vorname + " ";
                return Name + ", " + Vorname;
            }
        }

        /// <summary>
        /// The '.' characters in "z.Hd." are regex wildcards. Neither pattern is anchored.
        /// </summary>
        static Regex rxKurz = new Regex("([^,]*), (.*)");
        static Regex rxLang = new Regex("(.*) z.Hd. ([^,]*), (.*)");


        public static bool KennungZerlegen(string kennung, out string firma, out string name, out string vorname)
        {
            // The long form is tried first because the short pattern would also match a label that
            // contains a company.
            Match m = rxLang.Match(kennung);

            if (m.Success)
            {
                firma = m.Groups[1].Value;
                name = m.Groups[2].Value;
                vorname = m.Groups[3].Value;
                return true;
            }
            else
            {
                m = rxKurz.Match(kennung);
                if (m.Success)
                {
                    firma = null;
                    name = m.Groups[1].Value;
                    vorname = m.Groups[2].Value;
                    return true;
                }
            }
            // When neither pattern matches, all three outputs are null and the method returns
            // false.
            firma = vorname = name = null;
            return false;
        }


		/// <summary>
		/// Konstruktor
		/// 
		/// </summary>
		public TAdresse(int id):base()
		{
			this.id=id;
		}
		

		/// <returns>Die Felder, die gebraucht werden</returns>
		public override string GetLoadFields()
		{
			return "id,Kategorie,Firma,Name,Vorname,Geschlecht,"+
				"Strasse,PLZ,Ort,StadtTeil,Telefon";
		}
		
		/// <summary>
		/// Lädt die Daten über ein PreparedStatement
		/// </summary>
		/// <param name="ps"></param>
		public override void Load(IFlueMa fm, PreparedStatement ps)
		{
			// Column indexes must follow the order in GetLoadFields, starting with id at 0.
			SetLoadMarker(fm);
			if ( ps!=null)
			{
				BeginRead();
				int i=0;
				id=ps.GetValInt(i++);
                Kategorie = Read<string>("Kategorie", ps.GetValString(i++));
                Firma=Read<string>("Firma",ps.GetValString(i++));
				Name=Read<string>("Name",ps.GetValString(i++));
				Vorname=Read<string>("Vorname",ps.GetValString(i++));
                geschlecht = Read<string>("Geschlecht", ps.GetValString(i++));
				Strasse=Read<string>("Strasse",ps.GetValString(i++));
				PLZ=Read<string>("PLZ",ps.GetValString(i++));
				Ort=Read<string>("Ort",ps.GetValString(i++));
                StadtTeil = Read<string>("StadtTeil", ps.GetValString(i++));
                Telefon= Read<string>("Telefon",ps.GetValString(i++));
				
				
			}
				
		}
		

		
		/// <summary>
		/// Entsprechende Daten (in Member und in Datenbank) 
		/// ändern
		/// </summary>
		public override void DatenSpeichern(IFlueMa fm)
		{
			// The finally block releases the database even if an update throws.
			fm.GetDB();
			try
			{
				
				BeginUpdate(fm);
                Update("Kategorie", Kategorie);
                Update("Firma", Firma);
				Update("Name",Name);
                Update("Vorname", Vorname);
                Update("Geschlecht", Geschlecht);
				Update("Strasse",Strasse);
                Update("PLZ", PLZ );
                Update("Ort", Ort);
                Update("StadtTeil", StadtTeil);
                Update("Telefon", Telefon);
      
				EndUpdate();
	
			}
			finally
			{
				fm.ReleaseDB();
			}
		}				

		/// <summary>
		/// Reads the slots in the layout written by WerteLaden: Kategorie at 1, slot 2 skipped,
		/// then Geschlecht, Name, Vorname, Strasse, PLZ, Ort, StadtTeil and Telefon, with Firma at
		/// 11. idx ends at 12. up becomes true as soon as any value differs according to
		/// Tools.Gleich, and it stays true once set.
		/// </summary>
		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
		{
			idx=1;

            #region kategorie(s) identifizieren und anpassen

            string kategorie = (string)o[idx++];
            up = up || (!Tools.Gleich( Kategorie, kategorie ));
            this.Kategorie = kategorie;

            idx++;

            #endregion
#region codegenerierung
            string kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Geschlecht, kat)); 
            // The current Geschlecht (already decoded) is compared with the raw cell value, which
            // the setter then decodes.
            this.Geschlecht = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Name, kat)); ;
            this.Name = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Vorname, kat)); ;
            this.Vorname = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Strasse, kat)); ;
            this.Strasse = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(PLZ, kat)); ;
            this.PLZ = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Ort, kat)); ;
            this.Ort = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(StadtTeil, kat)); ;
            this.StadtTeil = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Telefon, kat)); ;
            this.Telefon = kat;

            kat = (string)o[idx++];
            up = up || (!Tools.Gleich(Firma, kat)); ;
            this.Firma = kat;

#endregion
		}		

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			// The idx++ leaves the slot after Kategorie empty, matching the skipped index in
			// WerteSpeichern.
			row[idx++]=Kategorie;
            idx++;
			row[idx++]=Geschlecht;
			row[idx++]=Name;
			row[idx++]=Vorname;
			row[idx++]=Strasse;
			row[idx++]=PLZ;
			row[idx++]=Ort;
			row[idx++]=StadtTeil;
            row[idx++] = Telefon;
            row[idx++] = Firma;

		}

        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            List<DruckPlatzhalter> ds = new List<DruckPlatzhalter>();

            ds.Add(DruckPlatzhalter.Create(prefix + "Kategorie", Kategorie)); 
            ds.Add(DruckPlatzhalter.Create(prefix + "Firma", Firma));
            ds.Add(DruckPlatzhalter.Create(prefix + "Name", Name));
            ds.Add(DruckPlatzhalter.Create(prefix + "Vorname", Vorname));
            ds.Add(DruckPlatzhalter.Create(prefix + "Strasse", Strasse));
            ds.Add(DruckPlatzhalter.Create(prefix + "PLZ", PLZ));
            ds.Add(DruckPlatzhalter.Create(prefix + "Ort", Ort));
            // The placeholder name is spelled "Stadtteil", unlike the property.
            ds.Add(DruckPlatzhalter.Create(prefix + "Stadtteil", StadtTeil));
            ds.Add(DruckPlatzhalter.Create(prefix + "Telefon", Telefon));
            ds.Add(DruckPlatzhalter.Create(prefix + "Geschlecht", Geschlecht));

            // The three salutation placeholders are all derived from Geschlecht.
            ds.Add(DruckPlatzhalter.Create(prefix + "Anrede", Tools.GetAnrede(Geschlecht)));
            ds.Add(DruckPlatzhalter.Create(prefix + "AnredeN", Tools.GetAnredeN(Geschlecht)));
            ds.Add(DruckPlatzhalter.Create(prefix + "AnredeS", Tools.GetAnredeS(Geschlecht)));

            AddDynPlatzhalter(fm, ds, prefix, pIndex);
            return FinalizePlatzhalter(ds);
        }


        public override string ToString()
        {
            return String.Format("Adresse: {0} {1} {2}", Tools.GetAnrede(Geschlecht), Vorname, Name);
        }

	}
}
