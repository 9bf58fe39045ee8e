/*
 * Represents a room of a TUnterkunft. Load fills the table columns plus three subquery columns:
 * the WohnEinheit name, a count of Unterbringungen_cur rows and a count of Unterbringungen_a rows
 * starting after today. It then builds Bezeichnung. Unterkunft, WohnEinheit and Etage are held in
 * LazyLoad wrappers that Load resets and gives only an id. The loaded counts feed BettenFrei and
 * BettenVerfügbar, while GetBelegung, GetVormerkung, GetFrei and GetVerfügbar query for a given
 * date. WerteLaden and WerteSpeichern exchange a sixteen-column row whose four computed columns
 * are skipped on save.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DBTools;
using flInterface;
using Utils;

namespace flDatabase
{
	public class TUnterkunftRaum : DBObjekt, IUnterkunftRaum
	{
		private LazyLoad<IUnterkunft> lUnterkunft = new LazyLoad<IUnterkunft>();
		public IUnterkunft Unterkunft { get { return lUnterkunft.Objekt; } set { lUnterkunft.Objekt = value; } }
		private LazyLoad<IUnterkunftWohnEinheit> lWohnEinheit = new LazyLoad<IUnterkunftWohnEinheit>();
		public IUnterkunftWohnEinheit WohnEinheit { get { return lWohnEinheit.Objekt; } set { lWohnEinheit.Objekt = value; } }
		private LazyLoad<IUnterkunftEtage> lEtage = new LazyLoad<IUnterkunftEtage>();
		public IUnterkunftEtage Etage { get { return lEtage.Objekt; } set { lEtage.Objekt = value; } }
		public string Name { get; set; }
		public int? Betten { get; set; }
		public int? BettenAdd { get; set; }
		public double? Flaeche { get; set; }
		public DateTime? Sperre { get; set; }
		public bool Exklusiv { get; set; }
		public string Eignung { get; set; }
		public string Art { get; set; }
		/// <summary>
		/// Belegung and Vormerkung are snapshots from the Load subqueries and change only on the
		/// next Load.
		/// </summary>
		public int Belegung { get; private set; }
		public int Vormerkung { get; private set; }
		public double PlanX { get; set; }
		public double PlanY { get; set; }

		/// <summary>
		/// wird aus WohnEinheit, Name und Etage zusammengesetzt
		/// </summary>
		public String Bezeichnung {	get; private set;}

		/// <summary>
		/// Gesamtzahl der Betten (normale Betten + Zusatzbetten)
		/// </summary>
		public int BettenGesamt { get { return Tools.GetInt(Betten) + Tools.GetInt(BettenAdd); } }

		/// <summary>
		/// Zahl der freien Betten (o.Zusatzbetten o. Vormerkungen)
		/// </summary>
		public int BettenFrei { get { if (Exklusiv || IstGesperrt(DateTime.Today)) return 0; else return Math.Max(0, Tools.GetInt(Betten) - Belegung); } }

		/// <summary>
		/// Example: BettenFrei 3 and Vormerkung 1 gives 2; the result never drops below 0.
		/// </summary>
		public int BettenVerfügbar { get { return Math.Max(0, BettenFrei - Vormerkung); } }


		public TUnterkunftRaum(int id) { this.id = id; }

		public override string ToString()
		{
			return String.Format("UnterkunftRaum: {0} / {1}", Unterkunft?.Name, Bezeichnung);
		}

		/// <summary>
		/// Counts stays whose period covers dt, with a null date counting as open. ohneEndende uses
		/// DatumBis&gt;dt, so a stay ending on dt is not counted. A room with id &lt;= 0 returns 0
		/// without a query.
		/// </summary>
		public int GetBelegung(IFlueMa fm, DateTime dt, bool ohneEndende = false)
		{
			if (id <= 0)
				return 0;
			fm.GetDB();
			try
			{
				return ((TFlueMa)fm).GetCount<IUnterbringung>("Raum=?"
					+ (ohneEndende ? " AND (DatumBis IS NULL OR DatumBis>?)" : " AND (DatumBis IS NULL OR DatumBis>=?)")
					+ " AND (DatumVon IS NULL OR DatumVon<=?)", id, dt, dt);
			}
			finally{fm.ReleaseDB();}
		}


		/// <summary>
		/// Returns an empty string for a blank Name; otherwise the name gets the "Raum " prefix
		/// when UNTERK_ZUSATZSPALTEN is set.
		/// </summary>
		public String rName(IFlueMa fm)
		{
			if (!string.IsNullOrWhiteSpace(Name))
				return (fm.GetEnvBool(EnvVal.UNTERK_ZUSATZSPALTEN) ? "Raum " : "") + Name;
			return "";
		}


		public int GetVormerkung(IFlueMa fm, DateTime dt)
		{
			if (id <= 0)
				return 0;
			fm.GetDB();
			try
			{

				// Counts only stays starting strictly after dt; a null DatumVon is not counted.
				return ((TFlueMa)fm).GetCount<IUnterbringung>("Raum=? AND DatumVon>?", id, dt);
			}
			finally { fm.ReleaseDB(); }
		}


		/// <summary>
		/// Extra beds are added only while occupancy fits the normal beds. Example: Betten 2,
		/// BettenAdd 1 and b 2 gives 1, but b 3 exceeds Betten and gives 0.
		/// </summary>
		public int GetFrei(IFlueMa fm, DateTime dt)
		{
			int b = GetBelegung(fm, dt);
			if (b <= Tools.GetInt(Betten))
				return BettenGesamt - b;
			return 0;
		}

		public int GetVerfügbar(IFlueMa fm, DateTime dt)
		{
			int b = GetBelegung(fm, dt);
			int v = GetVormerkung(fm, dt);
			// Example: Betten 2, BettenAdd 1, b 1 and v 1 gives 3 - 1 - 1 = 1.
			if (b + v <= Tools.GetInt(Betten))
				return BettenGesamt - b - v;
			return 0;
		}

		public int GetBettNr(IFlueMa fm, DateTime dt)
		{
			// Takes stays not ended before dt, including ones starting later, and picks the lowest
			// bed number none of them uses: with beds 1, 2 and 4 taken, the result is 3.
			IUnterbringung[] unt = GetUnterbringungen(fm, true, false, dt);
			Set<int> s = new Set<int>();
			foreach (IUnterbringung u in unt)
			{
				if (u.Bett != null)
					s.Add((int)u.Bett);
			}
			int bnr = 1;
			while (s.Contains(bnr)) bnr++;
			return bnr;
		}

		public override string GetLoadFields()
		{
			// Column order must match the reads in Load; the last three columns are subqueries on
			// the alias t and are never written back.
			string s = "id,Unterkunft,Name,Betten,BettenAdd,Flaeche,PlanX,PlanY,Etage,Sperre,Exklusiv,"
				+ "Wohneinheit,Eignung,Art,(SELECT Name FROM UnterkunftWohneinheiten WHERE id=t.Wohneinheit)"
				+ ",(SELECT COUNT(*) FROM Unterbringungen_cur WHERE Raum=t.id)"
				+ ",(SELECT COUNT(*) FROM Unterbringungen_a WHERE Raum=t.id AND DatumVon>CURRENT_DATE)";
			return s;
		}

		public override void Load(IFlueMa fm, PreparedStatement ps)
		{
			SetLoadMarker(fm);
			// Reset comes first, so ids from an earlier Load do not survive when ps is null.
			lUnterkunft.Reset(fm);
			lWohnEinheit.Reset(fm);
			lEtage.Reset(fm);
			string WohnEinheit = "";
			if (ps != null)
			{
				BeginRead();
				int i = 0;
				id = ps.GetValInt(i++);
				lUnterkunft.Id = Read<int>("Unterkunft", ps.GetValInt(i++), true);
				Name = Read<string>("Name", ps.GetValString(i++), false);
				Betten = Read<int>("Betten", ps.GetValInt(i++), false);
				BettenAdd = Read<int>("BettenAdd", ps.GetValInt(i++), false);
				Flaeche = Read<double>("Flaeche", ps.GetValDouble(i++), false);
				PlanX = Read<double>("PlanX", ps.GetValDouble(i++), false);
				PlanY = Read<double>("PlanY", ps.GetValDouble(i++), false);
				lEtage.Id = Read<int>("Etage", ps.GetValInt(i++), true);
				Sperre = Read<DateTime?>("Sperre", ps.GetValDateNull(i++), false);
				Exklusiv = Read<bool>("Exklusiv", ps.GetValBool(i++), false);
				lWohnEinheit.Id = Read<int>("WohnEinheit", ps.GetValInt(i++), true);
				Eignung = Read<string>("Eignung", ps.GetValString(i++), false);
				Art = Read<string>("Art", ps.GetValString(i++), false);
				// The WohnEinheit name from the subquery is used only to build Bezeichnung.
				WohnEinheit = ps.GetValStr(i++);
				Belegung = ps.GetValInt(i++);
				Vormerkung = ps.GetValInt(i++);
			}
			string s = rName(fm);
			if (!string.IsNullOrWhiteSpace(Etage?.Name))
				s = rName(fm) + " (" + Etage.Name + ")";

			// Example: WohnEinheit "A", Name "12", Etage "EG" and UNTERK_ZUSATZSPALTEN off gives
			// "A / 12 (EG)"; without a WohnEinheit name the result is "12 (EG)".
			Bezeichnung = string.IsNullOrWhiteSpace(WohnEinheit) ? s : $"{WohnEinheit} / {s}";
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);
				// The LazyLoad wrappers are passed here instead of the resolved objects.
				Update("Unterkunft", lUnterkunft, false, true);
				Update("Name", Name, false, true);
				Update("Betten", Betten, false, true);
				Update("BettenAdd", BettenAdd, false, true);
				Update("Flaeche", Flaeche, false, true);
				Update("PlanX", PlanX, false, true);
				Update("PlanY", PlanY, false, true);
				Update("Etage", lEtage, false, true);
				Update("Sperre", Sperre, false, true);
				Update("Exklusiv", Exklusiv, false, true);
				Update("WohnEinheit", lWohnEinheit, false, true);
				Update("Eignung", Eignung, false, true);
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
			idx = 1;
			// Row order mirrors WerteLaden: WohnEinheit, Name, Betten, Flaeche, Etage, Sperre,
			// Exklusiv, then Belegung, BettenFrei, Vormerkung and BettenVerfügbar, which are
			// skipped, then Eignung, Art, BettenAdd, PlanX and PlanY. WohnEinheit and Etage arrive
			// as text and are looked up through Unterkunft, which must be set.
			WohnEinheit = WertSpeichern(Unterkunft.FindWohnEinheit(fm, Tools.NoNull(o[idx++])), WohnEinheit, ref up);
			Name = WertSpeichern(o[idx++], Name, ref up);
			Betten = WertSpeichern(o[idx++], Betten, ref up);
			Flaeche = WertSpeichern(o[idx++], Flaeche, ref up);
			Etage = WertSpeichern(Unterkunft.FindEtage(fm, Tools.NoNull(o[idx++])), Etage, ref up);
			Sperre = WertSpeichern(o[idx++], Sperre, ref up);
			Exklusiv = WertSpeichern(o[idx++], Exklusiv, ref up);
			idx += 4; // skip calculated columns
			Eignung = WertSpeichern(o[idx++], Eignung, ref up);
			Art = WertSpeichern(o[idx++], Art, ref up);
			BettenAdd = WertSpeichern(o[idx++], BettenAdd, ref up);
			PlanX = WertSpeichern(o[idx++], PlanX, ref up);
			PlanY = WertSpeichern(o[idx++], PlanY, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			row[idx++] = WohnEinheit?.Name;
			row[idx++] = Name;
			row[idx++] = Betten;
			row[idx++] = Flaeche;
			row[idx++] = Etage?.Name;
			row[idx++] = Sperre;
			row[idx++] = Exklusiv;
			// These four columns are computed from the loaded counts, so WerteSpeichern skips
			// them.
			row[idx++] = Belegung;
			row[idx++] = BettenFrei;
			row[idx++] = Vormerkung;
			row[idx++] = BettenVerfügbar;
			row[idx++] = Eignung;
			row[idx++] = Art;
			row[idx++] = BettenAdd;
			row[idx++] = PlanX;
			row[idx++] = PlanY;
		}



		public IUnterbringung[] GetUnterbringungen(IFlueMa fm, bool OhneVergangene,
			bool OhneVormerkungen, DateTime? Stichtag)
		{
			TFlueMa db = (TFlueMa)fm;
			fm.GetDB();
			// A missing Stichtag means today, for both filters.
			if (!Stichtag.HasValue) Stichtag = DateTime.Today;
			try
			{
				List<object> p = new List<object>();
				p.Add(id);
				string sWhere = "Raum=?";
				if (OhneVergangene)
				{
					sWhere += " AND (DatumBis IS NULL OR DatumBis>=?)";
					p.Add(Stichtag);
				}
				if (OhneVormerkungen)
				{
					sWhere += " AND (DatumVon IS NULL OR DatumVon<=?)";
					p.Add(Stichtag);
				}
				// Parameters are added in the same order as their placeholders in sWhere. Stays
				// are sorted by Bett; within a bed, open-ended stays come last and stays with an
				// open start come first.
				return db.GetAll<IUnterbringung>(sWhere, "Bett,DatumBis NULLS LAST,DatumVon NULLS FIRST", p.ToArray());
			}
			finally{fm.ReleaseDB();}
		}

		public IFluechtling[] GetBewohner(IFlueMa fm, bool OhneVergangene,
			bool OhneVormerkungen, DateTime? Stichtag)
		{
			TFlueMa db = (TFlueMa)fm;
			fm.GetDB();
			if (!Stichtag.HasValue) Stichtag = DateTime.Today;
			try
			{
				List<object> p = new List<object>();
				p.Add(id);
				string sWhere = "Raum=?";
				if (OhneVergangene)
				{
					sWhere += " AND (DatumBis IS NULL OR DatumBis>=?)";
					p.Add(Stichtag);
				}
				if (OhneVormerkungen)
				{
					sWhere += " AND (DatumVon IS NULL OR DatumVon<=?)";
					p.Add(Stichtag);
				}
				// The same filter runs inside EXISTS, so a person with several matching stays in
				// the room appears only once; results are sorted by name and first name.
				return db.GetAll<IFluechtling>($"EXISTS (SELECT * FROM Unterbringungen_a WHERE Fluechtling=t.id AND {sWhere})", "name,Vorname", p.ToArray());
			}
			finally { fm.ReleaseDB(); }
		}

		public bool IstGesperrt(DateTime dt)
		{
			if (Sperre == null) return false;
			// Only the date of dt is compared. With Sperre at midnight of day 10, any time on day
			// 10 counts as locked, and day 11 does not.
			return Sperre >= dt.Date;
		}

		public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
		{
			List<DruckPlatzhalter> pl = new List<DruckPlatzhalter>();
			pl.Add(DruckPlatzhalter.Create(prefix + "Name", rName(fm)));
			pl.Add(DruckPlatzhalter.Create(prefix + "Betten", Betten));
			pl.Add(DruckPlatzhalter.Create(prefix + "BettenZusatz", BettenAdd));
			pl.Add(DruckPlatzhalter.Create(prefix + "Fläche", Tools.ShowDouble(Flaeche)));
			pl.Add(DruckPlatzhalter.Create(prefix + "Etage", Etage));
			pl.Add(DruckPlatzhalter.Create(prefix + "Sperre", Sperre));
			pl.Add(DruckPlatzhalter.Create(prefix + "Exklusiv", Exklusiv));
			pl.Add(DruckPlatzhalter.Create(prefix + "Belegung", Belegung));
			pl.Add(DruckPlatzhalter.Create(prefix + "Vormerkung", Vormerkung));
			pl.Add(DruckPlatzhalter.Create(prefix + "Frei", BettenFrei));
			pl.Add(DruckPlatzhalter.Create(prefix + "Verfügbar", BettenVerfügbar));
			pl.Add(DruckPlatzhalter.Create(prefix + "Eignung", Eignung));
			pl.Add(DruckPlatzhalter.Create(prefix + "Art", Art));
			// Nested placeholders are built only when there is no index or the index asks for the
			// "WE_" prefix. A missing WohnEinheit is replaced by an empty
			// TUnterkunftWohnEinheit(0), so the names still appear.
			if ((pIndex == null) || pIndex.HatPrefix(prefix + "WE_"))
				pl.AddRange((WohnEinheit ?? new TUnterkunftWohnEinheit(0)).GetPlatzhalter(fm, prefix + "WE_", Stichtag, pIndex, dummies));
			AddDynPlatzhalter(fm, pl, prefix, pIndex);
			return FinalizePlatzhalter(pl);
		}
	}
}
