/*
 * Import contract whose default Importa runs ElaboraDatiInput, stops if that produced an error,
 * then runs ValidaDatiInputElaborati, gathering both outcomes under one result. As a default
 * interface member, Importa is reached through an ITracciatoImportabile reference unless the class
 * declares its own.
 */
using Common.Entità;
using Common.GestioneErrori;
using Common.Istanza.Cache;
using Common.TracciatiOld.Campi;
using Common.Validatori;
using System.Text.Json.Serialization;

namespace Common.TracciatiOld.Struttura
{
    public interface ITracciatoImportabile
    {
        public CEsitoBase Importa(CBase pDatiInput)
        {
            var vEsito = new CEsitoBase(EsitoOperazione.ND, "");
            vEsito.Titolo = "Importazione dati";
            var vEsitoElabora = ElaboraDatiInput(pDatiInput);
            vEsito.AggiungiEsito(vEsitoElabora);

            if (vEsito.IsErrore) return vEsito;

            var vEsitoValida = ValidaDatiInputElaborati();
            vEsito.AggiungiEsito(vEsitoValida);

            return vEsito;
        }
        protected CEsitoBase ElaboraDatiInput(CBase pDatiInput) => new CEsitoBase(EsitoOperazione.OK, "");
        protected CEsitoBase ValidaDatiInputElaborati() => new CEsitoBase(EsitoOperazione.OK, "");
    }
}
