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
        return true;
    });

    public static void Inizializza() => _ = _inizializzato.Value;
}
