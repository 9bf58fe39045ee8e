// Stand-in for the mail sender on the database server, outside code that is not available: it
// marks itself active in the main database's setting IsMailHost (today's date, as TFlueMa.MailEnabled
// expects) and delivers what MailOut holds. This machine has no mail server, so each mail is written
// as a text file (headers, blank line, body; attachments beside it) into a folder, and its row gets
// Gesendet. Start: mono MailSender.exe [server] [folder]   (defaults: localhost, ./mails)
using System;
using System.IO;
using System.Text;
using System.Threading;
using DBTools;
using Utils;

namespace MailSender
{
	public static class Programm
	{
		public static void Main(string[] args)
		{
			// Der Datenbankzugang muss geladen sein, bevor eine Methode mit Cfg übersetzt wird.
			HEDBCon.Load();
			Laufen(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? args[1] : "mails");
		}

		static void Laufen(string server, string ordner)
		{
			Directory.CreateDirectory(ordner);
			var db = MandantenverwaltungMehrereMandanten.OpenDB(server) ?? throw new Exception("Keine Hauptdatenbank auf " + server);
			var mv = new MandantenverwaltungMehrereMandanten();
			mv.ConnectDB(db, server);
			while (true)
			{
				try
				{
					mv.SetEnv("IsMailHost", Tools.Date2Str(DateTime.Today));
					foreach (var id in db.aDoSQL_s("SELECT id FROM MailOut WHERE Gesendet IS NULL ORDER BY id"))
						Zustellen(db, ordner, Tools.GetInt(id));
				}
				catch (Exception e)
				{
					// z. B. ein Schreibkonflikt mit einem Programm, das dieselbe Zeile ändert: im nächsten Durchgang wieder
					Console.Error.WriteLine(e.Message);
					db.Rollback(true);
				}
				Thread.Sleep(1000);
			}
		}

		static void Zustellen(Datenbank db, string ordner, int id)
		{
			var m = db.xDoSQL("SELECT Absender,Betreff,Body,Mandant FROM MailOut WHERE id={I}", id);
			var sb = new StringBuilder();
			sb.Append("From: ").AppendLine(Tools.o2s(m[0]));
			sb.Append("To: ").AppendLine(string.Join(", ", db.aDoSQL_s("SELECT Empfaenger FROM MailEmpfaenger WHERE Mail={I} AND Empfaenger IS NOT NULL", id)));
			sb.Append("Subject: ").AppendLine(Tools.o2s(m[1]));
			sb.Append("X-Mandant: ").AppendLine(Tools.o2s(m[3]));
			var anhaenge = db.mDoSQL_s("SELECT FileName,Content FROM MailAnhaenge WHERE Mail={I} ORDER BY id", out int zeilen, out int spalten, id);
			for (int i = 0; i < zeilen; i++)
			{
				string name = Path.GetFileName(anhaenge[i * spalten]);
				File.WriteAllBytes(Path.Combine(ordner, $"mail-{id}-{name}"), db.GetBLOBBytes(anhaenge[i * spalten + 1], true));
				sb.Append("X-Anhang: ").AppendLine(name);
			}
			sb.AppendLine().Append(string.IsNullOrEmpty(Tools.o2s(m[2])) ? "" : db.GetBLOB(Tools.o2s(m[2]), true));
			File.WriteAllText(Path.Combine(ordner, $"mail-{id}.txt"), sb.ToString());
			db.Execute("UPDATE MailOut SET Gesendet=CURRENT_TIMESTAMP WHERE id={I}", id);
			db.Commit(true);
		}
	}
}
