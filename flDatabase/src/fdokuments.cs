/*
 * Defines five database record classes: course warnings, finance bookings, work records, health
 * certificates and billing entries (SollStellung), all derived from DBObjekt. They all follow one
 * pattern. GetLoadFields lists the columns in the order Load reads them by position. Load resets
 * the lazy refugee holder, reads the row if one is given, and then resolves other references
 * through fm.GetItem. DatenSpeichern brackets BeginUpdate, the Update calls and EndUpdate between
 * fm.GetDB and fm.ReleaseDB. Most classes also copy their values to and from grid rows with
 * WerteLaden and WerteSpeichern, and some build print placeholders or look up attached documents.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.IO;

using Utils;
using flInterface;
using DBTools;

namespace flDatabase
{
	/// <summary>
	/// A warning about a refugee's course participation, with the refugee's later answer; Rauswurf
	/// changes which mail template AntwortSpeichern sends.
	/// </summary>
	public class TWarnung : DBObjekt, IWarnung
	{
		public IFluechtling Fluechtling { get { return lFluechtling.Objekt; } set { lFluechtling.Objekt = value; } }
		public IFluechtlingKurs Kurs { get; set; }
		public DateTime Datum { get; set; }
		public bool Rauswurf { get; set; }
        public bool Erledigt { get; set; }
        public string Anmerkung { get; set; }

		public string Antwort { get; set; }
		public DateTime AntwortDatum { get; set; }


        /// <summary>
        /// The Fluechtling property reads and writes through this holder; Load only sets its Id.
        /// </summary>
        LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		//---------------------------------------------------------

		public TWarnung(int id) { this.id = id; }

		public override String ToString()
		{
			return $"Warnung: {Fluechtling}/{Tools.Date2Str(Datum)}";
		}

		/// <summary>
		/// Load reads columns by position with col++, so this list and the read order in Load must
		/// change together; inserting a column here without adding a read at the same place shifts
		/// every later value.
		/// </summary>
		public override String GetLoadFields()
		{
			return "id,Fluechtling,Kurs,Datum,RausWurf,Erledigt,Anmerkung,Antwort,AntwortDatum";
		}

		public override void Load(IFlueMa fm,
									PreparedStatement ps)
		{
			// These two calls run even when ps is null, so an object built without a row still
			// gets its marker and a reset holder.
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);

			// Stays 0 when ps is null, so the GetItem call below then looks up id 0.
			int kursID = 0;

			if (ps != null)
			{
				BeginRead();
				int col = 0;

				id = ps.GetValInt(col++);

				// Reference columns (Fluechtling, Kurs) pass true as the third Read argument;
				// plain value columns pass false.
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(col++), true);
				kursID = Read("Kurs", ps.GetValInt(col++), true);

                Datum = Read("Datum", ps.GetValDate(col++), false);
				Rauswurf = Read("Rauswurf", ps.GetValBool(col++), false);
                Erledigt = Read("Erledigt", ps.GetValBool(col++), false);
                Anmerkung = Read("Anmerkung", ps.GetValString(col++), false);

                Antwort = Read("Antwort", ps.GetValString(col++), false);
				AntwortDatum = Read("AntwortDatum", ps.GetValDate(col++), false);
			}

			// Resolved after the if block, so Kurs is assigned on every Load, with or without a
			// row.
			Kurs = fm.GetItem<TFluechtlingKurs>(kursID, true, false, false, true);
		}

		/// <summary>
		/// ReleaseDB sits in finally, so it runs even when an Update throws; there is no catch, so
		/// the exception reaches the caller.
		/// </summary>
		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);

				Update("Fluechtling", lFluechtling, false, true);
				Update("Kurs", Kurs, false, true);
				Update("Datum", Datum, false, true);
				Update("Rauswurf", Rauswurf, false, true);
				Update("Erledigt", Erledigt, false, true);
				Update("Anmerkung", Anmerkung, false, true);

				Update("Antwort", Antwort, false, true);
				Update("AntwortDatum", AntwortDatum, false, true);

				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Returns "" on success or the exception message on failure, after rolling back and
		/// logging; it never rethrows. While this method holds its own GetDB, DatenSpeichern and
		/// the other saves it calls each take and release the DB themselves.
		/// </summary>
		public String AntwortSpeichern(IFlueMa fm, String Antwort, bool abbrechen, bool WarteListe)
		{
			fm.GetDB();
			try
			{
				// Antwort direkt in die Warnung hineinschreiben
				// Dann Mail einem Sachbearbeiter schicken

				var fl = Fluechtling;
				// this. is required because the parameter Antwort hides the property of the same
				// name.
				this.Antwort = Antwort;
				Erledigt = true;
				AntwortDatum = DateTime.Now;

				// The warning is saved as answered before any course change or mail, using the
				// answer, Erledigt flag and timestamp set just above.
				DatenSpeichern(fm);
				
				// On abort, the refugee's waiting-list flag is saved first, then the course is
				// ended and given the answer as its reason.
				if (abbrechen)
				{
					fl.AufWarteliste = WarteListe; fl.DatenSpeichern(fm);
					var kurs = Kurs;
					if (kurs != null)
					{
						// Only a course not yet aborted gets today as DatumBis, so an earlier
						// abort date is kept.
						if (!(kurs.Abgebrochen))
						{
							kurs.Abgebrochen = true;
							kurs.DatumBis = DateTime.Now;
						}
						// The answer is appended on a new line: Begruendung "A" with answer "B"
						// becomes "A\nB"; an empty or whitespace reason is replaced outright.
						if (String.IsNullOrWhiteSpace(kurs.Begruendung))
							kurs.Begruendung = Antwort;
						else
							kurs.Begruendung = $"{kurs.Begruendung}\n{Antwort}";
						kurs.DatenSpeichern(fm);
					}
				}

				// Sachbearbeiter informieren

				var eMail = Kurs?.Kurs?.Traeger?.zHd?.eMail;
				
				// The null-conditional chain above gives null if any link is missing, and then no
				// mail is sent; the saves above are not affected.
				if (!String.IsNullOrWhiteSpace(eMail))
				{
					// Keys the mail templates can use: the refugee object, the warning's note and
					// the answer.
					var values = new SDict<String, object>();
					values["fl"] = fl;
					values["Anmerkung"] = Anmerkung;
					values["Antwort"] = Antwort;

					// Rauswurf picks the exclusion template whatever abbrechen is; otherwise
					// abbrechen picks the abort template and false picks the continue template.
					if (Rauswurf)
						fm.SendMailTemplate(null, new[] { eMail }, "Sprachkurs_Ausschluss_Antwort", null, values);
					else
						fm.SendMailTemplate(null, new[] { eMail }, abbrechen ? "Sprachkurs_Warnung_Abbruch" : "Sprachkurs_Warnung_Fortsetzen", null, values);
				}
			}
			catch (Exception ex)
			{
				// Rollback comes before logging, and the finally block still releases the DB after
				// the message is returned.
				fm.RollbackDB();
				Tools.LogException(ex);
				return ex.Message;
			}
			finally
			{
				fm.ReleaseDB();
			}

			return "";
		}

	}

	/// <summary>
	/// A finance booking of a refugee, shown in a grid and usable as print placeholders.
	/// </summary>
	public class TFinanz : DBObjekt, IFinanz
	{
		// Tabelle mit den Finanzbuchungsdaten

		public IFluechtling Fluechtling { get { return lFluechtling.Objekt; } set { lFluechtling.Objekt = value; } }
		public DateTime? Datum { get; set; }
		public string Buchung { get; set; }
		public string Kategorie { get; set; }
		public double? Betrag { get; set; }

		
        LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		//---------------------------------------------------------

		public TFinanz(int id) { this.id = id; }

		public override String ToString()
		{
			return $"Finanz: {Fluechtling} / {Datum.Date2Str()}";
		}

		public override String GetLoadFields()
		{
			return "id,Fluechtling,Datum,Buchung,Kategorie,Betrag";
		}

		public override void Load(IFlueMa fm,
									PreparedStatement ps)
		{
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);

			if (ps != null)
			{
				int col = 0;

				BeginRead();
				id = ps.GetValInt(col++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(col++), true);

				Datum = Read("Datum", ps.GetValDateNull(col++), false);
				Buchung = Read("Buchung", ps.GetValString(col++), false);
				Kategorie = Read("Kategorie", ps.GetValString(col++), false);
				Betrag = Read("Betrag", ps.GetValDoubleNull(col++), false);
			}
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);

				Update("Fluechtling", lFluechtling, false, true);
				Update("Datum", Datum, false, true);
				Update("Buchung", Buchung, false, true);
				Update("Kategorie", Kategorie, false, true);
				Update("Betrag", Betrag, false, true);


				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Grid layout from index 1: Datum, Buchung, Betrag, then two display-only cells (refugee
		/// name and KennNummer from WerteLaden) that are skipped, then Kategorie at 6. idx ends at
		/// 7. up is OR-ed, so it turns true once any value differs and stays true.
		/// </summary>
		public override void WerteSpeichern(Object[] o, IFlueMa fm, ref bool up, out int idx)
		{
			idx = 1;
			string s;

			DateTime? dt = o[idx++].GetDateNull();
			up |= !dt.Gleich(Datum); Datum = dt;

			// A null cell gives null; any non-string value makes the cast throw
			// InvalidCastException.
			s = (string)o[idx++];
			up |= !s.Gleich(Buchung); Buchung = s;

			double? d = o[idx++].GetDoubleNull();
			up |= !d.Gleich(Betrag); Betrag = d;

			// Skips the two refugee columns; Fluechtling cannot be changed from the grid.
			idx += 2;
            // Fluechtling wegen Debitor-Suche

			s = (string)o[idx++];
			up |= !s.Gleich(Kategorie); Kategorie = s;
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			// Cell order must mirror WerteSpeichern: Datum, Buchung, Betrag, name, KennNummer,
			// Kategorie.
			row[idx++] = Datum;
            row[idx++] = Buchung;
            row[idx++] = Betrag;
            // Without a refugee both display cells get "", not null.
            row[idx++] = Fluechtling == null ? "" : Fluechtling.NameVorname;
            row[idx++] = Fluechtling == null ? "" : Fluechtling.KennNummer;
            row[idx++] = Kategorie;
        }

		/// <summary>
		/// Own placeholders are named prefix+field, for example prefix "B_" gives "B_Datum".
		/// </summary>
		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
		{
			List<DruckPlatzhalter> values = new List<DruckPlatzhalter>();

			values.Add(DruckPlatzhalter.Create($"{prefix}Datum", Datum.ShortDate()));
			values.Add(DruckPlatzhalter.Create($"{prefix}Buchung", Buchung));
			values.Add(DruckPlatzhalter.Create($"{prefix}Kategorie", Kategorie));
			values.Add(DruckPlatzhalter.Create($"{prefix}Betrag", Tools.o2s(Betrag)));

			// Refugee placeholders get the extra "F_" (for example "B_F_Name"); a new
			// TFluechtling(0) stands in when none is set, so they are still generated.
			values.AddRange((Fluechtling ?? new TFluechtling(0)).GetPlatzhalter(fm, $"{prefix}F_", Stichtag, pIndex, dummies));

			AddDynPlatzhalter(fm, values, prefix, pIndex);
			return FinalizePlatzhalter(values);
		}
	}

	/// <summary>
	/// A work-start record of a refugee that can own documents.
	/// </summary>
	public class TArbeit : DBObjekt, IArbeit
	{
		// Tabelle zur Speicherung von Arbeitsaufnahmen bei Geduldeten

		public IFluechtling Fluechtling { get { return lFluechtling.Objekt; } set { lFluechtling.Objekt = value; } }
		public string Art { get; set; }
		public DateTime? DatumVon { get; set; }
		public DateTime? DatumBis { get; set; }
		public string Beschreibung { get; set; }

		// LazyLoading...

		LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		#region IDokumentEigentümer Members

		/// <summary>
		/// Label built from the id, for example id 42 gives "ARB_42".
		/// </summary>
		public string RefLabel => $"ARB_{id}";

		public string OwnerFeld
		{
			get {return "Arbeit"; }
		}

		#endregion
		
		//---------------------------------------------------------

		public TArbeit(int id) { this.id = id; }

		public override String ToString()
		{
			return $"Arbeit: {Fluechtling}/{Art}";
		}

		public override String GetLoadFields()
		{
			return "id,Fluechtling,Art,DatumVon,DatumBis,Beschreibung";
		}

		public override void Load(IFlueMa fm,
									PreparedStatement ps)
		{
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);

			if (ps != null)
			{
				int col = 0;

				BeginRead();
				id = ps.GetValInt(col++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(col++), true); 
				Art = Read("Art", ps.GetValString(col++), false);
				DatumVon = Read("DatumVon", ps.GetValDateNull(col++), false);
				DatumBis = Read("DatumBis", ps.GetValDateNull(col++), false);
				Beschreibung = Read("Beschreibung", ps.GetValString(col++), false);

			}
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);

				Update("Fluechtling", lFluechtling, false, true);
				Update("Art", Art, false, true);
				
				Update("DatumVon", DatumVon, false, true);
				Update("DatumBis", DatumBis, false, true);
				Update("Beschreibung", Beschreibung, false, true);

				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Grid layout from index 1: Art, DatumVon, DatumBis, Beschreibung; idx ends at 5. No cells
		/// are skipped.
		/// </summary>
		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
		{
			idx = 1;
			// Heißt an dieser stelle, id wird nicht gelesen, da diese nicht verändert werden darf.
			string s;
						
			s = (string)o[idx++];
			up |= !s.Gleich(Art); Art = s;
			
			// DatumVon und DatzmBis lesen
			DateTime? dt = o[idx++].GetDateNull();
			up |= !dt.Gleich(DatumVon); DatumVon = dt;
			
			dt = o[idx++].GetDateNull();
			up |= !dt.Gleich(DatumBis); DatumBis = dt;


			s = (string)o[idx++];
			up |= !s.Gleich(Beschreibung); Beschreibung = s;
		}


		/// <summary>
		/// Writes the same four values in the same order that WerteSpeichern reads them.
		/// </summary>
		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			row[idx++] = Art;
			row[idx++] = DatumVon;
			row[idx++] = DatumBis; 
			row[idx++] = Beschreibung;

        }

        /// <summary>
        /// Queries documents with this record as the only owner; the familie argument is not passed
        /// on.
        /// </summary>
        public IDokument[] GetDokumente(IFlueMa fm, bool familie,
                                        string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
        {
            return fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);
        }

        // Existenz testen
        public bool HatDokumente(IFlueMa fm)
        {
            return fm.HatDokumente(this);
        }
    }

	/// <summary>
	/// A health certificate of a refugee with an assigned staff person; it can own documents.
	/// </summary>
	public class TKrankenschein : DBObjekt, IKrankenschein
	{
		public IFluechtling Fluechtling { get { return lFluechtling.Objekt; } set { lFluechtling.Objekt = value; } }
		public IPerson Sachbearbeiter { get; set; }
		public DateTime? Datum { get; set; }
		public string Kategorie { get; set; }
		public int? Typ { get; set; }

		// LazyLoading

		LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		#region IDokumentEigentümer Members

		public string RefLabel
		{
			// Label built from the id, for example id 7 gives "KSC_7".
			get { return $"KSC_{id}"; }
		}

		public string OwnerFeld
		{
			get { return "Krankenschein"; }
		}

		#endregion

		//---------------------------------------------------------

		public TKrankenschein(int id) { this.id = id; }

		public override String ToString()
		{
			return $"Krankenschein: {Fluechtling} / {Datum.Date2Str()} / {Kategorie}";
		}

		public override String GetLoadFields()
		{
			return "id,Fluechtling,Datum,Kategorie,Sachbearbeiter,Typ";
		}

		public override void Load(IFlueMa fm,
									PreparedStatement ps)
		{
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);
			int spbID = 0;

			if (ps != null)
			{
				int col = 0;

				BeginRead();
				id = ps.GetValInt(col++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(col++), true);

				Datum = Read("Datum", ps.GetValDateNull(col++), false);				
				Kategorie = Read("Kategorie", ps.GetValString(col++), false);

				// Only the person id is read here; the person object is resolved by GetItem after
				// the if block, with 0 when there is no row.
				spbID = Read("Sachbearbeiter", ps.GetValInt(col++), true);			// ID zum Sachbearbeiter

				Typ = Read("Typ", ps.GetValInt(col++), false);
			}

			// Sachbearbeiter zuordnen
			Sachbearbeiter = fm.GetItem<TPerson>(spbID, true, false, false, true);
			
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);

				// Passes the Fluechtling property, where the other classes pass the lFluechtling
				// holder.
				Update("Fluechtling", Fluechtling, false, true);
				Update("Datum", Datum, false, true);
				Update("Kategorie", Kategorie, false, true);
				Update("Sachbearbeiter", Sachbearbeiter, false, true);

				Update("Typ", Typ, false, true);

				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Grid layout from index 1: Datum, two display-only refugee cells (2 and 3) that are
		/// skipped, Kategorie at 4, then the staff person's name at 5; idx ends at 6.
		/// </summary>
		public override void WerteSpeichern(Object[] o, IFlueMa fm, ref bool up, out int idx)
		{
			idx = 1;
			string s;

			DateTime? dt = o[idx++].GetDateNull();
			up |= !dt.Gleich(Datum); Datum = dt;

			idx += 2;

			s = (string)o[idx++];
			up |= !s.Gleich(Kategorie); Kategorie = s;

			IPerson p = fm.FindPerson(o[idx++].NoNull());
			// != on interface references compares identity, so up is set whenever FindPerson
			// returns a different instance.
			up |= (p != Sachbearbeiter); Sachbearbeiter = p;
		}
		
		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{

			// DB-Spalte ist auch hier nachträglich umdefiniert worden. Deswegen auch ein Fluechtling.NameVornam
			row[idx++] = Datum;
			// The refugee cells become null when no refugee is set, unlike TFinanz, which writes
			// "".
			row[idx++] = Fluechtling?.NameVorname;
			row[idx++] = Fluechtling?.KennNummer;
			row[idx++] = Kategorie;
            row[idx++] = Sachbearbeiter?.NameVorname;

        }


        // Platzhalter ausgeben Dateinamesvorlagen für Drucken
        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {           
            // Produces only Datum, Kategorie and the staff person's placeholders under "SB_", with
            // an empty TPerson(0) when none is assigned; no refugee placeholders are added.
            List<DruckPlatzhalter> values = new List<DruckPlatzhalter>();

            values.Add(DruckPlatzhalter.Create($"{prefix}Datum", Datum.ShortDate()));
            values.Add(DruckPlatzhalter.Create($"{prefix}Kategorie", Kategorie));

            values.AddRange((Sachbearbeiter ?? new TPerson(0)).GetPlatzhalter(fm, $"{prefix}SB_", Stichtag, pIndex, dummies));

			AddDynPlatzhalter(fm, values, prefix, pIndex);
			return FinalizePlatzhalter(values);
        }


        // Dokumente mit diesem Krankenschein suchen
        public IDokument[] GetDokumente(IFlueMa fm, bool familie,
                                        string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
        {
            // Same document lookup as TArbeit; familie is ignored here too.
            return fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);
        }

        // Existenz testen
        public bool HatDokumente(IFlueMa fm)
        {
            return fm.HatDokumente(this);
        }
    }

	/// <summary>
	/// A billing entry of a refugee; a cancelled entry is balanced by a counter-entry linked back
	/// through StornoVon.
	/// </summary>
	public class TSollStellung : DBObjekt, ISollStellung
	{
		// Abrechnungstabelle

		public IFluechtling Fluechtling { get { return lFluechtling.Objekt; } set { lFluechtling.Objekt = value; } }
        public string DebitorKennung { get; set; }
        public string KostenTraeger { get; set; }
        public DateTime? Datum { get; set; }
		public DateTime? BescheidDatum { get; set; }
		public double? Betrag { get; set; }
		public double? BetragMonat { get; set; }
		public string BuchungsText { get; set; }
		public DateTime? Von { get; set; }
		public DateTime? Bis { get; set; }
		public DateTime? Faellig { get; set; }
		public string Uebergabe { get; set; }
		public bool Storniert { get; set; }
		public ISollStellung StornoVon { get; set; }
		public string pList { get; set; }

		LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		//---------------------------------------------------------

		public TSollStellung(int id) { this.id = id; }

		public override String ToString()
		{
			return $"SollStellung: {Fluechtling}, {Datum}: {Betrag}";
		}

		public override String GetLoadFields()
		{
			return "id,Fluechtling,DebitorKennung,KostenTraeger,Datum,BescheidDatum,Betrag,BetragMonat,BuchungsText,Von,Bis,Faellig,Uebergabe,Storniert,StornoVon,pList";
		}

		public override void Load(IFlueMa fm,
									PreparedStatement ps)
		{
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);

			int stornoVonID = 0;

			if (ps != null)
			{
				int col = 0;

				BeginRead();
				id = ps.GetValInt(col++);

				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(col++), true);
                DebitorKennung = Read("DebitorKennung", ps.GetValString(col++), false);
                KostenTraeger = Read("KostenTraeger", ps.GetValString(col++), false);
                Datum = Read("Datum", ps.GetValDateNull(col++), false);
				BescheidDatum = Read("BescheidDatum", ps.GetValDateNull(col++), false);
				Betrag = Read("Betrag", ps.GetValDoubleNull(col++), false);
				BetragMonat = Read("BetragMonat", ps.GetValDoubleNull(col++), false);
				BuchungsText = Read("BuchungsText", ps.GetValString(col++), false);
				Von = Read("Von", ps.GetValDateNull(col++), false);
				Bis = Read("Bis", ps.GetValDateNull(col++), false);
				Faellig = Read("Faellig", ps.GetValDateNull(col++), false);
				Uebergabe = Read("Uebergabe", ps.GetValString(col++), false);
				Storniert = Read("Storniert", ps.GetValBool(col++), false);
				stornoVonID = Read("StornoVon", ps.GetValInt(col++), true);
				// The stored string is passed through fm.GetBLOB before it is assigned to pList.
				pList = Read("pList", fm.GetBLOB(ps.GetValString(col++)), false);
            }

			// For a counter-entry this resolves the cancelled original; for an ordinary entry the
			// id read is passed as is.
			StornoVon = fm.GetItem<TSollStellung>(stornoVonID, true, false, false, true);
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);

				Update("Fluechtling", lFluechtling, false, true);
                Update("DebitorKennung", DebitorKennung, false, true);
                Update("KostenTraeger", KostenTraeger, false, true);
                Update("Datum", Datum, false, true);
				Update("BescheidDatum", BescheidDatum, false, true);
				Update("Betrag", Betrag, false, true);
				Update("BetragMonat", BetragMonat, false, true);
				Update("BuchungsText", BuchungsText, false, true);
				Update("Von", Von, false, true);
				Update("Bis", Bis, false, true);
				Update("Faellig", Faellig, false, true);
				Update("Uebergabe", Uebergabe, false, true);
				Update("Storniert", Storniert, false, true);
				Update("StornoVon", StornoVon, false, true);

				// pList is written through a different Update overload than the other columns.
				Update("pList", pList, true);

				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
		{
			List<DruckPlatzhalter> values = new List<DruckPlatzhalter>();

			// Refugee placeholders come first under "F_"; an empty TFluechtling(0) is used when
			// none is set.
			values.AddRange((Fluechtling ?? new TFluechtling(0)).GetPlatzhalter(fm, $"{prefix}F_", Stichtag, pIndex, dummies));

			values.Add(DruckPlatzhalter.Create($"{prefix}Datum", Datum.ShortDate()));
			values.Add(DruckPlatzhalter.Create($"{prefix}BescheidDatum", BescheidDatum.ShortDate()));
			values.Add(DruckPlatzhalter.Create($"{prefix}Von", Von.ShortDate()));
			values.Add(DruckPlatzhalter.Create($"{prefix}Bis", Bis.ShortDate()));
			// The key is spelled "Fällig", unlike the property Faellig, so templates must use the
			// umlaut spelling.
			values.Add(DruckPlatzhalter.Create($"{prefix}Fällig", Faellig.ShortDate()));
			values.Add(DruckPlatzhalter.Create($"{prefix}KostenTraeger", KostenTraeger));
            // Betrag and BetragMonat are passed as raw values, not formatted with Tools.o2s as in
            // TFinanz.
            values.Add(DruckPlatzhalter.Create($"{prefix}Betrag", Betrag));
			values.Add(DruckPlatzhalter.Create($"{prefix}BetragMonat", BetragMonat));
			values.Add(DruckPlatzhalter.Create($"{prefix}BuchungsText", BuchungsText));
			values.Add(DruckPlatzhalter.Create($"{prefix}Uebergabe", Uebergabe));
			values.Add(DruckPlatzhalter.Create($"{prefix}Storniert", Storniert));

			AddDynPlatzhalter(fm, values, prefix, pIndex);
			return FinalizePlatzhalter(values);
		}

        /// <summary>
        /// Twelve cells from index 1, in the same order as WerteLaden; idx ends at 13. Fluechtling,
        /// StornoVon and pList are not part of the grid.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;

            DebitorKennung    = WertSpeichern(o[idx++], DebitorKennung   , ref up);
            KostenTraeger     = WertSpeichern(o[idx++], KostenTraeger    , ref up);
            Datum             = WertSpeichern(o[idx++], Datum            , ref up);
            Betrag            = WertSpeichern(o[idx++], Betrag           , ref up);
            BuchungsText      = WertSpeichern(o[idx++], BuchungsText     , ref up);
            Von               = WertSpeichern(o[idx++], Von              , ref up);
            Bis               = WertSpeichern(o[idx++], Bis              , ref up);
            Uebergabe         = WertSpeichern(o[idx++], Uebergabe        , ref up);
            Storniert         = WertSpeichern(o[idx++], Storniert        , ref up);
            BetragMonat       = WertSpeichern(o[idx++], BetragMonat      , ref up);
            Faellig           = WertSpeichern(o[idx++], Faellig          , ref up);
            BescheidDatum     = WertSpeichern(o[idx++], BescheidDatum    , ref up);
        }

        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            row[idx++] = DebitorKennung;
            row[idx++] = KostenTraeger;
            row[idx++] = Datum;
            row[idx++] = Betrag;
            row[idx++] = BuchungsText;
            row[idx++] = Von;
            row[idx++] = Bis;
            row[idx++] = Uebergabe;
            row[idx++] = Storniert;
            row[idx++] = BetragMonat;
            row[idx++] = Faellig;
            row[idx++] = BescheidDatum;
        }

        /// <summary>
        /// An entry with blank Uebergabe is deleted outright. Otherwise it is flagged and a
        /// counter-entry is created. A second call on a flagged entry does nothing.
        /// </summary>
        public void Storno(IFlueMa fm)
		{
			if (Storniert)
				return;			// bereits storniert

			fm.GetDB();
			try
			{
				if (String.IsNullOrWhiteSpace(Uebergabe))
				{
					Remove(fm);
				}
				else
				{
					// The original is flagged and saved before the counter-entry is built.
					Storniert = true; DatenSpeichern(fm);			// Storno auf ursprünglichem Datensatz

					ISollStellung storno = fm.NewItem<ISollStellung>();
					storno.Fluechtling = Fluechtling;
                    storno.DebitorKennung = DebitorKennung;
                    storno.KostenTraeger = KostenTraeger;
                    storno.Datum = DateTime.Today;
					storno.BescheidDatum = BescheidDatum;
					storno.Von = Von;
					storno.Bis = Bis;
					// Negation keeps null: Betrag 120.5 becomes -120.5, and null stays null.
					storno.Betrag = -Betrag;
					storno.BuchungsText = $"Storno zu {BuchungsText}";
					storno.Faellig = Faellig;
					storno.StornoVon = this;
					// BetragMonat and Uebergabe are not copied, so the counter-entry starts with a
					// blank Uebergabe and Storniert false.
					storno.DatenSpeichern(fm);						// Storno als eigenständige SollStellung
				}
			}
			finally
			{
				// No rollback here: if the second save throws, the original's Storniert save is
				// not undone by this method.
				fm.ReleaseDB();
			}
		}
	}
}
