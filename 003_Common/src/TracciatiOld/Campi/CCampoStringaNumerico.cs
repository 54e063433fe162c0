/*
 * String fields that differ only in layout: numeric text kept as a string, so leading zeros
 * survive, is zero-filled and right-aligned, while fillers are optional and filled with spaces or
 * zeros.
 */
using Common.Annotazioni;
using Common.Entità;
using Common.Validatori;
using Common.GestioneErrori;
using System.Text.Json.Serialization;
using Common.Istanza.Cache;

namespace Common.TracciatiOld.Campi
{
    public class CCampoStringaNumerico : CCampoStringa
    {
        public CCampoStringaNumerico() : base()
        {
            this.CarattereRiempimento = '0';
            this.Allineamento = Campo_Allineamento.Destra;
        }
    }
    public abstract class CCampoFiller : CCampoStringa
    {
        public CCampoFiller() : base()
        {
            // Optional, so an empty filler raises no mandatory-field error.
            Facoltativo = true;
            CarattereRiempimento = ' ';
        }
    }
    public class CCampoFillerSpazi : CCampoFiller
    {
        public CCampoFillerSpazi() : base()
        {
            CarattereRiempimento = ' ';
        }
    }
    public class CCampoFillerZeri : CCampoFiller
    {
        public CCampoFillerZeri() : base()
        {
            CarattereRiempimento = '0';
        }
    }
}
