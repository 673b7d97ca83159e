/*
 * Base for the data access classes, holding the shared IDataAccess store that subclasses read and
 * write.
 */
namespace Portable.DAO
{
    class BaseDAO
    {
        protected IDataAccess dao;
        public BaseDAO(IDataAccess dao)
        {
            this.dao = dao;
        }
    }
}
