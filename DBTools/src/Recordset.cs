using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Utils;

/// <remarks>
/// 	ein Recordset, entspricht im Grunde einer Tabelle mit vordefinierten Spalten
///		Methoden sind analog zum gleichnamigen OleDb-Objekt. Daher nur
///		unterschiede beschreiben 
/// </remarks>
namespace DBTools
{
	/// <summary>
	/// Datensatz
	/// </summary>
	public class Recordset : IDisposable
	{
	#region Delegates
		public delegate bool AlleDurchgehenBoolDelegate(Recordset rs);
		public delegate void AlleDurchgehenDelegate(Recordset rs);
	#endregion
		
		//*********************************************************************
		#region externe Funktionsaufrufe
		
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern IntPtr RS_Init();
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern IntPtr RS_Clone(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_Close(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_Count(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_ColumnCount(IntPtr rs);

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern string RS_GetFieldString(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetFieldInt(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetFieldNull(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern double RS_GetFieldDouble(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern double RS_GetFieldDate(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_GetField(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetFieldString(IntPtr rs,string fName,string Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetFieldInt(IntPtr rs,string fName,int Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetFieldDouble(IntPtr rs,string fName,double Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetFieldDate(IntPtr rs,string fName,double Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetFieldNull(IntPtr rs,string fName);

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern string RS_GetColString(IntPtr rs,int c);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern double RS_GetColDouble(IntPtr rs,int c);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern double RS_GetColDate(IntPtr rs,int c);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetColInt(IntPtr rs,int c);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetColNull(IntPtr rs,int c);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_GetCol(IntPtr rs,int c);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetColString(IntPtr rs,int c,string Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetColInt(IntPtr rs,int c,int Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetColDouble(IntPtr rs,int c,double Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetColDate(IntPtr rs,int c,double Wert);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetColNull(IntPtr rs,int c);

		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_ColInfo(IntPtr rs,int c,out string cName,out string ctable,out int cType,out int cSize);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_FindField(IntPtr rs,string fName);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetPos(IntPtr rs,int pos);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SetBM(IntPtr rs,int bm);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetPos(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetBM(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_FindBM(IntPtr rs,int bm);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_AllBM(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_MoveNext(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_eof(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_AddNew(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_AddNew2(IntPtr rs,int id);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_AddRow(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_GetRow(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern int RS_Update(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_CancelUpdate(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_Delete(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_Resync(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_FilterA(IntPtr rs,string cName,string op);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_FindFirstMulti(IntPtr rs,bool Alle);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_FilterMulti(IntPtr rs,bool Alle);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_Unselect(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_SelectAll(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_FixSelection(IntPtr rs);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_Sort(IntPtr rs,string cName,bool ascend);
		[MethodImplAttribute(MethodImplOptions.InternalCall)]
		static extern void RS_Export2(IntPtr rs, string dName,string tabName,bool Create,bool ConvertStrings);

		#endregion
		
		/// <summary>
		/// Handles from finalized instances are queued here and closed later on a normal thread,
		/// not on the finalizer thread. The lock is needed because the finalizer thread adds to the
		/// list while constructors drain it.
		/// </summary>
		static List<IntPtr> CloseList = new List<IntPtr>();
		/// <summary>
		/// Closes every queued handle. It runs at the start of each constructor, so leftover
		/// handles are released the next time any Recordset is created.
		/// </summary>
		static void ProcessCloseList()
		{
			IntPtr[] a;
			// Takes a snapshot and clears the list under the lock. The native close calls then run
			// outside the lock, so a slow or failing close never blocks the finalizer thread's
			// Add.
			lock(CloseList){
				a = CloseList.ToArray();
				CloseList.Clear();
			}
			if (a.Length>0){
				Cfg.LogMsg("ProcessCloseList");
				foreach(IntPtr rs in a){
					// Each close is wrapped on its own, so one failing handle is logged and the
					// rest of the batch is still closed.
					try{
						RS_Close(rs);
					}catch(Exception ex){
						Cfg.LogMsg("Exception: {0}\n{1}",ex.Message,ex.StackTrace);
					}
				}
			}
		}

		/// <summary>
		/// The native recordset handle. IntPtr.Zero means "not connected". Close, ForgetHandle and
		/// the finalizer all reset it to zero so that no handle is closed twice.
		/// </summary>
		IntPtr rs;
		
		/// <summary>
		/// erstellt einen neuen Wrap um ein belegtes Recordset
		/// ACHTUNG: Das Recordset muss auch wieder zerstört werden!
		/// </summary>
		/// <param name="rsHandle">belegtes Ressource-Handle</param>
		public Recordset(IntPtr rsHandle){
			// The wrapper takes over the given handle. It must be closed through Close/Dispose or
			// left to the finalizer queue.
			rs=rsHandle;
			ProcessCloseList();
		}
		/// <summary>
		/// erstellt eine neues, leeres Recordset
		/// </summary>
		/// <param name="Spalten">enthaelt Folge von Spaltenname,Typ Angaben</param>
		public Recordset(params string[] Spalten)
		{
			// The column spec (pairs of column name and type) goes through dConv before RS_Init,
			// so RS_Init can build the columns from it. Swapping these two lines would create the
			// recordset without that spec.
			dConv.SendArray(Spalten);
			rs=RS_Init();
			ProcessCloseList();
		}

		/// <summary>
		/// Klont das Recordset r
		/// </summary>
		/// <param name="r">ist das zu klonende Recordset</param>
		public Recordset(Recordset r)
		{
			// The clone gets its own handle. The clone and r must each be closed separately.
			rs=RS_Clone(r.rs);
			ProcessCloseList();
		}

		/// <summary>
		/// Destructor. 
		/// muss IntPtr.Zero setzen, ansonsten stürzt nach dem Aufruf von Close irgendwann der Garbage Collector ab !
		/// </summary>
		~Recordset()
		{
			// The finalizer only queues the handle and never calls RS_Close itself. The actual
			// close happens in ProcessCloseList.
			if (Connected()) {
				lock(CloseList){
					CloseList.Add(rs);
				}
				// Zeroing the handle after queuing keeps a later Close or finalizer run from
				// queuing or closing it a second time.
				rs=IntPtr.Zero;
			}
		}

		/// <summary>
		/// schliesst das Recordset und gibt den Speicher frei
		/// </summary>
		public void Dispose()
		{
			// Dispose does not suppress finalization. After Close the handle is zero, so the
			// finalizer does nothing.
			Close();
		}
		
                /// <summary>
                /// macht das Objekt unbrauchbar, ohne es zu zerstoeren
                /// </summary>
                public void ForgetHandle()
                {
                        // The handle is dropped without being closed. Whoever else holds it must
                        // close it; this object then counts as not connected.
                        rs=IntPtr.Zero;
                }

		/// <summary>
		/// schliesst das Recordset und gibt den Speicher frei
		/// </summary>
		public void Close()
		{
			// The handle is reset even if it was already zero, so Close can be called any number
			// of times.
			if (Connected()) RS_Close(rs);
			rs=IntPtr.Zero;
		}
		
		/// <summary>
		/// gibt die Anzahl der Datensätze im Recordset an
		/// </summary>
		public int RecordCount(){ return RS_Count(rs); }

		/// <summary>
		/// gibt die Anzahl der Spalten im Recordset an
		/// </summary>
		public int ColumnCount() { return RS_ColumnCount(rs); }


		#region SetField
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName 
		///
		/// 	NULL = neues, leeres Feld (ist nicht das gleiche wie "")
		/// 	System.DateTime = Datumsangabe
		/// 	System.DateTime? = Datumsangabe
		/// 	double = Fliesskommawert
		/// 	double? = Fliesskommawert
		/// 	float = Fliesskommawert
		/// 	float? = Fliesskommawert
		/// 	int = Ganzzahl
		/// 	int? = Ganzzahl
		/// 	bool = Wahrheitswert
		/// 	bool? = Wahrheitswert
		/// 	sonst = Text
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetFieldVar(string fName,object Value) {
			// The order of the checks decides the storage type. null writes a NULL field, not an
			// empty string. Types without their own branch (e.g. long, decimal) are stored as text
			// via ToString.
			if (Value==null){
				RS_SetFieldNull(rs,fName);
			} else if (Value is DateTime){
				SetField(fName,(DateTime)Value);
			} else if (Value is DateTime?){
				SetField(fName,(DateTime?)Value);
			} else if (Value is double){
				SetField(fName,(double)Value);
			} else if (Value is double?){
				SetField(fName,(double?)Value);
			} else if (Value is float){
				SetField(fName,(float)Value);
			} else if (Value is float?){
				SetField(fName,(float?)Value);
			} else if (Value is int){
				SetField(fName,(int)Value);
			} else if (Value is int?){
				SetField(fName,(int?)Value);
			} else if (Value is bool){
				SetField(fName,(bool)Value);
			} else if (Value is bool?){
				SetField(fName,(bool?)Value);
			} else {
				RS_SetFieldString(rs,fName,Value.ToString());
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld  
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,DateTime Value){
			// In year 1, any date other than 1 January is moved to 1 January, keeping the time.
			// Example: 0001-03-05 14:30 is stored as 0001-01-01 14:30. Only this non-nullable
			// overload does this; SetField(DateTime?) passes the value unchanged.
			if (Value.Year==1 && (Value.Day!=1 || Value.Month!=1)) Value=new DateTime(1,1,1,Value.Hour,Value.Minute,Value.Second,Value.Millisecond); // sonst 31.12.0001 ! (ist bei OleDb aber notwendig !)
			RS_SetFieldDate(rs,fName,Value.ToOADate());
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName
		/// oder ein leeres Feld, falls value null 
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,DateTime? Value){
			if (Value!=null) {
				RS_SetFieldDate(rs,fName,((DateTime)Value).ToOADate());
			} else {
				RS_SetFieldNull(rs,fName);
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld  
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,int Value) {
			RS_SetFieldInt(rs,fName,Value);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName
		/// oder ein leeres Feld, falls value null 
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,int? Value) {
			if (Value!=null) {
				RS_SetFieldInt(rs,fName,(int)Value);
			} else {
				RS_SetFieldNull(rs,fName);
			}
		}
		/// <summary>
    /// Kopiert den Inhalt des Wertes Value als Text
		/// ins aktuelle Feld 
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,long Value) {
			// A long is stored as text, not through the int setter, so values outside the int
			// range are not cut off.
			RS_SetFieldString(rs,fName,Value.ToString());
		}
		/// <summary>
    /// Kopiert den Inhalt des Wertes Value als Text
		/// ins aktuelle Feld fName, oder ein leeres Feld, falls Value null
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,long? Value) {
			if (Value!=null) {
				RS_SetFieldString(rs,fName,Value.ToString());
			} else {
				RS_SetFieldNull(rs,fName);
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld  
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,bool Value) {
			// true is stored as -1 and false as 0. GetBool reads any non-zero value as true, so 1
			// also reads back as true.
			RS_SetFieldInt(rs,fName,Value?-1:0);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName
		/// oder ein leeres Feld, falls value null 
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,bool? Value) {
			if (Value!=null) {
				RS_SetFieldInt(rs,fName,(bool)Value?-1:0);
			} else {
				RS_SetFieldNull(rs,fName);
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld  
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,double Value) {
			RS_SetFieldDouble(rs,fName,Value);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName
		/// oder ein leeres Feld, falls value null 
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,double? Value) {
			if (Value!=null) {
				RS_SetFieldDouble(rs,fName,(double)Value);
			} else {
				RS_SetFieldNull(rs,fName);
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld  
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,float Value) {
			RS_SetFieldDouble(rs,fName,Value);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName
		/// oder ein leeres Feld, falls value null 
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,float? Value) {
			if (Value!=null) {
				RS_SetFieldDouble(rs,fName,(float)Value);
			} else {
				RS_SetFieldNull(rs,fName);
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld  
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetField(string fName,string Value) {
			// Comparing as object checks for a null reference only. An empty string "" is written
			// as text, not as NULL.
			if ((object)Value == null) {
				RS_SetFieldNull(rs,fName);
			} else {
				RS_SetFieldString(rs,fName,Value);
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks value ins aktuelle Feld fName
		/// Der Wert wird dabei auf die Feldgroesse gebracht
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetFieldML(string fName,string Value) {
			if ((object)Value == null) {
				RS_SetFieldNull(rs,fName);
			} else {
				// The text is shortened to the column size. FieldSize throws if fName is not a
				// column, even before anything is written.
				RS_SetFieldString(rs,fName,Value.Prefix(FieldSize(fName)));
			}
		}
		/// <summary>
		/// Setzt den Wert des Feldes fName auf NULL.
		/// </summary>
		/// <param name="fName">ist der Zielspaltenname</param>
		public void SetFieldNull(string fName) {
			RS_SetFieldNull(rs,fName);
		}
		#endregion
		
		//*********************************************************************
		#region Zugriffsroutinen GetField
		/// <summary>
		/// gibt den null-baren string im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public string GetStringNull(string fName) {
			return RS_GetFieldString(rs,fName);
		}
		/// <summary>
		/// gibt den string im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public string GetString(string fName) {
			return GetStr(fName);
		}
		/// <summary>
		/// gibt den string im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public string GetStr(string fName) {
			// A NULL field comes back as null from the native call and is turned into "". Use
			// GetStringNull to tell NULL apart from "".
			string s=RS_GetFieldString(rs,fName);
			return (s==null)?"":s;
		}
		/// <summary>
		/// gibt den int im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public int GetInt(string fName) {
			return RS_GetFieldInt(rs,fName);
		}
		/// <summary>
		/// gibt den int im aktuellen Feld fName zurück
		/// oder den Default-Wert d falls das Feld NULL ist
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public int GetInt(string fName,int d) {
			// The field is read twice (null check, then value). Both calls must refer to the same
			// current row.
			if (IsNull(fName)) return d; else return RS_GetFieldInt(rs,fName);
		}
		/// <summary>
		/// gibt den null-baren int im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public int? GetIntNull(string fName) {
			if (IsNull(fName)) return null; else return RS_GetFieldInt(rs,fName);
		}
		/// <summary>
		/// gibt den bool im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public bool GetBool(string fName) {
			return RS_GetFieldInt(rs,fName)!=0;
		}
		/// <summary>
		/// gibt den null-baren bool im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public bool? GetBoolNull(string fName) {
			if (IsNull(fName)) return null; else return RS_GetFieldInt(rs,fName)!=0;
		}
		/// <summary>
		/// gibt den double im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public double GetDouble(string fName) {
			return RS_GetFieldDouble(rs,fName);
		}
		/// <summary>
		/// gibt den null-baren double im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public double? GetDoubleNull(string fName) {
			if (IsNull(fName)) return null; else return RS_GetFieldDouble(rs,fName);
		}
		/// <summary>
		/// gibt den float im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public float GetSingle(string fName) {
			return (float)RS_GetFieldDouble(rs,fName);
		}
		/// <summary>
		/// gibt den null-baren float im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public float? GetSingleNull(string fName) {
			if (IsNull(fName)) return null; else return (float)RS_GetFieldDouble(rs,fName);
		}
		/// <summary>
		/// gibt den DateTime im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public DateTime GetDate(string fName) {
			// The stored value is an OLE Automation date. 0.0 is 1899-12-30 00:00, and that is
			// what comes back for a zero value.
			double d=RS_GetFieldDate(rs,fName);
			return DateTime.FromOADate(d);
		}
		/// <summary>
		/// gibt den null-baren DateTime im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public DateTime? GetDateNull(string fName) {
			if (IsNull(fName)) {
				return null;
			} else {
				double d=RS_GetFieldDate(rs,fName);
				DateTime dt = DateTime.FromOADate(d);
				// OA date 0 is 1899-12-30. Any value on that day, including a time part, counts as
				// empty and gives null.
				if (dt.Year == 1899 && dt.Month==12 && dt.Day==30){
					/* der Datumswert 0 gilt als leer */
					return null;
				} else {
					return dt;
				}
			}
		}
		/// <summary>
		/// gibt den null-baren DateTime im aktuellen Feld fName zurück
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public DateTime? GetTimeNull(string fName) {
			if (IsNull(fName)) {
				return null;
			} else {
				// Unlike GetDateNull, 1899-12-30 is not treated as empty here. A pure time of day
				// is stored on date 0, e.g. 0.5 is 12:00.
				double d=RS_GetFieldDate(rs,fName);
				return DateTime.FromOADate(d);
			}
		}
		/// <summary>
		/// gibt an, ob das Feld fName den Wert NULL enthält
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>TRUE falls das Feld NULL ist</returns>
		public bool IsNull(string fName) {
			return RS_GetFieldNull(rs,fName)!=0;
		}
		/// <summary>
		/// gibt an, ob das Feld fName NULL oder leer ist
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>TRUE falls das Feld NULL oder leer ist</returns>
		public bool IsNullOrEmpty(string fName) {
			// A NULL field and an empty string both give true.
			return string.IsNullOrEmpty(GetStr(fName));
		}
		/// <summary>
		/// gibt den Wert des Felds zurück 
		/// der Typ des Wertes hängt vom DB-Typ des Feldes ab
		/// </summary>
		/// <param name="fName">ist der zu lesende Spaltenname</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public object GetField(string fName) {
			// The native call leaves the value in dConv, and GetVal(0) picks it up. No other dConv
			// transfer may come in between.
			RS_GetField(rs,fName);
			return dConv.GetVal(0);
		}
		/// <summary>
		/// gibt den Wert der c-ten Spalte im aktuellen Datensatz  zurück
		/// der Typ des Wertes hängt vom DB-Typ des Feldes ab
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <returns>der aktuelle Wert des Feldes</returns>
		public object GetCol(int c) {
			RS_GetCol(rs,c);
			return dConv.GetVal(0);
		}
		/// <summary>
		/// gibt den int-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public int GetColInt(int c) {
			return RS_GetColInt(rs,c);
		}
		/// <summary>
		/// gibt den null-baren int-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public int? GetColIntNull(int c) {
			// Checks for NULL first. The int read of a NULL field is never used.
			return (RS_GetColNull(rs,c)!=0)?null:(int?)RS_GetColInt(rs,c);
		}
		/// <summary>
		/// gibt den bool-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public bool GetColBool(int c) {
			return RS_GetColInt(rs,c)!=0;
		}
		/// <summary>
		/// gibt den null-baren bool-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public bool? GetColBoolNull(int c) {
			return (RS_GetColNull(rs,c)!=0)?null:(bool?)(RS_GetColInt(rs,c)!=0);
		}
		/// <summary>
		/// gibt den double-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public double GetColDouble(int c) {
			return RS_GetColDouble(rs,c);
		}
		/// <summary>
		/// gibt den null-baren double-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public double? GetColDoubleNull(int c) {
			return (RS_GetColNull(rs,c)!=0)?null:(double?)RS_GetColDouble(rs,c);
		}
		/// <summary>
		/// wertet den double-Wert der Spalte c im aktuellen Datensatz aus
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public float GetColSingle(int c) {
			return (float)RS_GetColDouble(rs,c);
		}
		/// <summary>
		/// wertet den double-Wert der Spalte c im aktuellen Datensatz aus
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public float? GetColSingleNull(int c) {
			return (RS_GetColNull(rs,c)!=0)?null:(float?)RS_GetColDouble(rs,c);
		}
		/// <summary>
		/// gibt den string-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public string GetColStringNull(int c) {
			return RS_GetColString(rs,c);
		}
		/// <summary>
		/// gibt den string-Wert der Spalte c im aktuellen Datensatz zurück
		/// falls nicht gesetzt, wird "" zurück gegeben
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public string GetColString(int c) {
			return GetColStr(c);
		}
		/// <summary>
		/// gibt den string-Wert der Spalte c im aktuellen Datensatz zurück
		/// falls nicht gesetzt, wird "" zurück gegeben
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public string GetColStr(int c) {
			string s=RS_GetColString(rs,c);
			return (s==null)?"":s;
		}
		/// <summary>
		/// gibt den DateTime-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public DateTime GetColDate(int c) {
			return DateTime.FromOADate(RS_GetColDate(rs,c));
		}
		/// <summary>
		/// gibt den null-baren DateTime-Wert der Spalte c im aktuellen Datensatz zurück
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public DateTime? GetColDateNull(int c) {
			if (RS_GetColNull(rs,c)!=0) return null; else  {
				double d=RS_GetColDate(rs,c);
				DateTime dt = DateTime.FromOADate(d);
				if (dt.Year == 1899 && dt.Month==12 && dt.Day==30){
					/* der Datumswert 0 gilt als leer */
					return null;
				} else {
					return dt;
				}
			}
		}
		/// <summary>
		/// gibt an, ob die Spalte c den Wert Null enthält
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		public bool ColIsNull(int c) {
			return RS_GetColNull(rs,c)!=0;
		}
		#endregion

		//********************************************************
		#region SetCell	
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks Value ins aktuelle Feld 
		///
		/// 	NULL = neues, leeres Feld (ist nicht das gleiche wie "")
		/// 	System.DateTime = Datumsangabe
		/// 	double = Fliesskommawert
		/// 	float = Fliesskommawert
		/// 	int = Ganzzahl
		/// 	bool = Wahrheitswert
		/// 	sonst = Text
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetColVar(int c,object Value){
			if (Value==null){
				RS_SetColNull(rs,c);
			} else if (Value is DateTime){
				RS_SetColDate(rs,c,((DateTime)Value).ToOADate());
			} else if (Value is double){
				RS_SetColDouble(rs,c,(double)Value);
			} else if (Value is float){
				RS_SetColDouble(rs,c,(float)Value);
			} else if (Value is int){
				RS_SetColInt(rs,c,(int)Value);
			} else if (Value is bool){
				RS_SetColInt(rs,c,((bool)Value)?-1:0);
			} else {
				// Unlike SetFieldVar, nullable types and long are not handled separately here.
				// They go through Tools.o2s as text.
				RS_SetColString(rs,c,Tools.o2s(Value));
			}
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks Value in die Spalte c
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetCol(int c,DateTime Value){
			RS_SetColDate(rs,c,Value.ToOADate());
		}
		/// <summary>
    /// Kopiert den Inhalt des Ausdrucks Value in die Spalte c
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetCol(int c,int Value){
			RS_SetColInt(rs,c,Value);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks Value in die Spalte c
		/// wert wird als Int gesetzt!
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetCol(int c,bool Value){
			RS_SetColInt(rs,c,Value?-1:0);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks Value in die Spalte c
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <param name="value">ist der zu kopierende Wert</param>
		public void SetCol(int c,double Value){
			RS_SetColDouble(rs,c,Value);
		}
		/// <summary>
		/// Kopiert den Inhalt des Ausdrucks Value in die Spalte c
		/// oder ein leeres Feld, falls value null 
		/// </summary>
		/// <param name="c">ist der Spaltenindex</param>
		/// <param name="Value">ist der zu kopierende Wert</param>
		public void SetCol(int c,string Value){
			if ((object)Value == null) {
				RS_SetColNull(rs,c);
			} else {
				RS_SetColString(rs,c,Value);
			}
		}
		/// <summary>
		/// setzt den Wert der Spalte c auf NULL
		/// </summary>
		public void SetColNull(int c){
			RS_SetColNull(rs,c);
		}
		#endregion

		//********************************************************
		#region Positionsfunktionen
		/// <summary>
		/// Position des aktuellen Datensatzes abfragen oder setzen
		/// (absolute Positionierung)
		/// </summary>
		public int AbsolutePosition { 
			get { return RS_GetPos(rs); }
			set { RS_SetPos(rs,value); }
		}
		/// <summary>
		/// der aktuelle Bookmark abfragen oder setzen
		/// </summary>
		public int Bookmark {
			get { return RS_GetBM(rs); }
			set { RS_SetBM(rs,value); }
		}
		/// <summary>
		/// gibt ein Array aller Bookmarks der gefilterten Zeilen zurück
		/// </summary>
		public int[] AlleBookmarks() {
			int a = RS_AllBM(rs);
			return dConv.GetIntArray(a);
		}
		/// <summary>
		/// fragt die Informationen der Spalte c ab
		/// </summary>
		/// <param name="c">der Index der Spalte</param>
		/// <param name="cName">wird auf den Spaltennamen gesetzt</param>
		/// <param name="cTable">wird auf den Tabellennamen dieser Spalte gesetzt</param>
		/// <param name="cType">wird auf eine Zahl aus dem enum #fType gesetzt</param>
		/// <param name="cSize">wird auf die Groesse in Zeichen gesetzt</param>
		public void ColInfo(int c,out string cName,out string cTable,out int cType,out int cSize){
			RS_ColInfo(rs,c,out cName,out cTable,out cType,out cSize);
		}
		/// <summary>
		/// fragt den Spaltennamen ab
		/// </summary>
		public string FieldName(int c){
			string cName,cTable; int cType,cSize;
			ColInfo(c,out cName,out cTable,out cType,out cSize);
			return cName;
		}
		/// <summary>
		/// fragt den Spaltennamen aller Spalten ab
		/// </summary>
		/// <returns>Liste der Spaltennamen</returns>
		public string[] FieldNames(){
			string[] r = new string[ColumnCount()];
			// Fills from the last column down to the first. The result is still indexed by column
			// number.
			for (int i=r.Length-1;i>=0;i--) r[i]=FieldName(i);
			return r;
		}

		/// <summary>
		/// fragt den Tabellennamen dieser Spalte ab
		/// </summary>
		/// <remarks>oft wird der leere String zurückgeliefert</remarks>
		public string FieldTable(int c){
			string cName,cTable; int cType,cSize;
			ColInfo(c,out cName,out cTable,out cType,out cSize);
			return cTable;
		}
		/// <summary>
		/// fragt den DBVariantTyp dieser Spalte ab
		/// </summary>
		/// <remarks>siehe #fType</remarks>
		public fType FieldType(int c){
			string cName,cTable; int cType,cSize;
			ColInfo(c,out cName,out cTable,out cType,out cSize);
			return (fType)cType;
		}
		/// <summary>
		/// fragt den DBVariantTyp dieser Spalte ab
		/// </summary>
		/// <remarks>siehe #fType</remarks>
		public fType FieldType(string fName){
			int c=FindField(fName);
			// FindField gives a negative index for an unknown name. This is turned into an
			// exception here, instead of passing -1 to the native call.
			if (c<0) throw new System.Exception(string.Format("Unbekannter Feldname: {0}",fName));
			return FieldType(c);
		}
		/// <summary>
		/// fragt die Groesse dieser Spalte ab
		/// </summary>
		/// <remarks>bei String-DBTypen der DBVariantTyp die Anzahl der Zeichen, sonst i.A. überhaupt nichts</remarks>
		public int FieldSize(int c){
			string cName,cTable; int cType,cSize;
			ColInfo(c,out cName,out cTable,out cType,out cSize);
			return cSize;
		}
		/// <summary>
		/// fragt die Groesse der Spalte fName ab
		/// </summary>
		/// <remarks>bei String-DBTypen der DBVariantTyp die Anzahl der Zeichen, sonst i.A. überhaupt nichts</remarks>
		public int FieldSize(string fName){
				int c=FindField(fName);
				if (c<0) throw new System.Exception(string.Format("Unbekannter Feldname: {0}",fName));
				return FieldSize(c);
		}
		/// <summary>
		/// sucht die Spalte mit dem Namen fName und gibt den Index zurück
		/// </summary>
		/// <param name="fName">ist der zu suchende Spaltenname</param>
		/// <returns>der Index zum Feld</returns>
		public int FindField(string fName) {
			return RS_FindField(rs,fName);
		}
		/// <summary>
		/// gibt es das Feld fName
		/// </summary>
		/// <param name="fName">ist der zu suchende Spaltenname</param>
		/// <returns>TRUE falls es das Feld gibt</returns>
		public bool GibtField(string fName){
			// FindField returns a negative value for a name that is not a column.
			return FindField(fName)>=0;
		}
		/// <summary>
		/// geht zum nächsten Datensatz
		/// </summary>
		public void MoveNext() {
			RS_MoveNext(rs);
		}

		/// <summary>
		/// geht zum vorherigen Datensatz
		/// </summary>
		public void MovePrevious() {
			// From position 0 this sets -1, after which Bof is true.
			RS_SetPos(rs,RS_GetPos(rs)-1);
		}

		/// <summary>
		/// geht zum ersten Datensatz
		/// </summary>
		public void MoveFirst() {
			RS_SetPos(rs,0);
		}

		/// <summary>
		/// geht zum letzten Datensatz
		/// </summary>
		public void MoveLast() {
			// On an empty recordset this sets position -1.
			RS_SetPos(rs,RS_Count(rs)-1);
		}

		/// <summary>
		/// fragt, ob das Ende des Recordset erreicht ist
		/// </summary>
		/// <returns>TRUE falls das Ende erreicht ist</returns>
		public bool eof() {
			return RS_eof(rs)!=0;
		}
		/// <summary>
		/// fragt, ob das Ende des Recordset erreicht ist
		/// </summary>
		/// <returns>TRUE falls das Ende erreicht ist</returns>
		public bool Eof {
			get { return RS_eof(rs)!=0; }
		}
		/// <summary>
		/// fragt, ob der Anfang des Recordset erreicht ist
		/// </summary>
		/// <returns>TRUE falls der Anfang erreicht ist</returns>
		public bool bof() {
			// Bof is defined purely as a negative position, e.g. after MovePrevious on the first
			// row.
			return RS_GetPos(rs)<0;
		}
		/// <summary>
		/// fragt, ob der Anfang des Recordset erreicht ist
		/// </summary>
		/// <returns>TRUE falls der Anfang erreicht ist</returns>
		public bool Bof {
			get { return RS_GetPos(rs)<0;}
		}
		#endregion
		
		//********************************************************
		#region Update-Methoden
		/// <summary>
		/// fügt am Ende der Tabelle einen neuen, leeren Datensatz hinzu,
		/// falls eines der Felder id heisst, wird dessen Wert vergeben
		/// </summary>
		public void AddNew() {
			RS_AddNew(rs);
		}
		/// <summary>
		/// fügt am Ende der Tabelle einen neuen, leeren Datensatz hinzu,
		/// mit der vorgegebenen id
		/// </summary>
		public void AddNew(int id) {
			RS_AddNew2(rs,id);
		}
		/// <summary>
		/// fügt am Ende der Tabelle einen neuen Datensatz hinzu und
		/// setzt die Feldern aus aFieldValuePairs auf die über-
		/// gebenen Werte.
		/// Die Felder werden anhand ihres Namens identifiziert.
		/// </summary>
		/// <param name="aFieldValuePairs">Liste von Wertpaaren (z.B. "artnr","0815","name","example")</param>
		public void AddNew(params object[] aFieldValuePairs) {
			// The pair count is checked before AddNew, so an odd count adds no row. A null array
			// is allowed and adds and saves an empty row.
			if(aFieldValuePairs != null && aFieldValuePairs.Length % 2 != 0) {
				throw new System.ArgumentException(string.Format("Array muss aus 2er Wertpaaren bestehen. Ist = {0}",aFieldValuePairs.Length),"aFieldValuePairs");
			}
			AddNew();
			if (aFieldValuePairs!=null) {
				for(int i=0; i<aFieldValuePairs.Length; i+=2) {
					// Even entries must be strings. Any other type throws InvalidCastException
					// after the row has already been started.
					SetFieldVar((string)aFieldValuePairs[i],aFieldValuePairs[i+1]);
				}
			}
			// Update is called here, so a caller must not call Update again for this row.
			Update();
		}
		/// <summary>
		/// updated die Änderungen im aktuellen Datensatz
		/// </summary>
		public bool Update() {
			return RS_Update(rs)!=0;
		}
		/// <summary>
		/// fügt am Ende der Tabelle einen neuen Datensatz hinzu und
		/// setzt die Felder aus row 1:1 auf die übergebenen Werte.
		/// </summary>
		public void AddRow(params object[] row) {
			// The values go through dConv first and RS_AddRow reads them. They are matched to
			// columns by position, not by name.
			dConv.SendArray(row);
			RS_AddRow(rs);
		}
		/// <summary>
		/// gibt die aktuelle Zeile als object-Array zurück
		/// </summary>
		public object[] GetRow() {
			// The native call leaves n values in dConv, and GetValArray collects them.
			int n = RS_GetRow(rs);
			return dConv.GetValArray(n);
		}
		/// <summary>
		/// bricht die Änderung ab
		/// </summary>
		public void CancelUpdate() {
			RS_CancelUpdate(rs);
		}
		/// <summary>
		/// löscht den aktuellen Datensatz
		/// </summary>
		public void Delete() {
			RS_Delete(rs);
		}
		/// <summary>
		/// "frischt" die Daten neu auf (falls sie anderswo geändert wurden)
		/// </summary>
		public void Resync() {
			RS_Resync(rs);
		}
		#endregion
		//********************************************************
		#region Such-funktionen
		/// <summary>
    /// sucht den ersten Artikel, der dem Vergleich Genügt 
		/// und positioniert sich auf ihm.
		/// </summary>
                /// <param name="cName">Name der Spalte in der gesucht wird</param>
                /// <param name="op">Vergleichsoperator</param>
                /// <param name="Wert">Wert mit dem verglichen wird</param>
		/// <returns>
		/// TRUE falls etwas gefunden wurde, und FALSE falls nicht, oder
		/// bei einem Fehler
		/// </returns>
		public bool FindFirst(string cName,string op, object Wert)	{
			// A single comparison is sent as one name, operator, value triple with AND logic.
			return FindFirstAND(new object[]{cName,op,Wert});
		}
		/// <summary>
    /// sucht den ersten Artikel, der allen Vergleichen Genügt 
		/// und positioniert sich auf ihm.
		/// </summary>
		/// <example>
		/// FindFirstAND("artnr","=","0815","name","=","example");
                /// </example>
                /// <param name="params">Verknüpfungsliste Name,Vergleichsoperator,Wert[,Name,Vergleichsoperator,Wert,...]</param>
		/// <returns>
		/// TRUE falls etwas gefunden wurde, und FALSE falls nicht, oder
		/// bei einem Fehler
		/// </returns>
		public bool FindFirstAND(params object[] p)	{
			dConv.SendArray(p);
			RS_FindFirstMulti(rs,true);
			// "Found" means the cursor is not at eof after the search.
			return RS_eof(rs)==0;
		}
		/// <summary>
		/// sucht den ersten Artikel, der einem der Vergleiche Genügt
		/// und positioniert sich auf ihm.
		/// </summary>
		/// <example>
		/// FindFirstOR("artnr","=","0815","name","=","example");
                /// </example>
                /// <param name="params">Verknüpfungsliste Name,Vergleichsoperator,Wert[,Name,Vergleichsoperator,Wert,...]</param>
		/// <returns>
		/// TRUE falls etwas gefunden wurde, und FALSE falls nicht, oder
		/// bei einem Fehler
		/// </returns>
		public bool FindFirstOR(params object[] p)	{
			dConv.SendArray(p);
			RS_FindFirstMulti(rs,false);
			return RS_eof(rs)==0;
		}

        /// <summary>
        /// Filtert die Datensätze auf jene, bei denen cName op Wert gilt wobei op von der Art "=", "LIKE" etc. sein muss.
        /// </summary>
		/// <example>
		/// Filter("artnr","=", "0815");
                /// </example>
                /// <param name="cName">Spaltenname</param>
                /// <param name="op">Vergleichsoperator</param>
                /// <param name="Wert">Wert zum Vergleich</param>
		/// <returns>TRUE falls danach ein Datensatz vorhanden ist</returns>
		public bool Filter(string cName,string op, object Wert) {
			return FilterAND(new object[]{cName,op,Wert});
		}
        /// <summary>
        /// Filtert die Datensätze auf jene, bei denen cName op Wert[i] für irgendein i (=OR) gilt 
        /// wobei op von der Art "=", "LIKE" etc. sein muss.
        /// </summary>
		/// <example>
		/// string[] filter = new string[]{"a","b"};
		/// Filter("artnr","=", filter);
                /// </example>
                /// <param name="cName">Spaltenname</param>
                /// <param name="op">Vergleichsoperator</param>
                /// <param name="Wert">Werte zum Vergleich</param>
		public bool Filter(string cName,string op, object[] Wert) {
			// The values are sent through dConv before RS_FilterA, which compares cName against
			// each one and keeps rows matching any of them.
			dConv.SendArray(Wert);
			RS_FilterA(rs,cName,op);
			return RS_eof(rs)==0;
		}
        /// <summary>
        /// Filtert die Datensätze auf jene, bei denen cName op Wert[i] für irgendein i (=OR) gilt 
        /// wobei op von der Art "=", "LIKE" etc. sein muss.
        ///  cName muss von Typ String sein
        /// </summary>
		/// <example>
		/// string[] filter = new string[]{"a","b"};
		/// Filter("artnr","=", filter);
                /// </example>
                /// <param name="cName">Spaltenname</param>
                /// <param name="op">Vergleichsoperator</param>
                /// <param name="Wert">Werte zum Vergleich</param>
		public bool Filter(string cName,string op, string[] Wert) {
			dConv.SendArray(Wert);
			RS_FilterA(rs,cName,op);
			return RS_eof(rs)==0;
		}
        /// <summary>
        /// Filtert die Datensätze auf jene, bei denen cName op Wert[i] für irgendein i (=OR) gilt 
        /// wobei op von der Art "=", "LIKE" etc. sein muss.
        /// cName muss von Typ Integer sein
		/// </summary>
		/// <example>
		/// int[] filter = new int[]{0,1};
		/// Filter("artnr","=", filter);
                /// </example>
                /// <param name="cName">Spaltenname</param>
                /// <param name="op">Vergleichsoperator</param>
                /// <param name="Wert">Werte zum Vergleich</param>
		public bool Filter(string cName,string op, int[] Wert) {
			dConv.SendArray(Wert);
			RS_FilterA(rs,cName,op);
			return RS_eof(rs)==0;
		}
        /// <summary>
        /// Filtert die Datensätze auf jene, bei denen alle Vergleiche (=AND) gelten 
        /// wobei op von der Art "=", "LIKE" etc. sein muss.
        /// <example>
        /// FilterAND("artnr","=","0815","name","=","example");
        /// </example>
        /// </summary>
        /// <param name="params">Verknüpfungsliste Name,Vergleichsoperator,Wert[,Name,Vergleichsoperator,Wert,...]</param>
        /// <returns>TRUE falls danach ein Datensatz vorhanden ist</returns>
		public bool FilterAND(params object[] p) {
			dConv.SendArray(p);
                        // The triples are sent first. true means all conditions must hold, false
                        // (FilterOR) means any one.
                        RS_FilterMulti(rs,true);
                        return RS_eof(rs)==0;
		}
        /// <summary>
        /// Filtert die Datensätze auf jene, bei denen irgendein Vergleich (=OR) gilt 
        /// wobei op von der Art "=", "LIKE" etc. sein muss.
        /// <example>
        /// FilterOR("artnr","=","0815","name","=","example");
        /// </example>
        /// </summary>
        /// <param name="params">Verknüpfungsliste Name,Vergleichsoperator,Wert[,Name,Vergleichsoperator,Wert,...]</param>
        /// <returns>TRUE falls danach ein Datensatz vorhanden ist</returns>
		public bool FilterOR(params object[] p) {
			dConv.SendArray(p);
			RS_FilterMulti(rs,false);
			return RS_eof(rs)==0;
		}
		/// <summary>
		/// Macht alle Selektionen rückgängig.
		/// </summary>
		public void Unselect() {
			RS_Unselect(rs);
		}
		/// <summary>
		/// Alles wird selectiert.
		/// </summary>
		public void SelectAll() {
			RS_SelectAll(rs);
		}
		/// <summary>
		/// Ein Findfirst-Filter wird zu einem normalen Filter, sodass Unselect() keine weiteren Wirkungen zeigt.
		/// </summary>
		public void FixSelection() {
			// After this, Unselect no longer undoes the selection of a preceding FindFirst.
			RS_FixSelection(rs);
		}
		/// <summary>
    /// sortiert einen Datensatz auf die Spalte cName
		/// </summary>
		/// <param name="cName">ist der Spaltenname, auf den sortiert werden soll</param>
		/// <param name="ascend">TRUE falls er aufsteigend sortierte werden soll</param>
		public void Sort(string cName,bool ascend=true)	{
			RS_Sort(rs,cName,ascend);
		}

		/// <summary>
		/// Gibt die Zeile mit dem Bookmark bm zurück
		/// </summary>
                /// <param name="bm">Bookmark</param>
		/// <returns>Absolute Position oder -1, falls Bookmark nicht vorhanden</returns>
		public int FindBookmark(int bm) {
			// Returns -1 if no row has this bookmark, e.g. after it was deleted or filtered out.
			return RS_FindBM(rs,bm);
		}
		#endregion

		/// <summary>
		/// exportiert die Tabelle in die Datei DateiName
		/// </summary>
                /// <param name="DateiName">Zieldatei</param>
                /// <param name="TabName">Tabellenname</param>
                /// <param name="Create">False falls an bestehende Datei angefügt werden soll</param>
                /// <param name="ConvertStrings">TRUE falls Strings gewandelt werden müssen </param>
		public void Export(string DateiName,string TabName="Data",bool Create=true,bool ConvertStrings=true)
		{
			RS_Export2(rs,DateiName,TabName,Create,ConvertStrings);
		}
		/// <summary>
    /// gibt das rohe Handle für das Recordset zurück.
		/// </summary>
		public IntPtr GetHandle()
		{
			return rs;
		}
		/// <summary>
		/// gibt zurück, ob das Recordset ein Handle besitzt 
		/// d.h. ob es bereits belegt ist
		/// </summary>
		public bool Connected()
		{
			return rs!=IntPtr.Zero;
		}
	
		/// <summary>
		/// konvertiert das Recordset in ein zweidimensionales Array, je Zeile eine Reihe
		/// </summary>
		public object[,] toArray() {
			return toArray(false);
		}
		/// <summary>
		/// konvertiert das Recordset in ein zweidimensionales Array, je Zeile eine Reihe
		/// wenn mitKopf TRUE ist, ist das erste Zeile kein Datensatz, sondern
		/// die Spaltenbezeichnungen
		/// </summary>
		public object[,] toArray(bool MitKopf) {
			return toArray(MitKopf,FieldNames());
		}
		/// <summary>
		/// konvertiert das Recordset in ein zweidimensionales Array, je Zeile eine Reihe
		/// wenn mitKopf TRUE ist, ist das erste Zeile kein Datensatz, sondern
		/// die Spaltenbezeichnungen
		/// </summary>
		public object[,] toArray(bool MitKopf,params string[] felder) {
			// Rows are taken from MoveFirst to eof. The cursor is left at eof afterwards, not
			// restored.
			object[,] res;
			int cnt=0;
			int l=felder.Length,i;
			int[] felderi = new int[l];
			// An unknown field name gives a negative index here, which is then passed on unchanged
			// to GetCol.
			for (i=l-1;i>=0;i--) felderi[i]=FindField(felder[i]);
			if (MitKopf) {
				// Row 0 holds the given field names. Data rows start at 1, so the array has
				// RecordCount()+1 rows.
				res=new object[RecordCount()+1,l]; // mit Kopf
				for (i=l-1;i>=0;i--)
					res[cnt,i]=felder[i];
				cnt++;
			} else {
				res=new object[RecordCount(),l];
			}
			MoveFirst();
			while (!eof()) {
				for (i=l-1;i>=0;i--)
					res[cnt,i]=GetCol(felderi[i]);
				MoveNext();
				cnt++;
			}
			return res;
		}
		/// <summary>
		/// speichert den aktuellen Bookmark in einer LIFO
		/// </summary>
		Stack<int> savedBookmarks=null;
		/// <summary>
		/// speichert den aktuellen Bookmark ab
		/// </summary>
		public void SaveBookmark(){
			// The stack is only created on first use. Nested Save/Restore calls pair up last-in,
			// first-out.
			if (savedBookmarks==null) savedBookmarks=new Stack<int>();
			savedBookmarks.Push(Bookmark);
		}
		/// <summary>
		/// setzt den Bookmark auf den zuletzt gespeicherten Wert
		/// ACHTUNG: der Stapel ist eine LIFO
		/// </summary>
		public void RestoreBookmark(){
			if (savedBookmarks==null || savedBookmarks.Count==0){
				// Restoring without a saved bookmark throws instead of moving the cursor.
				throw new ApplicationException("Keine gespeicherten Bookmarks.");
			}
			Bookmark=savedBookmarks.Pop();
		}
		
		/// <summary>
		/// geht alle Datensätze durch und ruft dabei die Procedure d auf und übergibt als Parameter die gesetzte Zeile
		/// nach Abschluss wird der Bookmark wiederher gestellt
		/// </summary>
		/// <param name="d">Procedure</param>
		/// <param name="mitUpdate">FALSE falls Db nicht verändernd. Sonst muss jede Zeile updated werden</param>
		public void AlleDurchgehen(AlleDurchgehenDelegate d,bool mitUpdate=false){
			// The bookmark is saved first, so the cursor goes back to it after the loop. If the
			// row is gone, it moves to the first row instead.
			int bm=Bookmark;
			MoveFirst();
			for(;!Eof;MoveNext()){
				d(this);
				// With mitUpdate, every visited row is saved, even if d changed nothing.
				if (mitUpdate) {
					Update();
				}
			}
			BookmarkZuruecksetzen(bm);
		}
		
		/// <summary>
		/// geht alle Datensätze durch und ruft dabei die Procedure d auf und übergibt als Parameter die gesetzte Zeile
		/// nach Abschluss wird der Bookmark wiederher gestellt
		/// alle Zeilen werden grundsätzlich upgedatet
		/// </summary>
		/// <param name="d">Procedure</param>
		public void AlleDurchgehenMitUpdate(AlleDurchgehenDelegate d){
			AlleDurchgehen(d,true);
		}
		/// <summary>
		/// geht alle Datensätze durch und ruft dabei die Procedure ld auf und übergibt als Parameter die gesetzte Zeile
		/// gibt ld TRUE zurück, wird die Zeile gelöscht
		/// nach Abschluss wird der Bookmark wiederher gestellt
		/// </summary>
		/// <param name="ld">Procedure</param>
		public void AlleDurchgehenMitLoeschung(AlleDurchgehenBoolDelegate ld){
			int bm=Bookmark;
			MoveFirst();
			while (!Eof){
				bool ok=ld(this);
				if (ok){
					Delete();
				}
				MoveNext();
			}
			BookmarkZuruecksetzen(bm);
		}
		/// <summary>
		/// löscht alle Datensätze
		/// </summary>
		public void AlleLoeschen(){
			// Every row is passed to the deletion loop, and the callback marks each one for
			// deletion.
			AlleDurchgehenMitLoeschung(delegate(Recordset r){ return true; });
		}
		/// <summary>
		/// geht alle Datensätze durch und ruft dabei die Procedure ad auf und übergibt als Parameter die gesetzte Zeile
		/// stoppt sobald Procedure ad TRUE zurück gibt und setzt dann das Flag abbruch
		/// nach Abschluss wird der Bookmark wiederher gestellt
		/// </summary>
		/// <param name="ad">Procedure</param>
		/// <param name="abbruch">TRUE falls abgebrochen wurde</param>
		public void AlleDurchgehenMitAbbruch(AlleDurchgehenBoolDelegate ad,out bool abbruch){
			int bm=Bookmark;
			abbruch=false;
			MoveFirst();
			while (!Eof){
				abbruch = ad(this);
				// Stops on the row for which ad returned true. The cursor is still moved back to
				// the saved bookmark afterwards.
				if (abbruch) break;
				MoveNext();
			}
			BookmarkZuruecksetzen(bm);
		}
		/// <summary>
		/// setzt den Datensatz auf den BM bm zurück
		/// </summary>
		private void BookmarkZuruecksetzen(int bm){
			// A bookmark that can no longer be found (e.g. a deleted row) makes the cursor go to
			// the first row.
			int pos=FindBookmark(bm);
			if (pos>=0){
				AbsolutePosition=pos;
			} else {
				MoveFirst();
			}
		}
		/// <summary>
		/// All pairs are used both for the search and as values for a new row. If a row is found,
		/// nothing is changed but Update is still called.
		/// </summary>
		public bool MakeExist(params object[] valuePairs){
			return MakeExist(new object[]{},valuePairs);
		}
		/// <summary>
		/// Returns true if a new row was added, and false if a matching row was found and updated.
		/// Both arrays are name,value pairs; an odd length throws IndexOutOfRangeException.
		/// </summary>
		public bool MakeExist(object[] valuePairsChange,params object[] valuePairsSearchAndChange){
			List<object> bfv=new List<object>();
			// erstmal nach allen Wertpaaren suchen
			for(int i=0;i<valuePairsSearchAndChange.Length;i+=2){
				// Each search pair becomes a triple with "=". Example: "artnr","0815" becomes
				// "artnr","=","0815".
				bfv.Add(valuePairsSearchAndChange[i]);
				bfv.Add("=");
				bfv.Add(valuePairsSearchAndChange[i+1]);
			}
			// A found row gets only the change pairs. The search fields already have the searched
			// values.
			if (FindFirstAND(bfv.ToArray())){
				// existiert bereits, dann aktualisieren
				for(int i=0;i<valuePairsChange.Length;i+=2){
					SetFieldVar(Tools.o2s(valuePairsChange[i]),valuePairsChange[i+1]);
				}
				Update();
				return false;
			} else {
				bfv.Clear();
				// A new row gets the search pairs first and then the change pairs. If a field
				// appears in both, the change value is written last and is the one kept.
				bfv.AddRange(valuePairsSearchAndChange);
				bfv.AddRange(valuePairsChange);
				AddNew(bfv.ToArray());
				return true;
			}
		}
	}
}
