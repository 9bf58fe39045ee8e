using System;
using Utils;
using DBTools;

namespace flInterface
{
    /// <summary>
    /// Formular zum Platzhalterdruck
    /// </summary>
    /// <remarks>
    /// Tabelle FORMULARTAB
    /// Name         Typ        Länge
    /// FERID	   Indexer
	/// FERNAME	   VarChar    188
	/// FERNATIONALITAET	VarChar 128
	/// FERKATEGORIE		VarChar 48
	/// FERSICHTBAR		Tinyint 0/24
	/// STIND		TinyInt 1-40
	/// FERARTT		TinyInt 1-9
	/// FERORIGINAL		Memo    
	/// FERBEARBEITET	Memo    
	/// FERCSHARPORIGINAL	Memo 
	/// FERCSHARPBEARBEITET	Memo 
    /// </remarks>
    public interface IFormular : IDBObjekt
    {
        /// <summary>
        /// Name, nationality and type identify a form, as FindFormular shows.
        /// </summary>
        String Name { get; set; }
        /// <summary>
        /// Together with name and type, selects the form variant.
        /// </summary>
        String Nationalitaet { get; set; }
        /// <summary>
        /// Type of the form; FERARTT stores values 1 to 9.
        /// </summary>
        FormularArt Art { get; set; }
        /// <summary>
        /// Original and Bearbeitet hold the form text; the c fields hold the matching C# source.
        /// </summary>
        String Original { get; set; }
        /// <summary>
        /// Edited form text, alongside the Original.
        /// </summary>
        String Bearbeitet { get; set; }
        /// <summary>
        /// Original C# source.
        /// </summary>
        String cOriginal { get; set; }
        /// <summary>
        /// Edited C# source.
        /// </summary>
        String cBearbeitet { get;set; }
        /// <summary>
        /// Category of the form itself.
        /// </summary>
        string Kategorie { get; set; }
        /// <summary>
        /// Document category, presumably used when archiving.
        /// </summary>
        string DokKategorie { get;set; }

        /// <summary>
        /// Visibility flag, stored as TinyInt.
        /// </summary>
        bool Sichtbar { get; set; }


        /// <summary>
        /// Gibt die Schnittstellendefinition im Code zurück, die der Platzhalter
        /// in der Formularspr betrachtet.
        /// </summary>
        /// <returns>Definitionsquelltext</returns>
        String AktDef();

        /// <summary>
        /// Gibt den Code zurück, der die eigentliche Formularabarbeitung beinhaltet
        /// </summary>
        /// <returns>C#-Quelltext</returns>
        String AktCode();

        /// <summary>
        /// Names of the placeholders used in the form.
        /// </summary>
        string[] VerwendetePlatzhalter();

        /// <summary>
        /// Ob ein anderes Objekt eine Referenz auf dieses Objekt basiert hat.
        /// </summary>
        /// <returns>eins gibts</returns>
        bool GibtReferenzen(IFlueMa fm);
    }
}
