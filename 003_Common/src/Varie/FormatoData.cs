/*
 * Five date formats numbered 0 to 4, with Default as the zero value.
 */
namespace Common.Varie
{
    public enum FormatoData
    {
        Default = 0,
        DataIT_Corto = 1,
        DataIT_Lungo = 2,
        DataUS_Corto = 3,
        DataUS_Lungo = 4,
    }
}
