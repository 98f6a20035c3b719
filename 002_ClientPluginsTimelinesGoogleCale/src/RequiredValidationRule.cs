/*
 * Rejects a null, non-string or empty-string value with the message "Invalid API key"; any
 * non-empty string passes.
 */
namespace ClientPlugins.Timelines.GoogleCalendar
{
  using System.Globalization;
  using System.Windows.Controls;

  public class RequiredValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (value == null || (value as string ?? string.Empty).Length <= 0)
        return new ValidationResult(false, "Invalid API key");

      return ValidationResult.ValidResult;
    }
  }
}
