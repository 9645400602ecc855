/*
 * Helpers the windows share: opening the help pages shipped beside the program, walking the visual
 * tree, and laying pairs of text out as a table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenreNor.Express {
    public static class WPFUtils {
        /// <summary>
        /// Opens a page of the help (index.html when page is null) in the default browser. The
        /// page may end in an anchor, as "Templates.html#add".
        /// </summary>
        public static void OpenHelp(string page) {
            string[] parts = (page ?? "index.html").Split(new char[] { '#' }, 2);
            string file = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help"), parts[0]);
            Process.Start(new Uri(file).AbsoluteUri + (parts.Length > 1 ? "#" + parts[1] : string.Empty));
        }

        /// <summary>
        /// Fills the choices of a source and a destination language, as WinCreateVariant and
        /// WinAutoTranslate offer them: the destination may be any culture, since it is usually a
        /// new language, and the source one of the languages in use, loaded off the UI thread;
        /// options is enabled once they are there.
        /// </summary>
        public static void FillLanguageChoices(Window owner, ComboBox source, ComboBox destination, UIElement options) {
            destination.ItemsSource = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => c.Name.Length > 0).OrderBy(c => c.EnglishName)
                .Select(c => new KeyValuePair<string, CultureInfo>(c.Name, c)).ToList();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, dwe) => {
                dwe.Result = RenreNor.DAL.RenreNorDAL.GetUniqueLanguages().ToList();
            };
            worker.RunWorkerCompleted += (s, rwe) => {
                if (rwe.Error != null) {
                    DialogBox.ShowAlert(owner, "Error loading languages: " + rwe.Error.Message, "Database Error");
                    return;
                }
                source.ItemsSource = rwe.Result as List<KeyValuePair<string, CultureInfo>>;
                options.IsEnabled = true;
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Finds the first descendant of the given type, depth first; null if there is none.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++) {
                Visual child = VisualTreeHelper.GetChild(parent, i) as Visual;
                T found = child as T ?? (child != null ? GetVisualChild<T>(child) : null);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the nearest ancestor of the given type (or the element itself); null if there is none.
        /// </summary>
        public static DependencyObject GetParentOfType(DependencyObject element, Type type) {
            while (element != null && !type.IsInstanceOfType(element)) {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element;
        }

        /// <summary>
        /// A two-column table with a row per pair; the first pair is the bold heading row.
        /// </summary>
        public static Table GenerateFlowTable(IEnumerable<KeyValuePair<string, string>> values) {
            Table table = new Table();
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());
            TableRowGroup rows = new TableRowGroup();
            foreach (KeyValuePair<string, string> pair in values) {
                TableRow row = new TableRow();
                row.Cells.Add(new TableCell(new Paragraph(new Run(pair.Key))));
                row.Cells.Add(new TableCell(new Paragraph(new Run(pair.Value))));
                if (rows.Rows.Count == 0) {
                    row.FontWeight = FontWeights.Bold;
                }
                rows.Rows.Add(row);
            }
            table.RowGroups.Add(rows);
            return table;
        }
    }
}
