namespace Jalnovel.RFID.Driver.Models
{
    /// <summary>
    /// The outcome of a reader command: success, and the reader's status (a PC/SC return code, or
    /// the card's status word when the command reached the card).
    /// </summary>
    public class ScardResult
    {
        public bool IsSuccess { get; set; }

        public uint StatusCode { get; set; }
    }

    /// <summary>
    /// The outcome of a command that answers with data.
    /// </summary>
    public class ScardTransmitResult : ScardResult
    {
        public byte[] Data { get; set; }
    }
}
