using Common.Entità;
using Common.GestioneErrori;
using static Common.Istanza.Globale;
using Common.Validatori;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Serialization;

namespace Common.Tracciati
{
    /// <summary>
    /// Esigenze del Tracciato:
    ///  - Si vuole avere una struttura dati che possa essere esportata in diversi formati con shallow copy dei dati
    ///  - Esportazione su txt in formato posizionale
    ///  - Esportazione su txt in formato csv
    ///  - Esportazione su txt in formato json
    ///  - Esportazione su txt in formato xml
    ///  - Esportazione su html
    /// 
    /// <br></br>
    /// <br></br>
    /// 
    /// Problemi Tracciato: <br></br>
    ///                     Più tipi diversi si trovano all'interno dello stesso campo del medesimo tracciato <br></br>                       
    /// <br></br>
    /// 
    /// Regole del Tracciato: <br></br>
    /// <br></br>
    /// - Le proprietà vengono ordinate secondo il Attributo Ordinale perchè è facile riordinarle di propria iniziativa.<br></br>
    /// - Andranno usati ordinali a salti <br></br>
    /// - Se uso ordinali uguali la proprietà con attributo ordinale minore viene posta PRIMA dell'altra <br></br>
    /// - Le proprietà senza l'ordinale, vengono poste DOPO le proprietà con l'ordinale <br></br>
    /// - Le proprietà senza Ordinale vengono ordinato in Ordine Alfabetico <br></br>
    /// 
    /// - più proprietà con PropertyInfo.SetValue devono avere lo stesso nome e lo stesso Tipo, anche se sono in classi differenti <br></br>
    /// - Per avere risultati semplice da usare, diversi tipi non dovrebbero mai dover essere ugualmente recuperati tramite lista <br></br>
    /// - Quindi anche se nella classe base compaiono 2 proprietà con nome e tipo uguale, se il tipo è una lista, si dovrà sempre fare un ORDINAMENTO per Ordinale <br></br>
    /// - Le tabelle hanno le colonne in una lista con Ordine <br></br>
    /// - Sia le tabelle nei Campi del tracciato è valido quanto indicato appena ora.  <br></br>
    /// <br></br>
    /// Esempio: In CTracciatoPosizionale<br></br>
    /// public List CTracciatoPosizionale.Campo.Colonne = new() ha ATTRIBUTO Ordinale<br></br>
    /// public List CTracciatoPosizionale.Campo.Righe = new() ha ATTRIBUTO Ordinale <br></br>
    /// </summary>
    public abstract class CTracciato : CBase
    {
        /// <summary>
        /// Excluded from JSON output; it is only the encoding used when the text is written to
        /// file.
        /// </summary>
        [JsonIgnore]
        public System.Text.Encoding Encoding {get; set;}

        // xls, txt, xml, json
        public abstract string EstensioneFile { get; }           

        /// <summary>
        /// Fills this layout from the text of a file; subclasses define the format.
        /// </summary>
        public abstract CEsitoBase Importa(string pTesto);

        public virtual CEsitoBase LeggiFile(string pPercorso)
        {
            var OutputLetturaFile = new CEsitoBase();
            {
                OutputLetturaFile.Titolo = "Lettura da file";
                OutputLetturaFile.RiferimentoValoreElaborato = pPercorso;

                var esitoLettura = Istanza.Globale.App.FileSystem.ReadAllText(pPercorso, Encoding);
                OutputLetturaFile.AggiungiEsito(esitoLettura);
                // The import runs only if the file could be read.
                if (OutputLetturaFile.IsErrore == false)
                {
                    var esitoImportazione = Importa(esitoLettura.Dato);
                    OutputLetturaFile.AggiungiEsito(esitoImportazione);
                }
            }
            
            return OutputLetturaFile;
        }

        public CEsitoBase SalvaFile(string pPercorso)
        {
            var OutputSalvaFile = new CEsitoBase();
            {
                OutputSalvaFile.Titolo = "Salva file";
                OutputSalvaFile.RiferimentoValoreElaborato = pPercorso;

                // An empty path records an error but the text is still generated; only the write
                // is skipped.
                if(string.IsNullOrEmpty(pPercorso))
                {
                    var esitoPercorso = new CEsitoBase(EsitoOperazione.Errore);
                    esitoPercorso.Descrizione = "Indicare il nome del file da creare.";
                    OutputSalvaFile.AggiungiEsito(esitoPercorso);
                }

                // Empty text is treated as an error, so a layout that does not override
                // TrasformaInTesto can never be saved.
                var Dati = this.TrasformaInTesto();

                if(string.IsNullOrEmpty(Dati))
                {
                    var esitoDati = new CEsitoBase(EsitoOperazione.Errore);
                    esitoDati.Descrizione = "Nessun dato da scrivere nel file";
                    OutputSalvaFile.AggiungiEsito(esitoDati);
                }

                // Writing happens only if no earlier step added an error.
                if (OutputSalvaFile.IsOK)
                {
                    var esitoScrittura = Istanza.Globale.App.FileSystem.WriteAllText(pPercorso, Dati, this.Encoding);
                    OutputSalvaFile.AggiungiEsito(esitoScrittura);
                }
            }

            return OutputSalvaFile;
        }

        // Dati in Input alla fine per essere importati in questa classe
        public CEsitoBase Importa(CBase pDatiInput)
        {
            // Steps run in order and stop at the first error: validate the input, copy it into the
            // layout, then validate the layout itself.
            var Output = new CEsitoBase(EsitoOperazione.ND);
            Output.Titolo = "Importazione dati";                       

            // Both validations use the save moment, so the input must pass the same rules as when
            // saving.
            Output.AggiungiEsito(App.GestoreValidazione.Validazione(pDatiInput, null, MomentoDiValidazione.Salvataggio));
            if (Output.IsErrore)
                return Output;

            Output.AggiungiEsito(ElaboraDatiInput(pDatiInput));
            if (Output.IsErrore)
                return Output;

            Output.AggiungiEsito(App.GestoreValidazione.Validazione(this, null, MomentoDiValidazione.Salvataggio));

            return Output;
        }

        /// <summary>
        /// By default nothing is copied; subclasses that take input data override this.
        /// </summary>
        protected virtual CEsitoBase ElaboraDatiInput(CBase pDatiInput)
        { 
            return new CEsitoBase(EsitoOperazione.OK) { Titolo = "Elaborazione dati input" };
        }

        public virtual string TrasformaInTesto()
        {
            return String.Empty;
        }
    }
}
