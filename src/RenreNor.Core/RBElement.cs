/*
 * An element: a named entry of a bundle of an application, which points at the resource that
 * holds its texts.
 */
namespace RenreNor.Core
{
    public class RBElement
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string BundleID { get; set; }
        public string BundleName { get; set; }
        public string Comment { get; set; }
        public RBApplication Application { get; set; }
        public RBResource Resource { get; set; }

        public RBElement()
        {
            this.ID = -1;
            this.Name = string.Empty;
            this.BundleID = string.Empty;
            this.BundleName = string.Empty;
            this.Comment = string.Empty;
            this.Resource = new RBResource();
        }

        public RBElement(int id, string name, string bundleId, string bundleName, string comment) : this()
        {
            this.ID = id;
            this.Name = name;
            this.BundleID = bundleId;
            this.BundleName = bundleName;
            this.Comment = comment;
        }
    }
}
