using System.Collections.Generic;

namespace Rebecca.Units
{
	class SoftwareSourceRule
	{
		public string Root = "";
		public List<string> IgnoreFolders = new List<string>();
	}

	class SoftwareSourceRule2
	{
		public string Root = "";
		public List<string> IgnoreFolders = new List<string>();
	}
}
