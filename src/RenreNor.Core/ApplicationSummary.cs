using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace RenreNor.Core
{
    /// <summary>
    /// A summary of the translations for the given <see cref="ProjectLanguageData"/>.
    /// </summary>
    [Serializable]
    [XmlRoot]
    public class ApplicationSummary
    {
        public ApplicationSummary()
        {
            this.Bundles = new List<string>();
            this.CompletionMap = new List<LanguageCompletion>();
        }

        public ApplicationSummary(string displayName) : this()
        {
            this.DisplayName = displayName;
        }

        #region Properties
        /// <summary>
        /// Gets or sets the internal name given to this application.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the full name given to this application.
        /// </summary>
        /// <value>The name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets the number of translatable elements in the application.
        /// </summary>
        /// <value>The total elements.</value>
        public int TotalElements { get; set; }

        /// <summary>
        /// Gets the bundles of the application, each with its number of elements.
        /// </summary>
        public List<string> Bundles { get; set; }

        /// <summary>
        /// Gets the map of <see cref="CultureInfo"/>s to the number of translatable
        /// strings that each culture has.
        /// </summary>
        /// <value>The completion map.</value>
        [XmlArray]
        public List<LanguageCompletion> CompletionMap { get; set; }

        #endregion

        #region Nested type: LanguageCompletion

        /// <summary>
        /// The number of translated strings a <see cref="CultureInfo" /> has for this
        /// <see cref="ApplicationSummary" />.
        /// </summary>
        [XmlRoot]
        public class LanguageCompletion
        {
            public LanguageCompletion()
            {
            }

            public LanguageCompletion(CultureInfo culture, string image, int numTranslations)
            {
                this.Culture = culture;
                this.Image = image;
                this.NumTranslations = numTranslations;
            }

            #region Properties

            /// <summary>
            /// Gets or sets the culture with these statistics..
            /// </summary>
            /// <value>The culture.</value>
            public CultureInfo Culture { get; set; }

            /// <summary>
            /// Gets or sets the number of translated strings that the culture has.
            /// </summary>
            /// <value>The translations.</value>
            public int NumTranslations { get; set; }

            /// <summary>
            /// Gets or sets the name of the culture's flag image (its ISO 3166 region code).
            /// </summary>
            public string Image { get; set; }

            #endregion
        }

        #endregion

        #region Nested type: SummaryColumn

        /// <summary>
        /// A column to produce on a summary.
        /// </summary>
        public class SummaryColumn
        {
            #region Properties

            /// <summary>
            /// Gets or sets the content for the column. You may use the following specifiers:
            /// <ul>
            /// <li>%EnglishName%</li>
            /// <li>%Code%</li>
            /// <li>%NumTranslations%</li>
            /// </ul>
            /// </summary>
            /// <value>The content.</value>
            public string Content { get; set; }

            /// <summary>
            /// Gets or sets the header for the column.
            /// </summary>
            /// <value>The header.</value>
            public string Header { get; set; }

            #endregion
        }

        #endregion
    }
}
