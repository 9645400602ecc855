/*
 * Runs a dialog that creates or edits a template, bound through DataContext to the RBTemplate held
 * in the template field. Each property change on the bound template rebuilds a live preview from
 * fixed sample values. Tag commands insert placeholders at the caret of whichever editor is
 * focused. Save first checks the fields, then writes the template through the data layer on a
 * BackgroundWorker behind a progress window, and closes with DialogResult true only on success.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenreNor.Core;

namespace RenreNor.Express {
	public partial class WinAddTemplate : Window {

		RBTemplate template = new RBTemplate();
		public RBTemplate FormatTemplate {
			get {
				return template;
			}
			set {
				template = value;
				this.DataContext = value;
				// Each assignment subscribes the preview to the new template's changes; assigning
				// another template does not detach the handler from the previous one.
				template.PropertyChanged += (s, e) => UpdatePreview();
			}
		}

		public WinAddTemplate() {
			InitializeComponent();
		}

		/// <summary>
		/// The template is assigned after this() has run InitializeComponent, so it replaces any
		/// blank template set during initialization.
		/// </summary>
		public WinAddTemplate(RBTemplate template) : this() { 
			this.FormatTemplate = template;
			this.Title = "Edit Template";
			UpdatePreview();
		}

		private void Window_Initialized(object sender, EventArgs e) {
			FormatTemplate = new RBTemplate();
			txtName.Focus();
		}

		private bool ValidateTemplate() {
			bool ret = true;
			//Update textboxes with values still writing in them
			txtName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			// Pending edits are pushed into the template before checking, so a field whose text
			// has not yet been committed to its source is still validated and saved.
			txtFileStart.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			txtFileEnd.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			txtFileName.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			txtFileLine.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			//Validate inputs
			//Validate name
			if (string.IsNullOrEmpty(txtName.Text)) {
				DialogBox.Show(this, "Template name must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
				txtName.Focus();
				ret = false;
			} else if (txtName.Text.Length > 255) {
				DialogBox.Show(this, string.Format("{0} must be shorter than 255 characters", "Template name"), "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
				txtName.Focus();
				ret = false;
			//Validate File name
			} else if (string.IsNullOrEmpty(txtFileName.Text)) {
				DialogBox.Show(this, "You must enter the format used to generate file names", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
				txtFileName.Focus();
				ret = false;
			} else if (txtFileName.Text.Length > 255) {
				DialogBox.Show(this, string.Format("{0} must be shorter than 255 characters", "File name"), "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
				txtFileName.Focus();
				ret = false;
			//Validate file line
			}  else if (string.IsNullOrEmpty(txtFileLine.Text)) {
				DialogBox.Show(this, "You must enter the format for each element", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
				txtFileLine.Focus();
				ret = false;
			} else if (txtFileLine.Text.Length > 255) {
				DialogBox.Show(this, string.Format("{0} must be shorter than 255 characters", "Element format"), "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
				txtFileLine.Focus();
				ret = false;
			}
			return ret;
		}

		private void InsertTag(object sender, ExecutedRoutedEventArgs e) {
			 if (e.Parameter == null) {
				return;
			 }
			// An unrecognised parameter leaves tagValue empty, so the insert below leaves the text
			// unchanged.
			string tagName = e.Parameter.ToString().ToLower();
			string tagValue = string.Empty;
			switch(tagName) {
				case "languagecode":
					tagValue = "{=LanguageCode}";
					break;
				case "bundle":
					tagValue = "{=Bundle}";
					break;
				case "element":
					tagValue = "{=Element}";
					break;
				case "translation":
					tagValue = "{=Translation}";
					break;
				default:
					break;
			}
			int caretIndex = 0;
			if (txtFileName.IsFocused) {
				// The caret is read before Text is replaced, because assigning Text moves it. For
				// example, "ab" with caret 1 and "{=Bundle}" becomes "a{=Bundle}b" with caret 10.
				caretIndex = txtFileName.CaretIndex;
				txtFileName.Text = txtFileName.Text.Insert(caretIndex, tagValue);
				txtFileName.CaretIndex = caretIndex + tagValue.Length; 
			} else if (txtFileStart.IsFocused) {
				caretIndex = txtFileStart.CaretIndex;
				txtFileStart.Text = txtFileStart.Text.Insert(txtFileStart.CaretIndex, tagValue);
				txtFileStart.CaretIndex = caretIndex + tagValue.Length; 
			} else if (txtFileEnd.IsFocused) {
				caretIndex = txtFileEnd.CaretIndex;
				txtFileEnd.Text = txtFileEnd.Text.Insert(txtFileEnd.CaretIndex, tagValue);
				txtFileEnd.CaretIndex = caretIndex + tagValue.Length; 
			} else if (txtFileLine.IsFocused) {
				caretIndex = txtFileLine.CaretIndex;
				txtFileLine.Text = txtFileLine.Text.Insert(txtFileLine.CaretIndex, tagValue);
				txtFileLine.CaretIndex = caretIndex + tagValue.Length; 
			}
		}

		private void CanExecuteInsertTag(object sender, CanExecuteRoutedEventArgs e) {
			if (e.Parameter == null) {
				return;
			}
			switch(e.Parameter.ToString().ToLower()) {
				case "languagecode":
				case "bundle":
					// Language and bundle tags are valid in every field; element and translation
					// only in the per-element line. Other parameters leave CanExecute at its
					// default false.
					e.CanExecute = txtFileName.IsFocused || txtFileStart.IsFocused || txtFileEnd.IsFocused || txtFileLine.IsFocused;
					break;
				case "element":
				case "translation":
					e.CanExecute = txtFileLine.IsFocused;
					break;
			}
		}

		private void ShowHelp(object sender, ExecutedRoutedEventArgs e) {
			WPFUtils.OpenHelp("Templates.html");
		}

		private void ShowFullEditor(object sender, ExecutedRoutedEventArgs e) {
			TextBox lineSender = e.OriginalSource as TextBox;
			if (lineSender == null) {
				return;
			}
			WinFullEditor full = new WinFullEditor("Editor", lineSender.Text);
			full.Owner = this;
			full.ShowDialog();
			// A null DialogResult, such as closing the editor without a result, counts as cancel
			// and keeps the original text.
			if (full.DialogResult ?? false) {
				lineSender.Text = full.Text;
			}
		}

		private void Save(object sender, ExecutedRoutedEventArgs e) {
			if (!ValidateTemplate()) {
				return;
			}
			System.ComponentModel.BackgroundWorker saveTemplate = new System.ComponentModel.BackgroundWorker();
			WinProgress progress = new WinProgress("Saving template...", true);
			progress.Owner = this;
			// The save runs off the UI thread; an exception it throws arrives in the completed
			// handler as rwe.Error.
			saveTemplate.DoWork += (s, dwe) => DAL.RenreNorDAL.SaveTemplate(template);
			// Started from the UI thread, BackgroundWorker runs this handler back on that thread,
			// so it can close windows and set DialogResult.
			saveTemplate.RunWorkerCompleted += (s, rwe) => {
				progress.Close();
				if (rwe.Error != null) {
					DialogBox.Show(this, "Error saving template - " + 
											rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, 
											DialogBox.DialogBoxIcon.Error);
				} else {
					this.DialogResult = true;
					Close();
				}
			};
			progress.Show();
			saveTemplate.RunWorkerAsync();
		}

		private void UpdatePreview() {
			// Tag and value arrays pair by position. Element and Translation are only supplied for
			// the line format, so file-level fields get no values for them.
			string[] templateTags = { "{=LanguageCode}", "{=Bundle}" };
			string[] lineTags = { "{=LanguageCode}", "{=Bundle}", "{=Element}", "{=Translation}" };
			string[] exampleValues = { "en-GB", "someBundle" };
			string[] lineValues = { "en-GB", "someBundle", "element1", "Big long string" };
			string[] lineValues1 = { "en-GB", "someBundle", "anotherElement", "Big long string\nwith a line break" };

			prvFilename.Text = Utils.FormatTemplateTags(template.FileName, templateTags, exampleValues);
			// The preview is FileStart, an extra line break, the line format rendered twice (the
			// second sample containing an embedded newline), then FileEnd.
			StringBuilder sb = new StringBuilder(Utils.FormatTemplateTags(template.FileStart, templateTags, exampleValues)).Append("\n");
			sb.AppendLine(Utils.FormatTemplateTags(template.FileLine, lineTags, lineValues));
			sb.AppendLine(Utils.FormatTemplateTags(template.FileLine, lineTags, lineValues1));
			sb.Append(Utils.FormatTemplateTags(template.FileEnd, templateTags, exampleValues));
			prvContents.Text = sb.ToString();
		}

		private void CloseWindow(object sender, ExecutedRoutedEventArgs e) {
			Close();
		}
	}
}
