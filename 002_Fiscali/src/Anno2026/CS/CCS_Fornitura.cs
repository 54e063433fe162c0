/*
 * Builds the CS supply as an ordered list of fixed-layout records and reads condominium data back
 * out of it. ElaboraDatiInput takes a CCS_SorgenteDati and appends these to the inherited Record
 * list: one A record, one B record, and one C record per spending party of each property unit of
 * each intervention. It then adds a Y record holding the C count and a closing Z record.
 * IstanziaRecord maps a text line back to its record class by the line's first character.
 * DoGetCondomini turns each B record in Record into a CCondominioFiscali.
 */
using Common.Entità;
using Common.Estensioni;
using Common.Istanza;
using Common.Tracciati.Record;
using Common.Validatori;
using Fiscali.Anno2026.CS.SorgenteDati;
using Fiscali.Forniture;

namespace Fiscali.Anno2026.CS;

public class CCS_Fornitura : CTracciatoADE_2026
{
    #region Inizializzazioni

    public override string EstensioneFile => "dcm";

    public override string ToStringNoDebug => "CS 2026";

    public override TipoFornituraADE TipoFornitura => TipoFornituraADE.CS;

    public override string CodiceFornitura => "SAC25";

    /// <summary>
    /// The first character is lowered before matching, so "A" and "a" pick the same class. An empty
    /// line makes the [..1] slice throw ArgumentOutOfRangeException before the switch, and any
    /// other letter goes to the base class's unhandled-record exception.
    /// </summary>
    public override CRecord IstanziaRecord(string pRiga)
    {
        string tipo = pRiga[..1].ToLower();

        return tipo switch
        {
            "a" => new CCS_RecordA(),
            "b" => new CCS_RecordB(),
            "c" => new CCS_RecordC(),
            "y" => new CCS_RecordY(),
            "z" => new CCS_RecordZ(),
            _ => throw base.RaiseRecordNonGestitoException(pRiga)
        };
    }

    #endregion

    #region Datasource

    /// <summary>
    /// Only Femmina and Maschio have a code. Any other Sesso value raises an error, which stops the
    /// B record for a physical-person administrator from being built.
    /// </summary>
    public string GetCodificaSesso(Sesso pSesso) => pSesso switch
    {
        Sesso.Femmina => "F",
        Sesso.Maschio => "M",
        _ => throw App.Errori.RaiseError(pSesso, Common.GestioneErrori.EsitoOperazione.Errore)
    };

    #endregion

    #region Processi

    protected override CEsitoBase ElaboraDatiInput(CBase pDatiInput)
    {
        // The base result is kept and returned unchanged at the end. The as cast yields null for
        // any other input type, so pDatiInput must be a CCS_SorgenteDati or the first field read
        // below throws; each int.Parse of a GetCodice result likewise needs a numeric code or
        // throws FormatException.
        CEsitoBase esito = base.ElaboraDatiInput(pDatiInput);
        CCS_SorgenteDati sorgente = pDatiInput as CCS_SorgenteDati;

        //RECORD A
        CCS_RecordA RecordA = new()
        {
            TipoFornitore = int.Parse(sorgente.TipoFornitore.GetCodice()),
            CodiceFiscaleFornitore = sorgente.CodiceFiscaleFornitore,
            CodiceFiscaleSoggettoObbligato = sorgente.CodiceFiscaleSoggettoObbligato,
            CodiceFiscaleIntermediario = sorgente.CodiceFiscaleIntermediario,
            ImpegnoTrasmissione = sorgente.TipoImpegnoTrasmissione.GetCodice(),
            IndirizzoEmail = sorgente.IndirizzoEmail,
        };
        // The order of the Add calls is the record order in Record: A, then B, then every C, then
        // Y and Z.
        base.Record.Add(RecordA);

        // RECORD B

        var Amministratore = new CCS_RecordB
        {
            TipoComunicazione = int.Parse(sorgente.ComunicazioneCondominio.TipoComunicazione.GetCodice()),
            ProtocolloTelematico = sorgente.ComunicazioneCondominio.ProtocolloTelematico_Sostitutizione_Annullamento,
            TipologiaSoggetto = sorgente.ComunicazioneCondominio.TipoSoggettoObbligato.GetCodice(),
            CodiceFiscaleSoggettoObbligato = sorgente.ComunicazioneCondominio.CodiceFiscaleSoggettoObbligato,

        };

        // Physical-person data wins when present. Otherwise DatiAmministratore_PersonaGiuridica
        // must be set, or the else branch throws; the fields of the branch not taken keep their
        // defaults.
        if (sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica is not null)
        {
            //inserimento amministratore di tipo fisico
            Amministratore.Cognome = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica.Cognome;
            Amministratore.Nome = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica.Nome;
            Amministratore.Sesso = GetCodificaSesso(sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica.Sesso);
            Amministratore.DataNascita = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica.DataNascita;
            Amministratore.ComuneNascita = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica.ComuneNascita;
            Amministratore.ProvinciaNascita = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaFisica.ProvinciaNascita;

        }
        else
        {
            //inserimento amministratore di tipo giuridico
            Amministratore.Denominazione = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaGiuridica.Denominazione;
            Amministratore.ComuneDomicilioFiscale = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaGiuridica.ComuneDomicilioFiscale;
            Amministratore.ProvinciaDomicilioFiscale = sorgente.ComunicazioneCondominio.DatiAmministratore_PersonaGiuridica.ProvinciaDomicilioFiscale;
        }

        // This stores the numeric form of TipoCondominio's code, which DoGetCondomini later
        // compares with the Minimo code.
        Amministratore.FlagCondominioMinimo = int.Parse(sorgente.ComunicazioneCondominio.TipoCondominio.GetCodice());
        Amministratore.CodiceFiscaleCondominio = sorgente.ComunicazioneCondominio.CodiceFiscale;
        Amministratore.ProgressivoCondominioMinimo = sorgente.ComunicazioneCondominio.ProgessivoCondominioMinimo;
        Amministratore.CodiceCatastaleUbicazione = sorgente.ComunicazioneCondominio.CodiceCatastaleUbicazione;

        base.Record.Add(Amministratore);

        // Three nested loops flatten the tree and repeat the intervention and unit fields on each
        // C record. For example, 2 interventions, each with 3 units that each list 2 spending
        // parties, give 2×3×2 = 12 C records, while a unit with no spending parties produces none.
        foreach (CCS_Intervento Intervento in sorgente.ComunicazioneCondominio.Interventi)
        {
            foreach (CCS_UnitàImmobiliare unitaImmobiliare in Intervento.UnitàImmobiliari)
            {
                foreach (CCS_SoggettiSpesa SoggettoSpesa in unitaImmobiliare.SoggettiSpesa)
                {
                    CCS_RecordC RecordC = new()
                    {
                        TipoIntervento = int.Parse(Intervento.TipoIntervento.GetCodice()),
                        ProgressivoIntervento = Intervento.Progressivo,
                        SuperBonus = Intervento.SuperBonus.GetCodice(),
                        ProgressivoEdificio = Intervento.ProgressivoEdificio,
                        FlagProsecuzioneIntervento = int.Parse(Intervento.FlagProsecuzioneIntervento.GetCodice()),
                        ImportoInterventoBonifico = Intervento.ImportoBonifico,
                        ImportoInterventoAltreModalità = Intervento.ImportoAltreModalità,
                        FlagUnitàImmobiliare = unitaImmobiliare.Tipo.GetCodice(),
                        NumeroUnitàImmobiliari = unitaImmobiliare.NumeroPertinenze + 1,
                        DisponibilitàDatiCatastali = unitaImmobiliare.DatiCatastali is not null,

                    };

                    // The same null test also set DisponibilitàDatiCatastali above. Without
                    // cadastral data, DomandaAccatastamento must be non-null; with it, the
                    // registration-request fields stay at their defaults.
                    if (unitaImmobiliare.DatiCatastali is not null)
                    {
                        //inserimento dati catastali definiti
                        RecordC.TipoImmobile = unitaImmobiliare.DatiCatastali.TipoImmobile.GetCodice();
                        RecordC.ComuneCatastale = unitaImmobiliare.DatiCatastali.ComuneCatastale;
                        RecordC.Foglio = unitaImmobiliare.DatiCatastali.Foglio;
                        RecordC.NumeroParticella = unitaImmobiliare.DatiCatastali.Particella;
                        RecordC.EstensioneParticella = unitaImmobiliare.DatiCatastali.EstensioneParticella;
                        RecordC.Subalterno = unitaImmobiliare.DatiCatastali.Subalterno;
                    }
                    else
                    {
                        // inserimento domanda di accatastamento
                        RecordC.DataDomandaAccatastamento = unitaImmobiliare.DomandaAccatastamento.DataDomanda;
                        RecordC.NumeroDomandaAccatastamento = unitaImmobiliare.DomandaAccatastamento.NumeroDomanda;
                        RecordC.CodiceProvinciaAgenzia = unitaImmobiliare.DomandaAccatastamento.Provincia;
                        RecordC.CodiceUnitàImmobiliare = unitaImmobiliare.DomandaAccatastamento.CodiceUnitàImmobiliare;
                    }

                    RecordC.SituazioniParticolari = SoggettoSpesa.DefinisciSituazioneParticolare();

                    // When the computed situation is 1, no fiscal code is written, and the amount
                    // goes to the unit-level field instead of the per-party one. Party type,
                    // payment flag and main-home flag then get fixed codes, while the credit flag
                    // comes from the party in both branches.
                    if (RecordC.SituazioniParticolari != 1)
                    {
                        RecordC.CodiceFiscaleSoggettoSpesa = SoggettoSpesa.CodiceFiscale;
                        RecordC.TipoSoggettoSpesa = SoggettoSpesa.Tipo.GetCodice();
                        RecordC.ImportoSpesaAttribuitaSoggetto = SoggettoSpesa.ImportoSpesa;
                        RecordC.FlagPagamento = SoggettoSpesa.FlagPagamento.GetCodice();
                        RecordC.FlagCredito = SoggettoSpesa.ImpostazioneCredito.GetCodice();
                        RecordC.FlagAbitazionePrincipale = SoggettoSpesa.TipoAbitazionePrincipale.GetCodice();
                    }
                    else
                    {
                        RecordC.TipoSoggettoSpesa = CS_TipoSoggettoSpesa.NonDefinibile.GetCodice();
                        RecordC.FlagPagamento = CS_FlagPagamento.NonApplicabile.GetCodice();
                        RecordC.FlagCredito = SoggettoSpesa.ImpostazioneCredito.GetCodice();
                        RecordC.ImportoSpesaUnitàImmobiliare = SoggettoSpesa.ImportoSpesa;
                        RecordC.FlagAbitazionePrincipale = CS_TipoAbitazionePrincipale.NonApplicabile.GetCodice();
                    }

                    base.Record.Add(RecordC);
                }
            }
        }

        // The count covers every CCS_RecordC in Record after the loops, for example 12 in the case
        // above; the Z record that follows carries only its defaults.
        CCS_RecordY recordY = new()
        {
            NumeroRecordC = Record.Count(r => r is CCS_RecordC)
        };
        base.Record.Add(recordY);
        base.Record.Add(new CCS_RecordZ());

        return esito;
    }

    protected override List<CCondominioFiscali> DoGetCondomini()
    {
        List<CCondominioFiscali> condomini = [];
        CS_TipoCondominio tipoCondominio = CS_TipoCondominio.Minimo;
        // This reads B records already in Record, so the list is empty until some exist; it yields
        // one condominium per B record, in list order.
        foreach (CCS_RecordB recordB in Record.OfType<CCS_RecordB>())

        {

            CCondominioFiscali condominio = new()
            {
                CodiceFiscale = recordB.CodiceFiscaleCondominio,
                CodiceCatastale = recordB.CodiceCatastaleUbicazione,
                IsCondominioMinimo = recordB.FlagCondominioMinimo == int.Parse(tipoCondominio.GetCodice()),
                CodiceFiscaleAmministratore = recordB.CodiceFiscaleSoggettoObbligato,
                CognomeNomeAmministratore = !string.IsNullOrEmpty(recordB.Denominazione) ? recordB.Denominazione : recordB.Cognome + " " + recordB.Nome
            };
            condomini.Add(condominio);
        }
        return condomini;

    }

    #endregion

}
