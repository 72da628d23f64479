using System.Linq;

namespace Jalnovel.RFID.Driver.HID
{
    /// <summary>
    /// The keys loaded into the reader's key slots and the sector trailers (key A, access bits,
    /// key B) written to the cards. Slots: 0 transport key, 1 Jalnovel sector 5 key A, 2 Jalnovel
    /// key B, 3 CSCS sector 5 key A, 4 CSCS key B.
    /// </summary>
    public static class HIDConstants
    {
        public static readonly byte[] KEY_TRANSPORT = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        public static readonly byte[] KEY_JALNOVEL_SECTOR_5_A = { 0x4A, 0x4C, 0x4E, 0x05, 0xA0, 0x01 };
        public static readonly byte[] KEY_JALNOVEL_B = { 0x4A, 0x4C, 0x4E, 0x0B, 0xB0, 0x02 };
        public static readonly byte[] KEY_CSCS_SECTOR_5_A = { 0xC5, 0xC5, 0x05, 0xA0, 0x00, 0x03 };
        public static readonly byte[] KEY_CSCS_B = { 0xC5, 0xC5, 0x0B, 0xB0, 0x00, 0x04 };

        /// <summary>
        /// Data blocks read with key A or B and written with key B; the trailer's keys and access
        /// bits written with key B, its access bits read with either key.
        /// </summary>
        public static readonly byte[] ACCESS_BITS_JALNOVEL_SECTOR_0 = { 0x78, 0x77, 0x88, 0x69 };
        public static readonly byte[] ACCESS_BITS_JALNOVEL_SECTOR_5 = { 0x78, 0x77, 0x88, 0x69 };
        public static readonly byte[] ACCESS_BITS_CSCS_SECTOR_5 = { 0x78, 0x77, 0x88, 0x69 };

        /// <summary>
        /// Sector 0 keeps the transport key as key A, as sector 0 is read with slot 0.
        /// </summary>
        public static readonly byte[] TRAILER_JALNOVEL_SECTOR_0 = Trailer(KEY_TRANSPORT, ACCESS_BITS_JALNOVEL_SECTOR_0, KEY_JALNOVEL_B);
        public static readonly byte[] TRAILER_JALNOVEL_SECTOR_5 = Trailer(KEY_JALNOVEL_SECTOR_5_A, ACCESS_BITS_JALNOVEL_SECTOR_5, KEY_JALNOVEL_B);
        public static readonly byte[] TRAILER_CSCS_SECTOR_5 = Trailer(KEY_CSCS_SECTOR_5_A, ACCESS_BITS_CSCS_SECTOR_5, KEY_CSCS_B);

        /// <summary>
        /// The keys in slot order.
        /// </summary>
        internal static readonly byte[][] KEY_SLOTS = { KEY_TRANSPORT, KEY_JALNOVEL_SECTOR_5_A, KEY_JALNOVEL_B, KEY_CSCS_SECTOR_5_A, KEY_CSCS_B };

        private static byte[] Trailer(byte[] keyA, byte[] accessBits, byte[] keyB) => keyA.Concat(accessBits).Concat(keyB).ToArray();
    }
}
