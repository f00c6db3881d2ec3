// Stand-in for MetroSidebarData.Ini, the INI library of the sidebar host program, which is not
// here. It holds only the members that MetroSidebarTile.SettingsManager calls and hands the
// parsing and writing on to the ini-parser-netstandard package.
using System;
using System.Text;
using IniParser;
using IniParser.Model;

namespace MetroSidebarData.Ini
{
    public static class IniFileSettings
    {
        /// <summary>
        /// When false, IniFileReader.GotoValue matches keys in any case.
        /// </summary>
        public static bool CaseSensitive = false;
    }

    public class IniFile
    {
        private readonly IniData data = new IniData();

        /// <summary>
        /// The keys of a section, created on first use: ini[section][key] = value.
        /// </summary>
        public KeyDataCollection this[string section]
        {
            get
            {
                data.Sections.AddSection(section);
                return data[section];
            }
        }

        public void Save(string path)
        {
            new FileIniDataParser().WriteFile(path, data, Encoding.UTF8);
        }
    }

    public class IniFileValue
    {
        public string Value;
    }

    public class IniFileReader
    {
        private readonly IniData data;
        private KeyDataCollection section;

        public IniFileReader(string path)
        {
            data = new FileIniDataParser().ReadFile(path, Encoding.UTF8);
        }

        public void GotoSection(string name)
        {
            section = data[name];
        }

        /// <summary>
        /// The key's value in the current section, or null when the section or key is missing.
        /// </summary>
        public IniFileValue GotoValue(string key)
        {
            if (section == null) return null;
            StringComparison comparison = IniFileSettings.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            foreach (KeyData keyData in section)
            {
                if (string.Equals(keyData.KeyName, key, comparison))
                    return new IniFileValue { Value = keyData.Value };
            }
            return null;
        }

        public void Close()
        {
        }
    }
}
