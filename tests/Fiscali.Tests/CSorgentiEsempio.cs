using Fiscali.Anno2026.CS.SorgenteDati;
using Fiscali.Anno2026.CU;
using Fiscali.Anno2026.CU.SorgenteDati;
using Fiscali.Anno2026.Modello770.SorgenteDati;
using Common.Istanza;
using TipoFornitore770 = Fiscali.Anno2026.Modello770.SorgenteDati.TipoFornitore;
using TipoFornitoreCU = Fiscali.Anno2026.CU.TipoFornitore;

namespace Fiscali.Tests;

/// <summary>
/// Minimal source data for the three supplies: one condominium (80012345676) administered by
/// ROSSI MARIO (RSSMRA80A01H501U, born in Roma).
/// </summary>
public static class CSorgentiEsempio
{
    /// <summary>
    /// FornitureTests checks these codes as written in the record columns, so changing one means
    /// changing the expected strings there.
    /// </summary>
    public const string CfCondominio = "80012345676";
    public const string CfAmministratore = "RSSMRA80A01H501U";
    public const string CfPercettore = "BNCLCU85M01F205P";
    public const string CfCondomino = "VRDGNN75B41H501P";

    public static CCU_SorgenteDati CU()
    {
        var percettore = new CCU_Percettore
        {
            CodiceFiscale = CfPercettore, TipoInvio = CU_TipoInvioCertificazione.Nuova,
            CognomeRagioneSociale = "Bianchi", Nome = "Luca",
        };
        // A gross amount of 1000 and a withholding of 200 are written as "1000,00" and "200,00" in
        // the certification record.
        percettore.LavoroAutonomo.Add(new CCU_LavoroAutonomo
        {
            Causale = CU_TipologiaRedittuale.PrestazioneAbitualeArteProfessione,
            AmmontareLordoCorrisposto = 1000m, Imponibile = 1000m, RitenuteATitoloDiAcconto = 200m,
        });
        var sostituto = new CCU_SostitutoImposta
        {
            CodiceFiscale = CfCondominio, RagioneSociale = "Condominio Via Roma 1", Email = "amm@esempio.it",
            Telefono = "061234567", Firmatario_CodiceFiscale = CfAmministratore, Firmatario_CodiceCarica = 13,
            Firmatario_Cognome = "Rossi", Firmatario_Nome = "Mario",
            Indirizzo = new CCU_Indirizzo { Indirizzo = "Via Roma 1", Comune = "Roma", Provincia = "RM", CAP = "00184" },
        };
        sostituto.Percettori.Add(percettore);
        // The two TipoFornitore enums share a name, hence the aliases in the usings.
        var sorgente = new CCU_SorgenteDati { TipoFornitore = TipoFornitoreCU.SoggettiCheInvianoLeProprieDichiarazioni };
        sorgente.AggiungiSostitutoImposta(sostituto);
        return sorgente;
    }

    public static C770_SorgenteDati Mod770()
    {
        var sostituto = new C770_SostitutoImposta
        {
            CodiceFiscale = CfCondominio, RagioneSociale = "Condominio Via Roma 1",
            Stato = Stato.NormaleAttività, TipologiaInvio = TipologiaInvio.TrasmettereUnUnicoFlusso,
        };
        // One payment. Month 3 is written as "03" followed by the year, and 200 appears as
        // "200,00" both as withheld and as paid.
        sostituto.RitenuteOperate.Add(new C770_DatoST
        {
            MeseRiferimento = 3, RitenuteOperate = 200m, ImportoVersato = 200m, CodiceTributo = "1040",
            DataVersamento = new DateOnly(2025, 4, 16),
        });
        // The header record carries this supplier code right after its opening fields.
        var sorgente = new C770_SorgenteDati
        {
            TipoFornitore = TipoFornitore770.SoggettiCheInvianoLeProprieDichiarazioni,
            CodiceFiscaleFornitore = CfAmministratore,
            Amministratore = new C770_Amministratore
            {
                CodiceFiscale = CfAmministratore, Cognome = "Rossi", Nome = "Mario", Telefono = "3331234567",
                DataCarica = new DateOnly(2020, 3, 15),
            },
        };
        sorgente.AggiungiSostitutoImposta(sostituto);
        return sorgente;
    }

    public static CCS_SorgenteDati CS()
    {
        // Foglio and Particella are written left-aligned in five-character fields after the
        // cadastral code.
        var unità = new CCS_UnitàImmobiliare
        {
            Tipo = CS_TipoUnitàImmobiliare.NonAbitativa,
            DatiCatastali = new CCS_DatiCatastali
            {
                TipoImmobile = CS_TipoImmobile.Fabbricato, ComuneCatastale = "H501", Foglio = "123", Particella = "45", Subalterno = "6",
            },
        };
        // ImportoSpesa 5000 is written as the ten digits 0000005000.
        unità.AggiungiSoggettoSpesa(new CCS_SoggettiSpesa
        {
            CodiceFiscale = CfCondomino, Tipo = CS_TipoSoggettoSpesa.Proprietario, ImportoSpesa = 5000,
            FlagPagamento = CS_FlagPagamento.ImportoInteramenteCorrisposto,
            ImpostazioneCredito = CS_ImpostazioneCredito.CedutoSoggettiDiversiFornitori,
            TipoAbitazionePrincipale = CS_TipoAbitazionePrincipale.SI,
        });
        var intervento = new CCS_Intervento
        {
            Progressivo = "001", TipoIntervento = CS_TipoIntervento.RecuperoPatrimonioEdilizio,
            SuperBonus = CS_SuperBonus.NonApplicabile, ImportoBonifico = 10000,
            FlagProsecuzioneIntervento = CS_ProsecuzioneIntervento.InizioNellAnnoDiRiferimento,
        };
        intervento.AggiungiUnitàImmobiliare(unità);
        var comunicazione = new CCS_ComunicazioneCondominio
        {
            CodiceFiscaleSoggettoObbligato = CfAmministratore, CodiceFiscale = CfCondominio, CodiceCatastaleUbicazione = "H501",
            DatiAmministratore_PersonaFisica = new CCS_Amministratore_PersonaFisica
            {
                Cognome = "Rossi", Nome = "Mario", Sesso = Sesso.Maschio, DataNascita = new DateOnly(1980, 1, 1),
                ComuneNascita = "Roma", ProvinciaNascita = "RM",
            },
        };
        comunicazione.AggiungiIntervento(intervento);
        // The same code fills supplier, obliged subject and intermediary, so the header shows it
        // twice in a row.
        return new CCS_SorgenteDati
        {
            TipoFornitore = CS_TipoFornitore.SoggettiCheInvianoLeProprieDichiarazioni,
            CodiceFiscaleFornitore = CfAmministratore, CodiceFiscaleSoggettoObbligato = CfAmministratore,
            CodiceFiscaleIntermediario = CfAmministratore, TipoImpegnoTrasmissione = CS_ImpegnoTrasmissioneTelematica.NonApplicabile,
            IndirizzoEmail = "amm@esempio.it", ComunicazioneCondominio = comunicazione,
        };
    }
}
