#region Using Directives


#endregion Using Directives

namespace RenreNor.DAL
{
    /// <summary>
    /// RenreNor configuration interface.
    /// </summary>
    public interface IDataConfiguration
    {
        #region Methods and Properties

        /// <summary>
        /// Gets / sets the Database type.
        /// </summary>
        DatabaseType DBMode { get; set; }

        /// <summary>
        /// Gets / sets the Database host.
        /// </summary>
        string DBHost { get; set; }

        /// <summary>
        /// Gets / sets the Port number for the database.
        /// </summary>
        int DBPort { get; set; }

        /// <summary>
        /// Gets / sets the Database name.
        /// </summary>
        string DBDatabase { get; set; }

        /// <summary>
        /// Gets / sets the tables prefix.
        /// </summary>
        string TablePrefix { get; set; }

        /// <summary>
        /// Gets / sets the database username.
        /// </summary>
        string DBUser { get; set; }

        /// <summary>
        /// Gets / sets the database password.
        /// </summary>
        string DBPassword { get; set; }

        /// <summary>
        /// Gets / sets the storge path of SQLite Database.
        /// </summary>
        string DBPath { get; set; }
        #endregion Methods and Properties
    }
}
