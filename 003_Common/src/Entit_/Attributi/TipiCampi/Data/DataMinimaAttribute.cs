/*
 * Declares only an empty constructor; all behaviour is inherited from TipoCampoAttribute.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Entità.Attributi.TipiCampi.Data;

public class DataMinimaAttribute : TipoCampoAttribute
{
    public DataMinimaAttribute(){}
}
