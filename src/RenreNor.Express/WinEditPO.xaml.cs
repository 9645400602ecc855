using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RenreNor.DAL.Import;

namespace RenreNor.Express
{
    /// <summary>
    /// Edits the .po extracted comments, references, flags and context that an element's comment
    /// holds in the form POMetaData.ToCommentsField writes. The caller stores POData as the
    /// element's comment after ShowDialog returns true.
    /// </summary>
    public partial class WinEditPO : Window
    {
        /// <summary>
        /// Read from the comment; its plural form is not edited here and is written back as it
        /// was.
        /// </summary>
        private POMetaData metaData;

        public WinEditPO(string comment)
        {
            InitializeComponent();

            this.metaData = POMetaData.FromCommentsField(comment);
            this.txtComments.Text = string.Join(Environment.NewLine, this.metaData.ExtractedComments);
            this.txtReferences.Text = string.Join(Environment.NewLine, this.metaData.References);
            this.txtFlags.Text = string.Join(Environment.NewLine, this.metaData.Flags);
            this.txtContext.Text = this.metaData.Context ?? string.Empty;
        }

        /// <summary>
        /// The element comment made of the edited values.
        /// </summary>
        public string POData
        {
            get { return this.metaData.ToCommentsField(); }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.metaData.ExtractedComments = Lines(this.txtComments.Text);
            this.metaData.References = Lines(this.txtReferences.Text);
            this.metaData.Flags = Lines(this.txtFlags.Text);
            this.metaData.Context = this.txtContext.Text.Length > 0 ? this.txtContext.Text : null;
            this.DialogResult = true;
        }

        /// <summary>
        /// The non-empty lines of a box, trimmed, as FromCommentsField reads them.
        /// </summary>
        private static List<string> Lines(string text)
        {
            return text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
        }
    }
}
