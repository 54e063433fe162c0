/*
 * Branch entity identified by CAB under an institute. GetRiferimentoIstitutoFiliale passes the
 * institute's text and its own to Concatena with ' / ', so istituto must be set before it is read.
 */
using Common.Entità;
using Common.Estensioni;

namespace Common.CBI
{
    public class CCBI_FilialeBase : CBaseConCampi
    {
        public CCBI_IstitutoBase istituto { get; set; }

        public string CAB { get; set; }
        public string Nome { get; set; }

        public override string ToStringNoDebug => $"CAB {CEstensioniString.Concatena(CAB, Nome)}";

        public string GetRiferimentoIstitutoFiliale => CEstensioniString.Concatena(istituto.ToStringNoDebug, ToStringNoDebug, " / ");
    }
}
