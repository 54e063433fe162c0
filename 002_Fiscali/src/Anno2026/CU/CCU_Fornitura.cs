/*
 * Builds the in-memory CU supply for the 2026 layout from a CCU_SorgenteDati, and reads supply
 * lines back by type. ElaboraDatiInput first lets the base class process the input. It then
 * appends to the shared Record list, in this order: one A header; for each withholding agent a B
 * record, followed by a D record per recipient and an H record per self-employment income entry of
 * that recipient; and finally a Z trailer counting the B, D and H records. IstanziaRecord picks
 * the record class for a text line from its first character. DoGetCondomini turns the finished B
 * records into one condominium entry each.
 */
using Common.ADE;
using Common.Entità;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Tracciati.Record;
using Common.Validatori;
using Fiscali.Forniture;

namespace Fiscali.Anno2026.CU
{
    public class CCU_Fornitura : CTracciatoADE_2026
    {
        public override string EstensioneFile => "cur";
        public override TipoFornituraADE TipoFornitura => TipoFornituraADE.CU;
        public override string CodiceFornitura => "CUR26";

        /// <summary>
        /// Maps only Maschio to "M" and Femmina to "F". Any other value is raised through
        /// App.Errori, so a fiscal code whose decoded sex is neither of these stops the whole
        /// build.
        /// </summary>
        public string GetCodificaSesso(Sesso pSesso)
        {
            switch (pSesso)
            {
                case Sesso.Maschio: return "M";
                case Sesso.Femmina: return "F";
                default: throw App.Errori.RaiseError(pSesso, EsitoOperazione.Errore);
            }
        }


        protected override CEsitoBase ElaboraDatiInput(CBase pDatiInput)
        {
            // This base result is returned unchanged at the end, since nothing below alters it;
            // problems found here surface as exceptions rather than in r.
            CEsitoBase r = base.ElaboraDatiInput(pDatiInput);

            Anno2026.CU.SorgenteDati.CCU_SorgenteDati vDati = pDatiInput as SorgenteDati.CCU_SorgenteDati;

            CCU_RecordA vRecordA = new();
            // The enum code of TipoFornitore must be numeric text, because int.Parse throws on
            // anything else.
            vRecordA.TipoFornitore = int.Parse(CEstensioniEnum.GetCodice(vDati.TipoFornitore));

            // Without an intermediary, the supplier is the first withholding agent, so
            // SostitutiImposta must hold at least one entry.
            if (!string.IsNullOrEmpty(vDati.CodiceFiscaleIntermediario))
                vRecordA.CodiceFiscaleFornitore = vDati.CodiceFiscaleIntermediario;
            else
                vRecordA.CodiceFiscaleFornitore = vDati.SostitutiImposta[0].CodiceFiscale;

            Record.Add(vRecordA);

            foreach (Anno2026.CU.SorgenteDati.CCU_SostitutoImposta vSost in vDati.SostitutiImposta)
            {
                CCU_RecordB vRecordB = new();
                // The B record is added before its fields are set. Because the list holds the
                // object itself, the later assignments still reach the output, and adding first
                // keeps B ahead of its own D and H records.
                Record.Add(vRecordB);

                vRecordB.CodiceFiscaleSostitutoImposta = vSost.CodiceFiscale;
                vRecordB.SpazioADisposizione = vSost.CampoADisposizione;
                vRecordB.IdentificativoProduttoreSoftware = vDati.IdentificativoProduttoreSoftware;
                vRecordB.FornituraRelativaAllInvioDiCerficazioniDaAnnullare = vSost.ContieneAnnullamenti();
                vRecordB.FornituraRelativaAllInvioDiCerficazioniDaSostituire = vSost.ContieneSostituzioni();
                vRecordB.Cognome = vSost.Cognome;
                vRecordB.Nome = vSost.Nome;
                vRecordB.Denominazione = vSost.RagioneSociale;
                vRecordB.IndirizzoPostaElettronica = vSost.Email;
                vRecordB.TelefonoFax = vSost.Telefono;
                vRecordB.CodiceFiscaleFirmatario = vSost.Firmatario_CodiceFiscale;
                vRecordB.CodiceCaricaRappresentante = vSost.Firmatario_CodiceCarica;
                vRecordB.CognomeRappresentante = vSost.Firmatario_Cognome;
                vRecordB.NomeRappresentante = vSost.Firmatario_Nome;
                vRecordB.CodiceFiscaleSocietàDichiarante = vSost.Firmatario_CodiceFiscaleSocietàOEnteDichiarante;
                // Counts every recipient of this agent, which matches the D records produced
                // below, one per recipient.
                vRecordB.NumeroComunicazioni = vSost.Percettori.Count;
                vRecordB.CodiceFiscaleIntermediario = vDati.CodiceFiscaleIntermediario;
                // The commitment and intermediary signature are filled when the supply is declared
                // as sent by an intermediary, or when the supplier code is neither this agent's
                // code nor its signer's. Example: with no intermediary and agents X then Y, the
                // supplier is X, so X's B record gets no commitment, while Y's record gets one
                // unless Y's signer code equals X.
                if (vDati.TipoFornitore == TipoFornitore.InviatoDaIntermediarioAbilitato ||
                    (vRecordA.CodiceFiscaleFornitore != vRecordB.CodiceFiscaleSostitutoImposta && vRecordA.CodiceFiscaleFornitore != vRecordB.CodiceFiscaleFirmatario))
                {
                    vRecordB.ImpegnoTrasmissione = vDati.ImpegnoATrasmettereInViaTelematicaLaDichiarazione.ToInt();
                    vRecordB.DataImpegno = vDati.DataImpegnoATrasmettereInViaTelematicaLaDichiarazione;
                    vRecordB.FirmaIntermediario = vDati.FirmaDellIntermediario;
                }

                // Certificate numbering restarts at 1 for each withholding agent: the agent's
                // first D record gets 1, the next gets 2, and so on.
                int vProgressivoCertificazioneSostituto = 0;
                foreach (Anno2026.CU.SorgenteDati.CCU_Percettore vPercettore in vSost.Percettori)
                {
                    CCU_RecordD vRecordD = new();
                    Record.Add(vRecordD);

                    vRecordD.CodiceFiscaleSostitutoImposta = vSost.CodiceFiscale;
                    vRecordD.CodiceFiscalePercipiente = vPercettore.CodiceFiscale;
                    vRecordD.ProgressivoCertificazione = ++vProgressivoCertificazioneSostituto;
                    vRecordD.ProtocolloTelematico_Identificativo = vPercettore.ProtocolloTelematico_Identificativo;
                    vRecordD.ProtocolloTelematico_Progressivo = vPercettore.ProtocolloTelematico_Progressivo;
                    vRecordD.SpazioDisposizioneUtente = vPercettore.CampoADisposizione;
                    vRecordD.TipoOperazione = CEstensioniEnum.GetCodice(vPercettore.TipoInvio);

                    CCU_RecordD_SostitutoImposta vRecordD_SostitutoImposta = new();
                    vRecordD.SostitutoImposta.Add(vRecordD_SostitutoImposta);
                    vRecordD_SostitutoImposta.CodiceFiscale = vSost.CodiceFiscale;
                    // When RagioneSociale is empty, the surname fills the combined
                    // surname-or-denomination field.
                    vRecordD_SostitutoImposta.CognomeDenominazione = string.IsNullOrEmpty(vSost.RagioneSociale) ? vSost.Cognome : vSost.RagioneSociale;
                    vRecordD_SostitutoImposta.Nome = vSost.Nome;
                    vRecordD_SostitutoImposta.Comune = vSost.Indirizzo.Comune;
                    vRecordD_SostitutoImposta.Provincia = vSost.Indirizzo.Provincia;
                    vRecordD_SostitutoImposta.CAP = vSost.Indirizzo.CAP;
                    vRecordD_SostitutoImposta.Indirizzo = vSost.Indirizzo.Indirizzo;
                    vRecordD_SostitutoImposta.Telefono = vSost.Telefono;
                    vRecordD_SostitutoImposta.EMail = vSost.Email;
                    vRecordD_SostitutoImposta.CodiceAttività = vSost.CodiceAttività;

                    CCU_RecordD_Percettore vRecordD_Percettore = new();
                    vRecordD.Percettore.Add(vRecordD_Percettore);
                    vRecordD_Percettore.CFPercettore = vPercettore.CodiceFiscale;
                    vRecordD_Percettore.CognomeRagioneSociale = vPercettore.CognomeRagioneSociale;
                    // Personal data are derived only when the recipient code contains a non-digit
                    // character. An all-digit code leaves Nome, Sesso, the birth fields and
                    // CodiceStatoEstero unassigned here.
                    if (!vPercettore.CodiceFiscale.IsOnlyDigit())
                    {
                        vRecordD_Percettore.Nome = vPercettore.Nome;
                        // Sex, birth date and birthplace come from decoding the fiscal code, not
                        // from the source data. When LuogoNascita is null, both birthplace fields
                        // stay null.
                        CEsitoBase<CADE_CF_Scorporato> vScorporo = CADE_CF.ScorporaCF_Personale(vPercettore.CodiceFiscale);
                        vRecordD_Percettore.Sesso = GetCodificaSesso(vScorporo.Dato.Sesso);
                        vRecordD_Percettore.DataNascita = vScorporo.Dato.DataNascita;
                        vRecordD_Percettore.ComuneNascita = vScorporo.Dato.LuogoNascita?.CodiceCatastale;
                        vRecordD_Percettore.ProvinciaNascita = vScorporo.Dato.LuogoNascita?.SiglaProvincia;

                        vRecordD_Percettore.CodiceStatoEstero = vPercettore.CodiceStatoEstero;
                    }
                    // These foreign-recipient fields are copied for every recipient, whatever the
                    // form of its code.
                    vRecordD_Percettore.PercipienteEstero_IdentificativoFiscale = vPercettore.CodiceIdentificazioneFiscaleEstero;
                    vRecordD_Percettore.PercipienteEstero_Residenza = vPercettore.LocalitàResidenzaEstera;
                    vRecordD_Percettore.PercipienteEstero_LuogoDiAttinenza = vPercettore.LuogoDiAttinenza;
                    vRecordD_Percettore.PercipienteEstero_ViaNumeroCivico = vPercettore.ViaNumeroCivicoEstero;
                    vRecordD_Percettore.PercipienteEstero_NonResidenti = vPercettore.NonResidentiShumacker;
                    vRecordD_Percettore.PercipienteEstero_CodiceStatoEstero = vPercettore.CodiceStatoEstero;
                    vRecordD_Percettore.PercipienteEstero_Frontaliere = vPercettore.Frontaliere;

                    CCU_RecordD_Firma vRecordD_Firma = new();
                    vRecordD.Firma.Add(vRecordD_Firma);
                    // The signature date is the local date when the supply is built, so rebuilding
                    // the supply on another day changes every D record.
                    vRecordD_Firma.Data = DateOnly.FromDateTime(DateTime.Now);
                    vRecordD_Firma.Firma = true;

                    // Module numbering restarts for each recipient. Example: recipient P1 with two
                    // income entries and P2 with one give D(cert 1), H(module 1, cert 1), H(module
                    // 2, cert 1), D(cert 2), H(module 1, cert 2).
                    int vProgressivoModuloLavoroAutonomo = 0;
                    foreach (Anno2026.CU.SorgenteDati.CCU_LavoroAutonomo vRedditoAutonomo in vPercettore.LavoroAutonomo)
                    {
                        CCU_RecordH vRecordH = new();
                        Record.Add(vRecordH);
                        // The H keys are copied from the B and D records just built, so each H
                        // repeats the agent code, recipient code and certificate number of its
                        // enclosing D.
                        vRecordH.CodiceFiscaleSostitutoImposta = vRecordB.CodiceFiscaleSostitutoImposta;
                        vRecordH.ProgressivoModulo = ++vProgressivoModuloLavoroAutonomo;
                        vRecordH.CodiceFiscalePercipiente = vRecordD.CodiceFiscalePercipiente;
                        vRecordH.ProgressivoCertificazione = vRecordD.ProgressivoCertificazione;

                        CCU_RecordH_LavoroAutonomo vRecordH_LavoroAutonomo = new();
                        vRecordH.LavoroAutonomo.Add(vRecordH_LavoroAutonomo);
                        vRecordH_LavoroAutonomo.Causale = CEstensioniEnum.GetCodice(vRedditoAutonomo.Causale);
                        vRecordH_LavoroAutonomo.AmmontareLordoCorrisposto = vRedditoAutonomo.AmmontareLordoCorrisposto;
                        vRecordH_LavoroAutonomo.SommeNonSoggetteRitenuraPerRegimeConvenzionale = vRedditoAutonomo.SommeNonSoggetteARitenutaPerRegimeConvenzionale;
                        // As with TipoFornitore, the Codice enum must map to digits, or int.Parse
                        // throws.
                        vRecordH_LavoroAutonomo.Codice = int.Parse(CEstensioniEnum.GetCodice(vRedditoAutonomo.Codice));
                        vRecordH_LavoroAutonomo.AltreSommeNonSoggetteARitenuta = vRedditoAutonomo.AltreSommeNonSoggetteARitenuta;
                        vRecordH_LavoroAutonomo.Imponibile = vRedditoAutonomo.Imponibile;
                        vRecordH_LavoroAutonomo.RitenuteATitoloDiAcconto = vRedditoAutonomo.RitenuteATitoloDiAcconto;
                    }

                }
            }

            CCU_RecordZ vRecordZ = new CCU_RecordZ();
            Record.Add(vRecordZ);
            // Counting by type runs over the whole Record list, so it also includes any B, D or H
            // records that were present before this method ran.
            vRecordZ.NumeroRecordB = Record.OfType<CCU_RecordB>().Count();
            vRecordZ.NumeroRecordD = Record.OfType<CCU_RecordD>().Count();
            vRecordZ.NumeroRecordH = Record.OfType<CCU_RecordH>().Count();

            return r;
        }

        public override string ToStringNoDebug => "CU 2026";

        #region --- Legge/scrive inputstream/outputstream con il tracciato --------------------------------------
        public override Common.Tracciati.Record.CRecord IstanziaRecord(string pRiga)
        {
            // The record type is the first character, compared case-insensitively. An empty line
            // makes Substring throw, and an unknown letter is raised through
            // RaiseRecordNonGestitoException. The returned instance is new and empty; the rest of
            // the line is not read here.
            string vTipoRecord = pRiga.Substring(0, 1).ToLower();
            CRecord r;
            switch (vTipoRecord)
            {
                case "a":
                    r = new CCU_RecordA();
                    break;

                case "b":
                    r = new CCU_RecordB();
                    break;

                case "d":
                    r = new CCU_RecordD();
                    break;

                case "h":
                    r = new CCU_RecordH();
                    break;

                case "z":
                    r = new CCU_RecordZ();
                    break;

                default:
                    throw RaiseRecordNonGestitoException(pRiga);
            }

            return r;
        }
        #endregion -----------------------------------------------------------------------------------------------

        /// <summary>
        /// Produces one condominium entry per B record, in record order, using the signer's code as
        /// the administrator's code. Two B records with the same agent code give two entries.
        /// </summary>
        protected override List<CCondominioFiscali> DoGetCondomini()
        {
            List<CCondominioFiscali> r = new();
            foreach (CCU_RecordB recB in Record.OfType<CCU_RecordB>())
            {
                CCondominioFiscali vCondominio = new CCondominioFiscali()
                {
                    CodiceFiscale = recB.CodiceFiscaleSostitutoImposta,
                    Denominazione = recB.Denominazione,
                    CodiceFiscaleAmministratore = recB.CodiceFiscaleFirmatario
                };
                r.Add(vCondominio);
            }
            return r;
        }
    }


}
