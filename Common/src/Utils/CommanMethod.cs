/*
 * Static helpers that convert between hex text, bytes, IP strings and integers, plus a byte-sum
 * checksum.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Utils
{
    public static class CommanMethod
    {
        /// <summary>
        /// Spaces are removed first; an odd length gets a padding space so the last digit parses
        /// alone, so "A1B" gives {0xA1, 0x0B}.
        /// </summary>
        public static byte[] HexStrTobyte(this string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
            return returnBytes;
        }


        /// <summary>
        /// Sums every byte except the first and last, wrapping modulo 256, so {0x3A, 0x01, 0xFF,
        /// 0x0D} gives 0x00.
        /// </summary>
        public static byte LRC(byte[] data)
        {
            byte lrc = 0;
            for (int i = 1; i < data.Length - 1; i++)
            {
                lrc += data[i];
            }
            return lrc;
        }

        /// <summary>
        /// Uses the machine's byte order and needs at least four bytes.
        /// </summary>
        public static Int32 IntToBitConverter(byte[] bytes)
        {
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// A string that is empty after removing spaces returns false, because the pattern needs at
        /// least one digit.
        /// </summary>
        public static bool IsHexadecimal(string str)
        {
            str = str.Replace(" ", "");


            return Regex.IsMatch(str, @"^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// Unlike ToHexStr, the last byte also gets a trailing space; null gives "".
        /// </summary>
        public static string ByteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2") + " ";
                }
            }
            return returnStr;
        }




        public static string byteArryToIP(byte[] ipbyte, bool low)
        {
            string ip = "";

            try
            {
                if (ipbyte.Length == 4)
                {
                    if (low)
                        ip = new IPAddress(ipbyte.AsEnumerable().Reverse().ToArray()).ToString();
                    else
                        ip = new IPAddress(ipbyte).ToString();
                }
            }
            catch//转换异常
            {

            }

            return ip;
        }
        /// <summary>
        /// Each pair of digits becomes one char, so "41 42" gives "AB"; an odd digit count or a
        /// non-hex pair returns "".
        /// </summary>
        public static string ConvertHexToString(string HexValue, string separator = null)
        {
            HexValue = HexValue.Replace(" ", "");
            StringBuilder returnStr = new StringBuilder();

            try
            {
                if (separator != null)
                    HexValue = HexValue.Replace(separator, string.Empty);

                while (HexValue.Length > 0)
                {
                    returnStr.Append(Convert.ToChar(Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString());
                    HexValue = HexValue.Substring(2);
                }

            }
            catch
            {
                return "";
            }

            return returnStr.ToString();
        }














    }
}
