//-----------------------------------------------------------------------------
//  Metafile-Ausgabe: Seitenelemente aufzeichnen, speichern, laden und ausgeben
//-----------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using System.Drawing;
using Cairo;
using Format = Cairo.Format;
using static DruckSystem.PageItem;
using Rectangle = System.Drawing.Rectangle;

namespace DruckSystem
{
	/// <summary>
	/// Base record for everything drawn on a page: the position and size fields are stored by
	/// SaveData, shifted by MoveData and scaled by ScaleData, and Plot adds an offset to them
	/// before output. The static Write and Read helpers define the binary layout every item uses.
	/// </summary>
	internal class PageItem
	{
		public double x, y;				// Position
		public double Breite, Hoehe;	// Ausdehnung

		/// <summary>
		/// Does nothing in the base class; each subclass decides for itself whether it falls inside
		/// the clip region and what to draw.
		/// </summary>
		public virtual void Plot( Ausgabe aus, ClipRegion cl, 
										double dx, double dy )
		{}
		/// <summary>
		/// Numbers are written with BitConverter, so the byte order is that of the running machine.
		/// The matching ReadD and ReadI assume the same order.
		/// </summary>
		public static void Write( Stream st, double d ) {
			st.Write(BitConverter.GetBytes(d), 0, 8);
		}
		public static void Write( Stream st, int d ) {
			st.Write(BitConverter.GetBytes(d), 0, 4);
		}
		/// <summary>
		/// A null string is stored the same way as an empty one: a 4-byte length of 0 and no bytes
		/// after it. It therefore loads back as "".
		/// </summary>
		public static void Write( Stream st, string s ) {
			byte[] buf = Encoding.UTF8.GetBytes( s ?? "" );
			Write( st, buf.Length );
			st.Write(buf, 0, buf.Length);
		}
		/// <summary>
		/// Only R, G and B are stored, 24 bytes in all. ReadC builds the color from these three
		/// values alone.
		/// </summary>
		public static void Write( Stream st, Cairo.Color c ) {
			Write( st, c.R );
			Write( st, c.G );
			Write( st, c.B );
		}
		public static void Write( Stream s, bool b ) {
			s.WriteByte((byte)(b?1:0));
		}
		/// <summary>
		/// Same length-prefixed layout as strings, so ReadBytes can read it back. A null array is
		/// not handled here.
		/// </summary>
		public static void Write( Stream s, byte[] buf ) {
			Write( s, buf.Length );
			s.Write( buf,0, buf.Length );
		}

		public static double ReadD( System.IO.Stream st ) {
			byte[] buf = new byte[8];
			st.Read(buf,0,8);
			return BitConverter.ToDouble(buf,0);
		}
		public static int ReadI( System.IO.Stream st ) {
			byte[] buf = new byte[4];
			st.Read(buf,0,4);
			return BitConverter.ToInt32(buf,0);
		}
		/// <summary>
		/// Reads the 4-byte length that Write(Stream, string) put in front, then exactly that many
		/// UTF-8 bytes.
		/// </summary>
		public static string ReadS( System.IO.Stream st ) {
			int l = ReadI( st );
			byte[] buf = ReadBlock( st, l );
			return Encoding.UTF8.GetString(buf);
		}
		/// <summary>
		/// Rejects negative lengths. On seekable streams it also rejects lengths larger than the
		/// bytes left, so a damaged length cannot allocate a huge buffer. On streams that cannot
		/// seek, only the sign is checked.
		/// </summary>
		private static byte[] ReadBlock( System.IO.Stream st, int n ) {
			if (n < 0 || (st.CanSeek && n > st.Length - st.Position))
				throw new InvalidDataException("Ungültige Datenlänge im Metafile.");
			byte[] buf = new byte[n];
			st.Read(buf,0,n);
			return buf;
		}
		/// <summary>
		/// Resolves a font index stored by a version-2+ text item. The Font records read earlier by
		/// MetaFile.Load must already be in the static fontList.
		/// </summary>
		internal static SchriftDefinition FontAt( int fi ) {
			if (fi < 0 || fi >= MetaFile.fontList.Count)
				throw new InvalidDataException("Ungültiger Schriftindex im Metafile.");
			return MetaFile.fontList[fi];
		}
		public static Cairo.Color ReadC( System.IO.Stream st ) {
			double r = ReadD( st );
			double g = ReadD( st );
			double b = ReadD( st );
			return new Cairo.Color(r,g,b);
		}
		public static bool ReadB( System.IO.Stream st ) {
			return st.ReadByte() != 0;
		}
		public static byte[] ReadBytes( System.IO.Stream s ) {
			int n = ReadI( s );
			return ReadBlock( s, n );
		}

		/// <summary>
		/// Writes the common 32-byte block: x, y, Breite, Hoehe as doubles. Subclasses first write
		/// their type byte, then call this, then append their own fields. LoadData must read in
		/// exactly this order.
		/// </summary>
		public virtual void SaveData( Stream s ) {
			Write( s, x );
			Write( s, y );
			Write( s, Breite );
			Write( s, Hoehe );
		}
		public virtual void LoadData( DruckAusgabe da, Stream s ) {
			x = ReadD( s );
			y = ReadD( s );
			Breite = ReadD( s );
			Hoehe = ReadD( s );
		}
	}

	internal sealed class TextItem : PageItem
	{
		public string Text;
		public SchriftDefinition Font;
		public bool Senkrecht;
		public Cairo.Color fg;

		/// <summary>
		/// Before its own record, a text item may write a separate Font record. Load sees that
		/// record first and appends the font to fontList, so the index fi written below is already
		/// valid when the text item is read.
		/// </summary>
		public override void SaveData( Stream s )
		{
			// Look up the font in the font index; unknown fonts are written once before the item
			string key = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
						Font.FontFamily,Font.FontSize,
						Font.Kursiv,Font.Fett,Font.Durchgestrichen,Font.Unterstrichen);
			int fi;
			// fontIndex and fontList are static and shared by every save. MetaFile.Save clears
			// them first, so indices count from 0 in each file.
			if (!MetaFile.fontIndex.TryGetValue(key, out fi))
			{
				// create a new Font item and a new index
				fi = MetaFile.fontList.Count;
				MetaFile.fontList.Add(Font);
				MetaFile.fontIndex[key] = fi;

				s.WriteByte( (byte)PageItemType.Font);
				Write(s, Font.FontFamily);
				Write(s, Font.FontSize);
				Write(s, Font.Kursiv);
				Write(s, Font.Fett);
				Write(s, Font.Unterstrichen);
				Write(s, Font.Durchgestrichen);
			}

			// Record layout: type byte, base block, text, font index, vertical flag, color.
			s.WriteByte( (byte)PageItemType.Text);
			base.SaveData( s );
			Write( s, Text );
			Write( s, fi );
			Write( s, Senkrecht );
			Write( s, fg );
		}
		/// <summary>
		/// Reads the fields in the order SaveData wrote them. The font field depends on the static
		/// MetaFile.FileVersion, which Load sets before any item is read.
		/// </summary>
		public override void LoadData( DruckAusgabe da, Stream s )
		{
			base.LoadData( da, s );
			Text = ReadS( s );
			
			// Before version 2 the font was stored as a string, afterwards as an index
			if (MetaFile.FileVersion < 2)
			{
				string fs = ReadS(s);
				Font = da.GetFont(fs);
			}
			else
			{
				int fi = ReadI( s );
				Font = FontAt(fi);
			}
			Senkrecht = ReadB( s );
			fg = ReadC( s );
		}
		/// <summary>
		/// The text is drawn whole if any of its four corners lies inside the clip region. It is
		/// not cut at the region's edge. With no region (cl null) it is always drawn.
		/// </summary>
		public override void Plot( Ausgabe aus, ClipRegion cl,
										double dx, double dy )
		{ 
			double x = this.x + dx;
			double y = this.y + dy;
			bool textInRow = cl==null || cl.InClip(x,y) ||  cl.InClip(x + Breite, y) ||
										cl.InClip(x, y + Hoehe) || cl.InClip(x + Breite, y + Hoehe);
			if (textInRow)
				aus.DrawText( Font, Senkrecht, fg, x, y, Breite, Hoehe, Text);
		}
	}

	/// <summary>
	/// Like TextItem, but it also carries four clip margins (cLeft, cRight, cTop, cBottom) that are
	/// stored and passed on to the output's clipping DrawText overload.
	/// </summary>
	internal sealed class ClipTextItem : PageItem
	{
		public string Text;
		public SchriftDefinition Font;
		public bool Senkrecht;
		public Cairo.Color fg;
		public double cLeft, cRight, cTop, cBottom;

		/// <summary>
		/// Uses the same font-record logic as TextItem.SaveData and shares the same static font
		/// table. A font first used by either item type gets one record, and both types then refer
		/// to its index.
		/// </summary>
		public override void SaveData( Stream s )
		{
			// Look up the font in the font index; unknown fonts are written once before the item
			string key = string.Format("{0}|{1}|{2}|{3}|{4}|{5}",
						Font.FontFamily,Font.FontSize,
						Font.Kursiv,Font.Fett,Font.Durchgestrichen,Font.Unterstrichen);
			int fi;
			if (!MetaFile.fontIndex.TryGetValue(key, out fi))
			{
				// create a new Font item and a new index
				fi = MetaFile.fontList.Count;
				MetaFile.fontList.Add(Font);
				MetaFile.fontIndex[key] = fi;

				s.WriteByte( (byte)PageItemType.Font);
				Write(s, Font.FontFamily);
				Write(s, Font.FontSize);
				Write(s, Font.Kursiv);
				Write(s, Font.Fett);
				Write(s, Font.Unterstrichen);
				Write(s, Font.Durchgestrichen);
			}

			// Layout differs from TextItem: the four clip margins come after the font index and
			// before the vertical flag.
			s.WriteByte( (byte)PageItemType.ClipText);
			base.SaveData( s );
			Write( s, Text );
			Write( s, fi );
			Write( s, cLeft );
			Write( s, cRight );
			Write( s, cTop );
			Write( s, cBottom );
			Write( s, Senkrecht );
			Write( s, fg );
		}
		public override void LoadData( DruckAusgabe da, Stream s )
		{
			base.LoadData( da, s );
			Text = ReadS( s );

			// Before version 2 the font was stored as a string, afterwards as an index
			if (MetaFile.FileVersion < 2)
			{
				string fs = ReadS(s);
				Font = da.GetFont(fs);
			}
			else
			{
				int fi = ReadI( s );
				Font = FontAt(fi);
			}
			cLeft = ReadD( s );
			cRight = ReadD( s );
			cTop = ReadD( s );
			cBottom = ReadD( s );
			Senkrecht = ReadB( s );
			fg = ReadC( s );
		}
		/// <summary>
		/// The corner test matches TextItem. The clip margins are not used to decide visibility;
		/// they only go on to the output.
		/// </summary>
		public override void Plot( Ausgabe aus, ClipRegion cl,
										double dx, double dy )
		{ 
			double x = this.x + dx;
			double y = this.y + dy;
			bool textInRow = cl==null || cl.InClip(x,y) ||  cl.InClip(x + Breite, y) ||
											cl.InClip(x, y + Hoehe) || cl.InClip(x + Breite, y + Hoehe);
			if (textInRow)
				aus.DrawText( Font, Senkrecht, fg, x, y, Breite, Hoehe, 
							cLeft, cRight, cTop, cBottom, Text);
		}
	}

	/// <summary>
	/// A line stored as its start (x, y) plus an extent (Breite, Hoehe) and a stroke width wd.
	/// LinesToRegion also reads these lines to build clip limits.
	/// </summary>
	internal sealed class LineItem : PageItem
	{
		public double wd;		// Linienbreite
		public Cairo.Color Farbe;

		public override void SaveData( Stream s )
		{
			s.WriteByte( (byte)PageItemType.Line);
			base.SaveData( s );
			Write( s, wd );
			Write( s, Farbe );
		}
		public override void LoadData( DruckAusgabe da, Stream s )
		{
			base.LoadData( da, s );
			wd = ReadD( s );
			Farbe = ReadC( s );
		}
		public override void Plot( Ausgabe aus, ClipRegion cl,
										double dx, double dy )
		{ 
			// With a region, the end points are limited by the region's limits. xClip is taken at
			// the line's vertical middle and limits the right end; yClip is taken at its
			// horizontal middle and limits the bottom end. The start is never below 0. Example:
			// x=50, Breite=100, xClip returning 120 gives a drawn span of 50 to 120, width 70.
			if (cl != null)
			{
				// Linie am Rand der Region clippen
				double x = this.x + dx;
				double y = this.y + dy;
				double clx= cl.xClip( y + Hoehe/2 );
				double clx0= Math.Max( x, 0 );
				double clx1= Math.Min( x+Breite, clx);
				
				clx= cl.yClip(x+Breite/2);
				double cly0= Math.Max( y, 0);
				double cly1= Math.Min( y + Hoehe, clx);
				
				// Nothing is drawn if clipping leaves a negative extent in either direction.
				if (clx0 <= clx1 && cly0 <= cly1)
				{
					aus.DrawLine(clx0, cly0, clx1 - clx0, cly1 - cly0, wd, Farbe);
				}
			} else
				aus.DrawLine( x + dx, y + dy, Breite, Hoehe, wd, Farbe );
		}
	}

	/// <summary>
	/// A filled rectangle in one color. Its clipping follows LineItem.Plot exactly.
	/// </summary>
	internal sealed class RectItem : PageItem
	{
		public Cairo.Color Farbe;

		public override void SaveData( Stream s )
		{
			s.WriteByte( (byte)PageItemType.Rect);
			base.SaveData( s );
			Write( s, Farbe );
		}
		public override void LoadData( DruckAusgabe da, Stream s )
		{
			base.LoadData( da, s );
			Farbe = ReadC( s );
		}
		public override void Plot( Ausgabe aus, ClipRegion cl,
										double dx, double dy )
		{ 
			// Clips the same way as LineItem: the right and bottom edges are limited by the region
			// at the rectangle's middle, the left and top edges by 0. It is skipped if nothing
			// remains.
			if (cl != null)
			{
				// Rechteck am Rand der Region clippen
				double x = this.x + dx;
				double y = this.y + dy;
				double clx= cl.xClip( y + Hoehe/2 );
				double clx0= Math.Max( x, 0 );
				double clx1= Math.Min( x+Breite, clx);
				
				clx= cl.yClip(x+Breite/2);
				double cly0= Math.Max( y, 0);
				double cly1= Math.Min( y + Hoehe, clx);
				
				if (clx0 <= clx1 && cly0 <= cly1)
				{
					aus.DrawRect(clx0, cly0, clx1 - clx0, cly1 - cly0, Farbe);
				}
			} else
				aus.DrawRect( x + dx, y + dy, Breite, Hoehe, Farbe );
		}
	}
 
	/// <summary>
	/// Holds raw EMF bytes. page marks an image that covers the whole page from (0, 0), which
	/// MetaFile.DrawEMFPage creates.
	/// </summary>
	internal sealed class EMFItem : PageItem
	{
		public byte[] bEMF;
		public bool page;

		public override void SaveData( Stream s )
		{
			s.WriteByte( (byte)PageItemType.EMF);
			base.SaveData( s );
			Write( s, page );
			Write( s, bEMF );
		}
		public override void LoadData( DruckAusgabe da, Stream s )
		{
			base.LoadData( da, s );
			page = ReadB( s );
			bEMF = ReadBytes( s );
		}
		public override void Plot( Ausgabe aus, ClipRegion cl,
										double dx, double dy )
		{ 
			double x = this.x + dx;
			double y = this.y + dy;
			// Besides the four corners, the centre is tested too. An image wider and taller than
			// the clip area then still counts as visible when only its middle overlaps.
			bool conEMF = cl==null || cl.InClip(x,y) ||  cl.InClip(x + Breite, y) ||
										cl.InClip(x, y + Hoehe) || cl.InClip(x + Breite, y + Hoehe) 
										|| cl.InClip(x + Breite / 2, y + Hoehe / 2);
			if (conEMF)
			{
				// A page image is handed on without its offset position; only its size is passed.
				if (page)
				{
					aus.DrawEMFPage(bEMF, Breite, Hoehe);
				}
				else
				{
					aus.DrawEMF(bEMF, x, y, Breite, Hoehe);
				}
			}
		}
	}

	/// <summary>
	/// Records drawing calls as PageItems, not drawing them, and tracks the largest x and y reached
	/// in maxx and maxy. It can save and load this list in a binary format, or replay it to another
	/// Ausgabe.
	/// </summary>
	public sealed class MetaFile : Ausgabe
	{
		readonly DruckAusgabe da;
		/// <summary>
		/// Static, so the last file loaded sets how item records are read for every MetaFile.
		/// Version 2 changed text fonts from names to indices; version 3 added the underline and
		/// strikethrough flags to Font records.
		/// </summary>
		public static int FileVersion = 0;        // Version of the last loaded file
 
		// All recorded page items
		readonly List<PageItem> Items;

		// Fonts referenced by index in the file
		public static List<SchriftDefinition> fontList = new List<SchriftDefinition>();
		// Quick lookup: "Family|Size|Kursiv|Fett|Durchgestrichen|Unterstrichen" -> index
		public static Dictionary<string, int> fontIndex = new Dictionary<string, int>();
		
		// Dimensions
		public double maxx;
		public double maxy;

		public bool Senkrecht;
		public Cairo.Color Hintergrund;
		public bool HatHintergrund;

		/// <summary>
		/// Starts empty with extents of 0 and no background. The background flag and color are not
		/// stored by Save.
		/// </summary>
		public MetaFile(DruckAusgabe da)
		{
			this.da = da;
			Items = new List<PageItem>();
			maxx = 0;
			maxy = 0;
			Senkrecht = false;
			HatHintergrund = false;
		}
		/// <summary>
		/// Header is version (always 3 here), item count, maxx, maxy, 24 bytes in all. Font records
		/// written by text items are not counted in nitems.
		/// </summary>
		public void Save( Stream st )
		{
			// Reset the font table so each saved file carries its own fonts
			fontList.Clear();
			fontIndex.Clear();

			int nitems = Items.Count;
			int vers = 3;	

			st.Write(BitConverter.GetBytes(vers), 0 ,4);   // File version as 4-byte int
			st.Write(BitConverter.GetBytes(nitems), 0 ,4); // Items count as 4-byte int
			st.Write(BitConverter.GetBytes(maxx), 0 ,8);
			st.Write(BitConverter.GetBytes(maxy), 0 ,8);
			foreach(PageItem i in Items)
				i.SaveData(st);
		}
		/// <summary>
		/// Clears the shared font table and this file's items, then reads the header. The version
		/// must be read before any item, because item LoadData checks FileVersion.
		/// </summary>
		public void Load( Stream st )
		{
			// Reset the font table and the item list before loading
			fontList.Clear();
			fontIndex.Clear();
			Clear();

			byte[] buf = new byte[8];
			st.Read(buf,0,4);			// version as 4-byte int
			FileVersion = BitConverter.ToInt32(buf,0);
			st.Read(buf,0,4);			// Items count as 4-byte int
			int nitems = BitConverter.ToInt32(buf,0);
			st.Read(buf,0,8);
			maxx = BitConverter.ToDouble(buf,0);
			st.Read(buf,0,8);
			maxy = BitConverter.ToDouble(buf,0);

			// nitems counts only drawable items. Font records are read in the switch but do not
			// lower it, so a file with 3 items and 2 fonts takes 5 passes.
			while (nitems > 0)
			{
				int tb = st.ReadByte();
				// ReadByte returns -1 at end of stream; the loop stops there instead of counting
				// down forever.
				if (tb < 0)
					throw new InvalidDataException("Unerwartetes Ende des Metafiles.");
				var itype = (PageItemType)tb;
				PageItem item= null;
				switch (itype)
				{
					case PageItemType.EMF: item = new EMFItem(); break;
					case PageItemType.Image: item = new ImageItem(); break;
					case PageItemType.Line: item = new LineItem(); break;
					case PageItemType.Rect: item = new RectItem(); break;
					case PageItemType.Text: item = new TextItem(); break;
					case PageItemType.ClipText: item = new ClipTextItem(); break;
					// Read and Cache the Font Information
					case PageItemType.Font:
					{
						// get Schrift (Font) Specifications from item
						string fs = ReadS(st);
						double fg = ReadD(st);
						bool fsk = ReadB(st);
						bool fst = ReadB(st);
						bool fsp = false;
						bool fsd = false;
						// Version 3 and later store two more flags; older files have only Kursiv
						// and Fett, and the other two default to false.
						if (MetaFile.FileVersion >= 3)
						{
							fsp = ReadB(st);
							fsd = ReadB(st);
						}

						SchriftDefinition pf = da.GetFont(fs, fg, fst, fsk, fsp, fsd);

						// Font index for the following text items
						fontList.Add(pf);
						break;
					}
				}
				if (item != null)
				{
					item.LoadData(da, st);
					Items.Add(item);
					nitems--;
				}
			}
		}
		public void Clear()
		{
			Items.Clear();
			maxx = 0;
			maxy = 0;
		}
		public bool IstLeer()
		{
			return Items.Count == 0;
		}
		public void SetHintergrund( Cairo.Color bg )
		{
			Hintergrund = bg;
			HatHintergrund = true;
		}

		// Ausgabe-Implementierung
		public double TextWidth(SchriftDefinition Font, string Text)
		{
			return da.TextWidth(Font, Text);
		}
		public double TextHeight(SchriftDefinition Font, string Text)
		{
			return da.TextHeight(Font, Text);
		}
		public void DrawText(SchriftDefinition Font, bool Senkrecht, Cairo.Color fg,
							 double x, double y, double Breite, double Hoehe, 
							 string Text)
		{
			// A negative Breite means the caller has not measured the text. For vertical text, the
			// measured width and height are swapped into Hoehe and Breite.
			if (Breite < 0)
			{ // Länge des Textes muss noch berechnet werden
				if (Senkrecht)
					da.TextAusmessen(Font, Text, out Hoehe, out Breite);
				else
					da.TextAusmessen(Font, Text, out Breite, out Hoehe);
			}

			// Extents grow with the far edge only; a negative x or y does not lower maxx or maxy.
			maxx = Math.Max(maxx, x + Breite);
			maxy = Math.Max(maxy, y + Hoehe);
			TextItem i = new TextItem();
			i.x = x;
			i.y = y;
			i.Breite = Breite;
			i.Hoehe = Hoehe;
			i.Font = Font;
			i.Senkrecht = Senkrecht;
			i.fg = fg;
			i.Text = Text;
			Items.Add(i);
		}
		public void DrawText(SchriftDefinition Font, bool Senkrecht, Cairo.Color fg,
							 double x, double y, double Breite, double Hoehe, 
							 double cLeft, double cRight, double cTop, double cBottom, string Text)
		{
			if (Breite < 0)
			{ // Länge des Textes muss noch berechnet werden
				if (Senkrecht)
					da.TextAusmessen(Font, Text, out Hoehe, out Breite);
				else
					da.TextAusmessen(Font, Text, out Breite, out Hoehe);
			}

			maxx = Math.Max(maxx, x + Breite);
			maxy = Math.Max(maxy, y + Hoehe);
			ClipTextItem i = new ClipTextItem();
			i.x = x;
			i.y = y;
			i.Breite = Breite;
			i.Hoehe = Hoehe;
			i.Font = Font;
			i.Senkrecht = Senkrecht;
			i.fg = fg;
			i.Text = Text;
			i.cLeft = cLeft;
			i.cRight = cRight;
			i.cTop = cTop;
			i.cBottom = cBottom;
			Items.Add(i);
		}
		/// <summary>
		/// Both ends are checked against the extents, so a negative dx or dy still counts the
		/// larger of the two ends.
		/// </summary>
		public void DrawLine(double x, double y, double dx, double dy,
						double wd, Cairo.Color Farbe)
		{
			maxx = Math.Max(maxx, x);
			maxx = Math.Max(maxx, x + dx);
			maxy = Math.Max(maxy, y);
			maxy = Math.Max(maxy, y + dy);
			LineItem i = new LineItem();
			i.x = x;
			i.y = y;
			i.Breite = dx;
			i.Hoehe = dy;
			i.wd = wd;
			i.Farbe = Farbe;
			Items.Add(i);
		}
		public void DrawRect(double x, double y, double dx, double dy,
						Cairo.Color Farbe)
		{
			maxx = Math.Max(maxx, x);
			maxx = Math.Max(maxx, x + dx);
			maxy = Math.Max(maxy, y);
			maxy = Math.Max(maxy, y + dy);
			RectItem i = new RectItem();
			i.x = x;
			i.y = y;
			i.Breite = dx;
			i.Hoehe = dy;
			i.Farbe = Farbe;
			Items.Add(i);
		}
		public void DrawImage(Cairo.ImageSurface im,
							  double x, double y, double w, double h,
							  bool callerDispose = true)
		{
			maxx = Math.Max(maxx, x);
			maxx = Math.Max(maxx, x + w);
			maxy = Math.Max(maxy, y);
			maxy = Math.Max(maxy, y + h);
			ImageItem i = new ImageItem();
			i.x = x;
			i.y = y;
			i.Breite = w;
			i.Hoehe = h;
			
			// With callerDispose true, the image is painted into a new surface of the same format
			// and size, so the caller may dispose the original. Otherwise the given surface is
			// kept as is. Either way the kept surface is added to da.DisposeList for later
			// release.
			if (callerDispose) {
				i.Bilddaten = new Cairo.ImageSurface(im.Format, im.Width, im.Height);
				using (var crk = new Cairo.Context(i.Bilddaten)) {
					crk.SetSource(im);
					crk.Paint();
				}
			} else {
				i.Bilddaten = im;
			}
			da.DisposeList.Add(i.Bilddaten);
			
			Items.Add(i);
		}
		public void DrawEMF(byte[] bEMF, double x, double y, double w, double h)
		{
			maxx = Math.Max(maxx, x);
			maxx = Math.Max(maxx, x + w);
			maxy = Math.Max(maxy, y);
			maxy = Math.Max(maxy, y + h);
			EMFItem i = new EMFItem();
			i.x = x;
			i.y = y;
			i.Breite = w;
			i.Hoehe = h;
			i.bEMF = bEMF;
			i.page = false;
			Items.Add(i);
		}
		/// <summary>
		/// Placed at (0, 0); the extents grow to at least w by h.
		/// </summary>
		public void DrawEMFPage(byte[] bEMF, double w, double h)
		{
			maxx = Math.Max(maxx, 0);
			maxx = Math.Max(maxx, w);
			maxy = Math.Max(maxy, 0);
			maxy = Math.Max(maxy, h);
			EMFItem i = new EMFItem();
			i.x = 0;
			i.y = 0;
			i.Breite = w;
			i.Hoehe = h;
			i.bEMF = bEMF;
			i.page = true;
			Items.Add(i);
		}
		/// <summary>
		/// Replays items in recording order onto aus, shifted by (dx, dy). Each item does its own
		/// check against cl.
		/// </summary>
		public void Plot(Ausgabe aus, double dx, double dy, ClipRegion cl = null)
		{
			foreach(PageItem i in Items)
				i.Plot(aus, cl, dx, dy);
		}
		/// <summary>
		/// Shifts every item and the extents in place, so later Plot and Save calls see the new
		/// coordinates.
		/// </summary>
		public void MoveData(double dx, double dy)
		{
			maxx += dx;
			maxy += dy;
			foreach (PageItem i in Items)
			{
				i.x += dx;
				i.y += dy;
			}
		}
		/// <summary>
		/// Scales positions, sizes and extents about the origin: sc=2 turns an item at x=10,
		/// Breite=5 into x=20, Breite=10. Line width wd is not scaled.
		/// </summary>
		public void ScaleData(double sc)
		{
			maxx *= sc;
			maxy *= sc;
			foreach (PageItem i in Items)
			{
				i.Breite *= sc;
				i.Hoehe *= sc;
				i.x *= sc;
				i.y *= sc;
			}
		}
		/// <summary>
		/// Moves m2's items into this file and shifts them by (dx, dy) on the way. m2 is left
		/// empty, but its maxx and maxy keep the shifted values. A background set on m2 replaces
		/// this file's background.
		/// </summary>
		public void AddData(MetaFile m2, double dx, double dy)
		{
			if (m2 != null)
			{
				m2.MoveData(dx, dy);
				Items.AddRange( m2.Items );
				maxx = Math.Max( maxx, m2.maxx);
				maxy = Math.Max( maxy, m2.maxy);
				if (m2.HatHintergrund)
					SetHintergrund( m2.Hintergrund ); 
				m2.Items.Clear();
			}
		}
		/// <summary>
		/// Each line, shifted by (dx, dy), becomes a limit widened by its width wd. A wide line
		/// (Breite &gt; Hoehe) adds a y limit over its x range: x=10, y=100, Breite=200, wd=1 gives
		/// AddYLimit(9, 211, 99). Any other line adds an x limit over its y range.
		/// </summary>
		public void LinesToRegion(double dx, double dy, ClipRegion r)
		{
			double x, y;
			foreach (PageItem i in Items)
			{
				LineItem l = i as LineItem;
				if (l != null)
				{
					x = l.x + dx;
					y = l.y + dy;
					if (l.Breite > l.Hoehe)
						r.AddYLimit(x - l.wd, x + l.Breite + l.wd, y - l.wd);
					else
						r.AddXLimit(y - l.wd, y + l.Hoehe + l.wd, x - l.wd);
				}
			}
			r.CutCliplist();
			// Limits in the first half of the page are discarded
			if (  r.GetXLimit() < da.SeitenBreite / 2 ) r.ClearXLimit();
			if (  r.GetYLimit() < da.SeitenHoehe / 2 ) r.ClearYLimit();
		}
	}

	/// <summary>
	/// Clip limit: range from MinCor to MaxCor with limit Value.
	/// </summary>
	internal sealed class ClipItem
	{
		/// <summary>
		/// A limit Value that applies across the coordinate range from MinCor to MaxCor. The
		/// constructor does not check that c1 is at most c2.
		/// </summary>
		public double MinCor, MaxCor, Value;
		public ClipItem(double c1, double c2, double v)
		{
			MinCor = c1;
			MaxCor = c2;
			Value = v;
		}
	}
}
