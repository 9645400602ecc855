/*
 * A user template for generating resource files: the file name, the text written at the start,
 * the line written once per element and the text written at the end, each of which may hold
 * {=...} tags. An ID above zero means the template is stored in the database.
 */
using System.ComponentModel;

namespace RenreNor.Core
{
    /// <summary>
    /// Implements INotifyPropertyChanged so a view bound to a template refreshes when any of its
    /// six properties is set. Each setter raises the event with the property's name, even when the
    /// new value equals the old one.
    /// </summary>
    public class RBTemplate : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private string fileName;
        private string fileStart;
        private string fileLine;
        private string fileEnd;

        public int ID
        {
            get { return this.id; }
            set
            {
                this.id = value;
                OnPropertyChanged("ID");
            }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                OnPropertyChanged("Name");
            }
        }

        public string FileName
        {
            get { return this.fileName; }
            set
            {
                this.fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string FileStart
        {
            get { return this.fileStart; }
            set
            {
                this.fileStart = value;
                OnPropertyChanged("FileStart");
            }
        }

        public string FileLine
        {
            get { return this.fileLine; }
            set
            {
                this.fileLine = value;
                OnPropertyChanged("FileLine");
            }
        }

        public string FileEnd
        {
            get { return this.fileEnd; }
            set
            {
                this.fileEnd = value;
                OnPropertyChanged("FileEnd");
            }
        }

        /// <summary>
        /// A new, unsaved template: ID -1 is not above zero, and every text starts empty rather
        /// than null.
        /// </summary>
        public RBTemplate() : this(-1, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Takes fileEnd before fileLine, unlike the property order, so callers must pass the end
        /// text fifth and the per-element line sixth. Fields are set directly, so no
        /// PropertyChanged is raised.
        /// </summary>
        public RBTemplate(int id, string name, string fileName, string fileStart, string fileEnd, string fileLine)
        {
            this.id = id;
            this.name = name;
            this.fileName = fileName;
            this.fileStart = fileStart;
            this.fileEnd = fileEnd;
            this.fileLine = fileLine;
        }

        /// <summary>
        /// The copy keeps the same ID, so it still refers to the same stored template. It has no
        /// PropertyChanged subscribers, so edits to it reach no view bound to the original.
        /// </summary>
        public RBTemplate Clone()
        {
            return new RBTemplate(this.ID, this.Name, this.FileName, this.FileStart, this.FileEnd, this.FileLine);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed.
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
