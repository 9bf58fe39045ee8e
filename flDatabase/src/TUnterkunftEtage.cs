/*
 * Maps one row of the UnterkunftEtagen table to an object and keeps the floor-plan image apart
 * from the other fields. Load reads the columns in GetLoadFields order, keeps the Grundriss
 * reference as a string and resolves the Unterkunft id through GetItem. DatenSpeichern writes back
 * only Unterkunft and Name, while SetBildDaten writes the image and its reference straight to the
 * table. GetBildDaten fetches the bytes only when the reference has changed since the last fetch.
 * GetRäume lists the rooms whose Etage column points to this row.
 */
using System;

using DBTools;
using flInterface;
using Utils;

namespace flDatabase
{
	public class TUnterkunftEtage : DBObjekt, IUnterkunftEtage
	{
		public IUnterkunft Unterkunft { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// Reference to the stored image, read from the Grundriss column; HatBildDaten treats blank
		/// as no image.
		/// </summary>
		private String BildBLOB = "";
		/// <summary>
		/// Reference whose bytes are currently held in bildDaten; when it differs from BildBLOB the
		/// cached bytes are stale. Both start out equal, so with no reference loaded GetBildDaten
		/// returns null without touching the database.
		/// </summary>
		private String bildDatenID = "";
		private byte[] bildDaten = null;

		public TUnterkunftEtage(int id) { this.id = id; }

		public override string ToString()
		{
			return string.Format("UnterkunftEtage: {0} / {1}", Unterkunft?.Name, Name);
		}

		public override string GetLoadFields()
		{
			return "id,Unterkunft,Name,Grundriss";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps)
		{
			SetLoadMarker(fm);
			// Local id shadows the property; when ps is null it stays 0 and is still passed to
			// GetItem.
			int Unterkunft = 0;
			if (ps != null)
			{
				BeginRead();
				int i = 0;
				id = ps.GetValInt(i++);
				// Reads must follow the column order of GetLoadFields; the fourth column,
				// Grundriss, lands in BildBLOB.
				Unterkunft = Read<int>("Unterkunft", ps.GetValInt(i++), true);
				Name = Read<string>("Name", ps.GetValString(i++), false);
				BildBLOB = Read<string>("BildBLOB", ps.GetValStr(i++), false);
			}
			this.Unterkunft = fm.GetItem<TUnterkunft>(Unterkunft, true, false, false, true);
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			// Paired with ReleaseDB in finally, so the release also happens when an update throws.
			fm.GetDB();
			try
			{
				BeginUpdate(fm);
				// Grundriss is not written here; it only changes through SetBildDaten.
				Update("Unterkunft", Unterkunft, false, true);
				Update("Name", Name, false, true);
				EndUpdate();
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
		{
			// o[0] is skipped, so Name comes from o[1], the column WerteLaden fills.
			idx = 1;
			Name = WertSpeichern(o[idx++], Name, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			row[idx++] = Name;
		}

		public bool HatBildDaten()
		{
			return !string.IsNullOrWhiteSpace(BildBLOB);
		}

		public byte[] GetBildDaten(IFlueMa fm)
		{
			// Fetches again only after BildBLOB has changed, for example after a Load that read
			// another reference.
			if (bildDatenID != BildBLOB)
			{
				bildDatenID = BildBLOB;
				fm.GetDB();
				try
				{
					bildDaten = fm.GetBLOBBytes(BildBLOB, false);
				}
				finally { fm.ReleaseDB(); }
			}
			return bildDaten;
		}

		public void SetBildDaten(IFlueMa fm, byte[] bd)
		{
			fm.GetDB();
			try
			{
				if (DoLog)
				{
					InitProt(fm);
					// Only the placeholders "<leer>" and "<Bild>" are logged, never the image
					// bytes.
					prot.AddAenderung("Grundriss", bildDaten == null ? "<leer>" : "<Bild>", bd == null ? "<leer>" : "<Bild>", true);
					CloseProt(fm);
				}
				bildDaten = bd;
				// Clearing the key first means that if PutBlob or the update throws, the next
				// GetBildDaten reloads from the stored reference instead of returning the new
				// bytes.
				bildDatenID = "";
				string blob = "";
				// A null image clears the column, and blob stays empty so HatBildDaten then
				// returns false.
				if (bildDaten == null)
					((TFlueMa)fm).GetPrepared("UPDATE UnterkunftEtagen SET Grundriss=null WHERE id=?", true).Execute(id);
				else
				{
					// PutBlob stores the bytes and returns the reference that is written into
					// Grundriss.
					blob = fm.PutBlob(bildDaten, false);
					((TFlueMa)fm).GetPrepared("UPDATE UnterkunftEtagen SET Grundriss=? WHERE id=?", true).Execute(
						blob, id);
				}
				// Both keys follow the stored reference, so HatBildDaten and the cached image match
				// what was just saved.
				BildBLOB = blob;
				bildDatenID = BildBLOB;
			}
			finally
			{
				fm.ReleaseDB();
			}
		}

		/// <summary>
		/// Rooms are matched by their Etage column and ordered by Name.
		/// </summary>
		public IUnterkunftRaum[] GetRäume(IFlueMa fm)
		{
			TFlueMa db = (TFlueMa)fm;
			return db.GetAll<IUnterkunftRaum>("Etage=?", "Name", id);
		}
	}
}
