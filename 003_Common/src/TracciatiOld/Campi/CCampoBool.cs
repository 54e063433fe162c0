/*
 * Boolean field written as one of two configurable codes and read back by matching trimmed text,
 * case-insensitively, against lists of accepted codes.
 */
using Common.Estensioni;

namespace Common.TracciatiOld.Campi
{
    public class CCampoBool : CCampo<bool>
    {
        public List<string> ValoriLettiComeVero { get; set; } = new List<string>();
        public List<string> ValoriLettiComeFalso { get; set; } = new List<string>();

        public string ValoreDaScrivereSeVero { get; set; } = "1";
        public string ValoreDaScrivereSeFalso { get; set; } = "0";
        public CCampoBool() : base()
        {
            this.CarattereRiempimento = '0';
            this.Allineamento = Campo_Allineamento.Destra;
            // Seeds the true list with the current true code, "1"; later changes to that code do
            // not update the list.
            ValoriLettiComeVero.Add(ValoreDaScrivereSeVero);
        }

        public override bool IsValoreSignificativo(string pValore)
        {
            if (!base.IsValoreSignificativo(pValore)) return false;

            return true;
        }
        /// <summary>
        /// false is default(bool), so the base would write an empty string for it; this override
        /// writes a code for either value.
        /// </summary>
        public override string ConvertiValoreInString()
        {
            return Valore == false ? ValoreDaScrivereSeFalso : ValoreDaScrivereSeVero;
        }
        public override object ConvertiValoreTracciatoInValore()
        {
            List<string> vValoriConvertitiInValoriVeri;

            var vValore = ValoreTracciato.Trim().ToLower();
            vValoriConvertitiInValoriVeri = ValoriLettiComeVero.Select(x => x.ToLower()).ToList();
            // A non-empty true list decides alone: with the default list, " 1 " reads as true and
            // "Y" as false.
            if (vValoriConvertitiInValoriVeri.Any())
            {
                if (vValoriConvertitiInValoriVeri.Contains(vValore))
                    return true;
                else
                    return false;
            }
            else
            {
                // Reached only when no true codes exist; then any text missing from the false list
                // is true, and with both lists empty the result is false.
                vValoriConvertitiInValoriVeri = ValoriLettiComeFalso.Select(x => x.ToLower()).ToList();
                if (vValoriConvertitiInValoriVeri.Any())
                {
                    if (vValoriConvertitiInValoriVeri.Contains(vValore))
                        return false;
                    else
                        return true;
                }
                else
                    return false;
            }
        }
    }
}
