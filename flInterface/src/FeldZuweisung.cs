/*
 * Holds one pairing of a program-side field name with an import-side field name, which ToString
 * prints as both names joined by an arrow.
 */
using System;

namespace flInterface
{
    [Serializable]
    public struct FeldZuweisung
    {
        public const string KeineZuweisung = "<nicht übernehmen>";

        public string prgName;
        public string importName;

        public FeldZuweisung(string prgName, string importName)
        {
            this.prgName = prgName;
            this.importName = importName;
        }

        public override string ToString()
        {
            return $"prg: {prgName} <-> imp: {importName}";
        }
    }
}
