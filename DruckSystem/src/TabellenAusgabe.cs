/*
 * Lays out a table of pre-rendered cells. Rows are collected with AddItem and EndLine, and each
 * column's width follows its widest cell. DumpTab renders the rows into MetaFiles with optional
 * grid lines, padding and cell backgrounds, and appends each one as a DA_Teil to the output list.
 * With Umbrechen the columns are split into blocks that fit the page width, optionally repeating
 * the first column in each block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;

namespace DruckSystem
{
	public abstract class TabellenAusgabe
	{
		/// <summary>
		/// Columns eqStart to eqEnd (1-based) get one common width when the table has at most
		/// eqColumns columns.
		/// </summary>
		public int eqColumns;
		public int eqStart;
		public int eqEnd;
		public DruckAusgabe da;

		public double LineWidth;
		public double hSkip;
		public double vSkip;
		public Color LineColor;
		public bool hLines;
		public bool vLines;
		public bool hFirst;
		public bool vFirst;
		public bool hLast;
		public bool vLast;

		public abstract void Clear();
		public abstract void AddItem(Teil t);
		public abstract void EndLine();
		public abstract void DumpTab(TeilListe Ausgabe, bool Umbrechen = false, bool ErsteWiederholen = false, double BreitenAnteil = 1, double skip = 0, bool clear = true);

		protected TabellenAusgabe(DruckAusgabe da) => this.da = da;
	}

	public sealed class DA_TabellenAusgabe : TabellenAusgabe
	{
		private readonly List<double> Breiten;
		private readonly List<List<MetaFile>> Lines;
		private List<MetaFile> CurLine;

		public DA_TabellenAusgabe(DruckAusgabe da) : base(da)
		{
			Lines = new List<List<MetaFile>>();
			Breiten = new List<double>();
			Clear();
		}

		public override void Clear()
		{
			Lines.Clear();
			CurLine = new List<MetaFile>();
			Breiten.Clear();
			eqColumns = 0;
			eqStart = 1;
			eqEnd = 0;
		}

		public override void AddItem(Teil t)
		{
			// Only DA_Teil is accepted, and any other Teil subtype throws InvalidCastException.
			var Item = (DA_Teil)t;
			var mf = Item.mf;
			var breite = Item.Breite;
			var länge = Item.Laenge;

			CurLine.Add(mf);

			breite = Math.Max(mf.maxx, breite);
			länge = Math.Max(mf.maxy, länge);
			while (Breiten.Count < CurLine.Count)
				Breiten.Add(0);
			// A column's width is the largest of each cell's stated Breite and drawn width over
			// all rows so far.
			Breiten[CurLine.Count - 1] = Math.Max(Breiten[CurLine.Count - 1], breite);
		}

		public override void EndLine()
		{
			Lines.Add(CurLine);
			CurLine = new List<MetaFile>();
		}

		public override void DumpTab(TeilListe Ausgabe, bool Umbrechen = false, bool ErsteWiederholen = false, double BreitenAnteil = 1, double skip = 0, bool clear = true)
		{
			if (CurLine.Count > 0)
				EndLine();


			// With the defaults set in Clear (0, 1, 0), a non-empty table skips this block and an
			// empty one loops over nothing.
			if (!(Breiten.Count > eqColumns))
			{
				var s = Math.Max(1, eqStart);
				var e = Math.Min(eqEnd, Breiten.Count);
				var b = 0.0;
				for (var i = s; i <= e; i++)
					b = Math.Max(b, Breiten[i - 1]);
				for (var i = s; i <= e; i++)
					Breiten[i - 1] = b;
			}
			var b1 = 0.0;
			int d;
			// Each pass renders columns c to d into its own MetaFile. Without Umbrechen, d is the
			// last column and there is a single pass.
			for (var c = 1; c <= Breiten.Count; c = d + 1)
			{
				var mf = new MetaFile(da);
				d = Breiten.Count;
				if (Umbrechen)
				{
					// d starts at the block's first column, or at least 2 when column 1 repeats,
					// so each block takes at least one column. It then grows while the block that
					// includes column d + 1 still fits into (SeitenBreite - skip) * BreitenAnteil.
					d = ErsteWiederholen ? Math.Max(2, c) : c;
					for (; d < Breiten.Count; d++)
					{
						b1 = 0;
						var nd = d + 1;
						if (c == 0 && vFirst || c > 1 && vLines)
							b1 += LineWidth;
						b1 += vSkip;
						if (ErsteWiederholen && c != 1)
						{
							b1 += Breiten[0];
							if (vLines)
								b1 += LineWidth;
							b1 += vSkip;
						}
						for (var i = c; i <= nd; i++)
						{
							b1 += Breiten[i - 1];
							if (vLines && i != nd)
								b1 += LineWidth;
							b1 += vSkip;
						}
						if (nd == Breiten.Count && vLast || nd != Breiten.Count && vLines)
							b1 += LineWidth;
						b1 += vSkip;
						if (b1 > (da.SeitenBreite - skip) * BreitenAnteil)
							break;
					}
				}
				// l holds the 1-based columns drawn in this block, with column 1 first when it
				// repeats.
				var l = new List<int>();
				if (ErsteWiederholen && c != 1)
					l.Add(1);
				for (var i = c; i <= d; i++)
					l.Add(i);
				var Y = 0.0;
				var y = 0.0;
				if (hFirst)
					y += LineWidth;
				var Höhen = new double[Lines.Count];
				// A row's height is the tallest cell in this block only, so the same row can have
				// different heights in different blocks.
				for (var line = 0; line < Lines.Count; line++)
				{
					var L = Lines[line];

					var höhe = 0.0;
					foreach (var i in l)
						if (i <= L.Count && L[i - 1] != null)
						{
							höhe = Math.Max(höhe, L[i - 1].maxy);
						}
					Höhen[line] = höhe;

					b1 = 0;
					if (l[0] == 1 && vFirst || l[0] > 1 && vLines)
						b1 += LineWidth;
					y += hSkip / 2;
					foreach (var i in l)
					{
						var mf1 = i <= L.Count ? L[i - 1] : null;

						b1 += vSkip / 2;
						if (mf1 != null)
						{
							// hier erst ausgeben wenn alle TeilElemente bearbeitet wurden, erst dadurch kann die maximale Höhe bestimmt werden
							if (mf1.HatHintergrund)
							{
								// The background is widened by the half skips and the adjoining
								// line widths so that it fills the cell padding up to the grid
								// lines.
								var x0 = b1;
								var y0 = y;
								var x1 = Breiten[i - 1];
								var y1 = höhe;

								if ((vFirst && i == 1) || (vLines && i != 1))
								{
									x0 -= LineWidth;
									x1 += LineWidth;
								}
								x0 -= vSkip / 2;
								x1 += vSkip / 2;

								if ((vLast && i == Breiten.Count) || (vLines && i != Breiten.Count))
								{
									x1 += LineWidth;
								}
								x1 += vSkip / 2;

								if ((hFirst && line == 0) || (hLines && line != 0))
								{
									y0 -= LineWidth;
									y1 += LineWidth;
								}
								y0 -= hSkip / 2;
								y1 += hSkip / 2;
								if ((hLast && line == Lines.Count - 1) || (hLines && line != Lines.Count - 1))
								{
									y1 += LineWidth;
								}
								y1 += hSkip / 2;

								mf.DrawRect(x0, y0, x1, y1, mf1.Hintergrund);
							}
							// Senkrecht cells sit at the bottom of the row, and all other cells at
							// the top.
							if (mf1.Senkrecht)
							{
								mf1.Plot(mf, b1, y + höhe - mf1.maxy);
							}
							else
							{
								mf1.Plot(mf, b1, y);
							}
						}
						b1 += Breiten[i - 1];
						if (vLines && i != d)
							b1 += LineWidth;
						b1 += vSkip / 2;
					}
					if (d == Breiten.Count && vLast || d != Breiten.Count && vLines)
						b1 += LineWidth;
					// Y holds the widest row extent in x. It sets the length of the horizontal
					// lines and the position of the right border.
					Y = Math.Max(Y, b1);
					y += höhe;
					if (hLines && line != Lines.Count - 1)
						y += LineWidth;
					y += hSkip / 2;
				}
				if (hLast)
					y += LineWidth;
				var Y1 = y;
				if (hFirst)
					mf.DrawLine(0, 0, Y, 0, LineWidth, LineColor);
				if (hLast)
					mf.DrawLine(0, Y1, Y, 0, LineWidth, LineColor);
				// Inner horizontal lines are placed again from the stored row heights, one after
				// each row except the last.
				if (hLines)
				{
					y = hSkip / 2;
					if (hFirst)
						y += LineWidth + hSkip / 2;
					for (var line = 0; line < Lines.Count - 1; line++)
					{
						y += Höhen[line];
						mf.DrawLine(0, y, Y, 0, LineWidth, LineColor);
						y += LineWidth + hSkip;
					}
				}
				if (l[0] == 1 && vFirst || l[0] != 1 && vLines)
					mf.DrawLine(0, 0, 0, Y1, LineWidth, LineColor);
				if (d == Breiten.Count && vLast || d != Breiten.Count && vLines)
					mf.DrawLine(Y, 0, 0, Y1, LineWidth, LineColor);
				if (vLines)
				{
					b1 = vSkip / 2;
					if (l[0] == 1 && vFirst || l[0] != 1 && vLines)
						b1 += LineWidth + vSkip / 2;
					foreach (var i in l)
					{
						b1 += Breiten[i - 1];
						mf.DrawLine(b1, 0, 0, Y1, LineWidth, LineColor);
						b1 += LineWidth + vSkip;
					}
				}

				var df = new DA_Teil();
				df.mf = mf;
				df.Breite = mf.maxx + 1;
				df.Laenge = mf.maxy + 1;
				Ausgabe.AddTeil(df);
			}
			// With clear false the rows and widths are kept, so a later DumpTab renders them
			// again.
			if (clear)
				Clear();
		}
	}
}
