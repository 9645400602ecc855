using System;
using System.IO;
using RenreNor.DAL;
using Xunit;

// The data layer is configured through one static class, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenreNor.Tests
{
    /// <summary>
    /// Makes an empty database with RenreNor's tables and configures the data layer for it, as the
    /// program does: a new SQLite file, or the MariaDB database that .ci/run starts (settings from
    /// RENRENOR_MYSQL_HOST, _PORT, _USER, _PASSWORD and _DATABASE).
    /// </summary>
    public class TestDatabase : IDataConfiguration
    {
        public DatabaseType DBMode { get; set; }
        public string DBHost { get; set; }
        public int DBPort { get; set; }
        public string DBDatabase { get; set; }
        public string TablePrefix { get; set; }
        public string DBUser { get; set; }
        public string DBPassword { get; set; }
        public string DBPath { get; set; }

        public static TestDatabase Create(DatabaseType type)
        {
            TestDatabase config = new TestDatabase { DBMode = type, TablePrefix = "rn_" };
            // Every test makes a database first, so the folder for its files is made here.
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "renrenor-tests"));
            if (type == DatabaseType.SQLite)
            {
                config.DBPath = Path.Combine(Path.GetTempPath(), "renrenor-tests", Guid.NewGuid().ToString("N") + ".db");
            }
            else
            {
                config.DBHost = Setting("HOST", "127.0.0.1");
                config.DBPort = int.Parse(Setting("PORT", "3306"));
                config.DBUser = Setting("USER", "renrenor");
                config.DBPassword = Setting("PASSWORD", "renrenor");
                config.DBDatabase = Setting("DATABASE", "renrenor_test");
                Database server = new Database(type, Database.GetConnectionString(type, config.DBHost, config.DBPort, config.DBUser, config.DBPassword, config.DBDatabase), config.TablePrefix);
                if (server.TablesExist())
                {
                    server.DropTables(true, true, true, true, true, true);
                }
                server.CloseConnection();
            }
            Database.InitializeDatabase(type, config.DBPath, type == DatabaseType.SQLite, config.DBHost, config.DBPort, config.DBUser, config.DBPassword, config.DBDatabase, config.TablePrefix);
            DalConfigurationManager.Configure(config);
            return config;
        }

        private static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable("RENRENOR_MYSQL_" + name) ?? fallback;
        }
    }
}
