/*
 * Runs the poppler tools as child processes and reads their standard output.
 */
using System.Diagnostics;
using System.IO;

namespace Tests
{
	/// <summary>Text und Seitenzahl einer PDF-Datei (poppler-utils: pdftotext, pdfinfo).</summary>
	public static class Pdf
	{
		private static string Aufruf(string programm, string argumente)
		{
			var p = Process.Start(new ProcessStartInfo(programm, argumente) { UseShellExecute = false, RedirectStandardOutput = true });
			// Output is read before WaitForExit, so a full pipe cannot stall the child.
			string s = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return s;
		}

		/// <summary>
		/// -raw keeps the text in content stream order, and "-" sends it to standard output.
		/// </summary>
		public static string Text(string datei) => Aufruf("pdftotext", $"-raw \"{datei}\" -");

		public static string Text(byte[] pdf)
		{
			string datei = Path.GetTempFileName();
			File.WriteAllBytes(datei, pdf);
			try { return Text(datei); } finally { File.Delete(datei); }
		}

		public static int Seiten(string datei)
		{
			foreach (var z in Aufruf("pdfinfo", $"\"{datei}\"").Split('\n'))
				if (z.StartsWith("Pages:")) return int.Parse(z.Substring(6).Trim());
			// 0 if pdfinfo printed no Pages line.
			return 0;
		}
	}
}
