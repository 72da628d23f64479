/*
 * Holds one operator's card details as a plain data object, with no card access or validation of
 * its own.
 */
using Serilog;

namespace Jalnovel.Apps.OperatorIdCardManager.Models
{
    public class RFIDCardDetails
    {
        #region Constructors
        /// <summary>
        /// The nullable numbers start at 0 rather than null, so an empty instance reads as zero
        /// values.
        /// </summary>
        public RFIDCardDetails()
        {
            Forename = null;
            Surname = null;
            CSCSID = 0;
            UniqueOperatorId = null;
            ELV = 0;
            EAV = 0;
        }

        /// <summary>
        /// Parameter order puts surname before forename, the reverse of the property order.
        /// </summary>
        public RFIDCardDetails(string surname, string forename, uint cscsId, string operatorId, ushort elv, ushort eav)
        {
            Forename = forename;
            Surname = surname;
            CSCSID = cscsId;
            UniqueOperatorId = operatorId;
            ELV = elv;
            EAV = eav;
        }
        #endregion

        public string Forename
        {
            get;
            set;
        }

        public string Surname
        {
            get;
            set;
        }

        public uint? CSCSID
        {
            get;
            set;
        }

        public string UniqueOperatorId
        {
            get;
            set;
        }

        public ushort? ELV
        {
            get;
            set;
        }

        public ushort? EAV
        {
            get;
            set;
        }

    }
}
