/*
 * Parses INI text into an ordered list of sections, each holding an ordered list of key/value
 * properties, and writes that model back as text in the Tools.WinAnsi encoding. Lookups are linear
 * scans that compare names exactly and case-sensitively. Comments, blank lines and unrecognised
 * lines are not kept, so saving rewrites the file without them. The static GetIni and SetIni
 * helpers build a fresh instance for each call, so every SetIni reads and rewrites the entire
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Utils
{
    public sealed class IniFile
    {
        private string iniFilePath;

        #region Statische Interface (Anwender-Interface)
        /// <summary>
        /// Liest einen Wert aus einer angegebenen INI-Datei.
        /// </summary>
        /// <param name="fName"></param>
        /// <param name="sName"></param>
        /// <param name="vName"></param>
        /// <returns></returns>
        public static string GetIni(string fName, string sName, string vName)
        {
            // GetSection creates a missing section, so asking for an absent section or key returns
            // null instead of throwing; nothing is saved here.
            var fn = new IniFile(fName);
            var ini = fn.GetSection(sName);
            return ini.Get(vName);
        }

        /// <summary>
        /// Setzt einen Wert in einer angegebenen INI-Datei und speichert diese.
        /// </summary>
        /// <param name="fName"></param>
        /// <param name="sName"></param>
        /// <param name="vName"></param>
        /// <param name="Wert"></param>
        public static void SetIni(string fName, string sName, string vName, string Wert)
        {
            var fn = new IniFile(fName);
            var ini = fn.GetSection(sName);
            ini.Set(vName, Wert);
            // A file that did not exist is created, containing only what was parsed plus this one
            // value.
            fn.Save();
        }
        #endregion Statische Interface (Anwender-Interface)

        private List<Section> sList = new List<Section>();

        /// <summary>
        /// The lazy group plus the trailing \s* trims spaces inside the brackets, e.g. "[ My-Sec ]"
        /// yields "My-Sec"; a name must start with a word character.
        /// </summary>
        private static readonly Regex SectionPattern = new Regex(
            @"^\[\s*(\w[\w\s\-]*?)\s*\]\s*$");

        /// <summary>
        /// The key cannot contain '=', so the first '=' splits the line: "Pfad Name = C:\a=b" gives
        /// key "Pfad Name" and value "C:\a=b".
        /// </summary>
        private static readonly Regex PropertyPattern = new Regex(
            @"^(\w[\w\s-]*?)\s*=\s*(.*)\s*$");

        /// <summary>
        /// No path is set here, so writing such an instance needs SaveTo with an explicit path.
        /// </summary>
        public IniFile() { }

        public IniFile(string iniFilePath)
        {
            this.iniFilePath = iniFilePath;

            if (iniFilePath == null)
                throw new ArgumentNullException("iniFilePath");

            // A missing file leaves the instance empty rather than failing.
            if (File.Exists(iniFilePath))
                using (var stream = new FileStream(iniFilePath, FileMode.Open, FileAccess.Read))
                using (var reader = new StreamReader(stream, Tools.WinAnsi))
                    ParseIniFile(reader);
        }

        public IniFile(TextReader reader)
        {
            ParseIniFile(reader);
        }

        private void ParseIniFile(TextReader reader)
        {
            Section section = null;

            // A repeated section header reopens the existing section, and a repeated key
            // overwrites the earlier value, so the last occurrence wins.
            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                // Lines starting with '#' or other non-word characters match neither pattern and
                // are dropped, like ';' comments.
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }

                line = line.Trim();

                if (line.StartsWith(";"))
                {
                    continue;
                }

                var sectionMatch = SectionPattern.Match(line);
                if (sectionMatch.Success)
                {
                    section = GetSection(sectionMatch.Groups[1].Value);
                    continue;
                }

                var propertyMatch = PropertyPattern.Match(line);

                if (propertyMatch.Success)
                {
                    var key = propertyMatch.Groups[1].Value;
                    var value = propertyMatch.Groups[2].Value;

                    // Properties that appear before any header are filed under a section named
                    // "Default".
                    if (section == null)
                    {
                        section = GetSection("Default");
                    }

                    // Set drops keys whose value is empty or whitespace, so "Key=" is not kept.
                    section.Set(key, value);
                    continue;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("IniFile {0}", iniFilePath);
        }

        public void Save()
        {
            SaveTo(iniFilePath);
        }

        public string GetFileContents()
        {
            var sb = new StringBuilder();

            // Sections are written in the order they were first seen or created, each followed by
            // a blank line; a section without properties still produces its header.
            foreach (var section in sList)
            {
                sb.AppendLine(string.Format("[{0}]", section.Name));
                foreach (var property in section.pList)
                    sb.AppendLine(string.Format("{0}={1}", property.Key, property.Value));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public void SaveTo(string filePath)
        {
            // ACHTUNG: Muss immer winAnsi erfolgen, damit LibDBDes damit umgehen kann
            File.WriteAllText(filePath, GetFileContents(), Tools.WinAnsi);
        }

        /// <summary>
        /// Liefert die Sektion mit dem angegebenen Namen; fehlt sie, wird sie bei create angelegt, sonst null geliefert
        /// </summary>
        /// <param name="name"></param>
        /// <param name="create"></param>
        /// <returns></returns>
        public Section GetSection(string name, bool create = true)
        {
            foreach (Section s in sList)
                if (s.Name == name) return s;

            if (create)
            {
                Section section = new Section(name);
                sList.Add(section);
                return section;
            }
            else return null;
        }

        public string[] GetSections()
        {
            List<string> list = new List<string>();
            foreach (Section s in sList) list.Add(s.Name);
            // The names are sorted, unlike the file order that GetFileContents uses.
            list.Sort();
            return list.ToArray();
        }

        public void SetEntry(string Section, string vName, string vWert)
        {
            // The section is created even when vWert is empty and nothing gets stored, leaving an
            // empty header on the next save.
            Section s = GetSection(Section);
            s.Set(vName, vWert);
        }

        public string GetEntry(string section, string vName, string def = null)
        {
            // As a side effect, asking for a missing section adds an empty one that later saves
            // will write out.
            Section s = GetSection(section);
            return s.Get(vName, def);
        }

        public int GetEntryInt(string section, string vName, int def = 0)
        {
            // The default is passed as its string form, so it reaches the result only through
            // Tools.GetInt's parse.
            return Tools.GetInt(GetEntry(section, vName, def.ToString()));
        }

        public DateTime GetEntryDate(string section, string vName)
        {
            return Tools.GetDate(GetEntry(section, vName, ""));
        }

        public bool GetEntryBool(string section, string vName)
        {
            return Tools.GetBool(GetEntry(section, vName, ""));
        }

        public bool RemoveEntry(string Section, string vName)
        {
            // create is false here so that removing from a missing section adds nothing to the
            // model.
            Section s = GetSection(Section, false);
            if (s == null) return false;
            else return s.Remove(vName);
        }
        
        #region SubKlasse Section
        public sealed class Section
        {
            /// <summary>
            /// GetFileContents reads this list directly; entries added to it without going through
            /// Set bypass the empty-value and duplicate checks.
            /// </summary>
            public List<Property> pList = new List<Property>();

            private readonly string _name;

            public Section(string name)
            {
                _name = name;
            }

            public string Name
            {
                get { return _name; }
            }

            public override string ToString()
            {
                return string.Format("Section {0}", _name);
            }

            public void Set(string key, string value)
            {
                // Removing inside the foreach does no harm because the method returns right after.
                // Example: Set("A", " ") deletes A, and Set("B", "") on a missing B does nothing.
                foreach (Property p in pList)
                    if (p.Key == key)
                    {
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            pList.Remove(p);
                        }
                        else
                        {
                            p.Value = value;
                        }
                        return;
                    }

                if (!string.IsNullOrWhiteSpace(value))
                {
                    Property prop = new Property();
                    prop.Key = key;
                    prop.Value = value;
                    pList.Add(prop);
                }
            }

            public string Get(string key, string def = null)
            {
                // Returns the first matching key; only entries placed directly into pList can
                // create later duplicates.
                foreach (Property p in pList)
                    if (p.Key == key)
                    {
                        return p.Value;
                    }
                return def;
            }

            public bool Remove(string key)
            {
                // Scanning from the end removes only the last entry with the key, and it reports
                // whether one was found.
                for (int i = pList.Count - 1; i >= 0; --i)
                    if (pList[i].Key == key)
                    {
                        pList.RemoveAt(i);
                        return true;
                    }
                return false;
            }
        }
        #endregion
        #region SubKlasse Property
        public sealed class Property
        {
            public string Key { get; set; }

            public string Value { get; set; }

            public override string ToString()
            {
                return string.Format("Poperty {0}={1}", Key, Value);
            }
        }
        #endregion
    }
}
