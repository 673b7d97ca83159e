/*
 * Stores and loads the current user in the data store; clearing the user also clears the stored
 * settings.
 */
using Portable.Models.App;

namespace Portable.DAO
{
    class UserDao : BaseDAO
    {
        public UserDao(IDataAccess dao) : base(dao)
        {
        }

        public User GetCurrentUser()
        {
            return dao.Get<User>(KeysDict.User);
        }

        /// <summary>
        /// Saving null (logout) also erases Settings, so the next GetSettings returns defaults.
        /// </summary>
        public void SetCurrentUser(User user)
        {
            dao.Save(KeysDict.User, user);
            if(user == null)
            {
                dao.Save<Settings>(KeysDict.Settings, null);
            }
        }
    }
}
