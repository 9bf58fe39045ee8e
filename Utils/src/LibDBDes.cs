using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// ACHTUNG: Immer mit der Dokumentation von LibDBDes synchronisieren

namespace Utils
{
    #region Barcode-Optionen
    // ACHTUNG: Auch in der Dokumentation pflegen

    public class LibDBDes {
        /// <summary>QRCode Correction-Level L (= DES_QRCode_L in libdbdes)</summary>
        public const int bc_QRCode_L = 0;

        /// <summary>QRCode Correction-Level M (= DES_QRCode_M in libdbdes)</summary>
        public const int bc_QRCode_M = 1;

        /// <summary>QRCode Correction-Level Q (= DES_QRCode_Q in libdbdes)</summary>
        public const int bc_QRCode_Q = 2;

        /// <summary>QRCode Correction-Level H (= DES_QRCode_H in libdbdes)</summary>
        public const int bc_QRCode_H = 3;

        /// <summary>Code 39 (= DES_Code39 in libdbdes)</summary>
        public const int bc_Code39 = 4;

        /// <summary>Code 128 (= DES_Code128 in libdbdes)</summary>
        public const int bc_Code128 = 5;

        /// <summary>EAN13 (= DES_EAN13 in libdbdes)</summary>
        public const int bc_EAN13 = 6;
        #endregion Barcode-Optionen

        #region DLL-Methodender libdbdes
        /// <summary>
        /// Winapi selects the platform default calling convention, so the same delegate fits the
        /// Windows, Linux and macOS builds.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void d_des_load();
        /// <summary>
        /// Stays null until DES_Load resolves it; nothing else assigns it.
        /// </summary>
        private static d_des_load des_load;

        /// <summary>Lädt die libdbdes, ruft dort DES_Load auf und setzt die Lizenzstufe CurLevel
        /// </summary>
        public static void DES_Load()
        {
            // The handle is cached statically, so the library is loaded at most once per process;
            // later calls skip straight to DES_Load.
            if (hLibDBDes == IntPtr.Zero) {
                // Windows name as fallback when none of the platform checks below is true.
                string libDes91379 = "libdbdes.dll";
                if (Tools.MSWindows) libDes91379 = "libdbdes.dll";
                if (Tools.Linux) libDes91379 = "libdbdes.so";
                if (Tools.MacOS) libDes91379 = "libdbdes.dylib";

                Tools.DoLogMsg($"Lade {libDes91379}");

                // A zero handle means the load failed; it is checked at once so the lookups below
                // never run against an unloaded library.
                hLibDBDes = FuncLoader.LoadLibrary(libDes91379);
                if (hLibDBDes == IntPtr.Zero)
                    throw new DllNotFoundException($"Die DLL '{libDes91379}' kann nicht geladen werden");
                Tools.DoLogMsg($"Geladen: {libDes91379}");
            }

            // The function pointer is resolved only once, but DES_Load in the library is invoked
            // on every call of this method.
            if (hDesLoad == IntPtr.Zero) {
                hDesLoad = FuncLoader.GetProcAddress(hLibDBDes, "DES_Load");
                des_load = FuncLoader.LoadFunction<d_des_load>(hDesLoad);
            }
            // DES_Load must run before the level is set, since the level is passed to the library
            // after its own initialisation.
            des_load.Invoke();

            // Shares the cached pointer with DES_SetLevel, so whichever method resolves it first
            // serves both.
            if (hDesSetLevel == IntPtr.Zero) {
                hDesSetLevel = FuncLoader.GetProcAddress(hLibDBDes, "DES_SetLevel");
                des_setlevel = FuncLoader.LoadFunction<d_des_setlevel>(hDesSetLevel);
            }
            // Always sets CurLevel here; a different level needs a later call to DES_SetLevel.
            des_setlevel.Invoke(CurLevel);
        }

        /// <summary>
        /// Delegate signature must match DES_SetLevel in libdbdes: one int argument, no return
        /// value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void d_des_setlevel(int level);
        /// <summary>
        /// Stays null until DES_Load or DES_SetLevel resolves it.
        /// </summary>
        private static d_des_setlevel des_setlevel;

        /// <summary>Setzt die Lizenzstufe level in der libdbdes und lädt diese bei Bedarf.</summary>
        public static void DES_SetLevel(int level)
        {
            // Loading here also runs DES_Load and sets CurLevel first; the requested level then
            // overrides it below.
            if (hLibDBDes == IntPtr.Zero) DES_Load();
            // If the library was already loaded by DES_Load, this pointer is already set and the
            // lookup is skipped.
            if (hDesSetLevel == IntPtr.Zero) {
                hDesSetLevel = FuncLoader.GetProcAddress(hLibDBDes, "DES_SetLevel");
                des_setlevel = FuncLoader.LoadFunction<d_des_setlevel>(hDesSetLevel);
            }
            // Unlike DES_Load, no DES_Load call precedes this when the library was already loaded.
            des_setlevel.Invoke(level);
        }
        #endregion DLL-Methodender libdbdes

        #region Imports
        /// <summary>
        /// Passed to the library on every DES_Load call.
        /// </summary>
        public const int CurLevel = 3; // Angestrebte Lizensierung: DesignerExpressDrucker = 3
        /// <summary>
        /// Zero means not loaded yet; DES_Load and DES_SetLevel test it to decide whether to load.
        /// </summary>
        private static IntPtr hLibDBDes = IntPtr.Zero;
        /// <summary>
        /// Zero until the first DES_Load resolves the entry point.
        /// </summary>
        private static IntPtr hDesLoad = IntPtr.Zero;
        /// <summary>
        /// Zero until DES_Load or DES_SetLevel resolves the entry point.
        /// </summary>
        private static IntPtr hDesSetLevel = IntPtr.Zero;

        /// <summary>
        /// Öffnet das Designer-Fenster
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void OpenDesigner(bool fillMode, bool noFileNames);

        /// <summary>
        /// Schließt das Designer-Fenster
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), Obsolete("OpenDesigner ruft CloseDesigner jeweils intern auf")]
        public static extern void CloseDesigner();

        /// <summary>
        /// Setzt die PDF-Datei für die Hilfe
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetHelpPDF(string pdfName);

        /// <summary>
        /// Lädt die Datei fName in den Designer (geöffnetes Designer-Fenster muss vorhanden sein)
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void Open(string fName);

        /// <summary>
        /// Lädt das Formular id in den Designer (geöffnetes Designer-Fenster muss vorhanden sein)
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void OpenDB(int id, string titel);

        /// <summary>
        /// Like OpenDB, but the form content is passed as a byte buffer instead of being read by
        /// id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void OpenBuf(byte[] buf, string titel);

        /// <summary>
        /// Erstellt ein neues Formular
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void New();

        /// <summary>
        /// Speichert das aktuell im Designer geladene Formular zurück.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void Save();

        /// <summary>
        /// Speichert das aktuell im Designer geladene Formular zurück, falls es verändert wurde.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SaveChanged();

        /// <summary>
        /// Speichert das aktuell im Designer geladene Formular unter dem Namen fName
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SaveAs(string fName);

        /// <summary>
        /// Speichert das aktuell im Designer geladene Formular unter der angegebenen Id
        /// </summary>
        /// <param name="id"></param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SaveAsDB(int id, string titel);

        /// <summary>
        /// Startet den Druckauftrag im Designer anhand der geladenen Liste
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void Print();

        /// <summary>
        /// Bereitet den Druckjob vor.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void PreparePrint();

        /// <summary>
        /// PrintPage, eine Seite drucken
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void PrintPage();

        /// <summary>
        /// Drucken eines Teilbereichs
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void PrintPart(double vOffset, int seite);

        /// <summary>
        /// Drucken eines Teilbereichs
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void PrintPart2(double vOffset, double hOffset, int seite);

        /// <summary>
        /// eine seite weiter drucken.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void PrintNextPage();

        /// <summary>
        /// Druckjob beenden.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void FinishPrint();

        /// <summary>
        /// Gibt die Platzhalter im Designer aus
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void RunCode();

        /// <summary>
        /// Schaltet die Design- oder die Druckvorschau ein oder aus
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void Preview(bool pView);

        /// <summary>
        /// Schaltet die Meta-Ausgabe ein oder aus
        /// </summary>
        /// <param name="meta"></param>
        [MethodImpl(MethodImplOptions.InternalCall), Obsolete("LibDBDes führt immer eine Meta-Ausgabe durch ab 22.10.21")]
        public static extern void SetMetaAusgabe(bool meta);

        /// <summary>
        /// Speichert varlist in den Parametern unter ID
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SaveVarlist(int id);

        /// <summary>
        /// setzt und liest die Formular-Parameter:
        /// zB. SetParameter("$RECHNUNG_NR", Invoice);
        /// und GetParameter("$RECHNUNG_NR").Trim();
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string GetParameter(string pName);

        /// <summary>
        /// Siehe GetParameter()
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetParameter(string pName, string pVal);

        /// <summary>
        /// Prüft ob der Schlüssel pName im Parametersatz vorkommt.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool CheckParameter(string pName);

        /// <summary>
        /// Löscht die Formular-Parameter
        /// Siehe GetParameter().
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void ClearParameter();

        /// <summary>
        /// Setzt den Anwender und den Demo-Modus im Designer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void Anwender(string pAnwender, bool demoModus);

        /// <summary>
        /// Übergibt die Platzhalter-Info an den Designer
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void PlatzhalterInfo(string pInfo);

        /// <summary>
        /// Beginnt einen Export in die Datei fName
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool BeginExport(string fName);

        /// <summary>
        /// Exportiert Daten
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool ExportData();

        /// <summary>
        /// Beendet den Exportvorgang
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool EndExport();

        /// <summary>
        /// Lädt die Parameter aus p
        /// </summary>
        /// <param name="p"></param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void LoadParameter(string p);

        /// <summary>
        /// Initialisiert die Liste der Feldnamen
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void InitFeldnamen();

        /// <summary>
        /// Fügt einen Feldnamen hinzu
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void AddFeldnamen(string gruppe, int indexPos, string pName, string dynEval);

        /// <summary>
        /// Declared as an internal call like the other designer functions; the runtime must provide
        /// an implementation when it is invoked.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void UngroupAll();

        // -------------------------------------------------------------------------------------------
        // --  Makro Funktionen
        // -------------------------------------------------------------------------------------------
        /// <summary>
        /// Das einzige Ergebnis, das ein Makro an den Designer senden kann.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetMacroResult(string res);

        /// <summary>
        /// Das einzige Ergebnis, das ein Makro im Binärformat an den Designer senden kann.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetMacroResultBytes(byte[] res);

        /// <summary>
        /// Macro bekommt die an den Designer übergebenen Daten geliefert.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string GetMacroData();

        /// <summary>
        /// Macro bekommt die an den Designer übergebenen Daten geliefert.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern byte[] GetMacroBytes();

        /// <summary>
        /// Liefert den zuletzt gespeicherten Inhalt.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern byte[] GetLastSaved();

        /// <summary>
        /// Kann im Makro zur Parameter-Eingabe verwendet werden.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string ParameterEingabe(string caption, string prompt, string pDefault, ref bool merken);

        /// <summary>
        /// Liefert die Platzhalter-Info des Formulars
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string GetFormPlatzhalterInfo();

        /// <summary>
        /// Liefert true wenn das Designer-Fenster gerade offen ist.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern bool DES_DesignerOffen();

        /// <summary>
        /// Der übergebene String kann editiert werden - das Ergebnis wird zurückgegeben.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string EditText(string s);

        /// <summary>
        /// Der übergebene String kann editiert werden - das Ergebnis wird zurückgegeben.
        /// Titel und HelpText beziehen sich optional auf die Fensterbeschriftung.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string EditText2(string s, string Titel, string HelpText);

        /// <summary>
        /// Der übergebene String kann editiert werden - das Ergebnis wird zurückgegeben.
        /// In Titel erscheint das Thema der Bearbeitung, HelpText bezieht sich auf die Fensterbeschriftung, ErrText
        /// enthält eine Meldung falls ein Fehler vorhanden ist.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern string EditText3(string s, string Titel, string HelpText, string ErrText, int zeile, int spalte);

        /// <summary>
        /// Druckt einen Barcode (CodeArt siehe bc_*-Konstanten)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="dy"></param>
        /// <param name="wr"></param>
        /// <param name="hr"></param>
        /// <param name="CodeArt"></param>
        /// <param name="txt"></param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void DES_PrintBarcode(double x, double dy, double wr, double hr, int CodeArt, string txt);

        /// <summary>
        /// Legt den Modus des Designers fest
        /// </summary>
        /// <param name="mode"></param>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void SetMode(int mode);
        #endregion Imports

        #region Hilfsroutinen im Zusammenhang mit libdbdes

        /// <summary>
        /// Initialisiert die Designer-DLL für den angegebenen Anwender
        /// </summary>
        public static void InitZeugnisDesignerDll(string AnwenderEintrag, bool DemoKennung)
        {
            // The placeholder info is reset to empty first so no info from an earlier user carries
            // over.
            PlatzhalterInfo("");

            // The user and demo mode are set before the parameters are cleared, matching the order
            // of a fresh start.
            Anwender(AnwenderEintrag, DemoKennung);
            // Clears form parameters left from a previous form or user.
            ClearParameter();
        }

        /// <summary>
        /// Öffnet den Bogen fName aus dem Verzeichnis boegen im Programmverzeichnis
        /// </summary>
        [Obsolete("Pfad-Verwaltung hat hier nichts zu suchen")]
        public static void OpenBogen(string fName)
        {
            // The path is built from the program directory, so fName is relative to its boegen
            // subfolder.
            Open(Tools.CombinePath(Tools.ProgrammVerzeichnis, "boegen", fName));
        }

        /// <summary>
        /// Ohne Funktion
        /// </summary>
        [Obsolete("LibDBDes führt immer eine Meta-Ausgabe durch ab 22.10.21")]
        public static void EMFPrefix(string prefix, string ext)
        {
        }

        /// <summary>
        /// Ohne Funktion
        /// </summary>
        [Obsolete("LibDBDes führt immer eine Meta-Ausgabe durch ab 22.10.21")]
        public static void TplInitEMF()
        {
        }
        #endregion
    }
}
