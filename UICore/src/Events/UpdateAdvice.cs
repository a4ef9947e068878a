namespace UICore.Events
{
    /// <summary>
    /// How strongly a found update is advised; the numbers are those of
    /// UpdateCheckedOriginalData.Advice.
    /// </summary>
    internal enum UpdateAdvice
    {
        Major = 0,
        Minor = 1
    }
}
