#region Using Directives

using RenreNor.Core.EnumBinder;

#endregion Using Directives

namespace RenreNor.DAL
{
    /// <summary>
    /// List of available database types.
    /// </summary>
    public enum DatabaseType
    {
        /// <summary>
        /// MySQL
        /// </summary>
        [EnumDescription("MySQL")]
        MySQL = 0,

        /// <summary>
        /// MS SQL Server
        /// </summary>
        [EnumDescription("MS SQL Server")]
        SQLServer = 1,

        /// <summary>
        /// SQLite
        /// </summary>
        SQLite = 2,
    }
}
