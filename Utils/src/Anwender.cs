/*
 * Exposes the user's name, postal code, place, and postal code plus place, all parsed from the
 * single entry Tools.AnwenderEintrag. Each property returns its cached field, or parses the entry
 * when that field is still null. One parse fills all four fields at once, so later reads of any
 * property skip parsing. For an entry like "X,12345 Y" the name is "X", PlzOrt "12345 Y", Plz
 * "12345" and Ort "Y".
 */
using System;

namespace Utils
{
    public static partial class GemeinsameMethoden
    {
        public static class Anwender
        {
            private static string name;
            private static string plz;
            private static string ort;
            private static string plzOrt;

            public static string Name
            {
                get
                {
                    return name == null ? AnwenderInformation(1) : name;
                }
            }

            public static string Plz
            {
                get
                {
                    return plz == null ? AnwenderInformation(2) : plz;
                }
            }

            public static string Ort
            {
                get
                {
                    return ort == null ? AnwenderInformation(3) : ort;
                }
            }

            public static string PlzOrt
            {
                get
                {
                    return plzOrt == null ? AnwenderInformation(4) : plzOrt;
                }
            }

            private static string AnwenderInformation(int i)
            {
                string anw = Tools.AnwenderEintrag;
                int trenner = anw.IndexOf(",");
                // A comma is preferred, and the pipe is tried only when there is no comma or the
                // comma comes first.
                if (trenner <= 0) trenner = anw.IndexOf("|");
                // A separator at index 0 is rejected too, so the name is never empty; the fields
                // stay null and the next read parses again.
                if (trenner <= 0)
                    return "";
                plzOrt = anw.Substring(trenner + 1).Trim();
                int trennerPlz = plzOrt.IndexOf(" ");
                name = anw.Substring(0, trenner);
                plz = "";
                ort = "";
                // Without a space in PlzOrt, Plz and Ort both stay empty.
                if (trennerPlz > 0)
                {
                    plz = plzOrt.Substring(0, trennerPlz);
                    ort = plzOrt.Substring(trennerPlz + 1);
                }
                // The fields are set by now, so reading the properties here does not parse again.
                switch (i)
                {
                    case 1:
                        return Name;
                    case 2:
                        return Plz;
                    case 3:
                        return Ort;
                    case 4:
                        return PlzOrt;
                    default:
                        return anw;
                }
            }
        }
    }
}
