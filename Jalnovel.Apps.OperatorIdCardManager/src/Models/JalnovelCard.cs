/*
 * Represents one operator ID card as in-memory blocks and moves them between memory and a card
 * reader through an ICardReaderContext. Names are 16-byte ASCII in sector 0 blocks 1 and 2, while
 * operator fields and the card-type byte share sector 5 block 0, which Operator1 wraps. Fill loads
 * blocks from a card. Write, Update and InitialiseCard push them back after writing or checking
 * the sector 0 and 5 trailers, and the check judges the trailer bytes held in memory, which Fill
 * loads.
 */
using Jalnovel.RFID.Driver;
using Jalnovel.RFID.Driver.HID;
using Jalnovel.RFID.Driver.Models;
using Jalnovel.WPF.Service.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalnovel.Apps.OperatorIdCardManager.Models
{
    public class JalnovelCard : MifareCard
    {
        #region Fields
        /// <summary>
        /// Set once the trailers have been confirmed or rewritten, so later Write or Update calls
        /// on this instance skip the trailer check.
        /// </summary>
        private bool cardSecurityIsValid;
        #endregion

        #region Properties

        public string FirstName
        {
            get
            {
                byte[] data = Sector0.Block2.Data;
                // Trim() leaves '\0' alone because it is not whitespace, so the second Trim
                // removes the zero padding the setter adds; for example, 'Ann' stored as 3 letters
                // plus 13 zeros reads back as 'Ann'.
                string result = Encoding.ASCII.GetString(data).Trim().Trim('\0');
                return result;
            }
            set
            {
                // Cuts input to 16 characters, one byte each in ASCII, so it fits the 16-byte
                // block; value must not be null, and characters outside ASCII are encoded as '?'.
                if (value.Length > 16)
                {
                    value = value.Substring(0, 16);
                }
                byte[] bytes = Encoding.ASCII.GetBytes(value);
                // A fresh zeroed buffer pads a shorter name and clears any longer name left in the
                // block before it is copied over.
                byte[] data = new byte[16];
                bytes.CopyTo(data, 0);
                data.CopyTo(Sector0.Block2.Data, 0);
            }
        }

        public string LastName
        {
            get
            {
                byte[] data = Sector0.Block1.Data;
                string result = Encoding.ASCII.GetString(data).Trim().Trim('\0');
                return result;
            }
            set
            {
                if (value.Length > 16)
                {
                    value = value.Substring(0, 16);
                }
                byte[] bytes = Encoding.ASCII.GetBytes(value);
                byte[] data = new byte[16];
                bytes.CopyTo(data, 0);
                data.CopyTo(Sector0.Block1.Data, 0);
            }
        }

        public MifareOperator Operator1
        {
            get;
            set;
        }

        public CardTypeName CardType
        {
            get
            {
                // Byte 15 of sector 5 block 0 holds the card type; any value other than 1 throws
                // instead of being cast.
                byte cardType = Sector5.Block0.Data[15];
                if (cardType != 1) throw new ArgumentException("Invalid Card Type");
                return (CardTypeName)cardType;
            }
            set
            {
                // Only Standard1k may be set; the byte changes in memory and reaches the card only
                // when block 20 is written.
                if (value != CardTypeName.Standard1k) throw new ArgumentException("Invalid Card Type");
                Sector5.Block0.Data[15] = (byte)value;
            }
        }

        #endregion

        #region Construction

        public JalnovelCard()
        {
            InitialiseBlocks();
        }

        public JalnovelCard(Operator jalnovelOperator)
        {
            InitialiseBlocks();
            FirstName = jalnovelOperator.FirstName;
            LastName = jalnovelOperator.LastName;
            Operator1 = new MifareOperator(Sector5.Block0.Data);
            Operator1.OperatorId = jalnovelOperator.OperatorId;
            Operator1.CustomerId = jalnovelOperator.CustomerId;
            Operator1.EAV = jalnovelOperator.EavLevel;
            Operator1.ELV = jalnovelOperator.ElvLevel;
            CardType = CardTypeName.Standard1k;
        }

        #endregion

        #region MifareCard

        public void InitialiseCard(ICardReaderContext context)
        {
            // Trailers are written first, so block 20 can then be written with the 2, 97 arguments
            // that Sector5IsSecured authenticates with.
            WriteTrailerBlocks(context);
            CardType = CardTypeName.Standard1k;
            WriteBlock(context, 20, Sector5.Block0.Data, 2, 97);
        }

        public override void Fill(ICardReaderContext context)
        {
            // Other card types leave every block, Operator1 and UID unchanged.
            if (context.CardType == CardTypeName.Standard1k || context.CardType == CardTypeName.NativeProximityHID)
            {
                // Each reply is cut to its first 16 bytes before being copied into the matching
                // in-memory block.
                ReadBlock(context, 0, 0).Take(16).ToArray().CopyTo(Sector0.ManufacturerData.Data, 0);
                ReadBlock(context, 1, 0).Take(16).ToArray().CopyTo(Sector0.Block1.Data, 0); // read LastName
                ReadBlock(context, 2, 0).Take(16).ToArray().CopyTo(Sector0.Block2.Data, 0); // read FirstName
                ReadBlock(context, 3, 0).Take(16).ToArray().CopyTo(Sector0.Trailer.Data, 0);
                ReadBlock(context, 20, 1).Take(16).ToArray().CopyTo(Sector5.Block0.Data, 0); // read op data
                ReadBlock(context, 23, 1).Take(16).ToArray().CopyTo(Sector5.Trailer.Data, 0);
                Operator1 = new MifareOperator(Sector5.Block0.Data);
                UID = context.CardUID;
            }
        }

        public void Write(ICardReaderContext context)
        {
            // A MIFARE Classic card gets both trailers written with key slot 0 every time, without
            // checking whether the card is already secured.
            if (context.CardType == CardTypeName.MIFARE_CLASSIC)
            {
                WriteBlock(context, 3, HIDConstants.TRAILER_JALNOVEL_SECTOR_0, 0, 97);
                WriteBlock(context, 23, HIDConstants.TRAILER_JALNOVEL_SECTOR_5, 0, 97);
            }
            else
            {
                CheckCardSecurity(context);
            }

            WriteBlock(context, 1, Sector0.Block1.Data, 2, 97);
            WriteBlock(context, 2, Sector0.Block2.Data, 2, 97);
            WriteBlock(context, 20, Sector5.Block0.Data, 2, 97);
        }

        public void Update(ICardReaderContext context)
        {
            // Validation runs before any card access, so invalid operator data never reaches the
            // reader.
            if (OperatorDataIsValid())
            {
                CheckCardSecurity(context);
                // Only block 20 is written; the names in sector 0 stay as they are on the card.
                WriteBlock(context, 20, Sector5.Block0.Data, 2, 97);
            }
            else
            {
                throw new ApplicationException("Operator data is invalid");
            }
        }

        /// <summary>
        /// Checks if the card is secured and sets the trailer blocks for sector 0 and 5
        /// </summary>
        public void WriteTrailerBlocks(ICardReaderContext context)
        {
            try
            {
                // A sector that already accepts authentication with the 97, 2 arguments gets its
                // trailer written with 2, 97; otherwise the write uses 0, 96.
                if (Sector0IsSecured(context))
                {
                    WriteBlock(context, 3, HIDConstants.TRAILER_JALNOVEL_SECTOR_0, 2, 97);
                }
                else
                {
                    WriteBlock(context, 3, HIDConstants.TRAILER_JALNOVEL_SECTOR_0, 0, 96);
                }
                if (Sector5IsSecured(context))
                {
                    WriteBlock(context, 23, HIDConstants.TRAILER_JALNOVEL_SECTOR_5, 2, 97);
                }
                else
                {
                    WriteBlock(context, 23, HIDConstants.TRAILER_JALNOVEL_SECTOR_5, 0, 96);
                }
            }
            catch (Exception ex)
            {
                // Only the inner message is carried into the new exception, not its type or stack
                // trace.
                throw new ApplicationException("Error writing trailer block - " + ex.Message);
            }
        }

        public bool Sector0IsSecured(ICardReaderContext context)
        {
            // A successful authentication on block 1 with these arguments counts as sector 0 being
            // secured; any other result counts as unsecured.
            ScardResult result = context.AuthenticateBlock(1, 97, 2);

            return result.IsSuccess;
        }

        public bool Sector5IsSecured(ICardReaderContext context)
        {
            ScardResult result = context.AuthenticateBlock(20, 97, 2);

            return result.IsSuccess;
        }

        public bool OperatorDataIsValid()
        {
            bool result = true;
            // Any zero EAV, ELV or customer id, or an empty operator id, makes the data invalid;
            // for example, EAV 3 with ELV 0 fails.
            if (Operator1.EAV == 0 || Operator1.ELV == 0 || Operator1.CustomerId == 0)
            {
                result = false;
            }

            if (string.IsNullOrEmpty(Operator1.OperatorId))
            {
                result = false;
            }

            return result;
        }

        #endregion

        private void CheckCardSecurity(ICardReaderContext context)
        {
            // Runs at most once per instance, since the flag becomes true whether the trailers
            // matched or were rewritten; if WriteTrailerBlocks throws, the flag stays false and
            // the next call checks again.
            if (!cardSecurityIsValid)
            {
                if (Sector0.Trailer.AccessBytes.SequenceEqual(HIDConstants.ACCESS_BITS_JALNOVEL_SECTOR_0) &&
                    Sector5.Trailer.AccessBytes.SequenceEqual(HIDConstants.ACCESS_BITS_JALNOVEL_SECTOR_5))
                {
                    cardSecurityIsValid = true;
                }
                else
                {
                    WriteTrailerBlocks(context);
                    cardSecurityIsValid = true;
                }

            }

        }
    }



}
