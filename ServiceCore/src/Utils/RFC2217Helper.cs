/*
 * Fills an eight-byte frame carrying serial line settings: a fixed header, the baud rate, a byte
 * of line-setting bits and a one-byte additive checksum.
 */
using System;
using System.Buffers.Binary;
using System.IO.Ports;

namespace ServiceCore.Utils
{
	public static class RFC2217Helper
	{
		private static byte[] RFC2217_HEADER = { 0x55, 0xaa, 0x55 };

		/// <summary>
		/// The buffer must have at least 8 bytes, or Slice throws. Byte 6 is only ORed into, never
		/// cleared, so it must be zero on entry.
		/// </summary>
		public static void GetFrame(Span<byte> buffer,
			int baudRate,
			Parity parity, int wordLength, StopBits stopBits)
		{
			BinaryPrimitives.WriteInt32BigEndian(
				buffer.Slice(2, 4),
				baudRate
				);
			// The header is written after the baud rate and overwrites index 2. For 115200 (00 01
			// C2 00), bytes 3 to 5 keep 01 C2 00.
			RFC2217_HEADER.CopyTo(buffer.Slice(0, 3));
			// Values not listed in these switches add no bits. For example, 8 data bits, Two stop
			// bits and Even parity give 0x03 | 0x04 | 0x18 = 0x1F.
			switch (wordLength)
			{
				case 5:
					buffer[6] |= 0x00;
					break;
				case 6:
					buffer[6] |= 0x01;
					break;
				case 7:
					buffer[6] |= 0x02;
					break;
				case 8:
					buffer[6] |= 0x03;
					break;
			}

			switch (stopBits)
			{
				case StopBits.One:
					buffer[6] |= 0x00;
					break;
				case StopBits.Two:
					buffer[6] |= 0x04;
					break;
			}
			switch (parity)
			{
				case Parity.None:
					buffer[6] |= 0x00;
					break;
				case Parity.Odd:
					buffer[6] |= 0x08;
					break;
				case Parity.Even:
					buffer[6] |= 0x18;
					break;
				case Parity.Mark:
					buffer[6] |= 0x28;
					break;
				case Parity.Space:
					buffer[6] |= 0x38;
					break;
			}
			buffer[7] = 0x00;
			var subBuffer = buffer.Slice(3, 4);
			// Byte 7 is the byte sum of indexes 3 to 6, wrapping mod 256. For example, 01 + C2 +
			// 00 + 1F = 0xE2.
			for (int i = 0; i < subBuffer.Length; i++)
			{
				var val = subBuffer[i];
				buffer[7] += val;
			}
		}


	}
}
