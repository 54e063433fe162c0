/*
 * Writes timestamped log lines by appending them to a file. The file's folder and name come from
 * the constructor arguments or, when those are empty, from a static flag on CIstanzaScraping.
 * Every message also goes to an optional delegate, which receives the raw text and severity rather
 * than the timestamped line. Before each append the file is emptied once it has grown past a fixed
 * size, and file output can be switched off so that only the delegate is notified. A second
 * delegate reports progress as an integer percentage.
 */
using System;
using Newtonsoft.Json;
using System.IO;

namespace SolteDex.Classi;

/// <summary>
/// Classe che offre funzionalità di log.
/// Mantiene la possibilità di compatibilità con una variante precedente.
/// </summary>
public class CLogWriter
{

    /// <summary>
    /// Size limit in bytes, checked before each write. The file is truncated, not rotated, so
    /// earlier content is lost, and it can exceed the limit by the last message written.
    /// </summary>
    private const int MAXLOGSIZE = 50000000;

    private string _baseLogPath = string.Empty;
    private string _nomeFileLog = string.Empty;

    public bool AttivaLogSuFile { get; set; } = true;

    public delegate void logDelegate(string pTesto, LogGravitaEnum pTipo = LogGravitaEnum.dettagliato);
    public delegate void progressDelegate(int pPercentualeAvanzamento, int pElemento, int pTotaleElementi);

    public CLogWriter(string pBaseLogPath = "", string pNomeFileLog = "")
    {
        ImpostaBaseLogPath(pBaseLogPath);
        ImpostaNomeFileLog(pNomeFileLog);
    }

    /// <summary>
    /// An explicit path wins; otherwise the flag chooses between the application base directory and
    /// the user folder returned by CUtility.
    /// </summary>
    private void ImpostaBaseLogPath(string pBaseLogPath)
    {
        if (!String.IsNullOrEmpty(pBaseLogPath))
        {
            _baseLogPath = pBaseLogPath;
            return;
        }
        if (CIstanzaScraping.eseguitoDaObridex)
        {
            _baseLogPath = AppDomain.CurrentDomain.BaseDirectory;
            return;
        }
        _baseLogPath = CUtility.GetPercorsoCartellaUtenteWindows();
    }

    private void ImpostaNomeFileLog(string pNomeFileLog)
    {
        if (!String.IsNullOrEmpty(pNomeFileLog))
        {
            _nomeFileLog = pNomeFileLog;
            return;
        }
        if (CIstanzaScraping.eseguitoDaObridex)
        {
            _nomeFileLog = "ObridexWebScraper.log";
            return;
        }
        _nomeFileLog = "CaronteAdeLog.log";
    }

	public string fullLogPath
    {
        get { return Path.Combine(_baseLogPath, _nomeFileLog); }
    }

    public logDelegate delegatoLog { get; set; }

    public progressDelegate delegatoPercentualeAvanzamento { get; set; }

    /// <summary>
    /// Metodo da utilizzare in tutti i casi per scrivere nel file di log
    /// </summary>
    /// <param name="logMessage"></param>
    public void LogWrite(string logMessage, LogGravitaEnum pLogGravita = LogGravitaEnum.dettagliato)
    {
        if (AttivaLogSuFile)
        {
            // The StreamWriter in append mode creates the file when it is absent, so the size
            // check is needed only for an existing file.
            if (File.Exists(fullLogPath))
            {
                //! Verifico la dimensione
                FileInfo finfo = new FileInfo(fullLogPath);
                if (finfo.Length > MAXLOGSIZE)
                {
                    File.WriteAllText(fullLogPath, string.Empty);
                }
            }

            using (StreamWriter w = new StreamWriter(fullLogPath, true))
            {
                Log(logMessage, w, pLogGravita);
            }
        }
        else
            FormattaMessaggio(logMessage, pLogGravita);
    }

    /// <summary>
    /// Returns the line as "dd/MM/yyyy HH:mm:ss: message" for file output and invokes the delegate
    /// with the unformatted message; when file logging is off, the returned string is discarded.
    /// </summary>
    private string FormattaMessaggio(string logMessage, LogGravitaEnum pLogGravita)
    {
        var lOutString = String.Format("{0} {1}: {2}", DateTime.Now.ToString("dd/MM/yyyy"), DateTime.Now.ToString("HH:mm:ss"), logMessage);
        delegatoLog?.Invoke(logMessage, pLogGravita);
        return lOutString;
    }

    public void NotificaAvanzamentoElaborazione(int pNumeroElemento, int pTotaleElementi)
    {
        // Integer division truncates: element 3 of 8 gives 300 / 8 = 37. The arguments are
        // evaluated only when a delegate is set, so a zero total throws DivideByZeroException only
        // in that case.
        delegatoPercentualeAvanzamento?.Invoke(pNumeroElemento * 100 / pTotaleElementi, pNumeroElemento, pTotaleElementi);
    }

    /// <summary>
    /// Scrive il messaggio formattato sul writer indicato
    /// </summary>
    /// <param name="logMessage"></param>
    /// <param name="txtWriter"></param>
    public void Log(string logMessage, TextWriter txtWriter, LogGravitaEnum pLogGravita)
    {
        // Accepts any TextWriter, so the same formatting and delegate call can target a writer
        // other than the log file.
        var lOutString = FormattaMessaggio(logMessage, pLogGravita);
        txtWriter.WriteLine(lOutString);
    }
}


/// <summary>
/// Plain data holder for progress state. Callers set its values, and none is derived from the
/// others.
/// </summary>
public class CProgressoElaborazione
{
    public int NumeroElemento { get; set; }
    public int TotaleElementi { get; set; }
    public int PercentualeAvanzamento { get; set; }
    public object OggettoElaborato { get; set; }

    public string MessaggioDaFormattare { get; set; } = "Elaborati {0} di {1}";

    public string MessaggioPersonalizzato { get; set; } = "";

    public CProgressoElaborazione()
    {
    }
}
