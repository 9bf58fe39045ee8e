/*
 * Streams images for pages. Paths ending in .png are read as files from the application folder,
 * and any other path is treated as an image key whose JPEG bytes are looked up for the signed-in
 * session. BildURL builds those key paths and falls back to FotoDummyGross.png, which the first
 * branch then serves from disk. Session access comes from IRequiresSessionState; without a session
 * or a stored login, the request is sent to Default.aspx.
 */
using flInterface;
using Utils;
using System;
using System.Web;
using System.Web.SessionState;

namespace flWeb
{
   public class Fotos : IHttpHandler,IRequiresSessionState
   {

      public void ProcessRequest(HttpContext context)
      {
         if (context.Request.FilePath.EndsWith(".png"))
         {
            var name = context.Request.FilePath.Nach("/", true).Vor(".png", true);
            // The base path ends in exactly one separator, so the prefix check below cannot match
            // a sibling folder whose name merely starts with the same text.
            var basis = System.IO.Path.GetFullPath(HttpRuntime.AppDomainAppPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            var pfad = System.IO.Path.GetFullPath(System.IO.Path.Combine(basis, name + ".png"));
            // Resolved paths outside the application folder get 404 instead of being read.
            if (!pfad.StartsWith(basis, StringComparison.OrdinalIgnoreCase))
            {
               context.Response.StatusCode = 404;
               return;
            }
            context.Response.ContentType = "image/png";
            byte[] data = System.IO.File.ReadAllBytes(pfad);
            context.Response.OutputStream.Write(data, 0, data.Length);
         }
         else
         {
            var base64 = context.Request.FilePath.Nach("/", true).Vor(".jpg", true);
            var ses = context.Session;
            if (ses == null)
               context.Response.Redirect("Default.aspx");
            else
            {
               IFlueMa fm = (IFlueMa)ses["fm"];
               if (fm != null)
               {
                  // As on the start page, the session's object is cloned and given its own
                  // database. ReleaseDB in finally frees it even when the lookup or read throws.
                  fm = fm.Clone(false);
                  fm.GetDB();
                  try
                  {
                     var fl = fm.SucheFluechtlingBildKey(base64);
                     byte[] data = fl?.GetBildDaten(fm);
                     if (fl != null && data != null)
                     {
                        context.Response.ContentType = "image/jpeg";
                        context.Response.OutputStream.Write(data, 0, data.Length);
                     }
                     else
                        context.Response.Redirect("FotoDummyGross.png");
                  }
                  finally
                  {
                     fm.ReleaseDB();
                  }
               }
               else
                  context.Response.Redirect("Default.aspx");
            }
         }
      }

      /// <summary>
      /// Returning false makes ASP.NET create a new handler instance for each request.
      /// </summary>
      public bool IsReusable
      {
         get
         {
            return false;
         }
      }

      /// <summary>Den Namen der Bilddatei wieder geben.</summary>
      /// <param name="f">Der Flüchtling.</param>
      /// <returns>Die Datei mit dem Bild (im Ordner Fotos).</returns>
      public static string BildURL(IFluechtling f)
      {
         // A missing person or blank key yields the placeholder; otherwise the key plus ".jpg" is
         // returned, which routes back into the key branch of ProcessRequest.
         if (f == null || string.IsNullOrWhiteSpace(f.BildKey))
            return "FotoDummyGross.png";
         return $"{f.BildKey}.jpg";
      }

   }
}
