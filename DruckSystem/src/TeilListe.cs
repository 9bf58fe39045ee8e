/*
 * Defines layout parts (Teil) that have a width and a length, and an ordered list of them.
 * Concrete subclasses fill the list through the abstract Add methods and combine it side by side
 * or stacked. The base list also sums sizes, moves parts between lists and wraps parts into rows
 * with Umbreche. TabelleAusgeben sends rows collected with AddTabLine through a TabellenAusgabe,
 * which appends the rendered table back to this list.
 */
using System;
using System.Collections.Generic;
using Cairo;

namespace DruckSystem
{
	public abstract class Teil
	{
		public double Breite = 0;
		public double Laenge = 0;

		protected Teil()
		{ }
	}

	/// <summary>
	/// A part backed by a rendered MetaFile. DA_TabellenAusgabe reads only mf, Breite and Laenge
	/// from it.
	/// </summary>
	public sealed class DA_Teil : Teil
	{
		public MetaFile mf = null;
		public bool Linie = false;
		public bool Senkrecht = false;
		public Cairo.Color LineColor;
		public double LineWidth;

		public DA_Teil()
		{ }
	}

	public abstract class TeilListe
	{
		protected bool HatHintergrund;
		protected Color Hintergrund;
		protected List<Teil> Liste;
		protected DruckAusgabe da;

		public abstract Teil SetzeNebeneinander();
		public abstract Teil SetzeUntereinander(double Breite, Ausrichtung Format);
		public abstract double AddImage(ImageSurface im, double Breite, bool callerDispose = true);
		public abstract double AddRect(double Breite, double Hoehe, Color col);
		public abstract double AddEMF(byte[] bEMF, double Breite, double Hoehe);
		public abstract double AddSkip(double skip);
		public abstract double AddLine(double LineWidth, Color LineColor);
		public abstract double AddString(string Wort, SchriftDefinition Font, bool Senkrecht, Color fg);
		public abstract double AddText(string Text, SchriftDefinition Font, Color fg, double Breite, Ausrichtung Format = Ausrichtung.Links);

		protected TeilListe(DruckAusgabe da)
		{
			this.da = da;
			Liste = new List<Teil>();
			ClearHintergrund();
		}

		public Teil[] Teile => Liste.ToArray();

		public bool IstLeer() => Liste.Count == 0;

		public void AddTeil(Teil t)
		{
			Liste.Add(t);
		}

		/// <summary>
		/// Moves the parts over and then empties l.
		/// </summary>
		public void AddList(TeilListe l)
		{
			Liste.AddRange(l.Liste);
			l.Liste.Clear();
		}

		public int Count() => Liste.Count;

		public double MaxBreite()
		{
			double b = 0;
			foreach (var i in Liste)
				b = Math.Max(b, i.Breite);
			return b;
		}

		public double MaxLänge()
		{
			double l = 0;
			foreach (var i in Liste)
				l = Math.Max(l, i.Laenge);
			return l;
		}

		public double SumBreite()
		{
			double b = 0;
			foreach (var i in Liste)
				b += i.Breite;
			return b;
		}

		public double SumLänge()
		{
			double l = 0;
			foreach (var i in Liste)
				l += i.Laenge;
			return l;
		}

		public void Reverse() => Liste.Reverse();

		public void SetHintergrund(Color bg)
		{
			HatHintergrund = true;
			Hintergrund = bg;
		}

		public void ClearHintergrund()
		{
			HatHintergrund = false;
		}

		public Teil SetzeUntereinander() => SetzeUntereinander(0, Ausrichtung.Links);

		/// <summary>
		/// Adds every part as one table row and by default empties this list, so the next row can
		/// be collected in it.
		/// </summary>
		public void AddTabLine(TabellenAusgabe t, bool clear = true)
		{
			foreach (var i in Liste)
				t.AddItem(i);
			t.EndLine();
			if (clear)
				Liste.Clear();
		}

		public void Clear() => Liste.Clear();

		/// <summary>
		/// Flows the parts into rows no wider than Breite, after first raising Breite to the widest
		/// part. Each row is set side by side and the rows are stacked with Format. Example: Breite
		/// 100 with widths 40, 40, 30 gives rows [40, 40] and [30]. The list ends up empty.
		/// </summary>
		public Teil Umbreche(double Breite, Ausrichtung Format)
		{
			var WTab1 = da.NewList();

			var TabHaupt = da.NewList();

			if (HatHintergrund)
				TabHaupt.SetHintergrund(Hintergrund);

			foreach (var i in Liste)
			{
				Breite = Math.Max(Breite, i.Breite);
			}

			var y0 = 0.0;

			foreach (var i in Liste)
			{
				// A row is closed before the part that would overflow it. Since Breite is at least
				// every part's width, the first part cannot close an empty row.
				if (y0 + i.Breite > Breite)
				{
					TabHaupt.Liste.Add(WTab1.SetzeNebeneinander());
					y0 = 0.0;
				}
				y0 += i.Breite;
				WTab1.AddTeil(i);
			}
			TabHaupt.Liste.Add(WTab1.SetzeNebeneinander());

			Liste.Clear();

			var f = TabHaupt.SetzeUntereinander(Breite, Format);
			if (f.Breite < Breite)
			{
				f.Breite = Breite;
			}
			return f;
		}

		/// <summary>
		/// Uses LineSkip for both directions and passes this list as the output, so the rendered
		/// blocks are appended here.
		/// </summary>
		public void TabelleAusgeben(TabellenAusgabe t, double LineWidth, double LineSkip, Color LineColor,
			bool hLines, bool vLines, bool hFirst, bool vFirst, bool hLast, bool vLast, bool Umbruch = false,
			bool ErsteWiederholen = false, double BreitenAnteil = 1, double skip = 0, bool clear = true)
		{
			t.LineWidth = LineWidth;
			t.hSkip = LineSkip;
			t.vSkip = LineSkip;
			t.LineColor = LineColor;
			t.hLines = hLines;
			t.vLines = vLines;
			t.hFirst = hFirst;
			t.vFirst = vFirst;
			t.hLast = hLast;
			t.vLast = vLast;

			t.DumpTab(this, Umbruch, ErsteWiederholen, BreitenAnteil, skip, clear);
		}

		/// <summary>
		/// Takes separate horizontal and vertical skips and always clears the table afterwards.
		/// </summary>
		public void TabelleAusgeben(TabellenAusgabe t, double LineWidth, double hSkip, double vSkip, Color LineColor,
			bool hLines, bool vLines, bool hFirst, bool vFirst, bool hLast, bool vLast, bool Umbruch = false,
			bool ErsteWiederholen = false, double BreitenAnteil = 1, double skip = 0)
		{
			t.LineWidth = LineWidth;
			t.hSkip = hSkip;
			t.vSkip = vSkip;
			t.LineColor = LineColor;
			t.hLines = hLines;
			t.vLines = vLines;
			t.hFirst = hFirst;
			t.vFirst = vFirst;
			t.hLast = hLast;
			t.vLast = vLast;

			t.DumpTab(this, Umbruch, ErsteWiederholen, BreitenAnteil, skip, true);
		}

		/// <summary>
		/// Both hooks default to AddSkip and are virtual so subclasses can override them.
		/// </summary>
		public virtual double AddSkipH(double skip) => AddSkip(skip);

		public virtual double AddSkipV(double skip) => AddSkip(skip);
	}
}
