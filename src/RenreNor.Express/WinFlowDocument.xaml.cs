/*
 * Opens a window titled with the caption that displays the given FlowDocument in its message
 * control.
 */
namespace RenreNor.Express {
    using System.Windows;
    using System.Windows.Documents;

    public partial class WinFlowDocument : Window {
        public WinFlowDocument(string caption, FlowDocument doc) {
            InitializeComponent();
            this.Title = caption;
            this.message.Document = doc;
        }
    }
}
