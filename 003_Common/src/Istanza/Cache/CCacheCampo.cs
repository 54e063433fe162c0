using System.Reflection;

namespace Common.Istanza.Cache
{
    /// <summary>
    /// Rappresenta un campo/proprietà di un'entità con le sue caratteristiche.
    /// Utilizza un approccio di inizializzazione simile a CCacheEntità per evitare i costruttori con parametri.
    /// </summary>
    public record CCacheCampo
    {
        /// <summary>
        /// L'entità di cache a cui appartiene questo campo.
        /// </summary>
        private CCacheEntità _CacheEntità;
        /// <summary>
        /// The explicit backing field keeps the record's generated equality comparing this value,
        /// so two fields of different entities are not equal.
        /// </summary>
        public CCacheEntità CacheEntità
        {
            get => _CacheEntità;
            set => _CacheEntità = value;
        }

        /// <summary>
        /// Informazioni sulla proprietà della classe.
        /// </summary>
        private PropertyInfo? _Proprietà;
        public PropertyInfo? Proprietà
        {
            get => _Proprietà;
            set => _Proprietà = value;
        }

        /// <summary>
        /// Attributi personalizzati della proprietà.
        /// </summary>
        private List<Attribute> _CustomAttributes;
        public List<Attribute> CustomAttributes
        {
            get => _CustomAttributes;
            set => _CustomAttributes = value;
        }

        /// <summary>
        /// Configura il campo con le informazioni necessarie.
        /// </summary>
        /// <param name="pCacheEntità">L'entità di cache associata</param>
        /// <param name="proprietà">Informazioni sulla proprietà</param>
        /// <param name="pTipoEntità">Tipo dell'entità proprietaria</param>
        public virtual void Configura(CCacheEntità pCacheEntità, PropertyInfo proprietà, Type pTipoEntità)
        {
            // Overwrites any previous configuration; pTipoEntità is not used here but is available
            // to overrides.
            CacheEntità = pCacheEntità;
            Proprietà = proprietà;
            // Inherited attributes are included, and the list is built once so later lookups avoid
            // reflection.
            CustomAttributes = proprietà.GetCustomAttributes().ToList();
        }

        /// <summary>
        /// Restituisce tutti gli attributi personalizzati di un tipo specifico.
        /// </summary>
        /// <typeparam name="T">Tipo di attributo da cercare</typeparam>
        /// <returns>Lista degli attributi del tipo specificato</returns>
        public List<T> GetCustomAttributes<T>() where T : Attribute
        {
            // OfType also returns attributes derived from T; an empty list means none were found.
            return CustomAttributes.OfType<T>().ToList();
        }
        
        /// <summary>
        /// Costruttore per inizializzazione normale
        /// </summary>
        public CCacheCampo() : base()
        {
            // Starts out non-null so GetCustomAttributes works even before Configura has run.
            CustomAttributes = new List<Attribute>();
        }
    }
}
