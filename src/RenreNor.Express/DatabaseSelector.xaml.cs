/*
 * Lets the user pick a database engine and its settings, then checks them before they are used.
 * The engine combo box (MySQL, SQL Server or SQLite) chooses which page of fields the tab control
 * shows. ValidateSettings first checks the required fields, showing a dialog and focusing the
 * first box that fails. For SQLite it then makes a setup attempt on the chosen file, offering on
 * first run to re-create a file that already exists. Last, it tests the connection on a background
 * worker while a progress window shows, and blocks its caller until the result is known. The
 * fields are bound to the program's settings: they show the saved values, and only settings that
 * pass every check are written back (the caller saves them).
 */
using System;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;

namespace RenreNor.Express {
	/// <summary>
	/// Interaction logic for DatabaseSelector.xaml
	/// </summary>
	public partial class DatabaseSelector : UserControl {

		public DatabaseSelector()
			: base() {
			InitializeComponent();
			DataContext = Properties.Settings.Default;
		}

		/// <summary>
		/// Validates the settings.
		/// </summary>
		/// <returns></returns>
		public bool ValidateSettings() {
			// Starts as true and each failing check clears it; each later stage runs only while it
			// is still true, so one failure skips the setup attempt and the connection test.
			bool valid = true;

			Window parentWindow = Window.GetWindow(this);
			// The selected item's Tag ("MySQL", "SQLServer" or "SQLite") must match a DatabaseType
			// member name exactly, since Enum.Parse throws otherwise.
			DAL.DatabaseType newType = (DAL.DatabaseType)Enum.Parse(typeof(DAL.DatabaseType), (cboDBMode.SelectedItem as ComboBoxItem).Tag.ToString());

			string dbHost = txtDBHost.Text;
			string dbUser = txtDBUser.Text;
			string dbPass = txtDBPassword.Text;
			string dbDatabase = txtDBDatabase.Text;
			string dbTablePrefix = txtDBTablePrefix.Text;
			string dbPath = txtDBPath.Text;
			// Stays 0 for SQLite, and is still passed to both InitializeDatabase calls.
			int dbPort = 0;

			if (newType == DAL.DatabaseType.SQLite) {
				if (string.IsNullOrEmpty(dbPath)) {
					DialogBox.ShowAlert(parentWindow, "A database file is required", "Error");
					txtDBPath.Focus();
					valid = false;
				}
			} else {
				// Make sure db host is filled in
				if (string.IsNullOrEmpty(dbHost)) {
					// The server checks are chained with else-if, so only the first missing or
					// unparseable field is reported and focused; e.g. an empty host hides a bad
					// port until the next call.
					DialogBox.Show(parentWindow, "Database hostname must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					txtDBHost.Focus();
					valid = false;
				} else if (!int.TryParse(txtDBPort.Text, out dbPort) || dbPort < 1 || dbPort > 65535) {
					DialogBox.Show(parentWindow, "Database port must be between 1 and 65535", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					txtDBPort.Focus();
					valid = false;
				} else if (string.IsNullOrEmpty(dbUser)) {
					DialogBox.Show(parentWindow, "Database username must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					txtDBUser.Focus();
					valid = false;
				} else if (string.IsNullOrEmpty(dbDatabase)) {
					DialogBox.Show(parentWindow, "Database name must be entered", "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					txtDBDatabase.Focus();
					valid = false;
				}

			}

			// Runs only for SQLite with a path entered; server engines go straight to the
			// connection test.
			if (valid && newType == DAL.DatabaseType.SQLite) {
				try {
					// Test database connection/create database
					DAL.Database.InitializeDatabase(newType, dbPath, true, dbHost, dbPort, dbUser, dbPass, dbDatabase, dbTablePrefix);
				} catch (Core.RenreNorException ex) {
					if (ex.ErrorCode == 431) {
						// Database already exists and this is our first time running; prompt to try re-creating database
						if (Properties.Settings.Default.FirstRun && DialogBox.Show(parentWindow, string.Format("The specified database file already exists. It is strongly recommended that you export the database, then overwrite it and re-import.{0}{0}Re-create the database now?", Environment.NewLine), "Database Exists", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Warning) == DialogBox.DialogBoxButton.Yes) {
							// Runs only when the first-run flag is set and the user answers Yes;
							// otherwise the file is left as is. Either way valid stays true, so
							// the connection test below still runs.
							SQLiteConnection.CreateFile(dbPath);
						}
					} else {
						// Any other error code from the setup attempt rejects the settings.
						DialogBox.ShowAlert(parentWindow, ex.Message, "Error");
						valid = false;
					}
				} catch (Exception ex) {
					DialogBox.ShowAlert(parentWindow, ex.Message, "Error");
					valid = false;
				}
			}

			if (valid) {
				WinProgress dlg = new WinProgress("Checking database connection...", true);
				dlg.Owner = parentWindow;
				System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
				// Written by the worker thread and read in the completed handler, which runs only
				// after DoWork has returned.
				bool canConnect = false;
				worker.DoWork += delegate(object s, System.ComponentModel.DoWorkEventArgs dwe) {
					// If this throws, canConnect stays false and the exception arrives in
					// rwe.Error for the completed handler.
					canConnect = RenreNor.DAL.Database.InitializeDatabase(newType, dbPath, false, dbHost, dbPort, dbUser, dbPass, dbDatabase, dbTablePrefix);
				};
				worker.RunWorkerCompleted += delegate(object s, System.ComponentModel.RunWorkerCompletedEventArgs rwe) {
					dlg.Close();
					string messageReturn = null;
					// When the call simply returned false, no error is set and the prompt below
					// shows an empty reason after the colon.
					if (rwe.Error != null) {
						messageReturn = rwe.Error.Message;
					} else {
						messageReturn = string.Empty;
					}
					// No is the default button; any answer but Yes (No, or closing the dialog)
					// rejects the settings, while Yes keeps valid true even though the test failed.
					if (!canConnect && DialogBox.Show(parentWindow, string.Format("Could not connect to the database: {0}\n\nContinue Anyway?", messageReturn), "Warning", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Warning, DialogBox.DialogBoxButton.No) != DialogBox.DialogBoxButton.Yes) {
						valid = false;
					}
				};
				dlg.Owner = parentWindow;
				dlg.Show();
				worker.RunWorkerAsync();
				// Pumps queued dispatcher work at Background priority until the worker is done, so
				// the completed handler runs on this thread and valid is final before the method
				// returns.
				while (worker.IsBusy) {
					Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
				}
			}

			// Accepted settings go to Settings through the bindings: UpdateSource pushes each
			// field, and the XAML validation rules run and show their errors as tooltips; a field
			// a rule rejects (such as an empty user name while SQLite is chosen) keeps its saved
			// value.
			if (valid) {
				cboDBMode.GetBindingExpression(ComboBox.SelectedValueProperty).UpdateSource();
				txtDBHost.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				txtDBPort.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				txtDBUser.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				txtDBPassword.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				txtDBDatabase.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				txtDBPath.GetBindingExpression(TextBox.TextProperty).UpdateSource();
				txtDBTablePrefix.GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}

			return valid;
		}

		/// <summary>
		/// Shows the tabs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void cboDBMode_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// MySQL and SQL Server share the host/port/user/database page (tab 0); SQLite uses the
			// file page (tab 1); any other index, such as -1, leaves the page unchanged.
			switch (cboDBMode.SelectedIndex) {
				case 0:
				case 1:
					tbcModeFields.SelectedIndex = 0;
					break;
				case 2:
					tbcModeFields.SelectedIndex = 1;
					break;
			}
		}

		private void DatabaseSelector_Loaded(object sender, RoutedEventArgs e) {
			// The handler is attached only once the control has loaded, then called directly so
			// the page matches the engine read from the settings (SQLite, tab 1, at first).
			cboDBMode.SelectionChanged += new SelectionChangedEventHandler(cboDBMode_SelectionChanged);
			cboDBMode_SelectionChanged(cboDBMode, null);
		}

		private void BrowseForDBFile(object sender, RoutedEventArgs e) {
			// A save dialog with OverwritePrompt off lets the user name either a new file or an
			// existing one without a warning; it starts from the current path. Setting the box's
			// text does not update its binding source, because that binding updates only on an
			// explicit UpdateSource call.
			Microsoft.Win32.SaveFileDialog saveSql = new Microsoft.Win32.SaveFileDialog();
			saveSql.DefaultExt = ".db3";
			saveSql.OverwritePrompt = false;
			saveSql.CheckPathExists = true;
			saveSql.FileName = txtDBPath.Text;
			saveSql.Filter = "SQLite database files (.db3)|*.db3|All files|*.*";
			saveSql.Title = "Database Path";
			bool? result = saveSql.ShowDialog();
			if ((result.HasValue) && (result.Value)) {
				txtDBPath.Text = saveSql.FileName;
			}
		}
	}
}
