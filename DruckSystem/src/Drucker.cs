/*
 * Draws text, lines, filled rectangles, raster images and EMF data onto the Cairo context cc. Text
 * goes through a SchriftDefinition that is first rebound to the owning DruckAusgabe. EMF data is
 * rasterised at a size derived from the context scale or surface type, then drawn as an image.
 */
using System;
using Utils;

namespace DruckSystem
{
	internal sealed class Drucker : Ausgabe
	{
		public Cairo.Context cc;
		DruckAusgabe da;

		public Drucker(Cairo.Context cc, DruckAusgabe da)
		{
			this.cc = cc;
			this.da = da;
		}

		//--------------------------------------------------------------------------------------------	DrawText
		public void DrawText(SchriftDefinition Font, bool Senkrecht, Cairo.Color Farbe,
			double x, double y, double Breite, double Hoehe, string Text)
		{
			if (string.IsNullOrWhiteSpace(Text))
				return;

			//die Schrift, die da(DruckAusgabe) gehört, verwenden
			Font.ReInit(false, da);

			cc.SetSourceRGB(Farbe.R, Farbe.G, Farbe.B);
			// The origin moves to (x, y) and the axes turn by -90°, so the text runs upward.
			// Starting at (-Hoehe, 0) places its start at device point (x, y + Hoehe), the bottom
			// of the box.
			if (Senkrecht)
			{
				cc.Save();
				cc.Translate(x, y);
				cc.Rotate(-Math.PI / 2);
				cc.MoveTo(-Hoehe, 0);
				Font.layout.SetText(Text);
				Pango.CairoHelper.ShowLayout(cc, Font.layout);
				cc.Restore();
			}
			else
			{
				// The CairoWrapper glyph path is taken only on Windows and only for text without
				// underline, strikethrough, line breaks or tabs; all other text uses the Pango
				// layout.
				if ( Tools.MSWindows && !Font.Unterstrichen && !Font.Durchgestrichen && !Text.ContainsOne("\n", "\r", "\t"))
				{
					CairoWrapper.ShowTextGlyphs(cc, Font, Text, x, y);
				}
				else
				{
					cc.MoveTo(x, y);
					Font.layout.SetText(Text);
					Pango.CairoHelper.ShowLayout(cc, Font.layout);
				}
			}
		}

		//--------------------------------------------------------------------------------------------	DrawText
		public void DrawText(SchriftDefinition Font, bool Senkrecht, Cairo.Color Farbe,
							double x, double y, double Breite, double Hoehe,
							double cLeft, double cRight, double cTop, double cBottom, string Text)
		{
			if (string.IsNullOrWhiteSpace(Text))
				return;

			cc.Save();

			// ResetClip drops any existing clip, so the text is clipped to this rectangle alone;
			// Restore brings the previous clip back.
			cc.ResetClip();
			cc.MoveTo(cLeft, cTop);
			cc.LineTo(cRight, cTop);
			cc.LineTo(cRight, cBottom);
			cc.LineTo(cLeft, cBottom);
			cc.ClosePath();
			cc.Clip();

			DrawText(Font, Senkrecht, Farbe, x, y, Breite, Hoehe, Text);

			cc.Restore();
		}

		//-------------------------------------------------------------------------------------------- DrawLine
		public void DrawLine(double x, double y, double dx, double dy, double wd, Cairo.Color Farbe)
		{
			cc.SetSourceRGB(Farbe.R, Farbe.G, Farbe.B);
			cc.NewPath();
			cc.MoveTo(x, y);
			cc.RelLineTo(dx, dy);
			cc.LineWidth = wd;
			cc.Stroke();
		}

		//-------------------------------------------------------------------------------------------- DrawRect
		public void DrawRect(double x, double y, double dx, double dy, Cairo.Color Farbe)
		{
			cc.SetSourceRGB(Farbe.R, Farbe.G, Farbe.B);
			cc.NewPath();
			cc.Rectangle(x, y, dx, dy);
			cc.Fill();
		}

		//-------------------------------------------------------------------------------------------- DrawImage
		public void DrawImage(Cairo.ImageSurface im, double x, double y, double w, double h, bool callerDispose = true)
		{
			cc.Save();
			cc.Translate(x, y);
			cc.Scale(w / im.Width, h / im.Height);
			im.Show(cc, 0, 0);
			cc.Restore();
			// With callerDispose false the surface is disposed here; the EMF methods keep the
			// default because their using blocks dispose it.
			if (!callerDispose)
				im.Dispose();
		}

		//-------------------------------------------------------------------------------------------- DrawEMF
		public void DrawEMF(byte[] bEMF, double x, double y, double w, double h)
		{
			double xx = 1;
			double yy = 1;

			// Converting the distance (1, 1) gives device pixels per user unit. At a scale of 2
			// with w = 50, the bitmap is 100 pixels wide.
			cc.UserToDeviceDistance(ref xx, ref yy);

			byte[] b;
			using (Cairo.ImageSurface im = ImageKonvert.getImageFromEmf(bEMF, (int)(xx * w), (int)(yy * h), out b))
				DrawImage(im, x, y, w, h);
		}

		//-------------------------------------------------------------------------------------------- DrawEMFPage
		public void DrawEMFPage(byte[] bEMF, double w, double h)
		{
			// Image and PDF targets receive a bitmap; any other surface lets ImageKonvert draw the
			// EMF on the context directly.
			if (cc.GetTarget().SurfaceType == Cairo.SurfaceType.Image)
			{
				double xx = w;
				double yy = h;

				cc.UserToDeviceDistance(ref xx, ref yy);

				byte[] b;
				using (Cairo.ImageSurface im = ImageKonvert.getImageFromEmf(bEMF, (int)xx, (int)yy, out b))
					DrawImage(im, 0, 0, w, h);
			}
			else if (cc.GetTarget().SurfaceType == Cairo.SurfaceType.Pdf)
			{
				byte[] b;
				// The factor is fixed at 100/36 pixels per user unit, so w = 595 gives a bitmap
				// 1652 pixels wide after truncation.
				const double fac = 100d / 36;
				using (Cairo.ImageSurface im = ImageKonvert.getImageFromEmf(bEMF, (int)(fac * w), (int)(fac * h), out b))
					DrawImage(im, 0, 0, w, h);
			}
			else
			{
				ImageKonvert.DrawEMFPage(bEMF, cc);
			}
		}
	}
}
