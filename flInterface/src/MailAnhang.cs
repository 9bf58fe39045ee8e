/*
 * Describes a mail attachment by a file path or by bytes held in memory; each constructor sets the
 * unused source to null.
 */
using System.IO;

#nullable enable

namespace flInterface
{
    public struct MailAnhang
    {
        public string Name;
        public string? Dateiname;
        public byte[]? Daten;

        public MailAnhang(string dateiname)
        {
            Dateiname = dateiname;
            // The display name defaults to the last path segment, so a path ending in anlage.pdf
            // gives anlage.pdf.
            Name = Path.GetFileName(dateiname);
            Daten = null;
        }

        public MailAnhang(string dateiname, string name)
        {
            Dateiname = dateiname;
            Name = name;
            Daten = null;
        }

        public MailAnhang(string name, byte[] daten)
        {
            Dateiname = null;
            Name = name;
            Daten = daten;
        }
    }
}
