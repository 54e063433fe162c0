using System.Globalization;
using Common.Istanza;

// Globale.App is process-wide: test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fiscali.Tests;

/// <summary>
/// Shared set-up: every test class calls Inizializza() in its constructor.
/// </summary>
public static class CAmbienteTest
{
    private static readonly Lazy<bool> _inizializzato = new(() =>
    {
        Globale.App.Inizializza();
        Globale.App.InizializzaErrori();
        return true;
    });

    /// <summary>
    /// CApp sets it-IT only on the thread that builds it; the layouts read amounts ("200,00") in the
    /// current culture, so every test thread gets it too.
    /// </summary>
    public static void Inizializza()
    {
        _ = _inizializzato.Value;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo("it-IT");
    }
}
