/*
 * Reads a fixed-width text file line by line into C770CsvData objects and exports them as JSON or
 * semicolon-separated text. Parse takes the reference year from each line starting with "A". For
 * each line starting with "D", it scans 75 code/value slots and opens a new object whenever the
 * five-character ST or SX code changes. The list, the line counter Riga and the slot position
 * Posizione belong to the instance and are never reset. A second Parse call therefore appends to
 * the first, and its error messages continue the line numbering.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace CodicePerDLL.Classi.Varie
{
    public class C770Parser
    {
        /// <summary>
        /// Riga is the 1-based number of the line being read and Posizione the 1-based start of the
        /// slot being read; both only feed error messages.
        /// </summary>
        private int Riga = 0;
        private int Posizione = 0;

        /// <summary>
        /// Returns the parser's own list, not a copy, so callers see later Parse calls append to
        /// it.
        /// </summary>
        public List<C770CsvData> DatiCsv
        {
            get { return _datiCsvST; }
        }

        private List<C770CsvData> _datiCsvST = new List<C770CsvData>();
        private C770CsvData CreaOggetto(string riga, int annoRif)
        {
            // The tax code comes from 1-based positions 2 to 17, trimmed, and Modello from
            // positions 18 to 25, which must be an integer or int.Parse throws.
            var a = new C770CsvData
            {
                CodiceFiscale = riga.Substring(1, 16).Trim(),
                Modello = int.Parse(riga.Substring(17, 8))
            };
            // Zero means no "A" line preceded this one. The check runs after the fields above are
            // read, so a malformed line fails on those first.
            if (annoRif == 0)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new Exception(string.Format("Anno riferimento non trovato.({0}-{1})", this.Riga, this.Posizione));
            }
            a.AnnoRiferimento = annoRif;

            return a;
        }
        private void AggiungiALista(C770CsvData c)
        {
            // Codice is set only when an ST or SX slot is read. A group with no such slot,
            // including a whole D line without one, stops the parse here.
            if (string.IsNullOrEmpty(c.Codice))
            {
                throw new Exception(string.Format("Anomalia:Codice ST non valorizzato, verificare con assistenza.({0}-{1})"
                    , this.Riga, this.Posizione));
            }
            _datiCsvST.Add(c);
        }

        public void Parse(string pFile)
        {
            string[] lines = File.ReadAllLines(pFile);
            int annoRif = 0;
            foreach (string line in lines)
            {
                this.Riga++;

                if (line.StartsWith("A"))
                {
                    // Takes positions 16 to 20 of the A line, whose last two digits give the year:
                    // "xxx23" yields 2023. annoRif then holds for every following D line until the
                    // next A line.
                    var data = line.Substring(15, 5);

                    annoRif = 2000 + int.Parse(data.Substring(3, 2));
                }
                // Reset on every line, so grouping never spans two D lines; "XXXX" marks that no
                // ST or SX code has been seen yet on this line.
                string codice = "XXXX";
                if (line.StartsWith("D"))
                {
                    var riga770 = CreaOggetto(line, annoRif);

                    //E' sempre 75
                    for (int i = 0; i < 75; i++)
                    {
                        var pos = 90 + (i * 24); //il primo è 90 ma il parser inizia a 0
                        this.Posizione = pos;  
                        // Each slot is 24 characters: an 8-character code (first five characters
                        // the group, last three the field number) followed by a 16-character
                        // value. For i = 74 the code starts at 1-based 1866. A D line shorter than
                        // 1873 characters therefore throws here, and one shorter than 1889 throws
                        // when that slot holds an ST or SX code.
                        var sezioneCodice = line.Substring(pos - 1, 8); //campo 1 nel posto del campo 5 il codice (eseguo la TRIM)
                        // Blank slots, and codes starting with anything other than ST or SX, are
                        // skipped and do not break a group.
                        if (!string.IsNullOrEmpty(sezioneCodice.Trim()))
                        {
                            if (sezioneCodice.StartsWith("ST") || sezioneCodice.StartsWith("SX"))
                            {
                                var valore = line.Substring(pos - 1 + 8, 16).Trim();
                                var _c = sezioneCodice.Substring(0, 5);
                                // For code "SX004003" the group is "SX004" and the field number 3,
                                // which fills SX4_3 below. Non-numeric last three characters
                                // throw.
                                var campoProgressivo = int.Parse(sezioneCodice.Substring(5, 3));
                                
                                if (codice == "XXXX")
                                {
                                    codice = _c;
                                }
                                // A change of group closes the current object and starts another
                                // with the same tax code, model and year. A group that reappears
                                // later on the line therefore becomes a separate object.
                                if (_c != codice)
                                {
                                    AggiungiALista(riga770);
                                    riga770 = CreaOggetto(line, annoRif);
                                    codice = _c;
                                }
                                
                                riga770.Codice = _c;
                                // ST groups fill the payment fields by field number; numbers not
                                // listed here are read but not stored. Amounts go through
                                // double.Parse, which follows the current culture's number format.
                                if (sezioneCodice.StartsWith("ST"))
                                {
                                    if (campoProgressivo == 1)
                                    {
                                        riga770.PeriodoRiferimento = valore;
                                    }
                                    else if (campoProgressivo == 2)
                                    {
                                        riga770.RitenuteOperate = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 7)
                                    {
                                        riga770.ImportoVersato = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 11)
                                    {
                                        riga770.CodiceTributo = valore;
                                    }
                                    else if (campoProgressivo == 14)
                                    {
                                        // The 16-character value is trimmed first, so a
                                        // space-padded "31012023" parses to 31 January 2023; any
                                        // other shape throws.
                                        riga770.DataVersamento = DateTime.ParseExact(valore, "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    else if (campoProgressivo == 8)
                                    {
                                        riga770.Interessi = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 9)
                                    {
                                        // Only the exact value "1" sets Ravvedimento; anything
                                        // else leaves it false.
                                        riga770.Ravvedimento = valore == "1";
                                    }
                                    else if (campoProgressivo == 10)
                                    {
                                        riga770.Note = valore;
                                    }

                                }
                                else if (sezioneCodice.StartsWith("SX004"))
                                {
                                    // SX004 field numbers 1 to 6 map to SX4_1 through SX4_6. SX
                                    // codes other than the four handled here still start and name
                                    // a group but store nothing.
                                    if (campoProgressivo == 1)
                                    {
                                        riga770.SX4_1 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 2)
                                    {
                                        riga770.SX4_2 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 3)
                                    {
                                        riga770.SX4_3 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 4)
                                    {
                                        riga770.SX4_4 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 5)
                                    {
                                        riga770.SX4_5 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 6)
                                    {
                                        riga770.SX4_6 = double.Parse(valore);
                                    }
                                }
                                else if (sezioneCodice.StartsWith("SX032"))
                                {
                                    /*D. Credito scaturito da ritenute di lavoro dipendente, assimilati e assistenza fiscale
                                     * 
                                     (SX32/1) (di cui trasferito al consolidato)...2 SOLO PER GRUPPO
                                     * 
                                     2. (SX32/2) Credito scaturito da ritenute di lavoro dipendente, assimilati e assistenza fiscale…….2
                                     */
                                    if (campoProgressivo == 1)
                                    {
                                        // Only field numbers 1 and 2 are stored for SX032, and
                                        // likewise for SX033 and SX034 below.
                                        riga770.SX32_1 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 2)
                                    {
                                        riga770.SX32_2 = double.Parse(valore);
                                    }

                                }
                                else if (sezioneCodice.StartsWith("SX033"))
                                {
                                    /* (SX33/1) (di cui trasferito al consolidato)…2 SOLO PER GRUPPO
                                     * 
                                     (SX33/2) Credito scaturito da ritenute di lavoro autonomo, provvigioni e redditi diversi….…2
                                     */
                                    if (campoProgressivo == 1)
                                    {
                                        riga770.SX33_1 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 2)
                                    {
                                        riga770.SX33_2 = double.Parse(valore);
                                    }
                                }
                                else if (sezioneCodice.StartsWith("SX034"))
                                {
                                    //(SX34/1) (di cui trasferito al consolidato).…2   SOLO PER GRUPPO
                                    //(SX34/2) Credito scaturito da ritenute di capitale.……...2
                                    if (campoProgressivo == 1)
                                    {
                                        riga770.SX34_1 = double.Parse(valore);
                                    }
                                    else if (campoProgressivo == 2)
                                    {
                                        riga770.SX34_2 = double.Parse(valore);
                                    }
                                }
                            }

                        }
                    }

                    // Adds the line's last group, which no code change has closed.
                    AggiungiALista(riga770);
                }
            }
        }
        public string ToJson()
        {
            // Serializes the whole list with Newtonsoft's default settings, using property names
            // as declared.
            return JsonConvert.SerializeObject(this._datiCsvST);
        }
        public string ToCSV()
        {
            var sb = new StringBuilder();
            // The header has 24 columns, and each row below fills the same 24 in this order, with
            // the "/2" SX columns before the "/1" ones. Header and rows both end with a trailing
            // separator.
            sb.AppendLine("CodiceFiscale;AnnoRiferimento;Modello;St;PeriodoRiferimento;RitenuteOperate;ImportoVersato;CodiceTributo;DataVersamento" +
                ";Interessi;Ravvedimento;Note;(SX4/1) Credito risultante dalla dichiarazione relativa al 2021;(SX4/2) Credito utilizzato in F24" +
                ";(SX4/3) Credito da DI;(SX4/4) Credito risultante dalla presente dichiarazione;(SX4/5) Credito da utilizzare in compensazione;" +
                "(SX4/6) Credito di cui si chiede il rimborso;(SX32/2) Credito scaturito da ritenute di lavoro dipendente assimilati e assistenza fiscale;(SX32/1) (di cui trasferito al consolidato);" +
                "(SX33/2) Credito scaturito da ritenute di lavoro autonomo, provvigioni e redditi diversi;(SX33/1) (di cui trasferito al consolidato);" +
                "(SX34/2) Credito scaturito da ritenute di capitale;(SX34/1) (di cui trasferito al consolidato);");
            //Possiamo ordinare per data versamento così da avere codici tributo ordinati
            foreach (var item in this._datiCsvST.OrderBy(x => x.CodiceFiscale).ThenBy(x => x.AnnoRiferimento)
                .ThenBy(x => x.PeriodoRiferimento).ThenBy(x=>x.CodiceTributo).ThenBy(x=>x.DataVersamento))

            {
                //per i dettagli non usarel a data tecnica
                string dataVersamento = item.DataVersamento == DateTime.MinValue ? "" : item.DataVersamento.ToString("dd/MM/yyyy");
                // Values are formatted with the current culture, so doubles may carry a decimal
                // comma. Codice appears under the St header.
                sb.AppendLine(string.Format("{0};{1};{2};{3};",
                    item.CodiceFiscale, item.AnnoRiferimento, item.Modello, item.Codice)
                    + 
                    string.Format("{0};{1};", 
                    item.PeriodoRiferimento   , item.RitenuteOperate)
                    +
                    string.Format("{0};{1};{2};",
                    item.ImportoVersato, item.CodiceTributo, dataVersamento             
                    )
                    + 
                    string.Format("{0};{1};{2};",
                    item.Interessi, item.RavvedimentoString, item.Note
                    )
                    + 
                    string.Format("{0};{1};{2};{3};{4};{5};", 
                    item.SX4_1, item.SX4_2, item.SX4_3, item.SX4_4, item.SX4_5, item.SX4_6
                    )    
                    +
                    string.Format("{0};{1};",
                    item.SX32_2, item.SX32_1
                    )
                    +
                    string.Format("{0};{1};",                    
                    item.SX33_2, item.SX33_1
                    )    
                    +
                    string.Format("{0};{1};",
                    item.SX34_2, item.SX34_1
                    )
                    );




            }
            return sb.ToString();
        }


    }

    /// <summary>
    /// One output row per ST or SX group found on a D line. Fields the line never supplied keep
    /// their defaults: zero, null, false, or DateTime.MinValue for the date, which ToCSV prints as
    /// empty.
    /// </summary>
    public class C770CsvData
    {
        public string CodiceFiscale { get; set; }
        public int AnnoRiferimento { get; set; }
        public int Modello { get; set; }
        public string Codice { get; set; }
       public string PeriodoRiferimento { get; set; }
        public double RitenuteOperate { get; set; }
        public double ImportoVersato { get; set; }
        public string CodiceTributo { get; set; }
        public DateTime DataVersamento { get; set; }
        public string Note { get; set; } 
        public double Interessi { get; set; }
        public bool Ravvedimento { get; set; }

        public string RavvedimentoString
        {
            get
            {
                // Gives "SI" when Ravvedimento is true and an empty string otherwise, for the
                // Ravvedimento CSV column.
                if (!Ravvedimento)
                {
                    return ""; 
                }
                return "SI"; 
            }
        }
        #region Campi Specifici SX
        public double SX4_1 { get; set; }
        public double SX4_2 { get; set; }
        public double SX4_3 { get; set; }
        public double SX4_4 { get; set; }
        public double SX4_5 { get; set; }
        public double SX4_6 { get; set; }
        public double SX32_1 { get; set; }
        public double SX32_2 { get; set; }
        public double SX33_1 { get; set; }
        public double SX33_2 { get; set; }
        public double SX34_1 { get; set; }
        public double SX34_2 { get; set; }

        #endregion

    }

}
