/*
 * Describes one row of a CSV list of municipalities as a record of seven typed fields. The
 * constructor binds each field to its column through ConfiguraCampoCSV.
 */
using Common.TracciatiOld.Campi;
using Common.TracciatiOld.Struttura;


namespace Common.Istat;

public class CCSV_Comune: CRecordOld
    {
    public CCampoStringa Denominazione { get; set; } = new();
    public CCampoStringa SiglaProvincia { get; set; } = new();
    public CCampoStringa Regione { get; set; } = new();
    public CCampoStringa CodiceCatastale { get; set; } = new();
    public CCampoBool Cessato { get; set; } = new();
    public CCampoStringa NomeItaliano { get; set; } = new();
    public CCampoStringa NomeStraniero { get; set; } = new();

    /// <summary>
    /// Binds the fields to column indices 0 to 6 in declaration order. Cessato is the only field
    /// configured as bool. NomeStraniero is the only field passed true as the third argument.
    /// </summary>
    public CCSV_Comune()
        {
        ConfiguraCampoCSV<string>(Denominazione,    0, false);
        ConfiguraCampoCSV<string>(SiglaProvincia,   1, false);
        ConfiguraCampoCSV<string>(Regione,          2, false);
        ConfiguraCampoCSV<string>(CodiceCatastale,  3, false);
        ConfiguraCampoCSV<bool>(Cessato,            4, false);
        ConfiguraCampoCSV<string>(NomeItaliano,     5, false);
        ConfiguraCampoCSV<string>(NomeStraniero,    6, true);
        }
    }
