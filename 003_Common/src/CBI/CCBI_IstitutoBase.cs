/*
 * Institute entity with an ABI, a name and a list of branches that starts empty. Its text form is
 * 'ABI ' followed by Concatena(ABI, Nome).
 */
using Common.Entità;
using Common.Estensioni;
using System.Collections.Generic;

namespace Common.CBI
{
    public class CCBI_IstitutoBase : CBaseConCampi
    {
        public string ABI { get; set; } 
        public string Nome { get; set; }

        public List<CCBI_FilialeBase> Filiali { get; set; } = new();

        public override string ToStringNoDebug => $"ABI {CEstensioniString.Concatena(ABI, Nome)}";
    }
}
