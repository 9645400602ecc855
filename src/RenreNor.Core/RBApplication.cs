/*
 * Describes one application: its ID, internal and display names, default language, supported
 * languages and named bundles. Every property setter raises PropertyChanged with that property's
 * name, including the assignments made inside the constructors. An instance can start empty with a
 * fresh generated ID, start from a display name, or be filled from the current row of a database
 * reader. Bundles always start empty and are never loaded from the row. Instances sort by
 * DisplayName through CompareTo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using RenreNor.Core.Comparers;
using System.Data.Common;

namespace RenreNor.Core
{
    public class RBApplication : INotifyPropertyChanged, IComparable
    {
        protected string id;
        protected string applicationName;
        protected string displayName;
        protected string defaultLanguage;
        protected List<string> languages;

        /// <summary>
        /// The constructors always build this with a DictionaryValueComparer and a
        /// StringEqualityComparer.
        /// </summary>
        protected ValueSortedDictionary<string, string> bundles;

        public string ID
        {
            get { return this.id; }
            set 
            { 
                this.id = value;
                OnPropertyChanged("ID");
            }
        }
        public string ApplicationName
        {
            get { return this.applicationName; }
            set 
            { 
                this.applicationName = value;
                OnPropertyChanged("ApplicationName");
            }
        }
        public string DisplayName
        {
            get { return this.displayName; }
            set 
            { 
                this.displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }
        public string DefaultLanguage
        {
            get { return this.defaultLanguage; }
            set 
            { 
                this.defaultLanguage = value;
                OnPropertyChanged("DefaultLanguage");
            }
        }
        public List<string> Languages
        {
            get { return this.languages; }
            set 
            { 
                this.languages = value;
                OnPropertyChanged("Languages");
            }
        }

        public ValueSortedDictionary<string, string> Bundles
        {
            get { return this.bundles; }
            set 
            { 
                this.bundles = value;
                OnPropertyChanged("Bundles");
            }
        }

        public RBApplication()
        {
            // Each new instance gets a fresh ID from Utils.GenID. Clone then overwrites it with
            // the source's ID.
            this.ID = Utils.GenID(true);
            this.ApplicationName = string.Empty;
            this.DisplayName = string.Empty;
            this.DefaultLanguage = string.Empty;
            this.Languages = new List<string>();
            this.Bundles = new ValueSortedDictionary<string, string>(new DictionaryValueComparer(), new StringEqualityComparer());
        }

        public RBApplication(string displayName) : this()
        {
            this.DisplayName = displayName;
        }
        
        /// <summary>
        /// This constructor does not chain to the parameterless one, so it sets every field itself
        /// from the row the reader is currently positioned on.
        /// </summary>
        public RBApplication(DbDataReader reader)
        {
            // Only the column count is checked here. The column names used below are not checked.
            if (reader.FieldCount < 5)
                throw new ArgumentException("Reader must contain all fields");

            // A NULL column arrives as DBNull, whose ToString gives an empty string.
            this.ID = reader["id"].ToString();
            this.ApplicationName = reader["name"].ToString();
            this.DisplayName = reader["displayname"].ToString();
            this.DefaultLanguage = reader["defaultlanguage"].ToString();
            // For example, "en,fr,,de" becomes [en, fr, de], and an empty column gives an empty
            // list. Spaces are kept, so "en, fr" yields "en" and " fr".
            this.Languages = new List<string>(reader["languages"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            this.Bundles = new ValueSortedDictionary<string, string>(new DictionaryValueComparer(), new StringEqualityComparer());
        }

        public RBApplication Clone()
        {
            // The new instance reuses the same Languages list and Bundles dictionary, so a change
            // made through either instance shows in both.
            return new RBApplication()
            {
                ID = this.ID,
                ApplicationName = this.ApplicationName,
                DisplayName = this.DisplayName,
                DefaultLanguage = this.DefaultLanguage,
                Languages = this.Languages,
                Bundles = this.Bundles,
            };
        }

        public int CompareTo(object obj)
        {
            // Null or any non-RBApplication counts as smaller, so this instance sorts after it.
            if (obj == null || !(obj is RBApplication))
                return 1;
            // This uses culture-sensitive string comparison. A null DisplayName on this instance
            // throws, while a null on the other instance sorts first.
            return this.DisplayName.CompareTo((obj as RBApplication).DisplayName);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string strPropertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }

        #endregion
    }
}
