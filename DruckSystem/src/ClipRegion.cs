/*
 * Keeps clipping limits inside a MaxX by MaxY area as lists of spans, each covering coordinates
 * MinCor to MaxCor and carrying a limit Value. AddXLimit and AddYLimit clamp a span to the area
 * and pass it through AddLimit into a Max list and a Top list for each axis. xClip, yClip and
 * InClip read only the Max lists. CutCliplist removes from the Max lists the parts that match Top
 * spans, and Plot draws the spans.
 */
using System;
using System.Collections.Generic;
using Cairo;

namespace DruckSystem
{
	public sealed class ClipRegion
	{
		/// <summary>
		/// CutList uses this tolerance both to treat two Values as equal and to drop spans shorter
		/// than it.
		/// </summary>
		const double NullWert = 0.01;
		static readonly Color Rot = new Color(1, 0, 0);
		static readonly Color Grün = new Color(0, 1, 0);
		static readonly Color Blau = new Color(0, 0, 1);

		private double MaxX;
		private double MaxY;
		private List<ClipItem> yMax;
		private List<ClipItem> yTop;
		private List<ClipItem> xMax;
		private List<ClipItem> xTop;

		public ClipRegion(double maxx, double maxy)
		{
			yMax = new List<ClipItem>();
			yTop = new List<ClipItem>();
			xMax = new List<ClipItem>();
			xTop = new List<ClipItem>();

			MaxX = maxx;
			MaxY = maxy;
		}

		/// <summary>
		/// Draws each vertical limit in red and each horizontal limit in green, along its span at
		/// its Value. A thick blue line then marks the smallest limit of each axis across the whole
		/// area.
		/// </summary>
		public void Plot(MetaFile mf)
		{
			foreach (var i in xMax)
				mf.DrawLine(i.Value, i.MinCor, 0, i.MaxCor - i.MinCor, 1, Rot);
			var limit = GetXLimit();
			mf.DrawLine(limit, 0, 0, MaxY, 2, Blau);

			foreach (var i in yMax)
				mf.DrawLine(i.MinCor, i.Value, i.MaxCor - i.MinCor, 0, 1, Grün);
			limit = GetYLimit();
			mf.DrawLine(0, limit, MaxX, 0, 2, Blau);
		}

		/// <summary>
		/// Inserts span [cMin, cMax] so that, where spans overlap, the larger Value keeps the
		/// shared part. Example: with [0,10]=5 present, adding [3,6]=8 leaves [0,3]=5, [6,10]=5 and
		/// [3,6]=8.
		/// </summary>
		private void AddLimit(List<ClipItem> list, double cMin, double cMax, double Value)
		{
			// The loop works on a snapshot because it adds, removes and resizes entries, and
			// pieces appended during the loop are not visited again.
			foreach (var i in list.ToArray())
				if (cMin <= i.MaxCor && cMax >= i.MinCor)
				{
					// If an existing span encloses the new one, a higher existing Value discards
					// the new span. Otherwise the existing span is cut into a left part and a
					// right copy.
					if (i.MinCor <= cMin && i.MaxCor >= cMax)
					{	// |OOOOO|
						// |IIIII|
						if (i.Value > Value)
							return;
						list.Add(new ClipItem(cMax, i.MaxCor, i.Value));
						i.MaxCor = cMin;
					}
					else if (i.MinCor > cMin && i.MaxCor < cMax)
					{	//   |III|
						// |OOOOOOO|
						if (Value < i.Value)
						{
							// If a higher span lies inside the new one, the part to its left is
							// inserted recursively and this call goes on with the part to its
							// right.
							AddLimit(list, cMin, i.MinCor, Value);
							cMin = i.MaxCor;
						}
						else
							list.Remove(i);
					}
					else if (i.MinCor < cMin && i.MaxCor < cMax)
					{	//   |III|
						// |OOOOO|
						if (i.Value > Value)
							cMin = i.MaxCor;
						else
							i.MaxCor = cMin;
					}
					else if (i.MaxCor > cMax)
					{	// |III|
						// |OOOOO|
						if (i.Value > Value)
							cMax = i.MinCor;
						else
							i.MinCor = cMax;
					}
				}
			list.Add(new ClipItem(cMin, cMax, Value));
		}

		/// <summary>
		/// The x range is clamped to [0, MaxX] and dropped if nothing is left. A y at or beyond
		/// MaxY goes only into yTop.
		/// </summary>
		public void AddYLimit(double x0, double x1, double y)
		{
			x0 = Math.Max(x0, 0);
			x1 = Math.Min(x1, MaxX);
			if (x0 <= x1)
			{
				if (y < MaxY)
					AddLimit(yMax, x0, x1, y);
				AddLimit(yTop, x0, x1, y);
			}
		}

		public void AddXLimit(double y0, double y1, double x)
		{
			y0 = Math.Max(y0, 0);
			y1 = Math.Min(y1, MaxY);
			if (y0 <= y1)
			{
				if (x < MaxX)
					AddLimit(xMax, y0, y1, x);
				AddLimit(xTop, y0, y1, x);
			}
		}

		/// <summary>
		/// Returns the lowest Value among the yMax spans whose closed range contains x, or MaxY
		/// when no span does.
		/// </summary>
		public double yClip(double x)
		{
			var minY = MaxY;
			foreach (var i in yMax)
				if (x >= i.MinCor && x <= i.MaxCor)
					minY = Math.Min(minY, i.Value);
			return minY;
		}

		public double xClip(double y)
		{
			var minX = MaxX;
			foreach (var i in xMax)
				if (y >= i.MinCor && y <= i.MaxCor)
					minX = Math.Min(minX, i.Value);
			return minX;
		}

		public bool InClip(double x, double y) => x >= 0 && x <= xClip(y) && y >= 0 && y <= yClip(x);

		/// <summary>
		/// Takes the lowest Value in the whole list, whatever its span, capped at cmax. An empty
		/// list yields cmax.
		/// </summary>
		private double ListMin(List<ClipItem> l, double cmax)
		{
			var r = cmax;
			foreach (var i in l)
				r = Math.Min(r, i.Value);
			return r;
		}

		public double GetXLimit() => ListMin(xMax, MaxX);

		public double GetYLimit() => ListMin(yMax, MaxY);

		public void ClearXLimit()
		{
			xMax.Clear();
			xTop.Clear();
		}

		public void ClearYLimit()
		{
			yMax.Clear();
			yTop.Clear();
		}

		/// <summary>
		/// Removes from MaxList every part covered by a TopList span whose Value is within NullWert
		/// of its own. A covered middle splits the span in two, an overlapped end is trimmed, and a
		/// fully covered span is removed. Leftovers shorter than NullWert are dropped at the end.
		/// </summary>
		private void CutList(List<ClipItem> MaxList, List<ClipItem> TopList)
		{
			foreach (var i in TopList)
				foreach (var j in MaxList.ToArray())
					if (Math.Abs(j.Value - i.Value) < NullWert && j.MaxCor >= i.MinCor && j.MinCor <= i.MaxCor)
					{
						var minC = j.MinCor < i.MinCor;
						var maxC = j.MaxCor > i.MaxCor;
						if (minC && maxC)
						{
							MaxList.Add(new ClipItem(i.MaxCor, j.MaxCor, j.Value));
							j.MaxCor = i.MinCor;
						}
						else if (minC)
							j.MaxCor = i.MinCor;
						else if (maxC)
							j.MinCor = i.MaxCor;
						else
							MaxList.Remove(j);
					}
			foreach (var i in MaxList.ToArray())
				if (Math.Abs(i.MinCor - i.MaxCor) < NullWert)
					MaxList.Remove(i);
		}

		public void CutCliplist()
		{
			CutList(xMax, xTop);
			CutList(yMax, yTop);
		}
	}
}
