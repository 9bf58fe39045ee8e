/*
 * Links a refugee to a course and handles what follows from that enrollment. Load and
 * DatenSpeichern move the row between the database and the object, and saving fills missing dates
 * from the course. Removing an enrollment that is not aborted, in a course that has not yet ended,
 * either creates a withdrawal letter or deletes the existing print jobs. It then mails the
 * caretakers and puts the refugee back on the waiting list. KursAbbrechen marks the enrollment as
 * aborted, saves it and mails the course provider's contact. AnmeldeBestätigung and
 * AbmeldeSchreiben build and store print jobs that use this enrollment as the placeholder source
 * under the key "kt".
 */
using DBTools;
using DruckSystem;
using flInterface;
using System;
using System.Collections.Generic;

namespace flDatabase
{
	public class TFluechtlingKurs : DBObjekt, IFluechtlingKurs
	{
		readonly LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		public IFluechtling Fluechtling { get => lFluechtling.Objekt; set => lFluechtling.Objekt = value; }
		public IKurs Kurs { get; set; }
		public DateTime? DatumVon { get; set; }
		public DateTime? DatumBis { get; set; }
		public bool Abgebrochen { get; set; }
		public bool NeuerKurs { get; set; }
		public string Begruendung { get; set; }

		public TFluechtlingKurs(int id) {
			this.id = id;
		}

		public override string ToString() {
			return string.Format("FluechtlingKurs: {0}/{1}", Fluechtling, Kurs);
		}

		public override string GetLoadFields() {
			return "id,Fluechtling,Kurs,DatumVon,DatumBis,Abgebrochen,NeuerKurs,Begruendung";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);
			// KId stays 0 when no statement is given, and Kurs is looked up from it in either case
			// after the read.
			int KId = 0;
			if (ps != null) {
				int idx = 0;
				BeginRead();
				id = ps.GetValInt(idx++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(idx++));
				KId = Read("Kurs", ps.GetValInt(idx++));
				DatumVon = Read("DatumVon", ps.GetValDateNull(idx++));
				DatumBis = Read("DatumBis", ps.GetValDateNull(idx++));
				Abgebrochen = Read("Abgebrochen", ps.GetValBool(idx++));
				NeuerKurs = Read("NeuerKurs", ps.GetValBool(idx++));
				Begruendung = Read("Begruendung", ps.GetValString(idx++));
			};
			// The course is fetched through the manager rather than lazily, so Kurs is set as soon
			// as Load returns.
			Kurs = fm.GetItem<TKurs>(KId);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			// Missing dates are filled from the course before writing. A start in the past is
			// raised to today: a course that began last week gives DatumVon = today, while one
			// starting next month keeps its own start. An end date is copied only when none is
			// set.
			if (Kurs != null) {
				if (DatumVon == null) {
					if (Kurs.Anfang != null) {
						DatumVon = Kurs.Anfang;
						if (DatumVon < DateTime.Today) DatumVon = DateTime.Today;
					}
				}
				if (DatumBis == null && Kurs.Ende != null)
					DatumBis = Kurs.Ende;
			}

			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Fluechtling", lFluechtling);
				Update("Kurs", Kurs);
				Update("DatumVon", DatumVon);
				Update("DatumBis", DatumBis);
				Update("Abgebrochen", Abgebrochen);
				Update("NeuerKurs", NeuerKurs);
				Update("Begruendung", Begruendung);
				EndUpdate();
			}
			finally {
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			idx = 1;
			// The first column holds the course's Kennung. NoNull is applied to that cell first,
			// and FindKurs then resolves it to a course.
			Kurs = WertSpeichern(fm.FindKurs(Utils.Tools.NoNull(o[idx++])), Kurs, ref up);
			DatumVon = WertSpeichern(o[idx++], DatumVon, ref up);
			DatumBis = WertSpeichern(o[idx++], DatumBis, ref up);
			Abgebrochen = WertSpeichern(o[idx++], Abgebrochen, ref up);
			NeuerKurs = WertSpeichern(o[idx++], NeuerKurs, ref up);
			Begruendung = WertSpeichern(o[idx++], Begruendung, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
			// Writes the course Kennung, which WerteSpeichern resolves back to a course through
			// FindKurs.
			row[idx++] = Kurs?.Kennung;
			row[idx++] = Utils.Tools.ShortDate(DatumVon);
			row[idx++] = Utils.Tools.ShortDate(DatumBis);
			row[idx++] = Abgebrochen;
			row[idx++] = NeuerKurs;
			row[idx++] = Begruendung;
		}

		public override void Remove(IFlueMa fm, bool HardDelete = false) {
			// Only an enrollment that is not aborted, in a course whose end lies after now, leads
			// to the follow-up steps. All other cases go straight to the base removal.
			if (!Abgebrochen) {
				if (Kurs != null)
					if (Kurs.Ende != null)
						if (Kurs.Ende > DateTime.Now) {
							//AbmeldeSchreiben erzeugen
							IDruckJob[] Js = GetDruckJobs(fm);
							// With no print jobs for this enrollment, a withdrawal letter is
							// created. If jobs exist, they are removed with HardDelete set
							// instead.
							if (Js == null || Js.Length == 0)
								AbmeldeSchreiben(fm);
							else
								foreach (IDruckJob J in Js) 
									J.Remove(fm, true);

							Utils.SDict<string, object> War = new Utils.SDict<string, object>{
								{ "kt", this },
							};
							// Each caretaker with a non-blank e-mail address gets the
							// "Sprachkurs_Entfaellt" template, with this enrollment passed as
							// "kt".
							foreach (IPerson P in Fluechtling.GetBetreuer(fm))
								if (!string.IsNullOrWhiteSpace(P.eMail))
									fm.SendMailTemplate(null, new string[] { P.eMail }, "Sprachkurs_Entfaellt", null, War);
							Fluechtling.AufWarteliste = true;
							Fluechtling.DatenSpeichern(fm);
						}
			}
			base.Remove(fm, HardDelete);
		}

		#region Platzhalter Export Import Members

		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false) {
			List<DruckPlatzhalter> l = new List<DruckPlatzhalter>();
			// A missing refugee or course is replaced by an empty id-0 object, so the F_ and K_
			// placeholder names are still produced.
			l.AddRange((Fluechtling ?? new TFluechtling(0)).GetPlatzhalter(fm, prefix + "F_", Stichtag, pIndex, dummies));
			l.AddRange((Kurs ?? new TKurs(0)).GetPlatzhalter(fm, prefix + "K_", Stichtag, pIndex, dummies));
			return l.ToArray();
		}
		#endregion

		#region IDruckVorlage Member

		public IDruckJob AnmeldeBestätigung(IFlueMa fm) {
			IDruckJob DJ = fm.NewItem<IDruckJob>();
			DJ.Kurs = Kurs;
			DJ.KursTeilnehmer = this;
			DJ.Titel = "Anmeldung zum Sprachkurs";
			DJ.FormularName = "EinladungSprachkurs";
			DJ.Nationalitaet = Fluechtling.Nationalitaet;
			IUnterbringung Ub = Fluechtling.AktUnterbringung;
			IUnterkunft U = null;
			if (Ub != null) {
				U = Ub.Unterkunft;
				DJ.Unterkunft = U;
				// The room number is "floor/room name". It is empty when no room is set, and the
				// floor part is empty when the room has no floor.
				DJ.RaumNr = Ub.Raum == null ? "" : $"{Ub.Raum.Etage?.Name}/{Ub.Raum.rName(fm)}";
			}
			Utils.SDict<string, object> War = new Utils.SDict<string, object>{
				{ "kt", this },
			};
			DJ.DruckParameter = fm.GetPlatzhalter(FormularArt.BriefA4, "EinladungSprachkurs", War);
			DJ.DatenSpeichern(fm);
			return DJ;
		}
		#endregion

		#region IDruckVorlage Member

		public IDruckJob AbmeldeSchreiben(IFlueMa fm) {
			IDruckJob DJ = fm.NewItem<IDruckJob>();
			DJ.Kurs = Kurs;
			DJ.KursTeilnehmer = this;
			DJ.Titel = "Abmeldung vom Sprachkurs";
			DJ.FormularName = "AbmeldungSprachkurs";
			DJ.Nationalitaet = Fluechtling.Nationalitaet;
			IUnterbringung Ub = Fluechtling.AktUnterbringung;
			IUnterkunft U = null;
			if (Ub != null) {
				U = Ub.Unterkunft;
				DJ.Unterkunft = U;
				DJ.RaumNr = Ub.Raum == null ? "" : $"{Ub.Raum.Etage?.Name}/{Ub.Raum.rName(fm)}";
			}
			Utils.SDict<string, object> War = new Utils.SDict<string, object>{
				{ "kt", this },
			};
			DJ.DruckParameter = fm.GetPlatzhalter(FormularArt.BriefA4, "AbmeldungSprachkurs", War);
			DJ.DatenSpeichern(fm);
			return DJ;
		}

		public IDruckJob[] GetDruckJobs(IFlueMa fm) {
			fm.GetDB();
			try {
				// Fetches the print jobs whose KursTeilnehmer column equals this record's id. The
				// cast means fm must be a TFlueMa.
				return ((TFlueMa)fm).GetAll<IDruckJob>("KursTeilnehmer=?", "ZeitMarke", id);
			}
			finally {
				fm.ReleaseDB();
			}
		}
		#endregion

		public bool IstAktiv() {
			// An aborted enrollment is never active, and one without an end date always is.
			// Otherwise an end date of today still counts as active, but yesterday does not.
			if (Abgebrochen) return false;
			if (DatumBis == null) return true;
			return DatumBis >= DateTime.Today;
		}

		public string KursAbbrechen(IFlueMa fm, string Antwort, bool WarteListe) {
			fm.GetDB();
			try {
				IFluechtling F = Fluechtling;
				// The waiting-list flag is saved on the refugee first, inside the same GetDB scope
				// as the rest of the method.
				F.AufWarteliste = WarteListe;
				F.DatenSpeichern(fm);

				// The abort date is set only on the first abort, so a repeated call keeps the
				// original DatumBis.
				if (!Abgebrochen) {
					Abgebrochen = true;
					DatumBis = DateTime.Now;
				}
				// Reasons accumulate: an existing "A" plus the answer "B" becomes "A\nB".
				if (string.IsNullOrWhiteSpace(Begruendung))
					Begruendung = Antwort;
				else
					Begruendung = $"{Begruendung}\n{Antwort}";

				DatenSpeichern(fm);

				// A mail goes out only when the provider, its contact and a non-blank address are
				// all present.
				if (Kurs != null && Kurs.Traeger != null && Kurs.Traeger.zHd != null) {
					string MailAdr = Kurs.Traeger.zHd.eMail;
					// und per Mail informieren
					if (!string.IsNullOrWhiteSpace(MailAdr)) {
						Utils.SDict<string, object> War = new Utils.SDict<string, object>{
							{ "kt", this },
							{ "Begründung", Begruendung }
						};
						fm.SendMailTemplate(null, new string[] { MailAdr }, "Sprachkurs_Abbruch", null, War);
					}
				}
			}
			catch (System.Exception fe) {
				// Any failure rolls back, is logged and is returned as the message text, while an
				// empty string means success.
				fm.RollbackDB();
				Utils.Tools.LogException(fe);
				return fe.Message;
			}
			finally {
				fm.ReleaseDB();
			}
			return "";
		}

		#region IDokumentEigentümer Member

		public IDokument[] GetDokumente(IFlueMa fm, bool familie, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel)
			=> fm.GetDokumente(new IDokumentEigentümer[] { this }, kategorie, dtVon, dtBis, ersteller, titel);

		public bool HatDokumente(IFlueMa fm) => fm.HatDokumente(this);

		/// <summary>
		/// The label combines a prefix with the id, so id 42 gives "FLK_42".
		/// </summary>
		public string RefLabel => $"FLK_{id}";

		public string OwnerFeld => "FKurs";
		#endregion
	}
}
