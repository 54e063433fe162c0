using System.Globalization;
using Common.Istanza;

// Globale.App is process-wide: test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Common.Tests;

/// <summary>
/// Shared set-up: every test class calls Inizializza() in its constructor.
/// </summary>
public static class CAmbienteTest
{
    private static readonly Lazy<bool> _inizializzato = new(() =>
    {
        Globale.App.Inizializza();
        Globale.App.InizializzaErrori();
        // CApp sets it-IT only on the thread that builds it: every test thread gets it as well.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture;
        return true;
    });

    public static void Inizializza()
    {
        _ = _inizializzato.Value;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture!;
    }
}
