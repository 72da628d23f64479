using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Jalnovel.WPF.Service.Models
{
    /// <summary>
    /// Base for models that notify the UI of changes and expose DataAnnotations errors through
    /// INotifyDataErrorInfo.
    /// </summary>
    public class BindableBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private Dictionary<string, string> _validationErrors = new Dictionary<string, string>();
        private List<ValidationResult> _validationResults = new List<ValidationResult>();

        /// <summary>
        /// Occurs when a property is validated and its validation state has changed.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Occurs when the object is validated.
        /// </summary>
        public event EventHandler<EventArgs> OnValidated;

        /// <summary>
        /// Occurs when a property is has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the validation results that occurred after a call to the <see cref="Validate()"/> method.
        /// </summary>
        /// <returns>A sequence of <see cref="ValidationResult"/> or an empty sequence.</returns>
        public IEnumerable<ValidationResult> GetErrors() => _validationResults;

        /// <summary>
        /// Gets the validation results that occurred after a call to the <see cref="Validate()"/> method
        /// related to the given property.
        /// </summary>
        /// <returns>A sequence of <see cref="ValidationResult"/> or an empty sequence.</returns>
        public IEnumerable GetErrors(string propertyName) => _validationResults.Where(v => v.MemberNames.Contains(propertyName));

        /// <summary>
        /// True when the last full or per-property validation left any result behind.
        /// </summary>
        public bool HasErrors => _validationResults.Count > 0;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event. 
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Executes validation on the object instance that contains ValidationAtrributes.
        /// 
        /// This will result in the <see cref="OnValidated"/> event being raised.
        /// </summary>
        public virtual void Validate()
        {
            var context = new ValidationContext(this, null, null);
            var results = new List<ValidationResult>();

            // Passing true checks every attribute, not only Required; the results replace the
            // previous list entirely.
            Validator.TryValidateObject(this, context, results, true);

            // Validate does not raise ErrorsChanged, so bound controls learn of the new results
            // only through OnValidated.
            _validationResults = results;

            OnValidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executes validation on a specific property that contains <see cref="ValidationAttribute"/>.
        /// 
        /// This will result in the <see cref="ErrorsChanged"/> event being raised.
        ///
        /// <note type="note">
        /// This method will raise the ErrorsChanged event even if the validated property is not invalid
        /// in case the property was previously invalid. The purpose is to trigger notifications to the UI
        /// that the property is now valid.
        /// </note>
        /// </summary>
        /// <param name="propertyName">The name of the property that should be validated.</param> 
        /// <param name="value">The value of the property that should be validated.</param>
        protected virtual void ValidateProperty(string propertyName, object value)
        {
            // The previous state is captured first so the event below fires only when the property
            // moves between valid and invalid.
            var hasErrors = _validationResults.Any(r => r.MemberNames.Contains(propertyName));

            // Old results for this property are removed before revalidating so they don't pile up
            // as duplicates.
            _validationResults.RemoveAll(v => v.MemberNames.Contains(propertyName));

            var ctx = new ValidationContext(this);
            // MemberName must be set, otherwise TryValidateProperty throws because it cannot find
            // the attributes.
            ctx.MemberName = propertyName;   // Support for MVVM

            // The value is checked before it is stored, so cross-property rules compare it with
            // the other property's current stored value.
            Validator.TryValidateProperty(value, ctx, _validationResults);

            // Holds whether the property now has errors, not whether anything changed.
            var validationChanged = _validationResults.Any(r => r.MemberNames.Contains(propertyName));

            if (hasErrors != validationChanged)
            {
                // We need to inform the GUI that the property validation has changed
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }
    }
}
