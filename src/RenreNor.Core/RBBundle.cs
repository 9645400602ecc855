/*
 * A bundle: a named group of elements of one application, such as one resource file.
 */
using System.Data.Common;

namespace RenreNor.Core
{
    public class RBBundle
    {
        public string BundleID { get; set; }
        public string Name { get; set; }
        public string ApplicationID { get; set; }

        public RBBundle(string applicationId, string id, string name)
        {
            this.ApplicationID = applicationId;
            this.BundleID = id;
            this.Name = name;
        }

        /// <summary>
        /// Fills the bundle from the current row of a reader over the bundles table.
        /// </summary>
        public RBBundle(DbDataReader reader)
            : this(reader["application"].ToString(), reader["id"].ToString(), reader["name"].ToString())
        {
        }
    }
}
