/*
 * Converts data into display values for WPF bindings, one way only: every ConvertBack throws
 * NotSupportedException. Two converters turn language-code lists into a sorted culture dictionary
 * or a sorted, comma-joined list of English names. Two map a key/value pair to a 16px pack-URI
 * icon and fall back to an empty BitmapImage when no path applies. WidthConverter sizes a GridView
 * column from its owning ListView, either as a fraction of the list width or as the space the
 * other columns leave.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using RenreNor.Core;
using System.Globalization;
using System.Linq;
using RenreNor.Core.Comparers;

namespace RenreNor.Express.Converters {
	public class LanguageCodeListConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) {
				return null;
			}
			List<String> data = value as List<String>;
			// Keys are language codes and values are the CultureInfo returned by
			// Utils.GetCultureInfo; ordering comes from the first comparer and key equality from
			// the second.
			ObservableSortedDictionary<string, CultureInfo> records = new ObservableSortedDictionary<string, CultureInfo>(new CultureInfoEnglshNameComparer(), new StringEqualityComparer());
			foreach (String str in data) {
				var ci = Utils.GetCultureInfo(str);
				if (str != null) {
					records.Add(str, ci);
				}
			}
			return records;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}

	}

	public class LanguageCodeListStringifier : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Anything that is not a string sequence, such as a single string being bound, yields
			// null rather than an exception.
			if (value == null || !(value is IEnumerable<string>)) {
				return null;
			}
			IEnumerable<string> data = value as IEnumerable<string>;
			List<string> strings = new List<string>();
			foreach (string str in data) {
				// A code that CultureInfo rejects is kept as the raw code, so one bad entry does
				// not drop the rest from the list.
				try {
					strings.Add(CultureInfo.GetCultureInfo(str).EnglishName);
				}
				catch {
					strings.Add(str);
				}
			}
			// Sorting happens after the codes become English names, so the list reads
			// alphabetically by name, not by code.
			strings.Sort();
			return Utils.Implode(strings, ", ", false);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	public class ActionToImage : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) {
				return null;
			}
			System.Windows.Media.Imaging.BitmapImage ret = null;
			String path = string.Empty;
			// Any other value type leaves path empty, and the empty Uri below throws, giving an
			// empty image.
			if (value is KeyValuePair<string, ChangeableBundle>) {
				KeyValuePair<string, ChangeableBundle> item = (KeyValuePair<string, ChangeableBundle>)value;
				switch (item.Value.Mode) {
					case ChangeableBundle.ChangeMode.None:
						path = "pack://application:,,,/Resources/images/bundle_16.png";
						break;
					case ChangeableBundle.ChangeMode.Add:
						path = "pack://application:,,,/Resources/images/bundle_add_16.png";
						break;
					case ChangeableBundle.ChangeMode.Edit:
						path = "pack://application:,,,/Resources/images/bundle_edit_16.png";
						break;
					case ChangeableBundle.ChangeMode.Delete:
						path = "pack://application:,,,/Resources/images/bundle_delete_16.png";
						break;
				}
			}
			try {
				ret = new System.Windows.Media.Imaging.BitmapImage(new Uri(path, UriKind.Absolute));
			}
			catch {
				ret = new System.Windows.Media.Imaging.BitmapImage();
			}
			return ret;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}


	public class FormatToImageConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) {
				return null;
			}
			System.Windows.Media.Imaging.BitmapImage ret = null;
			String path = string.Empty;
			if (value is KeyValuePair<string, string>) {
				KeyValuePair<string, string> item = (KeyValuePair<string, string>)value;
				string formatString = item.Value;
				int id;
				// A numeric value skips the enum lookup entirely and goes straight to the
				// key-based fallback below.
				if (!int.TryParse(formatString, out id)) { //Not an id, should be an enum
					try {
						Constants.ResourceType rt = (Constants.ResourceType)Enum.Parse(typeof(Constants.ResourceType), formatString, true);
						switch (rt) {
							case Constants.ResourceType.CSHARP:
								path = "pack://application:,,,/Resources/images/page_white_visualstudio.png";
								break;
							case Constants.ResourceType.PHP:
								path = "pack://application:,,,/Resources/images/pda.png";
								break;
							case Constants.ResourceType.REScript:
								path = "pack://application:,,,/Resources/images/page_white_mozilla.png";
								break;
							case Constants.ResourceType.JAVA:
								path = "pack://application:,,,/Resources/images/page_white_java.png";
								break;
							case Constants.ResourceType.JSON:
								path = "pack://application:,,,/Resources/images/page_white_tux.png";
								break;
						}
					}
					catch{}
				}

				// The fallback decides only from the key text: for example, a key of "My PHP
				// export" gets the PHP page icon and any other key gets the generic template icon.
				if (path == string.Empty) {
					//Use description to see if is good
					if (item.Key.ToLower().Contains("php")) {
						path = "pack://application:,,,/Resources/images/page_white_php.png";
					} else {
						path = "pack://application:,,,/Resources/images/templates_16.png";
					}
				}
			}
			try {
				ret = new System.Windows.Media.Imaging.BitmapImage(new Uri(path, UriKind.Absolute));
			}
			catch {
				ret = new System.Windows.Media.Imaging.BitmapImage();
			}
			return ret;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	public class WidthConverter : IValueConverter {
		public Object Convert(Object value, Type type, Object parameter, CultureInfo culture) {
			if (value == null) {
				return null;
			}
			System.Windows.Controls.ListView lv = value as System.Windows.Controls.ListView;
			System.Windows.Controls.GridView gridView = lv.View as System.Windows.Controls.GridView;
			int minWidth = 0;
			// An integer parameter is a minimum width; anything else that fails to parse as an
			// integer is read as a fraction, and no parameter means a minimum of 0.
			bool PercentageColumn = (parameter != null) && !int.TryParse(parameter.ToString(), out minWidth);
			if (PercentageColumn) {
				string percent = parameter.ToString();
				// The final character is dropped before parsing, so "0.25%" becomes 0.25 and
				// returns a quarter of the list's ActualWidth.
				double per = double.Parse(percent.Substring(0, percent.Length - 1), CultureInfo.InvariantCulture);
				return (lv.ActualWidth * per);
			}
			double otherColumnsWidth = 0;
			// The loop stops before the last column, so the width measured is the room left for
			// the final column.
			for (int i = 0; i < gridView.Columns.Count - 1; i++) {
				otherColumnsWidth += gridView.Columns[i].ActualWidth;
			}
			double width = lv.ActualWidth - otherColumnsWidth;
			// For example, a 500 wide list with columns of 100 and 150 gives 250; with a parameter
			// of 300 the result is clamped up to 300.
			return width > minWidth ? width : minWidth;
		}


		public Object ConvertBack(Object o, Type type, Object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

}
