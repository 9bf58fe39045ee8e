using System;
using Pango;

namespace DruckSystem
{
	public sealed partial class SchriftDefinition
	{
		/// <summary>
		/// Richtet die Schrift für den Cairo-Kontext von da ein: Pango-Schriftname wie "Arial 12",
		/// die Größe (FontSize &lt; 0: die aus dem Namen, sonst 12) in Punkten, mit StyleSetzen
		/// Kursiv und Fett aus den Parametern, sonst aus dem Namen, dazu Unter- und Durchstreichen.
		/// </summary>
		void DoInit(DruckAusgabe da, string FontName, double FontSize, bool StyleSetzen,
					bool Kursiv, bool Fett, bool Unterstrichen, bool Durchgestrichen)
		{
			this.da = da;
			fName = FontName;
			ctx = da.cc ?? new Cairo.Context(new Cairo.ImageSurface(Cairo.Format.ARGB32, 1, 1));
			Font?.Dispose();
			Font = FontDescription.FromString(string.IsNullOrWhiteSpace(FontName) ? "Sans" : FontName);
			if (FontSize <= 0)
				FontSize = Font.Size > 0 ? Font.Size / Scale.PangoScale : 12;
			if (StyleSetzen)
			{
				Font.Style = Kursiv ? Style.Italic : Style.Normal;
				Font.Weight = Fett ? Weight.Bold : Weight.Normal;
			}
			Font.AbsoluteSize = FontSize * Scale.PangoScale;
			this.FontSize = FontSize;
			FontFamily = Font.Family;
			this.Kursiv = Font.Style == Style.Italic || Font.Style == Style.Oblique;
			this.Fett = Font.Weight >= Weight.Bold;
			this.Unterstrichen = Unterstrichen;
			this.Durchgestrichen = Durchgestrichen;

			layout = CairoHelper.CreateLayout(ctx);
			layout.FontDescription = Font;
			if (Unterstrichen || Durchgestrichen)
			{
				IntPtr attrs = pango_attr_list_new();
				if (Unterstrichen) pango_attr_list_insert(attrs, pango_attr_underline_new(Underline.Single));
				if (Durchgestrichen) pango_attr_list_insert(attrs, pango_attr_strikethrough_new(true));
				pango_layout_set_attributes(layout.Handle, attrs);
			}

			layout.SetText("0");
			layout.GetExtents(out Rectangle ink, out Rectangle log);
			ZifferBreite = log.Width / Scale.PangoScale;
			ZeichenHöhe = log.Height / Scale.PangoScale;
		}
	}
}
