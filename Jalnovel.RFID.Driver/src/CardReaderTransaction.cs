using System;

namespace Jalnovel.RFID.Driver
{
    /// <summary>
    /// Holds the card for the caller until disposed; disposing again does nothing.
    /// </summary>
    public class CardReaderTransaction : IDisposable
    {
        private ICardReaderContext context;

        public CardReaderTransaction(ICardReaderContext context)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            context.BeginTransaction();
        }

        public void Dispose()
        {
            context?.EndTransaction();
            context = null;
        }
    }
}
