/*
 * Starts the stub document server under mono on a fixed port and creates documents through its
 * gRPC client, each referring to one of three new refugees. It then points the client's settings
 * at the server and checks GetDokumente and HatDokumente through a fresh admin login. It also
 * checks that a user without a token is refused. The finally block clears the DOKMAN setting and
 * kills the server, even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DokMan;
using flDatabase;
using flInterface;
using Grpc.Core;
using Xunit;

namespace Tests
{
	/// <summary>Dokumente über den Dokumentenserver (stubs/dokman), wenn DOKMAN gesetzt ist</summary>
	public class DokManTests
	{
		public DokManTests() => Firebird.Bereit();

		[Fact]
		public void DokumenteEinesFlüchtlingsKommenVomDokumentenserver()
		{
			const int port = 50151;
			var exe = Path.Combine(Path.GetDirectoryName(typeof(DokManTests).Assembly.Location), "DokManServer.exe");
			// The port is the server's only argument, and standard output is redirected.
			using var server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
			var fm = Mandant.Admin();
			try
			{
				var ich = fm.EigenePersonendaten();
				// The token stored on the admin's own person record is sent with every CreateDoc
				// below; a person without a token is refused later.
				ich.DokManToken = "Token-" + Daten.Nummer();
				ich.DatenSpeichern(fm);
				var fl = new IFluechtling[3];
				for (int i = 0; i < 3; i++)
					fl[i] = Daten.Neu<IFluechtling>(fm, f => f.Name = "Dok" + i);
				var dienst = new DokumentService.DokumentServiceClient(new Channel("127.0.0.1", port, ChannelCredentials.Insecure));
				// The first CreateDoc also waits for the server to come up. Versuch turns an
				// RpcException into false, and after 51 failed tries, about ten seconds of 200 ms
				// pauses, the test fails.
				for (int i = 0; !Versuch(() => dienst.CreateDoc(new mDocCreate { Token = ich.DokManToken, Titel = "Ausweis", Kategorie = "Amt", Referenzen = { fl[0].RefLabel } })); i++)
				{
					Assert.True(i < 50, "Dokumentenserver antwortet nicht");
					Thread.Sleep(200);
				}
				foreach (var (titel, besitzer) in new[] { ("Bescheid", fl[0]), ("Attest", fl[1]) })
					dienst.CreateDoc(new mDocCreate { Token = ich.DokManToken, Titel = titel, Kategorie = "Amt", Referenzen = { besitzer.RefLabel } });

				fm.SetEnv(EnvVal.DOKMAN, "127.0.0.1");
				fm.SetEnv(EnvVal.DokMan_Port, port.ToString());
				// A new login reads the settings just written, so UseDokMan is true here.
				var admin = Mandant.Admin();
				Assert.True(((TFlueMa)admin).UseDokMan);
				Mandant.Service.Login(null, null, out _); // die Dienstprüfung ohne Anwender lässt die Verbindung unverändert
				Assert.Equal(new[] { "Attest" }, admin.GetDokumente(new IDokumentEigentümer[] { fl[1] }, null, null, null, null, null).Select(d => d.Titel));
				// The two documents of fl[0] are sorted before the comparison, since the order the
				// server returns them in is not checked.
				Assert.Equal(new[] { "Ausweis", "Bescheid" }, admin.GetDokumente(new IDokumentEigentümer[] { fl[0] }, null, null, null, null, null).Select(d => d.Titel).OrderBy(t => t));
				Assert.True(admin.HatDokumente(fl[0]));
				Assert.False(admin.HatDokumente(fl[2]));

				var ohne = Daten.Neu<IPerson>(fm, p => { p.Name = Daten.Eindeutig("OhneToken"); p.Login = p.Name.ToLower(); });
				((TPerson)ohne).ChangePasswort(fm, "Ohne-Token-1");
				var anwender = Mandant.Service.Login(ohne.Login, "Ohne-Token-1", out _);
				// Without a token, HatDokumente throws an RpcException with status Unauthenticated
				// instead of returning false.
				var fehler = Assert.Throws<RpcException>(() => anwender.HatDokumente(fl[0]));
				Assert.Equal(StatusCode.Unauthenticated, fehler.StatusCode);
			}
			finally
			{
				// Clearing DOKMAN keeps later logins in other tests from using the document
				// server.
				fm.SetEnv(EnvVal.DOKMAN, "");
				server.Kill();
			}
		}

		static bool Versuch(Action f)
		{
			try { f(); return true; } catch (RpcException) { return false; }
		}
	}
}
