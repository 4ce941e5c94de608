/*
 * Keeps the machine awake while recovery media are created. DisableSleep(true) tells Windows,
 * through SetThreadExecutionState, that the system is required until further notice, so neither
 * sleep nor hibernation cuts a burn or a copy short; DisableSleep(false) clears that request again.
 */
using System;
using System.Runtime.InteropServices;

namespace Rebecca.Helpers
{
    public static class PowerManager
    {
        [Flags]
        private enum EXECUTION_STATE : uint
        {
            ES_SYSTEM_REQUIRED = 0x00000001,
            ES_AWAYMODE_REQUIRED = 0x00000040,
            ES_CONTINUOUS = 0x80000000,
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// true: the system stays awake (no sleep, no hibernation) until DisableSleep(false);
        /// false: the normal power policy applies again.
        /// </summary>
        public static void DisableSleep(bool disable)
        {
            EXECUTION_STATE state = EXECUTION_STATE.ES_CONTINUOUS;
            if (disable)
            {
                state |= EXECUTION_STATE.ES_SYSTEM_REQUIRED | EXECUTION_STATE.ES_AWAYMODE_REQUIRED;
            }

            EXECUTION_STATE previous = SetThreadExecutionState(state);
            LogManager.LogMsg(LogManager.E_LEVEL.NORMAL, string.Format("PowerManager.DisableSleep({0}) - state = 0x{1:X8}, previous = 0x{2:X8}", disable, (uint)state, (uint)previous));
        }
    }
}
