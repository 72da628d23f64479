/*
 * Watches a PC/SC reader on a background loop and runs card commands over the card handle it
 * holds. StartTask runs Watch, which calls Poll every 250 ms. Poll keeps the context, the reader
 * and the card handle current. When the UID changes, Poll loads the key slots and sets CardType
 * through DetectCardType before it publishes the UID, and Watch then raises CardChanged on the
 * loop's thread. ReadBlock and WriteBlock authenticate first, and every command goes through
 * Transmit, which splits the card's status word from the data. The loop and callers of the block
 * methods share the same context and card handles.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalnovel.RFID.Driver.HID;
using Jalnovel.RFID.Driver.Models;

namespace Jalnovel.RFID.Driver
{
    /// <summary>
    /// The HID reader through PC/SC. A background task watches for the reader and for cards; on a
    /// change it reads the card's UID, loads the key slots, detects the card type and raises
    /// CardChanged. Blocks are read and written with the storage-card commands of the reader.
    /// </summary>
    public class CardReaderContext : ICardReaderContext
    {
        private const int PollMilliseconds = 250;

        /// <summary>
        /// Guards only the task and its cancellation source; Poll and the block methods do not take
        /// it.
        /// </summary>
        private readonly object sync = new object();
        private IntPtr context;
        private IntPtr card;
        private uint protocol;
        private CancellationTokenSource cancellation;
        private Task task;

        public CardReaderContext()
        {
            StartTask();
        }

        public event EventHandler CardChanged;

        public bool ReaderDetected { get; private set; }

        public bool CardDetected { get; private set; }

        public string CardUID { get; private set; }

        public CardTypeName CardType { get; private set; }

        public void StartTask()
        {
            lock (sync)
            {
                // A call while a loop is running does nothing, so the start made by the
                // constructor and a later StartTask never run two loops at once.
                if (task != null)
                {
                    return;
                }

                cancellation = new CancellationTokenSource();
                var token = cancellation.Token;
                task = Task.Run(() => Watch(token));
            }
        }

        public void KillTask()
        {
            Task running;
            // The task is taken and cleared under the lock, so a later StartTask starts a fresh
            // loop; the wait for the old loop to finish its current poll happens outside the lock.
            lock (sync)
            {
                running = task;
                cancellation?.Cancel();
                task = null;
            }

            running?.Wait();
        }

        public void DetectCardType()
        {
            // Stays NOT_READABLE when none of the three keys authenticates block 20.
            CardType = CardTypeName.NOT_READABLE;
            // Sector 5 is opened with the Jalnovel key, the CSCS key, then the transport key.
            foreach (byte keySlot in new byte[] { 1, 3, 0 })
            {
                // Block 20 is the first block of sector 5, and key type 96 is key A. For example,
                // a byte 15 of 2 gives CSCS, while 0, 3 or 4 give UNINITIALISED, since only the
                // three listed types are kept.
                var block = ReadBlock(20, keySlot, 96);
                if (block.IsSuccess)
                {
                    var type = (CardTypeName)block.Data[15];
                    CardType = type == CardTypeName.Standard1k || type == CardTypeName.CSCS || type == CardTypeName.MIFARE_CLASSIC
                        ? type
                        : CardTypeName.UNINITIALISED;
                    // The first key that opens the block decides the type; the remaining slots are
                    // not tried.
                    return;
                }
            }
        }

        public ScardResult AuthenticateBlock(byte blockNumber, byte keyType, byte keySlot)
        {
            // The 0x05 field counts the five bytes after it; of those, only the block number, the
            // key type and the reader key slot filled by LoadKeys vary.
            return Transmit(0xFF, 0x86, 0x00, 0x00, 0x05, 0x01, 0x00, blockNumber, keyType, keySlot);
        }

        public ScardTransmitResult ReadBlock(byte blockNumber, byte keySlot, byte keyType)
        {
            var result = AuthenticateBlock(blockNumber, keyType, keySlot);
            // When authentication fails, no read is sent and the result carries the authentication
            // status, with Data left null.
            return result.IsSuccess
                ? Transmit(0xFF, 0xB0, 0x00, blockNumber, 0x10)
                : new ScardTransmitResult { StatusCode = result.StatusCode };
        }

        public ScardTransmitResult WriteBlock(byte blockNumber, byte[] data, byte keySlot, byte keyType)
        {
            var result = AuthenticateBlock(blockNumber, keyType, keySlot);
            return result.IsSuccess
                ? Transmit(new byte[] { 0xFF, 0xD6, 0x00, blockNumber, 0x10 }.Concat(data.Take(16)).ToArray())
                : new ScardTransmitResult { StatusCode = result.StatusCode };
        }

        public void BeginTransaction()
        {
            // Uses whatever card handle Poll holds at the moment of the call.
            WinSCard.SCardBeginTransaction(card);
        }

        public void EndTransaction()
        {
            WinSCard.SCardEndTransaction(card, WinSCard.SCARD_LEAVE_CARD);
        }

        private void Watch(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (Poll())
                {
                    // Raised on the loop's thread, after Poll has already updated the reader, card
                    // and type properties.
                    CardChanged?.Invoke(this, EventArgs.Empty);
                }

                // Waiting on the token's handle instead of sleeping lets a cancel from KillTask
                // end the wait at once.
                token.WaitHandle.WaitOne(PollMilliseconds);
            }
        }

        /// <summary>
        /// Looks at the reader once; true when the reader or the card changed.
        /// </summary>
        private bool Poll()
        {
            // The context is created lazily, and again after FirstReader releases it; on failure
            // the handle is reset so the next poll retries.
            if (context == IntPtr.Zero && WinSCard.SCardEstablishContext(WinSCard.SCARD_SCOPE_USER, IntPtr.Zero, IntPtr.Zero, out context) != 0)
            {
                context = IntPtr.Zero;
            }

            var reader = FirstReader();
            // Example: no reader on the last poll and one found now gives true; a reader still
            // present gives false.
            bool readerChanged = (reader != null) != ReaderDetected;
            ReaderDetected = reader != null;

            string uid = null;
            if (card != IntPtr.Zero)
            {
                // A held handle is checked by reading the UID again. On failure the card counts as
                // gone and the handle is dropped, so the connect below can run in the same poll.
                uid = ReadUid();
                if (uid == null)
                {
                    WinSCard.SCardDisconnect(card, WinSCard.SCARD_LEAVE_CARD);
                    card = IntPtr.Zero;
                }
            }

            if (card == IntPtr.Zero && reader != null)
            {
                // Either protocol is accepted, and the one the reader picks is kept in protocol
                // for Transmit.
                if (WinSCard.SCardConnect(context, reader, WinSCard.SCARD_SHARE_SHARED, WinSCard.SCARD_PROTOCOL_T0 | WinSCard.SCARD_PROTOCOL_T1, out card, out protocol) == 0)
                {
                    uid = ReadUid();
                }
                else
                {
                    card = IntPtr.Zero;
                }
            }

            // The same UID as before, null included when there is no card, means the card is
            // unchanged, so only a reader change is reported.
            if (uid == CardUID)
            {
                return readerChanged;
            }

            // The keys and the type first, so that a card never shows as detected before its type is known.
            CardDetected = false;
            CardType = CardTypeName.None;
            if (uid != null)
            {
                LoadKeys();
                DetectCardType();
            }

            CardUID = uid;
            CardDetected = uid != null;
            return true;
        }

        private string FirstReader()
        {
            uint length = 0;
            if (context == IntPtr.Zero)
            {
                return null;
            }

            // This first call, with a null buffer, only asks for the length in characters of the
            // name list.
            if (WinSCard.SCardListReaders(context, null, null, ref length) != 0)
            {
                // Windows stops the smart-card service with its last reader, which leaves the context
                // invalid: release it, so that the next poll establishes a new one.
                WinSCard.SCardReleaseContext(context);
                context = IntPtr.Zero;
                return null;
            }

            if (length == 0)
            {
                return null;
            }

            var names = new char[length];
            if (WinSCard.SCardListReaders(context, null, names, ref length) != 0)
            {
                return null;
            }

            // Names in the list are separated by '\0', so "Reader A\0Reader B\0\0" gives "Reader
            // A". An empty first entry counts as no reader.
            var first = new string(names).Split('\0')[0];
            return first.Length > 0 ? first : null;
        }

        private string ReadUid()
        {
            var result = Transmit(0xFF, 0xCA, 0x00, 0x00, 0x00);
            // Each UID byte becomes two uppercase hex digits, so 04 A1 B2 gives "04A1B2". Any
            // failed answer gives null, which Poll treats as no card.
            return result.IsSuccess ? string.Concat(result.Data.Select(b => b.ToString("X2"))) : null;
        }

        private void LoadKeys()
        {
            // Each key goes into the reader slot equal to its index in KEY_SLOTS, so slot numbers
            // follow that array's order.
            for (byte slot = 0; slot < HIDConstants.KEY_SLOTS.Length; slot++)
            {
                Transmit(new byte[] { 0xFF, 0x82, 0x20, slot, 0x06 }.Concat(HIDConstants.KEY_SLOTS[slot]).ToArray());
            }
        }

        /// <summary>
        /// Sends a command to the card; succeeds when the card answers 90 00.
        /// </summary>
        private ScardTransmitResult Transmit(params byte[] command)
        {
            // A cbPciLength of 8 is the size of the request structure's two uints.
            var request = new WinSCard.SCARD_IO_REQUEST { dwProtocol = protocol, cbPciLength = 8 };
            // Room for 256 data bytes plus the two status bytes.
            var answer = new byte[258];
            int length = answer.Length;
            int code = WinSCard.SCardTransmit(card, ref request, command, command.Length, IntPtr.Zero, answer, ref length);
            if (code != 0)
            {
                // A PC/SC failure code is returned as is, with IsSuccess false and no Data.
                return new ScardTransmitResult { StatusCode = unchecked((uint)code) };
            }

            // The last two bytes form the status word: an answer ending 90 00 gives 0x9000 and
            // success. With fewer than two bytes the status is 0 and the call fails. Data is the
            // answer without those two bytes.
            uint status = length >= 2 ? (uint)((answer[length - 2] << 8) | answer[length - 1]) : 0;
            return new ScardTransmitResult
            {
                IsSuccess = status == 0x9000,
                StatusCode = status,
                Data = answer.Take(Math.Max(0, length - 2)).ToArray()
            };
        }
    }
}
