/*
 * Describes a tool as deserialized by ToolsApi.GetAsync, with data-annotation limits that
 * BindableBase.Validate checks when called: text fields up to 16 characters, VibrationLevel 0 to
 * 999 and VibrationCorrectionFactor 0 to 10.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalnovel.WPF.Service.Models
{
    public class Tool : BindableBase
    {
        public int ToolId { get; set; }

        [MaxLength(16)]
        public string CustomerToolId { get; set; }

        public int CustomerId { get; set; }
        public string Project { get; set; }

        [MaxLength(16)]
        public string Manufacturer { get; set; }

        [MaxLength(16)]
        public string Model { get; set; }

        [MaxLength(16)]
        public string Name { get; set; }

        [Required]
        [Range(0, 999)]
        public double VibrationLevel { get; set; }

        public double? SoundPressure { get; set; }

        public int? Weight { get; set; }

        /// <summary>
        /// A null factor passes, since Range skips null values.
        /// </summary>
        [Range(0d, 10d)]
        public double? VibrationCorrectionFactor { get; set; }

        public string GroupName { get; set; }
    }
}
