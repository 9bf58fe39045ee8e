using System;
using System.IO;
using System.Text;

namespace DBTools {
    /// <summary>
    /// Liest Sicherungsdateien: eine Folge typisierter Werte (Typkennung wie dConv: 0 null, 1 int,
    /// 3 double, 5 Datum, 6 Text, 7 bool, 8 Bytes). Eine Datenbanksicherung besteht aus Blöcken je
    /// Tabelle: Tabellenname, Spaltenzahl, Spaltennamen, dann je Zeile deren Werte; ein leerer
    /// Tabellenname beendet sie.
    /// </summary>
    public class BackupManager {
        private BinaryReader reader;

        public bool OpenFile(string aDateiname, bool schreiben) {
            if (schreiben || !File.Exists(aDateiname)) return false;
            reader = new BinaryReader(File.OpenRead(aDateiname), Encoding.UTF8);
            return true;
        }

        public void CloseFile() {
            reader?.Dispose();
            reader = null;
        }

        /// <summary>Der nächste Wert der Datei; am Dateiende null.</summary>
        public object GetVariant() {
            if (reader == null || reader.BaseStream.Position >= reader.BaseStream.Length) return null;
            switch (reader.ReadByte()) {
                case 1: return reader.ReadInt32();
                case 3: return reader.ReadDouble();
                case 5: return DateTime.FromOADate(reader.ReadDouble());
                case 6: return reader.ReadString();
                case 7: return reader.ReadBoolean();
                case 8: return reader.ReadBytes(reader.ReadInt32());
                default: return null;
            }
        }

        /// <summary>Schreibt die Tabellen der Sicherung in die Datenbank db.</summary>
        public void GetBackupDatabase(Datenbank db) {
            string tabelle;
            while (!string.IsNullOrEmpty(tabelle = GetVariant() as string)) {
                int spalten = Utils.Tools.GetInt(GetVariant());
                var namen = new string[spalten];
                for (int i = 0; i < spalten; i++) namen[i] = Utils.Tools.o2s(GetVariant());
                int zeilen = Utils.Tools.GetInt(GetVariant());
                using (var ps = db.CreatePrepared($"INSERT INTO {tabelle} ({string.Join(",", namen)}) VALUES ({string.Join(",", new string('?', spalten).ToCharArray())})", true)) {
                    for (int z = 0; z < zeilen; z++) {
                        var werte = new object[spalten];
                        for (int i = 0; i < spalten; i++) werte[i] = GetVariant();
                        ps.Execute(werte);
                    }
                }
                db.Commit(true);
            }
        }
    }
}
