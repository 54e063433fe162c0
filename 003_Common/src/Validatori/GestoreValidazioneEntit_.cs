/*
 * Validates CBase entities by combining DataAnnotations checks on properties with the validators
 * cached for the entity, producing CEsitoBase_Validazione results. Validazione is the entry point:
 * at save time it completes the entity, then it checks the chosen properties, recurses into child
 * entities found in them, gathers property and global validators through the GetValidatori
 * overloads, and runs each of their functions. A list of visited entities is shared through the
 * recursion so each child is validated once per top-level call. The CreaEsito helpers turn
 * messages and property lists into results, and GetProprietàCorrelate follows shared validators to
 * connected properties.
 */
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Entità;
using Common.Utility;
using Common.Validatori;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System;
using Common.Istanza;
using System.Security.AccessControl;


namespace Common.Validatori
{
    public class GestoreValidazioneEntità
    {
        /// <summary>
        /// Starts from an OK result with an empty description and changes it only when IsCompreso
        /// reports the value outside the bounds, so a value inside the range never gets a message.
        /// </summary>
        public CEsitoBase DoValidazioneRanged(object pValore, object pMinimo, object pMassimo, 
            EsitoOperazione pEsitoSeNonCompreso = EsitoOperazione.Errore)
        {
            CEsitoBase _res = new CEsitoBase(EsitoOperazione.OK, "");
            _res.Titolo = "Validazione intervallo valori";

            if (!pValore.IsCompreso(pMinimo, pMassimo))
            {
                string _descrizione = "";
                // The message depends on which bounds are present; for value 12 with bounds 1 and
                // 10 rejected by IsCompreso it reads "compreso tra 1 e 10", and with both bounds
                // null the description stays empty while the result still becomes the failure
                // outcome.
                if (pMinimo != null && pMassimo != null)
                {
                    _descrizione = "Il valore deve essere compreso tra " + pMinimo + " e " + pMassimo + ".";
                }
                else if (pMinimo != null)
                {
                    _descrizione = "Il valore deve essere maggiore o uguale a " + pMinimo + ".";
                }
                else if (pMassimo != null)
                {
                    _descrizione = "Il valore deve essere minore o uguale a " + pMassimo + ".";
                }
                // The failure outcome comes from the caller and defaults to Errore, so a caller
                // can downgrade an out-of-range value to a lighter outcome.
                _res.Risultato = pEsitoSeNonCompreso;
                _res.Descrizione = _descrizione;
            }

            return _res;
        }

        /// <summary>
        /// Converte tutti i risultati di tipo ValidationResult nel formato appropriato per questo programma
        /// </summary>
        /// <param name="pEntità"></param>
        /// <param name="pValidationResults"></param>
        /// <returns></returns>
        public List<CEsitoBase> CreaEsitiValidazioneNew(CBase pEntità, List<ValidationResult> pValidationResults, ValidationContext pValidationContext)
        {
            List<CEsitoBase> _res = new List<CEsitoBase>();

            foreach (var _validationResult in pValidationResults)
            {
                _res.Add(CreaEsitoValidazione(pEntità, _validationResult, pValidationContext));
            }
            return _res;
        }
        /// <summary>
        /// Builds one result per ValidationResult, in the same order; an empty input list gives an
        /// empty output list.
        /// </summary>
        public List<CEsitoBase> CreaEsitiValidazione(CBase pEntità, List<ValidationResult> pValidationResults, ValidationContext pValidationContext)
        {
            List<CEsitoBase> _res = new List<CEsitoBase>();

            foreach (var _validationResult in pValidationResults)
            {
                _res.Add(CreaEsitoValidazione(pEntità, _validationResult, pValidationContext));
            }
            return _res;
        }

        /// <summary>
        /// Each member name is resolved to a PropertyInfo through GetPropertyEx, and the result is
        /// always Errore, because a ValidationResult only exists for a failed attribute check.
        /// </summary>
        public CEsitoBase_Validazione CreaEsitoValidazione(CBase pEntità, ValidationResult pValidationResult, ValidationContext pValidationContext)
        {
            List<PropertyInfo> _proprietà = new List<PropertyInfo>();

            foreach (string _propertyName in pValidationResult.MemberNames)
            {
                _proprietà.Add(pEntità.GetPropertyEx(_propertyName));
            }

            string _messaggio = pValidationResult.ErrorMessage;

            return CreaEsitoValidazione(pEntità, EsitoOperazione.Errore, _messaggio, _proprietà);
        }

        /// <summary>
        /// Wraps a single property in a list so the single-property case goes through the same
        /// list-based builder.
        /// </summary>
        public CEsitoBase_Validazione CreaEsitoValidazione(CBase pEntità, EsitoOperazione pRisultato, string pMessaggio, PropertyInfo pProprietà)
        {
            List<PropertyInfo> _proprietàCollegate = new List<PropertyInfo>();
            _proprietàCollegate.Add(pProprietà);
            CEsitoBase_Validazione _res = CreaEsitoValidazione(pEntità, pRisultato, pMessaggio, _proprietàCollegate);
            return _res;
        }

        /// <summary>
        /// Crea un esito di validazione a partire dal messaggio e dalle proprietà collegate
        /// </summary>
        /// <param name="pEntità"></param>
        /// <param name="pRisultato"></param>
        /// <param name="pMessaggio"></param>
        /// <param name="pProprietàCollegate"></param>
        /// <returns></returns>
        public CEsitoBase_Validazione CreaEsitoValidazione(CBase pEntità, EsitoOperazione pRisultato, string pMessaggio, List<PropertyInfo>? pProprietàCollegate )
        {
            // The message is passed through the application's TraduciErrore before being stored,
            // so callers pass the untranslated message.
            CEsitoBase_Validazione _res = new CEsitoBase_Validazione(pEntità, pRisultato, "");
            _res.Descrizione = Common.Istanza.Globale.App.Errori.TraduciErrore(pMessaggio);

            // A null or empty property list leaves the result with no linked properties and
            // RiferimentoValoreElaborato untouched.
            if (pProprietàCollegate != null && pProprietàCollegate.Any())
            {
                if (pProprietàCollegate.Count() > 1)
                {
                    // More than one linked property triggers the application's StopIfDebugging
                    // hook; all of them are still attached below.
                    Common.Istanza.Globale.App.StopIfDebugging();
                }
                _res.ProprietàCollegate.AddRange(pProprietàCollegate);
                // The reference is the property names joined with ", ", for example "Inizio, Fine"
                // for two linked properties.
                _res.RiferimentoValoreElaborato = string.Join(", ", pProprietàCollegate.Select(p => p.Name));
            }

            return _res;
        }
        public bool EsisteGiàFunzione(CBase pEntità, CBase_FunzioneValidatore pFunzioneValidazione, List<CBase_Validatore>? pValidatoriTraCuiCercare = null)
        {
            bool _res = false;

            // When no list is given the entity's cached validators are searched; List.Contains
            // compares delegates by equality, so a function counts as present when the same method
            // on the same target is already registered.
            _res = (pValidatoriTraCuiCercare ?? pEntità.GetCacheEntità().Validatori).Where(x => x.FunzioniValidazioni.Contains(pFunzioneValidazione)).Any();

            return _res;
        }
        /// <summary>
        /// Returns the cached validators of type T that are not excluded and are active for the
        /// requested moment.
        /// </summary>
        public List<T> GetValidatori<T>(CBase pEntità, MomentoDiValidazione pMomentoDiValidazione = MomentoDiValidazione.Salvataggio, List<CBase_Validatore>? pValidatoriDaEscludere = null)
        {
            List<CBase_Validatore> _validatoriDaEscludere = pValidatoriDaEscludere ?? new List<CBase_Validatore>();

            // A validator qualifies if its moment equals the request, or if it is not restricted
            // to its own moment and its moment orders at or before the request; a validator with
            // UsaSoloNelMomentoSpecifico set therefore runs only on an exact moment match.
            var _validatoriGlobali = pEntità.GetCacheEntità().Validatori.Where(x => !_validatoriDaEscludere.Contains(x) &&
                    ( (!x.UsaSoloNelMomentoSpecifico && x.MomentoDiValidazione <= pMomentoDiValidazione) 
                        || x.MomentoDiValidazione == pMomentoDiValidazione)
                ).OfType<T>().ToList();

            return _validatoriGlobali;
        }
        /// <summary>
        /// Single-property convenience overload that delegates to the list version.
        /// </summary>
        public List<CBase_Validatore_Proprietà> GetValidatori(CBase pEntità, PropertyInfo pProprietà, MomentoDiValidazione pMomentoDiValidazione = MomentoDiValidazione.Salvataggio, List<CBase_Validatore>? pValidatoriDaEscludere = null)
        {
            List<PropertyInfo> _listaProprietà = new List<PropertyInfo>();
            _listaProprietà.Add( pProprietà );
            return GetValidatori(pEntità, _listaProprietà, pMomentoDiValidazione, pValidatoriDaEscludere);
        }

        /// <summary>
        /// Ottiene i validatori a partire dai parametri
        /// </summary>
        /// <param name="pEntità"></param>
        /// <param name="pListaProprietà"></param>
        /// <param name="pMomentoDiValidazione"></param>
        /// <param name="pValidatoriDaEscludere">Posso passare questa lista per evitare in caso di duplicazioni; in pratica se un validatore è già stato inserito precedentemente non lo metterà di nuovo nella corrente lista</param>
        /// <returns></returns>
        public List<CBase_Validatore_Proprietà> GetValidatori(CBase pEntità, List<PropertyInfo>? pListaProprietà = null, MomentoDiValidazione pMomentoDiValidazione = MomentoDiValidazione.Salvataggio, List<CBase_Validatore>? pValidatoriDaEscludere = null)
        {

            // Moment filtering and exclusion happen first; the property match below only narrows
            // that set.
            List<CBase_Validatore_Proprietà> _tuttiValidatoriDellEntità = GetValidatori<CBase_Validatore_Proprietà>(pEntità, pMomentoDiValidazione, pValidatoriDaEscludere);

            List<CBase_Validatore_Proprietà> _res = new List<CBase_Validatore_Proprietà>();
            // With a null property list nothing matches, so the result is empty rather than every
            // validator.
            if (pListaProprietà != null)
            {
                foreach (var _validatore in _tuttiValidatoriDellEntità)
                {
                    foreach (var _proprietà in pListaProprietà)
                    {
                        // Properties are matched by name with a case-insensitive current-culture
                        // comparison, not by PropertyInfo identity.
                        if (_validatore.ProprietàAssociate.Where(x => x.Name.Equals(_proprietà.Name, StringComparison.CurrentCultureIgnoreCase)).Any())
                        {
                            _res.Add(_validatore);
                            // Stops at the first matching property so a validator linked to
                            // several requested properties is added only once.
                            break;
                        }
                    }
                }
            }

            return _res;
        }

        /// <summary>
        /// Ritorna tutte le proprietà correlate ad una proprietà specificata. Questo si resetta in base a quali validatori sono collegati a tale proprietà.
        /// 
        /// Occorre passare le proprietà che fanno parte dell'entità
        /// </summary>
        /// <param name="pEntità"></param>
        /// <param name="pProprietà"></param>
        /// <returns></returns>
        public List<PropertyInfo> GetProprietàCorrelate(CBase pEntità, PropertyInfo pProprietà, List<PropertyInfo>? pRisultato = null)
        {
            if (pRisultato == null)
            {
                pRisultato = new List<PropertyInfo>();
            }

            // Relations are always read from Salvataggio-moment validators, whatever moment the
            // caller is validating for.
            var _tuttiValidatoriCorrenti = GetValidatori(pEntità, pProprietà, MomentoDiValidazione.Salvataggio);

            foreach (var _validatore in _tuttiValidatoriCorrenti)
            {
                // Except skips properties already collected, and the Contains check below also
                // catches ones added by deeper recursion while this loop runs.
                var _proprietàNonInLista = _validatore.ProprietàAssociate.Except(pRisultato);
                foreach (var _proprietà in _proprietàNonInLista)
                {
                    // The starting property is skipped only while its own validators are scanned;
                    // a deeper level can still add it when another property shares a validator
                    // with it.
                    if (_proprietà != pProprietà)
                    {
                        // Each property is added before recursing and recursion happens only for
                        // new ones, so the walk ends even when validators link properties in a
                        // cycle.
                        if (!pRisultato.Contains(_proprietà))
                        {
                            pRisultato.Add(_proprietà);
                            // The recursive call adds its results directly to this same list.
                            GetProprietàCorrelate(pEntità, _proprietà, pRisultato);
                        }
                    }
                }
            }

            return pRisultato;
        }
        /// <summary>
        /// Runs the DataAnnotations attributes of one property, using a context whose MemberName is
        /// the property name and whose service provider carries the caller's context.
        /// </summary>
        public void TryValidateProperty_New(CBase pEntità, CServiceProvider pServiceProvider, PropertyInfo pProprietà, CEsitoBase_Validazione pEsitoDaAggiornare)
        {
            ValidationContext _validationContext = new ValidationContext(pEntità, pServiceProvider, null);
            _validationContext.MemberName = pProprietà.Name;

            List<ValidationResult> _validationResults = new List<ValidationResult>();
            bool _isValid = Validator.TryValidateProperty(pProprietà.GetValue(pEntità), _validationContext, _validationResults);

            // Failures are added as Errore results built from the ValidationResults, with true as
            // the second argument of AggiungiEsiti.
            if (_validationResults.Any())
            {
                pEsitoDaAggiornare.AggiungiEsiti(CreaEsitiValidazione(pEntità, _validationResults, _validationContext),
                    true);
            }
            else
            {
                // A passing property still records an OK result, because pIgnoraSeOK is false, so
                // the log lists every checked property.
                pEsitoDaAggiornare.AggiungiEsito(CreaEsitoValidazione(pEntità, EsitoOperazione.OK, "", pProprietà), pIgnoraSeOK:false);
            }
        }
        /// <summary>
        /// Validates the whole entity: with no main or related property every validable property is
        /// checked.
        /// </summary>
        public virtual CEsitoBase_Validazione Validazione(CBase pEntità, COpzioniValidazioneBase pOpzioni, 
            MomentoDiValidazione pMomentoDiValidazione = MomentoDiValidazione.Salvataggio, List<CBase>? pEntitàDaIgnorare = null)
        {
            return Validazione(pEntità, pOpzioni, null, null, pMomentoDiValidazione, pEntitàDaIgnorare);
        }
        /// <summary>
        /// Effettua la validazione sulla base dei validatori disponibili di tipo Proprietà e di tipo Globale.
        /// </summary>
        /// <param name="pEntità"></param>
        /// <returns></returns>
        public virtual CEsitoBase_Validazione Validazione(CBase pEntità, COpzioniValidazioneBase pOpzioni, 
            PropertyInfo? pProprietàPrincipale , List<PropertyInfo>? pProprietàCorrelate = null,
            MomentoDiValidazione pMomentoDiValidazione = MomentoDiValidazione.Salvataggio, List<CBase>? pEntitàDaIgnorare = null)
        {
            // This list is handed to every recursive call, so entities already visited anywhere in
            // the current tree are not validated again.
            if (pEntitàDaIgnorare == null)
            {
                pEntitàDaIgnorare = new List<CBase>();
            }

            CEsitoBase_Validazione _esitoValidazione = new CEsitoBase_Validazione(pEntità, EsitoOperazione.OK, "");
            if (pMomentoDiValidazione == MomentoDiValidazione.Salvataggio)
            {
                // Only at save time is the entity completed first; an OK completion adds nothing
                // because pIgnoraSeOK is true.
                _esitoValidazione.AggiungiEsito(pEntità.CompletaOggetto(pOpzioni), pIgnoraSeOK:true);
            }

            _esitoValidazione.Titolo = "Validazione";
            _esitoValidazione.Descrizione = pEntità.ToStringNoDebug;

            // elenco di proprietà da elaborare nel log degli esiti
            List<PropertyInfo> _proprietà = new List<PropertyInfo>();
            if (pProprietàPrincipale != null)
            {
                _proprietà.Add(pProprietàPrincipale);
            }
            if (CUtilityCommon.IEnumerable_IsEmpty(pProprietàCorrelate) == false)
            {
                _proprietà.AddRangeNonNullo(pProprietàCorrelate);
            }

            // When neither a main nor related properties are given, the cached properties marked
            // validable are used instead.
            if (!_proprietà.Any())
            {
                _proprietà = pEntità.GetCacheEntità().GetPropertiesInfo().Where(x => x.IsValidabile()).ToList();
            }

            CServiceProvider _serviceProvider = new CServiceProvider();
            // A null pOpzioni leaves the context null instead of failing here.
            _serviceProvider.Contesto = pOpzioni?.Contesto;

            foreach (var _proprietàDaElaborare in _proprietà)
            {
                TryValidateProperty_New(pEntità, _serviceProvider, _proprietàDaElaborare, _esitoValidazione);

                // Enumerable properties are scanned for CBase elements; other elements are ignored
                // by OfType.
                if (_proprietàDaElaborare.IsEnumerable())
                {
                    IEnumerable? _children = (_proprietàDaElaborare.GetValue(pEntità) as IEnumerable);
                    if (_children != null)
                    {
                        foreach (var _child in _children.OfType<CBase>())
                        {
                            // Only children whose own IsValido check is OK are validated
                            // recursively, and only their Esiti are merged, not the child's
                            // overall title or description.
                            if (_child.IsValido().IsOK == true)
                            {
                                if (!pEntitàDaIgnorare.Contains(_child))
                                {
                                    pEntitàDaIgnorare.Add(_child);
                                    // The recursive call uses the overload without properties, so
                                    // each child is checked on all its validable properties at the
                                    // same moment.
                                    _esitoValidazione.AggiungiEsiti(Validazione(_child, pOpzioni, pMomentoDiValidazione, pEntitàDaIgnorare).Esiti);
                                }
                            }
                        }
                    }
                }
                else if (!_proprietàDaElaborare.PropertyType.IsPrimitiveEx())
                {
                    // A non-primitive, non-enumerable property is treated as a possible single
                    // child entity; values that are not CBase are skipped.
                    var _child = _proprietàDaElaborare.GetValue(pEntità) as CBase;
                    if (_child != null)
                    {
                        if (_child.IsValido().IsOK == true)
                        {
                            if (!pEntitàDaIgnorare.Contains(_child))
                            {
                                pEntitàDaIgnorare.Add(_child);
                                _esitoValidazione.AggiungiEsiti(Validazione(_child, pOpzioni, pMomentoDiValidazione, pEntitàDaIgnorare).Esiti);
                            }
                        }
                    }
                }
            }

            // A separate copy lets the related properties use an adjusted moment while the main
            // property and global validators keep the requested one.
            var _momentoCopiaPerRimediare = pMomentoDiValidazione;

            List<CBase_Validatore> _validatori = new List<CBase_Validatore>();

            // In the whole-entity case validators are chosen from the full list of validable
            // properties gathered above.
            if (pProprietàPrincipale == null && (pProprietàCorrelate == null || !pProprietàCorrelate.Any()))
            {
                // The list being filled is passed as the exclusion list; it is read before
                // AddRange runs, so each later call skips validators already gathered and a
                // validator shared by several properties runs once.
                _validatori.AddRange(GetValidatori(pEntità, _proprietà, pMomentoDiValidazione, _validatori));
            }
            else
            {
                if (pProprietàPrincipale != null)
                {
                    // Validators of the main property always use the requested moment.
                    _validatori.AddRange(GetValidatori(pEntità, pProprietàPrincipale, pMomentoDiValidazione, _validatori));
                }
                if (CUtilityCommon.IEnumerable_IsEmpty(pProprietàCorrelate) == false)
                {
                    // When a value is being edited, related properties are checked at the
                    // Validazione moment instead of Modifica, while the main property keeps
                    // the requested moment.
                    if (pMomentoDiValidazione == MomentoDiValidazione.Modifica && pProprietàPrincipale != null)
                    {
                        _momentoCopiaPerRimediare = MomentoDiValidazione.Validazione;
                    }
                    _validatori.AddRange(GetValidatori(pEntità, pProprietàCorrelate, _momentoCopiaPerRimediare, _validatori));
                }
            }

            // Global validators are added after the property ones and filtered only by the
            // requested moment and by exclusion of those already gathered.
            _validatori.AddRange(GetValidatori<CBase_Validatore_Globale>(pEntità, pMomentoDiValidazione, _validatori));


            // Each validator collects its function results in its own result, described with the
            // validator name, before merging.
            foreach (var _validatore in _validatori)
            {
                CEsitoBase_Validazione _validatoreRes = new CEsitoBase_Validazione(pEntità, EsitoOperazione.OK, "");
                _validatoreRes.Descrizione = "Validazione: " + _validatore.Nome;

                foreach (var _funzioneValidatore in _validatore.FunzioniValidazioni)
                {
                    // Every function result is kept, including OK ones, because pIgnoraSeOK is
                    // false, and each function receives the shared list of visited entities.
                    _validatoreRes.AggiungiEsito(_validatore.EseguiFunzioneValidazione(pEntità, _funzioneValidatore, pOpzioni, pEntitàDaIgnorare), pIgnoraSeOK:false);
                }

                // Only the individual results are merged into the overall result; the
                // per-validator description is not carried over.
                _esitoValidazione.AggiungiEsiti(_validatoreRes.Esiti, false);
            }

            return _esitoValidazione;
        }
    }
}
