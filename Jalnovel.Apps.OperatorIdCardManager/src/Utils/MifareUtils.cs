using System;

namespace Jalnovel.Apps.OperatorIdCardManager.Utils
{
	/// <summary>
	/// Converts between integers and big-endian byte arrays as stored on the card.
	/// </summary>
	public static class MifareUtils
    {
        // Reads the bytes from a big endian byte array and then returns a ushort value
        public static ushort GetUInt16FromBytes(byte[] bytes)
		{
			// Cast ushort from bytes
			if (bytes.Length == 2)
			{
				// Convert to little endian
				if (BitConverter.IsLittleEndian)
				{
					// Reverse the bytes in place
					Array.Reverse(bytes);
				}
				// Array.Reverse changes the caller's array, so the input is left little-endian
				// after this call.
				return BitConverter.ToUInt16(bytes, 0);
			}

			// A wrong-length array returns 0 rather than throwing, so 0 cannot be told apart from
			// bad input.
			return 0;
		}

		// Converts a UShort into an array of two byte values
		public static byte[] GetUInt16Bytes(ushort value)
		{
			// Get bytes from value
			byte[] bytes = BitConverter.GetBytes(value);

			if (BitConverter.IsLittleEndian)
			{
				// Reverse the bytes in place
				Array.Reverse(bytes);
			}

			return bytes;
		}

		// Reads the bytes from a big endian byte array and then returns an integer value
		public static uint GetUInt32FromBytes(byte[] bytes)
		{
			// Cast int from bytes
			if (bytes.Length == 4)
			{
				// Convert to little endian
				if (BitConverter.IsLittleEndian)
				{
					// Reverse the bytes in place
					Array.Reverse(bytes);
				}
				return BitConverter.ToUInt32(bytes, 0);
			}

			return 0;
		}

		// Converts a uint into an array of four byte values
		public static byte[] GetUInt32Bytes(uint value)
		{
			// Get bytes from int
			byte[] bytes = BitConverter.GetBytes(value);

			if (BitConverter.IsLittleEndian)
			{
				// Reverse the bytes in place
				Array.Reverse(bytes);
			}

			return bytes;
		}

		// Reads the bytes from a big endian byte array and then returns a long value
		public static ulong GetUInt64FromBytes(byte[] bytes)
		{
			// Cast long from bytes
			if (bytes.Length == 8)
			{
				// Convert to little endian
				if (BitConverter.IsLittleEndian)
				{
					// Reverse the bytes in place
					Array.Reverse(bytes);
				}
				return BitConverter.ToUInt64(bytes, 0);
			}

			return 0;
		}

		// Converts a long into an array of eight byte values
		public static byte[] GetUInt64Bytes(ulong value)
		{
			// Get bytes from value
			byte[] bytes = BitConverter.GetBytes(value);

			if (BitConverter.IsLittleEndian)
			{
				// Reverse the bytes in place
				Array.Reverse(bytes);
			}

			return bytes;
		}

		public static string GetOperatorIdFromBytes(byte[] bytes)
		{
			ulong operatorId = MifareUtils.GetUInt64FromBytes(bytes);
            // Hex with leading zeros stripped: 0x00000000000ABC12 gives "ABC12"; a zero ID gives
            // an empty string.
            return string.Format("{0:X16}", operatorId).TrimStart(new char[] { '0' });
		}

		public static byte[] GetOperatorIdBytes(string operatorId)
		{
			// The string is parsed as hex, the reverse of GetOperatorIdFromBytes; "ABC12" becomes
			// 8 bytes 00 00 00 00 00 0A BC 12.
			return MifareUtils.GetUInt64Bytes(Convert.ToUInt64(operatorId, 16));
		}
	}
}
