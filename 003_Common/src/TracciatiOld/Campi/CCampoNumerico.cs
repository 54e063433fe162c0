/*
 * Numeric fields whose text is zero-filled, right-aligned and formatted with an optional thousands
 * separator and a fixed number of decimals. Each setting change re-derives the text, and reading
 * strips the configured separators, maps the decimal one to the current culture's, and converts
 * with Convert.ChangeType, falling back to a default value.
 */
using Common.Estensioni;
using System.Globalization;
using System.Text.Json.Serialization;

namespace Common.TracciatiOld.Campi
{
    public abstract class CCampoNumerico<T> : CCampo<T>
    {
        [JsonIgnore]
        public int NumeroDecimali
        {
            get => _numeroDecimali;
            set
            {
                if (_numeroDecimali != value)
                {
                    _numeroDecimali = value;
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }
        [JsonIgnore]
        public string SeparatoreDecimali
        {
            get => _separatoreDecimali;
            set
            {
                if (_separatoreDecimali != value)
                {
                    _separatoreDecimali = value;
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }
        [JsonIgnore]
        public string SeparatoreMigliaia
        {
            get => _separatoreMigliaia;
            set
            {
                if (_separatoreMigliaia != value)
                {
                    _separatoreMigliaia = value;
                    ValoreTracciato = ConvertiValoreInValoreTracciato();
                }
            }
        }

        private int _numeroDecimali;
        private string _separatoreDecimali = "";
        private string _separatoreMigliaia = "";

        public CCampoNumerico() : base()
        {
            this.CarattereRiempimento = '0';
            this.SeparatoreMigliaia = "";
            this.Allineamento = Campo_Allineamento.Destra;
        }

        [JsonIgnore]
        public override string FormatoValoreTracciato
        {
            get
            {
                // With no explicit format one is built: "0", or "#,##0" when a thousands separator
                // is set, plus a point and NumeroDecimali zeros, so 2 decimals with a separator
                // give "#,##0.00".
                var vResult = base.FormatoValoreTracciato;
                if (string.IsNullOrEmpty(vResult))
                {
                    vResult = "0";
                    if (!string.IsNullOrEmpty(SeparatoreMigliaia))
                        vResult = "#,##0";
                    if (NumeroDecimali > 0)
                        vResult += "." + new string('0', NumeroDecimali);
                }

                return vResult;
            }
            set
            {
                base.FormatoValoreTracciato = value;
            }
        }
        public override object ConvertiValoreTracciatoInValore()
        {
            var vResult = this.ValoreTracciato.Trim();
            // Parsing relies on the current culture: with SeparatoreMigliaia ".",
            // SeparatoreDecimali "," and a culture using ".", "1.234,50" becomes "1234,50" and
            // then "1234.50". Removing thousands first keeps the inserted decimal symbol from
            // being stripped when the two match.
            string vSeparatoreDecimaliUtilizzato = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            if (!string.IsNullOrEmpty(this.SeparatoreMigliaia))
                vResult = vResult.Replace(SeparatoreMigliaia, "");
            if (!string.IsNullOrEmpty(this.SeparatoreDecimali))
                vResult = vResult.Replace(this.SeparatoreDecimali, vSeparatoreDecimaliUtilizzato);

            if (!vResult.IsNumeric())
                return GetDefaultValore();

            // Without a decimal separator, the last NumeroDecimali digits are taken as decimals.
            // Example: "12345" with 2 decimals becomes 123.45. Text shorter than NumeroDecimali
            // is left-padded with zeros first.
            if (this.NumeroDecimali > 0 && !vResult.Contains(vSeparatoreDecimaliUtilizzato))
            {
                // Padding to NumeroDecimali + 1 keeps one integer digit: "5" with 2 decimals
                // becomes "005", then "0.05" under a culture using ".".
                vResult = vResult.PadLeft(this.NumeroDecimali + 1, '0');
                vResult = vResult.Insert(vResult.Length - this.NumeroDecimali, vSeparatoreDecimaliUtilizzato);
            }
            try
            {
                // Conversion errors, such as overflow, give default(T).
                return (T)Convert.ChangeType(vResult, typeof(T));
            }
            catch (Exception)
            {
            }

            return default(T)!;
        }
        public override string ConvertiValoreInString()
        {
            // The base formats with the current culture, and the configured separators are then
            // substituted through SostituisciSeparatoriNumerici.
            return base.ConvertiValoreInString().SostituisciSeparatoriNumerici(SeparatoreDecimali, SeparatoreMigliaia);
        }
    }
}
