using System;
using System.Runtime.InteropServices;
using Pango;


namespace DruckSystem
{
	public sealed partial class SchriftDefinition : IDisposable
	{
		public double ZifferBreite;
		public double ZeichenHöhe;
		public double FontSize;
		public string FontFamily;
		public bool Unterstrichen;
		public bool Durchgestrichen;
		public bool Fett;
		public bool Kursiv;
		public string fName;

		internal const string LIBPANGO = "libpango-1.0-0.dll";

		[DllImport(LIBPANGO, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr pango_attr_list_new();

		[DllImport(LIBPANGO, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr pango_attr_underline_new(Underline underline);

		[DllImport(LIBPANGO, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr pango_attr_rise_new(int rise);

		[DllImport(LIBPANGO, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr pango_attr_strikethrough_new([MarshalAs(UnmanagedType.Bool)] bool strikethrough);

		[DllImport(LIBPANGO, CallingConvention = CallingConvention.Cdecl)]
		static extern void pango_attr_list_insert(IntPtr list, IntPtr attr);

		[DllImport(LIBPANGO, CallingConvention = CallingConvention.Cdecl)]
		static extern void pango_layout_set_attributes(IntPtr layout, IntPtr attrList);

		public Pango.Layout layout;
		public DruckAusgabe da;
		Pango.FontDescription Font;
		Cairo.Context ctx;

		public SchriftDefinition(DruckAusgabe da, string FontName) : this(da, FontName, -1, false)
		{ }

		public void Dispose()
		{
			layout?.Dispose();
			layout = null;
			Font?.Dispose();
			Font = null;
		}

		public SchriftDefinition(DruckAusgabe da, string FontName, double FontSize, bool StyleSetzen,
						bool Kursiv = false, bool Fett = false, bool Unterstrichen = false, bool Durchgestrichen = false)
		{
			DoInit(da, FontName, FontSize, StyleSetzen, Kursiv, Fett, Unterstrichen, Durchgestrichen);
			// Registered with da so it is disposed together with the output; ReInit moves this
			// registration when the output changes.
			da.DisposeList.Add(this);//SchriftDefinition muss auf jeden Fall entsorgt werden
		}

		/// <summary>
		/// wird von außen bei jedem Zugriff auf diese Schrift aufgerufen
		/// </summary>
		/// <param name="force">wenn true, dann immer neue Fontdefinition erzeugen</param>
		/// <param name="daNeu">wenn !null, dieses DruckAusgabe verwenden</param>
		public void ReInit(bool force, DruckAusgabe daNeu = null)
		{
			if (da != daNeu && daNeu != null)
			{
				da.DisposeList.Remove(this);
				daNeu.DisposeList.Add(this);
				da = daNeu;
				force = true;
			}

			// The layout is bound to a Cairo context, so it is rebuilt when da's context has
			// changed since the last init.
			if (force || ctx.Handle != da.cc.Handle)
			{
				layout?.Dispose();
				layout = null;
				DoInit(da, fName, FontSize, true, Kursiv, Fett, Unterstrichen, Durchgestrichen);
			}

			// Registers this font under all its attributes, so GetFont calls with the same values
			// can find it in da's cache.
			var Key = string.Format("{0}|{1}|{2}|{3}|{4}|{5}", fName, FontSize, Fett, Kursiv, Unterstrichen, Durchgestrichen);
			da.fontCache[Key] = this;
			da.fontIDX.Add(this);
		}

		public Cairo.ScaledFont GetScaledFont()
		{
			// Builds a Cairo font from family, slant and weight only; underline and strikethrough
			// are not part of it.
			ctx.SelectFontFace(this.FontFamily, Kursiv ? Cairo.FontSlant.Italic : Cairo.FontSlant.Normal, Fett ? Cairo.FontWeight.Bold : Cairo.FontWeight.Normal);
			ctx.SetFontSize(FontSize);
			return ctx.GetScaledFont();
		}

		/// <summary>
		/// frage nach einer Schrift im gleichen da, gleiche Attribute außer mit andere Skalierung
		/// </summary>
		public SchriftDefinition GetScaled(double scale)
		{
			// Asks the current da, so the result lives in the same output as this font, e.g. size
			// 10 scaled by 1.5 asks for size 15.
			return da.GetFont(this.fName, this.FontSize * scale, this.Fett, this.Kursiv, this.Unterstrichen, this.Durchgestrichen);
		}

		/// <summary>
		/// frage nach einer Schrift im gleichen da, gleiche Attribute außer einen --> fett
		/// </summary>
		public SchriftDefinition GetFett(bool fett)
		{
			return da.GetFont(this.fName, this.FontSize, fett, this.Kursiv, this.Unterstrichen, this.Durchgestrichen);
		}

		/// <summary>
		/// frage nach einer Schrift im gleichen da, gleiche Attribute außer einen --> kursiv
		/// </summary>
		public SchriftDefinition GetKursiv(bool kursiv)
		{
			return da.GetFont(this.fName, this.FontSize, this.Fett, kursiv, this.Unterstrichen, this.Durchgestrichen);
		}

		/// <summary>
		/// frage nach einer Schrift im gleichen da, gleiche Attribute außer einen --> unterstrichen
		/// </summary>
		public SchriftDefinition GetUnterstrichen(bool unterstrichen)
		{
			return da.GetFont(this.fName, this.FontSize, this.Fett, this.Kursiv, unterstrichen, this.Durchgestrichen);
		}

		/// <summary>
		/// frage nach einer Schrift im gleichen da, gleiche Attribute außer einen --> durchgestrichen
		/// </summary>
		public SchriftDefinition GetDurchgestrichen(bool durchgestrichen)
		{
			return da.GetFont(this.fName, this.FontSize, this.Fett, this.Kursiv, this.Unterstrichen, durchgestrichen);
		}

	}
}
