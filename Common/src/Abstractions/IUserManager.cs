namespace Common.Abstractions
{
    /// <summary>
    /// Holds the current user; CurrentUser is null when nobody is signed in.
    /// </summary>
    public interface IUserManager
    {
        ILoggedUser CurrentUser { get; }
        bool AddLoggedUser(ILoggedUser user);
        void Logout();
    }
}
