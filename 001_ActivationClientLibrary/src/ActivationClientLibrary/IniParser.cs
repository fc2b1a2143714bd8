using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Reads and writes the activation .ini files (activation.ini, activation.desc): [Section] lines followed by
    /// Key=Value lines; lines starting with ';' are comments.
    /// </summary>
    public class IniParser
    {
        private string iniFilePath;
        private Encoding encoding;
        private Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens an .ini file and reads its settings (a missing file has none).
        /// </summary>
        /// <param name="iniPath">Full path of the file</param>
        /// <param name="unicode">True for the files the activation writes (Unicode), false for the ones a user writes (ANSI)</param>
        public IniParser(string iniPath, bool unicode)
        {
            iniFilePath = iniPath;
            encoding = unicode ? Encoding.Unicode : Encoding.Default;

            if (!File.Exists(iniPath))
                return;

            string section = string.Empty;
            foreach (string fileLine in File.ReadAllLines(iniPath, encoding))
            {
                string line = fileLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (line.Contains("="))
                {
                    AddSetting(section, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
                }
            }
        }

        /// <summary>
        /// Returns the value of a setting, or null when the file does not have it.
        /// </summary>
        public string GetSetting(string sectionName, string settingName)
        {
            Dictionary<string, string> section;
            string value;
            if (sections.TryGetValue(sectionName, out section) && section.TryGetValue(settingName, out value))
                return value;

            return null;
        }

        /// <summary>
        /// Adds a setting or replaces its value.
        /// </summary>
        public void AddSetting(string sectionName, string settingName, string settingValue)
        {
            if (!sections.ContainsKey(sectionName))
                sections.Add(sectionName, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));

            sections[sectionName][settingName] = settingValue ?? string.Empty;
        }

        /// <summary>
        /// Writes every setting back to the file.
        /// </summary>
        public void SaveSettings()
        {
            StringBuilder content = new StringBuilder();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
            {
                if (section.Key.Length > 0)
                    content.AppendLine("[" + section.Key + "]");

                foreach (KeyValuePair<string, string> setting in section.Value)
                    content.AppendLine(setting.Key + "=" + setting.Value);

                content.AppendLine();
            }

            File.WriteAllText(iniFilePath, content.ToString(), encoding);
        }
    }
}
