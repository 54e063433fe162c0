/*
 * Declares no members; all behaviour is inherited from TipoCampoAttribute.
 */
namespace Common.Entità.Attributi.TipiCampi.Data;

public class TimeOnlyOraMinutiAttribute : TipoCampoAttribute
{
}
