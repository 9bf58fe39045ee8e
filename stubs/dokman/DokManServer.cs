// Stand-in for the document server (gRPC service DokMan.DokumentService), outside code that is
// not available: a small working replacement on 127.0.0.1 with the calls the program and its
// tests make. It does not rebuild the server's sign-in (LogIn is not served): it accepts a request
// whose token is not empty and refuses an empty one. It keeps the documents
// it is given (CreateDoc) in memory and answers FindDokumente and CountDokumente by filtering them.
// Start: mono DokManServer.exe [port]   (default port 50051)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DokMan;
using Grpc.Core;

namespace DokManServer
{
	public class Dienst : DokumentService.DokumentServiceBase
	{
		private readonly List<rDok> dokumente = new List<rDok>();
		private int nr;

		private static void Pruefen(string token)
		{
			if (string.IsNullOrEmpty(token)) throw new RpcException(new Status(StatusCode.Unauthenticated, "Kein Token"));
		}

		public override Task<rNamedID> CreateDoc(mDocCreate request, ServerCallContext context)
		{
			Pruefen(request.Token);
			var d = new rDok
			{
				Titel = request.Titel, Autor = request.Autor, Typ = request.Doktyp, DateiDatum = request.Dateidatum,
				CreatorName = request.Autor, Erstellung = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
				Kategorie = request.Kategorie, Label = request.Label, DateiName = request.Dateiname
			};
			d.Referenzen.AddRange(request.Referenzen);
			d.Attribute.AddRange(request.Attribute);
			lock (dokumente)
			{
				d.Id = (++nr).ToString();
				dokumente.Add(d);
			}
			return Task.FromResult(new rNamedID { Id = d.Id, Name = d.Titel });
		}

		private static DateTime? Datum(string s) =>
			DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? d.Date : (DateTime?)null;

		private static bool Enthaelt(string wert, string teil) =>
			string.IsNullOrEmpty(teil) || (wert ?? "").IndexOf(teil, StringComparison.OrdinalIgnoreCase) >= 0;

		/// <summary>Dokumente eines der Eigentümer (Referenz1) und ggf. eines der Ersteller (Referenz2) im Zeitraum, mit Kategorie und Titel.</summary>
		private List<rDok> Suche(mSuche s)
		{
			Pruefen(s.Token);
			var von = Datum(s.DatumVon);
			var bis = Datum(s.DatumBis);
			lock (dokumente)
				return dokumente.Where(d =>
					(s.Referenz1.Count == 0 || d.Referenzen.Any(s.Referenz1.Contains)) &&
					(s.Referenz2.Count == 0 || d.Referenzen.Any(s.Referenz2.Contains)) &&
					(!von.HasValue || Datum(d.Erstellung) >= von) &&
					(!bis.HasValue || Datum(d.Erstellung) <= bis) &&
					Enthaelt(d.Kategorie, s.Kategiorie) && Enthaelt(d.Titel, s.Titel)).ToList();
		}

		public override async Task FindDokumente(mSuche request, IServerStreamWriter<rDok> responseStream, ServerCallContext context)
		{
			foreach (var d in Suche(request))
				await responseStream.WriteAsync(d);
		}

		public override Task<rCount> CountDokumente(mSuche request, ServerCallContext context)
		{
			return Task.FromResult(new rCount { Count = Suche(request).Count });
		}
	}

	public static class Programm
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 50051;
			var server = new Server
			{
				Services = { DokumentService.BindService(new Dienst()) },
				Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) }
			};
			server.Start();
			Console.WriteLine("Dokumentenserver auf 127.0.0.1:{0}", port);
			new ManualResetEvent(false).WaitOne();
		}
	}
}
