/*
 * xUnit tests for the model validation rules. Operator and Tool are checked through their own
 * Validate, HasErrors and GetErrors members. The comparison, required-uint and nested-object
 * attributes are checked on small private models, using the DataAnnotations Validator through the
 * Validate and Errors helpers.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Jalnovel.WPF.Service.Models;
using Jalnovel.WPF.Service.Validation;
using Xunit;

namespace Jalnovel.OperatorIdCardManager.Tests
{
    /// <summary>
    /// The model validation of the service library.
    /// </summary>
    public class ValidationTests
    {
        [Fact]
        public void OperatorLevelsMustBeInRangeAndEavBelowElv()
        {
            var op = new Operator { EavLevel = 100, ElvLevel = 400 };
            op.Validate();
            Assert.False(op.HasErrors);

            op.EavLevel = 400;
            op.Validate();
            // With both levels at 400 the error names both members, so EAV must be strictly below
            // ELV; sorting names descending puts "ElvLevel" before "EavLevel" because 'l' sorts
            // after 'a'.
            Assert.Equal(new[] { "ElvLevel", "EavLevel" }, op.GetErrors().SelectMany(e => e.MemberNames).OrderByDescending(n => n));

            op.ElvLevel = 1000;
            op.Validate();
            // An ELV of 1000 is one past the allowed 1–999 range.
            Assert.Contains(op.GetErrors(), e => e.ErrorMessage == "ELV must be between 1 and 999");
        }

        [Fact]
        public void ToolVibrationLevelAndCorrectionFactorRanges()
        {
            var tool = new Tool { VibrationLevel = 5, VibrationCorrectionFactor = null };
            tool.Validate();
            Assert.False(tool.HasErrors);

            tool.VibrationCorrectionFactor = 11;
            tool.Validate();
            // A null factor passed at the start, but 11 gives exactly one error, on the factor
            // alone.
            Assert.Equal("VibrationCorrectionFactor", tool.GetErrors().Single().MemberNames.Single());
        }

        [Fact]
        public void ComparisonsAllowEqualValuesOnlyWhenAskedAndNameUnknownProperties()
        {
            // Equal values of 5 pass only because allowEqualValues is true; Strict uses the
            // default and fails at 5.
            Assert.Empty(Errors(new Levels { Low = 5, High = 5 }));
            Assert.Equal(new[] { "Strict must be less than High" }, Errors(new Levels { Low = 5, High = 5, Strict = 5 }));
            // A comparison naming a property the type lacks gives a validation error rather than
            // throwing.
            Assert.Equal(new[] { "Unknown property - Missing" }, Errors(new UnknownComparison()));
        }

        [Fact]
        public void RequiredUIntAndNestedObjectValidation()
        {
            Assert.Equal(new[] { "Count is required" }, Errors(new Holder { Count = "-1", Tool = new Tool() }));
            // A null nested object gives no error.
            Assert.Empty(Errors(new Holder { Count = "3", Tool = null }));

            // Errors inside the nested Tool come back as one CompositeValidationResult that holds
            // the inner results.
            var nested = Validate(new Holder { Count = "3", Tool = new Tool { VibrationLevel = 1000 } }).Single();
            Assert.IsType<CompositeValidationResult>(nested);
            Assert.Equal("VibrationLevel", ((CompositeValidationResult)nested).Results.Single().MemberNames.Single());
        }

        private static string[] Errors(object model) => Validate(model).Select(r => r.ErrorMessage).ToArray();

        private static ValidationResult[] Validate(object model)
        {
            var results = new System.Collections.Generic.List<ValidationResult>();
            // Passing true runs every validation attribute, not only Required, so the range and
            // comparison checks take part.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.ToArray();
        }

        private class Levels
        {
            [LessThan("High", allowEqualValues: true)]
            public int Low { get; set; }

            [GreaterThan("Low", allowEqualValues: true)]
            public int High { get; set; }

            [LessThan("High")]
            public int? Strict { get; set; }
        }

        private class UnknownComparison
        {
            [GreaterThan("Missing")]
            public int Other { get; set; }
        }

        private class Holder
        {
            [RequiredUInt]
            public string Count { get; set; }

            [ValidateObject]
            public Tool Tool { get; set; }
        }
    }
}
