/*
 * Input validators that throw a plain Exception with the caller's message when a check fails, and
 * return normally otherwise. The integer checks build on each other: CheckInt32 rejects
 * surrounding whitespace before parsing, and the range variants parse through it and compare
 * against bounds whose open or closed ends are chosen with Intervals. The length checks reject
 * null first. One character check accepts only ASCII ranges chosen by Characters flags, and the
 * other rejects a list of forbidden characters.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Common.Exceptions
{
    public static class ThrowHelper
    {
        /// <summary>
        /// Decides whether a bound itself is allowed: Closed accepts a value equal to the bound,
        /// and Open rejects it.
        /// </summary>
        public enum Intervals
        {
            Closed,//闭区间
            Open = 1,//开区间
        }
        /// <summary>
        /// The flags combine to choose which ASCII ranges CheckCharacter accepts; Letters sets both
        /// letter flags.
        /// </summary>
        [Flags]
        public enum Characters
        {
            UppercaseLetters = 1,
            LowercaseLetters = 2,
            Letters = UppercaseLetters | LowercaseLetters,
            Numbers = 4,
            Underline = 8,
            MinusSign = 16,
            DecimalPoint = 32
        }

        public static void CheckStartWhitespaceChars(string value, string errorMessage)
        {
            // Leading whitespace makes TrimStart return a shorter string, so the comparison fails;
            // a null value throws NullReferenceException here instead.
            if (!value.Equals(value.TrimStart()))
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckEndWhitespaceChars(string value, string errorMessage)
        {
            if (!value.Equals(value.TrimEnd()))
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckStartEndWhitespaceChars(string value, string errorMessage)
        {
            CheckStartWhitespaceChars(value, errorMessage);
            CheckEndWhitespaceChars(value, errorMessage);
        }
        /// <summary>
        /// 确保字符串表达的数值是int32类型
        /// 从字符串解析出数值
        /// </summary>
        public static int CheckInt32(string value, string errorMessage)
        {
            // Needed because int.TryParse with default styles would otherwise accept values such
            // as " 12 ".
            CheckStartEndWhitespaceChars(value, errorMessage);
            //首尾空格判断
            if (!int.TryParse(value, out int result))
            {
                throw new Exception(errorMessage);
            }
            return result;
        }
        public static void CheckInt32Max(string value, string errorMessage, int max, Intervals maxIntervals = Intervals.Closed)
        {
            int v = CheckInt32(value, errorMessage);
            // With max 10, Closed accepts 10 and Open rejects it; an undefined Intervals value
            // behaves as Closed.
            if (maxIntervals switch { Intervals.Closed => v > max, Intervals.Open => v >= max, _ => v > max })
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckInt32Min(string value, string errorMessage, int min, Intervals minIntervals = Intervals.Closed)
        {
            int v = CheckInt32(value, errorMessage);
            // With min 0, Closed accepts 0 and Open requires at least 1.
            if (minIntervals switch { Intervals.Closed => v < min, Intervals.Open => v <= min, _ => v < min })
            {
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// The string is parsed once per bound, with the max check first, so an unparsable value
        /// fails there; both failures carry the same message.
        /// </summary>
        public static void CheckInt32(string value, string errorMessage, int min, int max, Intervals minIntervals = Intervals.Closed, Intervals maxIntervals = Intervals.Closed)
        {
            //最大值区间检查
            CheckInt32Max(value, errorMessage, max, maxIntervals);
            //最小值区间检查
            CheckInt32Min(value, errorMessage, min, minIntervals);
        }
        public static void CheckIpAddress(string value, string errorMessage, bool allowEmpty = false)
        {
            // allowEmpty exempts only the exact empty string; null falls through and throws
            // NullReferenceException in the whitespace check.
            if (string.Empty.Equals(value))
            {
                if (allowEmpty)
                {
                    return;
                }
                throw new Exception(errorMessage);
            }
            //首尾空格检查
            CheckStartEndWhitespaceChars(value, errorMessage);
            //检查是个数值类型
            if (long.TryParse(value, out long _))
                throw new Exception(errorMessage);
            // Together with the long check, this rejects plain integers such as "123", which
            // IPAddress.TryParse would otherwise accept as an address.
            if (ulong.TryParse(value, out ulong _))
                throw new Exception(errorMessage);

            //判断值里有3个分割符   
            if (value.Count(i => i.Equals('.')) != 3)
            {
                // Requiring exactly three dots restricts accepted input to dotted IPv4 form, so
                // IPv6 text and short forms like "10.1" fail.
                throw new Exception(errorMessage);
            }
            //检查是否是IP地址类型
            if (!IPAddress.TryParse(value, out IPAddress _))
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckNull(string value, string errorMessage)
        {
            if (value == null)
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckNullOrEmpty(string value, string errorMessage)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckConnectExist(string value, string errorMessage)
        {
            // This is a substring test in any case, so "telecom" is rejected as well as "COM3".
            if (value.ToUpper().Contains("COM"))
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckLengthMax(string value, string errorMessage, int max)
        {
            CheckNull(value, errorMessage);
            // Length counts UTF-16 code units; null has already been rejected by CheckNull.
            if (value.Length > max)
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckLengthMin(string value, string errorMessage, int min)
        {
            CheckNull(value, errorMessage);
            if (value.Length < min)
            {
                throw new Exception(errorMessage);
            }
        }
        public static void CheckLength(string value, string errorMessage, int min, int max)
        {
            // The min check runs first, so when min exceeds max every value fails one of the two
            // checks.
            CheckLengthMin(value, errorMessage, min);
            CheckLengthMax(value, errorMessage, max);
        }
        public static void CheckCharacter(string value, string errorMessage, Characters characters)
        {
            //构建验证设置
            System.Collections.Generic.List<(int min, int max)> list = new System.Collections.Generic.List<(int min, int max)>();
            // Each flag adds an inclusive range matching its name: 'A'–'Z', 'a'–'z', '0'–'9', '_',
            // '-' or '.'.
            if (characters.HasFlag(Characters.UppercaseLetters))
            {
                list.Add((65, 90));
            }
            if (characters.HasFlag(Characters.LowercaseLetters))
            {
                list.Add((97, 122));
            }
            if (characters.HasFlag(Characters.Numbers))
            {
                list.Add((48, 57));
            }
            if (characters.HasFlag(Characters.Underline))
            {
                list.Add((95, 95));
            }
            if (characters.HasFlag(Characters.MinusSign))
            {
                list.Add((45, 45));
            }
            if (characters.HasFlag(Characters.DecimalPoint))
            {
                list.Add((46, 46));
            }
            //检查字符
            foreach (int item in value.Select(i => (int)i).ToArray())
            {
                // Each character must fall in at least one range. An empty value passes, and with
                // no flags set the list is empty, so any non-empty value throws.
                bool f = false;
                foreach ((int min, int max) item1 in list)
                {
                    if (item <= item1.max && item >= item1.min)
                    {
                        f = true;
                        break;
                    }
                    else
                    {
                        f = false;
                    }
                }
                if (!f)
                {
                    throw new Exception(errorMessage);
                }
            }

        }
        public static void CheckCharacter(string value, string errorMessage, params char[] invailds)
        {
            // IndexOfAny returns -1 when none of the forbidden characters occurs, so an empty
            // invailds array never rejects.
            if (value.IndexOfAny(invailds) > -1)
            {
                throw new Exception(errorMessage);
            }
        }

        public static void CheckPortInUse(int value, string errorMessage)
        {
            // Only active local TCP listeners are checked, on any local address; UDP bindings and
            // outgoing connections are not considered.
            IPEndPoint[] ie = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            foreach (IPEndPoint item in ie)
            {
                if (item.Port == value)
                {
                    throw new Exception(errorMessage);
                }
            }
        }
    }
}
