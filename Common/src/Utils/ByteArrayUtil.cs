/*
 * Turns byte arrays into hex text for logging.
 */
using System;
using System.Linq;
using System.Text;

namespace Common.Utils
{
    public static class ByteArrayUtil
    {
        public static string ToHexString(this byte[] bytes, int index = 0, int? length = null)
        {
            return TextUtil.LOG_PLACEHOLDER;
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it formats the bytes from
        /// index for length bytes, or to the end, so {0x0A, 0xFF} gives "0A FF" after the trailing
        /// space is trimmed. An index or length outside the array makes Slice throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ToHexStr(this byte[] bytes, int index = 0, int? length = null)
        {
            if (bytes?.Any() != true)
            {
                return string.Empty;
            }

            var span = length != null ? new ReadOnlySpan<byte>(bytes).Slice(index, length.Value) : new ReadOnlySpan<byte>(bytes).Slice(index);

            StringBuilder builder = new StringBuilder(bytes.Length * 3);

            for (var i = 0; i < span.Length; i++)
            {
                builder.Append(span[i].ToString("X2"));
                builder.Append(' ');
            }

            return builder.ToString().TrimEnd(' ');
        }

        public static string ToHexString(this ReadOnlySpan<byte> bytes)
        {
            return TextUtil.LOG_PLACEHOLDER;
        }
    }
}
