/*
 * Represents a WohnEinheit within a TUnterkunft. Load and DatenSpeichern exchange its five stored
 * columns, with the Unterkunft id resolved through GetItem. Each of the four count methods reloads
 * the rooms through GetRaeume and sums one figure that each room computed from its own Load.
 * WerteLaden writes eight columns, four of them those sums, and WerteSpeichern skips those four
 * when reading a row back.
 */
using System;
using System.Collections.Generic;

using DBTools;
using flInterface;
using Utils;

namespace flDatabase
{
	public class TUnterkunftWohnEinheit : DBObjekt, IUnterkunftWohnEinheit
	{
		public IUnterkunft Unterkunft { get; set; }
		public string Name { get; set; }
		public string Bemerkung { get; set; }
		public double? GemFläche { get; set; }
		public string Art { get; set; }


		public override string ToString()
		{
			return String.Format("UnterkunftWohnEinheit: {0} / {1}", Unterkunft == null ? "": Unterkunft.Name, Name);
		}

		/// <summary>
		/// The sums use the counts each room loaded, not a date, and every call queries the rooms
		/// again; WerteLaden therefore runs four room queries per row.
		/// </summary>
		public int GetBelegung(IFlueMa fm)
		{
			int n = 0;
			foreach (IUnterkunftRaum r in GetRaeume(fm))
			{
				n += r.Belegung;
			}
			return n;
		}

		/// <summary>
		/// Sums the free beds of each room as given by BettenFrei, so exklusiv or locked rooms add
		/// 0.
		/// </summary>
		public int FreieRäume(IFlueMa fm)
		{
			int n = 0;
			foreach (IUnterkunftRaum r in GetRaeume(fm))
			{
				n += r.BettenFrei;
			}
			return n;
		}

		public int Vormerkungen(IFlueMa fm)
		{
			int n = 0;
			foreach (IUnterkunftRaum r in GetRaeume(fm))
			{
				n += r.Vormerkung;
			}
			return n;
		}

		/// <summary>
		/// Sums BettenVerfügbar, so each room contributes at least 0 even when its bookings exceed
		/// its free beds.
		/// </summary>
		public int Verfuegbar(IFlueMa fm)
		{
			int n = 0;
			foreach (IUnterkunftRaum r in GetRaeume(fm))
			{
				n += r.BettenVerfügbar;
			}
			return n;
		}


		public TUnterkunftWohnEinheit(int id) { this.id = id; }

		public override string GetLoadFields()
		{
			return "id,Unterkunft,Name,Bemerkung,GemFlaeche,Art";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps)
		{
			SetLoadMarker(fm);
			int Unterkunft = 0;
			if (ps != null)
			{
				BeginRead();
				int i = 0;
				id = ps.GetValInt(i++);
				Unterkunft = Read<int>("Unterkunft", ps.GetValInt(i++), true);
				Name = Read<string>("Name", ps.GetValString(i++), false);
				Bemerkung = Read<string>("Bemerkung", ps.GetValString(i++), false);
				// Read as nullable, so a missing area stays null instead of becoming 0.
				GemFläche = Read<double?>("GemFlaeche", ps.GetValDoubleNull(i++), false);
				Art = Read<string>("Art", ps.GetValString(i++), false);
			}
			this.Unterkunft = fm.GetItem<TUnterkunft>(Unterkunft, true, false, false, true);
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);
				Update("Unterkunft", Unterkunft, false, true);
				Update("Name", Name, false, true);
				Update("Bemerkung", Bemerkung, false, true);
				Update("GemFlaeche", GemFläche, false, true);
				Update("Art", Art, false, true);
				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
		{
			// o[0] is skipped; the order Name, Bemerkung, four sums, GemFläche and Art mirrors
			// WerteLaden.
			idx = 1;
			Name = WertSpeichern(o[idx++], Name, ref up);
			Bemerkung = WertSpeichern(o[idx++], Bemerkung, ref up);
			idx += 4; // skip calculated columns
			GemFläche = WertSpeichern(o[idx++], GemFläche, ref up);
			Art = WertSpeichern(o[idx++], Art, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			row[idx++] = Name;
			row[idx++] = Bemerkung;
			row[idx++] = GetBelegung(fm);
			row[idx++] = FreieRäume(fm);
			row[idx++] = Vormerkungen(fm);
			row[idx++] = Verfuegbar(fm);
			row[idx++] = GemFläche;
			row[idx++] = Art;
		}

		/// <summary>
		/// Rooms are matched by their WohnEinheit column and ordered by Name.
		/// </summary>
		public IUnterkunftRaum[] GetRaeume(IFlueMa fm)
		{
			TFlueMa db = (TFlueMa)fm;
			return db.GetAll<IUnterkunftRaum>("WohnEinheit=?", "Name", id);
		}

		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
		{
			// Only stored values become placeholders; the room sums are not included.
			List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
			pl.Add(DruckPlatzhalter.Create(prefix + "Name", Name));
			pl.Add(DruckPlatzhalter.Create(prefix + "Bemerkung", Bemerkung));
			pl.Add(DruckPlatzhalter.Create(prefix + "GemFläche", Tools.ShowDouble(GemFläche)));
			pl.Add(DruckPlatzhalter.Create(prefix + "Art", Art));
			AddDynPlatzhalter(fm, pl, prefix, pIndex);
			return FinalizePlatzhalter(pl);
		}
	}
}
