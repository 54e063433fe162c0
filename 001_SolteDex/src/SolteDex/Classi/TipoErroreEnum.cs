namespace SolteDex.Classi
{
    /// <summary>
    /// Codice di errore di un esito; il codice_errore della risposta del servizio viene convertito in questo tipo, quindi l'ordine di dichiarazione non va cambiato.
    /// </summary>
    public enum TipoErroreEnum
    {
        nonDefinito = 0,
        erroreNavigazioneSitoAdE,
        erroreparametriLogin,
        erroreImprevisto,
        operazioneAnnullata,
        licenzaCondominioNonPresente,
        DatiRichiestaNonValidi,
        erroreRichiestaPin,
        credenzialiErrate,
        erroreIntervalloDate,
        nonEsistonoIncaricati,
        DatiCatastaliNonTrovati,
        SoggettoConSDIAssociato,
        adesioneFattureEffettuata,
        adesioneFattureInElaborazioneAde,
        adesioneFattureNonEffettuata,
        condominioGiaAssociato,
        erroreMancaPin,
        FoglioParticellaNonTrovati,
        FoglioParticellaOkSubalternoDiverso,
        servizioNonInEsecuzioneSulServer,
        SoggettoSenzaSDIAssociato,
        soggettoNonCollegato,
        DatiCatastaliOkMaDiversaPercProprieta,
        ErroreDeserializzazioneJSON,
        FoglioDiverso,
        necessitaModuloA5_6,
        OperazioneInCorso,
        ParticellaDiversa,
        soggettoGiaAssociato
    }
}
