/*
 * Validator signature: entity, options, optional parameter and ignore list in, CEsitoBase out.
 */
using Common.Entità;

namespace Common.Validatori {
    public delegate CEsitoBase CBase_FunzioneValidatore(CBase pEntità, COpzioniValidazioneBase pOpzioni, object? pParametro = null, List<CBase>? pEntitàDaIgnorare = null);
}
