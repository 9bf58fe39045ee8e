/*
 * Records a language exam of a refugee with its date, level and result. Saving a passed exam also
 * copies its level onto the refugee. As a result, the refugee's level is overwritten by whichever
 * passed exam with a different level is saved last.
 */
using DBTools;
using flInterface;
using System;

namespace flDatabase
{
	public class TPruefung : DBObjekt, IPruefung
	{
		readonly LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		public IFluechtling Fluechtling { get => lFluechtling.Objekt; set => lFluechtling.Objekt = value; }
		public DateTime? Datum { get; set; }
		public string Niveau { get; set; }
		public bool erfolgreich { get; set; }

		public TPruefung(int id) {
			this.id = id;
		}

		public override string ToString() {
			return string.Format("Pruefung: {0} / {1}", Fluechtling, Utils.Tools.Date2Str(Datum));
		}

		public override string GetLoadFields() {
			return "id,Fluechtling,Datum,Niveau,Erfolgreich";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(idx++));
				Datum = Read("Datum", ps.GetValDateNull(idx++));
				Niveau = Read("Niveau", ps.GetValString(idx++));
				erfolgreich = Read("erfolgreich", ps.GetValBool(idx++));
			};
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Fluechtling", lFluechtling);
				Update("Datum", Datum);
				Update("Niveau", Niveau);
				Update("Erfolgreich", erfolgreich);
				EndUpdate();
				// Runs only after the exam row is written, inside the same GetDB scope. A passed
				// exam with Niveau "B1" for a refugee at "A2" sets and saves "B1" on the refugee.
				// A failed exam, or an equal level, leaves the refugee untouched.
				if (erfolgreich && Fluechtling != null && !Utils.Tools.Gleich(Niveau, Fluechtling.SprachNiveau)) {
					Fluechtling.SprachNiveau = Niveau;
					Fluechtling.DatenSpeichern(fm);
				}
			}
			finally {
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			// Element 0 is skipped, and the date, level and result follow the order in which
			// WerteLaden writes them.
			idx = 1;
			Datum = WertSpeichern(o[idx++], Datum, ref up);
			Niveau = WertSpeichern(o[idx++], Niveau, ref up);
			erfolgreich = WertSpeichern(o[idx++], erfolgreich, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
			row[idx++] = Utils.Tools.ShortDate(Datum);
			row[idx++] = Niveau;
			row[idx++] = erfolgreich;
		}
	}
}
