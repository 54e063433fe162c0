using System.Globalization;
using System.Text.RegularExpressions;
using Common.Estensioni;
using static Common.Istanza.Globale;

namespace Common.Varie;

/// <summary>
/// Static helpers for DateOnly/DateTime parsing, fixed-pattern formatting, period descriptions and
/// overlap arithmetic; DateOnly.MinValue and MaxValue are treated as "no date" sentinels
/// throughout.
/// </summary>
public static class CDateTimeBase
{
    #region Operazioni sulle date (Utility)

    /// <summary>
    /// Verifica se una data è valida.
    /// </summary>
    /// <param name="pData"></param>
    /// <param name="pPermettiMinDate"></param>
    /// <param name="pPermettiMaxDate"></param>
    /// <returns></returns>
    public static bool IsValida(DateOnly? pData, bool pPermettiMinDate = false, bool pPermettiMaxDate = false)
    {
        // A null date is never valid; MinValue and MaxValue count as valid only when the matching
        // flag is set.
        if (pData.HasValue)
        {
            DateOnly x = pData.Value;

            // Controllo se è la data minima
            if (!pPermettiMinDate && x == DateOnly.MinValue)
                return false;

            // Controllo se è la data massima
            if (!pPermettiMaxDate && x == DateOnly.MaxValue)
                return false;

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Effettua il parsing da stringa ad oggetto <see cref="DateOnly"/>.
    /// </summary>
    /// <param name="pStringa"></param>
    /// <returns></returns>
    public static DateOnly StringNoSeparatorToDateOnly(string pStringa)
    {
        // Estraggo la data dalla stringa di record.
        string formatString = "ddMMyy";
        // ParseExact throws FormatException on any input that is not exactly six digits in
        // day-month-year order; with "yy", "011021" gives 1 October 2021.
        return DateOnly.ParseExact(pStringa, formatString, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    /// <summary>
    /// Restituisce la data odierna.
    /// </summary>
    /// <returns></returns>
    public static DateOnly Today()
    {
        // Uses the local machine date, not UTC.
        return DateOnly.FromDateTime((DateTime.Today));
    }

    /// <summary>
    /// Effettua in tentativo di conversione da stringa a data; se la stringa non è una data restituisce null.
    /// </summary>
    /// <param name="pStringaData"></param>
    /// <returns></returns>
    public static DateOnly? TryParse(string pStringaData)
    {
        // Parses with the current culture, so "01/10/2021" can mean 1 October or 10 January
        // depending on the thread culture.
        if (DateOnly.TryParse(pStringaData, out DateOnly x) == false)
            return null;
        else
            return x;
    }

    #endregion

    #region Formattazione stringhe

    /// <summary>
    /// Formatta la data senza separatori.
    /// </summary>
    /// <param name="pData"></param>
    /// <returns>Es. '011021'.</returns>
    public static string NoSimboli_GGMMAA(DateOnly pData)
    {
        // The value produced here is the formatted date itself, and it is then used as the format
        // string of the second ToString call.
        string formatString = pData.ToString("ddMMyy");
        return pData.ToString(formatString);
    }

    /// <summary>
    /// Formatta la data senza separatori.
    /// </summary>
    /// <param name="pData"></param>
    /// <returns>Es. '01102021'.</returns>
    public static string NoSimboli_GGMMAAAA(DateOnly pData)
    {
        // As in NoSimboli_GGMMAA, the formatted date becomes the format string for the returned
        // value.
        string formatString = pData.ToString("ddMMyyyy");
        return pData.ToString(formatString);
    }

    /// <summary>
    /// Formatta la data senza separatori.
    /// </summary>
    /// <param name="pData"></param>
    /// <returns>Es. '211001'.</returns>
    public static string NoSimboli_AAMMGG(DateOnly pData)
    {
        // As above, the digits produced here are reused as the format string.
        string formatString = pData.ToString("yyMMdd");
        return pData.ToString(formatString);
    }

    /// <summary>
    /// Formatta la data senza separatori.
    /// </summary>
    /// <param name="pData"></param>
    /// <returns>Es. '20211001'.</returns>
    public static string NoSimboli_AAAAMMGG(DateOnly pData)
    {
        // As above, the digits produced here are reused as the format string.
        string formatString = pData.ToString("yyyyMMdd");
        return pData.ToString(formatString);
    }

    #endregion

    /// <summary>
    /// Effettua un parsing dalla stringa alla data.
    /// </summary>
    /// <param name="pValore"></param>
    /// <param name="pSegnaposto"></param>
    /// <param name="pRisultatoSeDataErrataONulla"></param>
    /// <returns></returns>
    public static DateOnly? StringToDate(string pValore, DateOnly? pRisultatoSeDataErrataONulla = null, string pSegnaposto = "_")
    {
        // On success the result is the parsed date; any failure, including empty input, returns
        // the caller's fallback, which is null by default.
        if (StringIsDate(pValore, out DateOnly? dataRestituita, pSegnaposto))
        {
            return dataRestituita;
        }
        else
            return pRisultatoSeDataErrataONulla;
    }

    /// <summary>
    /// Se la data in input non è spostata su anno corrente, la sposta e la restituisce.
    /// </summary>
    /// <param name="shortDate"></param>
    /// <returns></returns>
    public static string SostituisciAnnoIncompleto(string shortDate)
    {
        // Widens a two-digit year to four digits; any other input is returned unchanged.
        string shortFormat = "dd/MM/yy", longFormat = "dd/MM/yyyy";

        if (shortDate.Length != 8)
            return shortDate;

        // A new Regex object is built on every call; the pattern accepts only dd/dd/dd, so
        // "01/10/21" becomes "01/10/2021".
        var regex = new Regex(@"^\d{2}/\d{2}/\d{2}$");

        if (!regex.IsMatch(shortDate)) return shortDate;

        // Invariant culture maps two-digit years through its calendar cutoff, so "99" becomes 1999
        // and "21" becomes 2021; an impossible day such as "31/02/21" is returned unchanged.
        if (!DateTime.TryParseExact(shortDate, shortFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateObj)) return shortDate;

        return dateObj.ToString(longFormat);
    }

    /// <summary>
    /// Restituisce la stringa formato da passare a  myDateInstance.ToString(withSeps).
    /// </summary>
    /// <param name="pFormato"></param>
    /// <returns></returns>
    public static string GetStringaFormato(FormatoData pFormato)
    {
        // The pFormato argument is ignored; every value gives the same day/month/year pattern.
        return "dd/MM/yyyy";
    }

    /// <summary>
    /// Verifica se una stringa è una data.
    /// </summary>
    /// <param name="pValore"></param>
    /// <param name="pDataRestituita"></param>
    /// <param name="pSegnaposto"></param>
    /// <returns></returns>
    public static bool StringIsDate(string pValore, out DateOnly? pDataRestituita, string pSegnaposto = "_")
    {
        // Placeholder characters are stripped before the length test, so "01/10/2021" with no
        // placeholders passes at length 10 and "01/10/21" at length 8.
        string data = pValore;
        pDataRestituita = null;

        if (!string.IsNullOrEmpty(data))
        {
            if (!string.IsNullOrEmpty(pSegnaposto))
                data = data?.Replace(pSegnaposto, "");

            // Only lengths 8 and 10 reach the culture-dependent parse; shorter forms such as
            // "1/10/21" are rejected even when parseable.
            int? len = data.Length;

            if (len == 8 || len == 10)
            {
                if (DateOnly.TryParse(data, out DateOnly d))
                {
                    pDataRestituita = d;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Verifica se una stringa è un'Ora.
    /// </summary>
    /// <param name="pValore"></param>
    /// <param name="pSegnaposto"></param>
    /// <param name="pOraRestituita"></param>
    /// <returns></returns>
    public static bool StringIsTime(string pValore, out TimeOnly? pOraRestituita, string pSegnaposto = "_")
    {
        // Unlike StringIsDate, placeholders here are replaced with '0', not removed, so "1_:30"
        // becomes "10:30" and keeps its length.
        string ora = pValore;
        pOraRestituita = null;

        if (!string.IsNullOrEmpty(ora))
        {
            if (!string.IsNullOrEmpty(pSegnaposto))
                ora = ora?.Replace(pSegnaposto, "0");

            // Length 5, 6 or 8 is required, so "10:30" and "10:30:00" are accepted.
            int? len = ora.Length;

            if (len == 5 || len == 6 || len == 8)
            {
                if (TimeOnly.TryParse(ora, out var d))
                {
                    pOraRestituita = d;
                    return true;
                }
            }
        }
        return false;
    }

    #region TESTO PERIODO
    /// <summary>
    /// Restituisce una stringa con la descrizione del periodo passato.
    /// </summary>
    /// <param name="pInizio"></param>
    /// <param name="pFine"></param>
    /// <param name="pTesto1"></param>
    /// <param name="pTesto2"></param>
    /// <param name="pTestoSeNullo"></param>
    /// <param name="pFormatoData"></param>
    /// <returns></returns>
    public static string GetTestoPeriodo(DateOnly? pInizio, DateOnly? pFine,
        string pTesto1 = "dal", string pTesto2 = "al", string pTestoSeNullo = "",
        string? pFormatoData = null)
    {
        // Falls back to the application-wide date format when the caller passes none.
        string formatoData = pFormatoData ?? App.FORMATO_DATAIT;
        string testo = "";

        // MinValue start means open start and is omitted; MinValue or MaxValue end is likewise
        // omitted, giving e.g. "dal 01/10/2021" with no "al" part.
        if (pInizio != null && pInizio != DateOnly.MinValue)
            testo = testo.Concatena($"{pTesto1} {pInizio?.ToString(formatoData)}", " ");

        if (pFine != null && pFine != DateOnly.MinValue && pFine != DateOnly.MaxValue)
            testo = testo.Concatena($"{pTesto2} {pFine?.ToString(formatoData)}", " ");

        // Both ends absent yields the caller's placeholder text, empty by default.
        if (testo == "")
            testo = pTestoSeNullo;

        return testo;
    }

    #endregion

    #region Periodi e Date

    /// <summary>
    /// Indica se l'intervallo di date è corretto.
    /// </summary>
    /// <param name="pDataInizio"></param>
    /// <param name="pDataFine"></param>
    /// <returns></returns>
    public static bool IntervalloCorretto(DateTime pDataInizio, DateTime pDataFine)
    {
        // Both default values are rejected; a single default end is judged only by the order check
        // below.
        if (pDataInizio == default(DateTime) && pDataFine == default(DateTime))
            return false;  //Intervallo non valido se entrambe vuote
        else
        {
            // Equal start and end is treated as invalid, so a zero-length interval fails.
            if (pDataInizio >= pDataFine)
                return false; //L'intervallo è invertito.
        }

        return true;
    }

    /// <summary>
    /// Restituisce i giorni sovrapposti.
    /// </summary>
    /// <param name="pDataInizio1"></param>
    /// <param name="pDataFine1"></param>
    /// <param name="pDataInizio2"></param>
    /// <param name="pDataFine2"></param>
    /// <param name="pDataI_Restituita"></param>
    /// <param name="pDataF_Restituita"></param>
    /// <returns></returns>
    public static double GiorniSovrapposti(DateTime pDataInizio1, DateTime pDataFine1, DateTime pDataInizio2, DateTime pDataFine2,
        out DateTime pDataI_Restituita, out DateTime pDataF_Restituita)
    {
        // A default start is read as open to the past and a default end as open to the future, so
        // an unset bound never limits the overlap.
        if (pDataInizio1 == default(DateTime))
            pDataInizio1 = DateTime.MinValue;
        if (pDataInizio2 == default(DateTime))
            pDataInizio2 = DateTime.MinValue;
        if (pDataFine1 == default(DateTime))
            pDataFine1 = DateTime.MaxValue;
        if (pDataFine2 == default(DateTime))
            pDataFine2 = DateTime.MaxValue;

        // Touching intervals (one ends exactly when the other starts) still count as overlapping
        // and return 0 days with the shared instant.
        if (pDataInizio1 > pDataFine2 || pDataFine1 < pDataInizio2)
        {
            //Non c'è sovrapposizione
            pDataI_Restituita = default;
            // With no overlap both output dates are default, which the caller cannot tell apart
            // from a real 01/01/0001.
            pDataF_Restituita = default;
            return 0;
        }
        else
        {
            //C'è sovrapposizione
            //strict chiusure:
            if (pDataInizio1 < pDataInizio2)
                pDataI_Restituita = pDataInizio2;
            else
                pDataI_Restituita = pDataInizio1;

            // Overlap is the later start to the earlier end; [1 Jan, 10 Jan] with [5 Jan, 20 Jan]
            // gives 5 Jan–10 Jan and 5.0 days, end excluded.
            if (pDataFine1 < pDataFine2)
                pDataF_Restituita = pDataFine1;
            else
                pDataF_Restituita = pDataFine2;

            // With two open ends this is MaxValue minus MinValue, a very large day count.
            return (pDataF_Restituita - pDataI_Restituita).TotalDays;
        }
    }

    /// <summary>
    /// Restituisce i giorni sovrapposti.
    /// </summary>
    /// <param name="pDataInizio1"></param>
    /// <param name="pDataFine1"></param>
    /// <param name="pDataInizio2"></param>
    /// <param name="pDataFine2"></param>
    /// <param name="pDataI_Restituita"></param>
    /// <param name="pDataF_Restituita"></param>
    /// <returns></returns>
    public static double GiorniSovrapposti(DateOnly pDataInizio1, DateOnly pDataFine1, DateOnly pDataInizio2, DateOnly pDataFine2,
        out DateOnly pDataI_Restituita, out DateOnly pDataF_Restituita)
    {
        // Dates are mapped to midnight, so the count excludes the last day: 1 Jan–3 Jan
        // overlapping itself returns 2, not 3.
        double durata = GiorniSovrapposti(pDataInizio1.ToDateTime(TimeOnly.MinValue), pDataFine1.ToDateTime(TimeOnly.MinValue),
            pDataInizio2.ToDateTime(TimeOnly.MinValue), pDataFine2.ToDateTime(TimeOnly.MinValue),
            out var dataI_Restituita, out var dataF_Restituita);

        pDataI_Restituita = DateOnly.FromDateTime(dataI_Restituita);
        pDataF_Restituita = DateOnly.FromDateTime(dataF_Restituita);

        return durata;
    }

    /// <summary>
    /// Restituisce i giorni all'interno dell'intervallo specificato.
    /// </summary>
    /// <param name="pDataInizio"></param>
    /// <param name="pDataFine"></param>
    /// <returns></returns>
    public static IEnumerable<DateOnly> GetGiorni(DateOnly pDataInizio, DateOnly pDataFine)
    {
        // Both ends are included; an end before the start yields nothing, and an end of
        // DateOnly.MaxValue makes AddDays throw on the last step.
        for (var day = pDataInizio; day <= pDataFine; day = day.AddDays(1))
            yield return day;
    }

    /// <summary>
    /// Restituisce i giorni all'interno dell'intervallo specificato.
    /// </summary>
    /// <param name="pDataInizio"></param>
    /// <param name="pDataFine"></param>
    /// <returns></returns>
    public static IEnumerable<DateTime> GetGiorni(DateTime pDataInizio, DateTime pDataFine)
    {
        // Times of day are dropped, so 1 Jan 23:00 to 2 Jan 01:00 yields both midnights.
        for (var day = pDataInizio.Date; day.Date <= pDataFine.Date; day = day.AddDays(1.0))
            yield return day;
    }

    /// <summary>
    /// Restituisce il numero di giorni dell'intervallo, estremi inclusi.
    /// </summary>
    /// <param name="pDal"></param>
    /// <param name="pAl"></param>
    /// <returns></returns>
    public static int GetNumeroGiorni(DateOnly pDal, DateOnly pAl)
    {
        // Open-ended sentinel bounds stop the debugger, since they produce a meaningless day
        // count.
        if (App.IsDebugging)
        {
            if (pDal == DateOnly.MinValue || pAl == DateOnly.MaxValue)
                App.StopIfDebugging();
        }

        // Inclusive count: 1 Jan to 1 Jan gives 1, 1 Jan to 31 Jan gives 31; an end before the
        // start gives zero or a negative result.
        var diff = (pAl.ToDateTime(TimeOnly.MinValue) - pDal.ToDateTime(TimeOnly.MinValue)).TotalDays + 1;

        return (int)diff;
    }

    /// <summary>
    /// Restituisce Dal se >= dal limite inferiore, o il limite inferiore.
    /// </summary>
    /// <param name="pDal"></param>
    /// <param name="pDataMinima"></param>
    /// <returns></returns>
    public static DateOnly GetDal(DateOnly pDal, DateOnly pDataMinima)
    {
        // Clamps the start up to the lower limit.
        if (pDal < pDataMinima)
            return pDataMinima;
        else
            return pDal;
    }

    /// <summary>
    /// Restituisce Al se <= del limite massimo, o il limite massimo.
    /// </summary>
    /// <param name="pAl"></param>
    /// <param name="pDataMassima"></param>
    /// <returns></returns>
    public static DateOnly GetAl(DateOnly pAl, DateOnly pDataMassima)
    {
        // Clamps the end down to the upper limit.
        if (pAl > pDataMassima)
            return pDataMassima;
        else
            return pAl;
    }

    #endregion
}
