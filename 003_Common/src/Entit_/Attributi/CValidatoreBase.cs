using System;
using System.Collections.Generic;
using System.Reflection;

using Common.Entità.Attributi;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Validatori;
using Common.Varie;

namespace Common.Entità.Attributi
{
    /// <summary>
    /// Proprietà has to be set to the decorated property before validation runs; every method that
    /// reads it otherwise throws.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class AttributeEx : Attribute
    {
        public PropertyInfo Proprietà { get; set; }
        public EsitoOperazione EsitoSeNonValido { get; set; } = EsitoOperazione.Errore;
        public MomentoDiValidazione MomentoValidazione { get; set; }

        public virtual CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = Proprietà.Name;
            return vEsito;
        }
        
        public CEsitoBase_Validazione Validazione(CBase pEntità, COpzioniValidazioneBase pOpzioni, object pParametro = null, List<CBase> pEntitàDaIgnorare = null)
        {
            CEsitoBase_Validazione vEsito = new CEsitoBase_Validazione(pEntità, EsitoOperazione.OK, "");
            // The getter is called twice, once for each text.
            vEsito.RiferimentoValoreElaborato = Proprietà.Name + ": " + Proprietà.GetValue(pEntità)?.ToString();
            vEsito.DescrizioneAggiuntiva = Proprietà.Name + ": " + Proprietà.GetValue(pEntità)?.ToString();

            var vEsitoValidazione = DoValidazione(pEntità, pOpzioni);
            vEsito.AggiungiEsito(vEsitoValidazione);

            return vEsito;
        }

        /// <summary>
        /// Questo metodo restituisce vero se il pValore non è uguale a nessuno valore riportato come parametro, i controlli di validità sono case insensitive
        /// </summary>
        public virtual bool IsValoreDaValidare(string pValore, string pValoreDaConsiderareNullo)
        {
            return
                // Se il valore non è vuoto e non è uguale a quello non consentito allora è valido
                (!String.IsNullOrEmpty(pValore) && pValore.ToLower() != pValoreDaConsiderareNullo.ToLower())
                ||
                // Se la proprietà è obbligatoria il valore va comunque validato
                Proprietà.IsRequired()
            ;
        }
        /// <summary>
        /// Questo metodo restituisce vero se il pValore non è uguale a nessuno dei valori riportati all'interno del dizionario pValoriDaConsiderareNulli
        /// </summary>
        public virtual bool IsValoreDaValidare(string pValore, List<string> pValoriDaConsiderareNulli)
        {
            // Returns false as soon as the value matches any entry; an empty list returns true.
            foreach (String itValoreDaConsiderareNullo in pValoriDaConsiderareNulli)
            {
                if (!IsValoreDaValidare(pValore, itValoreDaConsiderareNullo))
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class NotDefaultValueAttribute : AttributeEx
    {
        public bool PermettiStringaVuota { get; set; } = false;
        public bool PermettiValoreNullo { get; set; } = false;

        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            var vEsito = base.DoValidazione(pEntità, pOpzioni);

            var vValore = Proprietà.GetValue(pEntità);

            // Value types also fail when they hold their default, for example 0 for an int or
            // Guid.Empty, whatever the two flags allow.
            var vValoreNonValido = vValore != null && Object.Equals(vValore, Proprietà.PropertyType.GetDefaultValue());
            var vStringaVuota = PermettiStringaVuota == false && vValore?.ToString() == String.Empty;
            if (((vValore == null && PermettiValoreNullo == false) || vStringaVuota) || vValoreNonValido)
            {
                CEsitoBase vEsitoAggiuntivo = new CEsitoBase(this.EsitoSeNonValido, "Valore non valido.");
                vEsito.AggiungiEsito(vEsitoAggiuntivo);
            }

            return vEsito;
        }
    }
}
