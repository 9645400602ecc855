using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using RenreNor.Core;
using RenreNor.DAL;

namespace RenreNor.Express {
	/// <summary>
	/// A grid for viewing, searching, and manipulating resources
	/// </summary>
	public partial class WinResourcesGrid : Window {
		private BackgroundWorker worker;
		private ObservableSortedDictionary<string, string> bundles;
		private ObservableSortedDictionary<string, CultureInfo> languages;
		private SortedDictionary<int, string> resourceCache;
		private string gridSort;
		private ObservableApplication application;
		private DataTemplate ascSorted, descSorted;

		/// <summary>
		/// Constructs a grid which is attached to the given application
		/// </summary>
		public WinResourcesGrid(ObservableApplication app, ObservableSortedDictionary<string, string> bundles, ObservableSortedDictionary<string, CultureInfo> languages) {
			InitializeComponent();

			// Get data templates used for sorting
			ascSorted = (DataTemplate)this.FindResource("HeaderTemplateAsc");
			descSorted = (DataTemplate)this.FindResource("HeaderTemplateDesc");

			// Save settings on close
			this.Closing += (s, e) => Properties.Settings.Default.Save();

			// Get list of bundles and initialize filter
			this.bundles = bundles;
			this.languages = languages;

			// Remember the current application
			this.application = app;
			

			// Add valid search options
			var filterOptions = new string[] { "Contains", "Starts With", "Ends With" };
			var validTranslationFilters = new string[4];
			Array.Copy(filterOptions, validTranslationFilters, 3);
			validTranslationFilters[3] = "Is Blank";

			// Fill all filter combo boxes
			cboBundleFilter.ItemsSource = filterOptions;
			cboElementFilter.ItemsSource = filterOptions;
			cboElementCommentFilter.ItemsSource = filterOptions;
			cboResourceCommentFilter.ItemsSource = filterOptions;
			cboTranslationFilter.ItemsSource = validTranslationFilters;
			cboTranslationFilterLanguage.ItemsSource = languages;

			// Setup default filter options
			cboBundleFilter.SelectedIndex = 0;
			cboElementFilter.SelectedIndex = 0;
			cboElementCommentFilter.SelectedIndex = 0;
			cboResourceCommentFilter.SelectedIndex = 0;
			cboTranslationFilter.SelectedIndex = 0;
			cboTranslationFilterLanguage.SelectedValue = app.DefaultLanguage;

			// Create an empty resource cache
			resourceCache = new SortedDictionary<int, string>();

			// Create columns for all default and rendering languages
			GridViewColumn gridColumn;
			gridColumn = new GridViewColumn();
			// The default language column always comes first, so the default language must be a
			// key of the languages dictionary or this lookup throws.
			gridColumn.Header = languages[application.DefaultLanguage].EnglishName;
			// Bindings use the language code as the column name in the loaded table, matching the
			// columns read from index 8 in GetSelectedElement.
			gridColumn.DisplayMemberBinding = new Binding(application.DefaultLanguage);
			gridColumn.Width = 120.0;
			grdResources.Columns.Add(gridColumn);

			foreach (var lang in languages) {
				if (lang.Key != application.DefaultLanguage) {
					gridColumn = new GridViewColumn();
					gridColumn.Header = lang.Value.EnglishName;
					gridColumn.DisplayMemberBinding = new Binding(lang.Key);
					gridColumn.Width = 120.0;
					grdResources.Columns.Add(gridColumn);
				}
			}

			// Display all resources
			NavigationCommands.Refresh.Execute(null, this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
		}

		#region Helper Methods
		/// <summary>
		/// Determines the element currently selected in the grid, if any
		/// </summary>
		private ObservableElement GetSelectedElement() {
			if (lstGrid.SelectedItem == null) {
				return null;
			} else {
				var row = (lstGrid.SelectedItem as DataRowView).Row;
				var columns = row.Table.Columns;
				var columnData = row.ItemArray;
				// Row layout assumed by position: 0 element id, 2 and 3 passed as the element's
				// second and third constructor arguments, 4 resource id, 5 and 7 further element
				// fields, 6 resource comment text. Reordering the query columns breaks this
				// silently.
				var element = new ObservableElement(int.Parse(columnData[0].ToString()), columnData[3].ToString(), columnData[2].ToString(), columnData[7].ToString(), columnData[5].ToString());
				element.Application = application;

				// Import languages to resource
				var resource = new ObservableResource(int.Parse(columnData[4].ToString()), columnData[6].ToString());
				// Every column from index 8 on is treated as a language code, so the query must
				// return language columns only after the eight fixed ones.
				for (int i = 8; i < columnData.Length; i++) {
					var lang = columns[i].ColumnName;
					resource.Translations.Add(lang, new RBTranslation(lang, columnData[i].ToString(), string.Empty));
				}
				element.Resource = resource;

				return element;
			}
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Shows the bulk translation window
		/// </summary>
		private void BulkAddElements(object sender, RoutedEventArgs e) {
			var dialog = new WinBulkAddElements(application);
			dialog.Owner = this;
			bool? result = dialog.ShowDialog();
			// The dialog result is null when the window closes without a result; only an explicit
			// true continues.
			if (result.GetValueOrDefault() && result.HasValue) {
				var newTranslations = dialog.Elements;
				string elementLanguage = dialog.ElementLanguage;
				string bundle = dialog.Bundle;

				var bulkWorker = new BackgroundWorker();
				bulkWorker.WorkerReportsProgress = true;
				bulkWorker.WorkerSupportsCancellation = true;
				bulkWorker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
					StatusMessage.StatusChangedEventHandler changed = new StatusMessage.StatusChangedEventHandler(delegate(StatusMessage message) {
						bulkWorker.ReportProgress(0, message);
					});

					RenreNorDAL.BulkAddElements(application.ID, bundle, elementLanguage, newTranslations, changed);
				};

				// Open log window
				var log = new WinWorkerLog("Adding Elements", bulkWorker);
				log.Owner = this;
				log.ShowDialog();

				// Refresh display
				NavigationCommands.Refresh.Execute(null, this);
			}
		}

		/// <summary>
		/// Shows the autotranslate window
		/// </summary>
		private void ShowAutoTranslate(object sender, RoutedEventArgs e) {
			var dialog = new WinAutoTranslate();
			dialog.Owner = this;
			dialog.ShowDialog();

			if (dialog.Success) {
				NavigationCommands.Refresh.Execute(null, this);
			}
		}

		/// <summary>
		/// Shows the create variant window
		/// </summary>
		private void ShowCreateVariant(object sender, RoutedEventArgs e) {
			var dialog = new WinCreateVariant();
			dialog.Owner = this;
			dialog.ShowDialog();

			if (dialog.Success) {
				NavigationCommands.Refresh.Execute(null, this);
			}
		}

		/// <summary>
		/// Shows the duplicate resources window
		/// </summary>
		private void ShowDuplicates(object sender, ExecutedRoutedEventArgs e) {
			var dialog = new WinDuplicateResources(languages);
			dialog.Owner = this;
			dialog.ShowDialog();

			// Refreshes whatever the dialog result, since that window may have changed resources
			// before closing.
			NavigationCommands.Refresh.Execute(null, this);
		}

		/// <summary>
		/// Shows the help window, pointed to the grid control for translating
		/// </summary>
		private void ShowHelp(object sender, ExecutedRoutedEventArgs e) {
			RenreNor.Express.WPFUtils.OpenHelp("Translating.an.Application.html");
		}

		/// <summary>
		/// Shows the summary report window
		/// </summary>
		private void ShowSummary(object sender, ExecutedRoutedEventArgs e) {
			var dialog = new WinSelectApplication("Resource Summary", "View Summary", false);
			dialog.Owner = this;
			dialog.ShowDialog();

			if (dialog.DialogResult.GetValueOrDefault() && dialog.DialogResult.HasValue) {
				var applicationIds = new List<string>(dialog.SelectedApplications.Count);
				foreach (ObservableApplication item in dialog.SelectedApplications) {
					applicationIds.Add(item.ID);
				}

				var summary = new WinCompletionSummary(applicationIds.ToArray(), dialog.IncludeNotInUse);
				summary.Owner = this;
				summary.Show();
			}
		}

		/// <summary>
		/// Shows the unused window
		/// </summary>
		private void ShowUnused(object sender, ExecutedRoutedEventArgs e) {
			// Shows unused resources
			var dialog = new WinUnusedResources(languages);
			dialog.Owner = this;
			dialog.ShowDialog();

			// Refresh display
			NavigationCommands.Refresh.Execute(null, this);
		}

		/// <summary>
		/// Finds resources that match the given criteria
		/// </summary>
		private void FindResources(object sender, ExecutedRoutedEventArgs e) {
			var dialog = new WinFindResource(application);
			dialog.Owner = this;
			dialog.AllowNewResource = true;
			bool? result = dialog.ShowDialog();
			if (result.GetValueOrDefault() && result.HasValue) {
				var newElement = new ObservableElement();
				newElement.Application = application;
				// New elements default to the first bundle in sorted order; an empty bundle list
				// throws here.
				newElement.BundleID = bundles.First().Key;
				newElement.BundleName = bundles.First().Value;

				// Setup empty translations
				int resourceId = dialog.SelectedResource;
				var resource = new ObservableResource(resourceId, string.Empty);
				foreach (var item in languages.Keys) {
					resource.Translations.Add(item, new RBTranslation(item, string.Empty, string.Empty));
				}
				newElement.Resource = resource;

				// Setup window
				var editor = new WinAddElement(bundles, resourceCache, languages, newElement, application.DefaultLanguage);
				editor.Owner = this;
				editor.ResourcesChanged += new WinAddElement.ResourcesChangedDelegate((focusGrid) => {
					NavigationCommands.Refresh.Execute(focusGrid, this);
				});

				// If we're creating a new resource, add the search text to the default language immediately
				if (resourceId == -1) {
					// The search language must be one of the languages added just above, or this
					// index throws.
					editor.Element.Resource.Translations[dialog.SearchLanguage].Translation = dialog.SearchText;
				}

				// Show window
				editor.Show();
			}
		}

		/// <summary>
		/// Refreshes the resource grid
		/// </summary>
		private void RefreshResources(object sender, ExecutedRoutedEventArgs e) {
			// Only one worker is tracked at a time; pumping the dispatcher at background priority
			// lets the running worker's completion handler run before the field is replaced.
			if (worker != null && worker.IsBusy) {
				while (worker.IsBusy) {
					// Waiting for worker's abort mechanism to kick in
					// Use dispatcher to make sure we have a responsive UI
					Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
				}
			}

			// Replacing the field while an old worker is still busy would leave that worker's
			// results arriving after the new load.
			worker = new BackgroundWorker();
			worker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
				dwe.Result = RenreNorDAL.GetResources(application.ID, bundles.Keys.ToArray(), languages.Keys.ToArray());
			};

			worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe) {
				SetStatus(null, false);

				// Report errors
				if (rwe.Error != null) {
					DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					return;
				}

				// Fill listbox with resource data
				if (rwe.Result is DataTable) {
					// Keep track of selected resource index
					int lastIndex = lstGrid.SelectedIndex;

					// Load the cache
					RefreshResourceCache();

					// Get data and sort it accordingly
					var data = rwe.Result as DataTable;
					// The sort chosen by a header click is reapplied so a reload keeps the user's
					// ordering.
					data.DefaultView.Sort = gridSort;

					// Display results in grid
					lstGrid.DataContext = data;

					// Refresh filter
					ApplicationCommands.Find.Execute(null, null);

					// Enable the grid
					lstGrid.IsEnabled = true;

					// Focus last resource selected if there was only a refresh or if we started to edit and stopped
					bool setFocus = e.Parameter == null || (bool)e.Parameter;
					// The previous index is reused only if it still fits, e.g. after a delete that
					// leaves 10 rows, an old index of 10 is dropped and the grid itself gets
					// focus.
					if (lastIndex >= 0 && lastIndex < lstGrid.Items.Count) {
						lstGrid.SelectedIndex = lastIndex;
						lstGrid.ScrollIntoView(lstGrid.SelectedItem);

						if (setFocus) {
							// The container may not be generated yet for a row just scrolled into
							// view; focus is then left where it is.
							var container = lstGrid.ItemContainerGenerator.ContainerFromItem(lstGrid.SelectedItem) as ListViewItem;
							if (container != null) {
								container.Focus();
							}
						}
					} else if (setFocus) {
						lstGrid.Focus();
					}

					// Refilter the grid
					ApplicationCommands.Find.Execute(null, this);
				}
			};

			// Do worker
			SetStatus("Loading resources...", true);
			lstGrid.IsEnabled = false;
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Refreshes the list of cached resources
		/// </summary>
		private void RefreshResourceCache() {
			if (worker != null && worker.IsBusy) {
				while (worker.IsBusy) {
					// Waiting for worker's abort mechanism to kick in
					// Use dispatcher to make sure we have a responsive UI
					Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
				}
			}

			worker = new BackgroundWorker();
			worker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
				// Caches default-language text per resource id, trimmed to 35 characters, for the
				// element editor's resource picker.
				dwe.Result = RenreNorDAL.GetResourcesTrimmed(application.DefaultLanguage, 35);
			};

			worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe) {
				if (rwe.Error != null) {
					// Report errors
					DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					return;
				} else {
					// Load new resource cache
					resourceCache = rwe.Result as SortedDictionary<int, string>;
				}
			};

			// Do worker
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Adds a new element
		/// </summary>
		private void AddElement(object sender, ExecutedRoutedEventArgs e) {
			var newElement = new ObservableElement();
			newElement.Application = application;
			newElement.BundleID = bundles.First().Key;
			newElement.BundleName = bundles.First().Value;

			// Setup empty translations
			var resource = new ObservableResource();
			foreach (var item in languages.Keys) {
				resource.Translations.Add(item, new RBTranslation(item, string.Empty, string.Empty));
			}
			newElement.Resource = resource;

			var addWnd = new WinAddElement(bundles, resourceCache, languages, newElement, application.DefaultLanguage);
			addWnd.Owner = this;
			addWnd.ResourcesChanged += new WinAddElement.ResourcesChangedDelegate((focusGrid) =>
				{
					NavigationCommands.Refresh.Execute(focusGrid, this);
				});
			addWnd.Show();
		}

		/// <summary>
		/// Determines whether an element can be edited
		/// </summary>
		private void CanExecuteEditElement(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = lstGrid != null && lstGrid.SelectedItem != null;
			e.Handled = true;
		}

		/// <summary>
		/// Edits the currently selected element
		/// </summary>
		private void EditElement(object sender, ExecutedRoutedEventArgs e) {
			var element = GetSelectedElement();
			var editWnd = new WinAddElement(bundles, resourceCache, languages, element, application.DefaultLanguage);
			editWnd.Owner = this;
			editWnd.ResourcesChanged += new WinAddElement.ResourcesChangedDelegate((focusGrid) =>
				{
					NavigationCommands.Refresh.Execute(focusGrid, this);
				});
			editWnd.CanMove += new WinAddElement.CanMoveDelegate((direction) =>
				{
					var data = lstGrid.DataContext as DataTable;
					// The view count reflects the current filter, so stepping stays within the
					// visible rows.
					int maxItems = data.DefaultView.Count;

					if (direction == NavigationCommands.NextPage && lstGrid.SelectedIndex < maxItems - 1) {
						return true;
					} else if (direction == NavigationCommands.PreviousPage && lstGrid.SelectedIndex > 0) {
						return true;
					}

					return false;
				});
			editWnd.Move += new WinAddElement.MoveDelegate((direction) =>
				{
					var data = lstGrid.DataContext as DataTable;
					int maxItems = data.DefaultView.Count;

					if (direction == NavigationCommands.NextPage && lstGrid.SelectedIndex < maxItems - 1) {
						lstGrid.SelectedIndex++;
					} else if (direction == NavigationCommands.PreviousPage && lstGrid.SelectedIndex > 0) {
						lstGrid.SelectedIndex--;
					} else {
						return null;
					}

					return GetSelectedElement();
				});
			editWnd.Show();
		}

		/// <summary>
		/// Duplicates an existing element
		/// </summary>
		private void DuplicateElement(object sender, ExecutedRoutedEventArgs e) {
			// The selection is read before waiting on the worker, because the wait pumps the
			// dispatcher and a refresh could change the selection.
			var newElement = GetSelectedElement().ToRBElement();

			// Stop the current loader process if applicable
			if (worker != null && worker.IsBusy) {
				while (worker.IsBusy) {
					// Waiting for worker's abort mechanism to kick in
					// Use dispatcher to make sure we have a responsive UI
					Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
				}
			}

			// Save the copy on other thread
			worker = new BackgroundWorker();
			worker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
				// An id of -1 makes the save insert new rows for both the element and its resource
				// rather than updating the originals.
				newElement.ID = -1;
				// Duplicate resource
				var newResource = RenreNorDAL.GetResource(newElement.Resource.ID);
				newResource.ID = -1;
				newElement.Resource = newResource;

				// The suffix is the first five hex characters of a hash of the tick count, e.g.
				// "Label (Copy #3f9a1)", so repeated copies get distinct names.
				newElement.Name += string.Format(" (Copy #{0})", Utils.MD5(Environment.TickCount.ToString()).Substring(0, 5));
				RenreNorDAL.SaveElement(newElement, -1, newElement.BundleID);
			};

			// Finish up
			worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe) {
				SetStatus(null, false);

				// Report errors or continue
				if (rwe.Error != null) {
					DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
					return;
				} else {
					// Refresh the grid
					NavigationCommands.Refresh.Execute(null, this);
				}
			};

			// Do worker
			SetStatus("Saving...", true);
			worker.RunWorkerAsync();
		}

		/// <summary>
		/// Determines whether an element can be deleted
		/// </summary>
		private void CanExecuteDeleteElement(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = lstGrid != null && lstGrid.SelectedItem != null;
			e.Handled = true;
		}

		/// <summary>
		/// Deletes an existing element
		/// </summary>
		private void DeleteElement(object sender, ExecutedRoutedEventArgs e) {
			if (lstGrid.SelectedItem != null) {
				// Column 3 holds the element name and column 0 its id, matching the layout read in
				// GetSelectedElement.
				var rowValues = (lstGrid.SelectedItem as DataRowView).Row.ItemArray;
				string name = rowValues[3].ToString();
				string elementId = rowValues[0].ToString();

				if (DialogBox.Show(this, string.Format("The element '{0}' wil be deleted. Any resources or translations will be left intact.{1}{1}Are you sure?", name, Environment.NewLine), "Confirm Delete", DialogBox.DialogBoxType.YesNo, DialogBox.DialogBoxIcon.Warning, DialogBox.DialogBoxButton.No) == DialogBox.DialogBoxButton.Yes) {
					// Stop the current loader process if applicable
					if (worker != null && worker.IsBusy) {
						while (worker.IsBusy) {
							// Waiting for worker's abort mechanism to kick in
							// Use dispatcher to make sure we have a responsive UI
							Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
						}
					}

					// Delete the element on other thread
					worker = new BackgroundWorker();
					worker.DoWork += delegate(object s, DoWorkEventArgs dwe) {
						RenreNorDAL.DeleteElement(application.ID, elementId);
					};

					// Finish up
					worker.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs rwe) {
						SetStatus(null, false);

						// Report errors or continue
						if (rwe.Error != null) {
							DialogBox.Show(this, rwe.Error.Message, "Error", DialogBox.DialogBoxType.OK, DialogBox.DialogBoxIcon.Error);
							return;
						} else {
							// Refresh the grid
							NavigationCommands.Refresh.Execute(null, this);
						}
					};

					// Do worker
					SetStatus("Loading...", true);
					worker.RunWorkerAsync();
				}
			}
		}

		/// <summary>
		/// Opens the edit window when an element is double clicked
		/// </summary>
		private void lstGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			ApplicationCommands.Properties.Execute(null, this);
		}

		/// <summary>
		/// Filters the grid based on the parameter, or if null, filtering parameters
		/// </summary>
		private void FilterGrid(object sender, ExecutedRoutedEventArgs e) {
			StringBuilder filter = new StringBuilder();

			// Any parameter other than "clear" builds the filter from the inputs; "clear" empties
			// the text boxes and leaves an empty filter, which shows all rows.
			if (e.Parameter == null || e.Parameter as string != "clear") {
				// Each input is passed through the shared filter pattern before it is placed
				// inside the quoted like expression; an input reduced to nothing adds no
				// condition.
				string bundleFilter = txtBundleFilter.Text.Length > 0 ? Constants.FilterRegex.Replace(txtBundleFilter.Text, string.Empty) : string.Empty;
				string elementFilter = txtElementFilter.Text.Length > 0 ? Constants.FilterRegex.Replace(txtElementFilter.Text, string.Empty) : string.Empty;
				string elementCommentFilter = txtElementCommentFilter.Text.Length > 0 ? Constants.FilterRegex.Replace(txtElementCommentFilter.Text, string.Empty) : string.Empty;
				string resourceCommentFilter = txtResourceCommentFilter.Text.Length > 0 ? Constants.FilterRegex.Replace(txtResourceCommentFilter.Text, string.Empty) : string.Empty;
				string translationFilter = txtTranslationFilter.Text.Length > 0 ? Constants.FilterRegex.Replace(txtTranslationFilter.Text, string.Empty) : string.Empty;

				// Build the filter
				// Bundle filter
				if (!string.IsNullOrEmpty(bundleFilter)) {
					filter.Append("bundlename like ");
					// Combo indices map to the filterOptions order: 0 contains, 1 starts with, 2
					// ends with. Changing that array's order changes the match kind.
					switch (cboBundleFilter.SelectedIndex) {
						case 0:
							filter.Append("'%").Append(bundleFilter).Append("%'");
							break;
						case 1:
							filter.Append("'").Append(bundleFilter).Append("%'");
							break;
						case 2:
							filter.Append("'%").Append(bundleFilter).Append("'");
							break;
					}
				}

				// Element filter
				if (!string.IsNullOrEmpty(elementFilter)) {
					if (filter.Length > 0) { filter.Append(" and "); };
					filter.Append("elementname like ");
					switch (cboElementFilter.SelectedIndex) {
						case 0:
							filter.Append("'%").Append(elementFilter).Append("%'");
							break;
						case 1:
							filter.Append("'").Append(elementFilter).Append("%'");
							break;
						case 2:
							filter.Append("'%").Append(elementFilter).Append("'");
							break;
					}
				}

				// Element comment filter
				if (!string.IsNullOrEmpty(elementCommentFilter)) {
					if (filter.Length > 0) { filter.Append(" and "); };
					filter.Append("elementcomment like ");
					switch (cboElementCommentFilter.SelectedIndex) {
						case 0:
							filter.Append("'%").Append(elementCommentFilter).Append("%'");
							break;
						case 1:
							filter.Append("'").Append(elementCommentFilter).Append("%'");
							break;
						case 2:
							filter.Append("'%").Append(elementCommentFilter).Append("'");
							break;
					}
				}

				// Resource comment filter
				if (!string.IsNullOrEmpty(resourceCommentFilter)) {
					if (filter.Length > 0) { filter.Append(" and "); };
					filter.Append("resourcecomment like ");
					switch (cboResourceCommentFilter.SelectedIndex) {
						case 0:
							filter.Append("'%").Append(resourceCommentFilter).Append("%'");
							break;
						case 1:
							filter.Append("'").Append(resourceCommentFilter).Append("%'");
							break;
						case 2:
							filter.Append("'%").Append(resourceCommentFilter).Append("'");
							break;
					}
				}

				// Translation filter
				if (cboTranslationFilter.SelectedIndex == 3) {
					if (filter.Length > 0) { filter.Append(" and "); };
					// Language codes are bracketed because codes such as en-GB contain a hyphen
					// that a DataView expression would otherwise parse as minus.
					filter.Append("[").Append(cboTranslationFilterLanguage.SelectedValue).Append("] IS NULL");
				} else if (!string.IsNullOrEmpty(translationFilter)) {
					if (filter.Length > 0) { filter.Append(" and "); };
					filter.Append("[").Append(cboTranslationFilterLanguage.SelectedValue).Append("] like ");
					switch (cboTranslationFilter.SelectedIndex) {
						case 0:
							filter.Append("'%").Append(translationFilter).Append("%'");
							break;
						case 1:
							filter.Append("'").Append(translationFilter).Append("%'");
							break;
						case 2:
							filter.Append("'%").Append(translationFilter).Append("'");
							break;
					}
				}
			} else {
				// Clear filter
				txtBundleFilter.Text = string.Empty;
				txtElementFilter.Text = string.Empty;
				txtElementCommentFilter.Text = string.Empty;
				txtResourceCommentFilter.Text = string.Empty;
				txtTranslationFilter.Text = string.Empty;
			}

			// Refresh the filter
			var table = lstGrid.DataContext as DataTable;
			// No table is bound before the first load completes or after it fails, so there is
			// nothing to filter.
			if (table == null) {
				return;
			}
			table.DefaultView.RowFilter = filter.ToString();
			lstGrid.DataContext = table;

			int totalElements = table.Rows.Count;
			// Rows.Count is the loaded total, DefaultView.Count the rows left after filtering;
			// e.g. 120 loaded and 45 shown reports "120 elements (75 excluded by filters)".
			int excludedElements = totalElements - table.DefaultView.Count;
			SetStatus(string.Format("{0} {1}{2}", totalElements, totalElements == 1 ? "element" : "elements", excludedElements > 0 ? string.Format(" ({0} excluded by filters)", excludedElements) : string.Empty), false);
		}

		/// <summary>
		/// Determines whether or not the grid can be filtered, then filters accordingly
		/// </summary>
		private void UpdateFilters(object sender, EventArgs e) {
			// IsLoaded stops the SelectedIndex settings in the constructor from triggering
			// filtering before any data is bound.
			if (this.IsLoaded && chkLiveFilter.IsChecked.GetValueOrDefault() && chkLiveFilter.IsChecked.HasValue) {
				ApplicationCommands.Find.Execute(null, null);
			}
		}

		/// <summary>
		/// Sorts the grid by the given header
		/// </summary>
		private void OnColumnHeaderClick(object sender, RoutedEventArgs e) {
			if (e.OriginalSource is GridViewColumnHeader) {
				// Get the header data
				var column = (e.OriginalSource as GridViewColumnHeader).Column;
				// Columns without a display binding sort by their cell template's data type text;
				// a column yielding an empty name is not sortable.
				string sortName = column.DisplayMemberBinding == null ? (column.CellTemplate.DataType ?? string.Empty).ToString() : (column.DisplayMemberBinding as Binding).Path.Path;
				if (sortName.Length == 0) {
					return;
				}

				// Attach template and sort
				if (column.HeaderTemplate == ascSorted) {
					column.HeaderTemplate = descSorted;
					gridSort = sortName + " DESC";
				} else if (column.HeaderTemplate == descSorted) {
					column.HeaderTemplate = null;
					// An empty sort string returns the view to its natural row order.
					gridSort = "";
				} else {
					column.HeaderTemplate = ascSorted;
					gridSort = sortName + " ASC";
				}

				// Sort the grid
				(lstGrid.DataContext as DataTable).DefaultView.Sort = gridSort;
			}
		}

		/// <summary>
		/// Close the window
		/// </summary>
		private void CloseWindow(object sender, ExecutedRoutedEventArgs e) {
			this.Close();
		}
		#endregion

		/// <summary>
		/// Sets the status bar in the window
		/// </summary>
		private void SetStatus(string message, bool showProgress) {
			prgStatus.Visibility = showProgress ? Visibility.Visible : Visibility.Hidden;

			if (message == null) {
				lblStatus.Visibility = Visibility.Hidden;
			} else {
				lblStatus.Visibility = Visibility.Visible;
				lblStatus.Content = message;
			}
		}

		private void chkLiveFilter_Checked(object sender, RoutedEventArgs e) {
			RenreNorCommands.FilterGrid.Execute(null, this);
		}
	}
}
