namespace Common.Utils
{
    public static class ObjectExtension
    {
        /// <summary>
        /// A cast written as a call: throws InvalidCastException when o is not a T.
        /// </summary>
        public static T As<T>(this object o) => (T)o;
    }
}
