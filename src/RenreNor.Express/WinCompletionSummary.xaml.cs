/*
 * Shows translation completion for the chosen applications as one tab per summary, each holding
 * the summary and a bar chart of per-language percentages, and exports summaries to CSV or HTML.
 * Loading, refreshing and exporting each fetch summaries on a BackgroundWorker and touch controls
 * only in its completed handler on the UI thread. The combined checkbox is read before each fetch
 * and decides whether the data layer returns one merged summary or one per application. A list of
 * user-defined header/content columns, added and removed through routed commands, is passed to the
 * HTML export only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Windows.Input;
using RenreNor.Core;
using RenreNor.DAL;
using System.Collections.Generic;
namespace RenreNor.Express {
	/// <summary>
	/// Interaction logic for WinCompletionSummary.xaml
	/// </summary>
	public partial class WinCompletionSummary : Window {

		#region Properties

		/// <summary>
		/// Gets or sets the application IDs.
		/// </summary>
		/// <value>The application IDs.</value>
		public string[] ApplicationIds { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [include not in use].
		/// </summary>
		/// <value><c>true</c> if [include not in use]; otherwise, <c>false</c>.</value>
		public bool IncludeNotInUse { get; set; }

		#endregion

		#region Member Variables

		Style styHeading;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="WinCompletionSummary"/> class.
		/// </summary>
		public WinCompletionSummary() {
			InitializeComponent();

			// FindResource throws when no resource has this key; a resource of another type leaves
			// the field null because of the as-cast.
			styHeading = FindResource("HeadingFont") as Style;

			// Defaults
			IncludeNotInUse = true;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="WinCompletionSummary"/> class.
        /// </summary>
        /// <param name="applicationIds">The applications IDs to analyze.</param>
		/// <param name="includeNotInUse">True to include resources that are not in use.</param>
		public WinCompletionSummary(string[] applicationIds, bool includeNotInUse): this() {
			// The array is kept as given and passed to every fetch; a null array throws at the
			// Length check below.
			ApplicationIds = applicationIds;
			IncludeNotInUse = includeNotInUse;

			// Hide combined option if only one
			chkCombined.Visibility = applicationIds.Length > 1 ? Visibility.Visible : Visibility.Collapsed;
		}

		#endregion

		#region UI Events

		/// <summary>
		/// Handles the Loaded event of the Window control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Runs the Refresh command against this window, reaching RefreshSummaries through the
            // window's CommandBinding, the same route the toolbar's Refresh button takes.
            NavigationCommands.Refresh.Execute(null, this);
		}

		/// <summary>
		/// Refreshes the summaries.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void RefreshSummaries(object sender, RoutedEventArgs e) {
			// Go do work!
			BackgroundWorker worker = new BackgroundWorker();
			// Do analyze
			bool combined = chkCombined.IsChecked.GetValueOrDefault() && chkCombined.IsChecked.HasValue;
			// Runs on a pool thread, so it uses only the properties and the combined flag captured
			// beforehand on the UI thread; reading chkCombined here would throw a cross-thread
			// exception.
			worker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
				dwe.Result = RenreNorDAL.GetResourceCompletionSummary(ApplicationIds, IncludeNotInUse, combined);
			};
			// Just completed
			worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe) {
				// Clears the status bar and progress bar whatever the outcome.
				SetStatus(null, false);
				Title = "Resource Completion Summary";
				if (rwe.Error != null) {
					// A MultipleException gets the dialog overload made for it, with a warning
					// icon; any other error shows only its message.
					if (rwe.Error is MultipleException) {
						MultipleException ex = rwe.Error as MultipleException;
						DialogBox.Show(this, ex, "Warning", DialogBox.DialogBoxIcon.Warning);
					} else {
						DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
					}
				} else {
					// Any other result type leaves the existing tabs untouched.
					if (rwe.Result is List<ApplicationSummary>) {
						// Old tabs are removed before the count check, so an empty result leaves
						// the tab control empty.
						tbcSummaries.Items.Clear();
						// Go get the tabs built
						var summaries = rwe.Result as List<ApplicationSummary>;
						if (summaries.Count == 0) { return; }
						var style = FindResource("InvisibleListBox") as Style;
						foreach (var summary in summaries) {
							// List box to hold the tab and completion sections
							ListBox list = new ListBox();
							list.Style = style;
							// Disabling horizontal scrolling keeps the chart within the list's
							// width, and turning off CanContentScroll makes the list scroll by
							// pixels rather than by whole items.
							ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
							ScrollViewer.SetCanContentScroll(list, false);

							// Create the tab summary 
							list.Items.Add(summary);

							// Create chart
							var chart = new Visifire.Charts.Chart();
							list.Items.Add(chart);
							chart.MinWidth = 350;
							// Grows with the number of languages: with 10 entries the chart is at
							// least 20 × 10 + 80 = 280 pixels tall.
							chart.MinHeight = 20 * summary.CompletionMap.Count + 80;
							chart.ScrollingEnabled = false;
							chart.Watermark = false;
							chart.AnimationEnabled = false;
							// Title
							var title = new Visifire.Charts.Title();
							title.Text = "Translation Completion";
							title.FontWeight = FontWeights.Bold;
							chart.Titles.Add(title);

							// Axis and series
							Visifire.Charts.Axis axisX = new Visifire.Charts.Axis(), axisY = new Visifire.Charts.Axis();
							axisX.Title = "Language";
							axisX.AxisType = Visifire.Charts.AxisTypes.Secondary;
							axisY.Title = "Completion (%)";
							axisY.TitleFontWeight = FontWeights.Bold;
							axisY.AxisMinimum = 0;
							axisY.AxisMaximum = 100;
							axisY.AxisType = Visifire.Charts.AxisTypes.Primary;
							chart.AxesX.Add(axisX);
							chart.AxesY.Add(axisY);
							chart.PlotArea.IsHitTestVisible = false;
							var series = new Visifire.Charts.DataSeries();
							series.RenderAs = Visifire.Charts.RenderAs.Bar;
							series.IsHitTestVisible = false;

							// Add data
							summary.CompletionMap.Reverse();
							foreach (var completionEntry in summary.CompletionMap) {
								// Calculate percentage
								var point = new Visifire.Charts.DataPoint();
								point.IsHitTestVisible = false;
								// Integer division is avoided by casting to double. Example: 45 of
								// 60 translations gives 0.75 × 100 = 75; 1 of 3 gives 33.33,
								// rounded to 33. The clamp below keeps values inside the 0–100
								// axis.
								int percentage = (int)Math.Round((completionEntry.NumTranslations / (double)summary.TotalElements) * 100, 0);
								// Confirm bounds
								if (percentage > 100) { percentage = 100; }
								else if (percentage < 0) { percentage = 0; }
								// Add datapoint
								point.YValue = percentage;
								point.ToolTipText = string.Format("{0} - {1}%\n{2}/{3} translations", completionEntry.Culture.EnglishName, percentage, completionEntry.NumTranslations, summary.TotalElements);
								point.LegendText = completionEntry.Culture.EnglishName;
								point.AxisXLabel = completionEntry.Culture.EnglishName;
								// Blank label text gives the label an area in which the flag brush
								// set below is drawn as its background.
								point.LabelText = "      "; // Show the "flag"

								point.LabelStyle = Visifire.Charts.LabelStyles.OutSide;
								point.LabelEnabled = true;
								// Flag image
								if (completionEntry.Image != null) {
									try {
										// Loads the flag from the application's resources by the
										// entry's Image name; any exception while building the
										// brush is ignored, leaving the bar without a flag.
										var brush = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Resources/images/flags/" + completionEntry.Image + ".png", UriKind.RelativeOrAbsolute)));
										brush.Stretch = Stretch.None;
										brush.AlignmentX = AlignmentX.Right;
										brush.AlignmentY = AlignmentY.Center;
										point.LabelBackground = brush;
									} catch { }
								}
								series.DataPoints.Add(point);
							}
							// Finish setting up the series
							chart.Series.Add(series);
							chart.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
							TabItem tab = new TabItem();
							tbcSummaries.Items.Add(tab);
							tab.Header = summary.DisplayName;

							// Hide tab header if we only have one section
							if (summaries.Count == 1) {
								// With only one summary the tab header is hidden by giving it zero
								// height.
								tab.Height = 0;
							}
							// Add the list box
							tab.Content = list;
						}

						// Selects the first tab, as the tabs were just rebuilt.
						tbcSummaries.SelectedIndex = 0;
					}
				}
			};
			// Update UI
			SetStatus("Loading languages...", true);
			// GO!
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Prompts the user for a file, the generates the selected type.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void Export(object sender, ExecutedRoutedEventArgs e) {
			try {
				Microsoft.Win32.SaveFileDialog saveGeneration = new Microsoft.Win32.SaveFileDialog();
				saveGeneration.OverwritePrompt = true;
				saveGeneration.CheckPathExists = true;
				saveGeneration.Title = "File To Save";
				saveGeneration.AddExtension = true;
				saveGeneration.InitialDirectory = String.IsNullOrEmpty(Properties.Settings.Default.LastGenerationPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Properties.Settings.Default.LastGenerationPath;
				// The toolbar buttons pass "csv" or "html" as the command parameter; any other
				// value throws, and the outer catch reports it.
				string mode = (e.Parameter ?? string.Empty).ToString();
				if (mode == "csv") {
					// CSV
					saveGeneration.Filter = "CSV files (.csv)|*.csv|All files|*.*";
					saveGeneration.DefaultExt = ".csv";
					// The suggested name carries the current local time in "yyyy-MM-dd HHmm" form,
					// so exports made in different minutes get different names.
					saveGeneration.FileName = string.Format("Summary-{0}.csv", DateTime.Now.ToString("yyyy-MM-dd HHmm"));
				} else if (mode == "html") {
					// HTML
					saveGeneration.Filter = "HTML files (.html)|*.html|All files|*.*";
					saveGeneration.DefaultExt = ".html";
					saveGeneration.FileName = string.Format("Summary-{0}.html", DateTime.Now.ToString("yyyy-MM-dd HHmm"));
				} else { throw new RenreNorException("Invalid export mode"); }

				bool? saveResult = saveGeneration.ShowDialog();
				// A cancelled or closed dialog gives false or null, and nothing is exported.
				if ((saveResult.HasValue) && (saveResult.Value)) {
					// Go generate!
					string path = saveGeneration.FileName;

					// Do analyze
					bool combined = chkCombined.IsChecked.GetValueOrDefault() && chkCombined.IsChecked.HasValue;
					// Fetches the summaries again instead of reusing the displayed tabs, so the
					// export follows the checkbox state at export time.
					BackgroundWorker worker = new BackgroundWorker();

					// Do analyze
					worker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
						dwe.Result = RenreNorDAL.GetResourceCompletionSummary(ApplicationIds, IncludeNotInUse, combined);
					};
					// Just completed
					worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe) {
						// Generate!
						if (rwe.Error != null) {
							if (rwe.Error is MultipleException) {
								MultipleException ex = rwe.Error as MultipleException;
								DialogBox.Show(this, ex, "Warning", DialogBox.DialogBoxIcon.Warning);
							} else {
								DialogBox.ShowAlert(this, rwe.Error.Message, "Error");
							}
						} else {
							if (rwe.Result is List<ApplicationSummary>) {
								var summaries = rwe.Result as List<ApplicationSummary>;
								// generate column ienum
								var columns = new List<ApplicationSummary.SummaryColumn>();
								// Copied on the UI thread inside the completed handler; only
								// AddColumn adds items, so each one is a SummaryColumn.
								foreach (var item in lstColumns.Items) {
									var column = item as ApplicationSummary.SummaryColumn;
									columns.Add(column);
								}
								// The outer try block has already finished by the time this
								// handler runs, so export errors must be caught here.
								try {
									if (mode == "csv") {
										// The CSV export takes no extra columns; only the HTML
										// export receives them.
										ResourceGenerator.ExportToSummaryCSV(path, summaries);
									} else if (mode == "html") {
										HtmlResourceGenerator.ExportToSummaryHTML(path, summaries, columns);
									}
								} catch (Exception ex) {
									DialogBox.ShowAlert(this, string.Format("Error exporting: {0}", ex.Message), "Error");
								}
							}
						}
					};
					// GO!
					worker.RunWorkerAsync();
				}
			} catch (Exception ex) {
				// Show message
				DialogBox.ShowAlert(this, string.Format("Error exporting: {0}", ex.Message), "Error");
			}
		}

		/// <summary>
		/// Opens the help file.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void ShowHelp(object sender, ExecutedRoutedEventArgs e) { WPFUtils.OpenHelp("Viewing.a.Resource.Summary.html"); }

		/// <summary>
		/// Sets the status bar message and progress indicator.
		/// </summary>
		private void SetStatus(string message, bool showProgress) {
			// The progress bar is Hidden rather than Collapsed, so it keeps its space; the label
			// is Collapsed when no message is given.
			prgStatus.Visibility = showProgress ? Visibility.Visible : Visibility.Hidden;
			if (message == null) { lblStatus.Visibility = Visibility.Collapsed; }
			else {
				lblStatus.Visibility = Visibility.Visible;
				lblStatus.Content = message;
			}
		}

		/// <summary>
		/// Determines whether [can add column] [the specified sender].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void CanAddColumn(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			// Both header and content must be non-empty after trimming; the IsLoaded check keeps
			// the command disabled before the window has loaded.
			e.CanExecute = (this.IsLoaded && txtHtmlContent.Text.Trim().Length > 0 && txtHtmlHeader.Text.Trim().Length > 0);
		}
		/// <summary>
		/// Adds the column.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void AddColumn(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			// Stores the trimmed text, which the HTML export receives in list order; duplicate
			// headers are allowed.
			var column = new RenreNor.Core.ApplicationSummary.SummaryColumn { Header = txtHtmlHeader.Text.Trim(), Content = txtHtmlContent.Text.Trim() };
			lstColumns.Items.Add(column);
			txtHtmlContent.Text = string.Empty;
			// Clearing both boxes makes CanAddColumn disable the Add command until new text is
			// typed.
			txtHtmlHeader.Text = string.Empty;
		}

		/// <summary>
		/// Determines whether [is column selected] [the specified sender].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
		private void IsColumnSelected(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			// Enables Delete only while a SummaryColumn is selected in the list.
			e.CanExecute = (this.IsLoaded && lstColumns.SelectedItem is RenreNor.Core.ApplicationSummary.SummaryColumn);
		}
		/// <summary>
		/// Deletes the column.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
		private void DeleteColumn(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
			var column = lstColumns.SelectedItem;
			// Removes only the selected entry; the remaining columns keep their order for the
			// export.
			lstColumns.Items.Remove(column);
		}
		#endregion
	}
}
