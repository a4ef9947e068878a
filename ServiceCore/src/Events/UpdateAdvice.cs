namespace ServiceCore.Events
{
    /// <summary>
    /// How strongly an update is advised: 0 to take it, 1 when it may wait.
    /// </summary>
    public enum UpdateAdvice
    {
        Major = 0,
        Minor = 1
    }
}
