using System;
using System.Collections;
using Utils;
using System.Collections.Generic;
using DBTools;

namespace flInterface
{
	/// <summary>
	/// Helferklasse, die in der Lage ist automatisiert die Importierung aus Excel oder aus Textdateien zu erstellen.
	/// Wird verwendet im Import auf dem IFlueMa
	/// </summary>
	public interface IImportHelper : IEnumerable<KeyValuePair<String, object>>
    {
        /// <summary>
        /// Import-Name aus dem Tabellennamen in der Datenbank selber berechnen
        /// <example>FlueMa IM_PORTARTENTAB = 'MA' ⇒ Intern</example>
        /// </summary>
        /// <returns>ein Wort für die Sicht dieser Tabelle</returns>
        List<string> FeldNamen { get; }

        /// <summary>
        /// BeginImport and EndImport frame the import; set fields in between.
        /// </summary>
        void BeginImport();
        /// <summary>
        /// Sets the object the following field operations apply to.
        /// </summary>
        void SetDBO(IDBObjekt ob);

        /// <summary>
        /// Die Feldspeicherung holen gemäß des aktuelle Ansatzes.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        object GetField(String name);
        /// <summary>
        /// Reads the field from the given object instead of the current one.
        /// </summary>
        object GetField(IDBObjekt ob, String name);
        /// <summary>
        /// Ein Feld importiere ich von Excel über die Abstraktionsschicht.
        /// Programm-Name : Externer Name =wert
        /// er
        /// 1. Schreibt Werte in die Zuordnungsliste zurück. Excel      
        /// 2. Achtung! Meta-Information-Prepocessing.Daten aufbereiten.
        ///    z.B. Familien-FK doppelte Verweise finden
        /// 3. Abstraktionsobjekte transparent benutzbar machen
        ///    z.B. flmobject.stammdaten.vorname = "Peter"
        /// </summary>
        /// <param name="name">das gesuchte Feld</param>
        /// <param name="extName">der importierte Name</param>
        /// <param name="v">der importierte Wert</param>
        void SetField(String name,string extName, object v);

        /// <summary>
        /// Writes directly to the object, without the external-name mapping that SetField applies.
        /// </summary>
        void DoSetField(IDBObjekt ob,String name, object v);
    
        /// <summary>
        /// Der Wert geschrieben mit "extName=" vor Bearbeitung
        /// </summary>
        /// <param name="name">gewünschte Spalte bzw. feld</param>
        /// <returns>wert zu externem bezeichner</returns>
        object GetWert(String name);

        /// <summary>
        /// Mindestens ein anzuwendes Feld hat einen Wert
        /// </summary>
        /// <param name="Name">Kann auch ein Index sein.</param>
        /// <returns>Einer oder mehrere mit einem Wert vorhanden</returns>
        bool HatWert(string Name);

        /// <summary>
        /// Closes an import started with BeginImport.
        /// </summary>
        void EndImport();

        /// <summary>
        /// Finds an existing object by matching field and value; the result may be null.
        /// </summary>
        IDBObjekt Suche(string abgleichFeld, object val);
        /// <summary>
        /// Adds an object to the import.
        /// </summary>
        void Add(IDBObjekt ob);

        /// <summary>
        /// Checks the definition and collects field names in nf; returns a message text.
        /// </summary>
        String CheckImport(IImportDefinition i, Utils.Set<String> nf);
        /// <summary>
        /// Runs the import and reports progress through pg.
        /// </summary>
        String DoImport(IImportDefinition i, ImportProgress pg);
    }
}
