/*
 * Groups fixed settings as nested static classes: system tool paths and their arguments, recovery
 * flag file paths, a media capacity table, and a registry-read path. Most properties rebuild a
 * constant string on every get. The exceptions are that the registry path depends on OS bitness,
 * RPRestoreFlagPathName depends on RecoveryPartitionManager.ToolRootPath, and the library path
 * depends on the application base directory.
 */
using System;
using Microsoft.Win32;

namespace Rebecca.Managers
{
	class ConfigManager
	{
		#region --- sub classes (configuration infomation) ---
		public static class RecoveryMedia
		{
			public static string UPRestoreFlagPathName
			{
				get
				{
					// Uses a fixed C: drive, not one derived from the running system.
					string Value = string.Format(@"C:\SYSTEM.SAV\Flags\UCRD.flg");

					return Value;
				}
			}

			public static string RPRestoreFlagPathName
			{
				get
				{
					// ToolRootPath is joined without a separator, so it must end in a backslash.
					string Value = string.Format(@"{0}Recovery\UCRD.flg", RecoveryPartitionManager.ToolRootPath);

					return Value;
				}
			}
		}

		public static class HPSupportAssistant
		{
			// HKLM\SOFTWARE\Velvito-Calmelix\HPActiveSupport\HPTCA
			// HKLM\SOFTWARE\Wow6432Node\Velvito-Calmelix\HPActiveSupport\HPTCA

			private const string RegSubKey_x86 = @"SOFTWARE\Velvito-Calmelix\HPActiveSupport";
			/// <summary>
			/// The x64 variant names the Wow6432Node path explicitly, targeting the 32-bit registry
			/// view.
			/// </summary>
			private const string RegSubKey_x64 = @"SOFTWARE\Wow6432Node\Velvito-Calmelix\HPActiveSupport";
			private const string RegKey = "HPTCA";

			public static string ExePath
			{
				get
				{
					string Value = "";

					string RegSubKey = "";
					// An OSBit that is neither x86 nor x64 leaves the subkey empty.
					if (MachineManager.OSBit == MachineManager.OSBits.x86)
					{
						RegSubKey = RegSubKey_x86;
					}
					else if (MachineManager.OSBit == MachineManager.OSBits.x64)
					{
						RegSubKey = RegSubKey_x64;
					}

					// Opened read-only; a missing key or value yields an empty string.
					RegistryKey key = Registry.LocalMachine.OpenSubKey(RegSubKey, false);
					if (key != null)
					{
						object Obj = key.GetValue(RegKey);

						if (Obj != null)
						{
							Value = Obj.ToString();
						}
						key.Close();
					}

					return Value;
				}
			}

		}

		public static class MicrosoftSystemRestore
		{
			public static string ExePath
			{
				get
				{
					string Value = string.Format(@"C:\Windows\system32\rstrui.exe");

					return Value;
				}
			}
		}

		public static class MicrosoftPBR
		{
			public static string ExePath
			{
				get
				{
					string Value = string.Format(@"C:\Windows\system32\RecoveryDrive.exe");

					return Value;
				}
			}

		}

		public static class MicrosoftFileHistory
		{
			public static string ExePath
			{
				get
				{
					// control.exe with /name opens the named Control Panel item given in
					// Arguments.
					string Value = string.Format(@"C:\Windows\system32\control.exe");

					return Value;
				}
			}

			public static string Arguments
			{
				get
				{
					string Value = string.Format(@"/name Microsoft.FileHistory");

					return Value;
				}
			}
		}

		public static class MicrosoftSystemRefresh
		{
			public static string ExePath
			{
				get
				{
					string Value = string.Format(@"C:\Windows\System32\SystemReset.exe");

					return Value;
				}
			}

			public static string Arguments
			{
				get
				{
					string Value = string.Format(@"");

					return Value;
				}
			}
		}

		public static class MicrosoftBackupAndRestore
		{
			public static string ExePath
			{
				get
				{
					string Value = string.Format(@"C:\Windows\system32\control.exe");

					return Value;
				}
			}

			public static string Arguments
			{
				get
				{
					string Value = string.Format(@"/name Microsoft.BackupAndRestore");

					return Value;
				}
			}
		}

		public static class Diskpart
		{
			public static string ExePath
			{
				get
				{
					string Value = @"C:\Windows\System32\Diskpart.exe";

					return Value;
				}
			}
		}

		public static class Dism
		{
			public static string ExePath
			{
				get
				{
					string Value = @"C:\Windows\System32\Dism.exe";

					return Value;
				}
			}
		}

		public static class REAgentC
		{
			public static string ExePath
			{
				get
				{
					string Value = @"C:\Windows\System32\REAgentC.exe";

					return Value;
				}
			}

		}

		public static class MediaInfo
		{
			public static int GetMediaCapacity(Units.RecoveryMediaRequirement.MEDIA_TYPE mediaType)
			{
				// Each known media type maps to a fixed capacity figure.
				switch (mediaType)
				{
					case Units.RecoveryMediaRequirement.MEDIA_TYPE.USB_FLASH_DRIVE:
						return 4000;
					case Units.RecoveryMediaRequirement.MEDIA_TYPE.DVD:
						return 4284;
					case Units.RecoveryMediaRequirement.MEDIA_TYPE.DVD_DL:
						return 8010;
					case Units.RecoveryMediaRequirement.MEDIA_TYPE.BD:
						return 22888;
				}

				// Unknown types are logged at EXCEPTION level and return 0.
				LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, string.Format("MediaInfo.GetMediaCapacity - {0}", mediaType));

				return (0);
			}

		}

		public static class ContactHP
		{
			public static string URL
			{
				get
				{
					return "http://www.support.example/go/contact";
				}
			}
		}

		public static class Dll
		{
			public static string FullPath
			{
				get
				{
					// BaseDirectory carries a trailing separator, so the file name is appended
					// directly.
					string Value = string.Format(@"{0}BurnLibrary.dll", AppDomain.CurrentDomain.BaseDirectory);

					return Value;
				}
			}
		}

		#endregion

		#region --- static method ---
		/// <summary>
		/// Takes the text between the first two percent signs as a variable name and replaces every
		/// occurrence of that %NAME% token with its value, then repeats while any percent sign
		/// remains. For example, "%SystemDrive%\x" becomes "C:\x" when SystemDrive is C:. Each pass
		/// restarts from the beginning of the string.
		/// </summary>
		static private string ReplaceEnvirVar(string PathName)
		{
			// replace varialbe - 20150710
			bool FoundEnvVar = false;
			do
			{
				FoundEnvVar = false;
				int idx1 = PathName.IndexOf("%");
				if (idx1 != -1)
				{
					int idx2 = PathName.IndexOf("%", idx1 + 1);
					string EnvVar = PathName.Substring(idx1, (idx2 - idx1) + 1);
					string EnvVarName = EnvVar.Substring(1, EnvVar.Length - 2);
					string newValue = Environment.GetEnvironmentVariable(EnvVarName);
					PathName = PathName.Replace(EnvVar, newValue);
					FoundEnvVar = true;
				}
			} while (FoundEnvVar);

			return PathName;
		}
		#endregion

	}
}
