/*
 * Compiles named snippets of C# source with the Mono.CSharp evaluator and keeps each compiled
 * method in a dictionary, so it can be run later by name. Source arrives line by line: a line
 * starting with "@" names a new module and compiles the one collected before it, and FinishLoad
 * must be called to compile the last one. Compiler messages go into a buffer and are copied into
 * an error text per module. Scripts compiled against ScriptBaseClass share its static fields and
 * call back into the most recently constructed package.
 */
using System;
using Utils;
using System.IO;
using System.Text;
using Mono.CSharp;
using System.Reflection;
using System.Collections.Generic;

namespace DBTools
{
  public class CodePackage
  {
    private Dictionary<string, CompiledMethod> idx =
        new Dictionary<string, CompiledMethod>();
    private Evaluator eval;
    private CompilerSettings st;
    private ReportPrinter rPrint;
    private CompilerContext cc;
    private StringBuilder errBuf = new StringBuilder();
    private StringBuilder fehler = new StringBuilder();
    private StringBuilder sb = new StringBuilder();
    private string Name = "";

    public CodePackage(params Assembly[] AddAsm) : this(null, AddAsm) { }

    public CodePackage(Type baseClassType, params Assembly[] AddAsm)
    {
      st = new CompilerSettings();
      // Compiler reports are written into errBuf, which SaveCode reads and clears after each
      // module.
      rPrint = new StreamReportPrinter(new StringWriter(errBuf));
      cc = new CompilerContext(st, rPrint);
      eval = new Evaluator(cc);

      eval.InteractiveBaseClass = baseClassType ?? typeof(ScriptBaseClass);

      // This field is static, so constructing another package redirects ScriptBaseClass.RunCode to
      // the new one.
      ScriptBaseClass.cPackage = this;

      var Nss = new Set<string>();
      foreach (var asm in AddAsm)
      {
        eval.ReferenceAssembly(asm);
        // Namespaces go into a set so each "using" directive is run only once per namespace.
        foreach (var T in asm.ExportedTypes) Nss.Add(T.Namespace);
      }

      eval.Run("using System;");
      eval.Run("using System.IO;");
      eval.Run("using System.Text.RegularExpressions;");
      eval.Run("using System.Text;");

      foreach (var ns in Nss) eval.Run($"using {ns};");

    }

    public bool RunCode(string Name)
    {
      object result = null;
      CompiledMethod cm;

      if (idx.TryGetValue(Name, out cm))
      {
        // The script's result is discarded; true means only that the name was found.
        cm(ref result);
        return true;
      }

      return false;
    }


    public bool HatCode(string Name)
    {
      return idx.ContainsKey(Name);
    }

    public void AddLine(string s)
    {
      // For example, the lines "@A", "x();", "@B" compile "x();" as module A and start collecting
      // module B.
      if (s.StartsWith("@"))
      {
        // A module with no body lines is dropped, and lines before the first "@" are discarded
        // because Name is still empty.
        if (!string.IsNullOrWhiteSpace(Name) && (sb.Length > 0))
        {
          SaveCode(Name, sb.ToString());
        }
        sb.Clear();
        Name = s.Substring(1);
        return;
      }
      sb.AppendLine(s);
    }

    public void FinishLoad()
    {
      if (!string.IsNullOrWhiteSpace(Name) && (sb.Length > 0))
      {
        SaveCode(Name, sb.ToString());
        sb.Clear();
        Name = "";
      }
    }

    public void LoadCode(string[] lines)
    {
      foreach (var line in lines) AddLine(line);
      FinishLoad();
    }

    private void SaveCode(string Name, string src)
    {
      Cfg.LogMsg("Lese CodeModul {0}:\n{1}", Name, src);

      object result;
      CompiledMethod cm;

      result = eval.Compile(src, out cm);

      // A non-null result means the evaluator did not consume the whole source.
      if (result != null) fehler.AppendFormat("Syntax unvollständig: {0}\n", Name);

      if (cm == null)
      {
        Tools.LogMsg("Fehler im CodePackage {0}\nmsg: '{1}'", Name, errBuf.ToString());
        Cfg.LogMsg("Fehler im CodePackage {0}\nmsg: '{1}'\n{2}", Name, errBuf.ToString(), src);
      }
      else
      {
        // A later module with the same name replaces the earlier one, while a failed compile
        // leaves any earlier method in place.
        idx[Name] = cm;
      }

      if (errBuf.Length > 0)
      {
        fehler.AppendFormat("Fehler im Modul {0}:\n{1}", Name, errBuf.ToString());
        errBuf.Clear();
      }
    }

    public string GetErrors()
    {
      return fehler.ToString();
    }
  }

  public class ScriptBaseClass : InteractiveBase
  {
    public static CodePackage cPackage = null;

    /// <summary>
    /// Set once when the type is initialized, so it does not change while the process runs.
    /// </summary>
    public static DateTime Today = DateTime.Today;
    public static Set<string> Flags = new Set<string>();

    public static SDict<string, string> Vars = new SDict<string, string>();

    public static DateTime GetDate(object o) { return Tools.GetDate(o); }
    public static int GetInt(object o) { return Tools.GetInt(o); }
    public static double GetDouble(object o) { return Tools.GetDouble(o); }
    public static bool GetBool(object o) { return Tools.GetBool(o); }

    public static void RunCode(string Name)
    {
      cPackage.RunCode(Name);
    }
  }
}
