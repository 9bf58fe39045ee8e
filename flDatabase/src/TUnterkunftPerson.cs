/*
 * Links a TPerson to a TUnterkunft with a Rolle text and a Nachrichten flag. Load reads the
 * columns in GetLoadFields order and resolves both ids through GetItem. DatenSpeichern writes all
 * four values back. WerteLaden and WerteSpeichern move the same values between an object row and
 * the object, and WerteLaden then appends the person's own columns through TPerson.WerteLaden.
 */
using System;

using DBTools;
using flInterface;

namespace flDatabase
{
	public class TUnterkunftPerson : DBObjekt, IUnterkunftPerson
	{
		public IPerson Person { get; set; }
		public IUnterkunft Unterkunft { get; set; }

		public string Rolle { get; set; }
		public bool Nachrichten { get; set; }

		public TUnterkunftPerson(int id) { this.id = id; }

		public override string ToString()
		{
			return String.Format("UnterkunftPerson: {0} / {1}", Unterkunft.Name, Person?.NameVorname);
		}

		public override string GetLoadFields()
		{
			return "id,Person,Rolle,Unterkunft,Nachrichten";
		}

		public override void Load(IFlueMa fm, PreparedStatement ps)
		{
			SetLoadMarker(fm);
			// Both ids stay 0 when ps is null, and GetItem is still called with them.
			int Person = 0;
			int Unterkunft = 0;
			if (ps != null)
			{
				BeginRead();
				int i = 0;
				id = ps.GetValInt(i++);
				Person = Read<int>("Person", ps.GetValInt(i++), true);
				Rolle = Read<string>("Rolle", ps.GetValString(i++), false);
				Unterkunft = Read<int>("Unterkunft", ps.GetValInt(i++), true);
				Nachrichten = Read<bool>("Nachrichten", ps.GetValBool(i++), false);
			}
			this.Person = fm.GetItem<TPerson>(Person, true, false, false, true);
			this.Unterkunft = fm.GetItem<TUnterkunft>(Unterkunft, true, false, false, true);
		}

		public override void DatenSpeichern(IFlueMa fm)
		{
			fm.GetDB();
			try
			{
				BeginUpdate(fm);
				Update("Person", Person, false, true);
				Update("Unterkunft", Unterkunft, false, true);
				Update("Rolle", Rolle, false, true);
				Update("Nachrichten", Nachrichten, false, true);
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
			// The person column holds display text; FindPerson turns it back into a person. o[0]
			// is skipped.
			Person = WertSpeichern(fm.FindPerson((string) o[idx++]), Person, ref up);
			Rolle = WertSpeichern(o[idx++], Rolle, ref up);
			Nachrichten = WertSpeichern(o[idx++], Nachrichten, ref up);
		}

		public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
		{
			// An empty TPerson(0) stands in when no person is set, so the row still receives the
			// same number of columns.
			IPerson Person = this.Person ?? new TPerson(0);
			row[idx++] = Person.NameVorname;
			row[idx++] = Rolle;
			row[idx++] = Nachrichten;
			// Unless EigenePersonendaten() has the KLIENT right, the appended person columns come
			// from an empty TPerson(0), while the name already written above stays visible.
			if ((this.Person != null) && !fm.EigenePersonendaten().HatRecht(fm, Berechtigung.KLIENT))
				Person = new TPerson(0);
			Person.WerteLaden(row, fm, ref idx);
		}
	}
}
