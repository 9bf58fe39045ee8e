/*
 * Converts images for Cairo drawing. Raw EMF bytes can be played onto the Win32 device context
 * behind a Cairo surface, measured, or rasterized on white into a pixel buffer that is wrapped as
 * an Rgb24 surface. Locked GDI+ bitmaps are copied row by row into Rgb24 surfaces. Encoded image
 * bytes are decoded through a Gdk.Pixbuf and painted onto a new Rgb24 surface. Alpha is flattened
 * onto white because Rgb24 has no alpha channel.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security;

namespace DruckSystem
{
    /// <summary>
    /// A collection of functions for converting images to different formats:
    /// - EMF images to Cairo image surface and / or pixel arrays
    /// - Windows bitmap to Cairo images
    /// - Byte arrays to Cairo images (using Gtk3)
    /// </summary>
    public static class ImageKonvert
    {
        /// <summary>
        /// Index values passed to GetDeviceCaps that ask for the distance between the physical page
        /// edge and the printable area, in device units.
        /// </summary>
        const int PHYSICALOFFSETX = 112;
        const int PHYSICALOFFSETY = 113;

        /// <summary>
        /// Returns the HDC wrapped by a Cairo Win32 surface, so that GDI+ can draw onto the same
        /// target that Cairo uses.
        /// </summary>
        [DllImport("libcairo-2.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        public static extern IntPtr cairo_win32_surface_get_dc(IntPtr surface);
        [DllImport("gdi32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetDeviceCaps(IntPtr hdc, int capindex);

        public static void DrawEMFPage(byte[] bEMF, Cairo.Context cx)
        {
            double ox = 0, oy = 0;
            // Finds where user-space (0,0) lands in device pixels, so the metafile starts at the
            // context's current origin and not at the device corner.
            cx.UserToDevice(ref ox, ref oy);

            using (var ms = new System.IO.MemoryStream(bEMF))
            {
                using (var metafile = new System.Drawing.Imaging.Metafile(ms))
                {
                    // Pending Cairo drawing must reach the DC before GDI+ draws on it. Without
                    // this, Cairo output queued earlier could land on top of the metafile.
                    cx.GetTarget().Flush();
                    IntPtr hdc = cairo_win32_surface_get_dc(cx.GetTarget().Handle);
                    using (var graphics = System.Drawing.Graphics.FromHdc(hdc))
                    {
                        // Device pixels become hundredths of an inch. For example, 600 device pixels
                        // at 300 DPI give 600*100/300 = 200.
                        ox = ox * 100 / graphics.DpiX;
                        oy = oy * 100 / graphics.DpiY;
                        // Correct offsets, because some printers have offset for printanle area
                        ox -= GetDeviceCaps(hdc, PHYSICALOFFSETX) * 100.0 / graphics.DpiX;
                        oy -= GetDeviceCaps(hdc, PHYSICALOFFSETY) * 100.0 / graphics.DpiY;
                        // The int casts throw OverflowException instead of silently wrapping if an
                        // offset falls outside the int range.
                        checked
                        {                                               
                            graphics.DrawImage(metafile, (int)ox, (int)oy);
                        }
                    }
                    // Tells Cairo that the surface was changed outside Cairo, so any cached state
                    // is reread before Cairo draws again.
                    cx.GetTarget().MarkDirty();
                }
            }
        }

        public static void SizeEMF(byte[] bEMF, out int Width, out int Height)
        {
            var ms = new System.IO.MemoryStream(bEMF);
            using (var metafile = new System.Drawing.Imaging.Metafile(ms))
            {
                Width = metafile.Width;
                Height = metafile.Height;
            }
        }

        /// <summary>
        /// Plays the EMF stretched to exactly width x heigth onto a white 32bpp bitmap. It then
        /// copies the locked pixel rows into a new managed array. Stride is the byte length of one
        /// row, including padding. The checked product throws instead of allocating a wrapped size.
        /// </summary>
        private static void GetImage(byte[] bEMF, int width, int heigth, out byte[] buf, out int Stride)
        {
            var ms = new System.IO.MemoryStream(bEMF);
            using (var metafile = new System.Drawing.Imaging.Metafile(ms))
            {
                using (var bm = new Bitmap(width, heigth, PixelFormat.Format32bppRgb))
                {
                    BitmapData bmD;
                    using (Graphics gr = Graphics.FromImage(bm))
                    {
                        gr.Clear(Color.White);
                        gr.DrawImage(metafile, 0, 0, width, heigth);
                    }
                    bmD = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadOnly, bm.PixelFormat);
                    int hh = bmD.Height;
                    int ss = bmD.Stride;
                    int sLen = checked(hh * ss);
                    buf = new Byte[sLen];
                    Marshal.Copy(bmD.Scan0, buf, 0, buf.Length);
                    Stride = bmD.Stride;
                    bm.UnlockBits(bmD);

                }
            }
        }

        /// <summary>
        /// Returns the surface and also hands the backing pixel array to the caller through buf.
        /// </summary>
        public static Cairo.ImageSurface getImageFromEmf(byte[] bEMF, int width, int hight, out byte[] buf)
        {
            int st;
            GetImage(bEMF, width, hight, out buf, out st);
            return new Cairo.ImageSurface(buf, Cairo.Format.Rgb24, width, hight, st);
        }

        public static Cairo.ImageSurface getImageFromBitmap(System.Drawing.Bitmap bMap)
        {
            // The rows are copied as they are and labelled Rgb24 with the bitmap's own stride,
            // whatever PixelFormat the bitmap has.
            BitmapData bmD = bMap.LockBits(new Rectangle(0, 0, bMap.Width, bMap.Height), ImageLockMode.ReadOnly, bMap.PixelFormat);
            int hh = bmD.Height;
            int ss = bmD.Stride;
            int sLen = checked(hh * ss);
            Byte[] buf = new Byte[sLen];
            Marshal.Copy(bmD.Scan0, buf, 0, buf.Length);
            int stride = bmD.Stride;
            bMap.UnlockBits(bmD);
            return new Cairo.ImageSurface(buf, Cairo.Format.Rgb24, bMap.Width, bMap.Height, stride);
        }

        public static Cairo.ImageSurface Bytes2Image(byte[] buf)
        {
            using (var pixbuf = new Gdk.Pixbuf(buf))
            {
                return Pixbuf2Image(pixbuf);
            }
        }

        public static Cairo.ImageSurface Pixbuf2Image(Gdk.Pixbuf pb)
        {
            var imgSurface = new Cairo.ImageSurface(Cairo.Format.Rgb24, pb.Width, pb.Height);
                        
            using (var context = new Cairo.Context(imgSurface))
            {
                // Transparent pixels would come out black on an Rgb24 surface, so the area is
                // painted white first and the pixbuf is composited over it.
                if (pb.HasAlpha)
                {
                    context.SetSourceRGB(1, 1, 1);
                    context.NewPath();
                    context.Rectangle(0, 0, imgSurface.Width, imgSurface.Height);
                    context.Fill();
                }
                                
                Gdk.CairoHelper.SetSourcePixbuf(context, pb, 0, 0);

                context.Paint();
            }
            return imgSurface;
        }

    }
}
