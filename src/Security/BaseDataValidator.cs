/*
 * Adds filtering to the rule validator: the public Filtrate passes the current thread principal's
 * user name, which may be null, together with the source to the subclass's filtering method.
 */
using System.Collections.Generic;

namespace GALBERIX.Monitoring.Utility.Security
{
    public abstract class BaseDataValidator<T> : BaseRuleValidator<T>, IDataValidator<T>
    {
        protected abstract IEnumerable<T> Filtrate(string userName, IEnumerable<T> source);

        public IEnumerable<T> Filtrate(IEnumerable<T> source)
        {
            return Filtrate(CurrentUserName, source);
        }
    }
}
