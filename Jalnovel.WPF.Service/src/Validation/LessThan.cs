using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Jalnovel.WPF.Service.Validation
{
    /// <summary>
    /// Represents a custom validation attribute for <see cref="System.ComponentModel.DataAnnotations.ValidationAttribute"/>
    /// that validates a property is less than another property.
    /// </summary>
    public sealed class LessThan : ValidationAttribute
    {
        /// <summary>
        /// Private field that stores the name of the property to compare.
        /// </summary>
        private readonly string otherPropertyName;

        /// <summary>
        /// Private readonly field that stores the state of whether to allow equal values to be valid.
        /// </summary>
        private readonly bool allowEqualValues;

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="otherPropertyName">The name of the property used for comparison</param>
        /// <param name="allowEqualValues">State of whether to allow equal values to be valid.</param>
        public LessThan(string otherPropertyName, bool allowEqualValues = false)
        {
            this.otherPropertyName = otherPropertyName;
            this.allowEqualValues = allowEqualValues;
        }

        /// <summary>
        /// Determines if the value of the property is less than the value of another property.
        /// </summary>
        /// <param name="value">The value that should be validated</param>
        /// <param name="validationContext">The context the validation must take place within</param>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // The other property is looked up by name on the runtime type, so a misspelled or
            // renamed property fails validation with an "Unknown property" message rather than
            // throwing.
            var propInfo = validationContext.ObjectType.GetProperty(otherPropertyName);

            if (propInfo == null)
            {
                return new ValidationResult(string.Format("Unknown property - {0}", otherPropertyName), new List<string> { validationContext.DisplayName });
            }

            var otherVal = propInfo.GetValue(validationContext.ObjectInstance, null);

            // A null on either side counts as valid, so pair this with a required check when a
            // missing value must be rejected.
            if (value == null || otherVal == null)
                return ValidationResult.Success;

            // Equality uses object.Equals before conversion, so values of different boxed types
            // (an int and a ushort of equal value) are not treated as equal here.
            if (allowEqualValues && otherVal.Equals(value))
                return ValidationResult.Success;

            // Both sides are compared as doubles; a value that cannot convert to a number throws
            // instead of producing a validation error.
            var otherValue = Convert.ToDouble(otherVal);

            if (Convert.ToDouble(value) < otherValue)
                return ValidationResult.Success;

            return new ValidationResult(string.Format("{0} must be less than {1}", validationContext.DisplayName, otherPropertyName), new List<string> { validationContext.DisplayName });
        }
    }
}
