/*
 * Reads one value from an INI file, the way the program's settings INI and its own dat files
 * (dvd.bin, dvd-dl.bin, Info.dat: written as Unicode text with a byte order mark) are laid out:
 * [Section] lines followed by Key=Value lines. Section and key names match without regard to
 * case, and the value is trimmed. A file without a byte order mark is read as ANSI text.
 */
using System;
using System.IO;
using System.Text;

namespace Rebecca
{
    class INIParser
    {
        private readonly string _PathName;

        /// <summary>
        /// Parser of the INI file at pathName; the file is read on each Read.
        /// </summary>
        public INIParser(string pathName)
        {
            _PathName = pathName;
        }

        /// <summary>
        /// Value of key in [section], or null when the file, the section or the key is missing.
        /// </summary>
        public string Read(string section, string key)
        {
            string result = null;
            try
            {
                if (File.Exists(_PathName))
                {
                    using (StreamReader reader = new StreamReader(_PathName, Encoding.Default, true))
                    {
                        bool inSection = false;
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            line = line.Trim();
                            if (line.StartsWith("[") && line.IndexOf(']') > 0)
                            {
                                string name = line.Substring(1, line.IndexOf(']') - 1).Trim();
                                inSection = string.Equals(name, section, StringComparison.OrdinalIgnoreCase);
                                continue;
                            }

                            int pos = line.IndexOf('=');
                            if (inSection && pos > 0 && string.Equals(line.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            {
                                result = line.Substring(pos + 1).Trim();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException("INIParser.Read", ex);
                result = null;
            }

            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("INIParser.Read {0} [{1}] {2} = {3}", _PathName, section, key, result ?? "(null)"));
            return result;
        }
    }
}
