/*
 * Builds one CCacheEntità per Type on first request and keeps it in a concurrent dictionary.
 * IstanziaCacheCampo is virtual so subclasses can supply their own field type.
 */
using System;
using System.Collections.Concurrent;


namespace Common.Istanza.Cache {

	public class CGestoreCache {


		public ConcurrentDictionary<Type, CCacheEntità> Entità { get; } = new ConcurrentDictionary<Type, CCacheEntità>();

		public virtual CCacheCampo IstanziaCacheCampo() {
			return new CCacheCampo();
		}

		public CCacheEntità GetCacheEntità(Type pTipo) {
			if (!Entità.TryGetValue(pTipo, out var cacheEntry)) {
				cacheEntry = new CCacheEntità(this, pTipo);
				// Stored before configuration runs, so a request for the same type made during
				// ConfiguraDopoInserimentoInCache finds this entry instead of building a new one.
				Entità[pTipo] = cacheEntry;
				cacheEntry.ConfiguraDopoInserimentoInCache();
			}
			return cacheEntry;
		}

	}
}
