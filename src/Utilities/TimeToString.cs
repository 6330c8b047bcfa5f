namespace BatteryBar.Utilities
{
    public static class TimeToString
    {
        /// <summary>
        /// Writes seconds as hours and minutes, such as "2:05"; empty when there is no estimate (0 or less).
        /// </summary>
        public static string SecondsToString(int seconds) => seconds <= 0 ? "" : string.Format("{0}:{1:00}", seconds / 3600, seconds / 60 % 60);
    }
}
