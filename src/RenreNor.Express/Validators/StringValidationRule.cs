/*
 * Validates a bound value's string length against an optional minimum and maximum, returning the
 * configured message when it fails. WPF calls Validate during a binding update, as when the
 * database settings boxes are pushed before their values are checked.
 */
using System.Globalization;
using System.Windows.Controls;

namespace RenreNor.Express.Validators {
	public class StringValidationRule : ValidationRule {
		/// <summary>
		///	enforces minimum length on the string
		/// </summary>
		public int MinimumLength {
			get {
				return minLength;
			}
			set {
				minLength = value;
			}
		}

		/// <summary>
		///	enforces maximum length on the string (-1 == no max length)
		/// </summary>
		public int MaximumLength {
			get {
				return maxLength;
			}
			set {
				maxLength = value;
			}
		}

		/// <summary>
		///	gets or sets the error message to return when
		///	the string doesn't pass our enforcement rules
		/// </summary>
		public string ErrorMessage {
			get {
				return errorMessage;
			}
			set {
				errorMessage = value;
			}
		}

		/// <summary>
		///	gets or sets whether we should be performing our 
		///	enforcement rules on the string
		/// </summary>
		public bool IsEnabled {
			get {
				return enabled;
			}
			set {
				enabled = value;
			}
		}

		// vars
		int minLength = -1;
		/// <summary>
		/// With both defaults at -1, any string passes, since no length is below -1 and the maximum
		/// check is skipped.
		/// </summary>
		int maxLength = -1;
		string errorMessage = string.Empty;
		bool enabled = true;

		/// <summary>
		///	constructor
		/// </summary>
		public StringValidationRule() { }

		/// <summary>
		///	constructor
		/// </summary>
		public StringValidationRule(int minLength, int maxLength, string errorMessage) {
			this.minLength = minLength;
			this.maxLength = maxLength;
			this.errorMessage = errorMessage;
		}

		/// <summary>
		/// A null value is checked as an empty string. The maximum applies only when above zero, so
		/// 0 also means no maximum. Example: MinimumLength 1 with "" fails (0 &lt; 1);
		/// MaximumLength 25 with 26 characters fails; both return ErrorMessage as the error
		/// content.
		/// </summary>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
			// assume all is well
			ValidationResult result = new ValidationResult(true, null);

			// convert value to string
			string inString = (value ?? string.Empty).ToString();

			// min/max enforcement
			if (this.IsEnabled && ((inString.Length < this.MinimumLength) || ((this.MaximumLength > 0) && (inString.Length > this.MaximumLength)))) {
				result = new ValidationResult(false, this.ErrorMessage);
			}

			return result;
		}
	}
}
