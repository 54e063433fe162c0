/*
 * Turns a Modello 770 data source into the ordered records of a fixed-width telematic file, and
 * maps file lines back to record classes by their type letter. ElaboraDatiInput runs only after
 * the base processing succeeds and appends records in this order: one A, then a B plus one or more
 * D records for each withholding agent, then a closing Z with the B and D counts. DoGetCondomini
 * later reads the B records back into summaries. In C770_RecordA the Posizionale start and length
 * values follow on from one another, so each field begins right after the previous one and the
 * record ends at position 1898.
 */
using Common.ADE;
using Common.Entità;
using Common.Estensioni;
using Common.GestioneErrori;
using Common.Istanza;
using Common.Tracciati.Record;
using Common.Utility;
using Common.Validatori;
using Fiscali.Anno2026.Modello770.SorgenteDati;
using Fiscali.Forniture;
using System;
using System.Collections.Generic;
using System.Linq;
using Entità = Common.Entità;

namespace Fiscali.Anno2026.Modello770
{
#pragma warning disable CS1591 // Commento XML mancante durante la creazione di un file di documentazione XML.


	public class C770_Fornitura : CTracciatoADE_2026
	{

		/// <summary>
		/// The most ST rows placed in one D record; a longer list of withholdings is split over
		/// several D records.
		/// </summary>
		private const int NumerositàGruppoST = 12;

		/// <summary>
		/// Same value as CodiceFornitura below and as the default written into field 3 of record A.
		/// </summary>
		public override string EstensioneFile => "77026";

		public override TipoFornituraADE TipoFornitura => TipoFornituraADE.Mod770;

		public override string CodiceFornitura => "77026";

		public override CRecord IstanziaRecord(string pRiga)
		{
			// Only the first character, lower-cased, picks the record class, so "A" and "a" both
			// give a record A; any letter other than a, b, d or z raises the not-handled error
			// with the whole line.
			string c = pRiga.Substring(0, 1).ToLower();

			CRecord oRecord;
			switch (c)
			{
				case "a":
					oRecord = new C770_RecordA();
					break;
				case "b":
					oRecord = new C770_RecordB();
					break;
				case "d":
					oRecord = new C770_RecordD();
					break;
				case "z":
					oRecord = new C770_RecordZ();
					break;
				default:
					throw RaiseRecordNonGestitoException(pRiga);
			}
			return oRecord;

		}

		/// <summary>
		/// Maps the sex derived from a fiscal code to the single letter used in the file; any other
		/// enum value raises an error instead of returning a blank.
		/// </summary>
		public string GetCodificaSesso(Sesso pSesso)
		{
			string r;
			switch (pSesso)
			{
				case Sesso.Maschio:
					r = "M";
					break;
				case Sesso.Femmina:
					r = "F";
					break;
				default:
					throw Globale.App.Errori.RaiseError(pSesso, EsitoOperazione.Errore);
			}
			return r;
		}

		protected override CEsitoBase ElaboraDatiInput(CBase pDatiInput)
		{
			// Records are appended only when the base step reports success; otherwise its result
			// is returned untouched and nothing is added.
			CEsitoBase r = base.ElaboraDatiInput(pDatiInput);

			if (r.IsOK)
			{
				//Da lista SorgenteDati a Righe File Posizionale
				C770_SorgenteDati lSorgenteDati = pDatiInput as C770_SorgenteDati;

				C770_RecordA lRecordA = new C770_RecordA();
				// The supplier type is written as its code string, one of the two-character values
				// listed on TipoFornitore.
				lRecordA.TipoFornitore = lSorgenteDati.TipoFornitore.GetCodice();
				lRecordA.CodiceFiscaleFornitore = lSorgenteDati.CodiceFiscaleFornitore;
				Record.Add(lRecordA);


				foreach (C770_SostitutoImposta Impresa in lSorgenteDati.SostitutiImposta)
				{
					C770_RecordB lRecordB = new C770_RecordB();
					lRecordB.CodiceFiscaleSostitutoImposta = Impresa.CodiceFiscale;
					lRecordB.SpazioADisposizione = Impresa.CampoADisposizione;
					lRecordB.IdentificativoProduttoreSoftware = lSorgenteDati.IdentificativoProduttoreSoftware;
					lRecordB.IdentificativoProtocolloTelematico = Impresa.ProtocolloDichiarazione_Identificativo;
					lRecordB.ProgressivoProtocolloTelematico = Impresa.ProtocolloDichiarazione_Progressivo;
					// A corrective declaration takes precedence: if both flags are set, only
					// DichiarazioneCorrettivaNeiTermini is marked and the integrative flag stays
					// unset.
					if (Impresa.DichiarazioneCorrettiva)
						lRecordB.DichiarazioneCorrettivaNeiTermini = true;
					else if (Impresa.DichiarazioneIntegrativa)
						lRecordB.DichiarazioneIntegrativa = true;
					lRecordB.Denominazione = Impresa.RagioneSociale;
					lRecordB.CodiceAttivita = Impresa.CodiceAttività;
					lRecordB.IndirizzoPostaElettronicaPec = Impresa.Email;
					lRecordB.Telefono = Impresa.Telefono;
					// Stato, NaturaGiuridica and Situazione codes are parsed as integers, so their
					// GetCodice values must be numeric strings or int.Parse throws.
					lRecordB.Stato = int.Parse(Impresa.Stato.GetCodice());
					lRecordB.NaturaGiuridica = int.Parse(Impresa.NaturaGiuridica.GetCodice());
					lRecordB.Situazione = int.Parse(Impresa.Situazione.GetCodice());
					lRecordB.CodiceFiscaleDicasteroAppartenenza = Impresa.CodiceFiscaleDicastero;

					// The representative's sex, birth date and birth place are taken from the
					// parsed fiscal code, not from separate fields. The same administrator is used
					// for every withholding agent, so all B records share these values.
					CEsitoBase<CADE_CF_Scorporato> lScorpora = CADE_CF.ScorporaCF_Personale(lSorgenteDati.Amministratore.CodiceFiscale);
					lRecordB.CodiceFiscaleRappresentante = lScorpora.Dato.CF;


					lRecordB.CodiceCaricaRappresentante = int.Parse(lSorgenteDati.Amministratore.CodiceCarica.GetCodice());
					lRecordB.DataCaricaRappresentante = lSorgenteDati.Amministratore.DataCarica;
					lRecordB.CognomeRappresentante = lSorgenteDati.Amministratore.Cognome;
					lRecordB.NomeRappresentante = lSorgenteDati.Amministratore.Nome;
					lRecordB.SessoRappresentante = GetCodificaSesso(lScorpora.Dato.Sesso);
					lRecordB.DataNascitaRappresentante = lScorpora.Dato.DataNascita;
					lRecordB.ComuneStatoEsteroNascitaRappresentante = lScorpora.Dato.LuogoNascita.Denominazione;
					lRecordB.SiglaProvinciaNascitaRappresentante = lScorpora.Dato.LuogoNascita.SiglaProvincia;

					lRecordB.TelefonoCellulareRappresentante = lSorgenteDati.Amministratore.Telefono;
					lRecordB.TipologiaInvio = int.Parse(Impresa.TipologiaInvio.GetCodice());
					// The SX box only checks that a credit summary exists, while the ST box also
					// needs at least one withholding row; an empty list leaves it false.
					lRecordB.CasellaQuadroSX = Impresa.RiepilogoCreditiCompensazioni != null;
					lRecordB.CasellaQuadroST = Impresa.RitenuteOperate != null && (Impresa.RitenuteOperate.Count > 0);

					lRecordB.CodiceFiscaleAltroIncaricato_GestioneOrdinaria = Impresa.GestioneOrdinaria_CodiceFiscaleAltroIncaricato;
					lRecordB.CasellaAutonomo_GestioneOrdinaria = Impresa.GestioneOrdinaria_Autonomo;
					lRecordB.CasellaSostitutoInGestioneSeparata_GestioneOrdinaria = Impresa.GestioneOrdinaria_Sostituto;
					lRecordB.CasellaDipendente_GestioneOrdinaria = Impresa.GestioneOrdinaria_Dipendente;

					lRecordB.CodiceFiscaleAltroIncaricato_GestioneSeparata = Impresa.GestioneSeparata_CodiceFiscaleAltroIncaricato;
					lRecordB.CasellaAutonomo_GestioneSeparata = Impresa.GestioneSeparata_Autonomo;
					lRecordB.CasellaSostitutoInGestioneSeparata_GestioneSeparata = Impresa.GestioneSeparata_Sostituto;
					lRecordB.CasellaDipendente_GestioneSeparata = Impresa.GestioneSeparata_Dipendente;

					lRecordB.FirmaDelDichiarante = Impresa.FirmaDichiarante;
					// The intermediary block is filled only when an intermediary fiscal code is
					// given; the two notice flags are then written as the characters '1' or '0'.
					if (!String.IsNullOrEmpty(Impresa.CodiceFiscaleIncaricato))
					{
						lRecordB.InvioAvvisoTelematicoAllIntermediario = Impresa.InvioAvvisoTelematicoAllIntermediario ? '1' : '0';
						lRecordB.RicezioneAvvisoTelematico = Impresa.RicezioneAvvisoTelematico ? '1' : '0';
						lRecordB.CodiceFiscaleDellIncaricato = Impresa.CodiceFiscaleIncaricato;
						lRecordB.ImpegnoATrasmettereInViaTelematica = int.Parse(Impresa.ImpegnoATrasmettereInViaTelematicaLaDichiarazione.GetCodice());
						lRecordB.DataDellImpegno = Impresa.DataImpegnoATrasmettereInViaTelematicaLaDichiarazione;
						lRecordB.FirmaDellIncaricato = Impresa.FirmaDellIncaricato;
					}

					Record.Add(lRecordB);

					// Chunk splits the list into arrays of at most 12 items in their original
					// order. For example, 25 rows give groups of 12, 12 and 1. A null list leaves
					// lGruppiST null.
					List<C770_DatoST[]>? lGruppiST = Impresa.RitenuteOperate?.Chunk(NumerositàGruppoST).ToList();
					// At least one D record is written per agent even with no ST rows, because
					// Math.Max raises a zero count to 1. Example: 25 rows give three D records
					// numbered 1, 2 and 3, and a null list gives a single record numbered 1.
					for (int i = 0; i < Math.Max(1, lGruppiST?.Count ?? 0); i++)
					{
						C770_RecordD lRecordD = new C770_RecordD();
						lRecordD.CodiceFiscaleSostitutoImposta = Impresa.CodiceFiscale; // Campo 4
						lRecordD.ItendificativoProduttoreSoftware = lSorgenteDati.IdentificativoProduttoreSoftware; // Campo 5
						lRecordD.ProgressivoModulo = i + 1; // Campo 6

						// Se è il primo gruppo aggiungo i dati del quadro SX solo qui
						if (i == 0 && lRecordB.CasellaQuadroSX)
						{
							// The credit summary fills three SX lines: 001 with excess payments
							// and credit used in F24, 004 with the carried, used, resulting,
							// offset and refund amounts, and 033 with the credit from
							// self-employment withholdings.
							C770_RecordD_SX_001 lSX1 = new C770_RecordD_SX_001();
							lSX1.VersamentiInEccesso = Impresa.RiepilogoCreditiCompensazioni.VersamentiInEccesso;
							lSX1.CreditoUtilizzatoInF24 = Impresa.RiepilogoCreditiCompensazioni.CreditoUtilizzatoInF24;
							lRecordD.QuadroSX001.Add(lSX1);
							C770_RecordD_SX_004 lSX4 = new C770_RecordD_SX_004();
							lSX4.CreditoRisultanteDallaDichiarazionePrecedente = Impresa.RiepilogoCreditiCompensazioni.CreditoRisultanteDallaDichiarazionePrecedente;
							lSX4.CreditoUtilizzatoInF24 = Impresa.RiepilogoCreditiCompensazioni.CreditoUtilizzatoInF24ImportoComplessivo;
							lSX4.CreditoRisultanteDallaPresenteDichiarazione = Impresa.RiepilogoCreditiCompensazioni.CreditoRisultanteDallaPresenteDichiarazione;
							lSX4.CreditoDaUtilizzareInCompensazione = Impresa.RiepilogoCreditiCompensazioni.CreditoDaUtilizzareInCompensazione;
							lSX4.CreditoDiCuiSiChiedeIlRimborso = Impresa.RiepilogoCreditiCompensazioni.CreditoDiCuiSiChiedeIlRimborso;
							lRecordD.QuadroSX004.Add(lSX4);
							C770_RecordD_SX_033 lSX33 = new C770_RecordD_SX_033();
							lSX33.CreditoScaturitoDaRitenuteDiLavoroAutonomo = Impresa.RiepilogoCreditiCompensazioni.CreditoScaturitoDaRitenuteDiLavoroAutonomo;
							lRecordD.QuadroSX033.Add(lSX33);
						}

						// When there are no groups, or this pass is the single forced one, an
						// empty array is iterated, so the D record carries only its header and any
						// SX data.
						foreach (C770_DatoST item in lGruppiST != null && i < lGruppiST.Count ? lGruppiST[i] : Array.Empty<C770_DatoST>())
						{
							C770_RecordD_ST lST1 = new C770_RecordD_ST();
							// The period is the month padded to two digits followed by a fixed
							// 2025. For example, month 3 gives "032025".
							lST1.PeriodoRiferimento = $"{item.MeseRiferimento:D2}{2025}";
							lST1.RitenuteOperate = item.RitenuteOperate;
							lST1.ImportoVersato = item.ImportoVersato;
							lST1.Interessi = item.Interessi;
							lST1.Ravvedimento = item.Ravvedimento;
							lST1.Note = item.Note;
							lST1.CodiceTributo = item.CodiceTributo;
							lST1.DataVersamento = item.DataVersamento;
							lRecordD.QuadroST.Add(lST1);
						}
						Record.Add(lRecordD);
					}

				}

				C770_RecordZ lRecordZ = new C770_RecordZ();
				// The counts cover every B and D record held in Record at this point, including
				// the forced D records that have no ST rows.
				lRecordZ.NumeroRecordTipoB = Record.OfType<C770_RecordB>().Count();
				lRecordZ.NumeroRecordTipoD = Record.OfType<C770_RecordD>().Count();
				// Z is added last so that its counts already include every B and D record appended
				// above.
				Record.Add(lRecordZ);
			}
			return r;
		}

		protected override List<CCondominioFiscali> DoGetCondomini()
		{
			List<CCondominioFiscali> oRitorno = new List<CCondominioFiscali>();
			// Each B record gives one summary entry, in file order. The loop variable shadows the
			// Record collection inside the loop body only.
			foreach (var Record in Record.OfType<C770_RecordB>())
			{
				CCondominioFiscali oCondominio = new CCondominioFiscali();
				oCondominio.CodiceFiscale = Record.CodiceFiscaleSostitutoImposta;
				oCondominio.Denominazione = Record.Denominazione;
				oCondominio.CodiceFiscaleAmministratore = Record.CodiceFiscaleRappresentante;
				// The administrator's name is the surname, a single space and the first name, read
				// back from the B record fields.
				oCondominio.CognomeNomeAmministratore = $"{Record.CognomeRappresentante} {Record.NomeRappresentante}";
				oRitorno.Add(oCondominio);
			}
			return oRitorno;
		}

		public override string ToStringNoDebug
		{
			get
			{
				// A fixed label returned regardless of the records held.
				return "Modello770 2026";
			}
		}
	}

	/// <summary>
	/// Tracciato record A: identificativo della fornitura
	/// </summary>
	public class C770_RecordA : CRecord
	{
		#region " TRACCIATO ORIGINALE"
		/// <summary>
		/// Il programma di conversione deve essere valorizzato con A
		/// </summary>
		[Posizionale(1, 1, 1)]
		[Entità.Attributi.NotDefaultValue]
		public string TipoRecord { get; set; } = "A";

		/// <summary>
		/// Non utilizzato DEVE ESSERE SPAZI
		/// </summary>
		[Posizionale(2, 2, 14)]
		public string Filler1 { get; set; }

		/// <summary>
		/// Codice fornitura 77026
		/// </summary>
		[Posizionale(3, 16, 5)]
		[Entità.Attributi.NotDefaultValue]
		public string CodiceFornitura { get; set; } = "77026";

		/// <summary>
		/// Tipo Fornitore
		/// Valori ammessi:
		/// 13: Qualsiasi soggetto obbligato
		/// 				a presentare la 
		/// 				dichiarazione
		/// 				(diverso dagli eredi
		/// delle società di persone ...)
		/// 19: Sostituti di imposta obbligati a presentare la
		/// 				dichiarazione in relazione
		/// 				al comune indicato dall'agenzia nel
		/// 				10 °record
		/// 24: Eredi delle società di persone) obbligati a
		/// 				presentare la dichiarazione in relazione
		/// 				al comune indicato dall'agenzia nel
		/// 				1° record
		/// 26: Curatori o Liquidatori oppure Commissari
		/// 				Liquidatori delle società di capitali
		/// o enti commerciali e non, con attività 
		/// 				mista, obbligati a presentare la dichiarazione come 
		/// 				soggetti residenti all'estero titolari di stabile 
		/// 				organizzazione
		/// 31: Applicazione del regime speciale del
		/// 				“Ravvedimento massivo”
		/// </summary>
		[Posizionale(4, 21, 2)]
		[Entità.Attributi.NotDefaultValue]
		public string TipoFornitore { get; set; }

		/// <summary>
		/// Codice fiscale del fornitore
		/// </summary>
		[Posizionale(5, 23, 16)]
		[Entità.Attributi.NotDefaultValue]
		[Entità.Attributi.TipiCampi.Fiscali.CodiceFiscaleAttribute]
		public string CodiceFiscaleFornitore { get; set; }


		/// <summary>
		/// Non utilizzato DEVE ESSERE SPAZI
		/// </summary>
		[Posizionale(6, 39, 483)]
		public string Filler2 { get; set; }

		/// <summary>
		/// Progressivo invio telematico
		/// CAMPO NON UTILIZZATO
		/// </summary>
		[Posizionale(7, 522, 4)]
		public int ProgressivoInvioTelematico { get; set; }

		/// <summary>
		/// Numero totale di invii telematici
		/// CAMPO NON UTILIZZATO
		/// </summary>
		[Posizionale(8, 526, 4)]
		public int NumeroTotaleInviiTelematici { get; set; }

		/// <summary>
		/// Campo Utente
		/// CAMPO NON UTILIZZATO
		/// </summary>
		[Posizionale(9, 530, 100)]
		public string CampoUtente { get; set; }

		/// <summary>
		/// Non utilizzato DEVE ESSERE SPAZI
		/// </summary>
		[Posizionale(10, 630, 1068)]
		public string Filler5 { get; set; }

		/// <summary>
		/// Spazio riservato
		/// </summary>
		[Posizionale(11, 1698, 200)]
		public string SpazioRiservato { get; set; }

		/// <summary>
		/// Codifica campo in ultima posizione
		/// </summary>
		[Posizionale(12, 1898, 1)]
		[Entità.Attributi.NotDefaultValue]
		public string UltimoCarattere { get; set; } = "A";
		#endregion
	}

#pragma warning restore CS1591 // Commento XML mancante durante la creazione di un file di documentazione XML.
}
