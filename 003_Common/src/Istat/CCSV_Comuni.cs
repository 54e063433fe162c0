/*
 * A CSV layout of CCSV_Comune records whose factory ignores pTipoRecord.
 */
using Common.TracciatiOld.Struttura;

namespace Common.Istat;

public class CCSV_Comuni: CTracciatoCSV<CCSV_Comune>
    {
    /// <summary>
    /// The record type is never inspected, so every row becomes a new CCSV_Comune.
    /// </summary>
    public override CRecordOld IstanziaRecord(string pTipoRecord)
        {
        CRecordOld record = new CCSV_Comune();
        return record;
        }
    }
