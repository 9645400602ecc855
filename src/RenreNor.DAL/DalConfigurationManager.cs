/*
 * Holds the data layer's connection settings in internal static properties. Configure copies every
 * value from an IDataConfiguration at once, so it has to run before any of them are read, and a
 * later call replaces all of them.
 */
namespace RenreNor.DAL
{
	/// <summary>
	/// Static class for managing the data layer's configuration.
	/// </summary>
	public static class DalConfigurationManager
	{
		static internal DatabaseType DBMode
		{
			get; private set;
		}

		static internal string DBHost
		{
			get; private set;
		}

		static internal int DBPort
		{
			get; private set;
		}

		static internal string DBDatabase
		{
			get; private set;
		}

		static internal string TablePrefix
		{
			get; private set;
		}

		static internal string DBUser
		{
			get; private set;
		}

		static internal string DBPassword
		{
			get; private set;
		}

		static internal string DBPath
		{
			get; private set;
		}

		/// <summary>
		/// A null configuration throws a NullReferenceException on the first assignment.
		/// </summary>
		public static void Configure(IDataConfiguration dataConfiguration)
		{
			DBMode = dataConfiguration.DBMode;
			DBHost = dataConfiguration.DBHost;
			DBPort = dataConfiguration.DBPort;
			DBDatabase = dataConfiguration.DBDatabase;
			TablePrefix = dataConfiguration.TablePrefix;
			DBUser = dataConfiguration.DBUser;
			DBPassword = dataConfiguration.DBPassword;
			DBPath = dataConfiguration.DBPath;
		}
	}
}
