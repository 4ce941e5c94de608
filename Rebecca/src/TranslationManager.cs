/*
 * Gives the pages their text and the culture they lay it out in. The string table ships inside
 * the program as the resource Properties.Resources.Strings (src/Resources/Strings.txt): one
 * "id=text" line per id, US English, "#" lines are comments. The pages pass plain numeric ids or
 * the members of the enums below; each member is stored in the table under its numeric value,
 * chosen apart from the plain numeric ids. An id missing from the table gives an empty string,
 * so the callers' Replace("00", ...) still works on it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Rebecca
{
    /// <summary>
    /// Looks up the program's strings and reports the current UI culture.
    /// </summary>
    public static class TranslationManager
    {
        private static readonly Dictionary<int, string> _Table = LoadTable();

        /// <summary>
        /// Lower-case name of the current UI culture, e.g. "en-us" or "zh-tw".
        /// </summary>
        public static string Lang
        {
            get { return CultureInfo.CurrentUICulture.Name.ToLower(); }
        }

        /// <summary>
        /// Reading direction of the current UI culture.
        /// </summary>
        public static FlowDirection TextDirection
        {
            get { return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight; }
        }

        /// <summary>
        /// Text of a numeric id (also the E_LID members, which callers cast to Int32).
        /// </summary>
        public static string GetString(int id)
        {
            string text;
            if (_Table.TryGetValue(id, out text))
                return text;

            LogManager.LogMsg(LogManager.E_LEVEL.EXCEPTION, string.Format("No string for id {0}", id));
            return "";
        }

        /// <summary>
        /// Text of a software reinstall string.
        /// </summary>
        public static string GetString(E_TRS_INDEX id)
        {
            return GetString((int)id);
        }

        /// <summary>
        /// Text of a power caution / media created string.
        /// </summary>
        public static string GetString(StringId id)
        {
            return GetString((int)id);
        }

        /// <summary>
        /// Text of an upgrade warning string.
        /// </summary>
        public static string GetString(StringResources.Id id)
        {
            return GetString((int)id);
        }

        /// <summary>
        /// Parses the "id=text" lines of the shipped string table.
        /// </summary>
        private static Dictionary<int, string> LoadTable()
        {
            Dictionary<int, string> table = new Dictionary<int, string>();
            try
            {
                foreach (string raw in Properties.Resources.Strings.Split('\n'))
                {
                    string line = raw.TrimEnd('\r');
                    int pos = line.IndexOf('=');
                    int id;
                    if (line.StartsWith("#") || pos <= 0 || !int.TryParse(line.Substring(0, pos), out id))
                        continue;

                    table[id] = line.Substring(pos + 1);
                }
                LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("{0} strings loaded", table.Count));
            }
            catch (Exception e)
            {
                LogManager.LogException("TranslationManager.LoadTable", e);
            }
            return table;
        }
    }

    /// <summary>
    /// Ids of the software reinstall page's strings.
    /// </summary>
    public enum E_TRS_INDEX
    {
        IDX_INSTALL = 6001,
        IDX_CALCULATING = 6002,
        IDX_FINISH = 6003,
        IDX_HOME = 6004,
        IDX_LETS_REINSTALL = 6005,
        IDX_APPLICATIONS = 6006,
        IDX_DRIVERS = 6007,
        IDX_HP_UPDATES = 6008,
        IDX_VERSION_IS_00 = 6009,
        IDX_NO_APPLICATIONS_FOUND = 6010,
        IDX_ITEMS_SELECTED_00 = 6011,
        IDX_ITEMS_SELECTED_0001 = 6012,
        IDX_APPLICATION_00 = 6013,
        IDX_APPLICATIONS_00 = 6014,
        IDX_DRIVER_00 = 6015,
        IDX_DRIVERS_00 = 6016,
        IDX_HP_Update_00 = 6017,
        IDX_HP_UPDATES_00 = 6018,
        IDX_CANCEL = 6019,
        IDX_REINSTALL_REPORTS_00 = 6020,
        IDX_INSTALLATION_ERROR = 6021,
        IDX_REINSTALL_SUCCESSFUL = 6022,
        IDX_REBOOT_REQUESTED = 6023,
    }

    /// <summary>
    /// Ids of the power caution and recovery media created pages' strings.
    /// </summary>
    public enum StringId
    {
        CREATION_SUCCEEDED = 7001,
        YOU_CAN_CLOSE_THIS_DIALOG = 7002,
        OK = 7003,
        NEED_AC_OR_HIGHER_BATTERY = 7004,
        AC_POWER_REQUIRED = 7005,
        BATTERY_POWER_LOW = 7006,
    }

    /// <summary>
    /// Holds the ids of the upgrade warning page's strings.
    /// </summary>
    public static class StringResources
    {
        public enum Id
        {
            IDS_RESOURCE_UPGRADE_WARNING = 8001,
            IDS_RESOURCE_UPGRADE_WARNING_1 = 8002,
            IDS_RESOURCE_UPGRADE_WARNING_2 = 8003,
            IDS_RESOURCE_UPGRADE_WARNING_BTN = 8004,
            IDS_RESOURCE_CANCEL = 8005,
        }
    }
}

namespace Rebecca.Managers.Language
{
    /// <summary>
    /// Ids of the recovery media creation page's strings; callers cast them to Int32.
    /// </summary>
    public enum E_LID
    {
        ID_HOME = 5001,
        ID_WARNING_FOR_DVD_REMOVING = 5002,
        ID_CANCEL = 5003,
        ID_USB_FLASH_DRIVE = 5004,
        ID_DVD_DISC = 5005,
        ID_DVD_DL_DISC = 5006,
        ID_BLU_RAY_DISC = 5007,
        ID_ACTIONSTART = 5008,
        ID_ACTIONSTART_INFO = 5009,
        ID_PROCESSINPUT = 5010,
        ID_DVD_IS_READY = 5011,
        ID_PROCESSOUTPUT = 5012,
        ID_VERIFY2 = 5013,
        ID_USB_READY_TO_BURN = 5014,
        ID_USBTASK5 = 5015,
        ID_USBDESCRIPTION5 = 5016,
        ID_USBTASK2 = 5017,
        ID_VERIFY = 5018,
        ID_PERCENTAGE = 5019,
        ID_WARNING_FOR_SKIN_REMOVABLE_FLASH_DRIVE = 5020,
        ID_OK = 5021,
        ID_COMPLETE_DVD = 5022,
        ID_NEXT_DVD_MEDIA = 5023,
        ID_ACTIONINSERTHELPT = 5024,
        ID_BTN_OK = 5025,
        ID_WARNING_FOR_SKIN_REMOVABLE_CD = 5026,
        ID_FAILVERIFYING = 5027,
        ID_FAILCREATERECOVERYMEDIA = 5028,
        ID_USB_INPROGRESS = 5029,
        ID_VERIFYDESC = 5030,
        ID_VERIFYDESC2 = 5031,
        ID_ACTIONINPROGRESS = 5032,
    }
}
