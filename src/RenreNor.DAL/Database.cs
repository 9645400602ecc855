/*
 * Wraps one ADO.NET connection to MySQL, SQL Server or SQLite and writes each engine's own SQL for
 * the schema, the sample rows and small query fragments. The provider and table prefix come from
 * DalConfigurationManager (default constructor, which leaves the connection closed) or from an
 * explicit type and connection string (which opens it at once). The schema and sample-data methods
 * open the shared connection on demand. They then switch on the stored type to pick the dialect,
 * and every table name is the prefix plus a fixed suffix. InitializeDatabase ties these together:
 * optionally create the SQLite file, connect, create all tables when none are found, then close
 * the connection.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using MySql.Data.MySqlClient;
using RenreNor.Core;

#endregion

namespace RenreNor.DAL
{
    /// <summary>
    /// Each instance owns one connection, and every command and transaction it hands out runs on
    /// it, so callers close it through CloseConnection when done.
    /// </summary>
    public class Database
    {
        #region Variables

        /// <summary>
        /// The single provider connection behind every command; it stays null when a constructor's
        /// type matches none of the three cases.
        /// </summary>
        private DbConnection conn;
        /// <summary>
        /// Selects the SQL dialect in every switch below; set by both constructors, by
        /// OpenConnection(type, connectionString) and through InstanceType.
        /// </summary>
        private DatabaseType type;
        /// <summary>
        /// Prepended as given to each table name, so a prefix of rn_ turns applications into
        /// rn_applications; only the constructors set it.
        /// </summary>
        private string tablePrefix;

        #endregion

        #region Properties

        /// <summary>
        /// Property to hold the type of the database to connect to
        /// </summary>
        public DatabaseType InstanceType
        {
            get { return type; }
            // Changing this switches only which dialect later methods write; conn is not rebuilt,
            // so the value has to name the same engine as the current connection.
            set { type = value; }
        }

        public bool Connected
        {
            get
            {
                // True only for an existing connection in the Open state; a null connection and
                // every other state give false, which lets InitializeDatabase skip closing a
                // connection that never opened.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the database connection information for display to the user
        /// </summary>
        public static string NiceName
        {
            get
            {
                // Reads only configuration and never touches a connection, so it works before any
                // Database exists; any exception inside this block is caught and replaced with the
                // localized no-connection text.
                try
                {
                    if (DalConfigurationManager.DBMode == DatabaseType.SQLite)
                    {
                        // SQLite has no host, so the file path is shown, followed by the mode in
                        // parentheses.
                        return string.Format("{0} ({1})", DalConfigurationManager.DBPath, DalConfigurationManager.DBMode);
                    }
                    else
                    {
                        // Server engines show host:port followed by the mode in parentheses, for
                        // example dbhost:3306 and then the mode.
                        return string.Format("{0}:{1} ({2})", DalConfigurationManager.DBHost, DalConfigurationManager.DBPort, DalConfigurationManager.DBMode);
                    }
                }
                catch
                {
                    return I18nUtils.GetString("UIStrings", "NoDatabaseConnection");
                }
            }
        }

        public string TablePrefix
        {
            // Read-only: the prefix is fixed for the life of the instance, even when
            // OpenConnection swaps the connection.
            get { return tablePrefix; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor using configuration information
        /// </summary>
        public Database()
        {
            // Builds the connection from configuration but does not open it; unlike the
            // three-argument constructor, callers must call OpenConnection before running
            // commands.
            type = DalConfigurationManager.DBMode;
            tablePrefix = DalConfigurationManager.TablePrefix;
            switch (type)
            {
                case DatabaseType.MySQL:
                    // The MySQL string adds charset=utf8 so the connection exchanges text as
                    // UTF-8, in line with the utf8 table charset used in CreateTables;
                    // GetConnectionString builds the same shape.
                    conn = new MySqlConnection(string.Format("Server={0};Port={1};Database={2};User={3};Password={4};charset=utf8", DalConfigurationManager.DBHost, DalConfigurationManager.DBPort, DalConfigurationManager.DBDatabase, DalConfigurationManager.DBUser, DalConfigurationManager.DBPassword));
                    break;
                case DatabaseType.SQLServer:
                    // SQL Server takes the port after a comma inside Data Source, as host,port,
                    // rather than as a separate key.
                    conn = new SqlConnection(string.Format("Data Source={0},{1};Initial Catalog={2};User Id={3};Password={4};", DalConfigurationManager.DBHost, DalConfigurationManager.DBPort, DalConfigurationManager.DBDatabase, DalConfigurationManager.DBUser, DalConfigurationManager.DBPassword));
                    break;
                case DatabaseType.SQLite:
                    // SQLite needs only the file path; the host, port, user and password settings
                    // play no part for this type.
                    conn = new SQLiteConnection(string.Format("Data Source={0}", DalConfigurationManager.DBPath));
                    break;
            }
        }

        /// <summary>
        /// Constructor allowing the database to be initialized without configuration
        /// </summary>
        /// <param name="type">the database type</param>
        /// <param name="connectionString">the database connection string</param>
        /// <param name="tablePrefix">the prefix used on database tables</param>
        public Database(DatabaseType type, string connectionString, string tablePrefix)
        {
            // Takes the connection string as given and opens the connection before returning, so
            // an unreachable server or bad login surfaces as an exception from the constructor
            // itself.
            this.type = type;
            this.tablePrefix = tablePrefix;
            switch (type)
            {
                case DatabaseType.MySQL:
                    conn = new MySqlConnection(connectionString);
                    break;
                case DatabaseType.SQLServer:
                    conn = new SqlConnection(connectionString);
                    break;
                case DatabaseType.SQLite:
                    conn = new SQLiteConnection(connectionString);
                    break;
            }
            conn.Open();
        }

        public void CheckConfig()
        {
            // Validates settings without connecting. For SQLite the configured path must be
            // non-empty and name an existing file, otherwise FileNotFoundException. For the server
            // engines only host and database name are required, otherwise ArgumentException.
            if (type == DatabaseType.SQLite)
            {
                string dbPath = DalConfigurationManager.DBPath;
                if (dbPath.Length == 0 || !File.Exists(dbPath))
                    throw new FileNotFoundException("Error #460: SQLite database not specified or not found");
            }
            else
            {
                // Port, user and password are not checked here, so a wrong login shows up only
                // when the connection is opened.
                if (DalConfigurationManager.DBHost.Length == 0 || DalConfigurationManager.DBDatabase.Length == 0)
                    throw new ArgumentException("Error #461: Database credentials not specified");
            }
        }

        #endregion

        #region Connection Related

        /// <summary>
        /// Open the connection to the database
        /// </summary>
        public void OpenConnection()
        {
            // Opening an already open ADO.NET connection throws, so the state check lets callers
            // invoke this repeatedly, as InitializeDatabase does right after the opening
            // constructor.
            if (conn.State != ConnectionState.Open)
                conn.Open();
        }

        /// <summary>
        /// Opens a database connection using the specified type and connection string
        /// </summary>
        public void OpenConnection(DatabaseType type, string connectionString)
        {
            // Replaces the connection object and the dialect, then opens the new connection. The
            // table prefix stays as set at construction, and the previous connection is not closed
            // here.
            this.type = type;
            switch (type)
            {
                case DatabaseType.MySQL:
                    conn = new MySqlConnection(connectionString);
                    break;
                case DatabaseType.SQLServer:
                    conn = new SqlConnection(connectionString);
                    break;
                case DatabaseType.SQLite:
                    conn = new SQLiteConnection(connectionString);
                    break;
            }
            conn.Open();
        }

        /// <summary>
        /// Closes the database connection
        /// </summary>
        public void CloseConnection()
        {
            // Close on an already closed ADO.NET connection does nothing, so repeated calls are
            // harmless; the object stays usable and OpenConnection can reopen it.
            conn.Close();
        }

        /// <summary>
        /// Checks if tables used by RenreNor exist
        /// </summary>
        public bool TablesExist()
        {
            // Expects an open connection, since it never opens one itself. MySQL counts any table
            // whose name starts with the prefix, SQL Server looks only for the prefixed
            // applications table, and SQLite filters the schema's table list by prefix.
            bool exist = false;
            using (Command cmd = CreateCommand())
            {
                // Only the SQLite branch fills this; the other engines answer through the command.
                DataRow[] schema = null;
                switch (type)
                {
                    case DatabaseType.MySQL:
                        // SHOW TABLES returns one row per matching name, so HasRows is true as
                        // soon as one prefixed table exists, for example rn_users alone with
                        // prefix rn_.
                        cmd.CommandText = string.Format("SHOW TABLES LIKE '{0}%'", TablePrefix);
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            exist = reader.HasRows;
                            reader.Close();
                        }
                        break;
                    case DatabaseType.SQLServer:
                        // OBJECT_ID with type 'U' is non-null only for a user table named
                        // dbo.<prefix>applications; the batch returns the text 'true' or 'false',
                        // which Convert.ToBoolean parses.
                        cmd.CommandText = string.Format("IF OBJECT_ID('dbo.{0}applications', 'U') IS NOT NULL SELECT 'true' ELSE SELECT 'false'", tablePrefix);
                        exist = Convert.ToBoolean(cmd.ExecuteScalar());
                        break;
                    case DatabaseType.SQLite:
                        // GetSchema("Tables") lists tables as a DataTable, and Select applies a
                        // DataTable filter expression, not SQL, to its Table_Name column. Select
                        // returns an empty array when nothing matches, so the length decides.
                        schema = conn.GetSchema("Tables").Select(string.Format("Table_Name LIKE '{0}%'", tablePrefix));
                        exist = schema != null && schema.Length > 0;
                        break;
                }
            }
            return exist;
        }

        #endregion

        #region Transactions

        /// <summary>
        /// Pairs a fresh provider command from the shared connection with the current type; each
        /// call gives a new Command that the caller disposes, as the using blocks in this class do.
        /// </summary>
        public Command CreateCommand()
        {
            return new Command(this.type, conn.CreateCommand());
        }

        /// <summary>
        /// Same as above but enlists the command in trans, which must come from BeginTransaction on
        /// this same connection.
        /// </summary>
        public Command CreateCommand(DbTransaction trans)
        {
            return new Command(this.type, conn.CreateCommand(), trans);
        }

        public DbTransaction BeginTransaction()
        {
            // Starts a transaction on the shared connection, which must already be open; commit or
            // rollback is left to the caller.
            return conn.BeginTransaction();
        }

        #endregion

        #region Create or Reset Database

        /// <summary>
        /// Create a fresh RenreNor database at the specified connection string
        /// </summary>
        /// <param name="dbType">the database type</param>
        /// <param name="dbPath">the database path when using SQLite</param>
        /// <param name="attemptCreation">If true, will try to create the file before connecting</param>
        /// <param name="dbHost">the database host</param>
        /// <param name="dbPort">the port used to connect to the database</param>
        /// <param name="dbUser">the database user</param>
        /// <param name="dbPass">the database user password</param>
        /// <param name="dbDatabase">the database name</param>
        /// <param name="dbTablePrefix">the database table prefix</param>
        /// <returns>true if the database was created properly, false otherwise</returns>
        public static bool InitializeDatabase(DatabaseType dbType, string dbPath, bool attemptCreation, string dbHost, int dbPort, string dbUser, string dbPass, string dbDatabase, string dbTablePrefix)
        {
            // attemptCreation matters only for SQLite. For the server engines the database named
            // by dbDatabase must already exist, since only tables are created below.
            if (attemptCreation)
            {
                // attempt to create the file
                if (dbType == DatabaseType.SQLite)
                {
                    try
                    {
                        // Missing parent directories are created first so that CreateFile has
                        // somewhere to write the file.
                        FileInfo fInfo = new FileInfo(dbPath);
                        if (!fInfo.Directory.Exists)
                        {
                            fInfo.Directory.Create();
                        }
                        if (fInfo.Exists)
                        {
                            // An existing file is refused with code 431 rather than overwritten;
                            // the next handler rethrows it so it is not wrapped as 430.
                            throw new RenreNorException(431, "Database file exists");
                        }
                        SQLiteConnection.CreateFile(dbPath);
                    }
                    catch (RenreNorException rEx)
                    {
                        throw rEx;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as an invalid path or no write access, becomes
                        // code 430 carrying the original message.
                        throw new RenreNorException(430, string.Format("Error #430: Could not create file: {0}", ex.Message));
                    }
                }
            }

            // db stays null if a constructor throws, which the finally block checks before
            // closing.
            Database db = null;
            bool success = false;

            try
            {
                if (dbType == DatabaseType.SQLite)
                {
                    // The three-argument constructor already opens the connection, so a bad path
                    // or login throws right here.
                    db = new Database(DatabaseType.SQLite, GetSQLiteConnectionString(dbPath), dbTablePrefix);
                }
                else
                {
                    db = new Database(dbType, GetConnectionString(dbType, dbHost, dbPort, dbUser, dbPass, dbDatabase), dbTablePrefix);
                }

                // Does nothing after the opening constructor because of OpenConnection's state
                // check.
                db.OpenConnection();
                // If any prefixed table is found, nothing is created: existing data is left as it
                // is and the call still reports success.
                if (!db.TablesExist())
                {
                    // All six groups are created, which also yields the bundles table and the two
                    // default template rows.
                    db.CreateTables(true, true, true, true, true, true);
                    success = true;
                }
                else
                {
                    success = true;
                }
            }
            catch
            {
                // Failures go back to the caller as exceptions rather than as a false result, so
                // every normal return carries true.
                throw;
            }
            finally
            {
                // Runs on success and on failure; an exception from Close is swallowed so it
                // cannot replace the exception already on its way out.
                if (db != null && db.Connected)
                {
                    try
                    {
                        db.CloseConnection();
                    }
                    catch
                    {
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Create tables used by RenreNor
        /// </summary>
        public void CreateTables(bool applications, bool elements, bool resources, bool resourceComments, bool users, bool templates)
        {
            // Each flag selects one group of tables, and the applications flag also creates
            // bundles. Statements run one at a time on a single reused command, so a failure stops
            // the remaining groups and the tables already created stay in place.
            if (conn == null)
                throw new InvalidOperationException(I18nUtils.GetString("UIStrings", "ConnectionNotInitialized"));

            // The connection is opened on demand, so this works after the configuration
            // constructor too.
            if (conn.State != ConnectionState.Open)
                OpenConnection();

            using (Command cmd = CreateCommand())
            {
                StringBuilder sb = new StringBuilder();
                // Each engine gets its own DDL. The MySQL branch uses IF NOT EXISTS and INSERT
                // IGNORE, so a rerun skips what exists. The SQL Server and SQLite branches use
                // plain CREATE TABLE, which errors when the table is already there.
                switch (type)
                {
                    case DatabaseType.MySQL:
                        if (applications)
                        {
                            // id is a ten-character key with no auto-numbering, so inserting code
                            // supplies it; in the sample data, languages holds a comma-separated
                            // list such as en-US,de-DE,zh-TW.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}applications` (
                                          `id` varchar(10) NOT NULL default '',
                                          `displayname` varchar(255) NOT NULL,
                                          `name` varchar(255) NOT NULL,
                                          `defaultlanguage` varchar(7) NOT NULL,
                                          `languages` text NOT NULL,
                                          PRIMARY KEY  (`id`)
                                        ) ENGINE=InnoDB DEFAULT CHARSET=utf8;", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            // The text is handed to the command before the builder is cleared,
                            // because the same builder is reused for the next statement.
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            // The composite unique key makes bundle names unique per application,
                            // so two applications may each have a bundle with the same name.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}bundles` (
                                          `id` varchar(10) NOT NULL,
                                          `name` varchar(255) NOT NULL,
                                          `application` varchar(10) NOT NULL,
                                          PRIMARY KEY  (`id`),
                                          UNIQUE KEY `unique_bundle` (`name`,`application`)
                                        ) ENGINE=InnoDB DEFAULT CHARSET=utf8;", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        if (elements)
                        {
                            // Each element name is unique within its application and bundle.
                            // resourceid may be NULL and refers to resources by value only, as no
                            // foreign key is declared.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}elements` (
                                          `id` int(11) NOT NULL auto_increment,
                                          `applicationid` varchar(10) NOT NULL,
                                          `bundle` varchar(10) NOT NULL,
                                          `elementname` varchar(255) NOT NULL,
                                          `resourceid` int(10) default NULL,
                                          `comment` text,
                                          PRIMARY KEY  (`id`),
                                          UNIQUE KEY `uniqueelement` (`applicationid`,`elementname`,`bundle`)
                                        ) ENGINE=InnoDB DEFAULT CHARSET=utf8", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        if (resources)
                        {
                            // One row per resource and language, keyed on both, so a resource's
                            // translations are spread over rows that GetCrosstabLanguageSql can
                            // pivot into columns.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}resources` (
                                          `resourceid` int(10) NOT NULL default '0',
                                          `language` varchar(10) NOT NULL,
                                          `datatype` varchar(255),
                                          `mimetype` varchar(255),
                                          `translation` text NOT NULL,
                                          `translatorcomment` text,
                                          PRIMARY KEY  (`resourceid`,`language`)
                                        ) ENGINE=InnoDB DEFAULT CHARSET=utf8;", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        if (resourceComments)
                        {
                            // At most one comment row per resourceid, regardless of language.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}resourcecomments` (
                                          `resourceid` int(10) NOT NULL,
                                          `comment` text,
                                          PRIMARY KEY  (`resourceid`)
                                        ) ENGINE=InnoDB DEFAULT CHARSET=utf8;", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        if (users)
                        {
                            // username is unique, and permissions falls back to 0 when an insert
                            // leaves it out.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}users` (
                                          `id` int(255) NOT NULL auto_increment,
                                          `username` varchar(255) NOT NULL,
                                          `password` varchar(255) NOT NULL,
                                          `email` text,
                                          `permissions` int(11) NOT NULL default '0',
                                          `allowedprojects` text,
                                          PRIMARY KEY  (`id`),
                                          UNIQUE KEY `unique_username` (`username`)
                                        ) ENGINE=InnoDB DEFAULT CHARSET=utf8;", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        if (templates)
                        {
                            // AUTO_INCREMENT=10 makes the first generated template id 10.
                            sb.Append(string.Format(@"CREATE TABLE IF NOT EXISTS `{0}templates` (
                                              `id` int(5) NOT NULL auto_increment,
                                              `name` varchar(255) NOT NULL,
                                              `filename` varchar(255) NOT NULL,
                                              `filestart` text NOT NULL,
                                              `line` varchar(255) NOT NULL,
                                              `fileend` text NOT NULL,
                                              PRIMARY KEY  (`id`),
                                              UNIQUE KEY `unique_name` (`name`)
                                            ) ENGINE=InnoDB AUTO_INCREMENT=10 DEFAULT CHARSET=utf8;", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            // Both default rows go in one multi-row INSERT IGNORE, and the unique
                            // name key makes a rerun skip them. They are appended after
                            // string.Format, so their {=...} placeholders stay literal text
                            // instead of being read as format items.
                            sb.Append(string.Format(@"INSERT IGNORE INTO `{0}templates` (`name`, `filename`, `filestart`, `line`, `fileend`) VALUES ", TablePrefix))
                                    .Append("('PHP Definitions', '{=LanguageCode}_{=Bundle}.php', '<?php', 'define(\"{=Element}\",\"{=Translation}\");', '?>'),\r\n");
                            // In this verbatim string each doubled quote becomes a single
                            // double-quote character in the SQL text.
                            sb.Append(@"                                                   ('PHP Array', '{=Bundle}_{=LanguageCode}.php', '<?php\r\n${=Bundle} = array(', '""{=Element}"" => ""{=Translation}"",', '); ?>');");
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case DatabaseType.SQLServer:
                        if (applications)
                        {
                            // In every SQL Server table below, only bounded columns take part in
                            // keys, since SQL Server does not accept nvarchar(max) or varchar(max)
                            // as an index key column.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}applications](
	                                        [id] [varchar](10) NOT NULL,
	                                        [displayname] [nvarchar](max) NOT NULL,
	                                        [name] [nvarchar](max) NOT NULL,
	                                        [defaultlanguage] [varchar](7) NOT NULL,
	                                        [languages] [varchar](max) NOT NULL
                                        CONSTRAINT [PK_{0}applications] PRIMARY KEY CLUSTERED ([id] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            // Bundle names are capped at 200 characters here, with the same
                            // per-application uniqueness as in the MySQL schema.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}bundles] (
                                            [id] [varchar](10) NOT NULL,
	                                        [name] [nvarchar](200) NOT NULL,
                                            [application] [varchar](10) NOT NULL,
                                        CONSTRAINT [PK_{0}bundle] PRIMARY KEY CLUSTERED ([id] ASC),
                                        CONSTRAINT [unique_{0}bundle] UNIQUE NONCLUSTERED ([name] ASC,[application] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (elements)
                        {
                            // IDENTITY(1,1) numbers element ids from 1. The unique constraint
                            // covers the same three columns as the MySQL key, listed in a
                            // different order.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}elements](
	                                        [id] [int] IDENTITY(1,1) NOT NULL,
	                                        [applicationid] [varchar](10) NOT NULL,
	                                        [bundle] [varchar](10) NOT NULL,
	                                        [elementname] [nvarchar](255) NOT NULL,
	                                        [resourceid] [int] NULL,
	                                        [comment] [nvarchar](max) NULL,
                                        CONSTRAINT [PK_{0}element] PRIMARY KEY CLUSTERED ([id] ASC),
                                        CONSTRAINT [ix_{0}uniqueelement] UNIQUE NONCLUSTERED ([applicationid] ASC,[bundle] ASC,[elementname] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (resources)
                        {
                            // Same composite key on resourceid and language as in the other
                            // engines.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}resources](
	                                        [resourceid] [int] NOT NULL,
	                                        [language] [varchar](10) NOT NULL,
                                            [datatype] [nvarchar](255),
                                            [mimetype] [nvarchar](255),
	                                        [translation] [nvarchar](max) NOT NULL,
                                            [translatorcomment] nvarchar(max) NULL,
                                        CONSTRAINT [PK_{0}resources] PRIMARY KEY CLUSTERED ([resourceid] ASC, [language] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (resourceComments)
                        {

                            // One optional comment per resource id.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}resourcecomments](
	                                        [resourceid] [int] NOT NULL,
	                                        [comment] [nvarchar](max) NULL,
                                        CONSTRAINT [PK_{0}resourcecomments] PRIMARY KEY CLUSTERED ([resourceid] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (users)
                        {
                            // permissions has no default here, so inserts must supply it; the
                            // MySQL and SQLite tables default it to 0.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}users](
	                                        [id] [int] IDENTITY(1,1) NOT NULL,
	                                        [username] [nvarchar](100) NOT NULL,
	                                        [password] [nvarchar](100) NOT NULL,
	                                        [email] [nvarchar](100) NULL,
	                                        [permissions] [int] NOT NULL,
	                                        [allowedprojects] [nvarchar](max) NULL,
                                        CONSTRAINT [PK_{0}users] PRIMARY KEY CLUSTERED ([id] ASC),
                                        CONSTRAINT [ix_{0}uniqueusername] UNIQUE NONCLUSTERED ([username] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (templates)
                        {
                            // IDENTITY(10,1) starts template ids at 10, as AUTO_INCREMENT=10 does
                            // on MySQL.
                            sb.Append(string.Format(@"CREATE TABLE [dbo].[{0}templates] (
                                              [id] [int] IDENTITY(10,1) NOT NULL,
                                              [name] [nvarchar](100) NOT NULL,
                                              [filename] [nvarchar](max) NOT NULL,
                                              [filestart] [nvarchar](max) NOT NULL,
                                              [line] [nvarchar](max) NOT NULL,
                                              [fileend] [nvarchar](max) NOT NULL,
                                        CONSTRAINT [PK_{0}templates] PRIMARY KEY CLUSTERED ([id] ASC),
                                        CONSTRAINT [ix_{0}templatename] UNIQUE NONCLUSTERED ([name] ASC))", tablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            // Both INSERT statements are sent as one batch; $ and {=...} are
                            // ordinary characters inside T-SQL string literals, so the
                            // placeholders are stored as written.
                            sb.Append(string.Format(@"INSERT INTO [dbo].[{0}templates] ([name], [filename], [filestart], [line], [fileend]) VALUES ", tablePrefix))
                                    .Append("('PHP Definitions', '{=LanguageCode}_{=Bundle}.php', '<?php', 'define(\"{=Element}\",\"{=Translation}\");', '?>');")
                                    .Append(string.Format(@"INSERT INTO [dbo].[{0}templates] ([name], [filename], [filestart], [line], [fileend]) VALUES ", tablePrefix))
                                    .Append(@"('PHP Array', '{=Bundle}_{=LanguageCode}.php', '<?php ${=Bundle} = array(', '""{=Element}"" => ""{=Translation}"",', '); ?>');");
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case DatabaseType.SQLite:
                        if (applications)
                        {
                            // SQLite accepts a length such as text(10) but does not check it, so
                            // the sizes in these SQLite tables are not limits.
                            sb.Append(string.Format(@"CREATE TABLE {0}applications (
                                          id text(10) PRIMARY KEY NOT NULL default '',
                                          displayname text(255) NOT NULL,
                                          name text(255) NOT NULL,
                                          defaultlanguage text(7) NOT NULL,
                                          languages text NOT NULL );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            sb.Append(string.Format(@"CREATE TABLE {0}bundles (
                                          id text(10) PRIMARY KEY NOT NULL,
                                          name text(255) NOT NULL,
                                          application text(10) NOT NULL,
                                          UNIQUE (name,application) );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (elements)
                        {
                            // INTEGER PRIMARY KEY AUTOINCREMENT makes id the rowid, and
                            // AUTOINCREMENT stops ids of deleted rows from being handed out again.
                            sb.Append(string.Format(@"CREATE TABLE {0}elements (
                                          id INTEGER PRIMARY KEY AUTOINCREMENT,
                                          applicationid text(10) NOT NULL,
                                          bundle text(10) NOT NULL,
                                          elementname text(255) NOT NULL,
                                          resourceid int(10) default NULL,
                                          comment text,
                                          UNIQUE (applicationid,elementname,bundle) );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (resources)
                        {
                            // resourceid defaults to 0 when omitted; the primary key spans
                            // resourceid and language.
                            sb.Append(string.Format(@"CREATE TABLE {0}resources (
                                          resourceid int(10) NOT NULL default '0',
                                          language text(10) NOT NULL,
                                          datatype text(255),
                                          mimetype text(255),
                                          translation text NOT NULL,
                                          translatorcomment text,
                                          PRIMARY KEY (resourceid,language) );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (resourceComments)
                        {
                            sb.Append(string.Format(@"CREATE TABLE {0}resourcecomments (
                                          resourceid int(10) PRIMARY KEY NOT NULL,
                                          comment text );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (users)
                        {
                            // username is declared UNIQUE inline rather than as a separate key.
                            sb.Append(string.Format(@"CREATE TABLE {0}users (
                                          id INTEGER PRIMARY KEY AUTOINCREMENT,
                                          username text(255) NOT NULL UNIQUE,
                                          password text(255) NOT NULL,
                                          email text,
                                          permissions int(11) NOT NULL default '0',
                                          allowedprojects text );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }

                        if (templates)
                        {
                            // No starting id is set, so the first template id in a new table is 1,
                            // not 10 as on the other engines.
                            sb.Append(string.Format(@"CREATE TABLE {0}templates (
                                          id INTEGER PRIMARY KEY AUTOINCREMENT,
                                          name text(255) NOT NULL UNIQUE,
                                          filename text(255) NOT NULL,
                                          filestart text NOT NULL,
                                          line text(255) NOT NULL,
                                          fileend text NOT NULL );", TablePrefix));
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            // The two default templates go in separate INSERT statements run on
                            // the same command.
                            sb.Append(string.Format(@"INSERT INTO {0}templates (name, filename, filestart, line, fileend) VALUES ", TablePrefix))
                            .Append("('PHP Definitions', '{=LanguageCode}_{=Bundle}.php', '<?php', 'define(\"{=Element}\",\"{=Translation}\");', '?>')");
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();

                            // Here the quotes around the placeholders are escaped C# characters
                            // rather than doubled verbatim quotes, giving the same stored text.
                            sb.Append(string.Format(@"INSERT INTO {0}templates (name, filename, filestart, line, fileend) VALUES ", TablePrefix))
                                .Append("('PHP Array', '{=Bundle}_{=LanguageCode}.php', '<?php ${=Bundle} = array(', '\"{=Element}\" => \"{=Translation}\",', '); ?>');");
                            cmd.CommandText = sb.ToString();
                            sb.Remove(0, sb.Length);
                            cmd.ExecuteNonQuery();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Drop tables used by RenreNor
        /// </summary>
        public void DropTables(bool applications, bool elements, bool resources, bool resourceComments, bool users, bool templates)
        {
            // Uses plain DROP TABLE for every engine, so a missing table makes ExecuteNonQuery
            // throw and the remaining drops are skipped.
            if (conn == null)
                throw new InvalidOperationException(I18nUtils.GetString("UIStrings", "ConnectionNotInitialized"));
            if (conn.State != ConnectionState.Open)
                OpenConnection();

            using (Command cmd = CreateCommand())
            {
                //if we are dropping the application table we need to drop the bundle table also
                if (applications)
                {
                    cmd.CommandText = "DROP TABLE " + tablePrefix + "applications;";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = "DROP TABLE " + tablePrefix + "bundles;";
                    cmd.ExecuteNonQuery();
                }
                if (elements)
                {
                    cmd.CommandText = "DROP TABLE " + tablePrefix + "elements";
                    cmd.ExecuteNonQuery();
                }
                if (resources)
                {
                    cmd.CommandText = "DROP TABLE " + tablePrefix + "resources";
                    cmd.ExecuteNonQuery();
                }
                if (resourceComments)
                {
                    cmd.CommandText = "DROP TABLE " + tablePrefix + "resourcecomments";
                    cmd.ExecuteNonQuery();
                }
                // Templates are dropped before users: the order follows these if blocks, not the
                // parameter order.
                if (templates)
                {
                    cmd.CommandText = "DROP TABLE " + tablePrefix + "templates";
                    cmd.ExecuteNonQuery();
                }
                if (users)
                {
                    cmd.CommandText = "DROP TABLE " + tablePrefix + "users";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Add a simple project that can be used to learn or test RenreNor
        /// </summary>
        public void AddDummyData()
        {
            // Inserts a fixed sample application with two bundles, six elements and five en-US
            // resource rows; the element pointing at resource 15005 gets no resources row. Each
            // engine guards against a second run in its own way.
            if (conn == null)
                throw new InvalidOperationException(I18nUtils.GetString("UIStrings", "ConnectionNotInitialized"));
            if (conn.State != ConnectionState.Open)
                OpenConnection();

            using (Command cmd = CreateCommand())
            {
                string[] sql;
                switch (InstanceType)
                {
                    case DatabaseType.MySQL:
                        // MySQL runs four statements, one per table, with INSERT IGNORE, so rows
                        // whose keys already exist are skipped. Elements get auto-numbered ids, so
                        // their duplicates are caught by the applicationid, elementname and bundle
                        // key.
                        sql = new string[] {
                            string.Format("INSERT IGNORE INTO `{0}applications` (id, displayname, name, defaultlanguage, languages) VALUES ('HJ1556', 'Sample App', 'sampleapp', 'en-US', 'en-US,de-DE,zh-TW');", TablePrefix),
                            string.Format("INSERT IGNORE INTO `{0}bundles` (id, name, application) VALUES ('L49181', 'bundle1', 'HJ1556'), ('L49270', 'bundle2', 'HJ1556');", TablePrefix),
                            string.Format(@"INSERT IGNORE INTO `{0}elements` (applicationid, bundle, elementname, resourceid) VALUES 
                                    ('HJ1556','L49181','TranslateMe',15000),('HJ1556','L49181','WinTitle',15002),('HJ1556','L49181','ImAnElement',15004),
                                    ('HJ1556','L49270','AboutRenreNor',15001),('HJ1556','L49270','CloseButtonText',15003),('HJ1556','L49270','HTMLEncodedLink',15005);", TablePrefix),
                            string.Format(@"INSERT IGNORE INTO `{0}resources` (resourceid, language, translation,translatorcomment) VALUES
                                            (15000,'en-US','Translate Me!',''),
	                                        (15001,'en-US','RenreNor allows you to translate literal strings then export them to different formats.',''),
	                                        (15002,'en-US','Translation Example',''),
	                                        (15003,'en-US','Close',''),
	                                        (15004,'en-US','Im a resource','');", TablePrefix)
                        };

                        foreach (string query in sql)
                        {
                            cmd.CommandText = query;
                            cmd.ExecuteNonQuery();
                        }
                        break;
                    case DatabaseType.SQLServer:
                        // The whole batch is skipped once the sample application id exists, so a
                        // second call inserts nothing; the rows go to the server in one round
                        // trip.
                        cmd.CommandText = string.Format(@"IF NOT EXISTS (SELECT * FROM {0}applications WHERE id = 'HJ1556')
                                                BEGIN
                                                INSERT INTO {0}applications (id, displayname, name, defaultlanguage, languages) VALUES ('HJ1556', 'Sample App', 'sampleapp', 'en-US', 'en-US,de-DE,zh-TW');
                                                INSERT INTO {0}bundles (id, name, application) VALUES ('L49181', 'bundle1', 'HJ1556');
                                                INSERT INTO {0}bundles (id, name, application) VALUES ('L49271', 'bundle2', 'HJ1556');

                                                INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49181','TranslateMe',15000);
                                                INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49271','AboutRenreNor',15001);
                                                INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49181','WinTitle',15002);
                                                INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49271','CloseButtonText',15003);
                                                INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49181','ImAnElement',15004);
                                                INSERT INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49271','HTMLEncodedLink',15005);

                                                INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15000,'en-US','Translate Me!','');
                                                INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15001,'en-US','RenreNor allows you to translate literal strings then export them to different formats.','');
                                                INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15002,'en-US','Translation Example','');
                                                INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15003,'en-US','Close','');
                                                INSERT INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15004,'en-US','Im a resource','');
                                                END", TablePrefix);
                        cmd.ExecuteNonQuery();
                        break;
                    case DatabaseType.SQLite:
                        // All statements go in one command text. INSERT OR IGNORE skips any row
                        // that would break a primary or unique key, so a rerun leaves existing
                        // rows as they are.
                        cmd.CommandText = string.Format(@"INSERT OR IGNORE INTO {0}applications (id, displayname, name, defaultlanguage, languages) VALUES ('HJ1556', 'Sample App', 'sampleapp', 'en-US', 'en-US,de-DE,zh-TW');
                                                            INSERT OR IGNORE INTO {0}bundles (id, name, application) VALUES ('L49181', 'bundle1', 'HJ1556');
                                                            INSERT OR IGNORE INTO {0}bundles (id, name, application) VALUES ('L49271', 'bundle2', 'HJ1556');

                                                            INSERT OR IGNORE INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49181','TranslateMe',15000);
                                                            INSERT OR IGNORE INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49271','AboutRenreNor',15001);
                                                            INSERT OR IGNORE INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49181','WinTitle',15002);
                                                            INSERT OR IGNORE INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49271','CloseButtonText',15003);
                                                            INSERT OR IGNORE INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49181','ImAnElement',15004);
                                                            INSERT OR IGNORE INTO {0}elements (applicationid, bundle, elementname, resourceid) VALUES ('HJ1556','L49271','HTMLEncodedLink',15005);

                                                            INSERT OR IGNORE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15000,'en-US','Translate Me!','');
                                                            INSERT OR IGNORE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15001,'en-US','RenreNor allows you to translate literal strings then export them to different formats.','');
                                                            INSERT OR IGNORE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15002,'en-US','Translation Example','');
                                                            INSERT OR IGNORE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15003,'en-US','Close','');
                                                            INSERT OR IGNORE INTO {0}resources (resourceid, language, translation, translatorcomment) VALUES (15004,'en-US','Im a resource','');",
                            TablePrefix);
                        cmd.ExecuteNonQuery();
                        break;
                }
            }
        }

        #endregion

        #region SQL Helpers

        /// <summary>
        /// Creates an IN clause containing the passed values as quoted literals
        /// </summary>
        /// <param name="fieldName">the fieldName to use in the query</param>
        /// <param name="values">the values that should be in the clause</param>
        /// <param name="useAnd">if true, the clause is prefixed with AND</param>
        /// <returns></returns>
        public string GenerateInClause(string fieldName, ICollection<string> values, bool useAnd)
        {
            // An empty collection yields an empty string rather than an empty IN(), so callers can
            // append the result without checking.
            if (values.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                List<string> escaped = new List<string>();
                foreach (string value in values)
                {
                    // Each value is escaped so a quote inside it cannot end the literal early;
                    // EscapeLiteral returns null for a null value.
                    escaped.Add(EscapeLiteral(value));
                }
                // With values en-US and de-DE, field language and useAnd true, the result is " AND
                // language IN('en-US', 'de-DE')". The separator closes one quote and opens the
                // next, and the surrounding (' and ') supply the first and last quotes.
                StringBuilder sb = new StringBuilder(useAnd ? " AND " : " ");
                sb.Append(fieldName).Append(" IN('").Append(Utils.Implode(escaped, "', '", false)).Append("')");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Creates the section of a query that generates the language columns
        /// </summary>
        /// <param name="languages">the languages to query</param>
        public string GetCrosstabLanguageSql(IEnumerable<string> languages)
        {
            // Builds one aggregate column per language. In a query grouped by resource over rows
            // with language and translation columns, the IF or CASE yields the translation only on
            // that language's row and NULL elsewhere, so MAX returns that one translation.
            StringBuilder sb = new StringBuilder();
            string partialQuery = null;
            switch (InstanceType)
            {
                case DatabaseType.MySQL:
                    // MySQL uses its IF function; SQL Server and SQLite share the standard CASE
                    // form.
                    partialQuery = "MAX(IF(language='{0}',translation,null)) AS '{0}',";
                    break;
                case DatabaseType.SQLServer:
                case DatabaseType.SQLite:
                    partialQuery = "MAX(CASE WHEN language = '{0}' THEN translation ELSE NULL END) AS '{0}',";
                    break;
            }
            foreach (string lang in languages)
            {
                // For en-US and de-DE on SQLite this builds MAX(CASE WHEN language = 'en-US' THEN
                // translation ELSE NULL END) AS 'en-US', then the de-DE column, each ending in a
                // comma. The escaped code serves both in the comparison and as the column alias.
                sb.AppendFormat(partialQuery, EscapeLiteral(lang));
            }
            //remove the trailing comma
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        /// <summary>
        /// Escapes a value so it can be placed inside a quoted SQL string literal
        /// </summary>
        private string EscapeLiteral(string value)
        {
            // A null value is returned as null. Otherwise each single quote is doubled, the
            // standard way to write it inside a quoted SQL literal, so it's becomes it''s.
            if (value == null)
                return null;
            // MySQL by default also reads backslash as an escape character inside literals, so
            // backslashes are doubled first: a\b becomes a\\b before the quote step.
            if (type == DatabaseType.MySQL)
                value = value.Replace("\\", "\\\\");
            return value.Replace("'", "''");
        }

        #endregion

        #region Static Helper Methods

        /// <summary>
        /// Builds from explicit values the same MySQL and SQL Server strings the configuration
        /// constructor builds; any other type, SQLite included, gets an empty string and needs
        /// GetSQLiteConnectionString instead.
        /// </summary>
        public static string GetConnectionString(DatabaseType type, string host, int port, string user, string pass, string database)
        {
            switch (type)
            {
                case DatabaseType.MySQL:
                    // For example, host dbhost, port 3306, database app, user u and password p
                    // give Server=dbhost;Port=3306;Database=app;User=u;Password=p;charset=utf8.
                    return String.Format("Server={0};Port={1};Database={2};User={3};Password={4};charset=utf8", host, port, database, user, pass);
                case DatabaseType.SQLServer:
                    return string.Format("Data Source={0},{1};Initial Catalog={2};User Id={3};Password={4};", host, port, database, user, pass);
            }
            return string.Empty;
        }

        public static string GetSQLiteConnectionString(string dbPath)
        {
            // Only the file path is set, so every other connection option keeps the provider's
            // default.
            return string.Format("Data Source={0}", dbPath);
        }

        #endregion
    }
}
