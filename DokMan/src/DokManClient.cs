using System;
using System.Collections.Generic;
using System.Linq;
using DokMan;
using Grpc.Core;

namespace DokManClient
{
	/// <summary>
	/// Zugang zum Dokumentenserver (gRPC-Dienst DokumentService) mit dem Token des Anwenders: Suche und Zählung von
	/// Dokumenten anhand ihrer Referenz-Labels.
	/// </summary>
	public class DMClient
	{
		/// <summary>Die Verbindung des Programms; wer den Dokumentenserver nutzt, setzt sie.</summary>
		public static DMClient GlobalClient;

		private readonly Channel channel;
		private readonly DokumentService.DokumentServiceClient client;
		public readonly string ConInfo;
		public string Token { get; private set; }

		/// <summary>Verbindet mit dem Dienst auf host:port; ConInfo bezeichnet den Mandanten, token den Anwender (IPerson.DokManToken).</summary>
		public DMClient(string host, int port, string conInfo, string token = null)
		{
			channel = new Channel(host, port, ChannelCredentials.Insecure);
			client = new DokumentService.DokumentServiceClient(channel);
			ConInfo = conInfo ?? "";
			Token = token ?? "";
		}

		private mSuche Suche(string[] ownerLabels, string[] creatorLabels, DateTime? von, DateTime? bis, string kategorie, string titel)
		{
			var m = new mSuche
			{
				Token = Token,
				DatumVon = von?.ToString("yyyy-MM-dd") ?? "",
				DatumBis = bis?.ToString("yyyy-MM-dd") ?? "",
				Kategiorie = kategorie ?? "",
				Titel = titel ?? ""
			};
			if (ownerLabels != null) m.Referenz1.AddRange(ownerLabels.Where(l => !string.IsNullOrEmpty(l)));
			if (creatorLabels != null) m.Referenz2.AddRange(creatorLabels.Where(l => !string.IsNullOrEmpty(l)));
			return m;
		}

		/// <summary>Die Dokumente eines der Eigentümer (und ggf. eines der Ersteller) im Zeitraum, mit Kategorie und Titel.</summary>
		public IEnumerable<rDok> FindDokumente(string[] ownerLabels, string[] creatorLabels, DateTime? von, DateTime? bis, string kategorie, string titel)
		{
			var lst = new List<rDok>();
			using (var call = client.FindDokumente(Suche(ownerLabels, creatorLabels, von, bis, kategorie, titel)))
			{
				while (call.ResponseStream.MoveNext(default).GetAwaiter().GetResult())
					lst.Add(call.ResponseStream.Current);
			}
			return lst;
		}

		public int CountDokumente(string[] labels)
		{
			return client.CountDokumente(Suche(labels, null, null, null, null, null)).Count;
		}

		public void Close()
		{
			channel.ShutdownAsync().Wait();
		}
	}
}
