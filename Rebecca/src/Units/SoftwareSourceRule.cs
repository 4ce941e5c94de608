/*
 * Pairs a Root string, empty by default, with an initially empty IgnoreFolders list.
 */
using System.Collections.Generic;

namespace Rebecca.Units
{
	class SoftwareSourceRule
	{
		public string Root = "";
		public List<string> IgnoreFolders = new List<string>();
	}
}
