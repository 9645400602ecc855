/*
 * A resource: one text shared by any number of elements, held as a translation per language
 * code, with the resource's own comment.
 */
using System.Collections.Generic;

namespace RenreNor.Core
{
    public class RBResource
    {
        protected int id;
        protected string comment;
        private Dictionary<string, RBTranslation> translations = new Dictionary<string, RBTranslation>();

        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public string Comment
        {
            get { return this.comment; }
            set { this.comment = value; }
        }

        public Dictionary<string, RBTranslation> Translations
        {
            get { return this.translations; }
        }

        public RBResource()
        {
            this.id = -1;
            this.comment = string.Empty;
        }

        public RBResource(int id, string comment)
        {
            this.id = id;
            this.comment = comment;
        }
    }
}
