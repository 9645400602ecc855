/*
 * A bundle as WinAddApplication edits it: its changes are only recorded in Mode and applied to the
 * database when the application is saved. A new bundle gets its ID when it is made, so it can be
 * keyed by ID before it is stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenreNor.Core;

namespace RenreNor.Express
{
    public class ChangeableBundle
    {
        public enum ChangeMode
        {
            None,
            Add,
            Edit,
            Delete
        }

        public string ID { get; private set; }
        public string Name { get; set; }
        public ChangeMode Mode { get; set; }

        public ChangeableBundle()
            : this(Utils.GenID(true), string.Empty)
        {
        }

        /// <summary>
        /// A bundle already stored, unchanged so far.
        /// </summary>
        public ChangeableBundle(string id, string name)
        {
            this.ID = id;
            this.Name = name;
            this.Mode = ChangeMode.None;
        }

        /// <summary>
        /// Orders dictionary entries whose values are bundles by name, ignoring case.
        /// </summary>
        public class BundleNameComparer : IComparer<DictionaryEntry>
        {
            public int Compare(DictionaryEntry x, DictionaryEntry y)
            {
                return StringComparer.CurrentCultureIgnoreCase.Compare(((ChangeableBundle)x.Value).Name, ((ChangeableBundle)y.Value).Name);
            }
        }

        /// <summary>
        /// Matches the keys of a dictionary of bundles, the bundle IDs, exactly.
        /// </summary>
        public class BundleNameEqualityComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return string.Equals(x, y, StringComparison.Ordinal);
            }

            public int GetHashCode(string obj)
            {
                return StringComparer.Ordinal.GetHashCode(obj);
            }
        }
    }
}
