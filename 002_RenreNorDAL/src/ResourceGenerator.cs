using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using RenreNor.Core;

namespace RenreNor.DAL
{
    /// <summary>
    /// Writes what the database holds to files: resource files for the programs being translated,
    /// the exports and the completion summaries. Reads through RenreNorDAL.
    /// </summary>
    public static class ResourceGenerator
    {
    }
}
