/*
 * Pairs a reflected property with the field attribute that describes it, so both can be cached and
 * read together. The base record keeps them in plain backing fields. Each derived record takes
 * only one attribute kind in its constructor. It hides Attributo with a property that casts the
 * stored base attribute back to that kind.
 */
using Common.Json;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Common.Tracciati.Record
{
    public record CacheCampoRecord
    {
        private PropertyInfo _Proprietà;
        public PropertyInfo Proprietà { get { return _Proprietà; } set { _Proprietà = value; } }

        private CampoAttribute _Attributo;
        public CampoAttribute Attributo { get { return _Attributo; } set { _Attributo = value; } }

        public CacheCampoRecord(PropertyInfo pProprietà, CampoAttribute pAttributo)
        {
            Proprietà = pProprietà;
            Attributo = pAttributo;
        }
    }

    /// <summary>
    /// The hiding getters cast base.Attributo. If the public base setter is given another attribute
    /// kind through a base reference, reading the derived Attributo throws InvalidCastException.
    /// </summary>
    public record CacheCampoPosizionale : CacheCampoRecord { public CacheCampoPosizionale(PropertyInfo proprietà, PosizionaleAttribute attributo) : base(proprietà, attributo) { } public new PosizionaleAttribute Attributo { get { return (PosizionaleAttribute)base.Attributo; } init { base.Attributo = value; } } };

    public record CacheCampoNonPosizionale : CacheCampoRecord { public CacheCampoNonPosizionale(PropertyInfo proprietà, NonPosizionaleAttribute attributo) : base(proprietà, attributo) { } public new NonPosizionaleAttribute Attributo { get { return (NonPosizionaleAttribute)base.Attributo; } init { base.Attributo = value; } } };

    public record CacheCampoCSV : CacheCampoRecord { public CacheCampoCSV(PropertyInfo proprietà, CSVAttribute attributo) : base(proprietà, attributo) { } public new CSVAttribute Attributo { get { return (CSVAttribute)base.Attributo; } init { base.Attributo = value; } } };

    public record CacheCampoLista : CacheCampoRecord { public CacheCampoLista(PropertyInfo proprietà, ListaAttribute attributo) : base(proprietà, attributo) { } public new ListaAttribute Attributo { get { return (ListaAttribute)base.Attributo; } init { base.Attributo = value; } } };
}
