/*
 * Holds the display and storage settings of one data column; the constructor fills in defaults,
 * and Clone returns a shallow copy.
 */
namespace flInterface
{
    public class SpaltenDaten
    {
        public string Name;
        public int Nummer;
        public string Beschreibung;
        public bool SpalteSichtbar;
        public bool Pflichtfeld;
        public int SpaltenBreite;
        public bool KannSichtbar;
        public bool InTabelle;
        public int AnzeigePosition;
        public int Level;
        public string Label;
        public IDatenSpalte Spalte;

        public SpaltenDaten(string Name, int Nummer, string Beschreibung = "", bool KannSichtbar = true, bool Pflichtfeld = false)
        {
            this.Name = Name;
            this.Nummer = Nummer;
            this.Beschreibung = Beschreibung;
            this.KannSichtbar = KannSichtbar;
            InTabelle = true;
            // A column starts out visible only if it is allowed to be visible at all.
            SpalteSichtbar = this.KannSichtbar;
            this.Pflichtfeld = Pflichtfeld;
            SpaltenBreite = -1;
            AnzeigePosition = 0;
            Level = 0;
            // Label starts out equal to Name, so a column with no label of its own shows its name.
            Label = Name;
        }

        public SpaltenDaten Clone()
        {
            // MemberwiseClone copies the fields shallowly, so the copy and the original share the
            // same Spalte object.
            return (SpaltenDaten)MemberwiseClone();
        }

        public override string ToString()
        {
            return $"{Nummer}: {Name}, s:{SpalteSichtbar}, t:{InTabelle}, p:{Nummer}";
        }
    }
}
