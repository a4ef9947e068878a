namespace Common.Abstractions
{
    /// <summary>
    /// What an update check found: nothing, a newer version that need not be taken, or one to take.
    /// </summary>
    public enum UpdateResult
    {
        No,
        NoWithNew,
        Yes
    }
}
