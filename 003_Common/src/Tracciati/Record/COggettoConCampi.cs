/*
 * Builds and caches, per runtime type, the list of attribute-described fields of a record object,
 * then turns an instance into one line of text. GetCampi looks the type up in a shared static
 * cache. On first use, CalcolaCampi wraps each property that carries a CampoAttribute in the cache
 * class matching the attribute kind, then validates the whole set. TrasformaInTesto sorts those
 * fields by Ordine and lets the given tracciato append each value in turn.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Common.Entità;
using Common.Estensioni;
using Common.Istanza.Cache;
using static Common.Istanza.Globale;

namespace Common.Tracciati.Record
{
	public abstract class COggettoConCampi : CBase
	{

		#region FIELDS

		/// <summary>
		/// Shared by all subclasses and threads and keyed by the concrete type. A failed validation
		/// stores nothing, so the exception is raised again on every call for that type.
		/// </summary>
		private static readonly ConcurrentDictionary<Type,IEnumerable<CacheCampoRecord>> _cacheCampi = new ConcurrentDictionary<Type,IEnumerable<CacheCampoRecord>>();

		#endregion


		#region METHODS

		#region COLLECTOR
		/// <summary>
		/// Ottiene i campi attributo per l'istanza
		/// <para>usato per cache</para>
		/// </summary>
		public IEnumerable<CacheCampoRecord> GetCampi()
        {
            var t = this.GetType();

			// Under concurrent first calls GetOrAdd may run CalcolaCampi more than once, but only
			// one result is kept.
			return _cacheCampi.GetOrAdd(t,CalcolaCampi);
		}

        /// <summary>
        /// Collector dei campi
        /// <para>Principalmente oper la validazione degli attributi</para>
        /// </summary>
        private static IEnumerable<CacheCampoRecord> CalcolaCampi(Type t)
        {
            // Maps the attribute kind to its cache class; only the first CampoAttribute of a
            // property is used, and any other subtype makes the whole type fail.
            static CacheCampoRecord IstanziaCacheCampoRecord(CampoAttribute pAttributo,PropertyInfo pProprietà) => pAttributo switch
            {
                PosizionaleAttribute a => new CacheCampoPosizionale(pProprietà,a),
				CSVAttribute a => new CacheCampoCSV(pProprietà,a),
				ListaAttribute a => new CacheCampoLista(pProprietà,a),
				NonPosizionaleAttribute a => new CacheCampoNonPosizionale(pProprietà,a),
                _ => throw App.Errori.RaiseNonSupportedException("Tipo attributo non gestito: " + pAttributo.GetType().Name)
			};

			//-------------------------------------------------------------------------------------------------------
			var campi = t.GetCacheEntità().Campi
						.Where(x => x.GetCustomAttributes<CampoAttribute>().Any())
						.Select(x => IstanziaCacheCampoRecord(x.GetCustomAttributes<CampoAttribute>().FirstOrDefault(),x.Proprietà))
						.ToList();

            // Controllo di eventuali anomalie su attributo di tipo posizionale, errori di digitazione
            var campiDuplicati = campi.GroupBy(x => x.Attributo.Ordine)
					                  .Where(g => g.Count() > 1)
									  .SelectMany(g => g)
									  .ToList();

			// Ordine must be unique across all fields, whatever their kind; for example, two
			// properties both with Ordine 3 are both listed in the message.
			if(campiDuplicati.Any())
			{
				string dettagli = string.Join(", ",campiDuplicati.Select(c => $"{c.Proprietà.Name} (Ordine: {c.Attributo.Ordine})"));
				throw App.Errori.RaiseDuplicateValueException(t.Name + " - Campi duplicati: " + dettagli);
			}

            // Among positional fields, Inizio must grow with Ordine. A field is flagged when some
            // later-ordered positional field starts before it; for example, Ordine 1 at Inizio 10
            // with Ordine 2 at Inizio 5 flags the first.
            var posizioneInizioErrata = campi
							   .Where(c1 => c1.Attributo is PosizionaleAttribute attr1 &&
											campi.Any(c2 => c2.Attributo is PosizionaleAttribute attr2 &&
												c2.Attributo.Ordine > c1.Attributo.Ordine &&
												attr1.Inizio > attr2.Inizio))
							   .ToList();

            if (posizioneInizioErrata.Any())
            {
                string dettagli = string.Join(", ",
					posizioneInizioErrata.Select(c =>
					$"{c.Proprietà.Name} (Inizio: {(c.Attributo as PosizionaleAttribute).Inizio})"));
				throw App.Errori.RaiseDuplicateValueException(t.Name + " - Posizione di inizio errata: " + dettagli);
			}

            return campi;
        }
        #endregion

        public virtual string TrasformaInTesto(CTracciatoRecord pTracciato,int pIndiceElemento = 0)
		{
            // The cached list is not sorted, so the output order is fixed here.
            var campi = GetCampi()
					   .OrderBy(x => x.Attributo.Ordine)
					   .ToList();

            string result = string.Empty;
			
			for(var i = 0;i<campi.Count();i++)
			{
				// The dynamic cast makes the overload of AggiungiValoreARigaTracciato be chosen at
				// runtime from the concrete cache type of the field.
				var campo = campi[i];
				// Each field appends to the text built so far, so output follows the Ordine of
				// the fields.
				result = pTracciato.AggiungiValoreARigaTracciato(result,this,(dynamic)campo,pIndiceElemento);
			}

			return result;
		}


		#endregion
	}
}
