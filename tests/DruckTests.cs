/*
 * Renders a wrapped, hyphenated paragraph, a framed table and an image through DruckAusgabe. It
 * checks the result as a PDF file and as a page meta block converted back with Meta2PDF, reading
 * the text with Pdf. It also checks that hyphenation finds break points.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Cairo;
using DruckSystem;
using Xunit;

namespace Tests
{
	public class DruckTests
	{
		private static DruckAusgabe NeueAusgabe(string datei)
		{
			var da = new DruckAusgabe();
			// Works on a clone of stdOpt, then sets the PDF target and file; Vorbereitung runs
			// before InitDummySurface.
			da.dOpt = DruckAusgabe.stdOpt.Clone();
			da.dOpt.Ziel = AusgabeZiel.PDFDatei;
			da.dOpt.DateiName = datei;
			da.Vorbereitung(false);
			da.InitDummySurface();
			return da;
		}

		private static void Seiteninhalt(DruckAusgabe da)
		{
			var liste = da.NewList();
			// Joining 40 empty strings gives 39 spaces, each replaced by the phrase, so the phrase
			// appears 39 times.
			string text = string.Join(" ", new string[40]).Replace(" ", "Unterkunftsverwaltungsprogramm Flüchtlingsunterbringung ");
			// A width of mm(60) forces the long words to wrap and be hyphenated.
			liste.AddText("Absatz: " + text, da.fNormal, DruckAusgabe.Schwarz, da.mm(60));
			da.Dump(liste.SetzeUntereinander(), true);

			var tab = da.NewTab();
			foreach (var z in new[] { new[] { "Name", "Raum" }, new[] { "Müller", "R 101" }, new[] { "Yilmaz", "R 102" } })
			{
				foreach (var zelle in z)
				{
					var t = da.NewList();
					t.AddString(zelle, da.fNormal, false, DruckAusgabe.Schwarz);
					tab.AddItem(t.SetzeNebeneinander());
				}
				tab.EndLine();
			}
			var ausgabe = da.NewList();
			tab.hFirst = tab.hLast = tab.hLines = tab.vFirst = tab.vLast = tab.vLines = true;
			tab.DumpTab(ausgabe);
			// A 40×20 pixel image painted red, added at a width of mm(20).
			var bild = new ImageSurface(Format.Rgb24, 40, 20);
			using (var c = new Context(bild)) { c.SetSourceRGB(1, 0, 0); c.Paint(); }
			ausgabe.AddImage(bild, da.mm(20));
			da.Dump(ausgabe.SetzeUntereinander(), true);
			da.Eject();
		}

		[Fact]
		public void PdfMitUmbruchTrennungTabelleUndBild()
		{
			string datei = System.IO.Path.GetTempFileName() + ".pdf";
			using (var da = NeueAusgabe(datei))
			{
				Seiteninhalt(da);
				da.Abschluss(false, "Test");
			}
			Assert.True(Pdf.Seiten(datei) >= 1);
			string text = Pdf.Text(datei);
			Assert.Contains("Absatz:", text);
			// A word character, a hyphen and then a line break show that a word was split at a
			// line end.
			Assert.Matches(new Regex(@"\w-\s*\n"), text);
			Assert.Contains("Müller", text);
			Assert.Contains("R 102", text);
			// Whitespace is removed before the search, so "MUSTER" is found even if the text
			// extraction breaks it apart.
			Assert.Contains("MUSTER", Regex.Replace(text, @"\s", ""));
			File.Delete(datei);
		}

		[Fact]
		public void SeitenblockWirdWiederZuPdf()
		{
			byte[] block;
			using (var da = NeueAusgabe(System.IO.Path.GetTempFileName()))
			{
				Seiteninhalt(da);
				block = da.SeitenMetaBlock();
			}
			Assert.True(BitConverter.ToInt32(block, 0) < 0);
			byte[] pdf = DruckAusgabe.Meta2PDF("", block);
			Assert.NotNull(pdf);
			string text = Pdf.Text(pdf);
			Assert.Contains("Yilmaz", text);
			Assert.Contains("Absatz:", text);
		}

		[Fact]
		public void SilbentrennungFindetTrennstellen()
		{
			var t = SilbenTrennung.Trennung("Unterkunft");
			// 5 is the offset between "Unter" and "kunft".
			Assert.Contains(5, t);
			Assert.Empty(SilbenTrennung.Trennung("ab"));
		}
	}
}
