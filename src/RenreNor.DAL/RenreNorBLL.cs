using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RenreNor.DAL {
    /// <summary>
    /// Rules applied to the data that RenreNorDAL returns
    /// </summary>
    public class RenreNorBLL {
        /// <summary>
        /// Finds the languages in which the resources of a table disagree
        /// </summary>
        /// <param name="table">one row per resource, with one column per language code</param>
        /// <param name="firstLanguageColumn">index of the first language column; every later column is a language too</param>
        /// <returns>the codes of the languages with more than one distinct non-empty translation</returns>
        public static IEnumerable<string> DoResourcesConflict(DataTable table, int firstLanguageColumn) {
            List<string> conflicts = new List<string>();
            for(int i = firstLanguageColumn; i < table.Columns.Count; i++) {
                DataColumn column = table.Columns[i];
                // DBNull gives an empty string, so a missing translation never conflicts.
                if(table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).Where(text => text.Length > 0).Distinct().Count() > 1)
                    conflicts.Add(column.ColumnName);
            }
            return conflicts;
        }
    }
}
