/*
 * Manages pooled database connections for one client (Mandant) and the service operations built on
 * them: reading the license, ensuring an admin account, logging in and sending one-time passwords.
 * DBZugriff wraps a Datenbank, records when it was used and collects objects changed inside a
 * transaction so Rollback can reload them. DBPool keeps idle DBZugriff instances on a stack; Get
 * pops or opens one and starts a transaction, Release commits and pushes it back, and a background
 * thread closes idle non-main connections. TFlueMaService builds one pool per client and checks
 * the license and admin access in its constructors. Each of its operations takes a connection from
 * the pool and releases it in a finally block, so every Get is paired with a Release.
 */
namespace flDatabase {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.IO;
	using System.Data.SqlTypes;
	using System.Threading;

	using DBTools;
	using Utils;
	using DruckSystem;

	using flInterface;

	using Mono.CSharp;

	/// <summary>
	/// Wraps one Datenbank connection with usage timestamps and a log of objects changed in the
	/// current transaction; DBPool reads LastUse to decide when to close it.
	/// </summary>
	public class DBZugriff {
		/** interne Datenbankverbindung */
		private Datenbank db;
		/** letzte Verwendung */
		public DateTime LastUse;
		/** erste Verwendung */
		public DateTime FirstUse;

		/** geänderte Objekte */
		private readonly Set<DBObjekt> tLog = new Set<DBObjekt>();

		/** Konstruktor für eine neue Datenbankverbindung
		* @param server Server auf dem die Datenbank läuft
		* @param mandant Mandant für den die Datenbank geöffnet werden soll
		* @param database Name der Datenbank
		* @param dbKey Schlüssel der Datenbank
		*/
		public DBZugriff(string server, string mandant, string database, string dbKey) {
			// Connects first, then runs the session counter and schema updates; exceptions from
			// those two steps are only logged, so the object can come back connected but not
			// updated, and callers check IsConnected instead.
			Cfg.LogMsg("DBZugriff(server: {0}, Mandant: {1}, Database: {2}", server, mandant, database);

			// FirstUse is set only by this constructor; LastUse stays at its default until
			// BeginTrans or DBPool.Release sets it.
			FirstUse = DateTime.Now;
			db = new Datenbank();
			db.Connect(server, database, "TORBETRO", Cfg.Torbetro_Passwort, Cfg.Torbetro_Charset, dbKey, 0);
			Cfg.LogMsg("DBAktualisierungen({0})", mandant);
			try {
				Cfg.InitSessionCounter(db);
				DoInit.DBAktualisierung(server, mandant, db, false);
			} catch (Exception ex) {
				Cfg.LogMsg("Exception: {0}\n{1}", ex.ToString(), ex.StackTrace);
			}
			Cfg.LogMsg("IsConnected({0}){1}", mandant, this.IsConnected());
		}

		/** Konstruktor für eine "Pseudo-Verbindung" für die Anmeldung,
		* die keine tatsächliche Verbindung aufbaut
		*/
		public DBZugriff(Datenbank db) {
			// Opens nothing and sets no timestamps, so FirstUse and LastUse keep DateTime.MinValue
			// until the pool hands it out or takes it back.
			this.db = db;
		}

		/** Ist das die Hauptdatenbank? */
		public bool IsMain() {
			// Reference comparison with the global main connection; BgRun relies on this to never
			// close the main database.
			return this.db == Cfg.db;
		}

		/** geändertes Objekt speichern
		* für den Fall, dass eine Datenbank zurückgesetzt wird
		* muß vorher begin_trans() aufgerufen werden und
		* die Objekte der Von DBObjekt abgeleiteten Typen
		* müssen eingetragen sein 
		* @param o geladenes Objekt, welches geändert wurde
		*/
		public void AddLog(DBObjekt o) {
			// Objects must be added after BeginTrans, because BeginTrans and Commit empty the log.
			tLog.Add(o);
		}

		/** Beginn einer Datenbanktransaktion */
		public void BeginTrans() {
			LastUse = DateTime.Now;
            db.BeginTrans();
            // Clearing after the transaction starts means Rollback reloads only objects changed
            // within this transaction.
            tLog.Clear();
		}

		/** Beenden einer Datenbanktransaktion */
		public void Commit(bool keep = true) {
			LastUse = DateTime.Now;
            db.Commit(keep);
            // After a commit the changes are persistent, so nothing remains to reload.
            tLog.Clear();
        }

		/** Ist die Datenbankverbindung offen? */
		public bool IsConnected() {
			return db != null && db.isConnected();
		}

		/** Lädt alle Objekte wieder neu, die seit dem begin_trans()-Aufruf
		* geändert wurden.
		*/
		public void Rollback(IFlueMa fm) {
			// The database is rolled back first so that each Load below reads the restored state
			// rather than the discarded changes.
			db.Rollback(true);

			if (tLog.Count > 0) {
				// The log is copied and emptied before reloading, so the loop works on a snapshot
				// and the log starts empty afterwards.
				DBObjekt[] oo = tLog.asArray(false);
				tLog.Clear();
				Cfg.LogMsg("Rollback für {0} Objekte", oo.Length);
				foreach (DBObjekt o in oo) {
					o.Load(fm, false);
				}
			}
		} 

		/** Datenbank explizit wieder freigeben */
		public void CloseConnection() {
			db.Disconnect();
		}

		/// <summary>
		/// This and the following members pass straight through to the wrapped Datenbank.
		/// </summary>
		public bool GibtFeld(string tName, string fName) {
			return db.GibtFeld(tName, fName);
		}

		public string[] TabellenNamen() {
			return db.TabellenNamen(true);
		}

		public PreparedStatement GetPrepared(string sql, bool HatParameter = true) {
			return db.GetPrepared(sql, HatParameter);
		}

		public string GetBLOB(string bId, bool compress) {
			return db.GetBLOB(bId, compress);
		}

		public byte[] GetBLOBBytes(string bId, bool compress) {
			return db.GetBLOBBytes(bId, compress);
		}

		public string PutBlob(string s, bool compress) {
			return db.PutBlob(s, compress);
		}

		public string PutBlob(byte[] s, bool compress) {
			return db.PutBlob(s, compress);
		}

		public Recordset OpenRecordset(string sql, params string[] p) {
			return db.OpenRecordset(sql, p);
		}

	}

	/// <summary>
	/// Pool of DBZugriff connections for one client, plus an object cache keyed by type and id.
	/// </summary>
	public class DBPool {
		/* Stack: letzter rein, erster raus das hilft, die Datenbank warm zu halten */
		private readonly Stack<DBZugriff> pool = new Stack<DBZugriff>();
		private string Server;
		private string Mandant;
		private string Database;
		private string DBKey;
		private Thread bgJob;
		/// <summary>
		/// GetReloadID returns the current value and then increments it, so the first call yields
		/// 0, the next 1.
		/// </summary>
		private int reloadID = 0;

		/** Cache für Objekte */
		public readonly Dictionary<Tuple<Type, int>, IDBObjekt> oCache = new Dictionary<Tuple<Type, int>, IDBObjekt>();

		/// <summary>
		/// An optional existing Datenbank is pushed as a pseudo-connection without connecting; the
		/// maintenance thread starts immediately.
		/// </summary>
		public DBPool(string server, string mandant, string database, string dbKey, Datenbank db = null) {
			this.Server = server;
			this.Mandant = mandant;
			this.Database = database;
			this.DBKey = dbKey;
			if (db != null) {
				pool.Push(new DBZugriff(db));
			}
			this.bgJob = new Thread(this.BgRun);
			this.bgJob.Start();
		}

		~DBPool() {
			Stop();
		}

		public string getMandant() {
			return Mandant;
		}

		/** BG-Job stoppen */
		public void Stop() {
			if (bgJob != null) {
				// Abort raises ThreadAbortException inside BgRun, whose handler leaves the loop.
				bgJob.Abort();
				this.bgJob = null;
			}
		}

		/** Hintergrundjob pflegt den Pool
		* - wenn zu lange Verbindungen offen sind, werden die weggeworfen
		*/
		void BgRun() {
			while (true) {
				try {
					// One pass per minute, so a connection idle for more than ten minutes is
					// closed between ten and eleven minutes after its last use.
					Thread.Sleep(60000);
					List<DBZugriff> lst = new List<DBZugriff>();
					lock (pool) {
						// Enumerating a Stack runs from top to bottom, so pushing into s2 reverses
						// the order and pushing s2 back restores it: A,B,C becomes C,B,A in s2 and
						// A,B,C again in pool.
						Stack<DBZugriff> s2 = new Stack<DBZugriff>();
						DateTime old = DateTime.Now.AddMinutes(-10);
						foreach (DBZugriff d in pool) {
							if (d.LastUse < old && !d.IsMain()) {
								lst.Add(d);
							}
							else {
								s2.Push(d);
							}
						}
						pool.Clear();
						foreach (DBZugriff d in s2) {
							pool.Push(d);
						}
					}
					// Connections are closed outside the lock, so a slow disconnect does not block
					// Get or Release.
					foreach (var d in lst) {
						Cfg.LogMsg("Entferne Verbindung: Dauer: {0}", d.LastUse.Subtract(d.FirstUse));
						d.CloseConnection();
					}
				}
				catch (ThreadAbortException) {
					break;
				}
				catch (Exception ex) {
					Tools.LogException(ex);
				}
			}
		}

		public int GetReloadID() {
			return reloadID++;
		}


		/** Datenbankverbindung holen (entweder wieder verwenden oder neu öffnen) */
		public DBZugriff Get() {
			// Popped connections that are no longer connected are dropped and the loop tries the
			// next one. Once the stack is empty, a new connection is opened and done is set, so a
			// failed or unconnected new connection ends the loop with null.
			bool done = false;
			while (!done) {
				try {
					DBZugriff b;
					lock (pool) {
						if (pool.Count > 0) {
							b = pool.Pop();
						} else {
							done = true;
							b = new DBZugriff(Server, Mandant, Database, DBKey);
						}
					}
					if (b.IsConnected()) {
						// Every connection handed out starts a fresh transaction and an empty
						// change log.
						b.BeginTrans();
						return b;
					}
				} catch (Exception ex) {
					Tools.LogException(ex);
				}
			}
			return null;
		}

		/** Datenbankverbindung wieder freigeben (für Poolung) */
		public void Release(DBZugriff db) {
			if (db != null) {
				// Null or disconnected connections are not pooled again; pending work is committed
				// before the connection becomes reusable.
				if (db.IsConnected()) {
					db.Commit(false);
					// Idle time for BgRun is measured from the moment of release.
					db.LastUse = DateTime.Now;
					lock (pool) {
						pool.Push(db);
					}
				}
			}
		}

		/** alle DB-Verbindungen freigeben */
		public void CloseAll() {
			// Only connections sitting in the pool are closed; connections currently handed out
			// are not affected.
			while (pool.Count > 0) {
				DBZugriff d;
				d = pool.Pop();
				d.CloseConnection();
			}
		}
	}

	/// <summary>
	/// Service entry point for one client; the constructors fail with an exception when the client
	/// is unknown or the license check fails.
	/// </summary>
	public class TFlueMaService : IFlueMaService {

		public string AnwenderEintrag {
			get;
			private set;
		}

		public DBPool pool {
			get;
			private set;
		}

        /// <summary>
        /// Returns the abbreviations of all clients registered for the current application name,
        /// sorted by abbreviation.
        /// </summary>
        public static string[] GetMandanten(string server) {
            Cfg.GetMandantenVerwaltung(server);
            MandantenverwaltungMehrereMandanten mdt = Cfg.mdt as MandantenverwaltungMehrereMandanten;
            return mdt.MainDB.aDoSQL_s("SELECT m.Kuerzel FROM Mandanten m INNER JOIN Anwendungen a ON a.Mandant=m.id WHERE a.Name{=SQ} ORDER BY Kuerzel", Cfg.AnwendungName);
        }

        public TFlueMaService(string server, string mandant) {
			Cfg.GetMandantenVerwaltung(server);
			MandantenverwaltungMehrereMandanten mdt = Cfg.mdt as MandantenverwaltungMehrereMandanten;
            if (mandant == null) {
                // With no client given, the most recently used client for this application is
                // taken from the first row ordered by LastUse descending.
                mandant = mdt.MainDB.DoSQL("", "SELECT m.Kuerzel FROM Mandanten m INNER JOIN Anwendungen a ON a.Mandant=m.id WHERE a.Name{=SQ} ORDER BY m.LastUse DESC", Cfg.AnwendungName);
            }
            // An unknown client fails here, before any pool or background thread is created.
            if (!mdt.SetMandant(mandant)) {
                throw new ApplicationException(string.Format("Unbekannter Mandant: '{0}'", mandant));
            }
            mdt.SetAnwendung(Cfg.AnwendungName, Cfg.ProgrammVersion);
			pool = new DBPool(mdt.ServerName, mandant, mdt.DbName, mdt.DbKey);

			// If the license or admin setup fails, the pool is closed and its thread stopped
			// before the exception is passed on.
			try {
				AnwendereintragLesen();
				AdminZugangEinrichten();
			} catch {
				CloseAll();
				throw;
			}

			// When the ini file exists, it receives the license holder text; if the extdomain file
			// exists, its content is appended with line breaks turned into spaces and trimmed, for
			// example "Name, PLZ Ort (dom=xyz)".
			const string iniFile = "/data/conf/AutoUpdate.ini";
			if (File.Exists(iniFile)) {
				IniFile ini = new IniFile(iniFile);
				var ld = AnwenderEintrag;
				if (File.Exists("/data/conf/extdomain")) {
					ld = string.Format("{0} (dom={1})", AnwenderEintrag, File.ReadAllText("/data/conf/extdomain").Replace('\n', ' ').Replace('\r', ' ').Trim());
				}
				ini.SetEntry("Config", "LizenzDaten", ld);
                ini.SetEntry("Prg", "AeneasWEB", Cfg.VersionJahr.ToString());
                ini.RemoveEntry("Prg", "AeneasWeb");
				ini.Save();
			}
		}

		/// <summary>
		/// Uses explicit connection data and skips client lookup and ini update; an optional
		/// Datenbank becomes the first pooled connection.
		/// </summary>
		public TFlueMaService(string server, string mandant, string database, string dbkey, Datenbank db = null) {
			pool = new DBPool(server, mandant, database, dbkey, db);

			try {
				AnwendereintragLesen();
				AdminZugangEinrichten();
			} catch {
				CloseAll();
				throw;
			}
		}

		/// <summary>
		/// A valid unexpired key is checked first and gives the full license holder text; an
		/// unexpired trial gives "Probeversion" with the demo flag; anything else sets the demo
		/// flag, logs the reason and throws LizenzException.
		/// </summary>
		private void AnwendereintragLesen() {
			LicCheck lc = LoadLic();
			if (lc != null && lc.CheckKey() && !lc.Abgelaufen()) {
				AnwenderEintrag = lc.AnwenderName + ", " + lc.PLZOrt;
				DruckAusgabe.DemoKennung = false;
				Tools.AnwenderEintragSpeichern(AnwenderEintrag);
			}
			else if (lc != null && lc.IstProbeversion() && !lc.Abgelaufen()) {
				AnwenderEintrag = "Probeversion";
				DruckAusgabe.DemoKennung = true;
			}
			else {
				DruckAusgabe.DemoKennung = true;
				if (lc == null) {
					Cfg.LogMsg("Lizenzdaten können nicht geladen werden");
				}
				else {
					Cfg.LogMsg("Fehlerhafte Lizenzdaten: abgelaufen: {0}, CheckKey: {1}: {2}", lc.Abgelaufen(), lc.CheckKey(), lc.GetString());
				}
				throw new LizenzException();
			}
		}

		/// <summary>
		/// Pool is set to null afterwards, so a second call does nothing.
		/// </summary>
		public void CloseAll() {
			if (pool != null) {
				this.pool.CloseAll();
				this.pool.Stop();
			}
			pool = null;
		}

		/// <summary>
		/// Reads the LizenzDaten row for Tools.LicPrg and returns null when there is no connection
		/// or no row. The counter n follows the column order of the SELECT; ProgrammName is not
		/// read from the row, so n is not advanced there.
		/// </summary>
		private LicCheck LoadLic() {
			DBZugriff db = pool.Get();
			if (db == null) {
				Cfg.LogMsg("LoadLic: pool.get()==null");
				return null;
			}
			try {
				var ps = db.GetPrepared("SELECT Name,PLZOrt,Ablauf,LizenzArt,LizenzKey,InstallDate,LastStart FROM LizenzDaten WHERE PrgName=?");
				ps.SetParam(0, Tools.LicPrg);
				ps.Execute();
				try {
					if (ps.Fetch()) {
						LicCheck lc = new LicCheck();
						int n = 0;
						lc.AnwenderName = ps.GetValStr(n++);
						lc.PLZOrt = ps.GetValStr(n++);
						lc.GueltigBis = ps.GetValStr(n++);
						lc.LizenzArt = ps.GetValStr(n++);
						lc.LizenzCode = ps.GetValStr(n++);
						lc.ProgrammName = Tools.LicPrg;
						lc.Installation = ps.GetValDate(n++);
						lc.LastStartDatum = ps.GetValDate(n++);
						return lc;
					}
				} finally {
					ps.CloseCursor();
				}
			} finally {
				pool.Release(db);
			}
			return null;
		}

		/** Admin-Zugang einrichten */
		public void AdminZugangEinrichten(bool force = false) {
			DBZugriff db = pool.Get();
			try {
				if (!force) {
					var ps = db.GetPrepared("SELECT COUNT(*) FROM Personen_a p INNER JOIN PersonenRollen r ON p.id=r.Person INNER JOIN RollenRechte rr ON r.Rolle=rr.Rolle WHERE p.Login IS NOT NULL AND p.PassHash IS NOT NULL AND rr.Recht=1 AND rr.Wert>0 AND p.id>0");
					force = ps.DoSQL(0) == 0;
				}
				if (force) {
					// alte TORBETRO-Logins löschen, falls von neuem Mandant geerbt
					db.GetPrepared("DELETE FROM Personen WHERE Login='torbetro'", false).Execute();
					db.GetPrepared("DELETE FROM Rollen WHERE Name='Alles freigegeben'", false).Execute();
					db.GetPrepared("UPDATE RollenRechte SET Wert=1 WHERE Rolle=1 AND Recht in (1,2)", false).Execute();
					string hash, add;
					Tools.GetPassHash("ADMIN_PASSWORD_PLACEHOLDER", out hash, out add);
					db.GetPrepared("INSERT INTO Personen (Name,Login,PassHash,PassAdd) VALUES ('torbetro','torbetro',?,?)").Execute(hash, add);
					// The new ids are read back by login and role name, because the inserts return
					// no key.
					int pId = db.GetPrepared("SELECT id FROM Personen_a WHERE Login='torbetro'", false).DoSQL(0);
					db.GetPrepared("INSERT INTO Rollen (Name) VALUES ('Alles freigegeben')", false).Execute();
					int rId = db.GetPrepared("SELECT id FROM Rollen WHERE Name='Alles freigegeben'", false).DoSQL(0);
					db.GetPrepared("INSERT INTO PersonenRollen(Person,Rolle) VALUES (?,?)").Execute(pId, rId);
					// Firebird upsert: every Berechtigung value gets Wert 2 for the new role,
					// whether or not a row already existed.
					var ps = db.GetPrepared("UPDATE OR INSERT INTO RollenRechte (Rolle,Recht,Wert) VALUES (?,?,2)");
					foreach (Berechtigung rc in System.Enum.GetValues(typeof(Berechtigung))) {
						ps.Execute(rId, (int)rc);
					}
				}
			} finally {
				pool.Release(db);
			}
		}

		/** IFlueMa-Interface laden
		 * @param Name des Mitarbeiters
		 * @param Passwort des Users 
		 * @param gesperrt gibt true zurück für den Fall, dass ein Benutzer
		 * 	      wegen 3-maligem Fehlversuch (gesperrt=true) oder weil der Admin
		 *        ihn gesperrt hat (gesperrt=false)
		 */
		public IFlueMa Login(string Name, string Passwort, out bool gesperrt) {
			/* Sonderfall: Prüfung der Dienste ohne Login! */
			gesperrt = false;
			// Both values null is the special case for checking services without a user: an
			// instance with no login, id 0 and no connection.
			if (Name == null && Passwort == null) {
				return new TFlueMa(this, null, 0, null, null);
			}
			// Any other blank value fails without a database query; gesperrt stays false.
			if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Passwort)) {
				return null;
			}

			DBZugriff db = pool.Get();
			try {
				// The login match ignores case. Accounts whose Sperre lies in the future are not
				// found at all, so they are reported as unknown and gesperrt stays false.
				var ps = db.GetPrepared("SELECT PassAdd,PassHash,id,Login,OnePass,ErrCount FROM Personen_a WHERE Lower(login)=lower(?) AND (Sperre IS NULL OR Sperre<CURRENT_TIMESTAMP)");
				ps.Execute(Name);

				try {
					if (ps.Fetch()) {
						string add = ps.GetValStr(0);
						string hash = ps.GetValStr(1);
						int id = ps.GetValInt(2);
						string login = ps.GetValStr(3);
						string oPass = ps.GetValStr(4);
						int errCount = ps.GetValInt(5);

						// The one-time password is compared as plain text before the hash check;
						// using it clears it, resets ErrCount and stamps first and last login.
						if (Passwort == oPass) {
							// Einmalpasswort wurde verwendet
							db.GetPrepared("UPDATE Personen SET OnePass=null,ErrCount=0,FirstLogin=COALESCE(FirstLogin,CURRENT_TIMESTAMP),LastLogin=CURRENT_TIMESTAMP WHERE id=?").Execute(id);
							return new TFlueMa(this, login, id, db, oPass);
						}
						else if (Tools.CheckPasswort(Passwort, hash, add)) {
							db.GetPrepared("UPDATE Personen SET ErrCount=0,FirstLogin=COALESCE(FirstLogin,CURRENT_TIMESTAMP),LastLogin=CURRENT_TIMESTAMP WHERE id=?").Execute(id);
							return new TFlueMa(this, login, id, db, null);
						}
						// Each failure increments the stored count. With two earlier failures this
						// attempt reaches 3, so the account is locked for one hour and gesperrt is
						// set; in that case ErrCount itself is not written.
						++errCount;
						if (errCount >= 3) {
							gesperrt = true;
							db.GetPrepared("UPDATE Personen SET Sperre=DATEADD(1 hour to CURRENT_TIMESTAMP) WHERE id=?").Execute(id);
						}
						else {
							db.GetPrepared("UPDATE Personen SET ErrCount=? WHERE id=?").Execute(errCount, id);
						}
					}
					else {
						Cfg.LogMsg("Benutzerkonto unbekannt: '{0}'", Name);
					}
				}
				finally {
					ps.CloseCursor();
				}
			}
			finally {
				pool.Release(db);
			}
			return null;
		}

		/** Neues Passwort an den Benutzer senden 
		* @param UserName Benutzer dem das Passwort gehört
		* @param SperreLoeschen bei gesperrten Benutzern das Flag Sperre löschen
		* @return gibt true zurück, wenn ein Passwort versandt wurde
		*/
		public bool NeuesPasswort(string UserName, bool SperreLoeschen = false) {
			// A blank user name is only logged and leads to false.
			if (string.IsNullOrWhiteSpace(UserName)) {
				Tools.LogMsg("Passwortversand ohne Benutzernamen");
			}
			else {
				DBZugriff db = pool.Get();
				try {
					var ps = db.GetPrepared("SELECT id,eMail FROM Personen_a WHERE Lower(Login)=lower(?)");
					ps.SetParam(0, UserName);
					ps.Execute();

					try {
						if (ps.Fetch()) {
							int pId = ps.GetValInt(0);
							string email = ps.GetValStr(1);

							if (string.IsNullOrWhiteSpace(email)) {
								Tools.LogMsg("Passwortversand ohne Mailadresse");
							}
							else if (!Tools.IsEMail(email)) {
								Tools.LogMsg("Passwortversand mit ungültiger Mailadresse");
							} else {
								// Passwort generieren
								byte[] ba = new byte[5];
								Tools.rnd.GetBytes(ba);
								string neuPass = Tools.Bytes2Hex(ba);

								// With SperreLoeschen the lock is removed as well; otherwise a
								// locked account cannot log in with the new password, because
								// Login filters out locked accounts.
								var ps2 = db.GetPrepared(SperreLoeschen ? "UPDATE Personen SET OnePass=?,Sperre=NULL WHERE id=?" : "UPDATE Personen SET OnePass=? WHERE id=?");
								ps2.SetParam(0, neuPass);
								ps2.SetParam(1, pId);
								ps2.Execute();

								// Mail versenden
								TFlueMa fm = new TFlueMa(this, null, 0, null, null);
								try {
									SDict<string, object> d = new SDict<string, object>();
									d["EMail"] = email;
									d["Passwort"] = neuPass;
									d["Login"] = UserName;
									fm.SendMailTemplate(null, new string[] { email }, "NeuesPasswort", null, d);
									return true;
								}
								catch (Exception ex) {
									Tools.LogException(ex, false);
								}
							}
						}
					}
					finally {
						ps.CloseCursor();
					}
				}
				finally {
					pool.Release(db);
				}
			}
			// Reached for a blank name, an unknown login, a missing or invalid mail address, or a
			// failed mail.
			return false;
		}
	}

}
