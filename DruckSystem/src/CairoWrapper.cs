// Wrapper um den nativen Cairo-Aufruf cairo_scaled_font_text_to_glyphs.

using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;

using Cairo;
using Status = Cairo.Status;

namespace DruckSystem
{
	public static class CairoWrapper
	{
		const string cairo = "libcairo-2.dll";

		/// <summary>
		/// Runs cairo's glyph layout on a UTF-8 string without drawing it.
		/// The returned glyph array is allocated by cairo and must be
		/// released with cairo_glyph_free().
		/// </summary>
		[DllImport(cairo, CallingConvention = CallingConvention.Cdecl)]
		internal static extern Status cairo_scaled_font_text_to_glyphs(
			IntPtr scaled_font, double x, double y,
			byte[] utf8, int utf8_len,
			ref IntPtr glyphs, out int num_glyphs,
			IntPtr clusters, IntPtr num_clusters, IntPtr cluster_flags);

		[DllImport(cairo, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void cairo_glyph_free(IntPtr glyphs);

		// Build a UTF-8 byte[] terminated by exactly one NUL byte.
		static byte[] TerminateUtf8(string s, bool clean)
		{
			// GetMaxByteCount is a worst-case bound, so the buffer is longer than the encoded text
			// and its tail stays zero.
			int maxByteCount = Encoding.UTF8.GetMaxByteCount(s.Length + 1);
			byte[] buf = new byte[maxByteCount];
			Encoding.UTF8.GetBytes(s, 0, s.Length, buf, 0);
			// The array is zero-filled; find where the string's real bytes end and
			// keep exactly one zero after them.
			int logicalLen = maxByteCount;
			// Trailing zero bytes are trimmed from the end; a string that itself ends in U+0000
			// loses those bytes too, since they are indistinguishable from padding.
			for (int i = maxByteCount - 1; i >= 0 && buf[i] == 0; i--)
				logicalLen--;
			// One extra byte holds the NUL; an empty string yields a single-byte array whose
			// length minus one is 0.
			byte[] copy = new byte[logicalLen + 1];
			if (logicalLen > 0)
				Array.Copy(buf, copy, logicalLen);
			copy[logicalLen] = 0;   // ensure NUL
			return copy;
		}

		// Convert the unmanaged glyph array filled in by cairo into a managed
		// Glyph[] by reading each element with Marshal.PtrToStructure.
		internal static Glyph[] FromUnManagedMemoryToGlyph(IntPtr ptr, int length)
		{
			Glyph[] glyphs = new Glyph[Math.Max(0, length)];
			if (length <= 0)
				return glyphs;

			// Only the pointer width picks the layout; on 32-bit the native index field is 4 bytes
			// wide, on 64-bit Cairo.Glyph is read as is.
			int structSize = Marshal.SizeOf(typeof(IntPtr));  // OS pointer width

			if (structSize == 4)
			{
				// 32-bit target: native index is a 4-byte value
				int glyphGroesse = Marshal.SizeOf(typeof(NativeGlyph_4byte_longs));
				// Pointer arithmetic runs on a long so the address cannot overflow an int on
				// either platform.
				long adresse = ptr.ToInt64();
				for (int i = 0; i < length; i++)
				{
					NativeGlyph_4byte_longs ng = (NativeGlyph_4byte_longs)Marshal.PtrToStructure(
						new IntPtr(adresse), typeof(NativeGlyph_4byte_longs));
					glyphs[i] = new Glyph(ng.index, ng.x, ng.y);
					// The stride comes from Marshal.SizeOf, so it includes any padding the
					// marshaller adds between the int index and the doubles.
					adresse += glyphGroesse;
				}
			}
			else
			{
				int glyphGroesse = Marshal.SizeOf(typeof(Cairo.Glyph));
				long adresse = ptr.ToInt64();
				for (int i = 0; i < length; i++)
				{
					glyphs[i] = (Glyph)Marshal.PtrToStructure(
						new IntPtr(adresse), typeof(Glyph));
					adresse += glyphGroesse;
				}
			}

			return glyphs;
		}

		// Native glyph layout for 32-bit targets: [int index][double x][double y]
		internal struct NativeGlyph_4byte_longs
		{
			public int index;
			public double x, y;

			public NativeGlyph_4byte_longs(Glyph source)
			{
				// checked throws OverflowException when the index does not fit in 32 bits instead
				// of silently truncating it.
				index = checked((int)source.Index);
				x = source.X; y = source.Y;
			}
		}

		// Shapes the text with the given font into glyphs positioned from (startX, startY).
		public static Status ScaledFontTextToGlyphs(SchriftDefinition Font,
			string utf8text, double startX, double startY,
				out Glyph[] glyphs)
		{
			using (ScaledFont sf = Font.GetScaledFont())
			{
				byte[] buff = TerminateUtf8(utf8text, clean: true);
				IntPtr pglyphs = IntPtr.Zero;   // pointers we'll pass to cairo_glyph_free
				int num_glyphs;

				// The length passed excludes the NUL, so cairo shapes exactly the encoded text;
				// cluster output is not requested.
				Status ret = CairoWrapper.cairo_scaled_font_text_to_glyphs(
					sf.Handle, startX, startY,
					buff, buff.Length-1 /* UTF-8 byte count without the terminating NUL */,
					ref pglyphs, out num_glyphs,
					IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);

				if (ret != Status.Success)
				{
					// On failure no glyph array is freed here and callers get an empty array
					// rather than null.
					glyphs = Array.Empty<Glyph>();
					return ret;
				}

				if (pglyphs != IntPtr.Zero && num_glyphs > 0)
					glyphs = FromUnManagedMemoryToGlyph(pglyphs, num_glyphs);
				else
					glyphs = Array.Empty<Glyph>();

				// Freed only after the glyphs have been copied into managed memory; the managed
				// array stays valid afterwards.
				cairo_glyph_free(pglyphs);
				return ret;
			}
		}

		// Draws the text as glyphs; the baseline lies one font size below startY.
		public static void ShowTextGlyphs(Context cc, SchriftDefinition Font,
			string utf8text, double startX, double startY)
		{
			// The returned status is ignored; on failure the glyph array is empty and nothing is
			// drawn.
			ScaledFontTextToGlyphs(Font, utf8text, startX,
									startY + Font.FontSize,
									out Glyph[] glyphs);
			cc.ShowGlyphs(glyphs);
		}

		// Measures the glyph extents of the text with origin (0, 0).
		public static TextExtents TextGlyphsExtents(Context cc, SchriftDefinition Font, string utf8text)
		{
			ScaledFontTextToGlyphs(Font, utf8text, 0, 0, 
				out Glyph[] glyphs);
			return cc.GlyphExtents( glyphs );
		}
	}
}
