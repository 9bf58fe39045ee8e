/*
 * Holds one language a refugee speaks, together with a self-assessment, and moves both between a
 * database row, a grid row and the object. Load reads the columns in GetLoadFields order, and
 * DatenSpeichern writes them back by name.
 */
using DBTools;

using flInterface;

namespace flDatabase
{
	public class TSprache : DBObjekt, ISprache
	{
		readonly LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		public IFluechtling Fluechtling { get => lFluechtling.Objekt; set => lFluechtling.Objekt = value; }
		public string Sprache { get; set; }
		public string SelbstEinschaetzung { get; set; }

		public TSprache(int id) {
			this.id = id;
		}

		public override string ToString() {
			return string.Format("Sprache: {0} / {1}", Fluechtling, Sprache);
		}

		public override string GetLoadFields() {
			return "id,Fluechtling,Sprache,SelbstEinschaetzung";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(idx++));
				Sprache = Read("Sprache", ps.GetValString(idx++));
				SelbstEinschaetzung = Read("SelbstEinschaetzung", ps.GetValString(idx++));
			};
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Fluechtling", lFluechtling);
				Update("Sprache", Sprache);
				Update("SelbstEinschaetzung", SelbstEinschaetzung);
				EndUpdate();
			}
			finally {
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			idx = 1;
			// Cells are cast straight to string. up turns true when either value differs according
			// to Gleich, and once true it stays true because it is or-ed.
			string s = (string)o[idx++];
			up = up || !Utils.Tools.Gleich(Sprache, s);
			Sprache = s;
			s = (string)o[idx++];
			up = up || !Utils.Tools.Gleich(SelbstEinschaetzung, s);
			SelbstEinschaetzung = s;
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
			// Writes in the same order that WerteSpeichern reads back from index 1.
			row[idx++] = Sprache;
			row[idx++] = SelbstEinschaetzung;
		}
	}
}
