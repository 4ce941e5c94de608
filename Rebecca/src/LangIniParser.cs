/*
 * Maps a locale number to a section name in the embedded INI-style language resource. It scans the
 * lines for "=0x" followed by the hex code and returns the section header above the first match,
 * falling back to "US" when nothing matches or parsing throws.
 */
using System;

namespace Rebecca
{
	static class LangIniParser
	{
		public static string GetLang(int LCID)
		{
			LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- start ---"));
			LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [IN] LCID = {0}", LCID));

			string code;
			string RetValue;

			try
			{
				// Upper-case hex without padding; for example, 1033 gives "=0x409", found anywhere
				// within a line.
				code = string.Format("={0}", ("0x" + LCID.ToString("X")));

				RetValue = "";

				// Parse ini text            
				string[] text = Properties.Resources.Lang.Split(new string[] { "\r\n" }, StringSplitOptions.None);

				string section = "";

				for (int i = 0; i < text.Length; i++)
				{
					string line = text[i];

					if (line.StartsWith("[") && line.EndsWith("]"))
					{
						// Tracks the most recent [header]; a match before any header leaves an
						// empty name, which becomes "US" below.
						section = line.Substring(1, line.Length - 2);
					}


					if (line.IndexOf(code) != -1)
					{
						RetValue = section;

						LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [SET] RetValue = {0}", RetValue));
						break;
					}

				}

				if (RetValue == "")
				{
					LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("No Code of {0} - Return US", LCID));
					RetValue = "US";
				}

				return RetValue;

			}
			catch (Exception e)
			{
				string fname = string.Format("LangIniParser.GetLang");
				LogManager.LogException(fname, e);

				return "US";
			}
		}
	}
}
