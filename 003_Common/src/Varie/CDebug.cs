using System.Diagnostics;
using System.Reflection;
using static Common.Istanza.Globale;

namespace Common.Varie;

/// <summary>
/// Debug helpers that name the calling method from the stack trace.
/// </summary>
public static class CDebug
{
    /// <summary>
    /// Scrive nel Log di Debug il nome del tipo e del metodo corrente
    /// </summary>
    /// <param name="pTesto"></param>
    public static void LogMetodoCorrente(string? pTesto = null)
    {
        // Offset 2 skips this method, so the name is that of the caller of LogMetodoCorrente.
        string nomeMetodo = GetRiferimentoMetodo(2);

        if (!string.IsNullOrEmpty(pTesto))
            nomeMetodo += $" ({pTesto})";

        ScriviLog(nomeMetodo);
    }

    /// <summary>
	/// Restituisce nel formato 'NomeClasse - NomeMetodo'.
	/// </summary>
	/// <param name="pOffset"></param>
	/// <returns></returns>
	public static string GetRiferimentoMetodo(int pOffset = 1)
    {
        MethodBase main = GetMetodo(pOffset);

        // Throws for a frame with no declaring type.
        return $"{main.DeclaringType!.Name} - {main.Name}";
    }

    /// <param name="pOffset">Normalmente 1 se si richiede il MethodBase alla funzione da cui vogliamo le informazioni.</param>
	/// <returns></returns>
	public static MethodBase GetMetodo(int pOffset = 1)
    {
        // The extra 1 skips GetMetodo itself; frame lookups depend on the JIT not inlining
        // intermediate calls.
        return new StackTrace().GetFrame(1 + pOffset).GetMethod();
    }

    /// <summary>
	/// Scrive nel Log di Compilazione.
	/// </summary>
	/// <param name="pTesto"></param>
	public static void ScriviLog(string pTesto)
    {
        // Writes only while debugging, and the body currently writes nothing.
        if (App.IsDebugging)
        {
        }
    }

    public static void Indenta()
    {
    }

    public static void UnIndenta()
    {
    }
}
