/*
 * Declares the winscard.dll entry points and constants that the reader code uses to open a
 * context, list readers, connect to a card, hold it in a transaction and exchange commands. Each
 * function returns 0 on success and a nonzero code otherwise, and callers compare the result
 * against 0.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalnovel.RFID.Driver
{
    /// <summary>
    /// The PC/SC functions of winscard.dll (Windows signatures).
    /// </summary>
    internal static class WinSCard
    {
        public const uint SCARD_SCOPE_USER = 0;
        public const uint SCARD_SHARE_SHARED = 2;
        public const uint SCARD_PROTOCOL_T0 = 1;
        public const uint SCARD_PROTOCOL_T1 = 2;
        public const uint SCARD_LEAVE_CARD = 0;

        /// <summary>
        /// The sequential layout matches the native protocol header: the protocol, then the
        /// header's own length in bytes, which is 8 here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SCARD_IO_REQUEST
        {
            public uint dwProtocol;
            public uint cbPciLength;
        }

        [DllImport("winscard.dll")]
        public static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

        [DllImport("winscard.dll")]
        public static extern int SCardReleaseContext(IntPtr hContext);

        /// <summary>
        /// The W entry points with Unicode marshalling pass UTF-16 strings; the reader list comes
        /// back into a char buffer of '\0'-separated names.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardListReadersW", CharSet = CharSet.Unicode)]
        public static extern int SCardListReaders(IntPtr hContext, string mszGroups, char[] mszReaders, ref uint pcchReaders);

        [DllImport("winscard.dll", EntryPoint = "SCardConnectW", CharSet = CharSet.Unicode)]
        public static extern int SCardConnect(IntPtr hContext, string szReader, uint dwShareMode, uint dwPreferredProtocols, out IntPtr phCard, out uint pdwActiveProtocol);

        [DllImport("winscard.dll")]
        public static extern int SCardDisconnect(IntPtr hCard, uint dwDisposition);

        [DllImport("winscard.dll")]
        public static extern int SCardBeginTransaction(IntPtr hCard);

        [DllImport("winscard.dll")]
        public static extern int SCardEndTransaction(IntPtr hCard, uint dwDisposition);

        [DllImport("winscard.dll")]
        public static extern int SCardTransmit(IntPtr hCard, ref SCARD_IO_REQUEST pioSendPci, byte[] pbSendBuffer, int cbSendLength, IntPtr pioRecvPci, byte[] pbRecvBuffer, ref int pcbRecvLength);
    }
}
