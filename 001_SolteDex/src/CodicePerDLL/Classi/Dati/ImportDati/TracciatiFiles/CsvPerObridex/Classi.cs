/*
 * Defines the row models for condominium data: owners' shares per unit, condominiums, financial
 * years, share tables and named parties. Properties tagged with CAnnotationPerCsv carry a column
 * title and an Ordine value. Untagged properties hold working data alongside them, such as keys,
 * cadastral details and nested lists. Most values are kept as raw strings and are not parsed here.
 * Three classes also have behaviour. CCondominioCSV builds a CSoggettoFiscale from its own fields.
 * CNominativoCSV derives a hash key from identity fields, splits its subalterno list and fills in
 * a missing company name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolteDex.Classi;

namespace CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex
{
    //TRACCIATO MILLESSIMI
    public class CMillesimiDettaglio
    {
        /// <summary>
        /// Has no CAnnotationPerCsv, so unlike CodScala through Mill it gets no column title or
        /// Ordine value.
        /// </summary>
        public string id_ui { get; set; }                                       //Identificativo oggetto
        /// <summary>
        /// The seven annotated properties use Ordine 1 to 7 with no gaps. Their titles, such as
        /// "%PR" and "mill.", are used exactly as written, symbols included.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 1, Titolo = "Cod_Scala")] public string CodScala { get; set; }
        [CAnnotationPerCsv(Ordine = 2, Titolo = "Interno")] public string Interno { get; set; }
        /// <summary>
        /// The percentages and the thousandths value in Mill are held as text. Any number format
        /// (decimal comma or point) is left for whatever code reads them.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 3, Titolo = "%PR")] public string PercentPR { get; set; }
        [CAnnotationPerCsv(Ordine = 4, Titolo = "%IN")] public string PercentIN { get; set; }
        [CAnnotationPerCsv(Ordine = 5, Titolo = "%USU")] public string PercentUSU { get; set; }
        [CAnnotationPerCsv(Ordine = 6, Titolo = "%NP")] public string PercentNP { get; set; }
        [CAnnotationPerCsv(Ordine = 7, Titolo = "mill.")] public string Mill { get; set; }
        public string RagioneSociale { get; set; }     //utile in fase di comprendere chi è l'intestatario
        public string CodiceUI { get; set; }     //rimane valorizzato in fase successiva di controlli a video
        public string Foglio { get; set; }     //rimane valorizzato in fase successiva di controlli a video
        public string Particella { get; set; }     //rimane valorizzato in fase successiva di controlli a video
        public string Sub { get; set; }     //rimane valorizzato in fase successiva di controlli a video

    }


    /// <summary>
    /// Has the same id_ui and the same seven annotated columns as CMillesimiDettaglio, without the
    /// owner and cadastral fields. It is the element type of CMillesimoCSV.Dettagli.
    /// </summary>
    public class CMillesimiDettaglioCsv
    {
        public string id_ui { get; set; }                                       //Identificativo oggetto
        [CAnnotationPerCsv(Ordine = 1, Titolo = "Cod_Scala")] public string CodScala { get; set; }
        [CAnnotationPerCsv(Ordine = 2, Titolo = "Interno")] public string Interno { get; set; }
        [CAnnotationPerCsv(Ordine = 3, Titolo = "%PR")] public string PercentPR { get; set; }
        [CAnnotationPerCsv(Ordine = 4, Titolo = "%IN")] public string PercentIN { get; set; }
        [CAnnotationPerCsv(Ordine = 5, Titolo = "%USU")] public string PercentUSU { get; set; }
        [CAnnotationPerCsv(Ordine = 6, Titolo = "%NP")] public string PercentNP { get; set; }
        [CAnnotationPerCsv(Ordine = 7, Titolo = "mill.")] public string Mill { get; set; }

    }

    //TRACCIATO CONDOMINIO
    public class CCondominioCSV
    {
        /// <summary>
        /// Ordine values here are spaced out (5, 10, 30, 40 and then steps of 10). If columns are
        /// ordered by value, a new one can fit between two existing ones without renumbering the
        /// rest.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 5, Titolo = "CODICE")] public string codice { get; set; }
        [CAnnotationPerCsv(Ordine = 10, Titolo = "AMMINISTRATORE")] public string amministratore { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "TIPO")] public string tipo { get; set; }
        [CAnnotationPerCsv(Ordine = 40, Titolo = "NOME")] public string nome { get; set; }
        [CAnnotationPerCsv(Ordine = 50, Titolo = "C_FISC")] public string c_fisc { get; set; }
        [CAnnotationPerCsv(Ordine = 60, Titolo = "INDIRIZZO")] public string indirizzo { get; set; }
        [CAnnotationPerCsv(Ordine = 70, Titolo = "CIVICO")] public string civico { get; set; }
        [CAnnotationPerCsv(Ordine = 80, Titolo = "CAP")] public string cap { get; set; }
        [CAnnotationPerCsv(Ordine = 90, Titolo = "COMUNE")] public string comune { get; set; }
        [CAnnotationPerCsv(Ordine = 100, Titolo = "PROVINCIA")] public string provincia { get; set; }
        /// <summary>
        /// Five bank slots follow, each a group of IBAN, SIA, CUC and Swift on consecutive Ordine
        /// steps. TrasformaInSoggettoFiscale does not read these strings; it takes the IBAN from
        /// CoordinateBancarie instead.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 110, Titolo = "IBAN1")] public string iban1 { get; set; }
        [CAnnotationPerCsv(Ordine = 120, Titolo = "SIA1")] public string sia1 { get; set; }
        [CAnnotationPerCsv(Ordine = 130, Titolo = "CUC1")] public string cuc1 { get; set; }
        [CAnnotationPerCsv(Ordine = 140, Titolo = "Swift1")] public string Swift1 { get; set; }
        [CAnnotationPerCsv(Ordine = 150, Titolo = "IBAN2")] public string iban2 { get; set; }
        [CAnnotationPerCsv(Ordine = 160, Titolo = "SIA2")] public string sia2 { get; set; }
        [CAnnotationPerCsv(Ordine = 170, Titolo = "CUC2")] public string cuc2 { get; set; }
        [CAnnotationPerCsv(Ordine = 180, Titolo = "Swift2")] public string Swift2 { get; set; }
        [CAnnotationPerCsv(Ordine = 190, Titolo = "IBAN3")] public string iban3 { get; set; }
        [CAnnotationPerCsv(Ordine = 200, Titolo = "SIA3")] public string sia3 { get; set; }
        [CAnnotationPerCsv(Ordine = 210, Titolo = "CUC3")] public string cuc3 { get; set; }
        [CAnnotationPerCsv(Ordine = 220, Titolo = "Swift3")] public string Swift3 { get; set; }
        [CAnnotationPerCsv(Ordine = 230, Titolo = "IBAN4")] public string iban4 { get; set; }
        [CAnnotationPerCsv(Ordine = 240, Titolo = "SIA4")] public string sia4 { get; set; }
        [CAnnotationPerCsv(Ordine = 250, Titolo = "CUC4")] public string cuc4 { get; set; }
        [CAnnotationPerCsv(Ordine = 260, Titolo = "Swift4")] public string Swift4 { get; set; }
        [CAnnotationPerCsv(Ordine = 270, Titolo = "IBAN5")] public string iban5 { get; set; }
        [CAnnotationPerCsv(Ordine = 280, Titolo = "SIA5")] public string sia5 { get; set; }
        [CAnnotationPerCsv(Ordine = 290, Titolo = "CUC5")] public string cuc5 { get; set; }
        [CAnnotationPerCsv(Ordine = 300, Titolo = "Swift5")] public string Swift5 { get; set; }
        /// <summary>
        /// Two cash-account names, then five funds, each as a name followed by its description.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 310, Titolo = "NOME_CASSA1")] public string nome_cassa1 { get; set; }
        [CAnnotationPerCsv(Ordine = 320, Titolo = "NOME_CASSA2")] public string nome_cassa2 { get; set; }
        [CAnnotationPerCsv(Ordine = 330, Titolo = "NOME_FONDO1")] public string nome_fondo1 { get; set; }
        [CAnnotationPerCsv(Ordine = 340, Titolo = "DescrizioneFondo1")] public string descrizione_fondo1 { get; set; }
        [CAnnotationPerCsv(Ordine = 350, Titolo = "NOME_FONDO2")] public string nome_fondo2 { get; set; }
        [CAnnotationPerCsv(Ordine = 360, Titolo = "DescrizioneFondo2")] public string descrizione_fondo2 { get; set; }
        [CAnnotationPerCsv(Ordine = 370, Titolo = "NOME_FONDO3")] public string nome_fondo3 { get; set; }
        [CAnnotationPerCsv(Ordine = 380, Titolo = "DescrizioneFondo3")] public string descrizione_fondo3 { get; set; }
        [CAnnotationPerCsv(Ordine = 390, Titolo = "NOME_FONDO4")] public string nome_fondo4 { get; set; }
        [CAnnotationPerCsv(Ordine = 400, Titolo = "DescrizioneFondo4")] public string descrizione_fondo4 { get; set; }
        [CAnnotationPerCsv(Ordine = 410, Titolo = "NOME_FONDO5")] public string nome_fondo5 { get; set; }
        [CAnnotationPerCsv(Ordine = 420, Titolo = "DescrizioneFondo5")] public string descrizione_fondo5 { get; set; }

        /// <summary>
        /// Not annotated. TrasformaInSoggettoFiscale copies this value and sigla_provincia into the
        /// fiscal subject. The annotated provincia column is not used for that.
        /// </summary>
        public string codice_catastale_comune { get; set; }
        public string sigla_provincia { get; set; }
        /// <summary>
        /// Typed as object, so it can hold a key of any type. Nothing in this class reads it.
        /// </summary>
        public object IdCondominio { get; set; }
        /// <summary>
        /// An int that stays 0 unless it is assigned.
        /// </summary>
        public int anno_riferimento { get; set; }

        /// <summary>
        /// Starts as an empty list, so the loop in TrasformaInSoggettoFiscale works without setup.
        /// The property is settable, so the null check there still guards against an explicit null.
        /// </summary>
        public List<CCoordinateBancarieCSV> CoordinateBancarie { get; set; } = new List<CCoordinateBancarieCSV>();

        /// <summary>
        /// Maps this condominium row onto a new CSoggettoFiscale and returns it inside an outcome
        /// object. It does not throw: an error is reported through the outcome instead.
        /// </summary>
        public CEsitoOperazione<CSoggettoFiscale> TrasformaInSoggettoFiscale()
        {
            // The outcome starts as ok. Only the catch block below marks it as an error.
            var esito = new CEsitoOperazione<CSoggettoFiscale>(EsitoOperazioneEnum.ok, "Trasforma in soggetto fiscale");
            try
            {
                CSoggettoFiscale soggettoFiscale = null;
                // Id 0 together with the aggiunto and nuovo_soggetto flags marks a record that
                // does not exist yet. Both tipo and tipoCondominio are set to "COND". The
                // timestamp is the local time when the call runs.
                soggettoFiscale = new CSoggettoFiscale()
                {
                    Id = 0,
                    abilitato = true,
                    attivo = true,
                    aggiunto = true,
                    nuovo_soggetto=true,
                    cf_piva = this.c_fisc,
                    nome = this.nome,
                    indirizzo = this.indirizzo,
                    civico = this.civico,
                    cap = this.cap,
                    comune = this.comune,
                    provincia = this.sigla_provincia,
                    codice_catastale_comune = this.codice_catastale_comune,
                    dataora_ultima_modifica = DateTime.Now,
                    tipo = "COND",
                    tipoCondominio = "COND",
                    accedi_comeEnum = AccediCome_Enum.Incaricato
                };

                // If there are no bank coordinates, the iban field keeps whatever value the
                // CSoggettoFiscale initializer left it.
                if (CoordinateBancarie != null && CoordinateBancarie.Count > 0)
                {
                    // The list is scanned in its stored order.
                    foreach (var cb in CoordinateBancarie)
                    {
                        // Only the first entry with Predefinito set is used. Later default entries
                        // are ignored, and if none is a default, no IBAN is copied.
                        if (cb.Predefinito)
                        {
                            soggettoFiscale.iban = cb.Iban;
                            break;
                        }
                    }
                }
                // The subject is stored only after it has been fully built. If an exception is
                // thrown, datoAggiuntivo keeps its initial value.
                esito.datoAggiuntivo = soggettoFiscale;
            }
            catch (Exception ex)
            {
                // Records the failure as a sub-outcome that includes the caller's name and the
                // full exception text.
                esito.AggiungiSottoEsito(new CEsitoOperazione(EsitoOperazioneEnum.errore, $"Errore imprevisto in '{CUtility.GetFunzioneChiamante()}' - {ex}"), true);
            }
            // Returned on both paths, so callers must check the outcome before using
            // datoAggiuntivo.
            return esito;
        }

        /// <summary>
        /// Starts as an empty list. This class neither reads nor fills it.
        /// </summary>
        public List<CCompletaDatiCatastali> CompletaDatiCatastali { get; set; } = new List<CCompletaDatiCatastali>();
    }

    /// <summary>
    /// Defines one financial year per row, with annotated columns at Ordine 0 to 60. The dates stay
    /// as strings, in whatever format the source had.
    /// </summary>
    public class CEsercizioCSV
    {
        //TRACCIATO ESERCIZI
        [CAnnotationPerCsv(Ordine = 0, Titolo = "Id")] public string id { get; set; }
        /// <summary>
        /// This is the condominium reference as text. The object-typed IdCondominio below is a
        /// separate property and is not derived from it.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 10, Titolo = "Id_Condominio")] public string id_condominio { get; set; }
        [CAnnotationPerCsv(Ordine = 20, Titolo = "Tipo ES.")] public string TipoEs { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "Nome breve")] public string NomeBreve { get; set; }
        [CAnnotationPerCsv(Ordine = 40, Titolo = "Nome esteso")] public string NomeEsteso { get; set; }
        [CAnnotationPerCsv(Ordine = 50, Titolo = "Data inizio")] public string DataInizio { get; set; }
        [CAnnotationPerCsv(Ordine = 60, Titolo = "Data fine")] public string DataFine { get; set; }


        /// <summary>
        /// Both properties are untagged and typed as object, so they can hold keys of any type.
        /// This class never sets them.
        /// </summary>
        public object IdCondominio { get; set; }
        public object IdBilancio { get; set; }

    }

    //TRACCIATO TABELLA
    public class CMillesimoCSV
    {
        /// <summary>
        /// The Ordine values run from 10 to 70 in steps of 10.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 10, Titolo = "Id_Tabella")] public string id { get; set; }
        /// <summary>
        /// The property is named id_bilancio, but the column title is "Id_Esercizio".
        /// </summary>
        [CAnnotationPerCsv(Ordine = 20, Titolo = "Id_Esercizio")] public string id_bilancio { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "Id_Condominio")] public string id_Condominio { get; set; }
        [CAnnotationPerCsv(Ordine = 40, Titolo = "NomeBreveEsercizio")] public string NomeBreveEsercizio { get; set; }
        [CAnnotationPerCsv(Ordine = 50, Titolo = "CodTab")] public string CodTab { get; set; }
        [CAnnotationPerCsv(Ordine = 60, Titolo = "Nome_Tab")] public string NomeTab { get; set; }
        [CAnnotationPerCsv(Ordine = 70, Titolo = "Cod_Edificio")] public string CodEdificio { get; set; }
        /// <summary>
        /// Not annotated. It holds the rows of the share table, each with the seven share columns.
        /// </summary>
        public List<CMillesimiDettaglioCsv> Dettagli { get; set; } = new List<CMillesimiDettaglioCsv>();
    }


    /// <summary>
    /// Defines one named party per row: a person or company with contact, tax and postal data. It
    /// also carries untagged working fields for the unit it is tied to and for later processing.
    /// </summary>
    public class CNominativoCSV
    {
        /// <summary>
        /// The Ordine values step by 10 from 10 to 440.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 10, Titolo = "Id")] public string Id { get; set; }
        [CAnnotationPerCsv(Ordine = 20, Titolo = "Titolo")] public string Titolo { get; set; }
        [CAnnotationPerCsv(Ordine = 30, Titolo = "Cognome")] public string Cognome { get; set; }
        [CAnnotationPerCsv(Ordine = 40, Titolo = "Nome")] public string Nome { get; set; }
        [CAnnotationPerCsv(Ordine = 50, Titolo = "Ragione sociale")] public string RagioneSociale { get; set; }
        [CAnnotationPerCsv(Ordine = 60, Titolo = "Codice fiscale")] public string CodiceFiscale { get; set; }
        [CAnnotationPerCsv(Ordine = 70, Titolo = "Partita Iva")] public string PartitaIva { get; set; }
        [CAnnotationPerCsv(Ordine = 80, Titolo = "Presso")] public string Presso { get; set; }
        [CAnnotationPerCsv(Ordine = 90, Titolo = "Indirizzo")] public string Indirizzo { get; set; }
        [CAnnotationPerCsv(Ordine = 100, Titolo = "NumeroCivico")] public string NumeroCivico { get; set; }
        [CAnnotationPerCsv(Ordine = 110, Titolo = "cap")] public string Cap { get; set; }
        [CAnnotationPerCsv(Ordine = 120, Titolo = "Città")] public string Citta { get; set; }
        [CAnnotationPerCsv(Ordine = 130, Titolo = "Località")] public string Localita { get; set; }
        [CAnnotationPerCsv(Ordine = 140, Titolo = "Provincia")] public string Provincia { get; set; }
        [CAnnotationPerCsv(Ordine = 150, Titolo = "Codice nazione")] public string CodiceNazione { get; set; }
        /// <summary>
        /// Ordine 160 to 230 repeat the address block above as a separate postal address.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 160, Titolo = "Presso (postale)")] public string PressoPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 170, Titolo = "Indirizzo (postale)")] public string IndirizzoPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 180, Titolo = "NumeroCivico (postale)")] public string NumeroCivicoPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 190, Titolo = "cap (postale)")] public string CapPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 200, Titolo = "Città (postale)")] public string CittaPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 210, Titolo = "Località (postale)")] public string LocalitaPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 220, Titolo = "Provincia (postale)")] public string ProvinciaPostale { get; set; }
        [CAnnotationPerCsv(Ordine = 230, Titolo = "Codice nazione (postale)")] public string CodiceNazionePostale { get; set; }
        [CAnnotationPerCsv(Ordine = 240, Titolo = "Regime Fiscale")] public string RegimeFiscale { get; set; }
        [CAnnotationPerCsv(Ordine = 250, Titolo = "Tipo")] public string Tipo { get; set; }
        [CAnnotationPerCsv(Ordine = 260, Titolo = "Codice Tributo F24")] public string CodiceTributoF24 { get; set; }
        //ATTENZIONE i valori qui sotto sono da importare come percentuale con parti decimali (2939,50 diventa 29,395)
        [CAnnotationPerCsv(Ordine = 270, Titolo = "PercentualeRA")] public string PercentualeRA { get; set; }
        [CAnnotationPerCsv(Ordine = 280, Titolo = "PercentualeIVA")] public string PercentualeIVA { get; set; }
        [CAnnotationPerCsv(Ordine = 290, Titolo = "PercentualeRP")] public string PercentualeRP { get; set; }
        /// <summary>
        /// Kept as raw text and not converted to a boolean here.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 300, Titolo = "ApplicaRASuRP")] public string ApplicaRASuRP { get; set; }
        [CAnnotationPerCsv(Ordine = 310, Titolo = "Tel1")] public string Tel1 { get; set; }
        [CAnnotationPerCsv(Ordine = 320, Titolo = "Tel2")] public string Tel2 { get; set; }
        [CAnnotationPerCsv(Ordine = 330, Titolo = "Tel3")] public string Tel3 { get; set; }
        [CAnnotationPerCsv(Ordine = 340, Titolo = "Cell1")] public string Cell1 { get; set; }
        [CAnnotationPerCsv(Ordine = 350, Titolo = "Cell2")] public string Cell2 { get; set; }
        [CAnnotationPerCsv(Ordine = 360, Titolo = "Cell3")] public string Cell3 { get; set; }
        [CAnnotationPerCsv(Ordine = 370, Titolo = "Fax")] public string Fax { get; set; }
        [CAnnotationPerCsv(Ordine = 380, Titolo = "Email1")] public string Email1 { get; set; }
        [CAnnotationPerCsv(Ordine = 390, Titolo = "Email2")] public string Email2 { get; set; }
        [CAnnotationPerCsv(Ordine = 400, Titolo = "PEC")] public string Pec { get; set; }
        [CAnnotationPerCsv(Ordine = 410, Titolo = "www")] public string Www { get; set; }
        /// <summary>
        /// The two IBANs are plain strings here. CCondominioCSV instead uses a list of bank
        /// coordinates.
        /// </summary>
        [CAnnotationPerCsv(Ordine = 420, Titolo = "iban1")] public string Iban1 { get; set; }
        [CAnnotationPerCsv(Ordine = 430, Titolo = "iban2")] public string Iban2 { get; set; }
        [CAnnotationPerCsv(Ordine = 440, Titolo = "whatsapp")] public string Whatsapp { get; set; }

        //destinati a rimanere a null per poi contenere eventualmente l'id del nominativo ( es se occorre collegarè proprietà in caso di sfitti )
        public object NominativoId { get; set; }

        //Pecitica che serve ai successivi controlli per decidere se contattare anche il catasto per i dati letti qui da altra fonte     
        public bool CompletatoDaSorgentiEsterne { get; set; }

        //Pecitica che serve ai successivi controlli per decidere se un dato deve essere reperito ulteriormente tramite catasto  
        public bool CompletatoDaCatastoAdE { get; set; }

        //ho spostato qui per comodità necessità, altrimenti verrebbe serializzato come campo del csv
        public string Piano { get; set; } = "";
        /// <summary>
        /// Each of these starts as an empty string rather than null, so it adds nothing to string
        /// concatenations and passes IsNullOrWhiteSpace checks until it is assigned.
        /// </summary>
        public string Edificio { get; set; } = "";
        public string Scala { get; set; } = "";
        public string Interno { get; set; } = "";
        public string Codice { get; set; } = "";
        /// <summary>
        /// This is the source for Subalterni. For example, " 3, ,5," splits to " 3", " " and "5",
        /// trims to "3", "" and "5", and then drops the empty entry, giving "3" and "5". The list
        /// is rebuilt on every read.
        /// </summary>
        public string Subalterno { get; set; } = "";
        public string TipoUi { get; set; } = "";
        public string Progressivo { get; set; } = "";
        public string Ruolo { get; set; } = "";
        public string Vani { get; set; } = "";
        public string Superficie { get; set; } = "";
        public string Rendita { get; set; } = "";
        public string Millesimi { get; set; } = "";
        /// <summary>
        /// These hold the cadastral identifiers of the unit, each as free text.
        /// </summary>
        public string sezione { get; set; } = "";
        public string foglio { get; set; } = "";
        public string particella { get; set; } = "";
        public string est_particella { get; set; } = "";
        public string codice_unita { get; set; } = "";
        /// <summary>
        /// serve per creare la lista in cui inserire i singoli subalterni
        /// </summary> 
        public List<string> Subalterni => string.IsNullOrWhiteSpace(Subalterno) ? new List<string>() : Subalterno.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToList();
        /// <summary>
        /// usato per indicare che il soggetto è stato elaborato con esito positivo. ad es serve quando elaboro e salvo un soggetto con eleborazione Catasto o Condominio
        /// </summary> 
        public bool GiàElaborato { get; set; }
        //usato per comprendere se il nominativo che saà aggiunto è già stato letto
        public string ChiaveUnivoca
        {
            // The key is recomputed on every read and never cached, so changing any input field
            // changes it.
            get
            {
                // Only the identity and address fields feed the hash. Contacts, percentages and
                // the unit fields do not, so two rows for the same party on different units give
                // the same key. Null fields count as empty strings in the concatenation.
                BigInteger numeroGenerato = CUtility.GeneraHashNumerico(Titolo + Cognome + Nome + RagioneSociale + CodiceFiscale + PartitaIva + Indirizzo + Cap + Citta + Provincia + CodiceNazione, 18);
                // The result is "N" followed by the number in decimal; for example, 42 gives
                // "N42".
                return string.Format("N{0}", numeroGenerato).ToUpper();
            }
        }

        /// <summary>
        /// Reimposta RagioneSociale se unmero nominativo è di tipo persona fisica ( senza ragione sociale )
        /// </summary> 
        public void CompletaRagioneSociale()
        {
            // A RagioneSociale that is already filled in is never overwritten.
            if (String.IsNullOrWhiteSpace(RagioneSociale))
            {
                // Needs at least one of the two names. If both are blank, RagioneSociale is left
                // as it was.
                if (!string.IsNullOrWhiteSpace(Cognome) || !string.IsNullOrWhiteSpace(Nome))
                {
                    // The trim removes the space left by a missing part. For example, Cognome "AB"
                    // with Nome null gives "AB " and then "AB".
                    RagioneSociale = (Cognome + " " + Nome).Trim();
                }
            }
        }
    }
}
