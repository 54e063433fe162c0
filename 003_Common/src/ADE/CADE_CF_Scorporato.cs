/*
 * Holds a code string with birthplace, birth date and sex. GetDescrizione chains labelled pieces
 * through Concatena and formats the date with App.FORMATO_DATAIT; a null birthplace leaves its
 * label with nothing after it.
 */
using Common.Estensioni;
using Common.Istanza;
using static Common.Istanza.Globale;
using Common.Istat;

namespace Common.ADE;

public class CADE_CF_Scorporato
{
    public string CF { get; set; } = "";
    public CIstat_Luogo? LuogoNascita { get; set; }
    public DateOnly DataNascita { get; set; }
    public Sesso Sesso { get; set; }

    public string GetDescrizione() => "".Concatena("Luogo nascita: " + LuogoNascita?.ToString()).Concatena("il: " + DataNascita.ToString(App.FORMATO_DATAIT)).Concatena("sesso: " + Sesso.ToString());
}
