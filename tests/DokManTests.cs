using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DBTools;
using DokMan;
using DokManClient;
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
			using var server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port}") { UseShellExecute = false, RedirectStandardOutput = true });
			try
			{
				var anmeldung = new DMClient("127.0.0.1", port, Mandant.Kuerzel);
				for (int i = 0; !Versuch(() => anmeldung.LogIn("torbetro", "")); i++)
				{
					Assert.True(i < 50, "Dokumentenserver antwortet nicht");
					Thread.Sleep(200);
				}
				var fm = (TFlueMa)Mandant.Admin();
				var fl = new IFluechtling[3];
				for (int i = 0; i < 3; i++)
				{
					fl[i] = fm.NewItem<IFluechtling>();
					fl[i].Name = "Dok" + i;
					fl[i].DatenSpeichern(fm);
				}
				var dienst = new DokumentService.DokumentServiceClient(new Channel("127.0.0.1", port, ChannelCredentials.Insecure));
				foreach (var (titel, besitzer) in new[] { ("Ausweis", fl[0]), ("Bescheid", fl[0]), ("Attest", fl[1]) })
					dienst.CreateDoc(new mDocCreate { Token = anmeldung.Token, Titel = titel, Kategorie = "Amt", Referenzen = { besitzer.RefLabel } });

				fm.SetEnv(EnvVal.DOKMAN, "127.0.0.1");
				fm.SetEnv(EnvVal.DokMan_Port, port.ToString());
				Cfg.DokManToken = anmeldung.Token;
				DMClient.GlobalClient = null;
				fm = (TFlueMa)Mandant.Admin();
				Assert.True(fm.UseDokMan);
				Assert.Equal(new[] { "Attest" }, fm.GetDokumente(new IDokumentEigentümer[] { fl[1] }, null, null, null, null, null).Select(d => d.Titel));
				Assert.Equal(new[] { "Ausweis", "Bescheid" }, fm.GetDokumente(new IDokumentEigentümer[] { fl[0] }, null, null, null, null, null).Select(d => d.Titel).OrderBy(t => t));
				Assert.True(fm.HatDokumente(fl[0]));
				Assert.False(fm.HatDokumente(fl[2]));
				fm.SetEnv(EnvVal.DOKMAN, "");
			}
			finally
			{
				server.Kill();
				DMClient.GlobalClient = null;
			}
		}

		static bool Versuch(Func<bool> f)
		{
			try { return f(); } catch (RpcException) { return false; }
		}
	}
}
