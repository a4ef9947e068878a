using System.Text;
using System.Text.RegularExpressions;

namespace Common.Utils
{
    public static class TextUtil
    {
        /// <summary>
        /// Stands in a log for masked text.
        /// </summary>
        public const string LOG_PLACEHOLDER = "***";

        /// <summary>
        /// Turns the escapes of serialized JSON strings (\r, \n, \t, \") back into the characters.
        /// </summary>
        public static string ReplaceEscapes(string json)
        {
            return json.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\"", "\"");
        }

        /// <summary>
        /// Normalises a MAC written with or without ':', '-' or ' ' (as ByteArrayUtil.ToHexStr writes
        /// it) to twelve upper-case hex digits;
        /// false when it is no MAC.
        /// </summary>
        public static bool TryWashingMacString(string mac, out string normalized)
        {
            normalized = null;
            if (string.IsNullOrEmpty(mac))
            {
                return false;
            }
            var digits = new StringBuilder();
            foreach (var c in mac.Trim())
            {
                if (c != ':' && c != '-' && c != ' ')
                {
                    digits.Append(c);
                }
            }
            if (!Regex.IsMatch(digits.ToString(), "^[0-9A-Fa-f]{12}$"))
            {
                return false;
            }
            normalized = digits.ToString().ToUpperInvariant();
            return true;
        }
    }
}
