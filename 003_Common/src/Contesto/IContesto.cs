/*
 * Exposes queryable sets of any entity class through one generic Set method.
 */
namespace Common.Contesto
{
    public interface IContesto
    {
        public IQueryable<T> Set<T>() where T : class;
    }
}
