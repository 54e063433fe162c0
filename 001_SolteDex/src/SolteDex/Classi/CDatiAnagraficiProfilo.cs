/*
 * Plain data holder of string properties for a profile's registry details, including an extended
 * address and its separate parts.
 */
namespace SolteDex.Classi
{
	public class CDatiAnagraficiProfilo
	{
		public string ragione_sociale { get; set; }
		public string codice_fiscale { get; set; }
		public string indirizzo_esteso { get; set; }
		public string indirizzo { get; set; }
		public string numero_civico { get; set; }
		public string cap { get; set; }
		public string comune { get; set; }
		public string sigla_provincia { get; set; }
	}

}
