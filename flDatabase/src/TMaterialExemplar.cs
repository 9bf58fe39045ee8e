using DBTools;
using flInterface;
using System;
using System.Linq;
using Utils;

namespace flDatabase
{
	/// <summary>
	/// Ein einzelnes Stück einer Materialart; Status und Lage ergeben sich aus seiner aktuellen
	/// Zuordnung, die Prüfung aus dem Prüfintervall der Art.
	/// </summary>
	public class TMaterialExemplar : DBObjekt, IMaterialExemplar
	{
		public IMaterialArt Art { get; set; }
		public DateTime? Anschaffung { get; set; }
		public string Kennung { get; set; }
		public DateTime? Pruefung { get; set; }

		public TMaterialExemplar(int id) {
			this.id = id;
		}

		public override string ToString() => $"{Art?.Name} {Kennung}";

		private IMaterialZuordnung Aktuell => flm?.GetZuordnung(this);

		public string Status => Aktuell?.Status ?? "";

		public DateTime? StatusDatum => Aktuell?.Anfang;

		/// <summary>Fällig, wenn die Art ein Prüfintervall (Monate) hat und es seit der letzten Prüfung (sonst der Anschaffung) abgelaufen ist.</summary>
		public bool PrüfungFällig {
			get {
				int? intervall = Art?.PrüfIntervall;
				if (!intervall.HasValue || intervall <= 0) return false;
				var letzte = Pruefung ?? Anschaffung;
				return !letzte.HasValue || letzte.Value.AddMonths(intervall.Value) <= DateTime.Today;
			}
		}

		public override string GetLoadFields() {
			return "id,Art,Anschaffung,Kennung,Pruefung";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int art = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				art = Read("Art", ps.GetValInt(idx++), true);
				Anschaffung = Read("Anschaffung", ps.GetValDateNull(idx++));
				Kennung = Read("Kennung", ps.GetValString(idx++));
				Pruefung = Read("Pruefung", ps.GetValDateNull(idx++));
			}
			Art = fm.GetItem<IMaterialArt>(art);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Art", Art);
				Update("Anschaffung", Anschaffung);
				Update("Kennung", Kennung);
				Update("Pruefung", Pruefung);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Vergibt eine Kennung, wenn keine da ist: mit der Einstellung MaterialFortlaufend die
		/// nächste Nummer über alle Exemplare, sonst die nächste der Art (Artname und Nummer).
		/// </summary>
		public bool SetKennung(IFlueMa fm) {
			if (!string.IsNullOrWhiteSpace(Kennung)) return false;
			var alle = Art == null || fm.GetEnvBool(EnvVal.MaterialFortlaufend) ? fm.GetExemplare() : fm.GetExemplare(Art);
			int nr = alle.Select(e => Tools.GetInt(System.Text.RegularExpressions.Regex.Match(e.Kennung ?? "", @"\d+$").Value)).DefaultIfEmpty(0).Max() + 1;
			Kennung = (Art == null || fm.GetEnvBool(EnvVal.MaterialFortlaufend) ? "" : Art.Name + " ") + nr;
			return true;
		}
	}

	/// <summary>
	/// Wo ein Exemplar von Anfang bis Ende ist: bei einem Flüchtling, in einer Unterkunft oder
	/// einem Raum oder im Lager.
	/// </summary>
	public class TMaterialZuordnung : DBObjekt, IMaterialZuordnung
	{
		public IMaterialExemplar Exemplar { get; set; }
		public IFluechtling Fluechtling { get; set; }
		public IUnterkunft Unterkunft { get; set; }
		public IUnterkunftRaum Raum { get; set; }
		public IMaterialLager Lager { get; set; }
		public DateTime? Anfang { get; set; }
		public DateTime? Ende { get; set; }
		public string Status { get; set; }

		public TMaterialZuordnung(int id) {
			this.id = id;
		}

		public override string ToString() => $"Zuordnung: {Exemplar} {Tools.Date2Str(Anfang)}-{Tools.Date2Str(Ende)}";

		public override string GetLoadFields() {
			return "id,Exemplar,Fluechtling,Unterkunft,Raum,Lager,Anfang,Ende,Status";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps) {
			SetLoadMarker(fm);
			int ex = 0, fl = 0, uk = 0, ra = 0, la = 0;
			if (ps != null) {
				BeginRead();
				int idx = 0;
				id = ps.GetValInt(idx++);
				ex = Read("Exemplar", ps.GetValInt(idx++), true);
				fl = Read("Fluechtling", ps.GetValInt(idx++), true);
				uk = Read("Unterkunft", ps.GetValInt(idx++), true);
				ra = Read("Raum", ps.GetValInt(idx++), true);
				la = Read("Lager", ps.GetValInt(idx++), true);
				Anfang = Read("Anfang", ps.GetValDateNull(idx++));
				Ende = Read("Ende", ps.GetValDateNull(idx++));
				Status = Read("Status", ps.GetValString(idx++));
			}
			Exemplar = fm.GetItem<IMaterialExemplar>(ex);
			Fluechtling = fm.GetItem<IFluechtling>(fl);
			Unterkunft = fm.GetItem<IUnterkunft>(uk);
			Raum = fm.GetItem<IUnterkunftRaum>(ra);
			Lager = fm.GetItem<IMaterialLager>(la);
		}

		public override void DatenSpeichern(IFlueMa fm) {
			fm.GetDB();
			try {
				BeginUpdate(fm);
				Update("Exemplar", Exemplar);
				Update("Fluechtling", Fluechtling);
				Update("Unterkunft", Unterkunft);
				Update("Raum", Raum);
				Update("Lager", Lager);
				Update("Anfang", Anfang);
				Update("Ende", Ende);
				Update("Status", Status);
				EndUpdate();
			} finally {
				fm.ReleaseDB();
			}
		}
	}
}
