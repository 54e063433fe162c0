using System.Security.Cryptography;
using System.Text;
using Common.Entità;
using Common.Estensioni;
using static Common.Istanza.Globale;

namespace Common.Varie;

/// <summary>
/// Test-data generator; values come from a non-cryptographic Random except GetPassword.
/// </summary>
public class CRandomGenerator
{
    readonly Random _random;

    public CRandomGenerator()
    {
        _random = new Random();
    }

    /// <summary>
    /// Restituisce un decimal casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pMinimo"></param>
    /// <param name="pMassimo"></param>
    /// <returns></returns>
    public decimal GetDecimal(decimal pMinimo, decimal pMassimo)
    {
        // NextDouble is below 1, so pMassimo itself is never returned despite the summary.
        return Convert.ToDecimal(_random.NextDouble()) * (pMassimo - pMinimo) + pMinimo;
    }

    /// <summary>
    /// Restituisce un Single casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pMinimo"></param>
    /// Valore minimo/iniziale: usare il modificatore 'F' per +-3.40E38.
    /// <param name="pMassimo"></param>
    /// Valore massimo/finale: usare il modificatore 'F' per +-3.40E38.
    /// <returns></returns>
    public double GetSingle(float pMinimo, float pMassimo)
    {
        return Convert.ToSingle(_random.NextDouble()) * (pMassimo - pMinimo) + pMinimo;
    }

    /// <summary>
    /// Restituisce un decimal con formattazione di valuta casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pMinimo"></param>
    /// <param name="pMassimo"></param>
    /// <returns></returns>
    public decimal GetImporto(decimal pMinimo, decimal pMassimo)
    {
        // Goes through the global App.RandomGenerator instance rather than this one.
        decimal result = App.RandomGenerator.GetDecimal(pMinimo, pMassimo);
        return result.ToCurrency();
    }

    /// <summary>
    /// Restituisce una data casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pDataMinima"></param>
    /// <param name="pDataMassima"></param>
    /// <returns></returns>
    public DateOnly GetData(DateOnly pDataMinima, DateOnly pDataMassima)
    {
        DateTime start = pDataMinima.ToDateTime(TimeOnly.MinValue);
        DateTime end = pDataMassima.ToDateTime(TimeOnly.MinValue);
        // Days between the two dates; range + 1 makes the maximum reachable, while a minimum after
        // the maximum makes Next throw.
        int range = (end - start).Days;

        return DateOnly.FromDateTime(start.AddDays(_random.Next(range + 1)));
    }

    /// <summary>
    /// Restituisce un'ora casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pOraMinima"></param>
    /// <param name="pOraMassima"></param>
    /// <returns></returns>
    public TimeOnly GetOra(TimeOnly pOraMinima, TimeOnly pOraMassima)
    {
        if (pOraMassima < pOraMinima)
            throw new ArgumentException("L'ora massima deve essere maggiore o uguale all'ora minima.");

        // Seconds are dropped here, so 10:00:30–10:01:00 gives a range of 1 minute.
        int minutesRange = (int)(pOraMassima.ToTimeSpan() - pOraMinima.ToTimeSpan()).TotalMinutes;
        int randomMinutes = _random.Next(minutesRange + 1);

        TimeOnly randomTime = pOraMinima.AddMinutes(randomMinutes);

        int randomSeconds = 59;
        int randomMilliseconds = 999;

        // Only the last minute is capped at the maximum's seconds and milliseconds; other minutes
        // allow up to 59.999.
        if (randomTime == pOraMassima)
        {
            randomSeconds = pOraMassima.Second;
            randomMilliseconds = pOraMassima.Millisecond;
        }

        int finalSecond = _random.Next(0, randomSeconds + 1);
        int finalMillisecond = _random.Next(0, randomMilliseconds + 1);

        return new TimeOnly(randomTime.Hour, randomTime.Minute, finalSecond, finalMillisecond);
    }

    /// <summary>
    /// Restituisce una data e ora casuali all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pDateTimeMinima"></param>
    /// <param name="pDateTimeMassima"></param>
    /// <returns></returns>
    public DateTime GetDateTime(DateTime pDateTimeMinima, DateTime pDateTimeMassima)
    {
        if (pDateTimeMassima < pDateTimeMinima)
            throw new ArgumentException("La data/ora massima deve essere maggiore o uguale alla minima.");

        double ticksRange = pDateTimeMassima.Ticks - pDateTimeMinima.Ticks;  // Differenza in ticks dell'intervallo
        // The product stays below the range, so the maximum itself is never returned.
        long randomTicks = (long)(ticksRange * _random.NextDouble());        // Ticks casuali nell'intervallo

        return pDateTimeMinima.AddTicks(randomTicks);  // Restituisce la data/ora casuale
    }

    /// <summary>
    /// Restituisce un double casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pMinimo"></param>
    /// <param name="pMassimo"></param>
    /// <returns></returns>
    public double GetDouble(double pMinimo, double pMassimo)
    {
        return _random.NextDouble() * (pMassimo - pMinimo) + pMinimo;
    }

    /// <summary>
    /// Restituisce un integer casuale all'interno dell'intervallo specificato, estremi inclusi.
    /// </summary>
    /// <param name="pMinimo"></param>
    /// <param name="pMassimo"></param>
    /// <returns></returns>
    public int GetInteger(int pMinimo, int pMassimo = int.MaxValue)
    {
        // Next excludes its upper bound, so 1 is added for inclusivity; at int.MaxValue the top
        // value cannot be produced.
        int max = pMassimo < int.MaxValue ? pMassimo + 1 : pMassimo;
        return _random.Next(pMinimo, max);
    }

    /// <summary>
    /// Restituisce un boolean casuale
    /// </summary>
    /// <returns></returns>
    public bool GetBoolean()
    {
        return _random.Next(0, 2) == 1;
    }

    /// <summary>
    /// Restituisce una stringa casuale di N caratteri.
    /// </summary>
    /// <param name="pLunghezza"></param>
    /// <returns></returns>
    public string GetString(int pLunghezza = 0)
    {
        // Zero or negative length picks a random length from 1 to 14.
        int len = (pLunghezza > 0) ? pLunghezza : _random.Next(1, 15);

        var sb = new StringBuilder(len);
        for (int x = 0; x < len; ++x)
        {
            char ch = (char)_random.Next('a', 'z' + 1);   // seleziona un carattere tra 'a' e 'z'
            sb.Append(ch);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Restituisce una password casuale.
    /// </summary>
    /// <returns></returns>
    public string GetPassword()
    {
        var password = new StringBuilder();
        // Fixed shape: 4 lowercase letters, 4 digits, 2 uppercase letters, 10 characters, from the
        // cryptographic generator.
        password.Append(RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyz", 4));
        password.Append(RandomNumberGenerator.GetInt32(0, 10));
        password.Append(RandomNumberGenerator.GetInt32(0, 10));
        password.Append(RandomNumberGenerator.GetInt32(0, 10));
        password.Append(RandomNumberGenerator.GetInt32(0, 10));
        password.Append(RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZ", 2));

        return password.ToString();
    }

    public string GetIBAN()
    {
        string countryCode = "IT";
        string checkDigits = "00";
        // A single random uppercase letter serves as the national check character.
        string cin = GetString(1).ToUpper();
        string abi = GetInteger(0, 99999).ToString("D5");
        string cab = GetInteger(0, 99999).ToString("D5");
        // GetInteger returns at most 9 digits, so "D12" pads with leading zeros to 12.
        string account = GetInteger(0, 999999999).ToString("D12");

        string ibanWithoutCheck = countryCode + checkDigits + cin + abi + cab + account;
        // Check-digit rule: the first four characters move to the end and letters become 10–35,
        // e.g. 'I' is 18 and 'T' is 29.
        string rearranged = ibanWithoutCheck.Substring(4) + ibanWithoutCheck.Substring(0, 4);
        StringBuilder numericIban = new StringBuilder();

        foreach (char c in rearranged)
        {
            if (char.IsLetter(c))
            {
                numericIban.Append((c - 'A' + 10).ToString());
            }
            else
            {
                numericIban.Append(c);
            }
        }

        string numericString = numericIban.ToString();
        int mod = 0;

        for (int i = 0; i < numericString.Length; i += 7)
        {
            // Mod 97 in chunks, so every partial number fits in an int: the previous remainder (at
            // most 2 digits) plus 7 digits gives at most 9.
            mod = int.Parse(mod.ToString() + numericString.Substring(i, Math.Min(7, numericString.Length - i))) % 97;
        }

        // 98 minus the remainder gives check digits from 02 to 98, written over the "00" used in
        // the calculation.
        int checkDigitsValue = 98 - mod;
        string checkDigitsStr = checkDigitsValue.ToString("D2");

        return countryCode + checkDigitsStr + cin + abi + cab + account;
    }
}
