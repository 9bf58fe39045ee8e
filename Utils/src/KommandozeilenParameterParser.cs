using System;
using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// Zerlegt die Kommandozeile: "-name wert" ist ein Parameter, ein "-name" ohne folgenden Wert ein
	/// Schalter. Namen werden ohne Beachtung der Groß-/Kleinschreibung verglichen.
	/// </summary>
	public class KommandozeilenParameterParser
	{
		private readonly Dictionary<string, string> parameter = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> schalter = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		public KommandozeilenParameterParser(string[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (!args[i].StartsWith("-") && !args[i].StartsWith("/")) continue;
				string name = args[i].TrimStart('-', '/');
				if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
					parameter[name] = args[++i];
				else
					schalter.Add(name);
			}
		}

		public string GetParameterValue(string name)
		{
			return parameter.TryGetValue(name, out string v) ? v : null;
		}

		public bool IstSchalterGesetzt(string name)
		{
			return schalter.Contains(name);
		}
	}
}
