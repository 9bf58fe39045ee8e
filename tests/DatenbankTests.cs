/*
 * Runs the database wrapper against a fresh Firebird database for each test. The constructor
 * creates the database and loads a small schema. Each test then works with records, prepared
 * statements, blobs, transactions, errors, metadata or a reconnect, and Dispose drops the database
 * again. xUnit builds a new instance for every test, so no test sees rows left by another. The one
 * shared starting point is the seed row the constructor inserts.
 */
using System;
using System.Linq;
using DBTools;
using Xunit;

namespace Tests
{
	public class DatenbankTests : IDisposable
	{
		private readonly Datenbank db;

		public DatenbankTests()
		{
			db = Firebird.NeueDatenbank("test_datenbank");
			// The definitions run in order, so the Boolean domain exists before Personen uses it.
			// The last statement leaves one row named Vorgabe, which is why the name list and the
			// count later start with that entry.
			db.LoadDefs(new[] {
				"CREATE DOMAIN Boolean AS SMALLINT DEFAULT 0",
				"CREATE TABLE Personen (id INTEGER NOT NULL PRIMARY KEY, Name VARCHAR(100), Geburt DATE, Betrag NUMERIC(10,2), Aktiv Boolean, Notiz BLOB SUB_TYPE 0)",
				"UPDATE OR INSERT INTO Personen (Name) VALUES ('Vorgabe') MATCHING (Name)" }, null);
		}

		public void Dispose() => db.DropDB();

		[Fact]
		public void NeueZeileLiestSichMitIhremBookmarkZurück()
		{
			// The filter id<0 matches no row, which gives an empty recordset used only to append a
			// new row.
			var rs = db.OpenRecordset("SELECT * FROM Personen WHERE id<0");
			rs.AddNew();
			rs.SetField("Name", "Müller");
			rs.SetField("Geburt", new DateTime(1990, 5, 17));
			rs.SetField("Betrag", 12.5);
			rs.SetField("Aktiv", true);
			Assert.True(rs.Update());
			// The row was inserted without an id, yet the test expects Bookmark to hold a positive
			// id after Update, equal to the highest id in the table.
			int id = rs.Bookmark;
			rs.Close();
			Assert.True(id > 0);
			// The first argument of DoSQL sets the result type: 0 gives a number here, and ""
			// gives a string in the blob test.
			Assert.Equal(id, db.DoSQL(0, "SELECT MAX(id) FROM Personen"));
			rs = db.OpenRecordset("SELECT * FROM Personen WHERE id={I}", id);
			Assert.Equal("Müller", rs.GetStr("Name"));
			Assert.Equal(new DateTime(1990, 5, 17), rs.GetDateNull("Geburt"));
			Assert.Equal(12.5, rs.GetDouble("Betrag"));
			Assert.True(rs.GetBool("Aktiv"));
			// The column name is passed in upper case, so the lookup is expected to ignore case. A
			// column of the Boolean domain reports ftBoolean rather than the type of its base.
			Assert.Equal(fType.ftBoolean, rs.FieldType("AKTIV"));
			Assert.Equal(-1, rs.FindField("Fehlt"));
			rs.Close();
		}

		[Fact]
		public void ParameterFindenDieZeile()
		{
			// {SQ} and {D} are filled from the extra arguments. The name with an apostrophe must
			// later come back unchanged through the prepared query.
			db.Execute("INSERT INTO Personen (Name, Geburt) VALUES ({SQ}, {D})", "O'Brien", new DateTime(2001, 2, 3));
			db.Execute("INSERT INTO Personen (Name) VALUES ('Schmidt')");
			var ps = db.CreatePrepared("SELECT Name, Geburt FROM Personen WHERE Name=? OR Name=? ORDER BY Name", true);
			ps.Execute("O'Brien", "Schmidt");
			Assert.True(ps.Fetch());
			Assert.Equal("O'Brien", ps.GetValStr(0));
			Assert.Equal(new DateTime(2001, 2, 3), ps.GetValDateNull(1));
			Assert.True(ps.Fetch());
			// The second row was inserted without a birth date, so the date reads back as null.
			Assert.Null(ps.GetValDateNull(1));
			Assert.False(ps.Fetch());
			Assert.Equal(new[] { "O'Brien", "Schmidt", "Vorgabe" }, db.aDoSQL_s("SELECT Name FROM Personen ORDER BY Name"));
			// A null value for {I} is expected to match no row, so the count is zero.
			Assert.Equal(0, db.DoSQL(0, "SELECT COUNT(*) FROM Personen WHERE id={I}", new object[] { null }));
		}

		[Fact]
		public void BlobKommtUnverändertZurück()
		{
			// 70000 bytes cycling through 0 to 250, so each value repeats every 251 bytes.
			var daten = Enumerable.Range(0, 70000).Select(i => (byte)(i % 251)).ToArray();
			// Each pass stores and reads the data once with compression and once without, and
			// GetBLOBBytes gets the same flag that PutBlob used.
			foreach (bool komprimiert in new[] { true, false })
			{
				var ps = db.CreatePrepared("INSERT INTO Personen (Name, Notiz) VALUES (?, ?)", true);
				ps.Execute("Blob" + komprimiert, db.PutBlob(daten, komprimiert));
				// The blob column is read back as a string id, which GetBLOBBytes turns back into
				// the bytes.
				string id = db.DoSQL("", "SELECT Notiz FROM Personen WHERE Name={SQ}", "Blob" + komprimiert);
				Assert.Equal(daten, db.GetBLOBBytes(id, komprimiert));
			}
			var rs = db.OpenRecordset("SELECT * FROM Personen WHERE id<0");
			rs.AddNew();
			rs.SetField("Name", "Text");
			// A string blob with non-ASCII characters takes the recordset path instead of a
			// prepared statement.
			rs.SetField("Notiz", db.PutBlob("Grüße", true));
			rs.Update();
			rs.Close();
			Assert.Equal("Grüße", db.GetBLOB(db.DoSQL("", "SELECT Notiz FROM Personen WHERE Name='Text'"), true));
		}

		[Fact]
		public void ZurückgenommeneTransaktionHinterlässtNichts()
		{
			db.BeginTrans();
			db.Execute("INSERT INTO Personen (Name) VALUES ('Weg')");
			// Inside the open transaction, the inserted row is already visible to the same
			// connection.
			Assert.Equal(1, db.DoSQL(0, "SELECT COUNT(*) FROM Personen WHERE Name='Weg'"));
			db.Rollback();
			Assert.Equal(0, db.DoSQL(0, "SELECT COUNT(*) FROM Personen WHERE Name='Weg'"));
			// InTrans runs the action in its own transaction. Counting the row afterwards shows
			// that the insert was kept.
			db.InTrans(() => db.Execute("INSERT INTO Personen (Name) VALUES ('Bleibt')"));
			Assert.Equal(1, db.DoSQL(0, "SELECT COUNT(*) FROM Personen WHERE Name='Bleibt'"));
		}

		[Fact]
		public void SqlFehlerKommtAlsAusnahme()
		{
			var ex = Assert.ThrowsAny<Exception>(() => db.Execute("SELECT Unbekannt FROM Personen"));
			// The message is upper-cased first, so the check holds whatever case the message uses
			// for the column name.
			Assert.Contains("UNBEKANNT", ex.Message.ToUpper());
			Assert.ThrowsAny<Exception>(() => db.Execute("INSERT INTO Personen (id, Name) VALUES (1, 'doppelt')"));
		}

		[Fact]
		public void MetadatenDerTabellen()
		{
			Assert.True(db.GibtTabelle("Personen"));
			Assert.False(db.GibtTabelle("Fehlt"));
			Assert.True(db.GibtFeld("Personen", "Aktiv"));
			// The expected value is the domain name, not its base type, and VARCHAR with its
			// length.
			Assert.Equal("BOOLEAN", db.FeldType("Personen", "Aktiv"));
			Assert.Equal("VARCHAR(100)", db.FeldType("Personen", "Name"));

			// Haeuser and Verwalter reference each other, which closes a cycle of foreign keys.
			db.LoadDefs(new[] {
				"CREATE TABLE Haeuser (id INTEGER NOT NULL PRIMARY KEY, Verwalter INTEGER)",
				"CREATE TABLE Verwalter (id INTEGER NOT NULL PRIMARY KEY, Haus INTEGER REFERENCES Haeuser)",
				"ALTER TABLE Haeuser ADD FOREIGN KEY (Verwalter) REFERENCES Verwalter" }, null);
			// TabellenReihenfolge runs on a task, so the test gives up after 10 seconds instead of
			// hanging on the cycle. The result must still list all three tables.
			var reihenfolge = System.Threading.Tasks.Task.Run(() => db.TabellenReihenfolge());
			Assert.True(reihenfolge.Wait(10000), "TabellenReihenfolge endet bei Fremdschlüsseln im Kreis nicht");
			Assert.Equal(3, reihenfolge.Result.Length);
		}

		[Fact]
		public void VerbindenLiestDasBundeslandDerDatenbank()
		{
			db.LoadDefs(new[] { "CREATE TABLE TorbetroEnvironment (Name VARCHAR(100) NOT NULL PRIMARY KEY, Wert VARCHAR(1000))" }, null);
			db.Execute("INSERT INTO TorbetroEnvironment (Name, Wert) VALUES ('Bundesland', 'Hessen')");
			// InitDB is expected to take the Bundesland entry from the environment table created
			// just above.
			Cfg.InitDB(db);
			Assert.Equal("Hessen", Cfg.BundesLand);
		}

		[Fact]
		public void NachNeuemVerbindenWerdenAbfragenNeuVorbereitet()
		{
			Assert.Equal(1, db.GetPrepared("SELECT COUNT(*) FROM Personen", false).DoSQL(0));
			Assert.False(db.GibtProcedure("Fehlt"));
			// This reconnects to the same database path. The same prepared query and the procedure
			// check must work again afterwards, so the test expects statements to be prepared anew
			// for the new connection.
			db.Disconnect();
			Assert.True(db.Connect(Firebird.Server, Firebird.Pfad("test_datenbank"), Cfg.Torbetro_Login, Cfg.Torbetro_Passwort, "UTF8", null));
			Assert.Equal(1, db.GetPrepared("SELECT COUNT(*) FROM Personen", false).DoSQL(0));
			Assert.False(db.GibtProcedure("Fehlt"));
		}
	}
}
