/*
 * An RBApplication for the windows: made empty or from an application the DAL read, and cloned
 * as an ObservableApplication, so an edited copy keeps its type.
 */
using System.Collections.Generic;
using RenreNor.Core;

namespace RenreNor.Express
{
    public class ObservableApplication : RBApplication
    {
        public ObservableApplication()
            : base()
        {
        }

        /// <summary>
        /// Shares the languages list and bundles with the source, as RBApplication.Clone does.
        /// </summary>
        public ObservableApplication(RBApplication application)
            : base()
        {
            this.ID = application.ID;
            this.ApplicationName = application.ApplicationName;
            this.DisplayName = application.DisplayName;
            this.DefaultLanguage = application.DefaultLanguage;
            this.Languages = application.Languages;
            this.Bundles = application.Bundles;
        }

        /// <summary>
        /// The clone gets its own languages list, so languages changed in an editor that is then
        /// cancelled stay off the source.
        /// </summary>
        public new ObservableApplication Clone()
        {
            ObservableApplication clone = new ObservableApplication(this);
            clone.Languages = new List<string>(this.Languages);
            return clone;
        }
    }
}
