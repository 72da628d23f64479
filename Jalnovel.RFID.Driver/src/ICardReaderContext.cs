using System;
using Jalnovel.RFID.Driver.Models;

namespace Jalnovel.RFID.Driver
{
    /// <summary>
    /// The card reader and the card on it.
    /// </summary>
    public interface ICardReaderContext
    {
        /// <summary>
        /// Raised (off the UI thread) when a reader or a card comes or goes.
        /// </summary>
        event EventHandler CardChanged;

        bool ReaderDetected { get; }

        bool CardDetected { get; }

        /// <summary>
        /// The card's UID in hex; null without a card.
        /// </summary>
        string CardUID { get; }

        CardTypeName CardType { get; }

        /// <summary>
        /// Sets CardType from the card on the reader.
        /// </summary>
        void DetectCardType();

        /// <summary>
        /// Stops the background task that watches the reader.
        /// </summary>
        void KillTask();

        /// <summary>
        /// Starts the background task that watches the reader.
        /// </summary>
        void StartTask();

        /// <summary>
        /// Authenticates the block with the key of the slot (key type 96 key A, 97 key B).
        /// </summary>
        ScardResult AuthenticateBlock(byte blockNumber, byte keyType, byte keySlot);

        /// <summary>
        /// Authenticates the block, then reads its 16 bytes.
        /// </summary>
        ScardTransmitResult ReadBlock(byte blockNumber, byte keySlot, byte keyType);

        /// <summary>
        /// Authenticates the block, then writes its 16 bytes.
        /// </summary>
        ScardTransmitResult WriteBlock(byte blockNumber, byte[] data, byte keySlot, byte keyType);

        /// <summary>
        /// Holds the card for this caller alone.
        /// </summary>
        void BeginTransaction();

        void EndTransaction();
    }
}
