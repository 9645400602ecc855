/*
 * Wraps a resource so that its translations sit in an observable dictionary kept in language-name
 * key order, for code that listens through INotifyPropertyChanged. Instances are built empty, from
 * an id and comment, or from an existing RBResource. Clone and ToRBResource both copy the id and
 * comment and call Clone on each translation.
 */
using System.Collections.Generic;
using RenreNor.Core;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenreNor.Express
{
    public class ObservableResource : RBResource, INotifyPropertyChanged
    {

        /// <summary>
        /// This hides the base class's Translations, so code holding the object as an RBResource
        /// sees the base member, not this dictionary; ToRBResource builds a plain resource with
        /// these translations.
        /// </summary>
        private ObservableSortedDictionary<string, RBTranslation> translations;
        private PropertyChangedEventHandler propertyChanged;

        public new ObservableSortedDictionary<string, RBTranslation> Translations
        {
            get { return translations; }
            // Only assigning a whole new dictionary raises the event, and it does so even when the
            // same instance is assigned again.
            set { translations = value; OnPropertyChanged("Translations"); }
        }

        public ObservableResource()
        {
            id = -1;
            comment = string.Empty;
            // The comparer runs in Keys mode, so entries stay sorted by their language-name keys.
            translations = new ObservableSortedDictionary<string, RBTranslation>( new RenreNor.Core.Comparers.LanguageNameDictionaryComparer( RenreNor.Core.Comparers.LanguageNameDictionaryComparer.CompareMode.Keys ) );
        }

        public ObservableResource( RBResource resource )
        {
            this.id = resource.ID;
            this.comment = resource.Comment;
            translations = new ObservableSortedDictionary<string, RBTranslation>( new RenreNor.Core.Comparers.LanguageNameDictionaryComparer( RenreNor.Core.Comparers.LanguageNameDictionaryComparer.CompareMode.Keys ) );

            foreach( KeyValuePair<string, RBTranslation> tran in resource.Translations )
            {
                translations.Add( tran.Key, tran.Value );
            }
        }

        /// <summary>
        /// Chaining to the parameterless constructor creates the sorted dictionary before the id
        /// and comment are set.
        /// </summary>
        public ObservableResource( int id, string comment ):this()
        {
            this.id = id;
            this.comment = comment;
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
            // cannot lose a handler.
            [MethodImpl( MethodImplOptions.Synchronized )]
            add
            {
                propertyChanged += value;
            }
            [MethodImpl( MethodImplOptions.Synchronized )]
            remove
            {
                propertyChanged -= value;
            }
        }

        protected virtual void OnPropertyChanged( string strPropertyName )
        {
            // With no subscribers the delegate is null, so the check skips raising the event.
            if( propertyChanged != null )
                propertyChanged( this, new PropertyChangedEventArgs( strPropertyName ) );
        }

        public ObservableResource Clone()
        {
            var clone = new ObservableResource() { Comment = this.Comment, ID = this.ID };

            foreach( var translation in this.Translations )
            {
                // Clone gives the copy its own sorted dictionary, and each translation is added
                // through its Clone method.
                clone.Translations.Add( translation.Key, translation.Value.Clone() );
            }

            return clone;
        }

        public RBResource ToRBResource()
        {
            var resource = new RBResource() { Comment = this.Comment, ID = this.ID };

            foreach( var translation in this.Translations )
            {
                resource.Translations.Add( translation.Key, translation.Value.Clone() );
            }

            return resource;
        }
    }
}
