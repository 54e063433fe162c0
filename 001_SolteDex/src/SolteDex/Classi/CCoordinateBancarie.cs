namespace SolteDex.Classi;

/// <summary>
/// Classe che contiene le coordinate bancarie per il pagamento delle cartelle di pagamento
/// </summary>
public class CCoordinateBancarie
{
	/// <summary>
	/// Stored as given; nothing here checks format or length.
	/// </summary>
	public string Abi { get; set; }
	public string Cab { get; set; }
	public string Conto { get; set; }
}
