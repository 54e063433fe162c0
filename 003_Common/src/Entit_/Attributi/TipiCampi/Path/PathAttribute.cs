/*
 * Validates file and folder path properties. An empty path passes. When
 * DevePuntareAdUnElementoEsistente is set, the application file system is asked whether the path
 * exists, and its outcome is attached under the title "Validazione percorso". FileAttribute and
 * ForlderAttribute add nothing, so both run the same check.
 */
using System;

using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi.Path
{
    public abstract class PathAttribute : TipoCampoAttribute
    {
        /// <summary>
        /// The default is true, so an existence check runs unless the attribute turns it off.
        /// </summary>
        public bool DevePuntareAdUnElementoEsistente { get; set; } = true;
        public bool DeveEssereInCartellaCondivisa { get; set; } = false;

        public override CEsitoBase DoValidazione(CBase pEntità, COpzioniValidazioneBase pOpzioni)
        {
            CEsitoBase vEsito = new CEsitoBase(EsitoOperazione.OK, "");
            vEsito.Titolo = "Validazione percorso";

            String vDirectory = Proprietà.GetValue(pEntità) as String;
            // Solo un controllo di validità di esistenza dell'elemento
            if (!string.IsNullOrEmpty(vDirectory))
            {
                if (this.DevePuntareAdUnElementoEsistente)
                {
                    var vEsitoEsistenza = Globale.App.FileSystem.FileOrDirectoryExist(vDirectory, this.EsitoSeNonValido);
                    // The description is replaced only when the check ran without error and
                    // reported that nothing exists. An error from the check keeps its own
                    // description.
                    if (!vEsitoEsistenza.IsErrore && !vEsitoEsistenza.Dato)
                    {
                        vEsitoEsistenza.Descrizione = "Il percorso deve puntare ad un elemento presente su disco";
                    }
                    vEsito.AggiungiEsito(vEsitoEsistenza);
                }
            }

            return vEsito;
        }
    }
    public class FileAttribute : PathAttribute
    {
    }
    public class ForlderAttribute : PathAttribute
    {
    }
}
