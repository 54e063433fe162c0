/*
 * Wraps LINQ ordering so callers can chain sort keys under one method name. Each overload pair
 * starts a new sort on a plain sequence or query, and appends a secondary key when the argument is
 * already ordered. GetListaValidaOrdinata runs a type's own filter and ordering hooks on a query
 * and materialises the result.
 */
using Common.Entità;
using static Common.Istanza.Globale;

namespace Common.Varie;

public class CLINQCommon
{
    /// <summary>
    /// When no prototype is passed, an instance from App.IstanziaCBase supplies the hooks; filters
    /// are applied before ordering, and ToList executes the query.
    /// </summary>
    public List<T> GetListaValidaOrdinata<T>(IQueryable<T> pElementi, T pPrototipo = null) where T : CBase
    {
        var p = pPrototipo ?? App.IstanziaCBase<T>();
        var anagrafiche = p.ValidiOrdinati_ApplicaFiltri(pElementi);
        anagrafiche = p.ValidiOrdinati_ApplicaOrdinamenti(anagrafiche);

        return anagrafiche.ToList();
    }

    /// <summary>
    /// Consente di risolvere NotSupportedException per materializzazioni inline, quando si tratta di campi standard.
    /// </summary>
    /// <typeparam name="TQuery"></typeparam>
    /// <typeparam name="TRisultato"></typeparam>
    /// <param name="query"></param>
    /// <param name="pEspressione"></param>
    /// <returns></returns>
    public IOrderedEnumerable<TQuery> MyOrderBy<TQuery, TRisultato>(IEnumerable<TQuery> query,
        Func<TQuery, TRisultato> pEspressione) where TQuery : CBaseConCampi
    {
        return query.OrderBy(pEspressione);
    }

    /// <summary>
    /// Overload resolution picks this version whenever the argument's static type is
    /// IOrderedQueryable. So MyOrderBy(MyOrderBy(q, x =&gt; x.A), x =&gt; x.B) becomes
    /// OrderBy(A).ThenBy(B) rather than a second OrderBy.
    /// </summary>
    public IOrderedQueryable<TQuery> MyOrderBy<TQuery, TRisultato>(IOrderedQueryable<TQuery> query,
        System.Linq.Expressions.Expression<Func<TQuery, TRisultato>> pEspressione) where TQuery : CBaseConCampi
    {
        return query.ThenBy(pEspressione);
    }

    public IOrderedQueryable<TQuery> MyOrderBy<TQuery, TRisultato>(IQueryable<TQuery> query,
        System.Linq.Expressions.Expression<Func<TQuery, TRisultato>> pEspressione) where TQuery : CBaseConCampi
    {
        return query.OrderBy(pEspressione);
    }

    /// <summary>
    /// The Func overloads sort in memory, while the Expression overloads keep the key as an
    /// expression tree for the query provider.
    /// </summary>
    public IOrderedEnumerable<TQuery> MyOrderBy<TQuery, TRisultato>(IOrderedEnumerable<TQuery> query,
        Func<TQuery, TRisultato> pEspressione) where TQuery : CBaseConCampi
    {
        return query.ThenBy(pEspressione);
    }

    public IOrderedQueryable<TQuery> MyOrderByDesc<TQuery, TRisultato>(IOrderedQueryable<TQuery> query,
        System.Linq.Expressions.Expression<Func<TQuery, TRisultato>> pEspressione) where TQuery : CBaseConCampi
    {
        return query.ThenByDescending(pEspressione);
    }

    public IOrderedQueryable<TQuery> MyOrderByDesc<TQuery, TRisultato>(IQueryable<TQuery> query,
        System.Linq.Expressions.Expression<Func<TQuery, TRisultato>> pEspressione) where TQuery : CBaseConCampi
    {
        return query.OrderByDescending(pEspressione);
    }

    public IOrderedEnumerable<TQuery> MyOrderByDesc<TQuery, TRisultato>(IOrderedEnumerable<TQuery> query,
        Func<TQuery, TRisultato> pEspressione) where TQuery : CBaseConCampi
    {
        return query.ThenByDescending(pEspressione);
    }

    public IOrderedEnumerable<TQuery> MyOrderByDesc<TQuery, TRisultato>(IEnumerable<TQuery> query,
        Func<TQuery, TRisultato> pEspressione) where TQuery : CBaseConCampi
    {
        return query.OrderByDescending(pEspressione);
    }
}
