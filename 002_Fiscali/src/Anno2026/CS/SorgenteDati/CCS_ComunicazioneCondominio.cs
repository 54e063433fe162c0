using Common.Entità;
using Common.Entità.Attributi;
using Common.Entità.Attributi.TipiCampi.Fiscali;
using Common.Istanza;
using System.ComponentModel.DataAnnotations;

namespace Fiscali.Anno2026.CS.SorgenteDati;
/// <summary>
/// Classe per modellare la Comunicazione di spese per interventi di recupero condominiale 
/// di cui all’articolo 16-bis del decreto del Presidente della Repubblica 22 dicembre 1986, n. 917, 
/// nel rispetto delle regole tecniche che per l’anno 2026 sono indicate nello specifico ALLEGATO 
/// 3 “Comunicazione di spese per interventi di recupero condominiale di cui all’articolo 16-
/// bis del D.P.R. n. 917 del 1986” al Provvedimento dell’Agenzia delle entrate dell’8 luglio
/// 2024, prot. n. 231425/2024
/// Per i dettagli consultare: https://www.agenziaentrate.gov.it/portale/documents/d/guest/allegato3_oggregatofile
/// </summary>
public class CCS_ComunicazioneCondominio : CBase
{
    //------------  RECORD B - Dati generali 

    public CS_TipoComunicazione TipoComunicazione { get; set; }
    public string ProtocolloTelematico_Sostitutizione_Annullamento { get; set; }
    public CS_TipoSoggettoObbligato TipoSoggettoObbligato { get; set; }

    [NotDefaultValue]
    [CodiceFiscaleAttribute]
    public string CodiceFiscaleSoggettoObbligato { get; set; }
    /// <summary>
    /// If this is null, the legal-entity data below must be set, or building the file throws.
    /// </summary>
    public CCS_Amministratore_PersonaFisica DatiAmministratore_PersonaFisica { get; set; }
    public CCS_Amministratore_PersonaGiuridica DatiAmministratore_PersonaGiuridica { get; set; }
    public CS_TipoCondominio TipoCondominio { get; set; }
    [CodiceFiscaleAttribute]
    public string CodiceFiscale { get; set; }
    public string CodiceCatastaleUbicazione { get; set; }
    /// <summary>
    /// Shown by ToString when the condominium has no tax code.
    /// </summary>
    public int ProgessivoCondominioMinimo { get; set; }


    //------- Record C    

    private List<CCS_Intervento> _interventi = [];
    /// <summary>
    /// At least one intervention is required, but adding to the private list is not checked against
    /// it.
    /// </summary>
    [MinLength(1)]
    public IReadOnlyList<CCS_Intervento> Interventi => _interventi;

    /// <summary>
    /// Progressivo must be unique within the condominium; a duplicate throws and leaves the list
    /// unchanged.
    /// </summary>
    public void AggiungiIntervento(CCS_Intervento pIntervento)
    {
        if (Interventi.Where(x => x.Progressivo == pIntervento.Progressivo).Count() > 0)
        {
            throw App.Errori.RaiseDuplicateValueException(pIntervento.ToString() + ": già presente nella dichiarazione");
        }
        _interventi.Add(pIntervento);
    }

    public override string ToString()
    {
        // A null or blank tax code falls back to the progressive number.
        if (CodiceFiscale != null && CodiceFiscale.Trim() != "")
        {
            return "(C.F. " + CodiceFiscale + ")";
        }
        return $"({nameof(ProgessivoCondominioMinimo)}: {ProgessivoCondominioMinimo})";
    }
}
