using System;
using System.Data;
using System.Data.Common;

namespace RenreNor.DAL
{
	/// <summary>
	/// This class uses the Bridge design pattern to abstract away all database-type-specific
	/// SQL commands. This makes it easier to support any system we like. It just has to
	/// implement the DbCommand class.
	/// </summary>
	public class Command : IDisposable
	{
		public DbCommand InnerCommand
		{
			get; set;
		}

		public DatabaseType DBType
		{
			get; set;
		}

		public DbParameterCollection Parameters
		{
			get
			{
				return this.InnerCommand.Parameters;
			}
		}

		public string CommandText
		{
			get
			{
				return this.InnerCommand.CommandText;
			}

			set
			{
				this.InnerCommand.CommandText = value;
			}
		}

		public DbTransaction Transaction
		{
			get
			{
				return this.InnerCommand.Transaction;
			}

			set
			{
				this.InnerCommand.Transaction = value;
			}
		}

		/// <summary>
		/// Public constructor for a command.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="cmd"></param>
		public Command(DatabaseType type, DbCommand cmd)
		{
			this.DBType = type;
			this.InnerCommand = cmd;
		}

		/// <summary>
		/// Binds the command to a transaction at creation; every command run inside one transaction
		/// needs this.
		/// </summary>
		public Command(DatabaseType type, DbCommand cmd, DbTransaction trans)
			: this(type, cmd)
		{
			this.Transaction = trans;
		}

		/// <summary>
		/// Add a new parameter with a specified value, using the parameter collection of the underlying database type.
		/// </summary>
		/// <param name="name">Name of the parameter.</param>
		/// <param name="value">Value of the parameter, as an object.</param>
		public void AddParameterWithValue(string name, object value)
		{
			// AddWithValue exists only on the concrete provider collections, so the inner command
			// is cast by DBType. A DBType that does not match the inner command type makes the
			// cast null and throws here.
			switch (this.DBType)
			{
				case DatabaseType.MySQL:
					(this.InnerCommand as MySql.Data.MySqlClient.MySqlCommand).Parameters.AddWithValue(name, value);
					break;

				case DatabaseType.SQLServer:
					(this.InnerCommand as System.Data.SqlClient.SqlCommand).Parameters.AddWithValue(name, value);
					break;

				case DatabaseType.SQLite:
					(this.InnerCommand as System.Data.SQLite.SQLiteCommand).Parameters.AddWithValue(name, value);
					break;

				// An unknown database type adds no parameter, so a later Parameters[name] lookup
				// fails.
				default:
					break;
			}
		}

		/// <summary>
		/// Create a data reader from this command object
		/// </summary>
		/// <returns>DbDataReader</returns>
		public DbDataReader ExecuteReader()
		{
			return this.InnerCommand.ExecuteReader();
		}

		/// <summary>
		/// Create a data reader with a specific type.
		/// </summary>
		/// <param name="behaviour">Database command behaviour</param>
		/// <returns>DbDataReader</returns>
		public DbDataReader ExecuteReader(CommandBehavior behaviour)
		{
			return this.InnerCommand.ExecuteReader(behaviour);
		}

		/// <summary>
		/// Run a scalar query.
		/// </summary>
		/// <returns>Object representing the single value of the query</returns>
		public object ExecuteScalar()
		{
			return this.InnerCommand.ExecuteScalar();
		}

		/// <summary>
		/// Run the query associated with this object.
		/// </summary>
		public int ExecuteNonQuery()
		{
			return this.InnerCommand.ExecuteNonQuery();
		}

		public void Dispose()
		{
			// Disposing the wrapper disposes the inner command; the connection and transaction are
			// not touched.
			this.InnerCommand.Dispose();
		}
	}
}
