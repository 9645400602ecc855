using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;
using System.Data.SqlClient;
using System.Data.SQLite;

namespace RenreNor.DAL
{
    /// <summary>
    /// Represents a set of data commands and a database connection that are used to fill DataSet and a DataTable.
    /// </summary>
    public class DataAdapter
    {
        /// <summary>
        /// A private variable which hold the reference of an instance of Command.
        /// </summary>
        private Command cmd = null;
        /// <summary>
        /// A private variable which hold the reference of an instance of System.Data.Common.DbDataAdapter.
        /// </summary>
        private System.Data.Common.DbDataAdapter adapter;

        /// <summary>
        /// Constructor of the DataAdapter.
        /// </summary>
        /// <param name="cmd">An instance of Command</param>
        public DataAdapter(Command cmd)
        {
            this.cmd = cmd;
            // The adapter type must match DBType, because each provider's adapter only accepts its
            // own command class. If InnerCommand is not that class, "as" yields null and the
            // adapter is built with no select command.
            switch (cmd.DBType)
            {
                case DatabaseType.MySQL:
                    adapter = new MySqlDataAdapter(cmd.InnerCommand as MySqlCommand);
                    break;
                case DatabaseType.SQLServer:
                    adapter = new SqlDataAdapter(cmd.InnerCommand as SqlCommand);
                    break;
                case DatabaseType.SQLite:
                    adapter = new SQLiteDataAdapter(cmd.InnerCommand as SQLiteCommand);
                    break;
                // For any other DBType no adapter is created, so adapter stays null.
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds or refreshes rows in the DataSet to match those in the data source using the DataSet name, and creates a DataTable named "Table".
        /// </summary>
        /// <param name="ds">A DataSet to fill with records and, if necessary, schema.</param>
        public void Fill(DataSet ds)
        {
            // DbDataAdapter opens the command's connection if it is closed and closes it again
            // afterwards; a connection that was already open is left open.
            this.adapter.Fill(ds);
        }

        /// <summary>
        /// Adds or refreshes rows in the DataTable to match those in the data source.
        /// </summary>
        /// <param name="dt">The DataTable child object to fill.</param>
        public void Fill(DataTable dt)
        {
            this.adapter.Fill(dt);
        }
    }
}
