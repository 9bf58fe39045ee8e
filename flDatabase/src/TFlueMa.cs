using DBTools;
using DokManClient;
using flInterface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Utils;

namespace flDatabase {
	/// <summary>
	/// <para>Die TFlueMa - Klasse steuert den Zugriff der Anwender auf die Datenbank</para>
	/// <para>Damit die Informationen in einer transparenten Weise in den Zugriffspools gehalten werden können,
	/// wird der Zugriff über die Verwaltungsklasse abgesichert (Verriegelung).</para>
	/// </summary>
	public class TFlueMa : IFlueMa {
		private Random rnd = new Random();
		public readonly DBPool pool;
		private string OnePass;
		private bool ReadOnly;
		private int dbCount;
		public DBZugriff db;
		/// <summary>
		/// Zugriffsindex auf die Unterbringungspersonen
		/// </summary>
		public Dictionary<string, IDBObjekt> idxUnterbringung = new Dictionary<string, IDBObjekt>();
		private Dictionary<string, IUnterkunft> iUnterkunft;
		private Dictionary<string, IPerson> iPerson;
		private Dictionary<string, IPerson> iPersonMail;
		private Dictionary<string, IPerson> iPersonLogin;
		private Dictionary<Tuple<string, string>, IPerson> iPersonNameVorname;
		private Dictionary<string, IKurs> iKurs;
		private List<IWerteListe> wListen;
		private Dictionary<DynBereiche, IDynamikFeld[]> dfIndex = new Dictionary<DynBereiche, IDynamikFeld[]>();
		private Dictionary<Tuple<DynBereiche, string>, IDynamikFeld> dfIndex2 = new Dictionary<Tuple<DynBereiche, string>, IDynamikFeld>();
		private Dictionary<Tuple<DynBereiche, int>, IDynamikFeld> dfIndex3 = new Dictionary<Tuple<DynBereiche, int>, IDynamikFeld>();
		private Dictionary<DynBereiche, IDatenSpalte[]> dsIdx = new Dictionary<DynBereiche, IDatenSpalte[]>();
		private Dictionary<Berechtigung, int> gRechte;
		/// <summary>
		/// Dauer in Sekunden bis die Umgebungsvariablen für global geändert wurden vom Datenbankserver geholt werden.
		/// </summary>
		public const int ReloadTime = 30;
		private SDict<string, string> EnvCache = new SDict<string, string>(null);
		private SDict<string, string> UsrEnvCache = new SDict<string, string>(null);
		private DateTime EnvLoadTime, UsrEnvLoadTime;

		public string UserName { get; private set; }
		private PlatzhalterBerechnung pBerechnung = null;

		/// <summary>
		/// ID des in diesem TFlueMa angemeldeten Users.
		/// </summary>
		public int UserID { get; private set; }
		/// <summary>
		/// Benutzer ist interner Anwender
		/// </summary>
		public bool InternerAnwender { get; private set; }
		/// <summary>
		/// Benutzer ist externer Anwender
		/// </summary>
		public bool ExternerAnwender { get; private set; }
		/// <summary>
		/// Benutzer ist Administrator oder entsprechend
		/// berechtigter SQL-User
		/// </summary>
		public bool AdminAnwender { get; private set; }
		/// <summary>
		/// Dokumente werden über den Dokumentenmanager verwaltet.
		/// </summary>
		public bool UseDokMan { get; set; }
		/// <summary>
		/// Wenn wahr, werden nur die als gelöscht markierten Datensätze geladen.
		/// </summary>
		public bool GelöschteLaden { get; set; }
		/// <summary>
		/// Wenn wahr, werden Änderungen protokolliert.
		/// </summary>
		public bool ÄnderungenProtokollieren { get; set; }
		/// <summary>
		/// Der für den eingeloggten Benutzer reservierte Unterkunft ANKOMMEND.
		/// </summary>
		/// <value>Der reservierte Container für nicht auf einen Raum positionierte Bewohner.</value>
		public IUnterkunft Aktive { get; private set; }
		/// <summary>
		/// Der für den eingeloggten Benutzer reservierte Unterkunft NEUE ANKÖMMLINGE.
		/// </summary>
		/// <value>Der reservierte Container für neu importierte Bewohner.</value>
		public IUnterkunft NeuAnkoemmlinge { get; private set; }
		/// <summary>
		/// Der für den eingeloggten Benutzer reservierte Unterkunft NEU UNTERGEBRACHT.
		/// </summary>
		/// <value>Der reservierte Container für neue Unterbringungen.</value>
		public IUnterkunft NeuUntergebracht { get; private set; }
		/// <summary>
		/// Der für den eingeloggten Benutzer reservierte Unterkunft NEU OFFEN.
		/// </summary>
		/// <value>Der reservierte Container für offene neue Unterbringungen.</value>
		public IUnterkunft NeuOffen { get; private set; }
		/// <summary>
		/// Der für den eingeloggten Benutzer reservierte Unterkunft PRIVAT.
		/// </summary>
		/// <value>Der reservierte Container für private Bewohner.</value>
		public IUnterkunft PrivatUnterkunft { get; private set; }
		/// <summary>
		/// Der für den eingeloggten Benutzer reservierte Unterkunft EHEMALIGEN.
		/// </summary>
		/// <value>Der reservierte Container für abgemeldete Bewohner.</value>
		public IUnterkunft Ehemalige { get; private set; }
		/// <summary>
		/// Der Service, der diese Datenbankverbindung erzeugt hat.
		/// </summary>
		/// <value>The fms.</value>
		public IFlueMaService fms { get; private set; }

		/// <summary>
		/// Erzeuge einen TFlueMa.
		/// </summary>
		/// <param name="UserName">Username des Anwenders.</param>
		/// <param name="DB">Datenbank.</param>
		public TFlueMa(IFlueMaService fms, string UserName, int uid, DBZugriff DB = null, string OnePass = null) {
			db = DB;
			// A handle handed in stays its owner's: counted as taken, the GetDB/ReleaseDB pairs
			// below do not give it back to the pool.
			if (DB != null) dbCount = 1;
			this.fms = fms;
			pool = (fms as TFlueMaService).pool;
			this.UserName = UserName;
			UserID = uid;
			this.OnePass = OnePass;
			UseDokMan = !string.IsNullOrWhiteSpace(GetEnv(EnvVal.DOKMAN));
			ÄnderungenProtokollieren = true; // Default
			IPerson eig = EigenePersonendaten();
			if (UseDokMan && eig != null && DMClient.GlobalClient?.Token != (eig.DokManToken ?? ""))
				DMClient.GlobalClient = new DMClient(GetEnv(EnvVal.DokMan_Host), GetEnvInt(EnvVal.DokMan_Port, 50051), GetEnv(EnvVal.DokMan_ConInfo), eig.DokManToken);
			InternerAnwender = eig?.HatRecht(this, Berechtigung.Intern) == true;
			ExternerAnwender = eig?.HatRecht(this, Berechtigung.Extern) == true;
			AdminAnwender = eig?.HatRecht(this, Berechtigung.Admin) == true;
			NeuAnkoemmlinge = new TUnterkunft(-1);
			NeuAnkoemmlinge.Load(this, false);
			NeuUntergebracht = new TUnterkunft(-3);
			NeuUntergebracht.Load(this, false);
			NeuOffen = new TUnterkunft(-4);
			NeuOffen.Load(this, false);
			Ehemalige = new TUnterkunft(-2);
			Ehemalige.Load(this, false);
			Aktive = new TUnterkunft(-5);
			Aktive.Load(this, false);
			PrivatUnterkunft = new TUnterkunft(-6);
			PrivatUnterkunft.Load(this, false);
			if (DB != null) {
				//Nimmt den Handle vom Pool direkt in Besitz.
				db = null;
			}
		}
		/// <summary>
		/// <para>Erzeugt einen neuen TFlueMa mit der gleichen Anmelde-Information (Name, Password) wie diese Instanz.</para>
		/// <para>Erstellt ein neues, eigenes Datenbanktransaktions-Objekt (DBZugriff) aus dem Pool.<br/>
		/// Dafür muß diese Instanz von IFlueMaService nicht gefragt werden. </para>
		/// </summary>
		public IFlueMa Clone(bool ReadOnly) {
			var rv = new TFlueMa(fms, UserName, UserID, db, OnePass);
			rv.ReadOnly = ReadOnly;
			return rv;
		}
		/// <summary>
		/// Schließt die Verbindung und gibt ggf. die Datenbankressourcen frei.
		/// </summary>
		public void CloseConnection() {
			if (ReadOnly) {
				//ReadOnly TFlueMa schickt ein Rollback und gibt seine Ressourcen frei.
				RollbackDB();
			}
			if (db != null) {
				pool.Release(db);
			}
		}
		/// <summary>
		/// ReloadID von this IFlueMa, das einen DBZugriff zum Lesen und Schreiben verwendet.
		/// </summary>
		/// <value>The reload identifier.</value>
		public int ReloadID { get; private set; }
		/// <summary>
		/// Fordert einen DB-Zugriff.
		/// </summary>
		public void GetDB() {
			if (db == null) {
				db = pool.Get();
				dbCount = 0;
				ReloadID = pool.GetReloadID();
				DBTools.Cfg.LogMsg("ReloadID: {0}", ReloadID);
			}
			dbCount += 1;
		}

		/// <summary>
		/// <para>Schickt einen ROLLBACK auf den DB-Zugriff, wenn der Zugriff besteht.</para>
		/// </summary>
		public void RollbackDB() {
			if (db != null)
				db.Rollback(this);
		}
		/// <summary>
		/// <para>Schickt wenn der Zugriff besteht einen ROLLBACK auf den DB-Zugriff beim ReadOnly-Zugriff, 
		/// oder schickt entsprechend einen COMMIT an die DB beim Lese- und Schreibzugriff.</para>
		/// </summary>
		public void CommitDB() {
			if (db != null) {
				if (ReadOnly) {
					db.Rollback(this);
				} else {
					db.Commit(true);
				}
			}
		}
		/// <summary>
		/// Gibt den DB-Zugriff frei, wenn jeder Aufruf von GetDB durch ReleaseDB wieder freigegeben wurde.
		/// </summary>
		public void ReleaseDB() {
			dbCount--;
			if ((dbCount <= 0) && (db != null)) {
				if (ReadOnly) {
					//ReadOnly TFlueMa schickt ein Rollback and gibt seine Ressourcen frei.
					db.Rollback(this);
				}
				pool.Release(db);
				db = null;
			}
		}

		/// <summary>
		/// <para>Gibt ein PreparedStatement für die Eingabe-SQL zurück, das bereits vorbereitet (prepared) ist.</para>
		/// <para>Wenn bereits ein Prepared-Objekt für das SQL besteht, wird das bestehende zurückgegeben.<br/>
		/// HINWEISE:<br/>
		/// <list type="bullet">
		/// <item>TFlueMa temporären Modus beachten!</item>
		/// <item>ReadOnly beachten!</item>
		/// </list>
		/// </summary>
		/// <param name="sql">Eingabe-SQL</param>
		/// <param name="HatParameter">Die SQl besitzt einen oder mehrere Paramter, die noch gesetzt werden</param>
		/// <param name="pl">Parameterliste</param>
		public PreparedStatement GetPrepared(string sql, bool HatParameter = true, params string[] pl) {
			if (pl?.Length > 0) {
				sql = string.Format(sql, pl);
			}
			if (ReadOnly) {
				var l = sql.ToLower().Trim();
				if (l.StartsWith("insert") || l.StartsWith("update") || l.StartsWith("delete"))
					throw new UnauthorizedAccessException("Daten dürfen nicht geändert werden.");
			}
			return db.GetPrepared(sql, HatParameter);
		}

		/// <summary>
		/// Holt eine neue, ungenutzte ID.
		/// </summary>
		public int GetNewID(string Tabelle) {
			int id = 0;
			GetDB();
			try {
				PreparedStatement ps = GetPrepared(string.Format("SELECT COUNT(*) FROM {0} WHERE id=?", Tabelle));
				do {
					id = rnd.Next();
					ps.SetParam(0, id);
				} while (ps.DoSQL(0) > 0);
			} finally {
				ReleaseDB();
			}
			return id;
		}

		/// <summary>
		/// Prüft, ob in der Ziel-Tabelle die ID benutzt wird.
		/// </summary>
		public bool CheckID(string Tabelle, int id) {
			GetDB();
			try {
				PreparedStatement ps = GetPrepared(string.Format("SELECT COUNT(*) FROM {0} WHERE id=?", Tabelle));
				ps.SetParam(0, id);
				return ps.DoSQL(0) > 0;
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Erzeugt ein neues Torbetro-Objekt vom Typ T in der Datenbank.
		/// </summary>
		public T NewItem<T>() where T : IDBObjekt {
			GetDB();
			try {
				return GetItem<T>(GetNewID(DBObjekt.GetTabName(typeof(T))), true, false, true, true);
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert das Torbetro-Objekt der Personendaten des angemeldeten Users
		/// </summary>
		public IPerson EigenePersonendaten() {
			return GetItem<TPerson>(UserID);
		}

		/// <summary>
		/// Der Interfacetype des gegebenen DynBereich.
		/// </summary>
		/// <returns>.</returns>
		/// <param name="b">Bereiche.</param>
		public Type GetInterface(DynBereiche b) {
			return DBObjekt.GetInterface(b);
		}

		/// <summary>
		/// Der Typ der gegebene DynBereich.
		/// </summary>
		/// <returns>.</returns>
		/// <param name="b">Bereiche.</param>
		public Type GetType(DynBereiche b) {
			return DBObjekt.GetType(b);
		}

		/// <summary>
		/// Liste der Unterkünfte, die zum Eintragen von Bewohner verwendet werden können.
		/// </summary>
		public IUnterkunft[] GetUnterkuenfte(bool mitInaktiven = false, bool mitPrivat = false, bool nurInaktiv=false, bool nurPrivat=false,
				string nSuche = null, IPerson pe = null, string StadtTeil = null, string UnterkunftArt = null, string AnbieterArt = null, string Überlassung=null) {
			var para = new List<object>();
			var where = new StringBuilder();
			if (nurPrivat) {
				where.Append("privat<>0");
			} else if (!mitPrivat) {
				where.Append("(privat IS NULL OR privat=0)");
			}
			if (nurInaktiv) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("inaktiv<>0");
			} else if (!mitInaktiven) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("(inaktiv IS NULL OR inaktiv=0)");
			}
			if (!string.IsNullOrWhiteSpace(nSuche)) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("(");
				where.Append("Lower(Name) LIKE ?");
				where.Append(" OR Lower(Strasse) LIKE ?");
				where.Append(" OR Lower(plz) LIKE ?");
				where.Append(" OR Lower(Ort) LIKE ?");
				where.Append(")");
				string s = "%" + nSuche.Trim().ToLower() + "%";
				para.Add(s);
				para.Add(s);
				para.Add(s);
				para.Add(s);
			}
			if (pe != null) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("EXISTS (SELECT * FROM UnterkunftPersonen WHERE Unterkunft=t.id AND Person=?)");
				para.Add(pe.id);
			}
			if (!string.IsNullOrWhiteSpace(StadtTeil)) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("StadtTeil=?");
				para.Add(StadtTeil);
			}
			if (!string.IsNullOrWhiteSpace(UnterkunftArt)) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("Art=?");
				para.Add(UnterkunftArt);
			}
			if (!string.IsNullOrWhiteSpace(AnbieterArt)) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("AnbieterArt=?");
				para.Add(AnbieterArt);
			}
			if (!string.IsNullOrWhiteSpace(Überlassung)) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("Ueberlassung=?");
				para.Add(Überlassung);
			}
			var rv = GetAll<IUnterkunft>(where.ToString(), "COALESCE(inaktiv,0) DESC,Name", para.ToArray());
			if (where.Length == 0) {
				iUnterkunft = new Dictionary<string, IUnterkunft>();
			}
			if (iUnterkunft != null) {
				foreach (var u in rv) {
					iUnterkunft[Tools.NoNull(u.Name).ToLower().Replace(" ", "")] = u;
				}
			}
			return rv;
		}
		/// <summary>
		/// Ersteller einer textuellen Darstellung des Begriffes
		/// </summary>
		public string UnterbringungText(IUnterkunft u, IUnterkunftRaum r) {
			if (u == null) {
				return "";
			}
			if (r == null) {
				if (!Tools.GetBool(u?.privat)) {
					return string.Format("{0} / <ohne Raumzuordnung>", u?.Name);
				}
				return u?.Name ?? "";
			}
			return string.Format("{0} / {1}", r?.Unterkunft?.Name, r?.Bezeichnung);
		}
		/// <summary>
		/// Liste der Unterkünfte, die zum Eintragen von Bewohner verwendet werden können.
		/// </summary>
		/// <param name="mitInaktiven">Wenn true, werden auch inaktive Unterkünfte zurückgegeben.</param>
		public string[] GetUnterkunftAuswahl(bool mitInaktiven = false, bool mitPrivaten = false) {
			idxUnterbringung.Clear();
			var rv = new List<string>();
			var uks = GetUnterkuenfte(true, true);
			var idx = new Collector<IUnterkunft, IUnterkunftRaum>();
			foreach (var r in GetAll<IUnterkunftRaum>("Unterkunft IS NOT NULL", "Name")) {
				idx.Add(r.Unterkunft, r);
			}
			//Alle Wohnungen
			//Alle Wohnheim-Zimmer
			//Alle Wohnheime ohne Zimmer
			foreach (var u in uks) {
				bool okay = (mitInaktiven || !u.inaktiv) && (mitPrivaten || !u.privat);
				var räume = idx.Get(u);
				if (räume.Length == 0) {
					var wo = UnterbringungText(u, null);
					idxUnterbringung[wo] = u;
					if (okay) {
						rv.Add(wo);
					}
				}
				foreach (var r in räume) {
					var wo = UnterbringungText(u, r);
					idxUnterbringung[wo] = r;
					if (okay) {
						rv.Add(wo);
					}
				}
			}
			return rv.ToArray();
		}

		/// <summary>
		/// Liste der Unterkunft-Protokolle
		/// </summary>
		/// <param name="kategorie">Gesuchte Kategorie</param>
		/// <param name="dtVon">Ab Datum</param>
		/// <param name="dtBis">Bis Datum</param>
		/// <param name="verfasser">Gesuchte Berater</param>
		/// <param name="name">Name der Unterkunft</param>
		public IUnterkunftProtokoll[] GetUnterkunftProtokoll(string kategorie, DateTime? dtVon, DateTime? dtBis, string verfasser, string name) {
			GetDB();
			try {
				var sbs = new StringBuilder("1=1");
				var paras = new List<object>();
				if (!string.IsNullOrWhiteSpace(name)) {
					sbs.Append(" AND Unterkunft IN (SELECT id FROM Unterkuenfte_a WHERE Lower(Name) LIKE ?)");
					paras.Add("%" + name.Trim().ToLower() + "%");
				}
				if (!string.IsNullOrWhiteSpace(kategorie)) {
					sbs.Append(" AND Kategorie=?");
					paras.Add(kategorie);
				}
				if (dtVon.HasValue) {
					sbs.Append(" AND cast(Erstellt as Date)>=?");
					paras.Add(dtVon);
				}
				if (dtBis.HasValue) {
					sbs.Append(" AND cast(Erstellt as Date)<=?");
					paras.Add(dtBis);
				}
				if (!string.IsNullOrWhiteSpace(verfasser)) {
					sbs.Append(" AND Lower(VerfasserName) LIKE ?");
					paras.Add("%" + verfasser.Trim().ToLower() + "%");
				}
				return LabelFilter(GetAll<IUnterkunftProtokoll>(sbs.ToString(), "Erstellt DESC", paras.ToArray()));
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Liefert die Unterkunft mit dem gegebenen Name.
		/// </summary>
		public IUnterkunft FindUnterkunft(string Name) {
			if (string.IsNullOrWhiteSpace(Name)) {
				return null;
			}
			if (iUnterkunft == null) {
				GetUnterkuenfte(true, true);
			}
			if (iUnterkunft.TryGetValue(Name.ToLower().Replace(" ", ""), out IUnterkunft rv)) {
				return rv;
			}
			return null;
		}

		public void RegisterPerson(IPerson p) {
			if (iPerson != null) {
				iPerson[p.NameVorname.ToLower()] = p;
				iPersonMail[(p.eMail ?? "").ToLower()] = p;
				iPersonLogin[(p.Login ?? "").ToLower()] = p;
				iPersonNameVorname[Tuple.Create((p.Name ?? "").ToLower(), (p.Vorname ?? "").ToLower())] = p;
			}
		}

		/// <summary>
		/// Liste der Personen, die einen Flüchtling betreuen können.
		/// </summary>
		/// <param name="NurBetreuer">Wenn wahr, wird nur die Liste zurückgegegen, die berechtigt ist, Flüchtlinge zu betreuen.</param>
		/// <param name="NurInterne">Wenn wahr, werden nur Nutzer zurückgegeben., die beitet sind, interne Flüchtlings-Daten einzutragen. </param>
		public IPerson[] GetPersonen(bool NurBetreuer = false, bool NurInterne = false, string nSuche = null) {
			if (!NurBetreuer && !NurInterne) {
				iPerson = new Dictionary<string, IPerson>();
				iPersonMail = new Dictionary<string, IPerson>();
				iPersonLogin = new Dictionary<string, IPerson>();
				iPersonNameVorname = new Dictionary<Tuple<string, string>, IPerson>();
			}
			StringBuilder where = new StringBuilder();
			var paras = new List<object>();
			if (NurBetreuer) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.AppendFormat(
					"EXISTS(SELECT * FROM PersonenRollen pr INNER JOIN RollenRechte rr ON pr.Rolle=rr.Rolle WHERE pr.Person=t.id AND rr.Recht={0} AND rr.Wert>0)",
					(int)Berechtigung.Betreuer);
			}
			if (NurInterne) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.AppendFormat(
					"EXISTS(SELECT * FROM PersonenRollen pr INNER JOIN RollenRechte rr ON pr.Rolle=rr.Rolle WHERE pr.Person=t.id AND rr.Recht={0} AND rr.Wert>0)",
					(int)Berechtigung.Intern);
			}
			if (!string.IsNullOrWhiteSpace(nSuche)) {
				if (where.Length > 0) {
					where.Append(" AND ");
				}
				where.Append("Lower(Name) LIKE ?");
				paras.Add("%" + nSuche.Trim().ToLower() + "%");
			}
			var rv = GetAll<IPerson>(where.ToString(), "Name,Vorname", paras.ToArray());
			foreach (var p in rv) {
				RegisterPerson(p);
			}
			return rv;
		}

		/// <summary>
		/// Findet die Person mit dem gegeben Namen.
		/// </summary>
		public IPerson FindPerson(string NameVorname) {
			if (string.IsNullOrWhiteSpace(NameVorname)) {
				return null;
			}
			if (iPerson == null) {
				GetPersonen();
			}
			if (iPerson.TryGetValue(NameVorname.ToLower(), out IPerson rv)) {
				return rv;
			}
			return null;
		}
		/// <summary>
		/// Findet die Person mit dem gegebenen Namen und Vornamen.
		/// </summary>
		public IPerson FindPerson(string Name, string Vorname) {
			if (string.IsNullOrWhiteSpace(Name)) {
				return null;
			}
			if (iPerson == null) {
				GetPersonen();
			}
			if (iPersonNameVorname.TryGetValue(Tuple.Create((Name ?? "").ToLower(), (Vorname ?? "").ToLower()), out IPerson rv)) {
				return rv;
			}
			return null;
		}
		/// <summary>
		/// Findet die Person mit der gegeben Email.
		/// </summary>
		/// <returns>The person.</returns>
		/// <param name="mail">Mail.</param>
		public IPerson FindPersonMail(string mail) {
			if (string.IsNullOrWhiteSpace(mail)) {
				return null;
			}
			if (iPerson == null) {
				GetPersonen();
			}
			if (iPersonMail.TryGetValue(mail.ToLower(), out IPerson rv)) {
				return rv;
			}
			return null;
		}
		/// <summary>
		/// Findet die Person mit dem gegeben Login
		/// </summary>
		public IPerson FindPersonLogin(string login) {
			if (string.IsNullOrWhiteSpace(login)) {
				return null;
			}
			if (iPerson == null) {
				GetPersonen();
			}
			if (iPersonLogin.TryGetValue(login.ToLower(), out IPerson rv)) {
				return rv;
			}
			return null;
		}
		/// <summary>
		/// Liste der möglichen Kursträger.
		/// </summary>
		/// <returns>array.</returns>
		public ITraeger[] GetTraeger() {
			return GetAll<ITraeger>("", "Name");
		}

		/// <summary>
		/// Liste der möglichen Rollen.
		/// </summary>
		/// <returns>array.</returns>
		public IRolle[] GetRollen() {
			return GetAll<IRolle>("", "Name");
		}

		/// <summary>
		/// Liefert die Rolle mit dem gegebenen Namen.
		/// </summary>
		public IRolle GetRolle(string Name) {
			var rv = GetAll<IRolle>("Name=?", "Name", Name);
			if (rv.Length == 0) {
				return null;
			}
			return rv[0];
		}
		/// <summary>
		/// Prüft, ob es eine Admin-Rolle gibt.
		/// </summary>
		public bool GibtAdminRolle() {
			GetDB();
			try {
				var ps = db.GetPrepared("SELECT COUNT(*) FROM RollenRechte r WHERE Recht=1 AND Wert>0 AND EXISTS( SELECT * FROM ROLLENRECHTE WHERE Rolle=r.Rolle AND Recht=2 AND Wert>0)", true);
				return ps.DoSQL(0) > 0;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Prüft, ob es einen Admin-Benutzer mit Login und Passwort gibt.
		/// </summary>
		public bool GibtAdminUser() {
			GetDB();
			try {
				var ps = db.GetPrepared(
					"SELECT COUNT(*) FROM Personen_a p INNER JOIN PersonenRollen r ON p.id=r.Person INNER JOIN RollenRechte rr ON r.Rolle=rr.Rolle WHERE "
					+ "p.Login IS NOT NULL AND p.PassHash IS NOT NULL AND rr.Recht=1 AND rr.Wert>0"
					+ " AND EXISTS ( SELECT * FROM PersonenRollen r2 INNER JOIN RollenRechte rr2 ON r2.Rolle=rr2.Rolle WHERE r2.Person=p.id  AND rr2.Recht=2 AND rr2.Wert>0)", true);
				return ps.DoSQL(0) > 0;
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Liefert die aktuell gemeldete Anzahl an angemeldeten Usern.
		/// </summary>
		public int UserCount() {
			GetDB();
			try {
				var ps = db.GetPrepared(
					"SELECT COUNT(*) FROM Personen_a p INNER JOIN PersonenRollen r ON p.id=r.Person INNER JOIN RollenRechte rr ON r.Rolle=rr.Rolle WHERE "
					+ "p.Login IS NOT NULL AND rr.Recht=1"
					+ " AND rr.Wert>0", true);
				return ps.DoSQL(0);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Liste der Kursangebote, die abhängig vom Status der Flüchtlinge verwendet werden können.
		/// </summary>
		/// <param name="NurLeere">Wahr bedeutet nur diejenigen Kurse, die auch tatsächlich geändert werden dürfen.</param>
		public IKurs[] GetKurse(bool NurLeere) {
			if (!NurLeere) {
				iKurs = new Dictionary<string, IKurs>();
			}
			IKurs[] rv;
			if (NurLeere) {
				rv = GetAll<IKurs>("NOT EXISTS (SELECT * FROM FluechtlingKurse_a WHERE Kurs=t.id)", "Bezeichnung");
			} else {
				rv = GetAll<IKurs>("", "Bezeichnung");
				foreach (var k in rv) {
					iKurs[k.Kennung.ToLower()] = k;
				}
			}
			return rv;
		}

		/// <summary>
		/// Liefert den Kurs, der zur angegebenen Kennung gehört.
		/// </summary>
		public IKurs FindKurs(string Kennung) {
			if (string.IsNullOrWhiteSpace(Kennung)) {
				return null;
			}
			if (iKurs == null) {
				GetKurse(false);
			}
			if (iKurs.TryGetValue(Kennung.ToLower(), out IKurs rv)) {
				return rv;
			}
			return null;
		}

		/// <summary>
		/// Sucht das angegebene Formular der std. Art im Nationalitätsdepot.
		/// </summary>
		public IFormular FindFormular(string Name, string Nationalitaet, FormularArt art) {
			GetDB();
			try {
				var ps = GetPrepared("SELECT id FROM Formulare WHERE Name=? AND Art=?");
				ps.SetParam(0, Name);
				ps.SetParam(1, (int)art);
				ps.Execute();
				try {
					IFormular def = null;
					while (ps.Fetch()) {
						var f = GetItem<IFormular>(ps.GetValInt(0));
						if (string.IsNullOrWhiteSpace(f.Nationalitaet)) {
							def = f;
						} else if (Tools.NoNull(Nationalitaet) == Tools.NoNull(f.Nationalitaet)) {
							return f;
						}
					}
					return def;
				} finally {
					ps.CloseCursor();
				}
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Sucht nach dem Flüchtling mit der angegebenen Kennnummer.
		/// </summary>
		/// <param name="exakt">Wenn wahr, ist das Ergebnis maximal einelementig.</param>
		public IFluechtling[] SucheFluechtling(string KennNummer, bool exakt) {
			return GetAll<IFluechtling>((exakt) ? "Lower(KennNummer)=?" : "Lower(KennNummer) LIKE ?", "Name,Vorname",
					(exakt) ? KennNummer.ToLower() : string.Format("%{0}%", KennNummer.ToLower().Trim()));
		}
		/// <summary>
		/// Sucht nach dem Flüchtling mit der angegebenen Debitorkennung.
		/// </summary>
		/// <param name="exakt">Wenn wahr, ist das Ergebnis maximal einelementig.</param>
		public IFluechtling[] SucheFluechtlingDebitorKennung(string DebKennung, bool exakt) {
			return GetAll<IFluechtling>((exakt) ? "Lower(DebitorKennung)=?" : "Lower(DebitorKennung) LIKE ?", "Name,Vorname",
					(exakt) ? DebKennung.ToLower() : string.Format("%{0}%", DebKennung.ToLower().Trim()));
		}

		/// <summary>
		/// Sucht nach dem Flüchtling in dem der angegebene Text im Namen vorkommt.
		/// </summary>
		/// <param name="Name">Suchtext in Flüchtlingsnamen</param>
		public IFluechtling[] SucheFluechtlingName(string Name) {
			string bed = "%" + Name.ToLower().Trim() + "%";
			return GetAll<IFluechtling>("Lower(Name) LIKE ? OR Lower(Vorname) LIKE ?", "Name,Vorname", bed, bed);
		}

		/// <summary>
		/// Sucht nach dem Flüchtling in dem der angegebene Text in der Straße vorkommt.
		/// </summary>
		/// <param name="Name">Suchtext in Straße</param>
		public IFluechtling[] SucheFluechtlingStraße(string Name) {
			string bed = "%" + Name.ToLower().Trim() + "%";
			return GetAll<IFluechtling>(
					"EXISTS (SELECT * FROM UNTERBRINGUNGEN_CUR uc INNER JOIN UNTERKUENFTE u ON u.id=uc.UNTERKUNFT WHERE uc.Fluechtling=t.id AND Lower(u.STRASSE)  LIKE ?)",
					"Name,Vorname", bed);
		}

		/// <summary>
		/// Sucht nach dem Flüchtling mit dem angegebenen Geburtsdatum.
		/// </summary>
		/// <param name="GeburtsDatum">Das gesuchte Datum</param>
		/// <param name="NurAktive">Suche nur aktive Flüchtlinge</param>
		public IFluechtling[] SucheFluechtlingGeburtsDatum(DateTime GeburtsDatum, bool NurAktive) {
			var rv = GetAll<IFluechtling>(
					"GeburtsDatum=?" +
					((NurAktive) ? " AND (AbgangDatum IS NULL OR AbgangDatum>=CURRENT_DATE)" : ""),
					"Name,Vorname", GeburtsDatum);
			return rv;
		}
		/// <summary>
		/// Sucht nach Flüchtlingen mit einem entsprechenden Aufenthaltstitel und Enddatum gleich angegebenen Datum.
		/// </summary>
		/// <param name="AblaufDatum">Ablaufdatun.</param>
		public IFluechtling[] SucheFluechtlingStatusEnde(DateTime AblaufDatum) {
			var rv = GetAll<IFluechtling>(
					"NOT EXISTS (SELECT * FROM status WHERE Fluechtling=t.id AND DatumBis IS NULL) AND "
					+ "EXISTS (SELECT * FROM status WHERE Fluechtling=t.id AND DatumBis=?)",
					"Name,Vorname", AblaufDatum);
			return rv;
		}

		/// <summary>
		/// Liefert alle Familienmitglieder der identifizierten Familie für den angegebenen Zeitbereich.
		/// </summary>
		/// <param name="FamilienKennung"></param>
		/// <param name="dVon"></param>
		/// <param name="dBis"></param>
		/// <returns></returns>
		public IFamilienMitglied[] GetFamilie(string FamilienKennung, DateTime dVon, DateTime dBis) {
			var rv = GetAll<IFamilienMitglied>("Familie=? AND (ZuordnungAnfang IS NULL OR ZuordnungAnfang<=?) AND (ZuordnungEnde IS NULL OR ZuordnungEnde>?) AND EXISTS (SELECT * From Fluechtlinge_a WHERE id=t.Fluechtling)", "",
					FamilienKennung, dBis, dVon);
			Array.Sort(rv, (x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
			return rv;
		}
		/// <summary>
		/// Liefert alle Familienmitglieder der identifizierten Familie für den angegebenen Zeitpunkt.
		/// </summary>
		/// <param name="FamilienKennung"></param>
		/// <param name="Stichtag"></param>
		/// <returns></returns>
		public IFamilienMitglied[] GetFamilie(string FamilienKennung, DateTime Stichtag) {
			return GetFamilie(FamilienKennung, Stichtag, Stichtag);
		}
		/// <summary>
		/// Liefert alle Familienmitglieder der identifizierten Familie allgemein.
		/// </summary>
		/// <param name="FamilienKennung"></param>
		public IFamilienMitglied[] GetFamilie(string FamilienKennung) {
			var rv = GetAll<IFamilienMitglied>("Familie=? AND EXISTS (SELECT * From Fluechtlinge_a WHERE id=t.Fluechtling)", "",
					FamilienKennung);
			Array.Sort(rv, (x, y) => Tools.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
			return rv;
		}
		/// <summary>
		/// Suche Flüchtlinge, die einer Familie zugeordnet sind
		/// </summary>
		public IFluechtling[] GetFamilieFl(string FamilienKennung, DateTime? Stichtag) {
			if (Stichtag.HasValue) {
				return GetAll<IFluechtling>(
						"id IN (SELECT Fluechtling FROM FamilienMitglied WHERE Familie=?" +
						" AND (ZuordnungAnfang IS NULL OR ZuordnungAnfang<=?) AND (ZuordnungEnde IS NULL OR ZuordnungEnde>?))", "Name,Vorname",
						FamilienKennung, Stichtag.Value, Stichtag.Value);
			}
			return GetAll<IFluechtling>("id IN (SELECT Fluechtling FROM FamilienMitglied WHERE Familie=?)", "Name,Vorname",
					FamilienKennung);
		}

		/// <summary>
		/// Sucht nach dem Flüchtling, das einer Familie zugeordnet ist
		/// </summary>
		/// <param name="FamilienKennung">Die Kennung</param>
		/// <param name="exakt">Wenn wahr, ist das Ergebnis maximal einelementig.</param>
		/// <param name="Stichtag">Stichtag zu dem die Zuordnung zur Familie stattgefunden hat.</param>
		public IFluechtling[] SucheFluechtlingFamilie(string FamilienKennung, bool exakt, DateTime? Stichtag = null) {
			if (!Stichtag.HasValue) {
				Stichtag = DateTime.Today;
			}
			return SucheFluechtlingFamilie(FamilienKennung, exakt, Stichtag.Value, Stichtag.Value);
		}
		/// <summary>
		/// Sucht nach dem Flüchtling, das einer Familie zugeordnet ist, die im angegebenen Zeitbereich eine Fluchtfamilie bildet.
		/// </summary>
		/// <param name="FamilienKennung">Die Kennung</param>
		/// <param name="exakt">Wenn wahr, ist das Ergebnis maximal einelementig.</param>
		/// <param name="dVon">Der Start-Stichtag</param>
		/// <param name="dBis">Der End-Stichtag</param>
		public IFluechtling[] SucheFluechtlingFamilie(string FamilienKennung, bool exakt, DateTime dVon, DateTime dBis) {
			var rv = GetAll<IFluechtling>(
				"id IN (SELECT Fluechtling FROM FamilienMitglied" + (exakt ? " WHERE Familie=?" : " WHERE Lower(Familie) LIKE ?") +
				" AND (ZuordnungAnfang IS NULL OR ZuordnungAnfang<=?) AND (ZuordnungEnde IS NULL OR ZuordnungEnde>=?))", "Name,Vorname",
				(exakt) ? FamilienKennung : string.Format("%{0}%", FamilienKennung.ToLower().Trim()),
				dBis, dVon);
			return rv;
		}

		/// <summary>
		/// Sucht Flüchtlinge nach Familiengröße
		/// </summary>
		/// <param name="fGröße">Gesuchte Familiengröße</param>
		public IFluechtling[] SucheFluechtlingFamilienGroesse(int fGröße) {
			IFluechtling[] rv;
			if (fGröße < 2) {
				rv =
					GetAll<IFluechtling>("id IN (SELECT Fluechtling FROM FamilienMitglied_cur fm WHERE (SELECT count(*) FROM FamilienMitglied_cur WHERE Familie=fm.Familie)=1) OR " +
												"NOT EXISTS(SELECT * from FamilienMitglied_cur WHERE Fluechtling=t.id)", "Name,Vorname");
			} else {
				rv =
					GetAll<IFluechtling>("id IN (SELECT Fluechtling FROM FamilienMitglied_cur fm WHERE (SELECT count(*) FROM FamilienMitglied_cur WHERE Familie=fm.Familie)=?)", "Name,Vorname", fGröße);
			}
			Array.Sort(rv);
			return rv;
		}

		/// <summary>
		/// Sucht nach Flüchtlingen, die den gegebenen Bildschlüssel verwenden.
		/// </summary>
		/// <param name="bKey">Bildkey</param>
		public IFluechtling SucheFluechtlingBildKey(string bKey) {
			GetDB();
			try {
				var ps = GetPrepared("SELECT id FROM Fluechtlinge WHERE BildKey=?");
				ps.SetParam(0, bKey);
				var id = ps.DoSQL(0);
				var rv = GetItem<TFluechtling>(id);
				return rv;
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Liste der bekannten Flüchtlinge
		/// </summary>
		/// <param name="AbgangStichtag">Angabe, von welchem Stichtag an Fluechtlinge nicht mehr zurück gegeben werden.</param>
		public IFluechtling[] GetFluechtlinge(DateTime? AbgangStichtag = null) {
			if (AbgangStichtag.HasValue) {
				return GetAll<IFluechtling>("AbgangDatum IS NULL OR AbgangDatum>?", "Name,Vorname", AbgangStichtag.Value);
			}
			return GetAll<IFluechtling>("", "Name,Vorname");
		}

		/// <summary>
		/// Liste der bekannten Flüchtlinge mit gesetztes Dynamikfeld
		/// </summary>
		/// <param name="df">Dynamikfeld, das gesetzt sein muß</param>
		public IFluechtling[] GetFluechtlingeDF(IDynamikFeld df) {
			return GetAll<IFluechtling>("EXISTS (SELECT * FROM DynamikDaten WHERE HauptDaten=t.id AND DynamikFeld=?)", "Name,Vorname", df.id);
		}

		/// <summary>
		/// Liste der vorhandenen Druckjobs
		/// </summary>
		public IDruckJob[] GetDruckJobs() {
			return GetAll<IDruckJob>("", "Person,Unterkunft,RaumNr,ZeitMarke");
		}

		/// <summary>
		/// Generiert ein vorbereitetes Statement über die parameterisierte Anfrage.
		/// </summary>
		/// <returns>Das Ergebnis</returns>
		public PreparedStatement GetPs(Type t, string sPrefix, string sSum, string sWhere, string sOrderBy, params object[] pl) {
			GetDB();
			try {
				var sb = new StringBuilder();
				sb.AppendFormat("SELECT {0} {1} FROM {2} t", sPrefix, string.IsNullOrWhiteSpace(sSum) ? DBObjekt.GetLoadFields(this, t) : sSum,
						DBObjekt.GetTabName(t));
				if (!string.IsNullOrWhiteSpace(sWhere)) {
					sb.AppendFormat(" WHERE ({0})", sWhere);
					if (HatLoeschMarkierung(t)) {
						sb.Append((GelöschteLaden) ? " AND LoeschMarker IS NOT NULL" : " AND LoeschMarker IS NULL");
					}
				} else if (HatLoeschMarkierung(t)) {
					sb.Append((GelöschteLaden) ? " WHERE LoeschMarker IS NOT NULL" : " WHERE LoeschMarker IS NULL");
				}
				if (!string.IsNullOrWhiteSpace(sOrderBy)) {
					sb.AppendFormat(" ORDER BY {0}", sOrderBy);
				}
				var hatPl = pl != null && pl.Length > 0;
				var rs = GetPrepared(sb.ToString(), hatPl);
				if (hatPl) {
					var c = rs.ParamCount();
					var i = 0;
					foreach (var o in pl) {
						if (i < c) {
							rs.SetParamVar(i++, o);
						}
					}
				}
				return rs;
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Generiert das 'Select *' Statement für den gegebenen Typ unter Beachtung der Prepared-Statements auf die DB. <br/>
		/// Die gelieferte TIndexedDB benötigt für den insert und update Instanzen von TFlueMa und TSql.
		/// </summary>
		/// <returns>Das Ergebnis</returns>
		public T[] GetAll<T>(string sWhere, string sOrderBy, params object[] paras) where T : IDBObjekt {
			return GetItem<T>(GetPs(typeof(T), null, null, sWhere, sOrderBy, paras));
		}

		/// <summary>
		/// Liefert das erste Objekt des gesuchten Typs.
		/// </summary>
		public T GetFirst<T>(string sWhere, string sOrderBy, params object[] pl) where T : IDBObjekt {
			var rv = GetItem<T>(GetPs(typeof(T), "FIRST 1", null, sWhere, sOrderBy, pl));
			if (rv.Length > 0) {
				return rv[0];
			}
			return default(T);
		}

		/// <summary>
		/// Zählt die Objekte des gesuchten Typs.
		/// </summary>
		public int GetCount<T>(string sWhere, params object[] pl) where T : IDBObjekt {
			return GetSum<T>(sWhere, "COUNT(*)", pl);
		}

		/// <summary>
		/// Berechnet die gewünschte Summe auf das Resultat des gesuchten Typs.
		/// </summary>
		public int GetSum<T>(string sWhere, string sSum, params object[] pl) where T : IDBObjekt {
			GetDB();
			try {
				var ps = GetPs(typeof(T), null, sSum, sWhere, null, pl);
				return ps.DoSQL(0);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Liefert die vorhandenen Anträge
		/// </summary>
		public IAntrag[] GetAntraege() {
			return GetAll<IAntrag>("", "Bearbeitet DESC NULLS FIRST,Erstellt DESC");
		}
		/// <summary>
		/// Liefert eine Liste von Mailadressen
		/// </summary>
		public IAdresse[] GetAdressen(string Kategorie) {
			if (string.IsNullOrWhiteSpace(Kategorie)) {
				return GetAll<IAdresse>("", "Kategorie,Name,Vorname");
			}
			return GetAll<IAdresse>("Kategorie=?", "Name,Vorname", Kategorie);
		}
		/// <summary>
		/// Versucht eine identifizierte Mailadresse zu finden.
		/// </summary>
		public IAdresse GetAdresse(string firma, string name, string vorname) {
			var sb = new StringBuilder("1=1");
			var paras = new List<object>();
			if (!string.IsNullOrWhiteSpace(firma)) {
				sb.AppendFormat(" AND Firma=?");
				paras.Add(firma);
			}
			if (!string.IsNullOrWhiteSpace(name)) {
				sb.AppendFormat(" AND Name=?");
				paras.Add(name);
			}
			if (!string.IsNullOrWhiteSpace(vorname)) {
				sb.AppendFormat(" AND VorName=?");
				paras.Add(vorname);
			}
			return GetFirst<IAdresse>(sb.ToString(), "Name,Vorname", paras.ToArray());
		}

		/// <summary>
		/// Liefert eine Liste von Haftungsfällen.
		/// </summary>
		public IUnterkunftHaftungsFall[] GetHaftungsfaelle(DateTime? dVon = null, DateTime? dBis = null) {
			var sb = new StringBuilder("1=1");
			var paras = new List<object>();
			if (dVon.HasValue) {
				sb.Append(" AND Datum>=?");
				paras.Add(dVon.Value);
			}
			if (dBis.HasValue) {
				sb.Append(" AND Datum<=?");
				paras.Add(dBis.Value);
			}
			return GetAll<IUnterkunftHaftungsFall>(sb.ToString(), dVon.HasValue || dBis.HasValue ? "Datum,Titel" : "Datum DESC,Titel",
					paras.ToArray());
		}

		/// <summary>
		/// Ermittelt die vorhandenen, versendeten Aufträge.
		/// </summary>
		public IVersandAuftrag[] GetVersandAuftraege() {
			return GetAll<IVersandAuftrag>("", "Titel");
		}

		/// <summary>
		/// Liefert alle vorhandenen Import-Definitionen eines bestimmten Bereichs.
		/// </summary>
		public IImportDefinition[] GetImportDefinitionen(ImportBereich iBereich) {
			return GetAll<IImportDefinition>("Bereich=?", "Name", (int)iBereich);
		}

		/// <summary>
		/// Liefert alle vorhandenen Import-Definitionen.
		/// </summary>
		public IImportDefinition[] GetImportDefinitionen() {
			return GetAll<IImportDefinition>("", "Name");
		}

		/// <summary>
		/// Liefert alle vorhandenen Materialarten.
		/// </summary>
		public IMaterialArt[] GetMaterialArten() {
			return GetAll<IMaterialArt>("", "Name");
		}

		/// <summary>
		/// Liefert alle vorhandenen Materiallager.
		/// </summary>
		public IMaterialLager[] GetMaterialLager() {
			return GetAll<IMaterialLager>("", "Name");
		}

		/// <summary>
		/// Liefert alle vorhandenen Materiallager mit Exemplaren der gewünschten Art.
		/// </summary>
		public IMaterialLager[] GetMaterialLager(IMaterialArt art) {
			return GetAll<IMaterialLager>("id IN (SELECT o.Lager FROM MaterialZuordnung_a o INNER JOIN MaterialExemplar e ON e.id=o.Exemplar WHERE o.Ende IS NULL AND e.Art=?)", "Name",art.id);
		}

		/// <summary>
		/// Liefert alle vorhandenen Materialexemplare.
		/// </summary>
		public IMaterialExemplar[] GetExemplare() {
			return GetAll<IMaterialExemplar>("", "Anschaffung,Kennung");
		}
		/// <summary>
		/// Liefert alle vorhandenen Materialexemplare der gewünschten Art.
		/// </summary>
		public IMaterialExemplar[] GetExemplare(IMaterialArt art) {
			return GetAll<IMaterialExemplar>("Art=?", "Anschaffung,Kennung",art.id);
		}

		/// <summary>
		/// Liefert alle vorhandenen Materialexemplare des gewünschten Lagers.
		/// </summary>
		public IMaterialExemplar[] GetExemplare(IMaterialLager lager) {
			return GetAll<IMaterialExemplar>("EXISTS(SELECT * FROM MaterialZuordnung_a WHERE Exemplar=t.id AND Ende IS NULL AND Lager=?)", "(SELECT Name FROM MaterialArten WHERE id=t.Art),Anschaffung,Kennung", lager.id);
		}
		/// <summary>
		/// Liefert alle vorhandenen Materialexemplare der gewünschten Art im gewünschten Lager.
		/// </summary>
		public IMaterialExemplar[] GetExemplare(IMaterialArt art, IMaterialLager lager) {
			return GetAll<IMaterialExemplar>("t.Art=? AND EXISTS(SELECT * FROM MaterialZuordnung_a WHERE Exemplar=t.id AND Ende IS NULL AND Lager=?)", "(SELECT Name FROM MaterialArten WHERE id=t.Art),Anschaffung,Kennung", art.id,lager.id);
		}

		/// <summary>
		/// Ermittelt die zugeordneten Materialien eines Flüchtlings.
		/// </summary>
		/// <param name="fl">Gesuchter Flüchtling</param>
		/// <param name="NurAktuelle">Wenn wahr sind nur aktuelle Zuordnungen enthalten.</param>
		/// <param name="Stichtag">Stichtag für aktuelle Ermittlung, wenn nicht angegeben, dann heute.</param>
		public IMaterialZuordnung[] GetZuordnungen(IFluechtling fl, bool NurAktuelle = false, DateTime? Stichtag = null) {
			if (!Stichtag.HasValue) { Stichtag = DateTime.Today; }
			var paras = new List<object>();
			var bed = new StringBuilder();
			paras.Add(fl.id);
			bed.Append("Fluechtling=?");
			if (NurAktuelle) {
				bed.Append(" AND (Anfang IS NULL OR Anfang<=?)");
				bed.Append(" AND (Ende IS NULL OR Ende>=?)");
				paras.Add(Stichtag.Value);
				paras.Add(Stichtag.Value);
			}
			return GetAll<IMaterialZuordnung>(bed.ToString(), "Ende DESC NULLS FIRST", paras.ToArray());
		}
		/// <summary>
		/// Ermittelt die zugeordneten Materialien eines Raumes.
		/// </summary>
		/// <param name="ra">Gesuchte Raum</param>
		/// <param name="NurAktuelle">Wenn wahr sind nur aktuelle Zuordnungen enthalten.</param>
		/// <param name="Stichtag">Stichtag für aktuelle Ermittlung, wenn nicht angegeben, dann heute.</param>
		public IMaterialZuordnung[] GetZuordnungen(IUnterkunftRaum ra, bool NurAktuelle = false, DateTime? Stichtag = null) {
			if (!Stichtag.HasValue) { Stichtag = DateTime.Today; }
			var paras = new List<object>();
			var bed = new StringBuilder();
			paras.Add(ra.id);
			bed.Append("Raum=?");
			if (NurAktuelle) {
				bed.Append(" AND (Anfang IS NULL OR Anfang<=?)");
				bed.Append(" AND (Ende IS NULL OR Ende>=?)");
				paras.Add(Stichtag.Value);
				paras.Add(Stichtag.Value);
			}
			return GetAll<IMaterialZuordnung>(bed.ToString(), "Ende DESC NULLS FIRST", paras.ToArray());
		}
		/// <summary>
		/// Ermittelt die zugeordneten Materialien einer Unterkunft.
		/// </summary>
		/// <param name="u">Gesuchte Unterkunft</param>
		/// <param name="NurAktuelle">Wenn wahr sind nur aktuelle Zuordnungen enthalten.</param>
		/// <param name="Stichtag">Stichtag für aktuelle Ermittlung, wenn nicht angegeben, dann heute.</param>
		public IMaterialZuordnung[] GetZuordnungen(IUnterkunft u, bool NurAktuelle = false, DateTime? Stichtag = null) {
			if (!Stichtag.HasValue) { Stichtag = DateTime.Today; }
			var paras = new List<object>();
			var bed = new StringBuilder();
			paras.Add(u.id);
			bed.Append("Unterkunft=?");
			if (NurAktuelle) {
				bed.Append(" AND (Anfang IS NULL OR Anfang<=?)");
				bed.Append(" AND (Ende IS NULL OR Ende>=?)");
				paras.Add(Stichtag.Value);
				paras.Add(Stichtag.Value);
			}
			return GetAll<IMaterialZuordnung>(bed.ToString(), "Ende DESC NULLS FIRST", paras.ToArray());
		}
		/// <summary>
		/// Ermittelt die zugeordneten Materialien eines Lagers.
		/// </summary>
		/// <param name="l">Gesuchte Lager</param>
		/// <param name="NurAktuelle">Wenn wahr sind nur aktuelle Zuordnungen enthalten.</param>
		/// <param name="Stichtag">Stichtag für aktuelle Ermittlung, wenn nicht angegeben, dann heute.</param>
		public IMaterialZuordnung[] GetZuordnungen(IMaterialLager l, bool NurAktuelle = false, DateTime? Stichtag = null) {
			if (!Stichtag.HasValue) { Stichtag = DateTime.Today; }
			var paras = new List<object>();
			var bed = new StringBuilder();
			paras.Add(l.id);
			bed.Append("Lager=?");
			if (NurAktuelle) {
				bed.Append(" AND (Anfang IS NULL OR Anfang<=?)");
				bed.Append(" AND (Ende IS NULL OR Ende>=?)");
				paras.Add(Stichtag.Value);
				paras.Add(Stichtag.Value);
			}
			return GetAll<IMaterialZuordnung>(bed.ToString(), "Ende DESC NULLS FIRST", paras.ToArray());
		}
		/// <summary>
		/// Ermittelt die zugeordneten Materialien eines Exemplars.
		/// </summary>
		/// <param name="ex">Gesuchte Exemplar</param>
		/// <param name="NurAktuelle">Wenn wahr sind nur aktuelle Zuordnungen enthalten.</param>
		/// <param name="Stichtag">Stichtag für aktuelle Ermittlung, wenn nicht angegeben, dann heute.</param>
		public IMaterialZuordnung[] GetZuordnungen(IMaterialExemplar ex, bool NurAktuelle = false, DateTime? Stichtag = null) {
			if (!Stichtag.HasValue) { Stichtag = DateTime.Today; }
			var paras = new List<object>();
			var bed = new StringBuilder();
			paras.Add(ex.id);
			bed.Append("Exemplar=?");
			if (NurAktuelle) {
				bed.Append(" AND (Anfang IS NULL OR Anfang<=?)");
				bed.Append(" AND (Ende IS NULL OR Ende>=?)");
				paras.Add(Stichtag.Value);
				paras.Add(Stichtag.Value);
			}
			return GetAll<IMaterialZuordnung>(bed.ToString(), "Ende DESC NULLS FIRST", paras.ToArray());
		}
		/// <summary>
		/// Ermittelt die aktuelle Zuordnungen eines Exemplars.
		/// </summary>
		public IMaterialZuordnung GetZuordnung(IMaterialExemplar ex) {
			GetDB();
			try {
				return GetFirst<IMaterialZuordnung>("Exemplar=? AND (Anfang IS NULL OR Anfang<=CURRENT_DATE) AND (Ende IS NULL OR Ende>=CURRENT_DATE)", "Ende DESC NULLS FIRST", ex.id);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Gibt die Menge der vorhandenen Gebührenordnungen zurück
		/// </summary>
		public IGebührenOrdnung[] GetGebührenOrdnungen() {
			return GetAll<IGebührenOrdnung>("", "Name,GueltigAb NULLS FIRST");
		}
		/// <summary>
		/// Gibt die anwendbare Gebührenordnung zurück
		/// </summary>
		public IGebührenOrdnung GetGebührenOrdnung(DateTime dt) {
			GetDB();
			try {
				return GetFirst<IGebührenOrdnung>("GueltigAb IS NULL OR GueltigAb<=?", "GueltigAb DESC NULLS LAST", dt);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Gibt die Menge der vorhandenen Debitorenkennungen zurück
		/// </summary>
		public IDebitorenKennung[] GetDebitorKennungen() {
			return GetAll<IDebitorenKennung>("", "Kennung");
		}
		/// <summary>
		/// Gibt eine neue Debitorenkennung zurück
		/// </summary>
		public string GetDebitorKennung(string status) {
			if (string.IsNullOrWhiteSpace(status)) {
				status = "";
			}
			GetDB();
			try {
				var e = GetWerteliste(11);
				var schluessel = e.GetSchluessel(this, status);
				using (var ds = db.OpenRecordset("SELECT FIRST 1 * FROM DebitorenKennungen WHERE Schluessel IS NULL OR {SQ} LIKE Schluessel || '%' ORDER BY strlen(Schluessel) DESC", schluessel)) {
					if (ds.Eof) {
						return null;
					}
					var rv = ds.GetStr("Kennung");
					ds.Delete(); // Einmalverbrauch!
					return rv;
				}
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Gibt eine neue Debitorenkennung zurück
		/// </summary>
		public string GetDebitorKennung() {
			GetDB();
			try {
				var ps = GetPrepared("SELECT max(val(DebitorKennung)) FROM Fluechtlinge WHERE DebitorKennung IS NOT NULL");
				var val = ps.DoSQL(0)+1;
				return val.ToString();
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert alle vorhandenen Check-Listen-Templates sortiert nach Namen.
		/// </summary>
		public ICheckListe[] GetCheckListen() {
			return GetAll<ICheckListe>("", "Name");
		}
		/// <summary>
		/// Überträgt unkodierte Krankenscheine
		/// </summary>
		/// <param name="Typ">Typ bedeutet 0 - unkodierte Krankenscheine anzeigen. Andericht nur den Typ anzeigen.</param>
		public IKrankenschein[] GetKrankenscheine(KrankenscheinTyp? Typ) {
			return GetAll<IKrankenschein>(Typ.HasValue ? "Typ=?" : "", "Datum,Kategorie", Typ.HasValue ? (int)Typ.Value : (int)0);
		}

		/// <summary>
		/// Überträgt die vorhandenen Widersprüche
		/// </summary>
		public IWiderspruch[] GetWidersprüche() {
			return GetAll<IWiderspruch>("", "Datum,Kategorie");
		}

		/// <summary>
		/// Überträgt die erzeugten Checklisten, die eingeschränkt werden können.
		/// </summary>
		/// <param name="NurOffen">Nur offene Checklisten auflisten.</param>
		/// <param name="ersteller">Aufgeben durch diese Person</param>
		/// <param name="bearbeiter">Optional selektiven Bearbeiter angeben</param>
		/// <param name="fl">Optional Checkliste für Flüchtling</param>
		/// <param name="mitFamilie">Optional einschließlich Checklisten für Mitglieder der Familie</param>
		public ICheckListInstanz[] GetChecklistInstanzen(bool NurOffen = false, IPerson ersteller = null, IPerson bearbeiter = null, IFluechtling fl = null, bool mitFamilie=false) {
			if (fl==null || string.IsNullOrWhiteSpace(fl.Familie)) {
				mitFamilie = false;
			}
			var bed = new StringBuilder("1=1");
			var paras = new List<object>();
			if (mitFamilie) {
				bed.Append(" AND Fluechtling IN ( SELECT Fluechtling FROM FamilienMitglied_cur WHERE Familie=(SELECT max(Familie) FROM FamilienMitglied_cur WHERE Fluechtling=?))");
				paras.Add(fl.id);
			}
			if (NurOffen) {
				bed.Append(" AND EXISTS(SELECT * FROM CheckListInstanzItem i WHERE i.Instanz=t.ID AND BearbeitetAm IS NULL)");
			}
			if (ersteller != null) {
				bed.Append(" AND t.Ersteller=?");
				paras.Add(ersteller.id);
			}
			if (bearbeiter != null) {
				bed.Append(" AND t.Bearbeiter=?");
				paras.Add(bearbeiter.id);
			}
			if (fl != null && !mitFamilie) {
				bed.Append(" AND t.Fluechtling=?");
				paras.Add(fl.id);
			}
			return GetAll<ICheckListInstanz>(bed.ToString(), "t.Erstellung", paras.ToArray());
		}

		/// <summary>
		/// Überträgt die erzeugten Checklisten, die eingeschränkt werden können.
		/// </summary>
		/// <param name="NurOffen">Nur offene Checklisten auflisten.</param>
		/// <param name="ersteller">Aufgeben durch diese Person</param>
		/// <param name="bearbeiter">Optional selektiven Bearbeiter angeben</param>
		/// <param name="u">Optional Checkliste für Unterkunft</param>
		public ICheckListInstanz[] GetChecklistInstanzen(bool NurOffen, IPerson ersteller, IPerson bearbeiter, IUnterkunft u) {
			var bed = new StringBuilder("1=1");
			var paras = new List<object>();
			if (NurOffen) {
				bed.Append(" AND EXISTS(SELECT * FROM CheckListInstanzItem i WHERE i.Instanz=t.ID AND BearbeitetAm IS NULL)");
			}
			if (ersteller != null) {
				bed.Append(" AND t.Ersteller=?");
				paras.Add(ersteller.id);
			}
			if (bearbeiter != null) {
				bed.Append(" AND t.Bearbeiter=?");
				paras.Add(bearbeiter.id);
			}
			if (u != null) {
				bed.Append(" AND t.Unterkunft=?");
				paras.Add(u.id);
			}
			return GetAll<ICheckListInstanz>(bed.ToString(), "t.Erstellung", paras.ToArray());
		}


		/// <summary>
		/// Liefert alle vorhandenen Dokumente, die einschränkbar sind.
		/// </summary>
		/// <param name="kategorie">Kategorie des Dokumentes, Teile können angegeben werden.</param>
		/// <param name="dtVon">Dokumente ab der angegebenen Datum</param>
		/// <param name="dtBis">Dokumente bis zum angegebenen Datum</param>
		/// <param name="ersteller">Teile des Namens des Ersteller von Schriftstück</param>
		/// <param name="name">Namen des Flüchtling oder der Wohnung</param>
		/// <param name="titel">Titel, Name des Schriftstücks</param>
		public IDokument[] GetDokumente(string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string name, string titel) {
			GetDB();
			try {
				var lst = new List<IDokumentEigentümer>();
				if (!string.IsNullOrWhiteSpace(name)) {
					var s = "%" + name.Trim().ToLower() + "%";
					lst.AddRange(GetAll<TFluechtling>("Lower(Name) LIKE ? OR Lower(Vorname) LIKE ?", "", s, s));
					lst.AddRange(GetAll<TUnterkunft>("Lower(Name) LIKE ?", "", s));
					// A name that matches no owner finds no documents.
					if (lst.Count == 0) return new IDokument[0];
				}
				return GetDokumente(lst.ToArray(), kategorie, dtVon, dtBis, ersteller, titel);
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert alle Dokumente eines Owners
		/// </summary>
		public IDokument[] GetDokumente(IDokumentEigentümer[] owner, string kategorie, DateTime? dtVon, DateTime? dtBis, string ersteller, string titel) {
			if (UseDokMan) {
				var lstr = new List<string>();
				foreach (var o in owner) {
					lstr.Add(o.RefLabel);
				}
				var lsto = new List<string>();
				if (!string.IsNullOrWhiteSpace(ersteller)) {
					var o = FindPerson(ersteller);
					if (o != null) {
						lsto.Add(o.RefLabel);
					}
				}
				var lst = new List<TDokument>();
				foreach (var d in DokManClient.DMClient.GlobalClient.FindDokumente(lstr.ToArray(), lsto.ToArray(), dtVon, dtBis, kategorie, titel)) {
					lst.Add(new TDokument(this, d));
				}
				return LabelFilter(lst.ToArray());
			}
			GetDB();
			try {
				var idx = new StringBuilder();
				var paras = new List<object>();
				if (owner == null || owner.Length == 0) {
					idx.Append("1=1");
				} else if (owner.Length == 1) {
					idx.AppendFormat(" {0}=?", owner[0].OwnerFeld);
					paras.Add(owner[0].id);
				} else {
					var feldNamen = new Set<string>();
					foreach (var o in owner) {
						feldNamen.Add(o.OwnerFeld);
					}
					var felder = new List<string>();
					var mehrereIDs = false;
					idx.Append("(");
					foreach (var fn in feldNamen) {
						if (mehrereIDs) {
							idx.Append(" OR ");
						}
						mehrereIDs = true;
						felder.Clear();
						foreach (var o in owner) {
							if (o.OwnerFeld == fn) {
								felder.Add(o.id.ToString());
							}
						}
						if (felder.Count > 1) {
							idx.AppendFormat("{0} IN ({1})", fn, string.Join(",", felder.ToArray()));
						} else {
							idx.AppendFormat("{0}={1}", fn, felder[0]);
						}
					}
					idx.Append(")");
				}
				if (!string.IsNullOrWhiteSpace(kategorie)) {
					idx.Append(" AND Kategorie LIKE ?");
					paras.Add("%" + kategorie.Trim() + "%");
				}
				if (dtVon.HasValue) {
					idx.Append(" AND cast(Datum as Date)>=?");
					paras.Add(dtVon);
				}
				if (dtBis.HasValue) {
					idx.Append(" AND cast(Datum as Date)<=?");
					paras.Add(dtBis);
				}
				if (!string.IsNullOrWhiteSpace(ersteller)) {
					idx.Append(" AND Lower(Ersteller) LIKE ?");
					paras.Add("%" + ersteller.Trim().ToLower() + "%");
				}
				if (!string.IsNullOrWhiteSpace(titel)) {
					idx.Append(" AND Lower(Titel) LIKE ?");
					paras.Add("%" + titel.Trim().ToLower() + "%");
				}
				return LabelFilter(GetAll<IDokument>(idx.ToString(), "Datum", paras.ToArray()));
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Filtert eine Liste von Dokumenten anhand des Labels
		/// </summary>
		public T[] LabelFilter<T>(T[] doc) where T:IDBLabelObject{
			var ich = EigenePersonendaten();
			var lst = new List<T>();
			foreach (var d in doc) {
				if (ich.HatLabel(this, d.Label)) {
					lst.Add(d);
				}
			}
			return lst.ToArray();
		}
		/// <summary>
		/// Filtert einen DB-Eintrag Dokumenten anhand des Labels
		/// </summary>
		public T LabelFilter<T>(T d) where T : IDBLabelObject {
			var ich = EigenePersonendaten();
			if (ich.HatLabel(this, d.Label)) {
				return d;
			}
			return default(T);
		}
		/// <summary>
		/// Findet heraus, ob zum gegebenen Owner Dokumente vorhanden sind.
		/// </summary>
		public bool HatDokumente(IDokumentEigentümer owner) {
			if (owner == null) {
				return false;
			}
			if (UseDokMan) {
				return DMClient.GlobalClient.CountDokumente(new string[] { owner.RefLabel}) > 0;
			}
			GetDB();
			try {
				return GetCount<IDokument>(string.Format("{0}=?", owner.OwnerFeld), owner.id) > 0;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert alle vorhandenen Sollstellungen, auch Stornierte.
		/// </summary>
		/// <param name="offene">Nur offene Sollstellungen</param>
		/// <param name="dVon">Sollstellungen ab dem angegebenen Datum</param>
		/// <param name="dBis">Sollstellungen bis zum angegebenen Datum</param>
		public ISollStellung[] GetSollstellungenAus(bool offene = false, DateTime? dVon = null, DateTime? dBis = null) {
			string bd = "";
			if (offene) {
				bd+= "(Uebergabe IS NULL OR Trim(Uebergabe)='') AND ";
			}
			if (dVon.HasValue && dBis.HasValue) {
				return GetAll<ISollStellung>(bd+"Datum>=? AND Datum<=?", "Datum DESC,Von", dVon, dBis);
			}
			if (dVon.HasValue) {
				return GetAll<ISollStellung>(bd+"Datum>=?", "Datum DESC,Von", dVon);
			}
			if (dBis.HasValue) {
				return GetAll<ISollStellung>(bd+ "Datum<=?", "Datum DESC,Von", dBis);
			}
			return GetAll<ISollStellung>(bd+"1=1", "Datum DESC,Von");
		}
		/// <summary>Liefert die vorhandenen Sollstellungen für die angegebene Zeitspanne
		/// </summary>
		/// <param name="dVon">Beginn der Zeitspanne</param>
		/// <param name="dBis">Ende der Zeitspanne</param>
		/// <param name="AuchStornierte">Einschließlich der stornierten Sollstellungen</param>
		public ISollStellung[] GetSollstellungenFür(DateTime dVon, DateTime dBis, bool AuchStornierte) {
			return GetAll<ISollStellung>("?<=Bis AND ?>=Von " + (AuchStornierte ? "" : " AND Storniert=0 AND Betrag>0"), "Datum DESC,Von", dVon, dBis);
		}
		/// <summary>
		/// Liefert die vorhandenen Arbeit.
		/// </summary>
		/// <param name="Stichtag">Stichtag für aktuelle Arbeit.</param>
		public IArbeit[] GetArbeit(DateTime? Stichtag = null) {
			if (Stichtag.HasValue) {
				return GetAll<IArbeit>("(DatumBis IS NULL OR DatumBis>?)", "DatumVon,DatumBis", Stichtag.Value);
			}
			return GetAll<IArbeit>("", "DatumVon,DatumBis");
		}
		/// <summary>
		/// Liefert die vorhandenen Zusatz-Attribute für den gesuchten Seitenbereich.
		/// </summary>
		public IZusatzAttribut[] GetZusatzAttribute(AttributBereich bereich) {
			return GetAll<IZusatzAttribut>("Bereich=?", "Bereich,Property", (int)bereich);
		}
		/// <summary>
		/// Liefert alle vorhandenen Zusatz-Attribute-
		/// </summary>
		public IZusatzAttribut[] GetZusatzAttribute() {
			return GetAll<IZusatzAttribut>("", "Bereich,Property");
		}

		/// <summary>
		/// Liefert die Einträge der Finanzen.
		/// </summary>
		/// <param name="dVon">Finanz-Buchungen ab dem angegebenen Datum</param>
		/// <param name="dBis">Finanz-Buchungen bis zum angegebenen Datum</param>
		public IFinanz[] GetFinanzen(DateTime? dVon = null, DateTime? dBis = null) {
			if (dVon.HasValue && dBis.HasValue) {
				return GetAll<IFinanz>("Datum>=? AND Datum<=?", "Datum DESC,Buchung", dVon, dBis);
			}
			if (dVon.HasValue) {
				return GetAll<IFinanz>("Datum>=?", "Datum DESC,Buchung", dVon);
			}
			if (dBis.HasValue) {
				return GetAll<IFinanz>("Datum<=?", "Datum DESC,Buchung", dBis);
			}
			return GetAll<IFinanz>("", "Datum DESC,Buchung", dVon, dBis);
		}
		/// <summary>
		/// Liefert alle Gespräche nach Filter
		/// </summary>
		/// <param name="kategorie">Eingeschränkt auf diese Kategorie</param>
		/// <param name="dtVon">Erstellung ab diesem Datum</param>
		/// <param name="dtBis">Erstellung bis diesem Datum</param>
		/// <param name="verfasser">Verfasser ist</param>
		/// <param name="name">Flüchtling ist</param>
		public IGespraech[] GetGespraeche(string kategorie, DateTime? dtVon, DateTime? dtBis, string verfasser, string name) {
			GetDB();
			try {
				var sbs = new StringBuilder("1=1");
				var paras = new List<object>();
				if (!string.IsNullOrWhiteSpace(name)) {
					sbs.Append(" AND id IN (SELECT gf.Gespraech FROM GespraecheFluechtlinge gf INNER JOIN Fluechtlinge_a f ON gf.Fluechtling=f.id WHERE Lower(f.Name) LIKE ? OR Lower(f.Vorname) LIKE ?)");
					var s = "%" + name.Trim().ToLower() + "%";
					paras.Add(s);
					paras.Add(s);
				}
				if (!string.IsNullOrWhiteSpace(kategorie)) {
					sbs.Append(" AND Kategorie=?");
					paras.Add(kategorie);
				}
				if (dtVon.HasValue) {
					sbs.Append(" AND cast(Erstellt as Date)>=?");
					paras.Add(dtVon);
				}
				if (dtBis.HasValue) {
					sbs.Append(" AND cast(Erstellt as Date)<=?");
					paras.Add(dtBis);
				}
				if (!string.IsNullOrWhiteSpace(verfasser)) {
					sbs.Append(" AND Lower(VerfasserName) LIKE ?");
					paras.Add("%" + verfasser.Trim().ToLower() + "%");
				}
				return LabelFilter(GetAll<IGespraech>(sbs.ToString(), "Erstellt DESC", paras.ToArray()));
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert die vorhandenen Formulare
		/// </summary>
		public IFormular[] GetFormulare(FormularArt fArt, string Kategorie = null, bool NurSichtbare = false) {
			if (fArt == FormularArt.Unbestimmt) {
				if (Kategorie == null) {
					return GetAll<IFormular>(NurSichtbare ? "Sichtbar<>0" : "", "Name");
				}
				return GetAll<IFormular>(NurSichtbare ? "Kategorie=? AND Sichtbar<>0" : "Kategorie=?", "Name", Kategorie);
			}
			if (Kategorie == null) {
				return GetAll<IFormular>(NurSichtbare ? "Art=? AND Sichtbar<>0" : "Art=?", "Name", (int)fArt);
			}
			return GetAll<IFormular>(NurSichtbare ? "Art=? AND Kategorie=? AND Sichtbar<>0" : "Art=? AND Kategorie=?", "Name", (int)fArt,
					Kategorie);
		}
		/// <summary>
		/// Liefert die vorhandenen Protokoll-Einträge
		/// </summary>
		/// <param name="Von">Filter-Datum ab.</param>
		/// <param name="Bis">Filter-Datum bis.</param>
		public IProtokoll[] GetProtokoll(DateTime? Von, DateTime? Bis) {
			var sb = new StringBuilder();
			var paras = new List<object>();
			if (Von.HasValue) {
				if (sb.Length > 0) {
					sb.Append(" AND ");
				}
				sb.Append("Datum>=?");
				paras.Add(Von.Value);
			}
			if (Bis.HasValue) {
				if (sb.Length > 0) {
					sb.Append(" AND ");
				}
				sb.Append("Datum<=?");
				paras.Add(Bis.Value);
			}
			return GetAll<IProtokoll>(sb.ToString(), "Datum,Bereich,MainID,Benutzer", paras.ToArray());
		}

		/// <summary>
		/// Liefert die Anzahl der Flüchtlinge, die im Wartelistenstatus sind, 
		/// aber seit dem gegebenen Datum einen besseren/früheren Warteliste-Eintrigt besaßen.
		/// </summary>
		public int WarteListeVor(DateTime Datum, string SprachNiveau) {
			GetDB();
			try {
				return GetCount<IFluechtling>("AbgangDatum IS NULL AND AufWarteListe<>0 AND WarteListeAb<? AND SprachNiveau=?", Datum, SprachNiveau);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Holt zum gegebenen Dynamik-Feld die Liste der Dynamik-Daten
		/// </summary>
		public string[] GetDynamikWerte(IDynamikFeld df) {
			GetDB();
			try {
				var ps = GetPrepared("SELECT DISTINCT Wert FROM DynamikDaten WHERE DynamikFeld=? ORDER BY Wert");
				ps.SetParam(0, df.id);
				return ps.aDoSQL_s();
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert die Werteliste-Einträge.
		/// </summary>
		public string[] GetWerte(int wl, bool addEmpty, bool nurSichtbare, params string[] lAnfang) {
			var wName = GetWerteliste(wl);
			var lst = new List<string>();
			if (addEmpty) {
				lst.Add("");
			}
			if (lAnfang != null && lAnfang.Length > 0) {
				lst.AddRange(lAnfang);
			}
			if (wName != null) {
				foreach (IWert w in wName.GetWerte(this)) {
					if (w.Sichtbar || !nurSichtbare) {
						lst.Add((w.Wert ?? ""));
					}
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Liefert die Ersetzungstabelle (Schlüssel auf Wert) der gegebenen Werteliste. 
		/// </summary>
		public SDict<string, string> GetReplacer(int wl, bool nurSichtbare) {
			var rv = new SDict<string, string>(key => key.ToUpper());
			var wName = GetWerteliste(wl);
			if (wName != null) {
				foreach (IWert w in wName.GetWerte(this)) {
					if (w.Sichtbar || !nurSichtbare) {
						if (!string.IsNullOrWhiteSpace(w.Schluessel)) {
							rv[w.Schluessel] = w.Wert;
						}
					}
				}
				foreach (IWert w in wName.GetWerte(this)) {
					if (w.Sichtbar || !nurSichtbare) {
						if (!string.IsNullOrWhiteSpace(w.Wert)) {
							//Werte selbst nicht ersetzen.
							rv.Remove(w.Wert);
						}
					}
				}
			}
			return rv;
		}
		/// <summary>
		/// Fügt eine neue Werteliste zu diesem ITflueMa hinzu.
		/// </summary>
		public void AddWL(IWerteListe wl) {
			if (wListen != null) {
				wListen.Add(wl);
			}
		}
		/// <summary>
		/// Entfernt eine bestehende Werteliste aus diesem ITflueMa.
		/// </summary>
		public void RemoveWL(IWerteListe wl) {
			if (wListen != null) {
				wListen.Remove(wl);
			}
		}

		/// <summary>
		/// Gibt die vorhandenen Wertelisten zurück.
		/// </summary>
		public IWerteListe[] GetWerteListen(bool sys=true, bool user=true) {
			if (wListen == null) {
				GetDB();
				try {
					var wList = new List<IWerteListe>(new[] {
					new TWerteListe("Abgangsgrund",(int)Wertelisten.Abgangsgrund),
					new TWerteListe("Abschluss",(int)Wertelisten.Abschluss),
					new TWerteListe("Adress-Kategorien",(int)Wertelisten.AdressKategorie),
					new TWerteListe("Arbeitsgelegenheit - Art",(int)Wertelisten.ArbeitsgelegenheitArt),
					new TWerteListe("Aufenthalts-Titel",(int)Wertelisten.AufenthaltsTitel),
					new TWerteListe("Betriebskosten-Arten",(int)Wertelisten.BetriebskostenArten),
					new TWerteListe("Bildungsart",(int)Wertelisten.BildungsArt),
					new TWerteListe("Bildungstyp",(int)Wertelisten.BildungsTyp),
					new TWerteListe("Dokument-Kategorie",(int)Wertelisten.DokumentKategorie),
					new TWerteListe("Ethnie",(int)Wertelisten.Ethnie),
					new TWerteListe("Familie in",(int)Wertelisten.FamilieIn),
					new TWerteListe("Familienstand",(int)Wertelisten.Familienstand),
					new TWerteListe("Finanz-Kategorien",(int)Wertelisten.FinanzKategorie),
					new TWerteListe("Funktion",(int)Wertelisten.Funktion),
					new TWerteListe("Gebühren - Status",(int)Wertelisten.GebührenStatus),
					new TWerteListe("Gespräch-Kategorie",(int)Wertelisten.GesprächKategorie),
					new TWerteListe("Kostenträger",(int)Wertelisten.KostenTraeger),
					new TWerteListe("Krankenschein-Kategorien",(int)Wertelisten.KrankenscheinKategorie),
					new TWerteListe("Kurs-Bezeichnung",(int)Wertelisten.KursBezeichnung),
					new TWerteListe("Material-Prüfungs-Art",(int)Wertelisten.MaterialPrüfungArt),
					new TWerteListe("Material-Status",(int)Wertelisten.MaterialStatus),
					new TWerteListe("Nationalität",(int)Wertelisten.Nationalität),
					new TWerteListe("Protokoll-Kategorie",(int)Wertelisten.ProtokollKategorie),
					new TWerteListe("Religion",(int)Wertelisten.Religion),
					new TWerteListe("Schutz-Label",(int)Wertelisten.AufenthaltsTitelSchutz),
					new TWerteListe("Selbsteinschätzung",(int)Wertelisten.Schulung),
					new TWerteListe("Sprachen",(int)Wertelisten.Sprache),
					new TWerteListe("Sprachniveau",(int)Wertelisten.Niveau),
					new TWerteListe("Stadtteil",(int)Wertelisten.Stadtteil),
					new TWerteListe("Status - Flüchtlinge",(int)Wertelisten.FluechtlingsStatus),
					new TWerteListe("Status - Mitarbeiter",(int)Wertelisten.PersonenStatus),
					new TWerteListe("Unterkunft - Art",(int)Wertelisten.UnterkunftsArt),
					new TWerteListe("Unterkunft - Anbieter-Art",(int)Wertelisten.AnbieterArt),
					new TWerteListe("Unterkunft - Überlassung",(int)Wertelisten.Überlassung),
					new TWerteListe("Vorgänge",(int)Wertelisten.Vorgaenge),
					new TWerteListe("Widerspruch-Kategorien",(int)Wertelisten.WiderspruchKategorie),
					new TWerteListe("Zähler-Arten",(int)Wertelisten.Zaehler)
				});
					var ps = GetPrepared("SELECT id FROM WerteListenBereiche ORDER BY Name");
					ps.Execute();
					try {
						while (ps.Fetch()) {
							wList.Add(new TWerteListe(this, ps.GetValInt(0)));
						}
					} finally {
						ps.CloseCursor();
					}
					wListen = wList;
				} finally {
					ReleaseDB();
				}
			}
			var rv = new List<IWerteListe>();
			foreach (var wl in wListen) {
				if (wl.Bereich.VonBis(1, 99) && sys
					|| wl.Bereich >= 100 && user) {
					rv.Add(wl);
				}
			}
			return rv.ToArray();
		}
		/// <summary>
		/// Gibt das Werteliste für die angegebene ID zurück
		/// </summary>
		public IWerteListe GetWerteliste(int wl) {
			GetWerteListen();
			foreach (IWerteListe w in wListen) {
				if (w.Bereich == (int)wl) {
					return w;
				}
			}
			return null;
		}
		/// <summary>
		/// Gibt die Werteliste für den angegebenen Namen zurück
		/// </summary>
		public IWerteListe GetWerteliste(string wl) {
			GetWerteListen();
			foreach (IWerteListe w in wListen) {
				if (w.Name == wl) {
					return w;
				}
			}
			return null;
		}
		/// <summary>
		/// Fügt eine neue Werteliste hinzu, wenn notwendig; Sonst wird die vorhandene zurückgegeben.
		/// </summary>
		/// <param name="wl">Name der Werteliste.</param>
		public IWerteListe AddWerteliste(string wl) {
			var rv = GetWerteliste(wl);
			if (rv == null) {
				rv = new TWerteListe(this, GetNewID(DBObjekt.GetTabName(typeof(IWerteListe))));
				rv.Name = wl;
				rv.DatenSpeichern(this);
				AddWL(rv);
			}
			return rv;
		}
		/// <summary>
		/// Fügt eine neue Werteliste hinzu, wenn notwendig; Sonst wird die vorhandene zurückgegeben.
		/// </summary>
		/// <param name="wl">Bereich der Werteliste.</param>
		public IWerteListe AddWerteliste(int wl) {
			var rv = GetWerteliste(wl);
			if (rv == null) {
				rv = new TWerteListe(this, GetNewID(DBObjekt.GetTabName(typeof(IWerteListe))));
				rv.Bereich = wl;
				rv.Name = wl.ToString();
				rv.DatenSpeichern(this);
				AddWL(rv);
			}
			return rv;
		}

		/// <summary>
		/// Liste der vorhandenen dynamischen Felder in Unterkunft / Flüchtlinge-Zugriffen
		/// </summary>
		public IDynamikFeld[] GetDynamikFelder(DynBereiche bereich, bool leereintragungen=false) {
			if (!dfIndex.ContainsKey(bereich)) { 
				var liste = GetAll<IDynamikFeld>(leereintragungen?"Bereich=?":"Bereich=? AND Name IS NOT NULL", "Name", (int)bereich);
				foreach (var df in liste) {
					dfIndex2[Tuple.Create(bereich, df.Name)] = df;
					dfIndex3[Tuple.Create(bereich, df.id)] = df;
				}
				dfIndex.Add(bereich, liste);
			}
			return dfIndex[bereich];
		}
		/// <summary>
		/// Interne Operation
		/// </summary>
		public void ReloadDynamikFelder() {
			dfIndex.Clear();
			dfIndex2.Clear();
			dfIndex3.Clear();
			wListen = null;
		}
		/// <summary>
		/// Eintrag anhängig der dId
		/// </summary>
		public IDynamikFeld GetDynamikFeld(DynBereiche bereich, int dId) {
			GetDynamikFelder(bereich);
			if (dfIndex3.TryGetValue(Tuple.Create(bereich,dId), out IDynamikFeld rv)) {
				return rv;
			}
			return null;
		}
		/// <summary>
		/// Eintrag anhängig des Namens
		/// </summary>
		public IDynamikFeld GetDynamikFeld(DynBereiche bereich, string dName) {
			GetDynamikFelder(bereich);
			if (dfIndex2.TryGetValue(Tuple.Create(bereich, dName), out IDynamikFeld rv)) {
				return rv;
			}
			return null;
		}
		/// <summary>
		/// Findet in allen Bereichen das DynamikFeld
		/// </summary>
		public IDynamikFeld GetDynamikFeld(int dId) {
			foreach (DynBereiche bereich in Enum.GetValues(typeof(DynBereiche))) {
				var rv = GetDynamikFeld(bereich, dId);
				if (rv != null) {
					return rv;
				}
			}
			return null;
		}
		/// <summary>
		/// Fügt ein neues dynamisches Feld in Unterkunft / Flüchtlinge-Zugriffen ein.
		/// </summary>
		public IDynamikFeld AddDynamikFeld(DynBereiche bereich, string Name, int Werte, string Beschreibung = null) {
			var rv = GetDynamikFeld(bereich, Name);
			if (rv == null) {
				rv = NewItem<IDynamikFeld>();
				rv.Name = Name;
				rv.Bereich = bereich;
				rv.Werte = Werte;
				rv.Beschreibung = Beschreibung;
				rv.DatenSpeichern(this);
				ReloadDynamikFelder();
			} else if (!Tools.Gleich(rv.Werte, Werte) || !Tools.Gleich(rv.Beschreibung, Beschreibung)) {
				rv.Werte = Werte;
				rv.Beschreibung = Beschreibung;
				rv.DatenSpeichern(this);
			}
			return rv;
		}

		/// <summary>
		/// Liste der vorhandenen Datenspalten der DatumListe.
		/// </summary>
		public IDatenSpalte[] GetDatenSpalten(DynBereiche Bereich) {
			if (!dsIdx.TryGetValue(Bereich, out IDatenSpalte[] rv)) {
				rv = GetAll<IDatenSpalte>("Bereich=?", "Nummer", (int)Bereich);
				if (rv.Length == 0) {
					var ds = new TDatenSpalte(0);
					ds.Bereich = Bereich;
					ds.Nummer = 1;
					ds.Spalte = 1;
					ds.Reiter = "Details";
					rv = new[] { ds };
				}
				dsIdx[Bereich] = rv;
			}
			return rv;
		}
		/// <summary>
		/// Interne Operation
		/// </summary>
		public void ReloadDatenSpalten() {
			dsIdx.Clear();
		}

		/// <summary>
		/// Eintrag anhängig des Namens
		/// </summary>
		public IDatenSpalte GetDatenSpalte(DynBereiche Bereich, string Titel) {
			foreach (var s in GetDatenSpalten(Bereich)) {
				if (Tools.Gleich(s.Titel, Titel)) {
					return s;
				}
			}
			return null;
		}
		/// <summary>
		/// Eintrag anhängig des Nummer
		/// </summary>
		public IDatenSpalte GetDatenSpalte(DynBereiche Bereich, int Nummer) {
			foreach (var s in GetDatenSpalten(Bereich)) {
				if (s.Nummer == (int)Nummer) {
					return s;
				}
			}
			return null;
		}
		/// <summary>
		/// Fügt ein neue Datenspalte ein.
		/// </summary>
		public IDatenSpalte AddDatenSpalte(DynBereiche Bereich, int Nummer, int Spalte, string Titel, string Reiter) {
			foreach (var s in GetDatenSpalten(Bereich)) {
				if (s.Nummer == Nummer && Tools.Gleich(s.Titel, Titel) && Tools.Gleich(s.Reiter,Reiter)) {
					return s;
				}
			}
			var rv = NewItem<IDatenSpalte>();
			rv.Nummer = Nummer;
			rv.Spalte = Spalte;
			rv.Titel = Titel;
			rv.Reiter = Reiter;
			rv.Bereich = Bereich;
			rv.DatenSpeichern(this);
			ReloadDatenSpalten();
			return rv;
		}
		/// <summary>
		/// Liefert ein Torbetro-Objekt vom gesuchten Typ zu der internen ID oder null.
		/// </summary>
		/// <param name="id">Interne ID</param>
		/// <param name="nullOnZero">Wenn die ID leer ist, wird null zurück gegeben.</param>
		/// <param name="checkID">Die ID gegen den Datenbestand prüfen, aber erst einlesen.</param>
		/// <param name="isNew">Bei true wird Enable_Audit() ausgeführt, falls der Typ von [DBExplode(Audit=true)] markiert wird.</param>
		/// <param name="checkReload">Das Reload von Änderungen am gleichen Objekt zulassen.</param>
		public T GetItem<T>(int id, bool nullOnZero = true, bool checkID = false, bool isNew = false, bool checkReload = true) where T : IDBObjekt {
			return (T)GetItem(typeof(T), id, nullOnZero, checkID, isNew, checkReload);
		}

		/// <summary>
		/// Liefert ein Torbetro-Objekt vom gesuchten Typ - immer - zu der internen ID 0.
		/// </summary>
		/// <returns>Das Ergebnis</returns>
		public T DummyItem<T>() where T : IDBObjekt {
			return (T)Activator.CreateInstance(DBObjekt.GetInstType(typeof(T)), new object[] { 0 });
		}
		/// <summary>
		/// Liefert ein Torbetro-Objekt vom gesuchten Typ zu der internen ID oder null.
		/// </summary>
		/// <param name="id">Interne ID</param>
		/// <param name="NullOnZero">Wenn die ID leer ist, wird null zurück gegeben.</param>
		/// <param name="CheckID">Die ID gegen den Datenbestand prüfen, aber erst einlesen.</param>
		/// <param name="isNew">Bei true wird Enable_Audit() ausgeführt, falls der Typ von [DBExplode(Audit=true)] markiert wird.</param>
		/// <param name="checkReload">Das Reload von Änderungen am gleichen Objekt zulassen.</param>
		public IDBObjekt GetItem(Type T, int id, bool NullOnZero = true, bool CheckID = false, bool isNew = false, bool checkReload = true) {
			if (id <= 0 && NullOnZero) {
				return null;
			}
			Type iT = DBObjekt.GetInstType(T);
			GetDB();
			try {
				var idx = Tuple.Create(iT, id);
				if (pool.oCache.TryGetValue(idx, out IDBObjekt rv)) {
					rv.CheckReload(this);
				} else if (!CheckID || this.CheckID(DBObjekt.GetTabName(T), id)) {
					rv = (IDBObjekt)Activator.CreateInstance(iT, new object[] { id });
					pool.oCache[idx] = rv;
					rv.Load(this, isNew);
				}
				return rv;
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Liefert eine Liste von Torbetro-Objekten vom angegebenen Typ für die interne Liste der ID's.
		/// </summary>
		/// <param name="id">Liste der Interne ID's</param>
		/// <param name="nullOnZero">Ersetzt die id 0 durch null>.</param>
		/// <param name="checkID">Die einzelnen IDs gegen den Datenbestand prüfen.</param>
		public T[] GetItem<T>(int[] id, bool nullOnZero = true, bool checkID = false) where T : IDBObjekt {
			var lst = new List<T>();
			if (id != null && id.Length > 0) {
				GetDB();
				try {
					foreach (int i in id) {
						var e = GetItem<T>(i, nullOnZero, checkID, false, true);
						if (e != null) {
							lst.Add(e);
						}
					}
				} finally {
					ReleaseDB();
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Überträgt das Ergebnis eines Statements in eine Liste von Objekten.
		/// </summary>
		/// <param name="ps">Das vorbereitete Statement.</param>
		public T[] GetItem<T>(PreparedStatement ps) where T : IDBObjekt {
			GetDB();
			try {
				var lst = new List<T>();
				ps.Execute();
				try {
					var iT = DBObjekt.GetInstType(typeof(T));
					var del = HatLoeschMarkierung(iT);
					var i = ps.ColCount() - 1;
					while (ps.Fetch()) {
						var id = ps.GetValInt(0);
						var idx = Tuple.Create(iT, id);
						if (!pool.oCache.TryGetValue(idx, out IDBObjekt item)) {
							item = (T)Activator.CreateInstance(iT, new object[] { 0 });
							pool.oCache[idx] = item;
						}
						(item as DBObjekt).Load(this, ps);
						if (del) {
							item.LoeschMarkierung = ps.GetValDateNull(i);
						}
						lst.Add((T)item);
					}
				} finally {
					ps.CloseCursor();
				}
				return lst.ToArray();
			} finally {
				ReleaseDB();
			}
		}

		public bool SetPasswort(string altesPasswort, string neuesPasswort) {
			string stc, psw;
			if (UserID > 0) {
				//prüft, daß ggf. das alte Passwort stimmt!
				if (altesPasswort != null && !CheckPasswort(altesPasswort)) {
					return false;
				}
				GetDB();
				try {
					Tools.GetPassHash(neuesPasswort, out psw, out stc);
					var ps = GetPrepared("UPDATE Personen SET PassAdd=?,PassHash=? WHERE id=?");
					ps.SetParam(0, stc);
					ps.SetParam(1, psw);
					ps.SetParam(2, UserID);
					ps.Execute();
					return true;
				} finally {
					ReleaseDB();
				}
			}
			return false;
		}

		public bool CheckPasswort(string Passwort) {
			if (UserID > 0) {
				if (OnePass != null) {
					if (OnePass == Passwort) {
						return true;
					}
				}
				GetDB();
				try {
					var ps = GetPrepared("SELECT PassHash,PassAdd FROM Personen WHERE id=?");
					ps.SetParam(0, UserID);
					ps.Execute();
					try {
						if (ps.Fetch()) {
							var psw = ps.GetValStr(0);
							var stc = ps.GetValStr(1);
							return Tools.CheckPasswort(Passwort, psw, stc);
						}
					} finally {
						ps.CloseCursor();
					}
				} finally {
					ReleaseDB();
				}
			}
			return false;
		}

		/// <summary>
		/// Speichert die Rechte der gegebenen Rolle als globale Beschränkung.
		/// </summary>
		/// <param name="p">Rolle; bei null wird die globale Beschränkung gelöscht.</param>
		public void GlobaleBerechtigungenSpeichern(IRolle p) {
			GetDB();
			try {
				if (p == null) {
					//Alles löschen!
					GetPrepared("DELETE FROM RollenRechte WHERE Rolle=1", false).Execute();
				} else {
					GetPrepared("UPDATE OR INSERT INTO Rollen (id,Name,Beschreibung) VALUES (1,'Globale Beschränkung','Globale Einschränkungen')", false).Execute();
					GetPrepared("DELETE FROM RollenRechte WHERE Rolle=1", false).Execute();
					GetPrepared("INSERT INTO RollenRechte (Rolle,Recht,Wert) SELECT 1,Recht,Wert FROM RollenRechte WHERE Rolle=?")
					.Execute(p.id);
				}
				gRechte = null;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert den Wert des angegebenen Rechtes
		/// </summary>
		public int MaxRecht(Berechtigung b, int MeinWert) {
			if (gRechte == null) {
				gRechte = new Dictionary<Berechtigung, int>();
				GetDB();
				try {
					var ps = GetPrepared("SELECT Recht,Wert FROM RollenRechte WHERE Rolle=1");
					ps.Execute();
					try {
						while (ps.Fetch()) {
							gRechte[(Berechtigung)ps.GetValInt(0)] = ps.GetValInt(1);
						}
					} finally {
						ps.CloseCursor();
					}
				} finally {
					ReleaseDB();
				}
			}
			if (gRechte.TryGetValue(b, out int gw)) {
				return Math.Min(MeinWert, gw);
			}
			return MeinWert;
		}
		/// <summary>
		/// Setzt den Wert einer Umgebungsvariablen.
		/// </summary>
		/// <param name="Name">Enum-Name des Eintrages</param>
		/// <param name="Wert">Systemwert</param>
		public void SetEnv(EnvVal Name, string Wert) {
			EnvCache[Name.ToString().ToUpper()] = Wert;
			GetDB();
			try {
				var st = Name.ToString().ToUpper();
				var ps = GetPrepared("UPDATE OR INSERT INTO TorbetroEnvironment (Name,Wert) VALUES (?,?) MATCHING(Name)");
				ps.SetParam(0, st);
				ps.SetParam(1, Wert);
				ps.Execute();
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Setzt den Wert einer Umgebungsvariablen des derzeit angemeldeten Users.
		/// </summary>
		/// <param name="Name">Enum-Name des Eintrages</param>
		/// <param name="Wert">Systemwert</param>
		public void SetUserEnv(string Name, string Wert) {
			if (UserID == 0) return;
			UsrEnvCache[Name.ToUpper()] = Wert;
			GetDB();
			try {
				var st = Name.ToUpper();
				var ps = GetPrepared("UPDATE OR INSERT INTO UserEnvironment (Person,Name,Wert) VALUES (?,?,?) MATCHING(Person,Name)");
				ps.SetParam(0, UserID);
				ps.SetParam(1, st);
				ps.SetParam(2, Wert);
				ps.Execute();
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Löscht einen Eintrag.
		/// </summary>
		/// <param name="Name">Enum-Name des Eintrages</param>
		public void KillUserEnv(EnvVal Name) {
			var iName = Name.ToString().ToUpper();
			UsrEnvCache.Remove(iName);
			GetDB();
			try {
				var ps = GetPrepared("DELETE FROM UserEnvironment WHERE Name=?");
				ps.Execute(iName);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Setzt den Wert einer Umgebungsvariablen des derzeit angemeldeten Users.
		/// </summary>
		/// <param name="Name">Enum-Name des Eintrages</param>
		/// <param name="Wert">Systemwert</param>
		public void SetUserEnv(EnvVal Name, string Wert) {
			SetUserEnv(Name.ToString(), Wert);
		}

		/// <summary>
		/// Setzt den Wert einer Platzhalterdefinition.
		/// </summary>
		/// <param name="Name">Enum-Name des Platzhalters</param>
		/// <param name="Wert">Formatwert des Platzhalters</param>
		public void SetUserPl(string Name, string Wert) {
			GetDB();
			try {
				var st = Name.ToString().ToUpper();
				var ps = GetPrepared("UPDATE OR INSERT INTO UserPlatzhalter (Person,Name,Wert) VALUES (?,?,?) MATCHING(Person,Name)");
				ps.SetParam(0, UserID);
				ps.SetParam(1, st);
				ps.SetParam(2, Wert);
				ps.Execute();
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Macht eine dynamische Spalte für alle Benutzer sichtbar
		/// </summary>
		public void SpalteSichtbar(DynBereiche dBereich, string fName) {
			var info = new SpaltenInfo(this, dBereich,0);
			var s = info.fInfo(fName).Nummer.ToString();
			AddEnv(info.ev(EnvVal.SpaltenNamen), s);
			AddEnv(info.ev(EnvVal.SpaltenFamilienNamen), s);
		}
		/// <summary>
		/// Fügt dem Benutzer eine neue Sichtbare Spalte hinzu.
		/// </summary>
		private void AddEnv(EnvVal vName, string nr) {
			GetDB();
			try {
				var ps = GetPrepared("SELECT Wert,Person FROM UserEnvironment WHERE Name=?");
				ps.Execute(vName.ToString().ToUpper());
				//Erweiterung aller, die es schon gibt
				while (ps.Fetch()) {
					var wert = ps.GetValString(0);
					var prs = ps.GetValInt(1);
					if (!string.IsNullOrWhiteSpace(wert) && !wert.Vor("|", true).Split(',').Contains(nr)) {
						var ups = GetPrepared("UPDATE UserEnvironment SET Wert=? WHERE Name=? AND Person=?");
						ups.Execute(nr + "," + wert, vName.ToString().ToUpper(), prs);
						UsrEnvLoadTime = new DateTime();
					}
				}
				//Auf evtl. neue ergänzen
				var glb = GetEnv(vName);
				if (!string.IsNullOrWhiteSpace(glb) && !glb.Vor("|", true).Split(',').Contains(nr)) {
					SetEnv(vName, nr + "," + glb);
				}
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liest globale Umgebungsvariablen.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		/// <param name="Default">Default-Wert der Umgebungsvariablen</param>
		/// <returns>Die Umgebungsvariable oder der Default wenn nicht definiert.</returns>
		public string GetEnv(EnvVal Name, string Default = "") {
			if (EnvLoadTime.AddSeconds(ReloadTime) < DateTime.Now) {
				GetDB();
				try {
					EnvCache.Clear();
					var ps = GetPrepared("SELECT Name,Wert FROM TorbetroEnvironment");
					var os = ps.mDoSQL(out int vAnz, out int fAnz);
					var p = 0;
					for (int i = 0; i < vAnz; i++) {
						EnvCache[(os[p] as string)?.ToUpper()] = os[p + 1] as string;
						p += fAnz;
					}
				} finally {
					ReleaseDB();
				}
				EnvLoadTime = DateTime.Now;

			}
			return EnvCache[Name.ToString().ToUpper()] ?? Default;
		}
		/// <summary>
		/// Liest boolsche globale Umgebungsvariablen.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		/// <param name="Default">Default-Wert der Umgebungsvariablen</param>
		/// <returns>Die Umgebungsvariable oder der Default wenn nicht definiert.</returns>
		public bool GetEnvBool(EnvVal Name, bool Default = false) {
			return Tools.GetBool(GetEnv(Name), Default);
		}
		/// <summary>
		/// Liest int globale Umgebungsvariablen.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		/// <param name="Default">Default-Wert der Umgebungsvariablen</param>
		/// <returns>Die Umgebungsvariable oder der Default wenn nicht definiert.</returns>
		public int GetEnvInt(EnvVal Name, int Default = 0) {
			return Tools.GetInt(GetEnv(Name), Default);
		}
		/// <summary>
		/// Liefert einen Setter für eine globale Umgebungsvariable.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		public SetzbareVariable<string> GetEnvSetter(EnvVal Name) {
			return new EnvSetter(this, Name);
		}
		/// <summary>
		/// Eine von einem User abhängige globale Sonderkonfiguration zurückgeben.
		/// </summary>
		public SetzbareVariable<string> GetUserEnvSetter(EnvVal Name) {
			return new UserEnvSetter(this, Name);
		}
		/// <summary>
		/// Liefert einen Setter für eine boolsche globale Umgebungsvariable.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		public SetzbareVariable<bool> GetBoolEnvSetter(EnvVal Name) {
			return new SetzbareBoolVariable(GetEnvSetter(Name));
		}
		/// <summary>
		/// Eine von einem User abhängige Umgebungsbool zurückgeben.
		/// </summary>
		public SetzbareVariable<bool> GetBoolUserEnvSetter(EnvVal Name) {
			return new SetzbareBoolVariable(GetUserEnvSetter(Name));
		}
		/// <summary>
		/// Liest Umgebungsvariablen des angemeldeten Users.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		/// <param name="Default">Default-Wert der Umgebungsvariablen</param>
		/// <returns>Die Umgebungsvariable oder der Default wenn nicht definiert.</returns>
		public string GetUserEnv(string Name, string Default = "") {
			if (UsrEnvLoadTime.AddSeconds(ReloadTime) < DateTime.Now) {
				GetDB();
				try {
					UsrEnvCache.Clear();
					var ps = GetPrepared("SELECT Name,Wert FROM UserEnvironment WHERE Person=?");
					ps.SetParam(0, UserID);
					var os = ps.mDoSQL(out int vAnz, out int fAnz);
					var p = 0;
					for (int i = 0; i < vAnz; i++) {
						UsrEnvCache[(os[p] as string)?.ToUpper()] = os[p + 1] as string;
						p += fAnz;
					}
				} finally {
					ReleaseDB();
				}
				UsrEnvLoadTime = DateTime.Now;
			}
			return UsrEnvCache[Name.ToUpper()] ?? Default;
		}
		/// <summary>
		/// Liest Umgebungsvariablen des angemeldeten Users.
		/// </summary>
		/// <param name="Name">Name der Umgebungsvariablen</param>
		/// <param name="Default">Default-Wert der Umgebungsvariablen</param>
		/// <returns>Die Umgebungsvariable oder der Default wenn nicht definiert.</returns>
		public string GetUserEnv(EnvVal Name, string Default = "") {
			return GetUserEnv(Name.ToString(), Default);
		}
		/// <summary>
		/// Liest boolsche von einem User abhängende globale Sonderkonfigurationen.
		/// </summary>
		public bool GetUserEnvBool(EnvVal Name, bool Default = false) {
			return Tools.GetBool(GetUserEnv(Name.ToString()), Default);
		}
		/// <summary>
		/// Liest int von einem User abhängende globale Sonderkonfigurationen.
		/// </summary>
		public int GetUserEnvInt(EnvVal Name, int Default = 0) {
			return Tools.GetInt(GetUserEnv(Name.ToString()), Default);
		}
		/// <summary>
		/// Liest User-Setzbare-Platzhalter.
		/// </summary>
		/// <param name="Name">Name des Placehalter-Systemwertes</param>
		/// <param name="Default">Default-Wert der Umgebungsvariablen</param>
		/// <returns>Das Format oder der Default wenn nicht definiert.</returns>
		public string GetUserPl(string Name, string Default = "") {
			GetDB();
			try {
				var ps = GetPrepared("SELECT Wert FROM UserPlatzhalter WHERE Name=? AND Person=?");
				ps.SetParam(0, Name.ToString().ToUpper());
				ps.SetParam(1, UserID);
				return ps.DoSQL(Default);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>
		/// Drucken einer bestimmten Seite.
		/// </summary>
		public byte[] GetAusdruck(DruckBefehl cmd, string dOpts, string fName, IFormular form, params object[] opt) {
			using (var d = new DruckSystem.DruckAusgabe()) {
				d.dOpt = new DruckSystem.DruckOptionen();
				d.dOpt.PutString(dOpts);
				if (!string.IsNullOrWhiteSpace(fName)) {
					d.dOpt.ExportName = fName;
					d.dOpt.ExportVerfügbar = true;
				}
				GetDB();
				try {
					switch (cmd) {
					case DruckBefehl.Vorgänge: return Ausdrucke.Vorgaenge(d, this, (IAntrag[])opt[0]);
					case DruckBefehl.Belegung: return Ausdrucke.Belegung(d, this, Tools.GetInt(opt[0]), (IUnterkunft[])opt[1]);
					case DruckBefehl.BelegungKompakt: return Ausdrucke.BelegungKompakt(d, this, Tools.GetInt(opt[0]), (IUnterkunft[])opt[1], Tools.GetBool(opt[2]), Tools.GetBool(opt[3]), Tools.GetDate(opt[4]));
					case DruckBefehl.Belegungsliste:
						return Ausdrucke.Belegungsliste(d, this, form,
								(IUnterkunft[])opt[0], (bool)opt[1], (DateTime)opt[2],
								Tools.GetBool(opt[3]), Tools.GetBool(opt[4]), Tools.GetBool(opt[5]), Tools.GetBool(opt[6]), Tools.GetDouble(opt[7]));
					case DruckBefehl.Sprachinteressen: return Ausdrucke.SprachInteressen(d, this);
					case DruckBefehl.Sprachkursbedarf: return Ausdrucke.SprachKursBedarf(d, this, Tools.GetBool(opt[0]));
					case DruckBefehl.WerImKurs: return Ausdrucke.WerImKurs(d, this, (IUnterkunft[])opt);
					case DruckBefehl.FehlBeleger: return Ausdrucke.FehlBeleger(d, this, (string[])opt[0], (IUnterkunft[])opt[1]);
					case DruckBefehl.KontrollListe: return Ausdrucke.KontrollListe(d, this, (IUnterkunft[])opt[0]);
					case DruckBefehl.AuslaufendeUnterkünfte: return Ausdrucke.AuslaufendeUnterkünfte(d, this);
					case DruckBefehl.BelegungsTage: return Ausdrucke.BelegungsTage(d, this, (DateTime)opt[0], (DateTime)opt[1], (bool)opt[2], (bool)opt[3], (bool)opt[4], (bool)opt[5], (bool)opt[6], (IUnterkunft[])opt[7]);
					case DruckBefehl.HaftungsFälle: return Ausdrucke.HaftungsFälle(d, this, (DateTime)opt[0], (DateTime)opt[1], (bool)opt[2], (IUnterkunft[])opt[3]);
					case DruckBefehl.UnterbringungsHistorie: return Ausdrucke.UnterbringungsHistorie(d, this, (IFluechtling[])opt[0]);
					case DruckBefehl.MitbewohnerÜbersicht: return Ausdrucke.MitbewohnerÜbersicht(d, this, (IFluechtling[])opt[0]);
					case DruckBefehl.EtagenPläne: return Ausdrucke.EtagenPlaene(d, this, (IUnterkunft[])opt[0]);
					case DruckBefehl.RaumListe: return Ausdrucke.RaumListe(d, this, (IUnterkunft[])opt[0]);
					case DruckBefehl.ZählerStände: return Ausdrucke.ZählerStände(d, this, (IUnterkunft[])opt[0]);
					case DruckBefehl.Anwesenheit: return Ausdrucke.Anwesenheit(d, this, (IKurs)opt[0], (int)opt[1]);
					case DruckBefehl.Statistik: return Ausdrucke.Statistik(d, this,
							(string[])opt[0], (string[])opt[1], (DateTime)opt[2], (string)opt[3]);
					case DruckBefehl.Gespräche: return Ausdrucke.Gespraeche(d, this, (IAnmerkung[])opt);
					case DruckBefehl.BestellListe: return Ausdrucke.BestellListe(d, this);
					case DruckBefehl.FälligePrüfungen: return Ausdrucke.FälligePrüfungen(d, this, (string[])opt);
					case DruckBefehl.LagerÜbersicht: return Ausdrucke.LagerÜbersicht(d, this, (IMaterialLager[])opt);
					case DruckBefehl.FlüchtlingMaterial: return Ausdrucke.FlüchtlingMaterial(d, this, (IFluechtling)opt[0], (bool)opt[1]);
					case DruckBefehl.TeilnehmerListe: return Ausdrucke.TeilnehmerListe(d, this, (IKurs)opt[0]);
					case DruckBefehl.GesprächsStatistik: return Ausdrucke.GesprächsStatistik(d, this, (DateTime)opt[0], (DateTime)opt[1], (bool)opt[2], (bool)opt[3], (string[])opt[4]);
					case DruckBefehl.LetzterKontakt: return Ausdrucke.LetzterKontakt(d, this, (DateTime)opt[0]);
					case DruckBefehl.MaterialVerbleib: return Ausdrucke.MaterialVerbleib(d, this, ((List<IMaterialArt>)opt[0]).ToArray());
					case DruckBefehl.Checklisten: return Ausdrucke.Checklisten(d, this, (ICheckListInstanz[])opt);
					}
				} finally {
					ReleaseDB();
				}
			}
			return null;
		}

		/// <summary>
		/// Compiliert ein Package und liefert ggf. die Fehlermeldungen
		/// </summary>
		public string CompileCode(string cs) {
			if (!string.IsNullOrWhiteSpace(cs)) {
				if (pBerechnung == null) {
					pBerechnung = new PlatzhalterBerechnung();
				}
				return pBerechnung.Compile(cs);
			}
			return "";
		}
		/// <summary>
		/// Compiliert ein Package für das Generieren der Druckplatzhalter und führt es aus
		/// </summary>
		public void RunCode(string cs, List<DruckPlatzhalter> Platzhalter) {
			if (!string.IsNullOrWhiteSpace(cs)) {
				if (pBerechnung == null) {
					pBerechnung = new PlatzhalterBerechnung();
				}
				pBerechnung.Compile(cs);
				pBerechnung.Run(this, Platzhalter);
			}
		}

		/// <summary>
		/// Liefert wahr, wenn am Datenbankserver der Mailversender aktiv ist.
		/// </summary>
		public bool MailEnabled() {
			var mdt = DBTools.Cfg.mdt as DBTools.MandantenverwaltungMehrereMandanten;
			var db = mdt.MainDB;
			var ist = Tools.GetDateNull(mdt.GetEnv("IsMailHost"));
			if (!ist.HasValue || ist.Value < DateTime.Today.AddDays(-2)) {
				if (ist.HasValue) {
					Tools.DoLogMsg(string.Format("Mailversender am Server wurde letztmalig am {0} gestartet", Tools.Date2Str(ist)));
				} else {
					Tools.DoLogMsg("Kein Mailversender am Server");
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Sendet eine Mail aus der Datenbank.
		/// </summary>
		public void SendMailTemplate(string Absender, string[] Empfaenger, 
			string Template, string AngepassterText, SDict<string, object> idx, params MailAnhang[] dateien) {
			if (Empfaenger == null || Empfaenger.Length == 0) {
				return;
			}
			var mitFilter = false;
			foreach (var e in Empfaenger) {
				mitFilter |= !string.IsNullOrWhiteSpace(e);
			}
			if (!mitFilter) {
				return;
			}
			var form = FindFormular(Template, null, FormularArt.Email);
			var plh = new List<DruckPlatzhalter>();
			plh.AddRange(GetPlatzhalter(FormularArt.Email, Template, idx, null, null, false, 0));
			if (form != null) { 
				RunCode(form.AktCode(), plh);
			}
			var sb = new StringBuilder();
			var fsb = new StringBuilder();
			var memo = AngepassterText ?? form?.AktDef();
			if (memo != null) {
				var ersteZeile = true;
				foreach (var l in memo.Split('\n', '\r')) {
					if (ersteZeile) {
						fsb.Append(l);
						ersteZeile = false;
					} else {
						sb.AppendLine(l);
					}
				}
			} else {
				fsb.AppendFormat("Mailtemplate '{0}' fehlt", Template);
				foreach (var ph in plh) {
					sb.AppendFormat("{0}: {1}\n", ph.Name, ph.Wert);
				}
			}
			foreach (var ph in plh) {
				var nName = string.Format("<{0}>", ph.Name);
				sb.Replace(nName, ph.Wert);
				fsb.Replace(nName, ph.Wert);
			}
			var phl = new Regex("<[^> \n\r\t]+>");
			SendMailText(Absender, Empfaenger, phl.Replace(fsb.ToString(), ""), phl.Replace(sb.ToString(), ""), dateien);
		}

		public void SendMailText(string absender, string[] empfaenger, string betreff, string text, params MailAnhang[] dateien) {
			var abs = absender ?? GetEnv(EnvVal.SMTPAbsender);
			var mitFilter = false;
			for (int i = empfaenger.Length - 1; i >= 0; --i) {
				if (empfaenger[i] != null) empfaenger[i] = empfaenger[i].Trim();
				if (!string.IsNullOrWhiteSpace(empfaenger[i]) && empfaenger[i].IsEMail()) {
					mitFilter = true;
					Cfg.LogMsg("Empfänger: {0}", empfaenger[i]);
				} else {
					empfaenger[i] = null;
				}
			}
			if (!mitFilter) {
				return;
			}
			var mdt = DBTools.Cfg.mdt as DBTools.MandantenverwaltungMehrereMandanten;
			var db = mdt.MainDB;
			if (!MailEnabled()) {
				throw new Exception(@"Über den Datenbankserver können keine Mails versendet werden");
			}
			db.BeginTrans();
			try {
				using (var rs = db.OpenRecordset("SELECT * FROM MailOut WHERE id<0")) {
					rs.AddNew();
					rs.SetField("SMTP_Host", GetEnv(EnvVal.SMTPServer));
					rs.SetField("SMTP_Login", GetEnv(EnvVal.SMTPLogin));
					rs.SetField("SMTP_Pass", GetEnv(EnvVal.SMTPPasswort));
					rs.SetField("SMTP_Encrypt", Tools.GetBool(GetEnv(EnvVal.SMTPEncrypt)));
					rs.SetField("Betreff", betreff);
					rs.SetField("Absender", abs);
					rs.SetField("AbsenderFix", absender != null);
					rs.SetField("Mandant", pool.getMandant());
					rs.SetField("Body", db.PutBlob(text, true));
					rs.Update();
					using (var ps1 = db.CreatePrepared("INSERT INTO MailEmpfaenger (Mail,Empfaenger) VALUES (?,?)", true)) {
						foreach (var e in empfaenger) {
							ps1.Execute(rs.Bookmark, e);
						}
						if (dateien != null && dateien.Length>0) {
							using (var ps2 = db.CreatePrepared("INSERT INTO MailAnhaenge (Mail,ContentType,FileName,Content) VALUES (?,?,?,?)", true)) {
								for (int i = 0; i < dateien.Length; i++) {
									var d = dateien[i];
									string fil;
									if (d.Daten != null) { 
											fil = db.PutBlob(d.Daten, true);
									} else { 
											fil = db.LoadBLOB(d.Dateiname, true);
									}
									string CT = "application/" + d.Name.GetExtension().ToLower();
									ps2.Execute(rs.Bookmark, CT, d.Name, fil);
								}
							}
						}
						db.Commit(true);
					}
				}
			} finally {
				db.Rollback();
			}
		}

		public IImportHelper GetImportHelper(ImportBereich bereich) {
			switch (bereich) {
			case ImportBereich.Flüchtling:
				return new TImportHelperFlüchtlinge(this);
			case ImportBereich.Unterkunft:
				return new TImportHelperUnterkünfte(this);
			default:
				return null;
			}
		}
		//Suche die Platzhalter, die zu einem Objekt und ggf. seinen Sub-Zugriffen passen.
		public DruckPlatzhalter[] GetPlatzhalter(FormularArt fArt, string fName, SDict<string, object> idx, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies, int laufendeNummer) {
			var lst = new List<DruckPlatzhalter>();
			lst.Add(DruckPlatzhalter.Create("SV_Name", GetEnv(EnvVal.SV_Name)));
			lst.Add(DruckPlatzhalter.Create("SV_Straße", GetEnv(EnvVal.SV_Strasse)));
			lst.Add(DruckPlatzhalter.Create("SV_PLZ", GetEnv(EnvVal.SV_Plz)));
			lst.Add(DruckPlatzhalter.Create("SV_Ort", GetEnv(EnvVal.SV_Ort)));
			lst.Add(DruckPlatzhalter.Create("SV_Kürzel", GetEnv(EnvVal.SV_Kuerzel)));
			lst.Add(DruckPlatzhalter.Create("Stichtag", Tools.ShortDate(Stichtag)));
			var ich = EigenePersonendaten();
			if (ich != null) {
				lst.AddRange(ich.GetPlatzhalter(this, "SB_", Stichtag, pIndex, dummies));
			}
			if (fArt == FormularArt.Dokument) {
				lst.Add(DruckPlatzhalter.Create("LaufendeNummer", laufendeNummer.ToString()));
				var fin = idx["fin"] as IFinanz;
				if (fin != null) {
					lst.AddRange(fin.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
				} else {
					var uhk = idx["ukh"] as IUnterkunftHaftungsFall;
					if (uhk != null) {
						lst.AddRange(uhk.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					} else {
						var fl = idx["fl"] as IFluechtling;
						if (fl != null) {
							var fu = idx["fu"] as IUnterbringung;
							if (fu != null) {
								lst.AddRange(fu.GetPlatzhalter(this, "U_", Stichtag, pIndex, dummies));
							}
							lst.AddRange(fl.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
							AddFlüchtlingsGrunddaten(fl,lst,Stichtag,pIndex, dummies);
						} else {
							var dfl = DummyItem<IFluechtling>();
							lst.AddRange(dfl.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
							AddFlüchtlingsGrunddaten(dfl, lst, Stichtag, pIndex, dummies);
						}
					}
				}
			} else if (fArt == FormularArt.Sollstellung) {
				var soll = Get<ISollStellung>(idx["soll"]);
				lst.AddRange(soll.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
			} else if (fArt == FormularArt.Tabelle) {
				var fl = Get<IFluechtling>(idx["fl"]);
				AddFlüchtlingsGrunddaten(fl, lst, Stichtag, pIndex, dummies);
				if (dummies) {
					var ma = DummyItem<IAdresse>();
					lst.AddRange(ma.GetPlatzhalter(this, "A_", Stichtag, pIndex, dummies));
					lst.AddRange(ma.GetPlatzhalter(this, "A#_", Stichtag, pIndex, dummies));
				} else {
					for (int n = Tools.GetInt(idx["MaxAdr"]), i = 1; i <= n; i++) {
						var ma = idx[String.Format("Adr_{0}", i)] as IAdresse;
						if (ma != null) {
							lst.AddRange(ma.GetPlatzhalter(this, string.Format("A{0}_", i == 1 ? "" : i.ToString()), Stichtag, pIndex, dummies));
						}
					}
				}
			} else if (fArt == FormularArt.Zimmer) {
				var ra = Get<IUnterkunftRaum>(idx["ra"]);
				lst.AddRange(ra.GetPlatzhalter(this, "R_", Stichtag, pIndex, dummies));
				lst.AddRange((ra.Unterkunft ?? DummyItem<IUnterkunft>()).GetPlatzhalter(this, "U_", Stichtag, pIndex, dummies));
				if (dummies) {
					lst.AddRange(DummyItem<IFluechtling>().GetPlatzhalter(this, "BEW_#_", Stichtag, pIndex, dummies));
				} else {
					var bew = ra.GetBewohner(this, true, true, Stichtag);
					int c = 0;
					foreach (var b in bew) {
						c++;
						lst.AddRange(b.GetPlatzhalter(this, string.Format("BEW_{0}_", c), Stichtag, pIndex, dummies));
					}
					lst.Add(DruckPlatzhalter.Create("BEW_Personen", bew.Length.ToString()));
				}
				if (dummies) {
					var ma = DummyItem<IAdresse>();
					lst.AddRange(ma.GetPlatzhalter(this, "A_", Stichtag, pIndex, dummies));
					lst.AddRange(ma.GetPlatzhalter(this, "A#_", Stichtag, pIndex, dummies));
				} else {
					for (int n = Tools.GetInt(idx["MaxAdr"]), i = 1; i <= n; i++) {
						var ma = idx[String.Format("Adr_{0}", i)] as IAdresse;
						if (ma != null) {
							lst.AddRange(ma.GetPlatzhalter(this, string.Format("A{0}_",i == 1 ? "" : i.ToString(), pIndex), Stichtag, pIndex, dummies));
						}
					}
				}
			} else if (fArt == FormularArt.Unterkunft) {
				var uk = Get<IUnterkunft>(idx["uk"]);
				lst.AddRange(uk.GetPlatzhalter(this, "U_", Stichtag, pIndex, dummies));
				if (dummies) {
					lst.AddRange(DummyItem<IFluechtling>().GetPlatzhalter(this, "BEW_#_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("BEW_Personen", "0"));
				} else {
					var bew = uk.GetFluechtlinge(this,Stichtag??DateTime.Today);
					int c = 0;
					foreach (var b in bew) {
						c++;
						lst.AddRange(b.GetPlatzhalter(this, string.Format("BEW_{0}_", c), Stichtag, pIndex, dummies));
					}
					lst.Add(DruckPlatzhalter.Create("BEW_Personen", bew.Length.ToString()));
				}
				if (dummies) {
					var ma = DummyItem<IAdresse>();
					lst.AddRange(ma.GetPlatzhalter(this, "A_", Stichtag, pIndex, dummies));
					lst.AddRange(ma.GetPlatzhalter(this, "A#_", Stichtag, pIndex, dummies));
				} else {
					for (int n = Tools.GetInt(idx["MaxAdr"]), i = 1; i <= n; i++) {
						var ma = idx[String.Format("Adr_{0}", i)] as IAdresse;
						if (ma != null) {
							lst.AddRange(ma.GetPlatzhalter(this, string.Format("A{0}_", i == 1 ? "" : i.ToString()), Stichtag, pIndex, dummies));
						}
					}
				}
			} else if (fArt == FormularArt.Schreiben) {
				switch (fName) {
				case "AbmeldungSprachkurs":
				case "EinladungSprachkurs":
					lst.AddRange(Get<IFluechtlingKurs>(idx["kt"]).GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					break;
				case "StornierungSprachkurs":
					lst.AddRange(Get<IFluechtlingKurs>(idx["kt"]).GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Anmerkung",idx["Anmerkung"]));
					break;
				case "EinladungSprachtest":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("SP_Ort", idx["Ort"]));
					lst.Add(DruckPlatzhalter.Create("SP_Datum", Tools.ShortDate(Tools.GetDateNull(idx["Datum"]))));
					lst.Add(DruckPlatzhalter.Create("SP_Anfang", Tools.ShortTime(Tools.GetDateNull(idx["Anfang"]))));
					lst.Add(DruckPlatzhalter.Create("SP_Ende", Tools.ShortTime(Tools.GetDateNull(idx["Ende"]))));
					break;
				case "Finanzübersicht alle":
				case "Finanzübersicht":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Titel", idx["Titel"]));
					break;
				case "Unterbringung Wechsel":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uAlt"]).GetPlatzhalter(this, "Alt_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uNeu"]).GetPlatzhalter(this, "Neu_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					break;
				case "Unterbringung Neu":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uNeu"]).GetPlatzhalter(this, "Neu_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					break;
				case "Unterbringung Ende":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uAlt"]).GetPlatzhalter(this, "Alt_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Kurse", idx["Kurse"]));
					lst.Add(DruckPlatzhalter.Create("KurseFortsetzen", Tools.GetBool(idx["KurseFortsetzen"]) ? "ja" : "nein"));
					lst.Add(DruckPlatzhalter.Create("Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					break;
				case "Gebührenbescheid":
				case "Gebührenbescheid Einweisung":
				case "Gebührenbescheid Abschluss":
				case "Sollstellungsbeleg":
				case "Sollstellungsstornobeleg":
					var fl = Get<IFluechtling>(idx["fl"]);
					var flm = AddFlüchtlingsGrunddaten(fl, lst, Stichtag, pIndex, dummies);
					var ub = Get<IUnterbringung>(idx["ub"]);
					lst.AddRange(ub.GetPlatzhalter(this, "U_", Stichtag, pIndex, dummies));
					if (dummies) {
						foreach (var bt in GetWerteliste((int)Wertelisten.BetriebskostenArten).GetWerte(this)) {
							lst.Add(DruckPlatzhalter.Create(String.Format("BK_{0}", bt.Wert), ""));

						}
					} else {
						var bks = ub.Unterkunft?.GetBetriebskosten(this, Tools.GetDateNull(idx["dVon"]), Tools.GetDateNull(idx["dBis"]), 
									null, ub.Raum?.WohnEinheit, ub.Raum);
						if (bks != null) {
							foreach (var bt in bks) {
								lst.Add(DruckPlatzhalter.Create(String.Format("BK_{0}", bt.Art), Tools.Euro(bt.Betrag)));
							}
						}
					}
					if (dummies) {
						lst.Add(DruckPlatzhalter.Create("POS_#_Titel", ""));
						lst.Add(DruckPlatzhalter.Create("POS_#_Betrag", ""));
						lst.Add(DruckPlatzhalter.Create("POS_#_Anteilig", ""));
						lst.Add(DruckPlatzhalter.Create("POS_#_Anzahl", ""));
						lst.Add(DruckPlatzhalter.Create("POS_#_#_Betrag", ""));
						var gebArten = new Set<string>();
						var ordn = GetGebührenOrdnung(Stichtag??DateTime.Today);
						if (ordn != null) { 
							foreach (var pos in ordn.GetBescheidPositionen(this)) {
								gebArten.Add(pos.Name);
							}
						}
						foreach (var ga in gebArten) {
							lst.Add(DruckPlatzhalter.Create("POS_"+ga+"_Betrag", ""));
							lst.Add(DruckPlatzhalter.Create("POS_"+ga+"_Anteilig", ""));
						}

					} else {
						var ma = Tools.GetInt(idx["MaxPos"]);
						int c;
						for (int i = 1; i <= ma; i++) {
							var ga = idx[String.Format("Titel_{0}", i)];
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_Titel", i), ga));
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_Betrag", i), Tools.Euro(idx[String.Format("Betrag_{0}", i)])));
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_Anteilig", i), Tools.Euro(idx[String.Format("Anteilig_{0}", i)])));
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_Betrag", ga), Tools.Euro(idx[String.Format("Betrag_{0}", i)])));
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_Anteilig", ga), Tools.Euro(idx[String.Format("Anteilig_{0}", i)])));
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_Anzahl", i), idx[String.Format("Anzahl_{0}", i)]));
							c = 0;
							lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_{1}_Betrag", i, c++), Tools.Euro(idx[String.Format("PB_{0}_{1}", fl.id, ga)])));
							if (flm != null) {
								foreach (var fm in flm) {
									if (fm.Fluechtling != fl) {
										lst.Add(DruckPlatzhalter.Create(String.Format("POS_{0}_{1}_Betrag", i, c++), Tools.Euro(idx[String.Format("PB_{0}_{1}", fm.Fluechtling.id, ga)])));
									}
								};
							}
						};
						c = 0;
						lst.Add(DruckPlatzhalter.Create(String.Format("POS_0_{0}_Betrag", c++), Tools.Euro(idx[String.Format("PS_{0}", fl.id)])));
						if (flm != null) {
							foreach (var fm in flm) {
								if (fm.Fluechtling != fl) {
									lst.Add(DruckPlatzhalter.Create(String.Format("POS_0_{0}_Betrag", c++), Tools.Euro(idx[String.Format("PS_{0}", fm.Fluechtling.id)])));
								}
							}
						}
					}
					lst.Add(DruckPlatzhalter.Create("B_Monat", Tools.Euro(idx["Monat"])));
					lst.Add(DruckPlatzhalter.Create("B_MonatIW", Tools.InWorten((int)Math.Truncate(Tools.GetDouble(idx["Monat"])), true)));
					lst.Add(DruckPlatzhalter.Create("B_MonatGesamt", Tools.Euro(idx["MonatGesamt"])));
					lst.Add(DruckPlatzhalter.Create("B_MonatGesamtIW", Tools.InWorten((int)Math.Truncate(Tools.GetDouble(idx["MonatGesamt"])), true)));
					lst.Add(DruckPlatzhalter.Create("B_Personen", idx["Personen"]));
					lst.Add(DruckPlatzhalter.Create("B_Tage", idx["Tage"]));
					lst.Add(DruckPlatzhalter.Create("B_Anteilig", Tools.Euro(idx["Anteilig"])));
					lst.Add(DruckPlatzhalter.Create("B_AnteiligIW", Tools.InWorten((int)Math.Truncate(Tools.GetDouble(idx["Anteilig"])), true)));
					lst.Add(DruckPlatzhalter.Create("B_Datum", idx["Datum"]));
					lst.Add(DruckPlatzhalter.Create("B_BescheidDatum", Tools.Date2Str(Tools.GetDateNull(idx["BescheidDatum"]))));
					lst.Add(DruckPlatzhalter.Create("B_Fläche", Tools.o2s(Tools.Round2(Tools.GetDoubleNull(idx["GesamtFläche"])))));
					lst.Add(DruckPlatzhalter.Create("B_Offen", idx["Offen"]));
					var dVon = Tools.GetDateNull(idx["dVon"]);
					var dBis = Tools.GetDateNull(idx["dBis"]);
					lst.Add(DruckPlatzhalter.Create("B_Von", Tools.Date2Str(dVon)));
					lst.Add(DruckPlatzhalter.Create("B_Jahr", (dVon?.Year)));
					lst.Add(DruckPlatzhalter.Create("B_Bis", Tools.Date2Str(dBis)));
					lst.Add(DruckPlatzhalter.Create("B_TeilMonat", dVon.HasValue && dBis.HasValue && Tools.DatumGleich(dVon, Tools.MonatsAnfang(dVon.Value)) && Tools.DatumGleich(dBis, Tools.MonatsEnde(dBis.Value)) ? "0" : "1"));
					lst.Add(DruckPlatzhalter.Create("B_FolgeMonat", Tools.Date2Str(Tools.MonatsAnfang(Tools.GetDate(idx["dBis"])).AddMonths(1))));
					lst.Add(DruckPlatzhalter.Create("B_Datum_Vorgänger", Tools.Date2Str(Tools.GetDateNull(idx["B_DatumAlt"]))));
					lst.Add(DruckPlatzhalter.Create("B_Betrag_Vorgänger", Tools.Euro(idx["B_BetragAlt"])));
					lst.Add(DruckPlatzhalter.Create("B_Fällig", Tools.Date2Str(Tools.GetDateNull(idx["Fällig"]))));
					lst.Add(DruckPlatzhalter.Create("B_Anreden", idx["Anreden"]));
					lst.Add(DruckPlatzhalter.Create("B_Anreden2", idx["Anreden2"]));
					lst.Add(DruckPlatzhalter.Create("B_AnredenUc", idx["AnredenUc"]));
					lst.Add(DruckPlatzhalter.Create("B_AnredenUc2", idx["AnredenUc2"]));
					lst.Add(DruckPlatzhalter.Create("B_Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("B_FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("B_FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("B_FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					lst.Add(DruckPlatzhalter.Create("B_KassenZeichen", idx["KZeichen"]));
					lst.Add(DruckPlatzhalter.Create("B_KostenTräger", idx["KostenTräger"]));
					if (pIndex == null || pIndex.HatPrefix("UVOR_")) {
						var tag = Tools.GetDateNull(idx["dVon"]) ?? DateTime.Today;
						var gebTag = tag.AddDays(-1);
						var ubOld = (!dummies) ? fl.GetUnterbringung(this, gebTag) : null;
						if (ubOld == null) {
							ubOld = DummyItem<IUnterbringung>();
						}
						lst.AddRange(ubOld.GetPlatzhalter(this, "UVOR_", gebTag, pIndex, dummies));
					}
					break;
				case "TeilnehmerListe":
					var kurs = Get<IKurs>(idx["ku"]);
					lst.AddRange(Get<ITraeger>(kurs.Traeger).GetPlatzhalter(this, "T_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IPerson>(kurs.Dozent).GetPlatzhalter(this, "D_", Stichtag, pIndex, dummies));
					lst.AddRange(kurs.GetPlatzhalter(this, "K_", Stichtag, pIndex, dummies));
					break;
				default:
					break;
				}
			} else if (fArt == FormularArt.Email) {
				switch (fName) {
				case "NeuesPasswort":
					lst.Add(DruckPlatzhalter.Create("EMail", idx["EMail"]));
					lst.Add(DruckPlatzhalter.Create("Passwort", idx["Passwort"]));
					lst.Add(DruckPlatzhalter.Create("Login", idx["Login"]));
					break;
				case "Dokument_Versand":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("DateiListe", idx["DateiListe"]));
					break;
				case "Unterbringung_Wechsel":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uAlt"]).GetPlatzhalter(this, "Alt_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uNeu"]).GetPlatzhalter(this, "Neu_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					break;
				case "Unterbringung_Neu":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IUnterbringung>(idx["uNeu"]).GetPlatzhalter(this, "Neu_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					break;
				case "Betreuung_Wechsel":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IPerson>(idx["Alt"]).GetPlatzhalter(this, "Alt_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IPerson>(idx["Neu"]).GetPlatzhalter(this, "Neu_", Stichtag, pIndex, dummies));
					break;
				case "Betreuung_Neu":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(Get<IPerson>(idx["Neu"]).GetPlatzhalter(this, "Neu_", Stichtag, pIndex, dummies));
					break;
				case "Sprachkurs_Ausschluss":
				case "Sprachkurs_Warnung":
					lst.AddRange(Get<IFluechtlingKurs>(idx["kt"]).GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Anmerkung", idx["Anmerkung"]));
					
					break;
				case "Fortzug_Fortsetzen":
				case "Fortzug":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Kurse", idx["Kurse"]));
					lst.Add(DruckPlatzhalter.Create("Familienmitglieder", idx["FamListe"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUc", idx["FamListeUc"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederGeb", idx["FamListeGeb"]));
					lst.Add(DruckPlatzhalter.Create("FamilienmitgliederUcGeb", idx["FamListeUcGeb"]));
					break;
				case "Sprachkurs_Entfaellt":
				case "SprachkursZuordnung":
					lst.AddRange(Get<IFluechtlingKurs>(idx["kt"]).GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					break;
				case "Sprachkurs_Abbruch":
					lst.AddRange(Get<IFluechtlingKurs>(idx["kt"]).GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Begründung", idx["Begründung"]));
					break;
				case "Sprachkurs_Ausschluss_Antwort":
				case "Sprachkurs_Warnung_Abbruch":
				case "Sprachkurs_Warnung_Fortsetzen":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("Anmerkung", idx["Anmerkung"]));
					lst.Add(DruckPlatzhalter.Create("Antwort", idx["Antwort"]));
					break;
				case "Antrag_Neu":
				case "Antrag_Bearbeitung":
				case "Antrag_Bearbeitung_Storno":
				case "Antrag_Weiterleitung":
					var a = Get<IAntrag>(idx["a"]);
					lst.AddRange((a.Fluechtling ?? new TFluechtling(0)).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					lst.AddRange(a.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					break;
				case "AntragUK_Neu":
				case "AntragUK_Bearbeitung":
				case "AntragUK_Bearbeitung_Storno":
				case "AntragUK_Weiterleitung":
					a = Get<IAntrag>(idx["a"]);
					lst.AddRange((a.Unterkunft ?? new TUnterkunft(0)).GetPlatzhalter(this, "U_", Stichtag, pIndex, dummies));
					lst.AddRange(a.GetPlatzhalter(this, "", Stichtag, pIndex, dummies));
					break;
				case "Material_Bestandswarnung":
					lst.Add(DruckPlatzhalter.Create("Anzahl", idx["cnt"]));
					lst.AddRange(Get<IMaterialArt>(idx["ma"]).GetPlatzhalter(this, "MA_", Stichtag, pIndex, dummies));
					break;
				case "Krankenschein_Versand":
					lst.AddRange(Get<IFluechtling>(idx["fl"]).GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
					break;
				default:
					break;
				}
			}
			//Dubletten entfernen.
			var rv = new Set<string>();
			for (int i=0;i<lst.Count;) {
				var p = lst[i].Name.ToUpper();
				if (rv.Contains(p)) {
					lst.RemoveAt(i);
				} else {
					rv.Add(p);
					++i;
				}
			}
			return lst.ToArray();
		}

		/// <summary>
		/// Liefert die Platzhalter des gewünschten Flüchtlings
		/// </summary>
		private IFamilienMitglied[] AddFlüchtlingsGrunddaten(IFluechtling fl, List<DruckPlatzhalter> lst, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies) {
			lst.AddRange(fl.GetPlatzhalter(this, "F_", Stichtag, pIndex, dummies));
			if (pIndex == null || pIndex.HatPrefix("M_")) {
				if (dummies) {
					lst.AddRange(DummyItem<IMaterialZuordnung>().GetPlatzhalter(this, "M_#_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("M_Anzahl", "0"));
				} else {
					var mz = GetZuordnungen(fl, true, Stichtag);
					int c = 0;
					foreach (var m in mz) {
						lst.AddRange(m.GetPlatzhalter(this, String.Format("M_{0}_", ++c), Stichtag, pIndex, dummies));
					};
					lst.Add(DruckPlatzhalter.Create("M_Anzahl", mz.Length.ToString()));
				}
			}
			IFamilienMitglied[] rv=null;
			if (pIndex == null || pIndex.HatPrefix("FAM_")) {
				if (dummies) {
					lst.AddRange(DummyItem<IFluechtling>().GetPlatzhalter(this, "FAM_#_", Stichtag, pIndex, dummies));
					lst.Add(DruckPlatzhalter.Create("FAM_#_Rolle", ""));
					lst.Add(DruckPlatzhalter.Create("FAM_Personen","0"));
					lst.Add(DruckPlatzhalter.Create("FAM_Erwachsene", "0"));
					lst.Add(DruckPlatzhalter.Create("FAM_Kinder", "0"));
				} else {
					var famKennung = fl.Familie;
					rv = GetFamilie(famKennung, Stichtag ?? DateTime.Today);
					Array.Sort(rv, (f1, f2) => Tools.DatumCompare(f1.Fluechtling.GeburtsDatum, f2.Fluechtling.GeburtsDatum));
					int c = 0;
					lst.AddRange(fl.GetPlatzhalter(this, String.Format("FAM_{0}_", c), Stichtag, pIndex, dummies));
					int erwachsene = 0, kinder = 0;
					foreach (var f in rv) {
						if (fl == f.Fluechtling) {
							lst.Add(DruckPlatzhalter.Create(String.Format("FAM_0_Rolle", c), f.Rolle));
						} else {
							c++;
							lst.AddRange(f.Fluechtling.GetPlatzhalter(this, String.Format("FAM_{0}_", c), Stichtag, pIndex, dummies));
							lst.Add(DruckPlatzhalter.Create(String.Format("FAM_{0}_Rolle", c), f.Rolle));
						}
						if (f.Fluechtling.Alter >= 18) {
							++erwachsene;
						} else {
							++kinder;
						}
					}
					lst.Add(DruckPlatzhalter.Create("FAM_Personen", Math.Max(1, rv.Length).ToString()));
					lst.Add(DruckPlatzhalter.Create("FAM_Erwachsene", erwachsene));
					lst.Add(DruckPlatzhalter.Create("FAM_Kinder", kinder));
				}
			}
			if (pIndex == null || pIndex.HatPrefix("FAMO_")) {
				//Falls es ein Famlienoberhaupt gibt, wird der Name verwendet;
				//sonst die selektierte Person, egal ob Oberhaupt oder nicht.
				var x = GetFamilienOberhaupt(fl?.Familie) ?? fl;
				lst.AddRange(x.GetPlatzhalter(this, "FAMO_", Stichtag, pIndex, dummies));
			}
			if (pIndex == null || pIndex.HatPrefix("BT_")) {
				if (dummies) {
					lst.AddRange(DummyItem<IPerson>().GetPlatzhalter(this, "BT_#_", Stichtag, pIndex, dummies));
				} else {
					int i = 0;
					foreach (var b in fl.GetBetreuer(this)) {
						i++;
						lst.AddRange(b.GetPlatzhalter(this, String.Format("BT_{0}_", i), Stichtag, pIndex, dummies));
					}
				}
			}
			return rv;
		}
		/// <summary>
		/// Sucht das Oberhaupt der gegebenen Familie
		/// </summary>
		public IFluechtling GetFamilienOberhaupt(string fkz) {
			if (string.IsNullOrWhiteSpace(fkz)) {
				return null;
			}
			var lst = GetFamilie(fkz);
			Array.Sort(lst, (f1, f2) => Tools.DatumCompare(f1.Fluechtling.GeburtsDatum, f2.Fluechtling.GeburtsDatum));
			var x = Array.Find(lst, m => m.Oberhaupt)?.Fluechtling;
			if (x == null) {
				x = Array.Find(lst, m => Tools.Gleich(m.Fluechtling.Geschlecht, "m") && m.Fluechtling.Alter >= 18)?.Fluechtling;
				if (x == null) {
					x = Array.Find(lst, m => Tools.Gleich(m.Fluechtling.Geschlecht, "w") && m.Fluechtling.Alter >= 18)?.Fluechtling;
					if (x == null) {
						return null;
					}
				}
			}
			return x;
		}
		/// <summary>
		/// Stellt sicher, daß die gegebene Familie genau ein Oberhaupt hat
		/// </summary>
		public void FixFamilienOberhaupt(IFamilienMitglied[] fl) {
			var x = Array.FindAll(fl, mitglied => mitglied.Oberhaupt);
			if (x.Length != 1) {
				IFluechtling neu=null;
				Array.Sort(fl, (fm1, fm2) => Tools.MultiCompare(Tools.DatumCompare(fm1.Fluechtling.GeburtsDatum, fm2.Fluechtling.GeburtsDatum), Tools.DatumCompare(fm1.Fluechtling.AbgangDatum,fm2.Fluechtling.AbgangDatum)));
				foreach (var f in fl) {
					if (f.Fluechtling.Geschlecht=="m" && f.Fluechtling.Alter >= 18) {
						neu = f.Fluechtling;
						break;
					}
				}
				if (neu == null) {
					neu = fl[0].Fluechtling;
				}
				foreach (var f in fl) {
					f.Oberhaupt = (f.Fluechtling == neu);
					f.DatenSpeichern(this);
				}
			}


		}
		/// <summary>
		/// Gibt das angeforderte Objekt zurück oder einen Dummy.
		/// </summary>
		private T Get<T>(object ob) where T : IDBObjekt {
			if (ob != null) {
				return (T)ob;
			}
			return DummyItem<T>();
		}
		#region OLD

		/// <summary>Liefert den gesuchten Blob oder null, wenn nicht vorhanden. </summary>
		public string GetBLOB(string bId, bool compress) {
			return db.GetBLOB(bId, compress);
		}

		/// <summary>Liefert den gesuchten Blob oder null, wenn nicht vorhanden. </summary>
		public byte[] GetBLOBBytes(string bId, bool compress) {
			return db.GetBLOBBytes(bId, compress);
		}

		/// <summary>Speichert den gegebenen Memo vom Schlüssel oder null. </summary>
		public string PutBlob(string s, bool compress) {
			return db.PutBlob(s, compress);
		}
		/// <summary>Speichert den gegebenen Memo vom Schlüssel oder null. </summary>
		public string PutBlob(byte[] s, bool compress) {
			return db.PutBlob(s, compress);
		}
		#endregion
		/// <summary>Liefert den Text zur gegebenen Berechnungsart.</summary>
		public string NameBerechnungArt(BerechnungArt a) {
			switch (a) {
			case BerechnungArt.Fläche_Betten: return "1 - je qm / Betten";
			case BerechnungArt.Person: return "2 - je Person";
			case BerechnungArt.Raum_Betten: return "3 - je Raum / Betten";
			case BerechnungArt.FlächeNetto_Betten: return "4 - je qm netto / Betten";
			case BerechnungArt.Fläche_Belegung: return "5 - je qm / Belegung";
			case BerechnungArt.Raum_Belegung: return "6 - je Raum / Belegung";
			case BerechnungArt.FlächeNetto_Belegung: return "7 - je qm netto / Belegung";
			default: return "0 - keine Berechnung";
			}
		}
		/// <summary>Liefert die zur gegebenen Eingabe passende BerechnungsArt, default=None.</summary>
		public BerechnungArt GetBerechnungArt(string s) {
			switch (s.Prefix(1)) {
			case "1": return BerechnungArt.Fläche_Betten;
			case "2": return BerechnungArt.Person;
			case "3": return BerechnungArt.Raum_Betten;
			case "4": return BerechnungArt.FlächeNetto_Betten;
			case "5": return BerechnungArt.Fläche_Belegung;
			case "6": return BerechnungArt.Raum_Belegung;
			case "7": return BerechnungArt.FlächeNetto_Belegung;
			default: return BerechnungArt.None;
			}
		}
		/// <summary>Liefert die lokalisierten Berechnungsart zu den Feld-Namen.</summary>
		public string[] BerechnungArtNamen() {
			var rv = new List<string>();
			foreach (BerechnungArt a in Enum.GetValues(typeof(BerechnungArt))) {
				rv.Add(NameBerechnungArt(a));
			}
			rv.Sort();
			return rv.ToArray();
		}
		/// <summary>Liefert die lokalisierten Werte der verwendeten Seitenbereiche für Zusatzfelder.</summary>
		public string[] ZusatzAttributBereiche() {
			var rv = new List<string>();
			foreach (AttributBereich a in Enum.GetValues(typeof(AttributBereich))) {
				rv.Add(a.ToString());
			}
			rv.Sort();
			return rv.ToArray();
		}
		/// <summary>Liefert die lokalisierten Werte der verwendeten Textwerte zur Klassifizierung von Familienmitgliedern.</summary>
		public string[] FamilienZugehörigkeitNamen() {
			var rv = new List<string>();
			foreach (FamilienZugehörigkeit a in Enum.GetValues(typeof(FamilienZugehörigkeit))) {
				rv.Add(a.ToString());
			}
			rv.Sort();
			return rv.ToArray();
		}


		/// <summary>Merkt sich je Typ, ob die Tabelle das LoeschMarker-Feld besitzt.</summary>
		private Dictionary<Type, bool> idxLoeschMarkierung = new Dictionary<Type, bool>();
		/// <summary>
		/// Liefert 'true', wenn der gegebene Typ eine Löschmarkierung besitzt.
		/// </summary>
		public bool HatLoeschMarkierung(Type t) {
			if (!idxLoeschMarkierung.ContainsKey(t)) {
				GetDB();
				try {
					idxLoeschMarkierung[t] = db.GibtFeld(DBObjekt.GetTabName(t), "LoeschMarker");
				} finally {
					ReleaseDB();
				}
			}
			return idxLoeschMarkierung[t];
		}
		/// <summary>
		/// Löscht alle Datensätze aus allen Tabellen, die schon vor dem angegebenen Datum gelöscht wurden.
		/// </summary>
		/// <param name="bisDatum">Gibt das Bis-Datum an</param>
		public void EndgültigLöschen(DateTime bisDatum) {
			GetDB();
			try {
				foreach (var tn in db.TabellenNamen()) {
					if (db.GibtFeld(tn, "LoeschMarker")) {
						GetPrepared(String.Format("DELETE FROM {0} WHERE LoeschMarker<?", tn)).Execute(bisDatum);
					}
				}
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>Die gegebenen Flüchtlinge werden endgültig gelöscht, wenn sie ein Abgangsdatum besitzen, das vor dem angegebenen Datum liegt.</summary>
		/// <param name="bisDatum">Gibt das Bis-Datum an</param>
		/// <param name="MarkerSetzen">Wenn true, wird nicht gelöscht, sondern nur der Löschmarker gesetzt.</param>
		public void FlüchtlingeLöschen(DateTime bisDatum, bool MarkerSetzen) {
			GetDB();
			try {
				if (MarkerSetzen) {
					GetPrepared("UPDATE Fluechtlinge SET LoeschMarker=CURRENT_TIMESTAMP WHERE LoeschMarker IS NULL AND AbgangDatum<=?").Execute(bisDatum);
				} else {
					GetPrepared("DELETE FROM Fluechtlinge WHERE AbgangDatum<=?").Execute(bisDatum);
				}
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>Die gegebenen Unterkünfte werden als gelöscht markiert, wenn sie deaktiviert sind und das
		/// Datum MietEnde vor dem angegebenen Datum liegt.</summary>
		/// <param name="bisDatum">Gibt das Bis-Datum an</param>
		public void UnterkünfteLöschen(DateTime bisDatum) {
			GetDB();
			try {
				GetPrepared("UPDATE Unterkuenfte SET LoeschMarker=CURRENT_TIMESTAMP WHERE LoeschMarker IS NULL AND inaktiv<>0 AND MietEnde<=?").Execute(bisDatum);
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>Inaktive und verwaiste Unterkünfte löschen.</summary>
		/// <param name="MarkerSetzen">Wenn true, wird nicht gelöscht, sondern nur der Löschmarker gesetzt.</param>
		public void VerwaisteUnterkünfteLöschen(bool MarkerSetzen) {
			GetDB();
			try {
				if (MarkerSetzen) {
					GetPrepared("UPDATE Unterkuenfte u SET LoeschMarker=CURRENT_TIMESTAMP WHERE inaktiv<>0 AND LoeschMarker IS NULL AND NOT EXISTS (SELECT * FROM Unterbringungen WHERE Unterkunft=u.id)").Execute();
				} else {
					GetPrepared("DELETE FROM Unterkuenfte u WHERE inaktiv<>0 AND NOT EXISTS (SELECT * FROM Unterbringungen WHERE Unterkunft=u.id)").Execute();
				}
			} finally {
				ReleaseDB();
			}
		}

		/// <summary>Löscht die Protokolle vor dem angegebenen Datum.</summary>
		/// <param name="bisDatum">Gibt das Bis-Datum an</param>
		public void ProtokollLöschen(DateTime bisDatum) {
			GetDB();
			try {
				GetPrepared("DELETE FROM Protokoll WHERE Datum<?").Execute(bisDatum);
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Erzeugt ein Code-Package für die angegebene Quelle.
		/// </summary>
		public ICodePackage InitPackage(string src) {
			return new TCodePackage(src);
		}
		/// <summary>
		/// Überprüft die Package-Quelle einmalig auf Fehler.
		/// </summary>
		public string CheckPackage(string src) {
			return InitPackage(src).GetErrors();
		}

		/// <summary>Liefert die Anzahl der Belegungen je Raum zum gegebenen Stichtag.</summary>
		public SDict<int, int> AlleBelegungen(DateTime Stichtag) {
			GetDB();
			try {
				var rv = new SDict<int, int>(null);
				var ps = GetPrepared("SELECT  t.Raum,COUNT(*) FROM Unterbringungen_a t WHERE (DatumBis IS NULL OR DatumBis>=?) AND (DatumVon IS NULL OR DatumVon<=?) AND LoeschMarker IS NULL AND Raum IS NOT NULL GROUP BY 1");
				ps.Execute(Stichtag, Stichtag);
				try {
					while (ps.Fetch()) {
						var id = ps.GetValInt(0);
						var v = ps.GetValInt(1);
						rv[id] = v;
					}
				} finally {
					ps.CloseCursor();
				}
				return rv;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert die Anzahl der künftigen Belegungen je Raum nach dem gegebenen Stichtag.
		/// </summary>
		public SDict<int, int> AlleVormerkungen(DateTime Stichtag) {
			GetDB();
			try {
				var rv = new SDict<int, int>(null);
				var ps = GetPrepared("SELECT  t.Raum,COUNT(*) FROM Unterbringungen_a t WHERE DatumVon>? AND LoeschMarker IS NULL AND Raum IS NOT NULL GROUP BY 1");
				ps.Execute(new object[] { Stichtag });
				try {
					while (ps.Fetch()) {
						var id = ps.GetValInt(0);
						var v = ps.GetValInt(1);
						rv[id] = v;
					}
				} finally {
					ps.CloseCursor();
				}
				return rv;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>Liefert die Werte zum Attribut aller Bewohner zum Stichtag der gegebenen Bewohner-Attribute.</summary>
		public SDict<Tuple<int, string>, int> CountBewohnerAttribute(DateTime Stichtag, string attribut) {
			GetDB();
			try {
				var rv = new SDict<Tuple<int, string>, int>(null);
				var ps = GetPrepared(String.Format("SELECT  t.Raum,{0},COUNT(*) FROM Unterbringungen_a t INNER JOIN Fluechtlinge_a f ON t.FLUECHTLING=f.id WHERE (t.DatumBis IS NULL OR t.DatumBis>=?) AND (t.DatumVon IS NULL OR t.DatumVon<=?) AND t.Raum IS NOT NULL GROUP BY 1,2", attribut));
				ps.Execute(Stichtag, Stichtag);
				try {
					while (ps.Fetch()) {
						var raum = ps.GetValInt(0);
						var wert = ps.GetValString(1);
						var anz = ps.GetValInt(2);
						rv[Tuple.Create(raum, wert)] = anz;
					}
				} finally {
					ps.CloseCursor();
				}
				return rv;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert die Anzahl aller Flüchtlinge, die das gegebene Attribut angegeben haben.
		/// </summary>
		public SDict<string, int> CountFlüchtlingAttribute(DateTime Stichtag, string attribut) {
			GetDB();
			try {
				var rv = new SDict<string, int>(null);
				var ps = GetPrepared(String.Format("SELECT  {0},COUNT(*) FROM Fluechtlinge_a f WHERE (f.AbgangDatum IS NULL OR f.AbgangDatum>=?) AND {0} IS NOT NULL GROUP BY 1", attribut));
				ps.Execute(Stichtag);
				try {
					while (ps.Fetch()) {
						var wert = ps.GetValString(0);
						var anz = ps.GetValInt(1);
						rv[wert] = anz;
					}
				} finally {
					ps.CloseCursor();
				}
				return rv;
			} finally {
				ReleaseDB();
			}
		}
		/// <summary>
		/// Liefert je Raum die Anzahl der Bewohner mit aktueller Arbeit.
		/// </summary>
		public SDict<int, int> CountBewohnerArbeit(DateTime Stichtag) {
			GetDB();
			try {
				var rv = new SDict<int, int>(null);
				var ps = GetPrepared("SELECT  t.Raum,count(*) FROM Unterbringungen_a t INNER JOIN Fluechtlinge_a f ON t.FLUECHTLING=f.id "
					+ "WHERE (t.DatumBis IS NULL OR t.DatumBis>=?) AND (t.DatumVon IS NULL OR t.DatumVon<=?) AND t.Raum IS NOT NULL "
					+ "AND EXISTS (SELECT * FROM ARBEIT_CUR ac WHERE ac.Fluechtling=f.id)"
					+ " GROUP BY 1");
				ps.Execute(Stichtag, Stichtag);
				try {
					while (ps.Fetch()) {
						var raum = ps.GetValInt(0);
						var wert = ps.GetValInt(1);
						rv[raum] = wert;
					}
				} finally {
					ps.CloseCursor();
				}
				return rv;
			} finally {
				ReleaseDB();
			}
		}
	}
}
