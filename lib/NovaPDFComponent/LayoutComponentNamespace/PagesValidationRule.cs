using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    /// <summary>
    /// Checks the pages ranges typed in the pages atom against the pattern the selected object allows
    /// </summary>
    public class PagesValidationRule : ValidationRule
    {
        /// <summary>
        /// Gets or sets the pattern of valid ranges (one page for a signature, ranges for the others)
        /// </summary>
        public static string Pattern { get; set; } = "^([0-9]+|[0-9]+-[0-9]+)(,([0-9]+|[0-9]+-[0-9]+))*$";

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value is string && Regex.IsMatch((string)value, Pattern))
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, LayoutComponent._resources["InvalidPages"]);
        }
    }
}
