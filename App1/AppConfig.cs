namespace App1
{
    /// <summary>
    /// Adressen, Zugangsdaten und Schlüssel der App.
    /// BASE_URL and FTP_HOST are fields, so a start can point them at another site.
    /// </summary>
    public static class AppConfig
    {
        public static string BASE_URL = "https://www.musterverein.example/";
        public static string FTP_HOST = "files.example";
        public const string FTP_USERNAME = "app1upload";
        public const string FTP_PASSWORD = "FTP_PASSWORD_PLACEHOLDER";

        public const string IMAGE_UPLOAD_URL = "images/app_uploads/";
        public const string IMAGE_RESOURCES_URL = "images/app_resources/";

        public const string PREF_KEY_ENABLE_PUSH = "enable_push";

        public enum NotificationTypes { Article, Event }

        public const string NotificationHubName = "NOTIFICATION_HUB_NAME_PLACEHOLDER";
        public const string ListenConnectionString = "LISTEN_CONNECTION_STRING_PLACEHOLDER";
        public const string NotificationChannelName = "App1Notifications";
    }
}
