/*
 * Static drawing façade around one shared DruckAusgabe held in dAus. Each drawing call first runs
 * Init, which creates the printer and a current MetaFile page if needed. Coordinates are passed as
 * corner pairs and colours as packed ints, and each call records lines, rectangles, text or images
 * onto CurPage. Eject and JobEnde commit the page. GetBitmapSC renders the current page into a
 * reused pixel surface and returns its memory. Bitmaps are cached per target pixel size and hash,
 * and images registered with AddNamed live until StopPrinter disposes all of this state.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Cairo;
using System.Runtime.InteropServices;

namespace DruckSystem
{
    /// <summary>
    /// Holds either raw EMF bytes (IsMetafile true, img null) or a decoded Cairo surface. Dispose
    /// releases only the surface.
    /// </summary>
    internal class BildDaten : IDisposable
    {
        public Boolean IsMetafile = false;             // wenn false: normale Bitmap
        public byte[] mfBuf = null;                    // Metafile
        public ImageSurface img = null;

        public BildDaten(bool IsMetaFile, byte[] bBuf, int wd, int ht)
        {
            // auch für MD5-Caching
            if (IsMetaFile)
            {
                IsMetafile = true;
                mfBuf = bBuf;
            }
            else
            {
                using (var pixbuf = new Gdk.Pixbuf(bBuf))
                {
                    // Downscales only when a positive target is given and the image is larger in
                    // at least one axis. ScaleSimple then forces exactly wd x ht. For example, a
                    // 1000x500 image with target 600x600 becomes 600x600.
                    if (wd > 0 && ht > 0 && (wd < pixbuf.Width || ht < pixbuf.Height))
                    {
                        using (Gdk.Pixbuf pbSmall = pixbuf.ScaleSimple(wd, ht, Gdk.InterpType.Hyper))
                        {
                            img = ImageKonvert.Pixbuf2Image(pbSmall);
                        }
                    }
                    else
                    {
                        img = ImageKonvert.Pixbuf2Image(pixbuf);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (img != null)
            {
                img.Dispose();
                img = null;
            }
        }

    }

    public static class MetaFileDrucker
    {
        public static DruckAusgabe dAus = null; // muss ggf von außen gesetzt werden
        public const double MaxImageDPI = 300d;

        public static void InitPrinter(DruckAusgabe da, bool OhneRand = true)
        {
            // If no printer is passed, the existing dAus is reused with its stored pages cleared.
            // Otherwise a new printer is built from cloned standard options, with zero margins
            // when OhneRand is set and landscape printing switched off. Both paths then call
            // InitDummySurface. A replaced dAus is disposed, except when it is the same object.
            Utils.LibDBDes.DES_SetLevel(3);
            if (da == null)
            {
                if (dAus != null)
                {
                    da = dAus;
                    da.SeitenSpeicherLöschen(); // wenn schon angelegt: damit restart möglich
                }
                else
                {
                    da = new DruckAusgabe();
                    da.dOpt = DruckAusgabe.stdOpt.Clone();
                    da.MitAutoRotation = true;
                    if (OhneRand)
                    {
                        da.dOpt.Rand_Links = 0;
                        da.dOpt.Rand_Rechts = 0;
                        da.dOpt.Rand_Oben = 0;
                        da.dOpt.Rand_Unten = 0;
                        da.dOpt.Rand_HeftRand = 0;
                        da.dOpt.RandVerfuegbar = false;
                    }
                    da.dOpt.Querdruck = false; // in MetaFile rotieren!
                    da.dOpt.HatSchrift1 = false;
                    da.dOpt.EinzelSeitenVerfügbar = false;
                    da.dOpt.QuerdruckVerfuegbar = false;
                    da.Vorbereitung(false);
                }
                da.InitDummySurface();
            }
            if (da != dAus && dAus != null) dAus.Dispose();
            dAus = da;
        }

        public static void StopPrinter()
        {
            if (dAus != null) dAus.Dispose();
            dAus = null;
            foreach (BildDaten bd in imgCache.Values) bd.Dispose();
            imgCache.Clear();
            Utils.Tools.DoLogMsg("CleanNamed()");
            foreach (KeyValuePair<string, BildDaten> kv in iNamed2Bilddaten) kv.Value.Dispose();
            iNamed2Bilddaten.Clear();
            iNamed2Raw.Clear();
        }

        /// <summary>
        /// Red is read from the lowest byte, green from the next and blue from the third, and the
        /// top byte is ignored. For example, 0x0000FF gives pure red and 0xFF0000 gives pure blue.
        /// </summary>
        private static Color GetColor(int c)
        {
            Int32 clr = c;
            return new Color(((clr & 0xff) / 255.0), (((clr >> 8) & 0xff) / 255.0), (((clr >> 16) & 0xff) / 255.0));
        }

        /// <summary>
        /// Every drawing helper calls this first, so dAus and dAus.CurPage are non-null afterwards.
        /// </summary>
        private static void Init()
        {
            if (dAus == null) InitPrinter(null);
            if (dAus.CurPage == null) dAus.CurPage = new MetaFile(dAus);
        }

        /// <summary>
        /// Key is "{wd}x{ht}:{md5}", so the same source drawn at two pixel sizes gets two entries.
        /// Entries stay until StopPrinter.
        /// </summary>
        private static readonly Dictionary<string, BildDaten> imgCache = new Dictionary<string, BildDaten>();

        /// <summary>
        /// Named images by generated ID: the decoded full-size surface here, and the original bytes
        /// in iNamed2Raw for PNG export. Every lookup below is followed by a null check that logs
        /// and bails out.
        /// </summary>
        private static Utils.SDict<string, BildDaten> iNamed2Bilddaten = new Utils.SDict<string, BildDaten>();
        private static Utils.SDict<string, byte[]> iNamed2Raw = new Utils.SDict<string, byte[]>();

        // for WebService
        public static string AddNamed(byte[] bd)
        {
            // Returns "" for empty input or when decoding throws. On success both dictionaries
            // hold the new "$"-prefixed random ID.
            if (bd == null || bd.Length == 0) return "";
            try
            {
                string nm = "$" + Utils.Tools.RandomID(12);
                BildDaten bdd = new BildDaten(false, bd, 0, 0); // Cairo
                Utils.Tools.DoLogMsg(String.Format("AddNamed({0},{1},{2})", nm, bdd.img.Width, bdd.img.Height));
                iNamed2Bilddaten[nm] = bdd;
                iNamed2Raw[nm] = bd;
                return nm;
            }
            catch (Exception x)
            {
                Utils.Tools.LogException(x);
                return "";
            }
        }

        /// <summary>
        /// Decodes any format that Gdk.Pixbuf reads, not only JPEG, and re-encodes it as PNG.
        /// </summary>
        private static byte[] ConvertToPNG(byte[] jpg)
        {
            using (var ms = new MemoryStream(jpg))
            {
                using (var pixbuf = new Gdk.Pixbuf(ms))
                {
                    return pixbuf.SaveToBuffer("png");
                }
            }
        }

        private static byte[] NamedToPNG(string name)
        {
            var bd = iNamed2Raw[name];
            if (bd == null)
            {
                Utils.Tools.DoLogMsg(String.Format("NamedToPNG: nicht vorhanden: {0}", name));
                return null;
            }
            return ConvertToPNG(bd);
        }

        private static void TextAusmessen(SchriftDefinition Font, string s, out double wd, out double ht)
        {
            Init();
            dAus.FontValid(Font);
            dAus.TextAusmessen(Font, s, out wd, out ht);
        }

        private static SchriftDefinition SetFont(string fName, double fSize,
            bool Fett, bool Kursiv, bool Unterstrichen, bool Durchgestrichen)
        {
            Init();
            return dAus.GetFont(fName, fSize, Fett, Kursiv, Unterstrichen, Durchgestrichen);
        }

        private static void Rect(double x0, double y0, double x1, double y1, double wd, int col)
        {
            Init();
            Color cc = GetColor(col);
            // Draws four edges as start point plus relative offset, going round the corners. For
            // x0=10,y0=20,x1=110,y1=70 the calls are (10,20,+100,0), (110,20,0,+50),
            // (110,70,-100,0) and (10,70,0,-50).
            dAus.CurPage.DrawLine(x0, y0, x1 - x0, 0, wd, cc);
            dAus.CurPage.DrawLine(x1, y0, 0, y1 - y0, wd, cc);
            dAus.CurPage.DrawLine(x1, y1, x0 - x1, 0, wd, cc);
            dAus.CurPage.DrawLine(x0, y1, 0, y0 - y1, wd, cc);
        }

        private static void Line(double x0, double y0, double x1, double y1, double wd, int col)
        {
            Init();
            Color cc = GetColor(col);
            dAus.CurPage.DrawLine(x0, y0, x1 - x0, y1 - y0, wd, cc);
        }

        private static void Fill(double x0, double y0, double x1, double y1, int col)
        {
            Init();
            Color cc = GetColor(col);
            dAus.CurPage.DrawRect(x0, y0, x1 - x0, y1 - y0, cc);
        }

        private static void TextClip(SchriftDefinition Font, double x, double y, double cLeft, double cRight, double cBottom, double cTop, int fg, string Text)
        {
            Init();
            dAus.FontValid(Font);
            // The parameter order is cBottom then cTop, but they are passed in DrawText's cTop
            // then cBotton order. y is raised by one twelfth of the text height, so height 24
            // gives y-2.
            dAus.CurPage.DrawText(Font, false, GetColor(fg), x, y - (dAus.TextHeight(Font, Text) / 12), -1, -1, cLeft, cRight, cTop, cBottom, Text);
        }

        private static void Text(SchriftDefinition Font, double x, double y, int fg, string Text)
        {
            Init();
            dAus.FontValid(Font);
            // Same baseline shift as TextClip, but the height is measured on CurPage instead of on
            // dAus. The -1 width and height are passed on unchanged.
            dAus.CurPage.DrawText(Font, false, GetColor(fg), x, y - (dAus.CurPage.TextHeight(Font, Text) / 12), -1, -1, Text);
        }

        private static void Eject(double PapierBreite, double PapierHoehe)
        {
            // Commits the page and starts a fresh one at once, whereas JobEnde leaves CurPage null
            // until the next Init.
            JobEnde(PapierBreite, PapierHoehe);
            dAus.CurPage = new MetaFile(dAus);
        }

        private static void JobEnde(double PapierBreite, double PapierHoehe)
        {
            Init();
            // Empty pages are dropped. In both cases CurPage is cleared, so nothing drawn
            // afterwards lands on a committed page.
            if (dAus.CurPage != null && !dAus.CurPage.IstLeer())
            {
                dAus.CurPage.maxx = PapierBreite;
                dAus.CurPage.maxy = PapierHoehe;
                dAus.AddPage(dAus.CurPage);
            }
            dAus.CurPage = null;
        }

        private static void DrawImage(double x0, double y0, double x1, double y1, string md5, byte[] data)
        {
            if (data == null) return;
            Init();

            BildDaten bdd;
            // The target pixel size comes from the point extent at MaxImageDPI. For example, 144
            // pt gives 144*300/72 = 600 px. Overflow throws instead of wrapping.
            int wd = checked((int)Math.Round((x1 - x0) * MaxImageDPI / 72.0));
            int ht = checked((int)Math.Round((y1 - y0) * MaxImageDPI / 72.0));
            string key = String.Format("{0}x{1}:{2}", wd, ht, md5);
            if (!imgCache.TryGetValue(key, out bdd)) // tmp auf alle verkleiner n !                
            {
                bdd = new BildDaten(false, data, wd, ht); // Cairo
                imgCache[key] = bdd;
            }
            dAus.CurPage.DrawImage(bdd.img, x0, y0, x1 - x0, y1 - y0, true);
        }

        private static void DrawEMF(double x0, double y0, double x1, double y1, string md5, byte[] data)
        {
            if (data == null) return;
            Init();

            BildDaten bdd;
            // For EMF the pixel size only goes into the cache key. BildDaten keeps the raw bytes,
            // and the metafile is scaled when it is drawn.
            int wd = checked((int)Math.Round((x1 - x0) * MaxImageDPI / 72.0));
            int ht = checked((int)Math.Round((y1 - y0) * MaxImageDPI / 72.0));
            string key = String.Format("{0}x{1}:{2}", wd, ht, md5);
            if (!imgCache.TryGetValue(key, out bdd)) // tmp auf alle verkleiner n !                
            {
                bdd = new BildDaten(true, data, wd, ht);
                imgCache[key] = bdd;
            }
            dAus.CurPage.DrawEMF(bdd.mfBuf, x0, y0, x1 - x0, y1 - y0);
        }

        private static void DrawNamed(double x0, double y0, double x1, double y1, string name)
        {
            if (String.IsNullOrWhiteSpace(name)) return;
            Init();
            BildDaten bdd = iNamed2Bilddaten[name];
            if (bdd == null)
            {
                Utils.Tools.DoLogMsg(String.Format("DrawNamed: nicht vorhanden: {0}", name));
                return;
            }
            Utils.Tools.DoLogMsg(String.Format("DrawNamed({0},{1},{2})", name, bdd.img.Width, bdd.img.Height));
            int wd = checked((int)Math.Round((x1 - x0) * MaxImageDPI / 72.0));
            int ht = checked((int)Math.Round((y1 - y0) * MaxImageDPI / 72.0));
            // http://cairographics.org/FAQ/#paint_from_a_surface
            dAus.CurPage.DrawImage(bdd.img, x0, y0, x1 - x0, y1 - y0, true); // tmp auf alle verkleiner n !                
        }

        private static int NamedWidth(string name)
        {
            BildDaten bdd = iNamed2Bilddaten[name];
            if (bdd == null)
            {
                Utils.Tools.DoLogMsg(String.Format("NamedWidth: nicht vorhanden: {0}", name));
                return 0;
            }
            return bdd.img.Width;
        }

        private static int NamedHeight(string name)
        {
            BildDaten bdd = iNamed2Bilddaten[name];
            if (bdd == null)
            {
                Utils.Tools.DoLogMsg(String.Format("NamedHeight: nicht vorhanden: {0}", name));
                return 0;
            }
            return bdd.img.Height;
        }

        /// <summary>
        /// Reused between calls, so the pointer returned by GetBitmapSC stays valid until a call
        /// with another size or format disposes and replaces this surface. Each call overwrites its
        /// pixels.
        /// </summary>
        static Cairo.ImageSurface Out = null;   // malen in PixelArray und Kopieren ist schneller, als direkt im PNG

        // return Stride (4-Byte-alligned!)
        private static IntPtr GetBitmap(int Breite, int Hoehe, out int Stride) // PixelArray (BGRA) 
        {
            return GetBitmapSC(1.0, true, Breite, Hoehe, out Stride);
        }

        private static IntPtr GetBitmapSC(double scale, bool bm32, int Breite, int Hoehe, out int Stride)
        {
            Init();

            Cairo.Format fmt = (bm32 ? Cairo.Format.Argb32 : Cairo.Format.Rgb24);
            // The surface is rebuilt only when width, height or format change. Otherwise the
            // previous pixel memory is drawn over.
            if (Out != null)
                if ((Out.Width != Breite || Out.Height != Hoehe) || Out.Format != fmt)
                {
                    Out.Dispose();
                    Out = null;
                }
            if (Out == null) Out = new Cairo.ImageSurface(fmt, Breite, Hoehe);

            using (Cairo.Context context = new Cairo.Context(Out))
            {
                dAus.KontextEinrichten(context, scale); // 72 DPI
                Drucker dr2 = new Drucker(context, dAus);
                // A white background is drawn first, so areas the page leaves uncovered are not
                // the previous call's pixels.
                dr2.DrawRect(0, 0, Breite, Hoehe, DruckAusgabe.Weiss);
                dAus.CurPage.Plot(dr2, 0, 0, null);
                // After plotting, the page is also passed through the normal page output path.
                // Then a new empty page is started and the page store is cleared, so the next
                // bitmap contains only the commands drawn after this call.
                dAus.AddPage(dAus.CurPage);
                dAus.SeiteAusgeben(false, 0, true);
                dAus.CurPage = new MetaFile(dAus);
                dAus.SeitenSpeicherLöschen(); // wenn schon angelegt: damit restart möglich
            }
            // Flushes Cairo so that all drawing is in memory before DataPtr is handed out.
            Out.Flush();
            dAus.InitDummySurface();

            Stride = Out.Stride;
            Utils.Tools.DoLogMsg(String.Format("GetBitmapSC: b:{0}, h:{1}, stride:{2}", Breite, Hoehe, Stride));
            // LittleEndian: ARGB -> BGRA (LSB,,,MSB), danach aligned 4 Klasse UIImage.LoadFromData(NSData data, float scale)
            return Out.DataPtr;
        }

        private static String Hyphenate(string Wort)
        {
            // Joins the hyphenation positions with commas, for example {3,5} becomes "3,5". An
            // empty result gives "".
            int[] pos = SilbenTrennung.Trennung(Wort);
            return String.Join(",", pos);
        }
    }
}
