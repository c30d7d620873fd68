using System.Runtime.InteropServices;

namespace MW3r
{
    /// <summary>
    /// Reads the keyboard repeat settings of the system.
    /// </summary>
    static class WinKeyboardSettings
    {
        private const uint SPI_GETKEYBOARDSPEED = 0x000A;
        private const uint SPI_GETKEYBOARDDELAY = 0x0016;

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);

        /// <summary>
        /// Repeat rate setting, 0 (about 2.5 repetitions a second) to 31 (about 30).
        /// </summary>
        public static int GetSysKeyboardRepeatRate()
        {
            int rate = 0;
            SystemParametersInfo(SPI_GETKEYBOARDSPEED, 0, ref rate, 0);
            return rate;
        }

        /// <summary>
        /// Repeat delay setting, 0 (250 ms) to 3 (1 s).
        /// </summary>
        public static int GetSysKeyboardDelay()
        {
            int delay = 0;
            SystemParametersInfo(SPI_GETKEYBOARDDELAY, 0, ref delay, 0);
            return delay;
        }
    }
}
