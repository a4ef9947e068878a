using Common.Abstractions;

namespace ServiceCore.Authorization
{
    /// <summary>
    /// The service's signed-in cloud user, held in memory.
    /// </summary>
    public class UserManager : IUserManager
    {
        private volatile ILoggedUser currentUser;

        public ILoggedUser CurrentUser => currentUser;

        public bool AddLoggedUser(ILoggedUser user)
        {
            currentUser = user;
            return true;
        }

        public void Logout()
        {
            currentUser = null;
        }
    }
}
