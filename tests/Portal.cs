/*
 * Gives the tests the running portal: its URL, client code and mail folder come from the
 * environment, with defaults. The static constructor opens a service on the client's database and
 * adds two list values if they are missing. The helpers create a user with full rights, an
 * accommodation with a room, and a resident, and return a logged-in Browser. Browser keeps cookies
 * and the last page. It rebuilds the page's form fields from the HTML and posts them with
 * overrides to the form's action, resolved against the last address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using flDatabase;
using flInterface;

namespace Tests
{
	/// <summary>
	/// Das laufende Portal (scripts/web.sh): seine Adresse, sein Mandant und ein Dienst auf dessen
	/// Datenbank, über den die Tests ihre Daten mit den Datenklassen anlegen.
	/// </summary>
	public static class Portal
	{
		public static readonly string Url = Environment.GetEnvironmentVariable("AeneasWebUrl") ?? "http://127.0.0.1:8080/";
		public static readonly string Mandant = Environment.GetEnvironmentVariable("AeneasMandant") ?? "Aeneas";
		/// <summary>
		/// By default the folder is resolved relative to the test assembly's directory.
		/// </summary>
		public static readonly string MailOrdner = Environment.GetEnvironmentVariable("AeneasMails")
			?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Portal).Assembly.Location), "../../../../build/mails"));
		public const string Passwort = "Geheim-123";
		public static readonly TFlueMaService Service;

		static Portal()
		{
			Firebird.Bereit();
			DoInit.BaseInit();
			Service = new TFlueMaService(Firebird.Server, Mandant);
			// Werte, die das Portal in seinen Listen zeigt, bevor es sie zum ersten Mal lädt
			var fm = Admin();
			// A value is added only if missing, so repeated runs do not create duplicates.
			foreach (var (liste, wert) in new[] { (WerteListe.Antraege, AntragsArt), (WerteListe.SprachNiveau, Niveau) })
				if (!fm.GetWerte(liste, false, true).Contains(wert)) fm.GetWerteliste(liste).AddWert(fm, wert, false, true, null, true);
		}

		public const string AntragsArt = "Umzug";
		public const string Niveau = "B1";

		/// <summary>
		/// global:: is needed because the field Portal.Mandant hides the class Tests.Mandant inside
		/// this class.
		/// </summary>
		public static IFlueMa Admin() => Service.Login("torbetro", global::Tests.Mandant.AdminPasswort, out _);

		/// <summary>Ein Benutzer mit allen Rechten (Rolle "Alles freigegeben"), Anmeldung login/Passwort</summary>
		public static IPerson Benutzer(IFlueMa fm, string name)
		{
			var p = fm.NewItem<IPerson>();
			p.Name = name;
			p.Vorname = "Test";
			p.Login = name.ToLower();
			p.eMail = name.ToLower() + "@example.org";
			p.DatenSpeichern(fm);
			((TPerson)p).ChangePasswort(fm, Passwort);
			// First throws if the role "Alles freigegeben" is missing; the person is saved again
			// afterwards to keep the role.
			p.SetRolle(fm, fm.GetRollen().First(r => r.Name == "Alles freigegeben"), true);
			p.DatenSpeichern(fm);
			return p;
		}

		/// <summary>Eine Unterkunft, für die p zuständig ist, mit einem Raum</summary>
		public static IUnterkunft Unterkunft(IFlueMa fm, IPerson p)
		{
			var u = fm.NewItem<IUnterkunft>();
			u.Name = Daten.Eindeutig("Haus ");
			u.Strasse = "Lindenweg 3";
			u.PLZ = "34117";
			u.Ort = "Kassel";
			u.DatenSpeichern(fm);
			var r = fm.NewItem<IUnterkunftRaum>();
			r.Unterkunft = u;
			r.Name = "R1";
			r.Betten = 4;
			r.DatenSpeichern(fm);
			// Links p to the accommodation as "Leitung", with Nachrichten set to true.
			var up = fm.NewItem<IUnterkunftPerson>();
			up.Unterkunft = u;
			up.Person = p;
			up.Rolle = "Leitung";
			up.Nachrichten = true;
			up.DatenSpeichern(fm);
			return u;
		}

		/// <summary>Ein Flüchtling, der seit gestern in u wohnt</summary>
		public static IFluechtling Bewohner(IFlueMa fm, IUnterkunft u, string name)
		{
			var f = fm.NewItem<IFluechtling>();
			f.Name = name;
			f.Vorname = "Amal";
			f.KennNummer = Daten.Eindeutig("K");
			f.GeburtsDatum = new DateTime(1991, 3, 8);
			f.DatenSpeichern(fm);
			var ub = fm.NewItem<IUnterbringung>();
			ub.Fluechtling = f;
			ub.Unterkunft = u;
			ub.DatumVon = DateTime.Today.AddDays(-1);
			ub.DatenSpeichern(fm);
			return f;
		}

		/// <summary>Ein angemeldeter Browser</summary>
		public static Browser Angemeldet(string login, string passwort = Passwort)
		{
			var b = new Browser().Get();
			b.Klick("btnLogin", ("MandantenAuswahl", Mandant), ("lgName", login), ("lgPassword", passwort));
			// Success means the page has the logout button and no login name field; otherwise
			// LoginMeldung's text goes into the exception.
			if (!b.Html.Contains("name=\"Abmelden\"") || b.Html.Contains("name=\"lgName\""))
				throw new Exception("Anmeldung gescheitert: " + b.Text("LoginMeldung"));
			return b;
		}
	}

	/// <summary>
	/// Ein einfacher Browser für die Formulare des Portals: er schickt das Formular mit allen
	/// Feldern (auch __VIEWSTATE und __EVENTVALIDATION) zurück, wie ein Browser es tut.
	/// </summary>
	public class Browser
	{
		readonly CookieContainer cookies = new CookieContainer();
		public string Html { get; private set; } = "";
		/// <summary>
		/// Starts at Portal.Url and follows the final response URI after redirects; Bytes and Post
		/// resolve relative paths against it, while Get resolves against Portal.Url.
		/// </summary>
		public string Adresse { get; private set; } = Portal.Url;

		public Browser Get(string pfad = "")
		{
			return Senden(WebRequest.CreateHttp(new Uri(new Uri(Portal.Url), pfad)), null);
		}

		public byte[] Bytes(string pfad, out string typ)
		{
			var rq = WebRequest.CreateHttp(new Uri(new Uri(Adresse), pfad));
			// The shared cookie container keeps the portal session for downloads too.
			rq.CookieContainer = cookies;
			using var rs = (HttpWebResponse)rq.GetResponse();
			typ = rs.ContentType;
			using var ms = new MemoryStream();
			rs.GetResponseStream().CopyTo(ms);
			return ms.ToArray();
		}

		Browser Senden(HttpWebRequest rq, string daten)
		{
			rq.CookieContainer = cookies;
			// A null daten sends a GET, and anything else is posted as a URL-encoded form.
			if (daten != null)
			{
				rq.Method = "POST";
				rq.ContentType = "application/x-www-form-urlencoded";
				var b = Encoding.UTF8.GetBytes(daten);
				using (var s = rq.GetRequestStream()) s.Write(b, 0, b.Length);
			}
			HttpWebResponse rs;
			try { rs = (HttpWebResponse)rq.GetResponse(); }
			catch (WebException ex) when (ex.Response != null)
			{
				using var fr = new StreamReader(ex.Response.GetResponseStream());
				// For an HTTP error the exception gets the last HTML comment of the error page;
				// RightToLeft makes the match take the last one.
				throw new Exception(ex.Message + "\n" + Regex.Match(fr.ReadToEnd(), "<!--(.*?)-->", RegexOptions.Singleline | RegexOptions.RightToLeft).Groups[1].Value);
			}
			using var _ = rs;
			Adresse = rs.ResponseUri.ToString();
			using var r = new StreamReader(rs.GetResponseStream(), Encoding.UTF8);
			Html = r.ReadToEnd();
			return this;
		}

		/// <summary>
		/// Matches opening input, select, textarea and option tags and the closing select. For a
		/// textarea, the lookbehind lets group 3 take its content up to &lt;/textarea&gt;.
		/// </summary>
		static readonly Regex rxTag = new Regex(@"<(input|select|textarea|option|/select)\b([^>]*)>(?:(?<=<textarea\b[^>]*>)(.*?)</textarea>)?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		/// <summary>
		/// Only double-quoted attribute values are read.
		/// </summary>
		static readonly Regex rxAttr = new Regex(@"([\w:$\-]+)=""([^""]*)""");

		static Dictionary<string, string> Attribute(string s) =>
			rxAttr.Matches(s).Cast<Match>().GroupBy(m => m.Groups[1].Value.ToLower()).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));

		/// <summary>Die Felder, die ein Browser mit dem Formular schickt</summary>
		List<KeyValuePair<string, string>> Formular()
		{
			var felder = new List<KeyValuePair<string, string>>();
			// Holds the name of the open select, so the selected options that follow are sent
			// under it; a disabled select holds null and sends nothing.
			string select = null;
			foreach (Match m in rxTag.Matches(Html))
			{
				var tag = m.Groups[1].Value.ToLower();
				var a = Attribute(m.Groups[2].Value);
				a.TryGetValue("name", out var name);
				switch (tag)
				{
					case "input":
						a.TryGetValue("type", out var typ);
						typ = (typ ?? "text").ToLower();
						// Unnamed, submit, button and disabled inputs are not sent; buttons are
						// added only by Klick.
						if (name == null || typ == "submit" || typ == "button" || a.ContainsKey("disabled")) break;
						if ((typ == "checkbox" || typ == "radio") && !a.ContainsKey("checked")) break;
						// A checked checkbox without a value attribute sends "on", and any other
						// input without one sends "".
						felder.Add(new KeyValuePair<string, string>(name, a.TryGetValue("value", out var v) ? v : (typ == "checkbox" ? "on" : "")));
						break;
					case "textarea":
						// Leading line breaks are trimmed, because the content is taken as it
						// stands right after the opening tag.
						if (name != null && !a.ContainsKey("disabled")) felder.Add(new KeyValuePair<string, string>(name, WebUtility.HtmlDecode(m.Groups[3].Value.TrimStart('\r', '\n'))));
						break;
					case "select":
						select = a.ContainsKey("disabled") ? null : name;
						break;
					case "/select":
						select = null;
						break;
					case "option":
						if (select != null && a.ContainsKey("selected")) felder.Add(new KeyValuePair<string, string>(select, a["value"]));
						break;
				}
			}
			return felder;
		}

		/// <summary>Schickt das Formular; felder ersetzen die gleichnamigen (Listen: die gewählten Einträge)</summary>
		public Browser Post(params (string name, string wert)[] felder)
		{
			var f = Formular();
			// Names are expanded to full names and their form values removed first. A null value
			// therefore drops a field, and a list can get several values by repeating its name.
			var namen = felder.Select(x => Name(x.name)).ToList();
			f.RemoveAll(kv => namen.Contains(kv.Key));
			for (int i = 0; i < felder.Length; i++)
				if (felder[i].wert != null) f.Add(new KeyValuePair<string, string>(namen[i], felder[i].wert));
			var daten = string.Join("&", f.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
			// Posts to the action of the first form, with &amp; unescaped and resolved against
			// Adresse.
			return Senden(WebRequest.CreateHttp(new Uri(new Uri(Adresse), Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value.Replace("&amp;", "&"))), daten);
		}

		/// <summary>Klickt einen Knopf (Name oder Namensende)</summary>
		public Browser Klick(string knopf, params (string name, string wert)[] felder)
		{
			var n = Name(knopf);
			// The button is sent with its own value attribute, or "" without one. __EVENTTARGET is
			// emptied so the post counts as a button click and not a list postback.
			var wert = Attribute(Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(n) + "\"[^>]*>").Value).TryGetValue("value", out var v) ? v : "";
			return Post(felder.Concat(new[] { (n, wert), ("__EVENTTARGET", ""), ("__EVENTARGUMENT", "") }).ToArray());
		}

		/// <summary>Wählt in einer Liste mit AutoPostBack einen Eintrag (nach Wert) und schickt das Formular</summary>
		public Browser Wähle(string liste, string wert, params (string name, string wert)[] felder)
		{
			var n = Name(liste);
			// __EVENTTARGET names the list, as the AutoPostBack script would.
			return Post(felder.Concat(new[] { (n, wert), ("__EVENTTARGET", n), ("__EVENTARGUMENT", "") }).ToArray());
		}

		/// <summary>Der volle Feldname zu einem Namen oder Namensende (z. B. "OffeneWarnungen" → "cWarnungen$OffeneWarnungen")</summary>
		public string Name(string n)
		{
			if (n.StartsWith("__")) return n;
			// Takes the first name attribute that equals n or ends in "$" plus n, and falls back
			// to n itself if none does.
			var m = Regex.Match(Html, "name=\"((?:[^\"]*\\$)?" + Regex.Escape(n) + ")\"");
			return m.Success ? m.Groups[1].Value : n;
		}

		/// <summary>Die Einträge (Wert, Text) einer Liste</summary>
		public (string wert, string text)[] Liste(string liste)
		{
			// Values and texts are HTML-decoded; an unknown list gives an empty array.
			var m = Regex.Match(Html, "<select[^>]*name=\"" + Regex.Escape(Name(liste)) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
			return Regex.Matches(m.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>(.*?)</option>", RegexOptions.Singleline).Cast<Match>()
				.Select(o => (WebUtility.HtmlDecode(o.Groups[1].Value), WebUtility.HtmlDecode(o.Groups[2].Value))).ToArray();
		}

		/// <summary>Der Text eines Elements (Label, Tabelle …) nach seiner id oder deren Ende</summary>
		public string Text(string id)
		{
			// The id may carry any prefix ending in "_". The back-reference closes on the first
			// matching end tag, and inner tags become spaces before decoding and trimming.
			var m = Regex.Match(Html, "<(\\w+)[^>]*id=\"(?:[^\"]*_)?" + Regex.Escape(id) + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
			return WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]+>", " ")).Trim();
		}
	}
}
