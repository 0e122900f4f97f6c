namespace Assets.Resources.Scripts.Sources
{
    /// <summary>
    /// The player's changeable game settings: the ink bottle size, the ink reload time and the ad
    /// block; loaded from prefs and raised by purchases in the shop.
    /// </summary>
    public static class Settings
    {
        public static int inkBottleNum = 5;
        public static int inkReloadTimeSeconds = 45 * 60;
        public static bool adBlocked;
    }
}
