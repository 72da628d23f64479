/*
 * Accepts a value only when its string form parses as an unsigned 32-bit integer; null, empty,
 * negative or fractional values fail with "<name> is required".
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Jalnovel.WPF.Service.Validation
{
    public sealed class RequiredUInt : ValidationAttribute
    {
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            uint result;

            if (value != null && uint.TryParse(value.ToString(), out result))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult(string.Format("{0} is required", validationContext.DisplayName), new List<string> { validationContext.DisplayName });
        }
    }
}
