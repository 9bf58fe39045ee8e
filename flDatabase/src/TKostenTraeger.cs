/*
 * Stores which cost bearer covers a refugee for a date range. Load, DatenSpeichern, WerteSpeichern
 * and WerteLaden keep the same field order. Bezeichnung is a second name for KostenTraeger, and
 * GetPlatzhalter exposes the three values as print placeholders. PlausiCheck stops early on a
 * record without a bearer name before falling back to the base check.
 */
using DBTools;
using flInterface;
using System;
using System.Collections.Generic;

namespace flDatabase
{
	public class TKostenTraeger : DBObjekt, IKostenTraeger
	{
		readonly LazyLoad<IFluechtling> lFluechtling = new LazyLoad<IFluechtling>();

		public IFluechtling Fluechtling { get => lFluechtling.Objekt; set => lFluechtling.Objekt = value; }
		public string KostenTraeger { get; set; }
		public DateTime? DatumVon { get; set; }
		public DateTime? DatumBis { get; set; }

		#region IVonBisBezeichnung Member

		/// <summary>
		/// Reads and writes the same backing value as KostenTraeger, so changing either one changes
		/// both.
		/// </summary>
		public string Bezeichnung { get => KostenTraeger; set => KostenTraeger = value; }

		#endregion

		public TKostenTraeger(int id) {
			this.id = id;
		}

		public override string ToString() {
			// Dates are formatted with Date2Str, and this text is also what the save log records.
			return string.Format("Kostenträger {0}: {1} von {2} bis {3}", Fluechtling, KostenTraeger, Utils.Tools.Date2Str(DatumVon), Utils.Tools.Date2Str(DatumBis));
		}

		public override string GetLoadFields() {
			return "id,Fluechtling,KostenTraeger,DatumVon,DatumBis";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			lFluechtling.Reset(fm);
			if (ps != null) {
				int idx = 0;
				BeginRead();
				id = ps.GetValInt(idx++);
				lFluechtling.Id = Read("Fluechtling", ps.GetValInt(idx++));
				KostenTraeger = Read("KostenTraeger", ps.GetValString(idx++));
				DatumVon = Read("DatumVon", ps.GetValDateNull(idx++));
				DatumBis = Read("DatumBis", ps.GetValDateNull(idx++));
			};
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Fluechtling", lFluechtling);
				Update("KostenTraeger", KostenTraeger);
				Update("DatumVon", DatumVon);
				Update("DatumBis", DatumBis);
				EndUpdate();
				// Logs after EndUpdate, with {1} taking the id and {0} the ToString text.
				Cfg.LogMsg("Speichere Kostenträger: id={1}, {0}", ToString(), id);
			}
			finally {
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx) {
			// Element 0 is skipped, and the bearer, start and end follow in the order WerteLaden
			// writes them.
			idx = 1;
			KostenTraeger = WertSpeichern(o[idx++], KostenTraeger, ref up);
			DatumVon = WertSpeichern(o[idx++], DatumVon, ref up);
			DatumBis = WertSpeichern(o[idx++], DatumBis, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx) {
			row[idx++] = KostenTraeger;
			row[idx++] = Utils.Tools.ShortDate(DatumVon);
			row[idx++] = Utils.Tools.ShortDate(DatumBis);
		}

		#region Platzhalter Export Import Members

		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false) {
			List<DruckPlatzhalter> l = new List<DruckPlatzhalter>();
			// Each placeholder name is the caller's prefix plus the field name, so the prefix
			// "KT_" gives "KT_DatumVon". Dynamic placeholders are added before the list is
			// finalized.
			l.Add(DruckPlatzhalter.Create(prefix + "KostenTraeger", KostenTraeger));
			l.Add(DruckPlatzhalter.Create(prefix + "DatumVon", Utils.Tools.ShortDate(DatumVon)));
			l.Add(DruckPlatzhalter.Create(prefix + "DatumBis", Utils.Tools.ShortDate(DatumBis)));
			AddDynPlatzhalter(fm, l, prefix, pIndex);
			return FinalizePlatzhalter(l);
		}

		#endregion //Platzhalter Export Import Members

		#region Plausi-Check

		public override bool PlausiCheck(IFlueMa fm, out string msg) {
			// A blank or whitespace-only bearer returns true with a message at once. The base
			// check runs only when a name is present.
			if (string.IsNullOrWhiteSpace(KostenTraeger)) { msg = "Die Angabe des Kostenträgers fehlt"; return true; }
			return base.PlausiCheck(fm, out msg);
		}
		#endregion //Plausi-Check
	}
}
