/*
 * Round-trips an image page item through a stream: saving writes tag 4, the base fields, then a
 * length-prefixed PNG built in a temporary file; loading reads it back into a surface and adds the
 * item to the output's dispose list.
 */
using System;
using System.IO;
using Cairo;
using Gdk;

namespace DruckSystem
{
	internal sealed class ImageItem:PageItem,IDisposable
	{
		public ImageSurface Bilddaten;

		public override void SaveData(Stream s)
		{
			s.WriteByte(4);
			base.SaveData(s);
			string fn=Utils.Tools.GetTempName("png");
			Bilddaten.WriteToPng(fn);
			var fs=new FileStream(fn,FileMode.Open);
			// The checked cast throws OverflowException if the PNG exceeds the int length prefix.
			var tl=checked((int)fs.Length);
			Write(s,tl);
			fs.CopyTo(s);
			fs.Close();
			File.Delete(fn);
		}

		public override void LoadData(DruckAusgabe da,Stream s)
		{
			base.LoadData(da,s);
			var n=ReadI(s);
			var z=ReadBytes(s,n);
			var pb=new Pixbuf(z);
			Bilddaten=ImageKonvert.Pixbuf2Image(pb);
			da.DisposeList.Add(this);
		}

		private static byte[] ReadBytes(Stream s,int n)
		{
			if (n<0) throw new InvalidDataException();
			var ms=new MemoryStream();
			var buf=new byte[81920];
			while (ms.Length<n)
			{
				// Reads only the remaining bytes so later data stays in the stream; n=100000 takes
				// 81920, then 18080.
				var r=s.Read(buf,0,(int)Math.Min(buf.Length,n-ms.Length));
				if (r<=0) throw new EndOfStreamException();
				ms.Write(buf,0,r);
			}
			return ms.ToArray();
		}

		public override void Plot(Ausgabe aus,ClipRegion cl,double dx,double dy)
		{
			var lx=x+dx;
			var ly=y+dy;
			// Draws when there is no clip, or when any corner or the centre lies inside it.
			if (cl==null||
					cl.InClip(lx,ly)||
					cl.InClip(lx+Breite,ly)||
					cl.InClip(lx,ly+Hoehe)||
					cl.InClip(lx+Breite,ly+Hoehe)||
					cl.InClip(lx+Breite/2,ly+Hoehe/2))
				aus.DrawImage(Bilddaten,lx,ly,Breite,Hoehe,true);
		}

		public void Dispose()
		{
			if (Bilddaten!=null)
			{
				Bilddaten.Dispose();
				Bilddaten=null;
			}
		}

		~ImageItem()
		{
			Dispose();
		}

	}
}
