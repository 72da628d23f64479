namespace Jalnovel.RFID.Driver
{
    /// <summary>
    /// The kind of card on the reader. Names that mean the same thing share a value; the values of
    /// the written types are the type byte at block 20 byte 15.
    /// </summary>
    public enum CardTypeName
    {
        None = 0,
        NONE = None,

        /// <summary>A Jalnovel (MIFARE Standard 1K) card.</summary>
        Standard1k = 1,
        JALNOVEL = Standard1k,
        Mifare = Standard1k,

        /// <summary>A CSCS card.</summary>
        CSCS = 2,
        Cscs = CSCS,

        /// <summary>A card still on its transport keys, with no type written.</summary>
        UNINITIALISED = 3,
        Unknown = UNINITIALISED,

        /// <summary>A HID proximity card, handled like a Jalnovel card.</summary>
        NativeProximityHID = 4,
        Desfire = NativeProximityHID,

        /// <summary>No known key opens sector 5.</summary>
        NOT_READABLE = 5,

        MIFARE_CLASSIC = 254
    }
}
