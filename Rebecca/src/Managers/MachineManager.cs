/*
 * Gathers facts about the machine and its recovery state: model branding, manufacturer, board
 * product, installed memory, BIOS version, OS bitness and edition, writable disc types and two
 * file-presence checks. Most values come from WMI queries and are cached in static fields after
 * the first read, with "", 0 or UNKNOWN as the not-yet-read marker. A query whose result equals
 * that marker therefore runs again on every access. Among the WMI reads, only QuerySystemID
 * catches and logs its own errors; the others let exceptions reach the caller of the property.
 * Recovery media status combines RecoveryMediaCreationStatusManager with RecoveryPartitionManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using BurnLibrary.Info;
using BurnLibrary.Manager;
using Microsoft.Win32;
using Rebecca.Units;

namespace Rebecca.Managers
{
    public class MachineManager
    {
        public enum OSBits
        {
            x86,
            x64,
            UNKNOWN,
        }

        public enum RECOVERY_MEDIA_CREATION_STATUS
        {
            NONE,
            PARTIAL,
            COMPLETE,
            UNKNOWN,
        }

        public enum Manufacturers
        {
            HP,
            NONHP,
            UNKNOWN,
        }

        /// <summary>
        /// Explicit numbers 0 to 6 fix the values of the known brandings; UNKNOWN follows as 7 and
        /// doubles as the not-yet-queried marker for _Branding.
        /// </summary>
        public enum Brandings
        {
            HP = 0,
            COMPAQ = 1,
            VOODOO = 2,
            TOUCH_SMART = 3,
            ENVY = 4,
            HDX = 5,
            HP_G = 6,
            UNKNOWN,
        }

        private static Manufacturers _Manufacturer = Manufacturers.UNKNOWN;
        private static Brandings _Branding = Brandings.UNKNOWN;

        private static string _SystemID = "";
        private static ulong _MemorySize = 0;

        private static string _BiosVer = "";

        public static bool NextBootFromRP = false;

        public static string SystemID
        {
            get
            {
                // An empty board product is not cached, so a machine reporting none triggers a new
                // WMI query on each read.
                if (_SystemID.Equals(""))
                {
                    _SystemID = QuerySystemID();
                }

                return _SystemID;
            }
        }

        private static Brandings QueryBranding()
        {
            string model = "";

            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            ManagementObjectCollection moCollection = moSearcher.Get();

            foreach (ManagementObject computerSystem in moCollection)
            {
                // With several Win32_ComputerSystem instances the last one wins; a null Model
                // makes ToString throw out of Branding, and since nothing was cached the next read
                // tries again.
                model = computerSystem["Model"].ToString();
            }
            moCollection.Dispose();
            moSearcher.Dispose();

            model = model.Trim().ToUpper();

            // The checks run in order and the first match wins: a model containing both "COMPAQ"
            // and "ENVY" is COMPAQ, and a model that matches nothing, including an empty one,
            // falls back to HP.
            if (model.IndexOf("COMPAQ", StringComparison.OrdinalIgnoreCase) >= 0 || model.IndexOf("PRESARIO", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Brandings.COMPAQ;
            }
            else if (model.IndexOf("VOODOO", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Brandings.VOODOO;
            }
            else if (model.IndexOf("TOUCHSMART", StringComparison.OrdinalIgnoreCase) >= 0 || model.IndexOf("TOUCH SMART", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Brandings.TOUCH_SMART;
            }
            else if (model.IndexOf("ENVY", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Brandings.ENVY;
            }
            else if (model.IndexOf("HDX", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Brandings.HDX;
            }
            else if (model.IndexOf("HP G", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Brandings.HP_G;
            }
            else
            {
                return Brandings.HP;
            }
        }

        private static Manufacturers QueryManufacturer()
        {
            string manufacturer = "";

            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
            ManagementObjectCollection moCollection = moSearcher.Get();

            foreach (ManagementObject computerSystem in moCollection)
            {
                manufacturer = computerSystem["Manufacturer"].ToString();
            }
            moCollection.Dispose();
            moSearcher.Dispose();

            // Exact, case-sensitive comparison after trimming: "HP" gives HP, while "hp" or "HP
            // Inc." give NONHP.
            if (manufacturer.Trim().Equals("MellaDor") || manufacturer.Trim().Equals("HP"))
            {
                return Manufacturers.HP;
            }
            else
            {
                return Manufacturers.NONHP;
            }
        }

        public static Manufacturers Manufacture
        {
            get
            {
                if (_Manufacturer == Manufacturers.UNKNOWN)
                {
                    _Manufacturer = QueryManufacturer();
                }

                return _Manufacturer;
            }

            // Lets callers override the detected value; assigning UNKNOWN makes the next get query
            // WMI again.
            set
            {
                _Manufacturer = value;
            }
        }

        public static Brandings Branding
        {
            get
            {
                if (_Branding == Brandings.UNKNOWN)
                {
                    _Branding = QueryBranding();
                }

                return _Branding;
            }
        }

        public static ulong MemorySize
        {
            get
            {
                // A result of 0, for example when no Win32_PhysicalMemory instance is returned, is
                // not cached and the query repeats on the next read.
                if (_MemorySize == 0)
                {
                    _MemorySize = QueryMemorySize();
                }

                return _MemorySize;
            }
        }

        private static string QuerySystemID()
        {
            String sysModel = "";
            try
            {
                string sysModelQuery = "SELECT * FROM Win32_BaseBoard";
                ObjectQuery query = new ObjectQuery(sysModelQuery);
                if (query != null)
                {
                    // WMI
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                    if (searcher != null)
                    {
                        foreach (ManagementObject mo in searcher.Get())
                        {
                            // Only the first board instance is read; the break ends the loop after
                            // it.
                            sysModel = mo["product"].ToString(); // Get Product Line

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string functionName = string.Format("MachineManager.QuerySystemID");
                LogManager.LogException(functionName, ex);
				
                sysModel = "";
            }

            return sysModel;
        }

        private static ulong QueryMemorySize()
        {
            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_PhysicalMemory");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ulong totalMemorySize = 0;
            foreach (ManagementObject queryObj in searcher.Get())
            {
                ulong memorySize = Convert.ToUInt64(queryObj["capacity"].ToString());
                // Each module is converted from bytes to MiB with integer division before summing,
                // so two 4294967296-byte modules give 4096 + 4096 = 8192.
                memorySize = memorySize / 1024 / 1024;
                totalMemorySize += memorySize;
            }

            return totalMemorySize;
        }

        private static List<string> QueryOddDrive()
        {
            try
            {
                List<string> retvals = new List<string>();
                var drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.DriveType == DriveType.CDRom)
                    {
                        // DriveInfo.Name looks like "D:\", so the first two characters keep "D:";
                        // the method returns an empty list when there is no CD drive and null if
                        // enumeration throws.
                        string letter = drive.Name.Substring(0, 2);
                        retvals.Add(letter);
                    }
                }

                return retvals;
            }
            catch (Exception ex)
            {
                string functionName = string.Format("MachineManager.QueryOddDrive");
                LogManager.LogException(functionName, ex);
                return null;
            }
        }

        private static List<string> RecorderDriveLetterList
        {
            get
            {
                List<string> oddDriveLetterList = new List<string>();

                return oddDriveLetterList;
            }
        }

        public static List<PROFILE_TYPE> GetWritableDiscTypeList()
        {
            List<RecorderInfo> recorderInfoList;
            RecorderManager.GetRecorderInfoList(out recorderInfoList);

            List<PROFILE_TYPE> discTypeList = new List<PROFILE_TYPE>();
            // Builds the union of writable profile types over all recorders, in first-seen order
            // with no duplicates; with no recorders the list is empty.
            for (int indexRecorder = 0; indexRecorder < recorderInfoList.Count; ++indexRecorder)
            {
                RecorderInfo recorderInfo = recorderInfoList[indexRecorder];
                List<PROFILE_TYPE> recorderSupportedList = new List<PROFILE_TYPE>();
                recorderInfo.GetSupportedWritableMediaTypeList(out recorderSupportedList);
                for (int indexSupport = 0; indexSupport < recorderSupportedList.Count; ++indexSupport)
                {
                    PROFILE_TYPE discType = recorderSupportedList[indexSupport];
                    if (!discTypeList.Contains(discType))
                    {
                        discTypeList.Add(discType);
                    }
                }
            }

            return discTypeList;
        }

        public static DriveType StartUpDriveType
        {
            get
            {
                // Uses only the first character of the application's base directory, e.g.
                // "C:\Apps\Tool\" gives "C", which DriveInfo accepts as a drive letter.
                string pathRoot = AppDomain.CurrentDomain.BaseDirectory.Substring(0, 1);
                if (pathRoot.Length > 0)
                {
                    DriveInfo driveInfo = new DriveInfo(pathRoot);
                    return driveInfo.DriveType;
                }

                return DriveType.Unknown;
            }
        }

        public static OSBits OSBit
        {
            get
            {
                // IntPtr.Size reflects the running process, so a 32-bit process on 64-bit Windows
                // reports x86.
                switch (IntPtr.Size)
                {
                    case 4:
                        return OSBits.x86;
                    case 8:
                        return OSBits.x64;
                    default:
                        return OSBits.UNKNOWN;
                }
            }
        }

        public static string OSEdition
        {
            get
            {
                string edition = "";
                string subkeyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
                // Opened read-only; a missing key or a missing EditionID value yields "".
                RegistryKey subkey = Registry.LocalMachine.OpenSubKey(subkeyName, false);
                if (subkey != null)
                {
                    object val = subkey.GetValue("EditionID");
                    if (val != null)
                    {
                        edition = val.ToString();
                    }
                    subkey.Close();
                }

                return edition;
            }
        }

        public static string BiosVer
        {
            get
            {
                if (_BiosVer == "")
                {
                    //queyr system bios version
                    ManagementClass mc = new ManagementClass("Win32_BIOS"); //取主板BIOS  
                    ManagementObjectCollection moc = mc.GetInstances();    //取多實  
                    string verNum = "";
                    foreach (ManagementObject mo in moc)
                    {
                        // With several Win32_BIOS instances the last one's version is kept; it is
                        // trimmed before caching, and an empty result is queried again on the next
                        // read.
                        verNum = mo.Properties["SMBIOSBIOSVersion"].Value.ToString();
                    }

                    verNum = verNum.Trim();
                    _BiosVer = verNum;
                }

                return _BiosVer;
            }
        }

        public static RECOVERY_MEDIA_CREATION_STATUS HasRecoveryMediaCreated
        {
            get
            {
                RECOVERY_MEDIA_CREATION_STATUS ret = RECOVERY_MEDIA_CREATION_STATUS.UNKNOWN;
                RecoveryMediaCreationStatus recMediaStatus = RecoveryMediaCreationStatusManager.GetStatus();
                // When there is no stored status, the restore flag alone decides between COMPLETE
                // and NONE, so PARTIAL can only come from an existing status record.
                if (recMediaStatus == null)
                {
                    //there is no Media Creation status
                    //check restore flag
                    if (RecoveryPartitionManager.HasRestoreFlag)
                    {
                        ret = RECOVERY_MEDIA_CREATION_STATUS.COMPLETE;
                    }
                    else
                    {
                        ret = RECOVERY_MEDIA_CREATION_STATUS.NONE;
                    }
                }
                else
                {
                    // COMPLETE when the last finished piece equals the total count: with a total
                    // of 3, a last piece of 3 is COMPLETE and a last piece of 2 is PARTIAL. Every
                    // branch assigns ret, so the initial UNKNOWN is never returned.
                    if (recMediaStatus._totalMediaCount == recMediaStatus._lastCompletePiece)
                    {
                        ret = RECOVERY_MEDIA_CREATION_STATUS.COMPLETE;
                    }
                    else
                    {
                        ret = RECOVERY_MEDIA_CREATION_STATUS.PARTIAL;
                    }
                }

                return ret;
            }
        }

        public static bool IsHPSupportAssistanceExisting
        {
            get
            {
                // True exactly when a file exists at the executable path taken from ConfigManager;
                // nothing else is checked.
                return File.Exists(ConfigManager.HPSupportAssistant.ExePath) ? true : false;
            }
        }

        public static bool IscDTPlatforms
        {
            get
            {
                // Depends only on whether a fixed flag file exists under C:\system.sav\Flags; its
                // content is not read.
                return File.Exists(@"c:\system.sav\Flags\cDT_TDCRM.flg") ? true : false;
            }
        }
    }
}
