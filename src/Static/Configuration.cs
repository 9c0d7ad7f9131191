using Newtonsoft.Json;
using System;
using System.IO;

namespace BriveVik.Static
{
    public static class Configuration
    {
        #region Properties

        /// <summary>
        /// The address of the service, from the appSettings key BaseUrl; it ends with "/".
        /// </summary>
        public static string BASEURL => System.Configuration.ConfigurationManager.AppSettings["BaseUrl"];

        public static string URL => BASEURL + "api/";

        /// <summary>
        /// Milliseconds a request may take.
        /// </summary>
        public static int Timeout { get; } = 10000;

        private static string ApplicationDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TimeTracking");

        public static string UserCredetialPath => Path.Combine(ApplicationDataPath, "credentials.json");

        public static string UserSettingsPath => Path.Combine(ApplicationDataPath, "settings.json");

        public static UserSettings UserSettings { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates the application-data folder and loads the settings, or their defaults.
        /// </summary>
        public static void TestConfiguration()
        {
            Directory.CreateDirectory(ApplicationDataPath);

            UserSettings = File.Exists(UserSettingsPath) ? JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(UserSettingsPath)) : new UserSettings { StartTrackingOnStartUp = false };
        }

        public static void SaveUserSettings()
        {
            File.WriteAllText(UserSettingsPath, JsonConvert.SerializeObject(UserSettings));
        }

        #endregion Methods
    }
}
