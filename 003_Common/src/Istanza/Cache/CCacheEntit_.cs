/*
 * Per-type metadata held by CGestoreCache. The constructor creates one CCacheCampo per public
 * instance property through GestoreCache.IstanziaCacheCampo, so a derived manager can supply its
 * own field type. Validators are added separately by ConfiguraDopoInserimentoInCache: first from
 * annotated methods along the inheritance chain, base class first, then one per AttributeEx found
 * on each field. Every AggiungiValidatore overload builds its validator through CreaValidatore and
 * ends in the virtual AggiungiValidatore<T>(T). That method gives the validator a unique name and
 * adds it to Validatori only if IsValido passes.
 */
using Common.Annotazioni;
using Common.Istanza;
using Common.Estensioni;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi;
using Common.Validatori;


namespace Common.Istanza.Cache {
	public record CCacheEntità {
		public CGestoreCache GestoreCache { get; set; }
		public Type TipoEntità { get; set; }
		public List<CCacheCampo> Campi { get; set; } = new List<CCacheCampo>();
		/// <summary>
		/// Filled only through AggiungiValidatore&lt;T&gt;(T); validators that fail IsValido never
		/// reach it.
		/// </summary>
		public List<CBase_Validatore> Validatori = new List<CBase_Validatore>();
		public List<CBase_Validatore> ValidatoriNew = new List<CBase_Validatore>();
		/// <summary>
		/// Counts BaseType steps until a type with no base is reached. For B : A : object, object
		/// is 0, A is 1 and B is 2. Results are memoised in the caller's dictionary.
		/// </summary>
		private static int GetInheritanceDepth(Type pTipo, Dictionary<Type, int> pCache) {
			int depth;
			if (pCache.TryGetValue(pTipo, out depth))
				return depth;

			depth = 0;
			for (Type? t = pTipo; t.BaseType != null; t = t.BaseType)
				depth++;

			pCache[pTipo] = depth;
			return depth;
		}

		/// <summary>
		/// GetProperties can return more than one property with the same name when a derived class
		/// hides a base property with new. Grouping by name keeps the one declared deepest, so A.Id
		/// hidden by B.Id yields only B.Id.
		/// </summary>
		private List<PropertyInfo> GetPropertiesEx(Type pTipo, BindingFlags pBingings = BindingFlags.Instance | BindingFlags.Public) {
			Dictionary<Type, int> depthCache = new Dictionary<Type, int>();

			return pTipo.GetProperties(pBingings)
				.GroupBy(p => p.Name)
				.Select(g => g.OrderByDescending(p => GetInheritanceDepth(p.DeclaringType!, depthCache)).First())
				.ToList();
		}

		/// <summary>
		/// Builds the field list only; no validators exist until ConfiguraDopoInserimentoInCache is
		/// called.
		/// </summary>
		public CCacheEntità(CGestoreCache pGestoreCache, Type pTipoEntità) {
			GestoreCache = pGestoreCache;
			TipoEntità = pTipoEntità;
			CCacheCampo v_Campo;
			foreach (PropertyInfo v_Proprietà in GetPropertiesEx(pTipoEntità)) {
				v_Campo = GestoreCache.IstanziaCacheCampo();
				v_Campo.Configura(this, v_Proprietà, TipoEntità);
				Campi.Add(v_Campo);
			}
		}


		// Metodo da richiamare a fine configurazione -> quando la cache inserisce l'oggetto in cache
		public void ConfiguraDopoInserimentoInCache() {
			// Type-level validators are registered before the attribute ones, so they come first
			// in Validatori.
			AggiungiValidatoriDaTipo(TipoEntità);
			foreach (var item in Campi) {
				// More than one TipoCampoAttribute on a property throws through RaiseError, which
				// stops configuration at that property.
				if (item.CustomAttributes.OfType<TipoCampoAttribute>().ToList().Count > 1) {
					Globale.App.Errori.RaiseError("La proprietà " + item.Proprietà.Name + " della classe " + TipoEntità.Name + " ha più di un attributo di tipo " + typeof(TipoCampoAttribute).Name);
				}
				foreach (var tattr in item.CustomAttributes.OfType<AttributeEx>().ToList()) {
					// Must be set before AggiungiValidatore(AttributeEx), because that overload
					// reads pAttributo.Proprietà to link the validator to the property.
					tattr.Proprietà = item.Proprietà;
					AggiungiValidatore(tattr);
				}
			}
		}

		public override string ToString() {
			return TipoEntità.Name + " " + Campi.Count.ToString();
		}

		public CCacheCampo GetCacheCampo(string pNomeProprietà) {
			// The name comparison ignores case under the current culture. The first match is
			// returned, or null when no property has that name.
			return Campi.FirstOrDefault(x => x.Proprietà.Name.Equals(pNomeProprietà, StringComparison.CurrentCultureIgnoreCase));
		}

		public CCacheCampo GetCacheCampo(PropertyInfo pProprietà) {
			return GetCacheCampo(pProprietà.Name);
		}



		/// <summary>
		/// Recursion stops at null or object. The base type is handled before the derived one, and
		/// for each type only the first public method carrying CAnnotazioneAggiungiValidatori is
		/// used.
		/// </summary>
		private void AggiungiValidatoriDaTipo(Type? pTipo) {
			if (pTipo == null || pTipo == typeof(object)) return;

			// Richiama prima per le classi base (così l'ordine è come da ereditarietà)
			AggiungiValidatoriDaTipo(pTipo.BaseType);

			// Trova un metodo pubblico con attributo
			var method = pTipo.GetMethods()
				.FirstOrDefault(m => m.GetCustomAttribute<CAnnotazioneAggiungiValidatori>() != null);


			// Invoca se esiste
			if (method != null) {
				// Invoked with a null target and this entity as its only argument, so the
				// annotated method must be static and take one CCacheEntità parameter.
				method.Invoke(null, new object[] { this });
			}
		}

		public List<PropertyInfo> GetPropertiesInfo() {
			return Campi.Select(x => x.Proprietà).ToList();
		}

		/// <summary>
		/// The validator is named and added inside the generic overload. Its Nome is then replaced
		/// with the suggested name followed by " (da &lt;attribute type&gt;)". An invalid validator
		/// is still returned even though it was not added.
		/// </summary>
		public CBase_Validatore_Proprietà AggiungiValidatore(AttributeEx pAttributo) {
			var proprietaCollegate = CEstensioniObject.IstanziaList<PropertyInfo>(pAttributo.Proprietà);
			var funzioniValidazione = CEstensioniObject.IstanziaList<CBase_FunzioneValidatore>(new CBase_FunzioneValidatore(pAttributo.Validazione));
			var validatore = AggiungiValidatore<CBase_Validatore_Proprietà>(proprietaCollegate, funzioniValidazione, pAttributo.MomentoValidazione);
			validatore.Nome = validatore.SuggerisciNome(TipoEntità) + " (da " + pAttributo.GetType().Name + ")";

			return validatore;
		}

		public CBase_Validatore_Proprietà AggiungiValidatore(PropertyInfo pProprietà, CBase_FunzioneValidatore pFunzione, MomentoDiValidazione pMomentoDiValidazione) {
			var proprietaCollegate = CEstensioniObject.IstanziaList<PropertyInfo>(pProprietà);
			var funzioniValidazione = CEstensioniObject.IstanziaList<CBase_FunzioneValidatore>(pFunzione);
			return AggiungiValidatore<CBase_Validatore_Proprietà>(proprietaCollegate, funzioniValidazione, pMomentoDiValidazione);
		}

		public CBase_Validatore_Proprietà AggiungiValidatore(CBase_FunzioneValidatore pFunzioneValidazione, List<PropertyInfo> pProprietà, MomentoDiValidazione pMomentoDiValidazione) {
			var funzioniValidazione = CEstensioniObject.IstanziaList<CBase_FunzioneValidatore>(pFunzioneValidazione);
			return AggiungiValidatore<CBase_Validatore_Proprietà>(pProprietà, funzioniValidazione, pMomentoDiValidazione);
		}

		/// <summary>
		/// Global validators are not tied to a property and run by default at the Salvataggio
		/// moment.
		/// </summary>
		public CBase_Validatore_Globale AggiungiValidatore(CBase_FunzioneValidatore pFunzioneValidazione, MomentoDiValidazione pMomentoDiValidazione = MomentoDiValidazione.Salvataggio) {
			var funzioniValidazione = CEstensioniObject.IstanziaList<CBase_FunzioneValidatore>(pFunzioneValidazione);
			return AggiungiValidatore<CBase_Validatore_Globale>(funzioniValidazione, pMomentoDiValidazione);
		}

		public T AggiungiValidatore<T>(List<CBase_FunzioneValidatore> pFunzioniDiValidazione, MomentoDiValidazione pMomentoDiValidazione, string pNome = "") where T : CBase_Validatore, new() {
			var validatore = CreaValidatore<T>(pNome, pFunzioniDiValidazione, pMomentoDiValidazione);
			AggiungiValidatore<T>(validatore);
			return validatore;
		}
		public T AggiungiValidatore<T>(List<PropertyInfo> pProprietàCollegate, List<CBase_FunzioneValidatore> pFunzioniDiValidazione, MomentoDiValidazione pMomentoDiValidazione, string pNome = "") where T : CBase_Validatore_Proprietà, new() {
			var validatore = CreaValidatore<T>(pNome, pProprietàCollegate, pFunzioniDiValidazione, pMomentoDiValidazione);
			AggiungiValidatore<T>(validatore);
			return validatore;
		}
		/// <summary>
		/// An empty name is replaced by SuggerisciNome, and the name is then made distinct from
		/// those already in Validatori. An invalid validator only pauses the debugger and is
		/// dropped without any error.
		/// </summary>
		public virtual void AggiungiValidatore<T>(T pValidatore) where T : CBase_Validatore {
			string v_NomeValidatore = pValidatore.Nome;
			if (string.IsNullOrEmpty(v_NomeValidatore)) {
				v_NomeValidatore = pValidatore.SuggerisciNome(TipoEntità);
			}

			pValidatore.Nome = v_NomeValidatore.GetStringaNonDuplicata(Validatori.Select(x => x.Nome).ToList());
			if (!pValidatore.IsValido()) {
				Globale.App.StopIfDebugging();
				return;
			}
			Validatori.Add(pValidatore);
		}


		/// <summary>
		/// Appends to the validator's existing FunzioniValidazioni list. An empty pNome is left for
		/// AggiungiValidatore&lt;T&gt;(T) to replace.
		/// </summary>
		public T CreaValidatore<T>(string pNome, List<CBase_FunzioneValidatore> pFunzioniDiValidazione, MomentoDiValidazione pMomentoDiValidazione) where T : CBase_Validatore, new() {
			var validatore = new T();
			validatore.FunzioniValidazioni.AddRange(pFunzioniDiValidazione);
			validatore.MomentoDiValidazione = pMomentoDiValidazione;
			validatore.Nome = pNome;
			return validatore;
		}

		public T CreaValidatore<T>(string pNome, List<PropertyInfo> pProprietà, List<CBase_FunzioneValidatore> pFunzioniDiValidazione, MomentoDiValidazione pMomentoDiValidazione) where T : CBase_Validatore_Proprietà, new() {
			var validatore = CreaValidatore<T>(pNome, pFunzioniDiValidazione, pMomentoDiValidazione);
			// Assigns the caller's list itself, so changes made to that list later show up in the
			// validator.
			validatore.ProprietàAssociate = pProprietà;
			return validatore;
		}
	}


}
