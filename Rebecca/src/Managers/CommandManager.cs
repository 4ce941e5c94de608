/*
 * Runs one software entry's silent installer as a hidden process and reduces the outcome to one
 * integer. The argument string first has its %NAME% variables expanded. The method then blocks,
 * polling until the process exits, and, if the entry asks for it, keeps polling the process list
 * until no non-ignored process created by the installer's ID remains. The exit code is mapped to 0
 * through the entry's return-code or pass-code list, and any exception along the way yields -1.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Rebecca.Managers
{
	class CommandManager
	{
		#region --- public static method ---
		public static int Worker_InstallSoftware(BackgroundWorker worker, Units.SoftwareEntry entry)
		{
			LogManager.NewLine();
			LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- start ---"));

			int RetValue = 0;

			try
			{
				string ExePathName = entry.SilentInstallExe;
				string Para = entry.SilentInstallPara;
				LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [IN] ExePathName = {0}", ExePathName));
				LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("    [IN]        Para = {0}", Para));

				ProcessStartInfo startInfo = new ProcessStartInfo();

				startInfo.FileName = ExePathName;

				string WorkingDir = "";
				// The working directory is everything before the last backslash; for example,
				// C:\Setup\app\install.exe gives C:\Setup\app. A name without a backslash makes
				// Substring throw, which ends in -1.
				int idx = ExePathName.LastIndexOf(@"\");
				WorkingDir = ExePathName.Substring(0, idx);

				startInfo.WorkingDirectory = WorkingDir;

				startInfo.Arguments = Para;

				startInfo.UseShellExecute = false;

				// repalce variable - 20150710
				// Each %NAME% is replaced where it stands and the search goes on after its value, so a
				// value holding a percent sign is not read again; an unpaired percent sign stays.
				bool FoundEnvVar = false;
				int searchFrom = 0;
				do
				{
					FoundEnvVar = false;
					// Example: "/log=%TEMP%\a.log" with TEMP=C:\T gives idx1=5 and idx2=10, so
					// "%TEMP%" becomes "C:\T" and the search resumes at 9, just after the inserted
					// value. An unset variable inserts nothing.
					int idx1 = startInfo.Arguments.IndexOf("%", searchFrom);
					int idx2 = (idx1 != -1) ? startInfo.Arguments.IndexOf("%", idx1 + 1) : -1;
					if (idx2 != -1)
					{
						string EnvVar = startInfo.Arguments.Substring(idx1, (idx2 - idx1) + 1);
						string EnvVarName = EnvVar.Substring(1, EnvVar.Length - 2);
						string newValue = Environment.GetEnvironmentVariable(EnvVarName) ?? "";
						startInfo.Arguments = startInfo.Arguments.Remove(idx1, EnvVar.Length).Insert(idx1, newValue);
						searchFrom = idx1 + newValue.Length;
						FoundEnvVar = true;
					}
				} while (FoundEnvVar);

				startInfo.WindowStyle = ProcessWindowStyle.Hidden;

				// CreateNoWindow only takes effect because UseShellExecute is false.
				startInfo.CreateNoWindow = true;

				// Start cmd
				LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Execute Command"));
				LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("      File Name: {0}", startInfo.FileName));
				LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("      Parameter: {0}", startInfo.Arguments));

				if (startInfo.Arguments != Para)
				{
					LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("      New Parameter: {0}", startInfo.Arguments));
				}

				Process process = new Process();

				process.StartInfo = startInfo;

				process.Start();

				// The installer's ID is kept so its children can still be matched after it has
				// exited; HasExited is polled every 10 ms with a Refresh between checks.
				int PID = process.Id;

				// wait until process exited

				while (true)
				{
					Thread.Sleep(10);
					if (process.HasExited == true)
					{
						break;
					}
					process.Refresh();
				}

				bool IsChildAlive = false;
				if (entry.MonitorChildProc == true)
				{
					// Each pass takes a fresh snapshot of all processes 100 ms apart. The loop
					// ends only after a full pass finds no live child.
					do
					{
						Thread.Sleep(100);
						// Get all process
						Process[] ps = Process.GetProcesses();

						IsChildAlive = false;
						foreach (Process p in ps)
						{
							try
							{
								Thread.Sleep(10);

								if (p == null)
								{
									continue;
								}

								// The ignore list is compared against the upper-cased process
								// name.
								if (entry.IgnorePNameList.Contains(p.ProcessName.ToUpper()) == true)
								{
									LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Ignore child process - {0}", p.ProcessName));
									continue;
								}

								// Processes sharing a name are the counter instances "name", "name#1", ...; the
								// one whose "ID Process" is p.Id is the instance of p.
								Process[] sameNameProcesses = Process.GetProcessesByName(p.ProcessName);
								// Counter instances for a shared name are "name", "name#1",
								// "name#2" and so on. The loop stops at the first instance whose
								// ID and creator ID match.
								for (int n = 0; n < sameNameProcesses.Length && !IsChildAlive; n++)
								{
									string instance = (n == 0) ? p.ProcessName : string.Format("{0}#{1}", p.ProcessName, n);
									using (PerformanceCounter idCounter = new PerformanceCounter("Process", "ID Process", instance))
									using (PerformanceCounter parentIdCounter = new PerformanceCounter("Process", "Creating Process Id", instance))
									{
										if ((int)idCounter.RawValue == p.Id && (int)parentIdCounter.RawValue == PID)
										{
											IsChildAlive = true;
											LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Child process is running - PID {0}  Name: {1}", p.Id, p.ProcessName));
										}
									}
								}
								foreach (Process same in sameNameProcesses)
								{
									same.Dispose();
								}
								if (IsChildAlive)
								{
									break;
								}
							}
							catch (Exception e)
							{
								string fname = string.Format("CommandManager.Worker_InstallSoftware");
								LogManager.LogException(fname, e);
							}
						}
						// All processes in the snapshot are disposed, including any skipped by the
						// break.
						foreach (Process p in ps)
						{
							p.Dispose();
						}
					} while (IsChildAlive);
				}
				else
				{
					LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Skip monitoring child process"));
				}

				// This is the installer's own exit code; the children's results are never read.
				LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    ExitCode: {0}", process.ExitCode));
				RetValue = process.ExitCode;

				if (entry.ReturnCodeList != null)
				{
					// Set Return Code by Express return code list
					LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Set ExitCode = 0"));
					// Items have the form "code:label", and only labels equal to SUCCESS
					// (case-insensitive) map the matching code to 0. For example, "3010:SUCCESS"
					// with exit code 3010 returns 0. An item without a colon throws, giving -1.
					foreach (string Item in entry.ReturnCodeList)
					{
						string[] ReturnCode = Item.Split(new char[] { ':' });
						if (ReturnCode[1].ToUpper() == "SUCCESS")
						{
							if (process.ExitCode.ToString() == ReturnCode[0])
							{
								RetValue = 0;
							}
						}
					}
				}
				else if (entry.PassCodeList != null)
				{
					// Set Return Code by PassCode
					if (entry.PassCodeList.Contains(process.ExitCode) == true)
					{
						LogManager.LogMsg(LogManager.E_LEVEL.DEBUG, string.Format("    Set ExitCode = 0"));
						RetValue = 0;
					}
				}
				else
				{
					RetValue = process.ExitCode;
				}

				process.Dispose();
				process = null;
				startInfo = null;
			}
			catch (Exception e)
			{
				string fname = string.Format("CommandManager.Run");
				LogManager.LogException(fname, e);

				RetValue = -1;
				LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, "Set ExitCode = -1");

			}

			LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("--- end ---"));
			return RetValue;
		}
		#endregion

	}
}
