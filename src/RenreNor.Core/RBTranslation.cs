/*
 * One text of a resource in one language, with the translator's comment. Every setter raises
 * PropertyChanged so a bound editor follows it.
 */
using System.ComponentModel;

namespace RenreNor.Core
{
    public class RBTranslation : INotifyPropertyChanged
    {
        private string languageCode;
        private string translation;
        private string comment;

        /// <summary>
        /// Changing the code here does not move this translation to another key of a dictionary
        /// that already holds it.
        /// </summary>
        public string LanguageCode
        {
            get { return this.languageCode; }
            set
            {
                this.languageCode = value;
                OnPropertyChanged("LanguageCode");
            }
        }

        public string Translation
        {
            get { return this.translation; }
            set
            {
                this.translation = value;
                OnPropertyChanged("Translation");
            }
        }

        public string Comment
        {
            get { return this.comment; }
            set
            {
                this.comment = value;
                OnPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Sets the fields directly, so building a translation raises no PropertyChanged.
        /// </summary>
        public RBTranslation(string languageCode, string translation, string comment)
        {
            this.languageCode = languageCode;
            this.translation = translation;
            this.comment = comment;
        }

        /// <summary>
        /// A separate instance with the same language code, text and comment but no subscribers, so
        /// it can be edited without the change reaching handlers of the original.
        /// </summary>
        public RBTranslation Clone()
        {
            return new RBTranslation(this.LanguageCode, this.Translation, this.Comment);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is subscribed; the name passed lets a binding
        /// refresh just that property.
        /// </summary>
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
