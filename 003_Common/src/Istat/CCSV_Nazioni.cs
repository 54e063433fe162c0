/*
 * A CSV layout of CCSV_Nazione records whose factory ignores pTipoRecord.
 */
using Common.TracciatiOld.Struttura;

namespace Common.Istat;

public class CCSV_Nazioni: CTracciatoCSV<CCSV_Nazione>
    {
    /// <summary>
    /// The record type is never inspected, so every row becomes a new CCSV_Nazione.
    /// </summary>
    public override CRecordOld IstanziaRecord(string pTipoRecord)
        {
        CRecordOld record = new CCSV_Nazione();
        return record;
        }
    }
