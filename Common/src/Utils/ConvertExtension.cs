/*
 * Maps integers to nullable values: the Positive methods return null for zero and negatives, while
 * the Negative methods return null only for negatives and keep zero.
 */
namespace Common.Utils
{
    public static class ConvertExtension
    {
        public static int? PositiveInt32ToNullable(this int n) => n > 0 ? n : (int?)null;

        public static long? PositiveInt64ToNullable(this long n) => n > 0 ? n : (long?)null;

        public static int? NegativeInt32ToNullable(this int n) => n < 0 ? (int?)null : n;

        public static long? NegativeInt64ToNullable(this long n) => n < 0 ? (long?)null : n;
    }
}
