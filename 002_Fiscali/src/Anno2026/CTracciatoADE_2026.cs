/*
 * Defines the 2026 layout and converts non-positional fields between objects and row text. On
 * write, each field becomes 24-character blocks: an 8-character identifier made of sigla, element
 * index and field order, then a 16-character value, with any overflow carried in blocks that start
 * with "+". On read, the span between the surrounding positional fields is walked block by block.
 * Blocks are grouped into one object per sigla and element index, continuation blocks are
 * rejoined, and values are set by attribute order.
 */
using Common.Estensioni;
using Common.Istanza.Cache;
using Common.Tracciati;
using Common.Tracciati.Record;
using System.Reflection;

namespace Fiscali.Anno2026
{
    public abstract class CTracciatoADE_2026 : CTracciatoADE
    {
        public override int AnnoFiscale => 2026;

        public override int LunghezzaRecord => 1900;

        /// <summary>
        /// Two sigla characters, a three-digit element index and a three-digit field order;
        /// together with the value, each block spans 24 characters.
        /// </summary>
        public override int LunghezzaIdentificativoCampoNonPosizionale { get; } = 2 + 3 + 3;

        public override int LunghezzaValoreCampoNonPosizionale { get; } = 16;

        protected CTracciatoADE_2026() : base()
        {
            TuttoMaiuscolo = true;
            // LunghezzaRecord 1900 = 1898 characters plus CRLF, on every OS.
            SeparatoreRighe = "\r\n";
        }

        #region Override per gestione campi non posizionali

        public override bool CorrispondeAlTracciato(string pTesto)
        {
            // Texts shorter than 20 characters cannot hold the supply code at offsets 15–19, so
            // they never match; the comparison below ignores case.
            if (pTesto == null || pTesto.Length < 20)
            {
                return false;
            }
            string codificaTracciato = pTesto.Substring(15, 5);
            if (CodiceFornitura.Equals(codificaTracciato, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the property whose NonPosizionaleADEAttribute has an Ordine equal to pIndice; an
        /// unknown order number leaves the object unchanged.
        /// </summary>
        public void AssegnaValoreLettoDaTracciatoAlCampoNonPosizionale(COggettoNonPosizionaleADE pOggettoNonPosizionale, int pIndice, string pValore)
        {
            CCacheCampo? campoIdNonPosizionale = pOggettoNonPosizionale.GetType().GetCacheEntità().Campi.FirstOrDefault(x => x.GetCustomAttributes<NonPosizionaleADEAttribute>().Any(r => r.Ordine == pIndice));
            if (campoIdNonPosizionale != null)
            {
                // The raise helper throws, so a matching field with no property stops the read.
                if (campoIdNonPosizionale.Proprietà == null)
                {
                    RaiseCampoNonPosizionaleNonGestitoException(pOggettoNonPosizionale.GetType().Name, pIndice);
                }
                NonPosizionaleADEAttribute idNonPosizionaleAttribute = campoIdNonPosizionale.CustomAttributes.OfType<NonPosizionaleADEAttribute>().FirstOrDefault()!;
                object? valoreRisolto = ConvertiDaValoreTracciato(pValore, campoIdNonPosizionale.Proprietà.PropertyType, idNonPosizionaleAttribute.Formato);
                campoIdNonPosizionale.Proprietà.SetValue(pOggettoNonPosizionale, valoreRisolto);
            }

        }

        /// <summary>
        /// Appends one field's blocks to pRiga; pOggettoConCampi must be a
        /// COggettoNonPosizionaleADE.
        /// </summary>
        protected override string AggiungiValoreARigaTracciato(string pRiga, COggettoConCampi pOggettoConCampi, CacheCampoNonPosizionale pCacheCampo, int pIndiceElemento = 0)
        {
            string ret = pRiga;
            object? valore = pCacheCampo.Proprietà!.GetValue(pOggettoConCampi);

            Type tipoCampo = pCacheCampo.Proprietà.PropertyType;

            NonPosizionaleAttribute? campoAttribute = pCacheCampo.Attributo as NonPosizionaleAttribute;

            // Null, empty and default values write nothing, so such fields are absent from the
            // row.
            if (string.IsNullOrEmpty(valore?.ToString()) || tipoCampo.IsDefaultValue(valore))
            {
                return ret;
            }
            // Example: sigla "XX", element index 1 and field order 12 give "XX001012".
            string testoId = (pOggettoConCampi as COggettoNonPosizionaleADE)!.Sigla + pIndiceElemento.ToString().PadLeft(3, '0') + campoAttribute!.Ordine.ToString().PadLeft(3, '0');
            char carattereRiempimento = campoAttribute.CarattereRiempimento.IsNull() ? ' ' : campoAttribute.CarattereRiempimento;
            // An alignment set on the attribute wins; Default falls back to the type-based choice.
            Allineamento campoAllineamento = campoAttribute.Allineamento != Allineamento.Default ? campoAttribute.Allineamento : GetAllineamentoCampoNonPosizionale(tipoCampo);

            string? testoDelValore = ConvertiInValoreTracciato(valore, tipoCampo, 0, campoAttribute.Formato, campoAllineamento, CarattereRiempimento);
            List<string> campiDaAggiungere = CreaCampiNonPosizionali(testoDelValore, campoAllineamento, carattereRiempimento);
            foreach (string testoCampo in campiDaAggiungere)
            {
                ret += $"{testoId}{testoCampo}";
            }

            return ret;
        }
        /// <summary>
        /// Adds one T to pLista for each distinct element index found in the row, and returns that
        /// same list.
        /// </summary>
        private List<T> LeggiCampoDaRiga<T>(COggettoConCampi pRecord, string pRiga, CacheCampoLista pCacheCampo, List<T> pLista) where T : COggettoNonPosizionaleADE, new()
        {
            ListaAttribute attributo = pCacheCampo.Attributo;

            PosizionaleAttribute? attributoPrecedente = pRecord.GetCampi().Select(x => x.Attributo).OfType<PosizionaleAttribute>().LastOrDefault(attr => attr.Ordine < attributo.Ordine && attr.Inizio != 0);
            PosizionaleAttribute? attributoSuccessivo = pRecord.GetCampi().Select(x => x.Attributo).OfType<PosizionaleAttribute>().FirstOrDefault(attr => attr.Ordine > attributo.Ordine && attr.Inizio != 0);

            // Inizio is one-based, so a previous field with Inizio 1 and Lunghezza 89 puts the
            // start at offset 89; with no previous field the start is 0. The span ends at the next
            // field's Inizio, or at the end of the row.
            int inizioCampo = (attributoPrecedente?.Inizio - 1 + attributoPrecedente?.Lunghezza) ?? 0;
            int lunghezzaCampo = (attributoSuccessivo?.Inizio ?? pRiga.Length) - inizioCampo;
            string rigaDaVerificare = pRiga.Substring(inizioCampo, lunghezzaCampo);

            int lunghezzaIdentificativo = LunghezzaIdentificativoCampoNonPosizionale + LunghezzaValoreCampoNonPosizionale;

            T oggettoCampo = new T();
            string sigla = oggettoCampo.Sigla;

            List<string> indiciLeggibili = new List<string>();
            // Only indices in the list's range are read: IndiceDiPartenza 1 and
            // NumeroMassimoOccorrenze 3 allow "001" to "003".
            for (int i = attributo.IndiceDiPartenza; i < attributo.IndiceDiPartenza + attributo.NumeroMassimoOccorrenze; i++)
            {
                indiciLeggibili.Add(i.ToString().PadLeft(3, '0'));
            }

            ReadOnlySpan<char> testo = rigaDaVerificare.AsSpan();
            string? ultimoIdentificativoLetto = null;

            // Keyed by sigla plus element index, so all fields of one element fill the same
            // object.
            Dictionary<string, T> cache = new Dictionary<string, T>();
            for (int i = 0; i < testo.Length; i += lunghezzaIdentificativo)
            {
                // The final step can be shorter than a block when the span is not a multiple of
                // 24.
                int lunghezzaRimanente = Math.Min(lunghezzaIdentificativo, testo.Length - i);
                var targa = testo.Slice(i, lunghezzaRimanente);

                if (targa.StartsWith(sigla))
                {
                    string indiceLetto = targa.Slice(2, 3).ToString();

                    if (indiciLeggibili.Contains(indiceLetto))
                    {
                        string cacheKey = sigla + indiceLetto;
                        if (!cache.TryGetValue(cacheKey, out var campoLetto))
                        {
                            campoLetto = new T();
                            cache[cacheKey] = campoLetto;
                            pLista.Add(campoLetto);
                        }

                        string indiceAss = targa.Slice(5, 3).ToString();
                        string currentParts = cacheKey + indiceAss;
                        ultimoIdentificativoLetto = targa.Slice(LunghezzaIdentificativoCampoNonPosizionale, LunghezzaValoreCampoNonPosizionale).ToString();

                        // A "+" continuation whose identifier appeared earlier is skipped, because
                        // it was already joined when its first block was read.
                        if (!ultimoIdentificativoLetto.StartsWith("+") || !testo.Slice(0, i).Contains(currentParts, StringComparison.Ordinal))
                        {
                            // Later blocks with the same identifier are appended without their
                            // "+", so a value split 16 + 15 + 9 is rebuilt whole.
                            for (int j = i + lunghezzaIdentificativo; j + lunghezzaIdentificativo <= testo.Length; j += lunghezzaIdentificativo)
                            {
                                var targaAggiuntiva = testo.Slice(j, lunghezzaIdentificativo);
                                if (targaAggiuntiva.StartsWith(currentParts))
                                {
                                    ultimoIdentificativoLetto += targaAggiuntiva.Slice(LunghezzaIdentificativoCampoNonPosizionale, LunghezzaValoreCampoNonPosizionale).ToString().Substring(1);
                                }
                            }
                            AssegnaValoreLettoDaTracciatoAlCampoNonPosizionale(campoLetto, Convert.ToInt32(indiceAss), ultimoIdentificativoLetto.Trim());
                        }
                    }
                }
            }

            return pLista;
        }

        /// <summary>
        /// The dynamic argument binds T to the runtime element type of the record's list property,
        /// which must be non-null.
        /// </summary>
        public override object LeggiCampoDaRiga(CRecord pRecord, string pRiga, CacheCampoLista pCacheCampo)
        {
            return LeggiCampoDaRiga(pRecord, pRiga, pCacheCampo, (dynamic)pCacheCampo.Proprietà.GetValue(pRecord)!);
        }


        #endregion
    }
}
