/*
 * The program's configuration: reads the user's settings and hands them to the data layer and the
 * core library, at start and again after the options are saved.
 */
using System;
using RenreNor.Core;
using RenreNor.DAL;
using RenreNor.Express.Properties;

namespace RenreNor.Express {
    public class WPFConfiguration : IDataConfiguration, IConfiguration {
        public DatabaseType DBMode { get; set; }
        public string DBHost { get; set; }
        public int DBPort { get; set; }
        public string DBDatabase { get; set; }
        public string TablePrefix { get; set; }
        public string DBUser { get; set; }
        public string DBPassword { get; set; }
        public string DBPath { get; set; }

        /// <summary>
        /// Salts the MD5 of passwords (Utils.SaltPassword); a fixed value, since hashes kept with
        /// one salt only match again with the same one.
        /// </summary>
        public string Salt { get { return "RenreNor"; } }

        /// <summary>
        /// Addresses of the WordNet look-up and translation services; empty for the public ones.
        /// </summary>
        public string WordNetServiceUrl { get; set; }
        public string TranslationServiceUrl { get; set; }

        /// <summary>
        /// Configures the libraries from the current settings, so a later call applies changed ones.
        /// </summary>
        public static void LoadConfig() {
            Settings settings = Settings.Default;
            WPFConfiguration config = new WPFConfiguration {
                DBMode = (DatabaseType)Enum.Parse(typeof(DatabaseType), settings.DatabaseEngine),
                DBHost = settings.DatabaseHost,
                DBPort = settings.DatabasePort,
                DBDatabase = settings.DatabaseDatabase,
                TablePrefix = settings.DatabaseTablePrefix,
                DBUser = settings.DatabaseUser,
                DBPassword = settings.DatabasePassword,
                DBPath = settings.DBPath,
                WordNetServiceUrl = settings.WordNetServiceUrl,
                TranslationServiceUrl = settings.TranslationServiceUrl
            };
            DalConfigurationManager.Configure(config);
            CoreConfigurationManager.Configure(config);
        }
    }
}
