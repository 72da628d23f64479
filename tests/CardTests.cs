/*
 * Exercises the card models and CardReaderContext against a reader that works on a card image
 * file, named by the WINSCARD_CARD_IMAGE environment variable. Each test builds a 64-block image,
 * writes it to that file and starts a reader. The reader must detect the card and report the
 * expected type within five seconds. The test then reads or writes through the models and checks
 * what they read back. xUnit makes a new instance per test, so each test has its own image path,
 * and Dispose stops the reader's task and deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Jalnovel.Apps.OperatorIdCardManager.Models;
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.RFID.Driver;
using Jalnovel.RFID.Driver.HID;
using Jalnovel.WPF.Service.Models;
using Serilog;
using Xunit;

namespace Jalnovel.OperatorIdCardManager.Tests
{
    /// <summary>
    /// The card models through the reader driver, on the stand-in reader and its card image.
    /// </summary>
    public sealed class CardTests : IDisposable
    {
        /// <summary>
        /// A 16-byte sector trailer: the transport key, four access bytes, then the transport key
        /// again.
        /// </summary>
        private static readonly byte[] TransportTrailer = HIDConstants.KEY_TRANSPORT.Concat(new byte[] { 0xFF, 0x07, 0x80, 0x69 }).Concat(HIDConstants.KEY_TRANSPORT).ToArray();
        private readonly string image = Path.Combine(Path.GetTempPath(), "card-" + Guid.NewGuid().ToString("N") + ".bin");
        private CardReaderContext reader;

        public CardTests()
        {
            // The variable is process-wide and is set here, before StartReader creates any reader.
            Environment.SetEnvironmentVariable("WINSCARD_CARD_IMAGE", image);
        }

        [Fact]
        public void BlankCardIsInitialisedWrittenAndReadBack()
        {
            var card = WriteOperatorOnBlankCard();

            Assert.Equal(CardTypeName.JALNOVEL, reader.CardType);
            Assert.Equal(("Dan", "Mason", "1A2B3C", (ushort)10, (ushort)100, (ushort)400),
                (card.FirstName, card.LastName, card.Operator1.OperatorId, card.Operator1.CustomerId, card.Operator1.EAV, card.Operator1.ELV));
            Assert.Equal("04A1B2C3", card.UID);
        }

        [Fact]
        public void UpdateChangesTheLevelsOnlyWhenTheyAreValid()
        {
            var card = WriteOperatorOnBlankCard();
            card.Operator1.EAV = 150;
            card.Operator1.ELV = 450;
            card.Update(reader);

            // EAV 0 is refused: Update throws, and the read-back below shows the card still
            // holding 150 and 450 from the first update.
            card.Operator1.EAV = 0;
            Assert.Throws<ApplicationException>(() => card.Update(reader));

            var readBack = new JalnovelCard();
            readBack.Fill(reader);
            Assert.Equal((150, 450), (readBack.Operator1.EAV, readBack.Operator1.ELV));
        }

        [Fact]
        public void CscsCardIsReadAndUpdatedForTheCurrentCustomer()
        {
            var blocks = BlankImage();
            // Block 1 holds the name with no separator; the model reads it as first name G and
            // last name FLETCHER.
            blocks[1] = Block(System.Text.Encoding.ASCII.GetBytes("GFLETCHER"));
            blocks[2] = Block(new byte[] { 0x05, 0x39, 0x7F, 0xB1 });
            // The operator entry for customer 20 is written into block 20's own array and the
            // object is dropped. The entry is expected back as the second operator after the
            // updates for customer 10.
            new MifareOperator(blocks[20]) { OperatorId = "DEF456", CustomerId = 20, EAV = 110, ELV = 320 };
            // Byte 15 of block 20 is set to the CSCS card type, together with the CSCS trailer
            // below, for the reader to report CSCS.
            blocks[20][15] = (byte)CardTypeName.CSCS;
            blocks[23] = HIDConstants.TRAILER_CSCS_SECTOR_5;
            // Customer 10 is the current customer, so the update writes its entry, read back as
            // the first operator with customer 10.
            var apiManager = new ApiManager(new LoggerConfiguration().CreateLogger()) { CustomerID = 10 };
            StartReader(blocks, CardTypeName.CSCS);
            var record = new Operator { OperatorId = "77AA", FirstName = "Gus", LastName = "Fletcher", CSCSId = 87654321, EavLevel = 100, ElvLevel = 300 };

            var card = new CSCSCard(apiManager, reader);
            Assert.Equal(("G", "FLETCHER", 87654321u), (card.FirstName, card.LastName, card.CscsId));
            card.Update(reader, record);
            record.EavLevel = 120;
            new CSCSCard(apiManager, reader).Update(reader, record);
            // Now only the last name differs from the card's FLETCHER, and Update throws; the
            // read-back still shows EAV 120 from the second update.
            record.LastName = "Wright";
            Assert.Throws<ApplicationException>(() => new CSCSCard(apiManager, reader).Update(reader, record));

            var readBack = new CSCSCard(apiManager, reader);
            Assert.Equal(CardTypeName.CSCS, readBack.CardType);
            Assert.Equal(("77AA", (ushort)10, (ushort)120), (readBack.Operator1.OperatorId, readBack.Operator1.CustomerId, readBack.Operator1.EAV));
            Assert.Equal(("DEF456", (ushort)20, (ushort)0), (readBack.Operator2.OperatorId, readBack.Operator2.CustomerId, readBack.Operator3.CustomerId));
        }

        [Fact]
        public void CardWhoseSector5NoKeyOpensIsNotReadable()
        {
            var blocks = BlankImage();
            // A trailer whose keys are not the transport key. The reader is expected to report
            // NOT_READABLE, block 20 in sector 5 fails to read, and initialising throws.
            blocks[23] = Enumerable.Repeat((byte)0x11, 6).Concat(new byte[] { 0x78, 0x77, 0x88, 0x69 }).Concat(Enumerable.Repeat((byte)0x22, 6)).ToArray();
            StartReader(blocks, CardTypeName.NOT_READABLE);

            Assert.False(reader.ReadBlock(20, 1, 96).IsSuccess);
            Assert.Throws<ApplicationException>(() => new JalnovelCard().InitialiseCard(reader));
        }

        [Fact]
        public void RemovingTheCardRaisesCardChangedAndClearsCardDetected()
        {
            StartReader(BlankImage(), CardTypeName.UNINITIALISED);
            var changed = new ManualResetEventSlim();
            reader.CardChanged += (sender, e) => changed.Set();

            // Deleting the image stands for taking the card away. The handler was added after
            // detection, so only the removal can set the event.
            File.Delete(image);

            Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
            Assert.False(reader.CardDetected);
            Assert.Null(reader.CardUID);
        }

        [Fact]
        public void SectorStructuresKeepWhatIsSetThroughTheirBlocks()
        {
            var sector0 = new Sector0Structure();
            sector0.Block1.OperatorSurname = "Mason";
            var cscs = new CSCSSector0();
            cscs.Block2.CSCSID = 87654321;
            var sector5 = new Sector5Structure();
            sector5.Block21.Customer2EAV = 110;

            Assert.Equal(("Mason", 87654321u, (ushort)110), (sector0.Block1.OperatorSurname, cscs.Block2.CSCSID, sector5.Block21.Customer2EAV));
        }

        public void Dispose()
        {
            // The reader is null when a test never started one. File.Delete does nothing for a
            // file already gone, as after the removal test.
            reader?.KillTask();
            File.Delete(image);
        }

        /// <summary>
        /// The write page's steps: a blank card initialised, its type read again, the operator's
        /// record written; then the card read back.
        /// </summary>
        private JalnovelCard WriteOperatorOnBlankCard()
        {
            StartReader(BlankImage(), CardTypeName.UNINITIALISED);
            reader.KillTask();
            var record = new Operator { CustomerId = 10, OperatorId = "1A2B3C", FirstName = "Dan", LastName = "Mason", EavLevel = 100, ElvLevel = 400 };
            using (var transaction = new CardReaderTransaction(reader))
            {
                new JalnovelCard().InitialiseCard(reader);
                // The type is detected again after initialising, so the reader reports JALNOVEL as
                // the first test checks.
                reader.DetectCardType();
                new JalnovelCard(record).Write(reader);
                // Disposed here and by the using block, as the view models do: the second is harmless.
                transaction.Dispose();
            }

            var card = new JalnovelCard();
            card.Fill(reader);
            return card;
        }

        private void StartReader(byte[][] blocks, CardTypeName expected)
        {
            File.WriteAllBytes(image, blocks.SelectMany(b => b).ToArray());
            reader = new CardReaderContext();
            // Polls up to 100 times at 50 ms, five seconds in all, before checking the card type.
            for (int i = 0; i < 100 && !reader.CardDetected; i++)
            {
                Thread.Sleep(50);
            }

            Assert.Equal(expected, reader.CardType);
        }

        private static byte[][] BlankImage()
        {
            // Every fourth block, 3, 7 and so on up to 63, is a sector trailer. Each gets its own
            // copy, so an in-place change to one trailer leaves the others as they are.
            var blocks = Enumerable.Range(0, 64).Select(i => i % 4 == 3 ? (byte[])TransportTrailer.Clone() : new byte[16]).ToArray();
            // The first four bytes come back as the card's UID, 04A1B2C3.
            blocks[0] = Block(new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0x08, 0x04, 0x00 });
            return blocks;
        }

        private static byte[] Block(byte[] start)
        {
            var block = new byte[16];
            start.CopyTo(block, 0);
            return block;
        }
    }
}
