namespace QuadaLix
{
    /// <summary>This build's white-label settings: the salon whose app this is, and how its menu looks.</summary>
    public static class CustomSysaNix
    {
        public static int CustomSysaNixId = 1042;
        public static string MainMenuBackgroundColor = "000000";
        public static bool UseMenuBackgroundImage = false;
        public static bool UseCustomImageButtons = false;
        public static bool UseWhiteIcons = false;
        public static bool UseCircleMenuButtonBackground = false;
        public static bool RegisterPushNotifications = true;
    }
}
