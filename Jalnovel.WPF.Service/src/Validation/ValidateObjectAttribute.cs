using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Jalnovel.WPF.Service.Validation
{
    /// <summary>
    /// Represents a custom validation attribute for <see cref="System.ComponentModel.DataAnnotations.ValidationAttribute"/>
    /// that should be used to validate a custom object type.
    /// </summary>
    public class ValidateObjectAttribute : ValidationAttribute
    {
        /// <summary>
        /// Ensures the object inside the bindable property is valid and sets the error message if not
        /// </summary>
        /// <param name="value">The value that should be validated</param>
        /// <param name="validationContext">The context the validation must take place within</param>
        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            // A null object has nothing to validate inside it; the ValidationContext constructor
            // would reject it with an exception.
            if (value == null) return ValidationResult.Success;

            var results = new List<ValidationResult>();

            var context = new ValidationContext(value, null, null);

            // Only the nested object's own attributes are checked; objects nested deeper are not
            // visited unless they also carry this attribute.
            Validator.TryValidateObject(value, context, results, true);

            if (results.Count != 0)
            {
                // The composite has no member names, so GetErrors by property name will not find
                // it; the nested failures are in Results.
                var compositeResults = new CompositeValidationResult($"Validation for {validationContext.DisplayName} failed!");

                results.ForEach(compositeResults.AddResult);

                return compositeResults;
            }

            return ValidationResult.Success;
        }
    }

    /// <summary>
    /// A single failure that groups the individual results of a nested object's validation.
    /// </summary>
    public class CompositeValidationResult : ValidationResult
    {
        /// <summary>
        /// Gets the <see cref="IEnumerable{T}"/> of <see cref="ValidationResult"/> which has 
        /// been added to this composite
        /// </summary>
        public IEnumerable<ValidationResult> Results
        {
            get
            {
                return _results;
            }
        }

        /// <summary>
        /// Private readonly distrubuted result list
        /// </summary>
        private readonly List<ValidationResult> _results = new List<ValidationResult>();

        /// <summary>
        /// Initializes a new <see cref="CompositeValidationResult"/> class with an error message.
        /// </summary>
        /// <param name="errorMessage">The error messate associated for this validation result</param>
        public CompositeValidationResult(string errorMessage)
            : base(errorMessage)
        { }

        /// <summary>
        /// Initializes a new <see cref="CompositeValidationResult"/> class with an error message
        /// and a list of propety names that has caused the validation to fail.
        /// </summary>
        /// <param name="errorMessage">The error messate associated for this validation result</param>
        /// <param name="memberNames">A <see cref="IEnumerable{T}"/> of strings containing the list of property names that caused
        /// the validation to fail.</param>
        public CompositeValidationResult(string errorMessage, IEnumerable<string> memberNames)
            : base(errorMessage, memberNames)
        { }

        /// <summary>
        /// Initializes a new <see cref="CompositeValidationResult"/> class with a from another result.
        /// </summary>
        /// <param name="validationResult">The <see cref="ValidationResult" /> to use to initialize this class.</param>
        protected CompositeValidationResult(ValidationResult validationResult)
            : base(validationResult)
        { }

        /// <summary>
        /// Adds a <see cref="ValidationResult"/> to the current <see cref="CompositeValidationResult"/>.
        /// </summary>
        /// <param name="validationResult">The result to add</param>
        public void AddResult(ValidationResult validationResult)
        {
            _results.Add(validationResult);
        }
    }
}
