/*
 * Describes one row of a CSV list of nations as a record of eight typed fields. Each field is
 * bound in the constructor to its column position through ConfiguraCampoCSV.
 */
using Common.TracciatiOld.Campi;
using Common.TracciatiOld.Struttura;


namespace Common.Istat;

public class CCSV_Nazione: CRecordOld
    {
    public CCampoStringa CodiceISO2 { get; set; } = new();
    public CCampoStringa CodiceISO3 { get; set; } = new();
    public CCampoStringa Denominazione { get; set; } = new();
    public CCampoStringa CodiceCatastale { get; set; } = new();
    public CCampoStringa Codice770 { get; set; } = new();
    public CCampoStringa CodicePostalizzazione { get; set; } = new();
    public CCampoBool Cessato { get; set; } = new();
    public CCampoStringa Suggerimento { get; set; } = new();

    /// <summary>
    /// Binds the fields to column indices 0 to 7 in declaration order, all with false as the third
    /// argument. Cessato, at index 6, is the only field configured as bool.
    /// </summary>
    public CCSV_Nazione()
        {
        ConfiguraCampoCSV<string>(CodiceISO2,               0, false);
        ConfiguraCampoCSV<string>(CodiceISO3,               1, false);
        ConfiguraCampoCSV<string>(Denominazione,            2, false);
        ConfiguraCampoCSV<string>(CodiceCatastale,          3, false);
        ConfiguraCampoCSV<string>(Codice770,                4, false);
        ConfiguraCampoCSV<string>(CodicePostalizzazione,    5, false);
        ConfiguraCampoCSV<bool>(Cessato,                    6, false);
        ConfiguraCampoCSV<string>(Suggerimento,             7, false);
        }
    }
