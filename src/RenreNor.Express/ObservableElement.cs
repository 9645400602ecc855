/*
 * An RBElement that raises property-change notifications and keeps its resource as an
 * ObservableResource, so WPF bindings can follow it. Both constructors start with an empty
 * ObservableResource, so Resource begins as a non-null value. Clone copies the element into
 * another ObservableElement, cloning its resource through ObservableResource.Clone. ToRBElement
 * turns the element back into a plain RBElement, converting the resource with ToRBResource.
 */
using System.ComponentModel;
using RenreNor.Core;

namespace RenreNor.Express
{
    public class ObservableElement : RBElement, INotifyPropertyChanged
    {
        ObservableResource resource;
        /// <summary>
        /// This hides the base Resource property instead of overriding it. Code that holds the
        /// object as an RBElement sees the base property, not this field; ToRBElement fills the
        /// base type's Resource from it.
        /// </summary>
        public new ObservableResource Resource
        {
            get
            {
                return resource;
            }
            set
            {
                resource = value;
                // Only this property raises PropertyChanged here; the inherited fields are set
                // without notification.
                OnPropertyChanged("Resource");
            }
        }

        public ObservableElement()
            : base()
        {
            resource = new ObservableResource();
        }

        public ObservableElement(int id, string name, string bundleId, string bundleName, string comment)
            : base(id, name, bundleId, bundleName, comment)
        {
            resource = new ObservableResource();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string strPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
            }
        }

        internal ObservableElement Clone()
        {
            ObservableElement clone = new ObservableElement();
            clone.Application = this.Application;
            clone.BundleID = this.BundleID;
            clone.BundleName = this.BundleName;
            clone.Comment = this.Comment;
            clone.ID = this.ID;
            clone.Name = this.Name;
            // The resource is cloned instead of shared, so edits on the copy's resource leave this
            // element's resource unchanged.
            clone.Resource = this.Resource.Clone();
            return clone;
        }

        public RBElement ToRBElement()
        {
            RBElement clone = new RBElement();
            clone.Application = this.Application;
            clone.BundleID= this.BundleID;
            clone.BundleName = this.BundleName;
            clone.Comment = this.Comment;
            clone.ID = this.ID;
            clone.Name = this.Name;
            clone.Resource = this.Resource.ToRBResource();
            return clone;
        }
    }
}
