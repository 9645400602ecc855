/*
 * Values shared by the libraries and the program: the resource and data formats, the patterns
 * used to clean input, and the build's version and date.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using RenreNor.Core.EnumBinder;

namespace RenreNor.Core
{
    public static class Constants
    {
        /// <summary>
        /// Matches one character outside printable ASCII, which Java properties files write as
        /// \uXXXX.
        /// </summary>
        public static readonly Regex UnicodeEscapeRegex = new Regex(@"[^\u0020-\u007E]");

        /// <summary>
        /// Matches the characters that have a meaning inside a quoted LIKE filter expression.
        /// </summary>
        public static readonly Regex FilterRegex = new Regex(@"[\[\]\*%']");

        /// <summary>
        /// The time the core library was linked.
        /// </summary>
        public static readonly DateTime BuildDate = Utils.RetrieveLinkerTimestamp();

        public static Version GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// The resource formats that are generated.
        /// </summary>
        public enum ResourceType
        {
            [EnumDescription("Firefox")]
            JavaScript,
            [EnumDescription("Java properties")]
            Java,
            [EnumDescription(".NET")]
            DotNet,
            [EnumDescription(".NET WPF")]
            DotNetWPF,
            [EnumDescription("GNU gettext")]
            PO
        }

        /// <summary>
        /// Import and export formats. The export names come first, so that an ignore-case parse
        /// of "xml" finds xml.
        /// </summary>
        public enum DataType
        {
            xml,
            excel,
            rbt,
            XML,
            XMLSpreadsheet,
            Properties,
            Resx,
            GnuPo,
            TranslationDb
        }
    }
}
