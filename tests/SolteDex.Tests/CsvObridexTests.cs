using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CodicePerDLL.Classi.Dati.ImportDati;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles;
using CodicePerDLL.Classi.Dati.ImportDati.TracciatiFiles.CsvPerObridex;
using SolteDex.Classi;
using Xunit;

namespace SolteDex.Tests
{
    public class CsvObridexTests
    {
        [Fact]
        public void GeneraCsvPerObridex_ColonneAnnotateInOrdineETestoPulito()
        {
            string file = Path.Combine(Pompa.CartellaTemporanea(), "esercizi.csv");
            File.WriteAllText(file, "vecchio contenuto che va sovrascritto\r\nriga 2\r\nriga 3\r\n");
            var righe = new List<CEsercizioCSV>
            {
                new CEsercizioCSV { id = "E1", id_condominio = "C1", TipoEs = "INI", NomeBreve = "INI", NomeEsteso = "Primo;\r\nesercizio ", DataInizio = "01/01/2024", DataFine = null, IdCondominio = 99 },
            };

            CEsitoOperazione esito = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(righe, file, ";");

            Assert.Equal(EsitoOperazioneEnum.ok, esito.esito);
            byte[] contenuto = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, contenuto.Take(3).ToArray());
            Assert.Equal(new[] { "Id;Id_Condominio;Tipo ES.;Nome breve;Nome esteso;Data inizio;Data fine", "E1;C1;INI;INI;Primo   esercizio;01/01/2024;" }, File.ReadAllLines(file));
        }

        [Fact]
        public void GeneraCsvPerObridex_CartellaMancanteRiportaErrore()
        {
            string file = Path.Combine(Pompa.CartellaTemporanea(), "manca", "ui.csv");
            CEsitoOperazione esito = CGeneratoreCsvImportObridex.GeneraCsvPerObridex(new List<CUnitaImmobiliareCSV>(), file);
            Assert.Equal(EsitoOperazioneEnum.errore, esito.esito);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DistribuisciDifferenza_PortaLaSommaAlTotale()
        {
            Assert.Equal(new List<decimal> { 33, 33, 34 }, CUtilityImportazione.DistribuisciDifferenza(new List<decimal> { 33.333m, 33.333m, 33.334m }, 100, 0));
            Assert.Equal(new List<decimal> { 16.67m, 16.66m, 66.67m }, CUtilityImportazione.DistribuisciDifferenza(new List<decimal> { 16.666m, 16.666m, 66.668m }, 100, 2));
        }

        [Theory]
        [InlineData("Proprieta' per 1/2", EsitoOperazioneEnum.ok, 50)]
        [InlineData("Nuda proprieta' per 1/3", EsitoOperazioneEnum.ok, 33.33)]
        [InlineData("Usufrutto per 1/2", EsitoOperazioneEnum.errore, 0)]
        [InlineData("Proprieta'", EsitoOperazioneEnum.errore, 0)]
        [InlineData("Proprieta' per 1/0", EsitoOperazioneEnum.errore, 0)]
        public void EstraiPercentualeProprieta_DallaQuotaCatastale(string pQuota, EsitoOperazioneEnum pEsito, double pPercentuale)
        {
            var esito = CUtilityImportazione.EstraiPercentualeProprieta(pQuota);
            Assert.Equal(pEsito, esito.esito);
            Assert.Equal((decimal)pPercentuale, esito.datoAggiuntivo);
        }

        [Fact]
        public void CreaZipDaCartellaEAggiornaOggettoConReflection()
        {
            string cartella = Pompa.CartellaTemporanea();
            File.WriteAllText(Path.Combine(cartella, "condomini.csv"), "CODICE");
            Directory.CreateDirectory(Path.Combine(cartella, "sotto"));
            string zip = Path.Combine(Pompa.CartellaTemporanea(), "export.zip");
            File.WriteAllText(zip, "vecchio");

            Assert.Equal(EsitoOperazioneEnum.ok, CUtilityImportazione.CreaZipDaCartella(cartella, zip, true).esito);
            using (var archivio = ZipFile.OpenRead(zip))
            {
                Assert.Equal("condomini.csv", Assert.Single(archivio.Entries).FullName);
            }

            var destinazione = new CNominativoCSV { CodiceFiscale = "RSSMRA80A01H501U", Cognome = "ROSSI" };
            CUtilityImportazione.AggiornaOggettoConReflection(destinazione, new CNominativoCSV { Cognome = " ", Nome = "MARIO" });
            Assert.Equal(("RSSMRA80A01H501U", "ROSSI", "MARIO"), (destinazione.CodiceFiscale, destinazione.Cognome, destinazione.Nome));
        }
    }
}
