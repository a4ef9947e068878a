namespace Common.Abstractions
{
    /// <summary>
    /// A signed-in cloud user, whichever way the login was made.
    /// </summary>
    public interface ILoggedUser
    {
        LoggedType LoggedType { get; }
        long Uid { get; }
        string Account { get; }
        string UToken { get; }
        string Tel { get; }
        string Email { get; }
        string Password { get; }
        string RawPassword { get; }
    }

    public enum LoggedType
    {
        Cert,
        CloudConfiguration,
        Token
    }
}
