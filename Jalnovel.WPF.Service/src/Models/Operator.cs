/*
 * Represents an operator as returned by OperatorsApi and bound to the UI. Content, IsEnabled,
 * CustomCardId, ElvLevel and EavLevel raise PropertyChanged on every set. The two level setters
 * also validate the incoming value through BindableBase.ValidateProperty before storing it,
 * keeping each level within 1 to 999 and ElvLevel above EavLevel.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Jalnovel.WPF.Service.Validation;

namespace Jalnovel.WPF.Service.Models
{
    public class Operator : BindableBase
    {
        public string Content
        {
            get => content;
            set
            {
                content = value;

                RaisePropertyChanged("Content");
            }
        }
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;

                RaisePropertyChanged("IsEnabled");
            }
        }
        /// <summary>
        /// A new operator starts with Content "Write" and IsEnabled true.
        /// </summary>
        private string content = "Write";
        private bool isEnabled = true;

        public UInt16 CustomerId { get; set; }
        [MaxLength(16)]
        public string OperatorId { get; set; }

        private ushort eavLevel;
        private ushort elvLevel;
        private string customCardId;

        [MaxLength(16)]
        public string CustomCardId
        {
            get => customCardId;
            set
            {
                customCardId = value;

                RaisePropertyChanged("CustomCardId");
            }
        }
        [MaxLength(16)]
        public string FirstName { get; set; }
        [MaxLength(16)]
        public string LastName { get; set; }

        [Range(1, 999, ErrorMessage = "ELV must be between 1 and 999")]
        [GreaterThan("EavLevel", allowEqualValues: false)]
        public ushort ElvLevel
        {
            get
            {
                return elvLevel;
            }
            set
            {
                // Validation runs before the field is stored and compares the new value with the
                // current EavLevel, but only this property's errors are refreshed; e.g. ElvLevel 5
                // with EavLevel 7 flags ElvLevel, and a later EavLevel 3 passes without clearing
                // that ElvLevel error.
                ValidateProperty("ElvLevel", value);

                elvLevel = value;

                RaisePropertyChanged("ElvLevel");
            }
        }

        [Range(1, 999, ErrorMessage = "EAV must be between 1 and 999")]
        [LessThan("ElvLevel", allowEqualValues: false)]
        public ushort EavLevel
        {
            get
            {
                return eavLevel;
            }
            set
            {
                ValidateProperty("EavLevel", value);

                eavLevel = value;

                RaisePropertyChanged("EavLevel");
            }
        }
        public Nullable<UInt32> CSCSId { get; set; }
    }
}
