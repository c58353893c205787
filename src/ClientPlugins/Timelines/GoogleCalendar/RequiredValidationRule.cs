/*
 * WPF validation rule that rejects a value whose string form is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule: ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);
            if(value == null)
            {
                // Null is mapped to an empty string so the length check rejects it instead of
                // throwing.
                value = string.Empty;
            }

            // A value made only of spaces has a nonzero length and so passes.
            if(value.ToString().Length <= 0)
            {
                result = new ValidationResult(false, "Multi field required");
            }

            return result;
        }

    }
}
