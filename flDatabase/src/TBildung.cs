/*
 * Maps one education record of a refugee between a database row, an editable grid row and the
 * object itself. Load reads the columns in the order GetLoadFields lists them, and DatenSpeichern
 * writes them back by column name. WerteSpeichern and WerteLaden copy the same fields out of and
 * into an object array, in the same order. The refugee is held in a LazyLoad, so Load reads only
 * its id from the row.
 */
using DBTools;
using flInterface;
using System;

namespace flDatabase
{
	public class TBildung : DBObjekt, IBildung
	{
		/// <summary>
		/// Holds the refugee reference. Load binds it to the manager with Reset and then sets only
		/// its Id.
		/// </summary>
		readonly LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		public IFluechtling Fluechtling { get => lFluechtling.Objekt; set => lFluechtling.Objekt = value; }
		public string Typ { get; set; }
		public string Land { get; set; }
		public string Art { get; set; }
		public DateTime? Anfang { get; set; }
		public DateTime? Ende { get; set; }
		public string Abschluss { get; set; }
		public bool Zeugnis { get; set; }

		public TBildung(int id) {
			this.id = id;
		}

		public override string ToString() {
			return string.Format("Bildung: {0}: {1}/{2}", Fluechtling, Typ, Art);
		}

		public override string GetLoadFields() {
			return "id,Fluechtling,Typ,Land,Art,Anfang,Ende,Abschluss,Zeugnis";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);
			if (ps != null) {
				BeginRead();
				// idx walks the columns in exactly the GetLoadFields order, so adding a field
				// means changing both places together.
				int idx = 0;
				id = ps.GetValInt(idx++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(idx++));
				Typ = Read("Typ", ps.GetValString(idx++));
				Land = Read("Land", ps.GetValString(idx++));
				Art = Read("Art", ps.GetValString(idx++));
				Anfang = Read("Anfang", ps.GetValDateNull(idx++));
				Ende = Read("Ende", ps.GetValDateNull(idx++));
				Abschluss = Read("Abschluss", ps.GetValString(idx++));
				Zeugnis = Read("Zeugnis", ps.GetValBool(idx++));
			};
		}

		public override void DatenSpeichern(IFlueMa fm) {
			// GetDB and ReleaseDB are paired through finally, so the connection is given back even
			// if an Update throws.
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Fluechtling", lFluechtling);
				Update("Typ", Typ);
				Update("Land", Land);
				Update("Art", Art);
				Update("Anfang", Anfang);
				Update("Ende", Ende);
				Update("Abschluss", Abschluss);
				Update("Zeugnis", Zeugnis);
				EndUpdate();
			}
			finally {
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			// Element 0 is skipped. The values start at index 1 in the order WerteLaden writes
			// them, and up collects whether any field changed.
			idx = 1;
			Typ = WertSpeichern(o[idx++], Typ, ref up);
			Land = WertSpeichern(o[idx++], Land, ref up);
			Art = WertSpeichern(o[idx++], Art, ref up);
			Anfang = WertSpeichern(o[idx++], Anfang, ref up);
			Ende = WertSpeichern(o[idx++], Ende, ref up);
			Abschluss = WertSpeichern(o[idx++], Abschluss, ref up);
			Zeugnis = WertSpeichern(o[idx++], Zeugnis, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
			row[idx++] = Typ;
			row[idx++] = Land;
			row[idx++] = Art;
			// Dates go into the row as short-date text.
			row[idx++] = Utils.Tools.ShortDate(Anfang);
			row[idx++] = Utils.Tools.ShortDate(Ende);
			row[idx++] = Abschluss;
			row[idx++] = Zeugnis;
		}
	}
}
