using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace App1
{
    /// <summary>
    /// Einstellungen, die auf der Website gepflegt werden.
    /// </summary>
    class RemoteSettingsService
    {
        private const string QUERY_GET_SETTINGS = "plugins/services/joomla/helpers/app_settings.php?action=getsettings";

        public enum SettingTypes { MaxArticlesPerDay, ArticleMaxPublishDelay, ArticleMaxPublishDays }

        public static Dictionary<SettingTypes, int> Settings { get; private set; }

        private static HttpClient HttpClientSettings = new HttpClient();

        /// <summary>
        /// Standardwerte, bis die Werte der Website geladen sind.
        /// </summary>
        public static void Init()
        {
            Settings = new Dictionary<SettingTypes, int>
            {
                { SettingTypes.MaxArticlesPerDay, 3 },
                { SettingTypes.ArticleMaxPublishDelay, 14 },
                { SettingTypes.ArticleMaxPublishDays, 60 }
            };
        }

        public static async Task LoadSettings()
        {
            try
            {
                var values = JsonConvert.DeserializeObject<Dictionary<string, int>>(await HttpClientSettings.GetStringAsync(new Uri(AppConfig.BASE_URL + QUERY_GET_SETTINGS)));
                foreach (var value in values)
                {
                    if (Enum.TryParse(value.Key, out SettingTypes type))
                    {
                        Settings[type] = value.Value;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't load settings. Error: " + e.Message);
            }
        }
    }
}
